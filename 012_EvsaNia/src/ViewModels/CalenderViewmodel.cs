/*
 * Holds the state of a small dialog that collects a date, an hour, minute and second entry and an
 * AM or PM choice, and closes with either a send-to-SCM or a cancel result. The three time-text
 * properties normalise whatever the view writes into them into a plain integer string. The two
 * relay commands do nothing but set the base class Result. The view reads TimeTextValidationValue
 * as the pattern it checks the time boxes against.
 */
using Applications.Core;
using Common.Models;
using System;
using System.Collections.ObjectModel;

namespace EvsaNia.ViewModels
{
    public class CalenderViewmodel : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// Always offers only the Ok option set to the base, whatever the caller passes. The
        /// commands are built here, so they exist before any binding reads them.
        /// </summary>
        public CalenderViewmodel(string message = "", MessageType messageType = MessageType.None, DialogResult defaultResult = DialogResult.None) : base(message, messageType, ResultSelectionOptions.Ok, defaultResult)
        {
            ViewModelType = this.GetType().FullName;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, ViewModelType));
            this.SendToScmCommand = new RelayCommand(Execute_SendToScmCommand);
            this.CancleCommand = new RelayCommand(Execute_CancleCommand);
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, ViewModelType));

        }

        private string _className = "CalenderViewmodel";
        public System.Windows.Input.ICommand SendToScmCommand
        {
            get; private set;
        }
        public System.Windows.Input.ICommand CancleCommand
        {
            get; private set;
        }



        public System.Windows.Input.ICommand CloseDialog { get; set; }

        /// <summary>
        /// Empty or null input stores "0". Otherwise the text goes through int.TryParse and back to
        /// a string, so "07" becomes "7", "abc" becomes "0" and "99999999999" overflows int and
        /// also becomes "0". No range is enforced here: "75" or "-3" are kept as they are.
        /// </summary>
        public string Hours { get { return hours; } set { if (string.IsNullOrEmpty(value)) { hours = "0"; return; } int hoursum; hours = int.TryParse(value, out hoursum) ? hoursum.ToString() : "0"; } }
        public string Minutes { get { return minutes; } set { if (string.IsNullOrEmpty(value)) { minutes = "0"; return; } int minutessum; minutes = int.TryParse(value, out minutessum) ? minutessum.ToString() : "0"; } }
        public string Seconds { get { return seconds; } set { if (string.IsNullOrEmpty(value)) { seconds = "0"; return; } int secondsum; seconds = int.TryParse(value, out secondsum) ? secondsum.ToString() : "0"; } }
        public DateTime SDate { get; set; }
        /// <summary>
        /// The fixed choices for the AM or PM picker; SelectedTimeOfDay starts at "AM", which is
        /// the first entry.
        /// </summary>
        public ObservableCollection<string> TimeOfDay { get; set; } = new ObservableCollection<string> { "AM", "PM" };
        public string SelectedTimeOfDay { get; set; } = "AM";

        public string TimeTextValidationValue
        {
            get
            {
                return timeTextValidationValue;
            }
            set
            {
                SetPropertyValue(ref timeTextValidationValue, value, true);
            }
        }
        private string hours;
        private string minutes;
        private string seconds;
        /// <summary>
        /// Matches exactly one or two digits, so "5" and "12" pass while "123" and "" fail. This is
        /// a check for the view; the setters above accept any integer.
        /// </summary>
        private string timeTextValidationValue = "^\\d{1,2}$";

        /// <summary>
        /// Only sets Result to the SendToScm value; the commandParameter is ignored.
        /// </summary>
        private void Execute_SendToScmCommand(object commandParameter)
        {
            this.Result = DialogResult.SendToScm;
        }

        /// <summary>
        /// Only sets Result to the Cancle value; the commandParameter is ignored.
        /// </summary>
        private void Execute_CancleCommand(object commandParameter)
        {
            this.Result = DialogResult.Cancle;
        }
    }
}
