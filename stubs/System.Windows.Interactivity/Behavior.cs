// Stand-in for System.Windows.Interactivity (the old Blend SDK assembly, not served by any registry here):
// Behavior<T> and the Interaction.Behaviors attached collection that attaches and detaches behaviours.
// Attaching sets AssociatedObject and calls OnAttached; detaching calls OnDetaching and clears it.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    public abstract class Behavior : Animatable, IAttachedObject
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal Behavior(Type associatedType) { this.associatedType = associatedType; }

        protected DependencyObject AssociatedObject => associatedObject;
        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject) return;
            if (associatedObject != null) throw new InvalidOperationException("The behavior is already attached to another object.");
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"The behavior can only be attached to {associatedType.Name}.");
            associatedObject = dependencyObject;
            if (dependencyObject != null) OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null) return;
            OnDetaching();
            associatedObject = null;
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviours of one element: each one added is attached to it, each one removed is detached.</summary>
    public sealed class BehaviorCollection : ObservableCollection<Behavior>
    {
        private DependencyObject owner;

        /// <summary>
        /// The real collection throws InvalidOperationException when it is already attached to a
        /// different object; this stub just replaces the owner and attaches every behaviour again.
        /// </summary>
        internal void Attach(DependencyObject element)
        {
            owner = element;
            foreach (var b in this) b.Attach(element);
        }

        /// <summary>
        /// Adding the same behaviour instance twice throws InvalidOperationException in
        /// System.Windows.Interactivity; this stub has no such check and inserts the duplicate.
        /// </summary>
        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            if (owner != null) item.Attach(owner);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            if (owner != null) item.Attach(owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var b in this) b.Detach();
            base.ClearItems();
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }
}
