using System;

namespace Applications.Core.DataModel
{
    /// <summary>
    /// <see cref="IColumnBindingMetadata"/> provides metadata descriptions for a single column in the data
    /// model. Metadata column doesn't necessarily match 1:1 to an actual data column.
    /// </summary>
    public interface IColumnBindingMetadata
    {
        /// <summary>
        /// Unique identifier for the column
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Display name for the column
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Bindable property name
        /// </summary>
        string BindablePropertyName { get; }

        /// <summary>
        /// Column's data value type
        /// </summary>
        Type ContentType { get; }

        /// <summary>
        /// Columns display order. Columns with order zero are in no specific order
        /// </summary>
        int DisplayOrder { get; set; }

        /// <summary>
        /// <see langword="true" /> if column's content is readonly
        /// </summary>
        bool IsReadOnly { get; set; }
    }
}
