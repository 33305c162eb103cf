// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served by any registry here): the trigger actions the
// program derives from. Attaching sets AssociatedObject and calls OnAttached, detaching calls OnDetaching;
// a targeted action's Target is the object it is attached to.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Trigger actions attach to one object at a time and check its type. Nothing here ever calls
    /// Invoke or reads IsEnabled, unlike the library, where a trigger invokes an enabled action.
    /// </summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(TriggerAction), new PropertyMetadata(true));

        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal TriggerAction(Type associatedType) { this.associatedType = associatedType; }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        protected DependencyObject AssociatedObject => associatedObject;
        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        protected abstract void Invoke(object parameter);
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject) return;
            if (associatedObject != null) throw new InvalidOperationException("The action is already attached to another object.");
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"The action can only be attached to {associatedType.Name}.");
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

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T)) { }
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>
    /// Target here is always the attached object; the library's TargetedTriggerAction can also aim
    /// at another object through TargetName or TargetObject.
    /// </summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction<DependencyObject> where T : class
    {
        /// <summary>The object the action is attached to.</summary>
        protected T Target => base.AssociatedObject as T;
    }
}
