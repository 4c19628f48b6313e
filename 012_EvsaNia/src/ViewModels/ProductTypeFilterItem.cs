using System;

using EltaNia.Models.Feature.DTSF;

using Applications.Core;
using Common;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// View model that holds information.
    /// </summary>
    public class ProductTypeFilterItem : CollectionItemViewModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the item whether its name should be displayed in
        /// italic font text or not.
        /// </summary>
        public bool IsItalic { get; set; }

        /// <summary>
        /// Gets or sets an <see cref="Action"/> that will be called when
        /// it selection changes.
        /// </summary>
        public Action SelectionChanged { get; set; }
    }
}
