/*
 * Holds a channel's id, name and display order in private fields, each exposed through a
 * non-inlined get/set pair with no checks.
 */
using System.Runtime.CompilerServices;

namespace Common.Models
{
    public class DLChannel
    {
        private string id;
        private string name;
        private int displayOrder;
        public string Id { [MethodImpl(MethodImplOptions.NoInlining)] get { return id; } [MethodImpl(MethodImplOptions.NoInlining)] set { id = value; } }

        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get { return name; } [MethodImpl(MethodImplOptions.NoInlining)] set { name = value; } }

        /// <summary>
        /// The value is stored as given; nothing here validates or sorts by it.
        /// </summary>
        public int DisplayOrder { [MethodImpl(MethodImplOptions.NoInlining)] get { return displayOrder; } [MethodImpl(MethodImplOptions.NoInlining)] set { displayOrder = value; } }
    }
}
