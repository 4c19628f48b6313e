/*
 * Runs a countdown on a dialog, updating its message once a second with the seconds left, then
 * sets the result to OK and clears the message.
 */
using System;
using System.Threading.Tasks;

using Applications.Core;

namespace BaseServices.Services.DialogService
{
    class KeyCycleDialogContext : DialogContext, IKeyCycleDialogContext
    {
        internal KeyCycleDialogContext(string message, MessageType messageType = MessageType.Normal, ResultSelectionOptions options = ResultSelectionOptions.OK, DialogResult defaultResult = DialogResult.None) : base(message, messageType, options, defaultResult)
        {
            TypeName = "KeyCycleDialogContext";
        }

        /// <summary>
        /// This function provides an ability to show a timer with a message. Once the timer expires, the dialog is closed.
        /// </summary>
        internal async Task<DialogResult> StartKeyCycleTimer(uint keyCycleTime, string baseMessage, string waitForMessage)
        {
            try
            {
                // Counts down from keyCycleTime to 1, so a time of 3 shows 3, 2, 1 over about
                // three seconds; zero skips the loop without waiting.
                for (uint index = keyCycleTime; index > 0; --index)
                {
                    // The wait message is a format string whose {0} takes the remaining seconds.
                    string action = string.Format(waitForMessage, index.ToString());
                    Message = baseMessage + Environment.NewLine + Environment.NewLine + action;
                    await Task.Delay(1000);
                }

                Result = DialogResult.OK;
            }
            catch (Exception exception)
            {
                // Exceptions are logged as warnings and not rethrown.
                Common.MsgLogger.Instance.Log(exception, LogLevel.WARNING);
            }
            finally
            {
                // Runs even after an exception, so the returned result is OK in every case.
                Result = DialogResult.OK;
                Message = string.Empty;
            }

            return Result;
        }
    }
}
