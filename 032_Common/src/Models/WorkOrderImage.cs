/*
 * Describes one image tied to a work order, with file, state and product details as plain
 * properties. Only IName goes through the observable base class's SetPropertyValue, so it is the
 * one property checked by the OnValidateProperty override. That override rejects a name that is
 * blank or contains a character not allowed in a file name.
 */
using System;
using System.IO;
using Applications.Core;

namespace Common.Models
{
    public partial class WorkOrderImage : ObservableObject
    {
        /// <summary>
        /// Each code is passed as both text arguments of the ValidationResult built when IName is
        /// rejected.
        /// </summary>
        public const string ImageNameErrorEmptyMnemonic = "IMAGE_NAME_CANNOT_BE_EMPTY";
        public const string ImageNameErrorInvalidCharactersMnemonic = "IMAGE_NAME_INVALID_CHARACTER";

        /// <summary>
        /// Keeps the IName key in one place so the setter and the validation check compare the same
        /// string.
        /// </summary>
        public static class PropertyNames
        {
            public const string IName = nameof(WorkOrderImage.IName);
        }

        public string WOID { get; set; }

        public string ECMName { get; set; }

        public string SystemTypeName { get; set; }

        private string _IName;
        public string IName
        {
            get
            {
                return this._IName;
            }
            set
            {
                // Passes the property-name constant that OnValidateProperty matches on, so the
                // name check applies to assignments made here.
                this.SetPropertyValue(ref this._IName, value, true, WorkOrderImage.PropertyNames.IName, false);
            }
        }

        public string IFileName { get; set; }

        public WorkOrderImageType IType { get; set; }

        public DateTime IDate { get; set; }

        public string IECMState { get; set; }

        public string IFilePath { get; set; }

        public string ImgWONotes { get; set; }

        public string ProductId { get; set; }

        public string SECMMktName { get; set; }

        public string ImageStatus { get; set; }

        public string CreatedInVer { get; set; }

        public string ModuleID { get; set; }

        public bool IsSelected { get; set; }

        public bool IsTemplateCreationSupported { get; set; }

        protected override ValidationResult OnValidateProperty(string propertyName, object currentValue, object proposedValue)
        {
            // Starts from the base class's result, so names other than IName, and a null IName,
            // return whatever the base decides.
            ValidationResult validationResult = base.OnValidateProperty(propertyName, currentValue, proposedValue);
            if (WorkOrderImage.PropertyNames.IName == propertyName)
            {
                string text = proposedValue as string;
                // A null proposed value skips both checks and is not reported as empty.
                if (null != text)
                {
                    // Checked before the character test, so "   " gets the empty-name code even
                    // though it has no invalid characters.
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        validationResult = new ValidationResult(null, 0, WorkOrderImage.ImageNameErrorEmptyMnemonic, WorkOrderImage.ImageNameErrorEmptyMnemonic, null);
                    }
                    else
                    {
                        // The invalid set comes from the runtime platform, so the same name can
                        // pass on one system and fail on another; '/' is in the set everywhere.
                        char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                        // IndexOfAny returns -1 when nothing matches, so any index of 0 or more
                        // means a bad character; "front/left" hits '/' at 5 and is rejected.
                        if (0 <= text.IndexOfAny(invalidFileNameChars))
                        {
                            validationResult = new ValidationResult(null, 0, WorkOrderImage.ImageNameErrorInvalidCharactersMnemonic, WorkOrderImage.ImageNameErrorInvalidCharactersMnemonic, null);
                        }
                    }
                }
            }
            return validationResult;
        }
    }
}
