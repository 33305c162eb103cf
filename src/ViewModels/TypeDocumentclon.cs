/*
 * Bindable id/libelle pair: each setter goes through SetProperty, which stores the value and
 * raises PropertyChanged only when the new value differs from the old one.
 */
using DevExpress.Mvvm;

namespace Galvalia.ViewModels
{
    public class TypeDocumentclon : BindableBase
    {
        private int _id;

        public int id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, nameof(id)); }
        }
        private string _libelle;

        public string libelle
        {
            get { return _libelle; }
            set { SetProperty(ref _libelle, value, nameof(libelle)); }
        }
    }

}
