/*
 * Bindable id, typeid and libelle text, each setter raising PropertyChanged through SetProperty
 * only when its value changes.
 */
using DevExpress.Mvvm;

namespace Galvalia.ViewModels
{
    public class TypeReglementDoc : BindableBase
    {
        private int _id;
        private int _typeid;
        private string _libelle;

        public int id { get => _id; set => SetProperty(ref _id, value); }

        public int typeid { get => _typeid; set => SetProperty(ref _typeid, value); }

        public string libelle { get => _libelle; set => SetProperty(ref _libelle, value); }
    }

}
