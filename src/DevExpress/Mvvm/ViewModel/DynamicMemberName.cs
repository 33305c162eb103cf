using System;
using System.Dynamic;

namespace DevExpress.Mvvm.ViewModel
{
    /// <summary>
    /// Reads the member name out of a property lambda whose parameter type is not written out
    /// (x => x.Myclientid): the lambda is run on a recorder that notes the member it is asked for.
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
