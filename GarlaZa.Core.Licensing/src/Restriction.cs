namespace GarlaZa.Core.Licensing
{
    using System;

    /// <summary>
    /// Summary description for Restriction.
    /// </summary>
    public abstract class Restriction : ICloneable
    {
        /// <summary>
        /// Clones (deep copy) the object to a new instance.
        /// </summary>
        /// <returns>The clone of the current instance.</returns>
        public abstract object Clone();

        /// <summary>
        /// Validates the restriction.
        /// </summary>
        /// <returns>If validation goes well, this returns null. If it fails,
        /// the failure is returned as a string.</returns>
        public abstract string Validate();

        /// <summary>
        /// Gets the restriction description.
        /// </summary>
        /// <value>The restriction description.</value>
        public abstract string Description { get; }
    }
}
