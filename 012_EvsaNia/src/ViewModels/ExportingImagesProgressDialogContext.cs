/*
 * Backs the progress dialog shown while the selected images are exported. It copies the header,
 * message texts, visibility flags and selected images from the dashboard view model at
 * construction. Execute_ExportBatchImagesCommand writes each image through the work order service
 * on a worker thread, into the folder the dashboard maps for that image's name. Progress, success
 * count and, at the end, a failure count, the completed title and the Done label are sent back
 * through the dispatcher. The OK button is hidden, so the Cancel button, relabelled Done when the
 * export ends, closes the dialog.
 */
using EltaNia.Services;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace EvsaNia.ViewModels
{
    public class ExportingImagesProgressDialogContext : ZenvivanDialogContextViewModel
    {

        private WorkOrderDashboardViewModel _workorderDashboardViewModel { get; set; }
        /// <summary>
        /// Same instance as the dashboard's selection at construction. The export loop enumerates
        /// it, so adding or removing items while an export runs makes the enumeration throw.
        /// </summary>
        public ObservableCollection<WorkOrderImage> SelectedSCMImages { get; set; }
        private WorkorderService _workorderService { get; set; }

        #region Properties
        /// <summary>
        /// Plain auto-properties without change notification. The export method raises
        /// PropertyChanged for them by name after updating them.
        /// </summary>
        public string ExportProcessHeader { get; set; }
        public string ExportStatsMessage { get; set; }
        public bool ExportStatsMessageVisibility { get; set; }
        public string ExportFailedMessage { get; set; }
        public bool ExportFailedMessageVisibility { get; set; }

        private int progressValue;
        /// <summary>
        /// Percentage of processed images, from 0 to 100. The export writes the backing field and
        /// raises the notification itself.
        /// </summary>
        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                SetPropertyValue(ref progressValue, value);
            }
        }
        #endregion

        #region PrivateMembers
        private string _className = "ExportingImagesProgressDialogContext";
        private ObservableCollection<WorkOrderImage> _selectedSCMImages = new ObservableCollection<WorkOrderImage>();
        #endregion

        public ExportingImagesProgressDialogContext
        (ViewModel workorderDashboardVM = null,
            WorkorderService workorderService = null)
            : base(string.Empty,
                  MessageType.None,
                  ResultSelectionOptions.OKCancel,
                  DialogResult.Cancel)
        {
            ViewModelType = "ExportingImagesProgressDialogContext";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Entered ",
                _className,
                ViewModelType),
                LogLevel.Verbose);

            _workorderDashboardViewModel = workorderDashboardVM as WorkOrderDashboardViewModel;

            _workorderService = workorderService;
            // Values copied from the dashboard once. Later dashboard changes are not seen, except
            // for the two visibility flags, which the export reads again when it starts.
            ExportProcessHeader = _workorderDashboardViewModel.ExportProcessHeader;
            SelectedSCMImages = _workorderDashboardViewModel.SelectedSCMImages;
            ExportStatsMessage = _workorderDashboardViewModel.ExportStatsMessage;
            ExportStatsMessageVisibility = _workorderDashboardViewModel.ExportStatsMessageVisibility;
            ExportFailedMessage = _workorderDashboardViewModel.ExportFailedMessage;
            ExportFailedMessageVisibility = _workorderDashboardViewModel.ExportFailedMessageVisibility;

            DialogTitle = Application.Current.Resources["EXPORTING"].ToString();
            // With OK hidden, only the Cancel button remains. The export relabels it Done when it
            // finishes.
            OverrideButtonVisibility(DialogResult.OK, false);
            WindowSize = new Size(600, 480);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                ViewModelType),
                LogLevel.Verbose);
        }

        /// <summary>
        /// Exports the selected images in a batch and reports the progress
        /// </summary>
        /// <param name="obj"></param>
        public async void Execute_ExportBatchImagesCommand(Object obj)
        {
            // Being async void, this returns to its caller at the first await while the loop runs
            // on the thread pool. An exception inside the task surfaces at the await and is logged
            // by the catch below, which ends the export for the remaining images.
            const string functionName = nameof(Execute_ExportBatchImagesCommand);

            if (MsgLogger.Instance.CanLogMsg())
            {
                var arguments = new List<Argument> { new Argument { Name = nameof(obj), Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Entered ",
                _className,
                functionName,
                arguments),
                LogLevel.Verbose);
            }

            try
            {

                // to show all the informations as initial always.
                ExportStatsMessageVisibility = _workorderDashboardViewModel.ExportStatsMessageVisibility;
                ExportFailedMessageVisibility = _workorderDashboardViewModel.ExportFailedMessageVisibility;



                // Writes the field directly. The view sees the reset only when the first progress
                // update raises ProgressValue.
                progressValue = 0;
                var fileExtension = ".adi";
                // Total used for the percentage. With no images the loop body never runs, so the
                // division below never sees a zero total.
                var maxValue = _workorderDashboardViewModel.SelectedSCMImages.Count;
                var startValue = 0;
                var successImagesCount = 0;

                // using Task here, so that other tasks can be executed at a time
                await Task.Run(() =>
                {

                    foreach (var image in SelectedSCMImages)
                    {

                        // TryGetValue leaves destinationFilePath null when the image name has no
                        // mapping. Path.Combine then throws ArgumentNullException, which ends the
                        // whole task and lands in the catch below.
                        _workorderDashboardViewModel.DestinationFilePaths.TryGetValue(image.IName, out var destinationFilePath);

                        // The file is named after the image with a .adi extension. The running
                        // assembly's version in major.minor.build form (for example 2.1.0) is
                        // passed along, and the service's bool result decides whether the image
                        // counts as a success.
                        if (_workorderService.ExportImage(Path.Combine(destinationFilePath, image.IName + fileExtension), image, Assembly.GetExecutingAssembly().GetName().Version.ToString(3)))
                        {
                            successImagesCount++;
                        }
                        startValue++;
                        // This code runs on a thread-pool thread, so UI-bound properties are
                        // updated through TryInvokeActiveDispatcher rather than set directly.
                        TryInvokeActiveDispatcher(() =>
                        {
                            // Truncated percentage: after 2 of 3 images, 2 / 3 * 100 = 66.67,
                            // which becomes 66. After the last image it is exactly 100.
                            progressValue = (int)((double)startValue / (double)maxValue * 100.0);
                            // Counts successes only. After two good exports the text is "2 "
                            // followed by the success resource text.
                            ExportStatsMessage = successImagesCount + " " + Application.Current.Resources["BULK_EXPORT_SUCCESS_MSG"].ToString();
                            ExportStatsMessageVisibility = true;

                            NotifyPropertyChanged(nameof(ProgressValue));
                            NotifyPropertyChanged(nameof(ExportStatsMessage));
                            NotifyPropertyChanged(nameof(ExportStatsMessageVisibility));
                        });
                    }
                    TryInvokeActiveDispatcher(() =>
                    {
                        // Failures are derived, not counted. With 5 selected and 3 exported, the
                        // message is 2 followed by the failed text. With no failures, the failed
                        // message keeps the text copied from the dashboard.
                        if (successImagesCount != SelectedSCMImages.Count)
                        {
                            ExportFailedMessage = (SelectedSCMImages.Count - successImagesCount) + " " + Application.Current.Resources["BULK_EXPORT_FAILED_MSG"].ToString();
                            ExportFailedMessageVisibility = true;
                            NotifyPropertyChanged(nameof(ExportFailedMessage));
                            NotifyPropertyChanged(nameof(ExportFailedMessageVisibility));
                        }
                        // Runs once after the loop, whether or not any images failed. It switches
                        // the title and renames Cancel to Done.
                        DialogTitle = Application.Current.Resources["EXPORTING_COMPLETED"].ToString();
                        OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["DONE"].ToString());

                        NotifyPropertyChanged(nameof(ExportProcessHeader));
                    });
                });
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    "Exception occurred ",
                    _className,
                    functionName,
                    null,
                    null,
                    ex),
                    LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                functionName),
                LogLevel.Verbose);
        }


    }
}
