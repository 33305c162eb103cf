using System;
using System.Dynamic;
using System.Linq.Expressions;

namespace DevExpress.Mvvm.ViewModel
{
    /// <summary>
    /// Reads the member name out of a property lambda. When its parameter type is not written out
    /// (x => x.Myclientid) the lambda is run on a recorder that notes the member it is asked for.
    /// </summary>
    internal static class DynamicMemberName
    {
        public static string Of<TResult>(Func<dynamic, TResult> property)
        {
            var recorder = new Recorder();
            property(recorder);
            if (recorder.Name == null)
                throw new ArgumentException("A property lambda (x => x.Property) is expected.", nameof(property));
            return recorder.Name;
        }

        /// <summary>The member name of a lambda whose parameter type is written out ((MyViewModel x) => x.Property).</summary>
        public static string Of<TViewModel, TProperty>(Expression<Func<TViewModel, TProperty>> property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }

        private sealed class Recorder : DynamicObject
        {
            public string Name { get; private set; }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                Name = binder.Name;
                result = this;
                return true;
            }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = binder.Type.IsValueType ? Activator.CreateInstance(binder.Type) : null;
                return true;
            }
        }
    }
}
