/*
 * Implements IActionData with one settable Status of type BP74BLUpdateErrorCodes, kept in a
 * backing field that starts at the enum's default value.
 */
using DiagnosticFrameworkStateMachine;
using BraviMex.Models;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine
{
    internal class BP74BLUpdateStateActionData : IActionData
    {
        private BP74BLUpdateErrorCodes _status;
        public BP74BLUpdateErrorCodes Status { get => _status; set => _status = value; }
        #region Constructors

        public BP74BLUpdateStateActionData()
        {
        }
        #endregion
    }
}
