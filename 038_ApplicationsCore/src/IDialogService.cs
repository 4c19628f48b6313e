namespace Applications.Core
{
    /// <summary>
    /// Dialog service interface
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Creates and returns a new dialog injected with the provided instance.
        /// </summary>
        /// <param name="dialogContext"></param>
        /// <returns></returns>
        IDialog CreateDialog(IDialogContext dialogContext);
    }
}
