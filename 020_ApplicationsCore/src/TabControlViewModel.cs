/*
 * Defines a tab container over selectable item view models, adding only an empty constructor.
 */
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class TabControlViewModel<T> : ContainerViewModel<T>
        where T : CollectionItemViewModel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TabControlViewModel()
        {
        }
    }
}
