/*
 * Bindable row carrying code, libelle, valeur, taux, priorite and isenabled. Each setter is routed
 * through BindableBase.SetProperty, so PropertyChanged fires only on a real change. No relation
 * between valeur and taux is enforced here; both are stored as given.
 */
using DevExpress.Mvvm;

namespace Galvalia.Common
{
    public class Detailitemsremise:BindableBase
    {
        #region Members
        string _libelle;
        string _code;
        decimal _valeur;
        decimal _taux;
        /// <summary>
        /// priorite defaults to 0, and nothing in this class orders rows by it.
        /// </summary>
        int _priorite;
        bool _isenabled;
        #endregion

        #region Properties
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
        public decimal valeur
        {
            get { return _valeur; }
            // The lambda names the property for notification, so renaming the property keeps the
            // notified name in step.
            set { SetProperty(ref _valeur, value, () => valeur); }
        }
        public decimal taux
        {
            get { return _taux; }
            set { SetProperty(ref _taux, value, () => taux); }
        }
        public int priorite
        {
            get { return _priorite; }
            set { SetProperty(ref _priorite, value, () => priorite); }
        }

        public bool isenabled
        {
            get { return _isenabled; }
            set { SetProperty(ref _isenabled, value, () => isenabled); }
        }
        #endregion
    }



}
