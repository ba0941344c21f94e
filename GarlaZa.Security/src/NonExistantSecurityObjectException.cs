/*
 * Exception for an update aimed at a security object that does not exist, carrying either a fixed
 * default message or a caller-supplied one.
 */
using System;

namespace GarlaZa.Security {
    /// <summary>
    /// Summary description for NonExistantSecurityObjectException.
    /// </summary>
    [Serializable()]
    public class NonExistantSecurityObjectException : Exception {

        public NonExistantSecurityObjectException (string message) : base(message) {
        }

        public NonExistantSecurityObjectException() : base("Unable to update a non existant security object.") {
        }
    }
}
