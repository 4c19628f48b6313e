#region usings

using System;
using System.IO;
using Newtonsoft.Json;
using Applications.Core;
using Common.Exceptions;

#endregion usings

namespace Common.Models
{
    /// <summary>
    /// Work order template record. Only TName is observable and validated; all other properties are
    /// plain auto-properties that raise no change notification.
    /// </summary>
    public class WorkOrderTemplate : ObservableObject
    {
        #region Constants

        public const string TemplateNameErrorEmptyMnemonic = "TEMPLATE_NAME_CANNOT_BE_EMPTY";
        public const string TemplateNameErrorInvalidCharactersMnemonic = "TEMPLATE_NAME_INVALID_CHARACTER";

        #endregion Constants

        #region Fields

        private string tName;

        #endregion Fields

        #region Properties

        public string TID { get; set; }

        public string TName
        {
            get => tName;
            // Routes through SetPropertyValue so OnValidateProperty sees the proposed name before
            // it is stored.
            set => SetPropertyValue(ref tName, value, true, nameof(TName), false);
        }
        /// <summary>
        /// Date that the template object was created.
        /// </summary>
        public DateTime TDate { get; set; }
        /// <summary>
        /// Notes set by the user regarding the template file.
        /// </summary>
        public string TNotes { get; set; }
        /// <summary>
        /// Origin of the template.
        /// </summary>
        public string TOrigin { get; set; }
        /// <summary>
        /// Path where the template is stored
        /// </summary>
        public string TFilePath { get; set; }

        /// <summary>
        /// Name of the customer who owns the template
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// Name of the ECM that this template targets
        /// </summary>
        public string ECMName { get; set; }
        /// <summary>
        /// System Type name that this template targets
        /// </summary>
        public string SystemTypeName { get; set; }
        /// <summary>
        /// Id of the product that this template targets
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Version of the tool used to potentially create this
        /// template file.
        /// </summary>
        public string ToolVersion { get; set; }
        /// <summary>
        /// Version of the tool used to create this work order template file
        /// </summary>
        public string CreatedInVer { get; set; }

        /// <summary>
        /// Module ID identifies the system being targeted in the wot.
        /// </summary>
        public string ModuleID { get; set; }

        #endregion Properties

        /// <summary>
        /// Adds TName checks on top of the base validation; for any other property the base result
        /// is returned unchanged.
        /// </summary>
        protected override ValidationResult OnValidateProperty(string propertyName, object currentValue, object proposedValue)
        {
            ValidationResult validationResult = base.OnValidateProperty(propertyName, currentValue, proposedValue);

            if (nameof(TName) == propertyName)
            {
                // A null proposed name fails this pattern match, so null skips both checks and
                // keeps the base result.
                if (proposedValue is string templateName)
                {
                    // Blank or whitespace-only names are rejected before the character check, so "
                    // " reports the empty mnemonic, not the invalid-character one.
                    if (string.IsNullOrWhiteSpace(templateName))
                    {
                        // The mnemonic is passed in both text slots with code None; callers tell
                        // the errors apart by the mnemonic string.
                        validationResult = new ValidationResult(null, ValidationResultCode.None, TemplateNameErrorEmptyMnemonic, TemplateNameErrorEmptyMnemonic, null);
                    }
                    else if (templateName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    {
                        validationResult = new ValidationResult(null, ValidationResultCode.None, TemplateNameErrorInvalidCharactersMnemonic, TemplateNameErrorInvalidCharactersMnemonic, null);
                    }
                }
            }
            return validationResult;
        }
    }
}
