namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// Failed is zero, so a default value means failure.
    /// </summary>
    public enum ActivationStatus
    {
        Failed = 0,
        InvalidKey,
        Successful,
        ServerNotReachable
    }

    /// <summary>
    /// Stores and reads named string values.
    /// </summary>
    public interface IStore
    {
        void StoreValue(string name, string value);
        string GetStoredValue(string name);
    }

    public interface IFileChooser
    {
        /// <summary>
        /// Get the path to a folder
        /// </summary>
        /// <returns></returns>
        string ChooseFolder();
    }
}
