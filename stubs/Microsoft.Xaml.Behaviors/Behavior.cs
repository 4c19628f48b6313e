// Stand-in for the Microsoft.Xaml.Behaviors.Wpf library, which no registry serves here: only what the parts call (Behavior<T>, Interaction.Behaviors).
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Adds behaviour to the element it is attached to; Attach sets AssociatedObject and calls
    /// OnAttached, Detach calls OnDetaching and clears it.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        protected Behavior(Type associatedType)
        {
            this.AssociatedType = associatedType;
        }

        protected Type AssociatedType { get; }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (!this.AssociatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{this.GetType().Name} can only be attached to a {this.AssociatedType.Name}.");
            }

            this.AssociatedObject = dependencyObject;
            this.OnAttached();
        }

        public void Detach()
        {
            if (this.AssociatedObject != null)
            {
                this.OnDetaching();
                this.AssociatedObject = null;
            }
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(this.GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
