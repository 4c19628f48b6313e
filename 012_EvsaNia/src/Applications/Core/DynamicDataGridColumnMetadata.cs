using System;

namespace Applications.Core.Presentation.Behaviors
{
    /// <summary>
    /// Column metadata whose cell content is of type <typeparamref name="T"/>.
    /// </summary>
    public class DynamicDataGridColumnMetadata<T> : DynamicDataGridColumnMetadata
    {
        public DynamicDataGridColumnMetadata(string id, string bindablePropertyName)
            : base(id, bindablePropertyName, typeof(T))
        {
        }
    }
}
