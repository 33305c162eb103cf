// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// Messenger.Default: Register / Send / Unregister with tokens, message-target types and inherited
// messages; messages are delivered for real, synchronously. Recipients are held weakly when the
// action is one of their own methods (as the library's default messenger does).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Mvvm {
    /// <summary>
    /// The interface here has only Unregister(recipient), whereas the library's IMessenger can also
    /// unregister one action for a given recipient and token.
    /// </summary>
    public interface IMessenger {
        void Register<TMessage>(object recipient, object token, bool receiveInheritedMessages, Action<TMessage> action);
        void Send<TMessage>(TMessage message, Type messageTargetType = null, object token = null);
        void Unregister(object recipient);
    }

    /// <summary>
    /// This class has only the parameterless constructor, whereas the library's Messenger can also
    /// be built with a thread-safety flag and a choice between weak and strong action references.
    /// </summary>
    public class Messenger : IMessenger {
        static IMessenger defaultMessenger;
        public static IMessenger Default {
            get { return defaultMessenger ?? (defaultMessenger = new Messenger()); }
            set { defaultMessenger = value; }
        }

        sealed class Registration {
            public Type MessageType;
            public object Token;
            public bool ReceiveInheritedMessages;
            public WeakReference RecipientRef;
            public object StrongTarget;       // closure object or null
            public WeakReference TargetRef;   // the recipient itself when the action is its own method
            public MethodInfo Method;
            public Action<object> Action;

            public object Recipient { get { return RecipientRef?.Target; } }
            public bool IsAlive {
                get {
                    if(RecipientRef != null && !RecipientRef.IsAlive)
                        return false;
                    return TargetRef == null || TargetRef.IsAlive;
                }
            }
            public void Invoke(object message) {
                if(TargetRef == null) {
                    Action(message);
                    return;
                }
                object target = TargetRef.Target;
                if(target == null)
                    return;
                try {
                    Method.Invoke(target, new[] { message });
                } catch(TargetInvocationException e) when(e.InnerException != null) {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        readonly object sync = new object();
        readonly List<Registration> registrations = new List<Registration>();

        public void Register<TMessage>(object recipient, object token, bool receiveInheritedMessages, Action<TMessage> action) {
            if(action == null)
                throw new ArgumentNullException("action");
            var registration = new Registration {
                MessageType = typeof(TMessage),
                Token = token,
                ReceiveInheritedMessages = receiveInheritedMessages,
                RecipientRef = recipient != null ? new WeakReference(recipient) : null,
                Method = action.Method,
                Action = m => action((TMessage)m),
            };
            if(recipient != null && ReferenceEquals(action.Target, recipient)) {
                registration.TargetRef = new WeakReference(recipient);
                registration.Action = null;
            } else {
                registration.StrongTarget = action.Target;
            }
            lock(sync) {
                registrations.Add(registration);
            }
        }

        public void Send<TMessage>(TMessage message, Type messageTargetType = null, object token = null) {
            List<Registration> targets;
            lock(sync) {
                registrations.RemoveAll(r => !r.IsAlive);
                targets = registrations.Where(r => Matches(r, typeof(TMessage), message, messageTargetType, token)).ToList();
            }
            foreach(Registration registration in targets)
                registration.Invoke(message);
        }

        static bool Matches(Registration r, Type staticMessageType, object message, Type messageTargetType, object token) {
            if(!Equals(r.Token, token))
                return false;
            Type messageType = message != null ? message.GetType() : staticMessageType;
            if(r.MessageType != messageType && r.MessageType != staticMessageType) {
                if(!r.ReceiveInheritedMessages || !r.MessageType.IsAssignableFrom(messageType))
                    return false;
            }
            if(messageTargetType != null) {
                object recipient = r.Recipient;
                if(recipient == null || !messageTargetType.IsInstanceOfType(recipient))
                    return false;
            }
            return true;
        }

        public void Unregister(object recipient) {
            lock(sync) {
                registrations.RemoveAll(r => r.RecipientRef != null && ReferenceEquals(r.Recipient, recipient));
            }
        }
    }

    public static class MessengerExtensions {
        public static void Register<TMessage>(this IMessenger messenger, object recipient, Action<TMessage> action) {
            messenger.Register(recipient, null, false, action);
        }
        public static void Register<TMessage>(this IMessenger messenger, object recipient, object token, Action<TMessage> action) {
            messenger.Register(recipient, token, false, action);
        }
        public static void Send<TMessage>(this IMessenger messenger, TMessage message) {
            messenger.Send(message, null, null);
        }
        public static void Send<TMessage>(this IMessenger messenger, TMessage message, object token) {
            messenger.Send(message, null, token);
        }
    }
}
