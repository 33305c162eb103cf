/*
 * Wraps a Typereglement enum member as a bindable pair. The constructor stores the given integer
 * in typeid and the member's ToString() name in libelle, and each setter notifies through
 * SetProperty.
 */
using DevExpress.Mvvm;

namespace Galvalia.Common
{
    public class TypereglementObject : BindableBase
    {
        private int _value;

        private string _name;
        

        public TypereglementObject(int valss, Typereglement alignment)
        {
            typeid = valss;
            libelle = alignment.ToString();
        }
        public int typeid
        {
            get { return _value; }
            set { SetProperty(ref _value, value, nameof(typeid)); }
        }

        public string libelle
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(libelle)); }
        }
    }
}
