/*
 * A row for editing one node's serial number: it holds the node's current serial-number parameter,
 * a user-entered proposed value checked against a regex, and a status text for the last write
 * attempt.
 */
using BaseServices.Models;
using System.Text.RegularExpressions;
using Applications.Core;
using Applications.Core.DataModel;
using MetadataServices.Metadata;
using BaseServices.Services;

namespace BraviMex.Models
{
    public class BP74ESerialNumberUpdateRow : BP74ENodeRow
    {
        private IParameter serialNumber;
        private readonly IMetadataService metadataService;

        public IParameter SerialNumber
        {
            get => serialNumber;
            internal set => SetPropertyValue(ref serialNumber, value);
        }

        private string proposedSerialNumber;
        public string ProposedSerialNumber
        {
            get => proposedSerialNumber;
            set => SetPropertyValue(ref proposedSerialNumber, value, true, nameof(ProposedSerialNumber), true);
        }

        private string writeStatus = string.Empty;
        public string WriteStatus
        {
            get => writeStatus;
            set => this.SetPropertyValue(ref writeStatus, value);
        }

        public string ProposedSerialNumberValidationRegex { get; private set; } = BP74E_AR_RecipeEditorAppSyleZa.ProposedSerialNumberValidationRegex;

        /// <summary>
        /// Only ProposedSerialNumber is checked here; a string that fails
        /// ProposedSerialNumberValidationRegex gets an error keyed by SERIALNUMBERVALIDATIONFAILED,
        /// while a null value or any other property falls through to the base check.
        /// </summary>
        protected override ValidationResult OnValidateProperty(string propertyName, object currentValue, object proposedValue)
        {
            if (nameof(ProposedSerialNumber).Equals(propertyName)) //propertyName is not a field
            {
                if (proposedValue is string proposed && !Regex.IsMatch(proposed, ProposedSerialNumberValidationRegex))
                {
                    var errorMessage = LanguageResourceKeys.SERIALNUMBERVALIDATIONFAILED;
                    return new ValidationResult(null, ValidationErrorLevel.Error, errorMessage, errorMessage);
                }
            }

            return base.OnValidateProperty(propertyName, currentValue, proposedValue);
        }

        /// <summary>
        /// Runs when Node is set to a non-null node, refreshing SerialNumber from that node's
        /// RF_ID_SERIAL_NUMBERTAG parameter.
        /// </summary>
        protected override void OnNodeChange()
        {
            base.OnNodeChange();
            if (this.Node != null)
            {
                this.SerialNumber = this.Node.Parameters[DataService.RF_ID_SERIAL_NUMBERTAG];
            }
        }

        public BP74ESerialNumberUpdateRow(IMetadataService metadataService)
        {
            this.metadataService = metadataService;
            // Starting from an empty proposal and then marking clean leaves the row dirty only
            // after the user edits it, which is how the update command picks rows to write.
            this.ProposedSerialNumber = string.Empty;
            this.MarkClean(); //without this it will show browser state as dirty
        }

    }
}
