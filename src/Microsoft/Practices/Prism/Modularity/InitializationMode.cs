namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Provides flags for indicating the desired initialization mode of modules.
    /// </summary>
    public enum InitializationMode
    {
        /// <summary>
        /// Enables modules to be initialized when they are available.
        /// </summary>
        WhenAvailable,
        /// <summary>
        /// Enables modules to be initialized when they are retrieved.
        /// </summary>
        OnDemand
    }
}
