/*
 * Wraps one BP74EGridRow as a grid-row view model. It copies the row's display order and name into
 * bindable properties and keeps the row itself in Data for cell bindings.
 */
using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Models;

namespace EvsaNia.ViewModels
{
    public class BP74EGridRowViewModel : BP74EDisplayElementViewModel
    {
        #region BP74E Fields

        private string _className = nameof(BP74EGridRowViewModel);
        private string _headerText = string.Empty;

        #endregion BP74E Fields

        #region BP74E Constructors

        public BP74EGridRowViewModel(BP74EGridRow gridRow)
        {
            // Command name
            string commandName = nameof(BP74EGridRowViewModel);
            // Entering command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, null, null, null), LogLevel.Debug);

            // A null row is accepted. In that case DisplayOrder is not set here, HeaderText stays
            // empty and Data stays null.
            if (gridRow != null)
            {
                DisplayOrder = gridRow.DisplayOrder;
                HeaderText = gridRow.Name;
                Data = gridRow;
            }

            // Exiting command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }

        #endregion BP74E Constructors

        #region BP74E Properties
        /// <summary>
        /// Column bindings built by BP74EGridViewModel use paths of the form Data.&lt;property&gt;,
        /// which resolve against this row.
        /// </summary>
        public BP74EGridRow Data { get; private set; }
        public string HeaderText
        {
            get
            {
                return _headerText;
            }
            set
            {
                SetPropertyValue(ref _headerText, value, true, nameof(HeaderText));
            }
        }

        #endregion BP74E Properties

    }
}
