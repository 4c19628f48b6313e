/*
 * Marks every Expanded event from the attached TreeViewItem as handled, so bubbling handlers on
 * ancestors that don't ask for handled events never see it; the item's own expansion is not
 * reversed.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Applications.Core.Presentation.Behaviors;

public class TreeViewItemCanExpandBehavior : Behavior<TreeViewItem>
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDetaching()
    {
        base.OnDetaching();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.Expanded += LockOnExpand;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void LockOnExpand(object d, RoutedEventArgs e)
    {
        e.Handled = true;
    }
}
