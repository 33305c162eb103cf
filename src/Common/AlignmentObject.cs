/*
 * Wraps a Valstocks enum member as a bindable pair. The constructor stores the given integer in
 * valstockid and the member's ToString() name in libelle, and each setter raises change
 * notification through SetProperty.
 */
using DevExpress.Mvvm;


namespace Galvalia.Common
{
    public class AlignmentObject : BindableBase
    {
        private int _value;

        private string _name;

        public AlignmentObject(int valss, Valstocks alignment)
        {
            valstockid = valss;
            libelle = alignment.ToString();
        }

        public int valstockid
        {
            get { return _value; }
            set { SetProperty(ref _value, value, nameof(valstockid)); }
        }

        public string libelle
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(libelle)); }
        }
    }
}
