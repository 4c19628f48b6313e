/*
 * Backs a dialog that lists each cached BP74E node as a serial-number row and writes edited serial
 * numbers back to the nodes. The constructor builds one row per node in the data service's
 * NodesCache and wires ChangeSerialNumberCommand, which is enabled only while some row is dirty
 * and none has a validation error. Running the command shows a modeless please-wait dialog while a
 * background task writes each dirty, detected row through the data service, sets its WriteStatus
 * and re-reads the stored value, then sets the dialog's result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Applications.Core;
using Applications.Core.DataModel;
using Common;
using BraviMex.Services;
using MetadataServices.Metadata;
using BaseServices.Services;

namespace BraviMex.Models
{
    public class BP74ESerialNumbersUpdateContext : DialogContext
    {
        internal BP74ESerialNumbersUpdateContext(BP74EDataService dataService, IMetadataService metadataService)
        {
            this.dataService = dataService;
            this.metadataService = metadataService;
            ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out dialogService);
            columnMetadata = new List<ColumnBindingMetadata>();
            ColumnBindings = columnMetadata.AsReadOnly();
            // A null dataService yields no rows rather than an exception; setting Node in the
            // initializer subscribes each row to its node's detection changes and loads its
            // serial-number parameter.
            rows = new ObservableCollection<BP74ESerialNumberUpdateRow>((dataService?.NodesCache.Values ?? Enumerable.Empty<BP74ENode>()).Select(n => new BP74ESerialNumberUpdateRow(metadataService) { Node = n }));
            Rows = new ReadOnlyObservableCollection<BP74ESerialNumberUpdateRow>(rows);
            ChangeSerialNumberCommand = new RelayCommandBase<object>(OnExecuteChangeSerialNumberCommand, CanExecuteChangeSerialNumberCommand);
        }

        private readonly IDialogService dialogService;
        private readonly BP74EDataService dataService;

        private readonly IMetadataService metadataService;

        private readonly List<ColumnBindingMetadata> columnMetadata;
        private IReadOnlyCollection<ColumnBindingMetadata> columnBindings;
        public IReadOnlyCollection<ColumnBindingMetadata> ColumnBindings
        {
            get => this.columnBindings;
            private set => this.columnBindings = value;
        }
        private readonly ObservableCollection<BP74ESerialNumberUpdateRow> rows;
        private ReadOnlyObservableCollection<BP74ESerialNumberUpdateRow> readonlyRows;
        public ReadOnlyObservableCollection<BP74ESerialNumberUpdateRow> Rows
        {
            get => this.readonlyRows;
            private set => readonlyRows = value;
        }

        private IRelayCommand<object> changeSerialNumberCommand;
        public IRelayCommand<object> ChangeSerialNumberCommand
        {
            get => this.changeSerialNumberCommand;
            private set => this.changeSerialNumberCommand = value;
        }

        /// <summary>
        /// Example: three rows with one edited to a valid value gives true; if that edit fails the
        /// regex, HasError makes it false; with no edits it is false.
        /// </summary>
        private bool CanExecuteChangeSerialNumberCommand(object commandParameter)
        {
            if (this.Rows != null
                && this.Rows.Any(e => e.IsDirty)
                && !this.Rows.Any(e => e.HasError)
            )
            {
                return true;
            }

            return false;
        }

        private async void OnExecuteChangeSerialNumberCommand(object commandParameter)
        {
            if (this.CanExecuteChangeSerialNumberCommand(commandParameter))
            {
                var msgTitle = metadataService.TranslationMetadata
                    .Get(LanguageResourceKeys.PDUSERIALNUMBERUPDATEPRODUCTSERIALSAVING);

                DialogContext pleaseWaitContext = new DialogContext(msgTitle, MessageType.Modeless, ResultSelectionOptions.Abort)
                {
                    IsProgressIndeterminate = true,
                    ShowProgress = true
                };
                var pleaseWaitDialog = dialogService.CreateDialog(pleaseWaitContext);

                async Task UpdateSerialNumbers()
                {
                    try
                    {
                        foreach (var node in Rows)
                        {
                            try
                            {
                                // Unchanged rows and rows whose node is not currently detected are
                                // skipped and keep their previous WriteStatus.
                                if (node.IsDirty && node.IsNodeDetected)
                                {
                                    if (proxyWriteSerial(node.Node.Id, node.ProposedSerialNumber))
                                    {
                                        node.WriteStatus = LanguageResourceKeys.PDUSERIALNUMBERSUCCESSWRITE;
                                        // Marking clean stops the row from being written again or
                                        // counted by CanExecuteChangeSerialNumberCommand; the
                                        // value is then re-read and copied into the row's existing
                                        // parameter.
                                        node.MarkClean();
                                        var sernum = dataService.Read(DataService.RF_ID_SERIAL_NUMBERTAG, node.Node.Id); //read from the BMC's cache
                                        if (sernum != null)
                                        {
                                            node.SerialNumber.UpdateSelfFrom(sernum);
                                        }
                                    }
                                    else
                                    {
                                        node.WriteStatus = LanguageResourceKeys.PDUSERIALNUMBERFAILEDWRITE;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure on one node is logged and reported on that row only;
                                // the loop continues with the remaining rows.
                                MsgLogger.Instance.Log(e);
                                node.WriteStatus = LanguageResourceKeys.PDUSERIALNUMBERFAILEDWRITE;
                            }
                        }

                        await Task.Delay(10); //just give the UI a chance to update
                    }
                    finally
                    {
                        // Runs in every outcome, including an exception escaping the loop, so the
                        // please-wait context always receives its result.
                        pleaseWaitContext.Result = DialogResult.Abort;
                    }
                }

                // The task starts before the dialog is shown; awaiting it after ShowDialog returns
                // resumes the command only once every row has been processed.
                Task serialUpdater = Task.Run(UpdateSerialNumbers);

                pleaseWaitDialog.ShowDialog();
                await serialUpdater;
            }
        }

        private bool proxyWriteSerial(byte nodeId, object newvalue)
        {
            try
            {
                if (dataService != null && newvalue != null)
                {
                    // Each char becomes one byte, so "AB12" is sent as 0x41 0x42 0x31 0x32; a char
                    // above 255 makes Convert.ToByte throw, which is logged and returns false, as
                    // does a null dataService or value.
                    return dataService.Write(DataService.RF_ID_SERIAL_NUMBERTAG, nodeId, newvalue.ToString().ToCharArray().Select(e => Convert.ToByte(e)).ToArray());
                }
            }
            catch (Exception e) { MsgLogger.Instance.Log(e); }

            return false;
        }
    }
}
