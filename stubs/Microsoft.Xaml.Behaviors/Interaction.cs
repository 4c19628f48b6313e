// Stand-in for the Microsoft.Xaml.Behaviors.Wpf library, which no registry serves here: the Interaction.Behaviors attached property that XAML fills.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Holds the behaviors of one element; each behavior added is attached to that element and each
    /// one removed is detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += this.OnCollectionChanged;
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (Behavior behavior in e.OldItems ?? new Behavior[0])
            {
                behavior.Detach();
            }

            foreach (Behavior behavior in e.NewItems ?? new Behavior[0])
            {
                behavior.Attach(this.owner);
            }
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection(this.owner);
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("BehaviorCollection", typeof(BehaviorCollection), typeof(Interaction));

        /// <summary>
        /// XAML reads the collection through this getter and adds the declared behaviors to it.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }

            return behaviors;
        }
    }
}
