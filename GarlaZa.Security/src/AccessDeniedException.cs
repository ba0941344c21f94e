/*
 * Exception for a refused operation; the parameterless constructor supplies a fixed denial
 * message, and the other takes the caller's message.
 */
using System;

namespace GarlaZa.Security {
    /// <summary>
    /// Summary description for AccessDeniedException
    /// </summary>
    [Serializable()]
    public class AccessDeniedException : Exception {
        public AccessDeniedException() : base("The Requested Operation is Denied") {
        }

        public AccessDeniedException(string message) : base(message) {
        }
    }
}
