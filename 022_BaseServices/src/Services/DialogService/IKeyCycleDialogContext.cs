using Applications.Core;

namespace BaseServices.Services.DialogService
{
    /// <summary>
    /// Dialog context of the key-cycle prompts, which count down while the key is cycled.
    /// </summary>
    public interface IKeyCycleDialogContext : IDialogContext
    {
    }
}
