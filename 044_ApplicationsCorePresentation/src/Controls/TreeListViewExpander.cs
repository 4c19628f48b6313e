/*
 * Adds no members, so it behaves exactly like a plain ToggleButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Applications.Core.Presentation.Controls
{
    public class TreeListViewExpander : ToggleButton
    {
    }
}
