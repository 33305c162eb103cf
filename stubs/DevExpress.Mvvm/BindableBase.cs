// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// BindableBase, the INotifyPropertyChanged base of the program's view models and bindable rows.
// It stores values, compares them and raises PropertyChanged for real.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DevExpress.Mvvm {
    public abstract class BindableBase : INotifyPropertyChanged {
        Dictionary<string, object> propertyBag;
        Dictionary<string, object> PropertyBag { get { return propertyBag ?? (propertyBag = new Dictionary<string, object>()); } }

        public event PropertyChangedEventHandler PropertyChanged;

        public static string GetPropertyName<T>(Expression<Func<T>> expression) {
            return GetPropertyNameFast(expression);
        }
        internal static string GetPropertyNameFast(LambdaExpression expression) {
            Expression body = expression.Body;
            if(body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            MemberExpression member = body as MemberExpression;
            if(member == null)
                throw new ArgumentException("MemberExpression is expected in expression.Body", "expression");
            return member.Member.Name;
        }

        // Property bag ------------------------------------------------------------------------
        protected T GetProperty<T>(Expression<Func<T>> expression) {
            return GetPropertyCore<T>(GetPropertyName(expression));
        }
        protected T GetValue<T>([CallerMemberName] string propertyName = null) {
            return GetPropertyCore<T>(propertyName);
        }
        T GetPropertyCore<T>(string propertyName) {
            object val;
            if(propertyBag != null && propertyBag.TryGetValue(propertyName, out val))
                return (T)val;
            return default(T);
        }

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value) {
            return SetPropertyCore(GetPropertyName(expression), value, (Action<T>)null);
        }
        protected bool SetProperty<T>(Expression<Func<T>> expression, T value, Action changedCallback) {
            return SetPropertyCore(GetPropertyName(expression), value, old => changedCallback?.Invoke());
        }
        protected bool SetProperty<T>(Expression<Func<T>> expression, T value, Action<T> changedCallback) {
            return SetPropertyCore(GetPropertyName(expression), value, changedCallback);
        }
        protected bool SetValue<T>(T value, [CallerMemberName] string propertyName = null) {
            return SetPropertyCore(propertyName, value, (Action<T>)null);
        }
        protected bool SetValue<T>(T value, Action changedCallback, [CallerMemberName] string propertyName = null) {
            return SetPropertyCore(propertyName, value, old => changedCallback?.Invoke());
        }
        protected bool SetValue<T>(T value, Action<T> changedCallback, [CallerMemberName] string propertyName = null) {
            return SetPropertyCore(propertyName, value, changedCallback);
        }
        bool SetPropertyCore<T>(string propertyName, T value, Action<T> changedCallback) {
            T oldValue = GetPropertyCore<T>(propertyName);
            if(EqualityComparer<T>.Default.Equals(oldValue, value))
                return false;
            PropertyBag[propertyName] = value;
            RaisePropertyChanged(propertyName);
            changedCallback?.Invoke(oldValue);
            return true;
        }

        // Backing fields ----------------------------------------------------------------------
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null) {
            return SetProperty(ref storage, value, propertyName, (Action)null);
        }
        protected bool SetProperty<T>(ref T storage, T value, string propertyName, Action changedCallback) {
            if(EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            changedCallback?.Invoke();
            return true;
        }
        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression) {
            return SetProperty(ref storage, value, GetPropertyName(expression), (Action)null);
        }
        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression, Action changedCallback) {
            return SetProperty(ref storage, value, GetPropertyName(expression), changedCallback);
        }
        protected bool SetValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = null) {
            return SetProperty(ref storage, value, propertyName, (Action)null);
        }

        // Notification ------------------------------------------------------------------------
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression) {
            RaisePropertyChanged(GetPropertyName(expression));
        }
        protected void RaisePropertiesChanged(params string[] propertyNames) {
            if(propertyNames == null || propertyNames.Length == 0) {
                RaisePropertyChanged(string.Empty);
                return;
            }
            foreach(string name in propertyNames)
                RaisePropertyChanged(name);
        }
        protected void RaisePropertiesChanged<T1, T2>(Expression<Func<T1>> expression1, Expression<Func<T2>> expression2) {
            RaisePropertyChanged(expression1);
            RaisePropertyChanged(expression2);
        }
        protected void RaisePropertiesChanged<T1, T2, T3>(Expression<Func<T1>> expression1, Expression<Func<T2>> expression2, Expression<Func<T3>> expression3) {
            RaisePropertyChanged(expression1);
            RaisePropertyChanged(expression2);
            RaisePropertyChanged(expression3);
        }

        // Used by the POCO extensions (this.RaisePropertyChanged(x => x.Prop)) on a BindableBase.
        internal void RaisePropertyChangedInternal(string propertyName) {
            RaisePropertyChanged(propertyName);
        }
    }
}
