/*
 * Picks the template a dialog host shows by comparing the dashboard view model's CurrentDialog
 * string with string resources looked up in the running application's resource dictionary. The
 * seven template properties are assigned by whoever creates the selector, and SelectTemplate hands
 * back one of them. An item that is not a WorkOrderDashboardViewModel, or a CurrentDialog that
 * matches none of the seven resource strings, yields null. Entry and every exit are written to the
 * verbose log, with the chosen template's name as the logged return value.
 */
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Selects the data template for the current work order dialog
    /// </summary>
    public class WorkOrderDialogDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Class label passed to every log message built here; it is never reassigned in this
        /// class.
        /// </summary>
        private string _className = "WorkOrderDialogDataTemplateSelector";

        /// <summary>
        /// New Work Order Image Tamplate
        /// </summary>
        public DataTemplate NewSCMImageTemplate { get; set; }

        /// <summary>
        /// New Work Order Tamplate
        /// </summary>
        public DataTemplate NewWorkOrderTemplate { get; set; }

        /// <summary>
        /// New SCM Template
        /// </summary>
        public DataTemplate NewSCMTemplate { get; set; }

        /// <summary>
        /// To present work order Modes - NEW and SELECT
        /// </summary>
        public DataTemplate WorkOrderModeTemplate { get; set; }

        /// <summary>
        /// To present the export of images
        /// </summary>
        public DataTemplate ExportImagesTemplate { get; set; }

        /// <summary>
        /// To present the progress of exporting images
        /// </summary>
        public DataTemplate ExportingImagesProgressTemplate { get; set; }

        /// <summary>
        /// To present the progress of work order image creation
        /// </summary>
        public DataTemplate WorkOrderProgressTemplate { get; set; }

        /// <summary>
        /// Selects the template.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns>Returns the template</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Member label used in the entry and exit log lines of this method.
            const string membername = "SelectTemplate";
            WorkOrderDashboardViewModel dvm;
            // The argument list is only allocated when verbose logging is on. The exit messages
            // below call WriteLine without this check and pass VerboseLevel instead.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VerboseLevel))
            {
                var args = new List<Argument>
                {
                    new Argument
                    {
                        Name = "item",
                        Value = item,
                        Type = "object",
                    },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Entered ", _className, membername, args, null, null), LogLevel.VerboseLevel);
            }

            // `as` gives null both for a null item and for any other type, and either case falls
            // through to the null return at the end.
            dvm = item as WorkOrderDashboardViewModel;

            if (dvm != null)
            {
                // Both operands are strings, so == compares text, not references. The branches are
                // tried in order and the first match wins. A key that is absent or not a string
                // makes the lookup null, which then matches only a null CurrentDialog.
                if (dvm.CurrentDialog == Application.Current.Resources["NEW_SCM_IMAGE"] as string)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, new ReturnValue { Type = "DataTemplate", Value = "NewSCMImageTemplate" }, null), LogLevel.VerboseLevel);
                    return NewSCMImageTemplate;
                }
                else if (dvm.CurrentDialog == Application.Current.Resources["NEW_WORK_ORDER"] as string)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, new ReturnValue { Type = "DataTemplate", Value = "NewWorkOrderTemplate" }, null), LogLevel.VerboseLevel);
                    return NewWorkOrderTemplate;
                }
                else if (dvm.CurrentDialog == Application.Current.Resources["NEW_SCM_TEMPLATE"] as string)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, new ReturnValue { Type = "DataTemplate", Value = "NewSCMTemplate" }, null), LogLevel.VerboseLevel);
                    return NewSCMTemplate;
                }
                else if (dvm.CurrentDialog == Application.Current.Resources["WORK_ORDER_MODE"] as string)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, new ReturnValue { Type = "DataTemplate", Value = "WorkOrderModeTemplate" }, null), LogLevel.VerboseLevel);
                    return WorkOrderModeTemplate;
                }
                else if (dvm.CurrentDialog == Application.Current.Resources["EXPORT_SCM_IMAGES"] as string)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, new ReturnValue { Type = "DataTemplate", Value = "ExportImagesTemplate" }, null), LogLevel.VerboseLevel);
                    return ExportImagesTemplate;
                }
                else if (dvm.CurrentDialog == Application.Current.Resources["EXPORTING"] as string)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, new ReturnValue { Type = "DataTemplate", Value = "ExportingImagesProgressTemplate" }, null), LogLevel.VerboseLevel);
                    return ExportingImagesProgressTemplate;
                }
                else if (dvm.CurrentDialog == Application.Current.Resources["WO_IMAGE_CREATION"] as string)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, new ReturnValue { Type = "DataTemplate", Value = "WorkOrderProgressTemplate" }, null), LogLevel.VerboseLevel);
                    return WorkOrderProgressTemplate;
                }
            }
            // Reached when the item is not a dashboard view model or its CurrentDialog matched no
            // branch. Null tells the host that no template was chosen.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, new ReturnValue { Type = "DataTemplate", Value = "null" }, null), LogLevel.VerboseLevel);
            return null;
        }
    }

}
