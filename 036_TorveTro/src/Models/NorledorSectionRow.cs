/*
 * Holds one display row at run time. Unlike NorledorRowMetadata, which refers to parameters by id
 * strings, it carries the IParameter objects themselves, along with the row type, visibility
 * flags, color and display order.
 */
using Common;
using Applications.Core;
using Common.Models;
using BaseServices.Models;

namespace TorveTro.Models
{
    public class NorledorSectionRow
    {
        private IParameter parameter;
        private string rowType;
        private IParameter buttonParameter;
        private IParameter valueParameter;
        /// <summary>
        /// Button text has no matching field in NorledorRowMetadata, so it cannot come from the row
        /// JSON directly.
        /// </summary>
        private string buttonText;
        private bool buttonVisible;
        private bool valueVisible;
        private string color;
        /// <summary>
        /// Display order stays a string here, the same as in the row metadata.
        /// </summary>
        private string displayOrder;

        public IParameter Parameter { get => parameter; set => parameter = value; }
        public string RowType { get => rowType; set => rowType = value; }
        public IParameter ButtonParameter { get => buttonParameter; set => buttonParameter = value; }
        public IParameter ValueParameter { get => valueParameter; set => valueParameter = value; }
        public string ButtonText { get => buttonText; set => buttonText = value; }
        public bool ButtonVisible { get => buttonVisible; set => buttonVisible = value; }
        public bool ValueVisible { get => valueVisible; set => valueVisible = value; }
        public string Color { get => color; set => color = value; }
        public string DisplayOrder { get => displayOrder; set => displayOrder = value; }
    }
}
