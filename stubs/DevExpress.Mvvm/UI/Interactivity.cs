// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// Interaction.Behaviors (the attached behavior collection of the XAML), Behavior / Behavior<T>
// with AssociatedObject, OnAttached and OnDetaching. The collection is a Freezable that the host
// element owns, so bindings inside behaviors see the host's DataContext and names.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace DevExpress.Mvvm.UI.Interactivity {
    /// <summary>
    /// Attaches behaviors to a WPF element. Interaction.GetBehaviors creates a BehaviorCollection
    /// for an element on first use and stores it in an attached property, whose change callback
    /// binds the collection to that element. From then on, the collection attaches each behavior it
    /// holds. On every change it detaches the behaviors no longer present and attaches the new
    /// ones, keeping its own list so that none is attached twice. Attach rejects a host of the
    /// wrong type and then calls OnAttached, while Detach calls OnDetaching before clearing the
    /// host.
    /// </summary>
    [RuntimeNameProperty("Name")]
    public abstract class AttachableObjectBase : Animatable {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(AttachableObjectBase), new PropertyMetadata(null));

        readonly Type associatedType;
        DependencyObject associatedObject;

        protected AttachableObjectBase(Type associatedType) {
            this.associatedType = associatedType ?? typeof(DependencyObject);
        }

        public string Name {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        public bool IsAttached { get { return associatedObject != null; } }
        protected DependencyObject AssociatedObject {
            get {
                ReadPreamble();
                return associatedObject;
            }
        }

        public void Attach(DependencyObject obj) {
            if(ReferenceEquals(obj, associatedObject))
                return;
            if(associatedObject != null)
                throw new InvalidOperationException("This object is already attached to another element.");
            if(obj != null && !associatedType.IsInstanceOfType(obj))
                throw new InvalidOperationException(string.Format("{0} can only be attached to {1}.", GetType().Name, associatedType.Name));
            WritePreamble();
            associatedObject = obj;
            WritePostscript();
            if(obj != null)
                OnAttached();
        }
        public void Detach() {
            if(associatedObject == null)
                return;
            OnDetaching();
            WritePreamble();
            associatedObject = null;
            WritePostscript();
        }
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior : AttachableObjectBase {
        protected Behavior(Type associatedType) : base(associatedType) { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject {
        protected Behavior() : base(typeof(T)) { }
        protected new T AssociatedObject { get { return (T)base.AssociatedObject; } }
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior> {
        DependencyObject associatedObject;
        readonly List<Behavior> attached = new List<Behavior>();

        public BehaviorCollection() {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject obj) {
            if(ReferenceEquals(obj, associatedObject))
                return;
            associatedObject = obj;
            foreach(Behavior behavior in this)
                AttachBehavior(behavior);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if(associatedObject == null)
                return;
            var current = new HashSet<Behavior>(this);
            foreach(Behavior behavior in attached.ToArray()) {
                if(!current.Contains(behavior)) {
                    behavior.Detach();
                    attached.Remove(behavior);
                }
            }
            foreach(Behavior behavior in this)
                AttachBehavior(behavior);
        }

        void AttachBehavior(Behavior behavior) {
            if(attached.Contains(behavior))
                return;
            behavior.Attach(associatedObject);
            attached.Add(behavior);
        }

        protected override Freezable CreateInstanceCore() {
            return new BehaviorCollection();
        }
    }

    public static class Interaction {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction),
                new PropertyMetadata(null, OnBehaviorsChanged));

        public static BehaviorCollection GetBehaviors(DependencyObject d) {
            BehaviorCollection behaviors = (BehaviorCollection)d.GetValue(BehaviorsProperty);
            if(behaviors == null) {
                behaviors = new BehaviorCollection();
                d.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((BehaviorCollection)e.NewValue)?.Attach(d);
        }
    }
}
