/*
 * A view model that starts collapsed and carries a settable TargetViewArea string.
 */
using System.Windows;

namespace Applications.Core
{
    public class EmbeddedDialogViewModel : ViewModel
    {
        public string TargetViewArea { get; set; }
        public EmbeddedDialogViewModel ()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
