/*
 * Wraps one array check-box item for display, storing the item and its display order, and logs the
 * constructor arguments when DEBUG logging is enabled.
 */
using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Models;
using System.Collections.Generic;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents view model for a BP74E check box item
    /// </summary>
    public class BP74ECheckBoxViewModel : BP74EDisplayElementViewModel
    {
        private string _className = "BP74ECheckBoxViewModel";

        /// <summary>
        /// Publicly settable, so the wrapped item can be replaced after construction; as an
        /// auto-property it raises no change notification.
        /// </summary>
        public BP74EArrayCheckBoxItem Data { get; set; }

        /// <summary>
        /// Initializes an instance of BP74ECheckBoxViewModel
        /// </summary>
        public BP74ECheckBoxViewModel(BP74EArrayCheckBoxItem arrayCheckBoxItem, int displayOrder = 0)
        {
            ViewModelType = nameof(BP74ECheckBoxViewModel);
            // The argument list is built only when DEBUG messages would be written, while the exit
            // message below is passed to WriteLine without that check.
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.DEBUG))
            {
                List<Argument> functionParams = new List<Argument>
                {
                    new Argument()
                    {
                        Name = nameof(arrayCheckBoxItem),
                        Value = arrayCheckBoxItem,
                        Type = nameof(BP74EArrayCheckBoxItem)
                    },
                    new Argument()
                    {
                        Name = nameof(displayOrder),
                        Value = displayOrder,
                        Type = "int"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, ViewModelType, functionParams), LogLevel.DEBUG);
            }

            Data = arrayCheckBoxItem;
            DisplayOrder = displayOrder;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, ViewModelType), LogLevel.DEBUG);
        }
    }
}
