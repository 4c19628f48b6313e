/*
 * Backs a dialog that lists the results of a parameter write under a single header. The message
 * type defaults to Error. The single OK button is relabelled with the close text. The result list
 * is stored as given, including null, and remains publicly settable.
 */
using EltaNia.Models.Feature;
using Applications.Core;
using Common.Models;
using System.Collections.Generic;
using System.Windows;

namespace EvsaNia.ViewModels
{
    public class ParametersPostWriteDialogContext : ZenvivanDialogContextViewModel
    {
        public ParametersPostWriteDialogContext(string parametersFailedToWriteHeader = "", List<PostWriteResult> postWriteResult = null, MessageType messageType = MessageType.Error)
          : base(string.Empty,
                 messageType,
                 ResultSelectionOptions.Ok,
                 DialogResult.OK)
        {
            ViewModelType = "ParametersPostWriteDialogContext";
            OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
            ParametersPostWriteResult = postWriteResult;
            ParametersToWriteHeader = parametersFailedToWriteHeader;
        }
        public List<PostWriteResult> ParametersPostWriteResult { get; set; }

        public string ParametersToWriteHeader { get; private set; }
    }
}
