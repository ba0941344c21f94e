namespace GarlaZa.Core.Licensing
{
    using System;

    /// <summary>
    /// Custom license exception.
    /// </summary>
    [Serializable]
    public class LicenseException : System.ComponentModel.LicenseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public LicenseException(string message)
            : base(null, null, message)
        {
        }
    }
}
