/*
 * Describes a dialog that lists parameters by name with an object value. It shows which ones
 * failed to read or write, or, through the second constructor, which ones succeeded. Each list has
 * its own header text, and there is one shared footer. The single OK button is relabelled with the
 * close text. Both dictionaries are exposed read-only, and IsValueCoulumnRequired tells the view
 * whether to show the value column.
 */
using Applications.Core;
using System.Collections.Generic;
using System.Windows;


namespace EvsaNia.ViewModels
{
    public class ParametersOperationDialogContext : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// Failure form: the message type defaults to Warning. Both dictionaries default to null,
        /// and a null argument replaces the empty dictionary set by the field initialiser.
        /// ParametersToRead or ParametersToWrite can therefore be null.
        /// </summary>
        public ParametersOperationDialogContext(string parametersFailedToReadHeader = "", ObservableDictionary<string, object> parametersFailedToRead = null,
              string parametersFailedToWriteHeader = "", ObservableDictionary<string, object> parametersFailedToWrite = null, 
              string parametersFailedFooter = "", MessageType messageType = MessageType.Warning)
          : base(string.Empty,
                 messageType,
                 ResultSelectionOptions.Ok,
                 DialogResult.OK)
        {
            ViewModelType = "ParametersOperationDialogContext";
            OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
            this._parametersToWrite = parametersFailedToWrite;
            this._parametersToRead = parametersFailedToRead;
            ParametersToReadHeader = parametersFailedToReadHeader;
            ParametersToWriteHeader = parametersFailedToWriteHeader;
            ParametersDialogFooter = parametersFailedFooter;
        }
        /// <summary>
        /// Success form: the message type is always Success. Only the read dictionary and its
        /// header are set. ParametersToWrite keeps the empty dictionary from its initialiser, and
        /// ParametersToWriteHeader stays null.
        /// </summary>
        public ParametersOperationDialogContext(string parametersOperationSuccessHeader, 
            ObservableDictionary<string, object> operationResultSuccessParameters, string parametersSuccessFooter = "")
            : base(string.Empty, MessageType.Success, ResultSelectionOptions.Ok, DialogResult.OK)
        {
            ViewModelType = "ParametersOperationDialogContext";
            OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
            _parametersToRead = operationResultSuccessParameters;
            ParametersToReadHeader = parametersOperationSuccessHeader;
            ParametersDialogFooter = parametersSuccessFooter;
        }
        /// <summary>
        /// Returns the stored dictionary itself behind a read-only interface, so the caller's later
        /// edits to the dictionary show through here.
        /// </summary>
        public IReadOnlyDictionary<string, object> ParametersToWrite
        {
            get { return _parametersToWrite; }
        }
        public IReadOnlyDictionary<string, object> ParametersToRead
        {
            get { return _parametersToRead; }
        }
        public string ParametersToReadHeader { get; private set; }
        public string ParametersToWriteHeader { get; private set; }
        public string ParametersDialogFooter { get; private set; }

        public bool IsValueCoulumnRequired
        {
            get
            {
                return _isValueCoulumnRequired;
            }

            set
            {
                SetPropertyValue(ref _isValueCoulumnRequired, value, true);
            }
        }

        private readonly ObservableDictionary<string, object> _parametersToWrite = new ObservableDictionary<string, object>();
        private readonly ObservableDictionary<string, object> _parametersToRead = new ObservableDictionary<string, object>();
        /// <summary>
        /// Starts true, so the value column is shown unless a caller turns it off.
        /// </summary>
        private bool _isValueCoulumnRequired = true;
    }
}
