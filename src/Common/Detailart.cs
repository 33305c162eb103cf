/*
 * Bindable item with id, code, libelle and isenabled. Each setter goes through
 * BindableBase.SetProperty, which stores the value and raises PropertyChanged only when it
 * differs.
 */
using DevExpress.Mvvm;

namespace Galvalia.Common
{
    public class Detailart:BindableBase
    {
        #region Members
        string _libelle;
        string _code;
        string _id;
        /// <summary>
        /// This is false by default, so a new item reads as not enabled until isenabled is
        /// assigned.
        /// </summary>
        bool _isenabled;

        #endregion

        #region Properties
        public string id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, () => id); }
        }
        public string code
        {
            get { return _code; }
            set { SetProperty(ref _code, value, () => code); }
        }
        public string libelle
        {
            get { return _libelle; }
            set { SetProperty(ref _libelle, value, () => libelle); }
        }

        public bool isenabled
        {
            get { return _isenabled; }
            set { SetProperty(ref _isenabled, value, () => isenabled); }
        }
        #endregion
    }



}
