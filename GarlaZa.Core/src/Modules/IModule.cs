namespace GarlaZa.Core.Modules {
    /// <summary>
    /// Module interface.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Unique name for this module (used for administration).
        /// </summary>
        string UniqueName { get; }
        /// <summary>
        /// Tree node describing administration section.
        /// </summary>
        ModuleTreeNode AdministrationNode { get; }
        /// <summary>
        /// Event to handle application startup.
        /// </summary>
        void OnApplicationStart(ModuleContext context);
    }
}
