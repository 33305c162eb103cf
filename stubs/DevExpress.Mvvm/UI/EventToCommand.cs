// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// EventToCommand: subscribes to the named event of the element it is attached to and executes the
// bound command (with CommandParameter, or the event args).
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI {
    public interface IEventArgsConverter {
        object Convert(object sender, object args);
    }

    public abstract class EventArgsConverterBase<TArgs> : IEventArgsConverter {
        object IEventArgsConverter.Convert(object sender, object args) {
            return args is TArgs typed ? Convert(sender, typed) : null;
        }
        protected abstract object Convert(object sender, TArgs args);
    }

    /// <summary>
    /// Unlike DevExpress's EventToCommand, this stub has no EventArgsConverter property, so an
    /// IEventArgsConverter is never applied. When CommandParameter is null and
    /// PassEventArgsToCommand is set, the raw event args go to the command.
    /// </summary>
    public class EventToCommand : Behavior<DependencyObject> {
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register("EventName", typeof(string), typeof(EventToCommand),
                new PropertyMetadata(null, (d, e) => ((EventToCommand)d).Resubscribe()));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(EventToCommand), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventToCommand), new PropertyMetadata(null));
        public static readonly DependencyProperty PassEventArgsToCommandProperty =
            DependencyProperty.Register("PassEventArgsToCommand", typeof(bool), typeof(EventToCommand), new PropertyMetadata(false));

        public string EventName {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }
        public ICommand Command {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public object CommandParameter {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        public bool PassEventArgsToCommand {
            get { return (bool)GetValue(PassEventArgsToCommandProperty); }
            set { SetValue(PassEventArgsToCommandProperty, value); }
        }

        EventInfo subscribedEvent;
        object subscribedSource;
        Delegate handler;

        protected override void OnAttached() {
            base.OnAttached();
            Subscribe();
        }
        protected override void OnDetaching() {
            Unsubscribe();
            base.OnDetaching();
        }

        void Resubscribe() {
            if(!IsAttached)
                return;
            Unsubscribe();
            Subscribe();
        }
        void Subscribe() {
            object source = AssociatedObject;
            if(source == null || string.IsNullOrEmpty(EventName))
                return;
            EventInfo eventInfo = source.GetType().GetEvent(EventName, BindingFlags.Instance | BindingFlags.Public);
            if(eventInfo == null)
                throw new ArgumentException(string.Format("Event '{0}' not found on {1}.", EventName, source.GetType().Name));
            MethodInfo onEvent = typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onEvent);
            eventInfo.AddEventHandler(source, handler);
            subscribedEvent = eventInfo;
            subscribedSource = source;
        }
        void Unsubscribe() {
            if(subscribedEvent != null && subscribedSource != null && handler != null)
                subscribedEvent.RemoveEventHandler(subscribedSource, handler);
            subscribedEvent = null;
            subscribedSource = null;
            handler = null;
        }

        void OnEvent(object sender, EventArgs args) {
            ICommand command = Command;
            if(command == null)
                return;
            object parameter = CommandParameter;
            if(parameter == null && PassEventArgsToCommand)
                parameter = args;
            if(command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
