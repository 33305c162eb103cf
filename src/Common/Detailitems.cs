/*
 * Bindable line item holding a Model.produit reference, an id, code, libelle, valeur, an isenabled
 * flag and two parallel groups of sale figures: htvente through ttcvente and the same names
 * suffixed 2. Each setter stores a differing value and then raises PropertyChanged under the
 * property's name, every time. produit is the only auto-property, so assigning it notifies
 * nothing. No figure here is computed from another.
 */
using System.ComponentModel;


namespace Galvalia.Common
{
    public class Detailitems : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string fieldName)
        {
            // Returning early with no subscribers avoids a NullReferenceException on the null
            // delegate.
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }

        #region Members
        /// <summary>
        /// id is a long here, while Detailart keeps its id as a string.
        /// </summary>
        long _id;
        /// <summary>
        /// This field backs libelle, not a property called name, so trace bindings by the property
        /// name.
        /// </summary>
        string _name;
        string _code;
        decimal _valeur;
        bool _isenabled;
        decimal _htvente;
        decimal _remisevente;
        decimal _htnetvente;
        decimal _ttcvente;
        decimal _margevente;

        /// <summary>
        /// The second group mirrors the first field for field. Each pair is independent, so setting
        /// htvente leaves htvente2 untouched.
        /// </summary>
        decimal _htvente2;
        decimal _remisevente2;
        decimal _htnetvente2;
        decimal _margevente2;
        decimal _ttcvente2;
        #endregion
        #region Properties
        public long id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                }
                // Raised on each assignment, including one that repeats the current value.
                this.RaisePropertyChanged("id");
            }
        }
        /// <summary>
        /// This auto-property has no notification, so a view bound to produit is not told when a
        /// different instance is assigned.
        /// </summary>
        public Model.produit produit {get;set;}
        public string code
        {
            get { return _code; }
            set
            {
                if (_code != value)
                {
                    _code = value;
                }
                this.RaisePropertyChanged("code");
            }
        }
        public string libelle
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                }
                this.RaisePropertyChanged("libelle");
            }
        }
        public decimal valeur
        {
            get { return _valeur; }
            set
            {
                // Decimal equality compares values, so assigning 1.00m over a stored 1.0m keeps
                // 1.0m, although the event still fires. A bound format without fixed decimals
                // would keep showing "1.0".
                if (_valeur != value)
                {
                    _valeur = value;
                }
                this.RaisePropertyChanged("valeur");
            }
        }
        public bool isenabled
        {
            get { return _isenabled; }
            set
            {
                if (_isenabled != value)
                {
                    _isenabled = value;
                }
                // Any bound control refreshes on this name, even when isenabled did not change.
                this.RaisePropertyChanged("isenabled");
            }
        }
        public decimal htvente
        {
            get { return _htvente; }
            set
            {
                if (_htvente != value)
                {
                    _htvente = value;
                }
                this.RaisePropertyChanged("htvente");
            }
        }
        public decimal remisevente
        {
            get { return _remisevente; }
            set
            {
                if (_remisevente != value)
                {
                    _remisevente = value;
                }
                this.RaisePropertyChanged("remisevente");
            }
        }
        /// <summary>
        /// htnetvente is stored as given; it is not recomputed from htvente and remisevente. For
        /// example, raising remisevente from 0 to 10 leaves htnetvente unchanged.
        /// </summary>
        public decimal htnetvente
        {
            get { return _htnetvente; }
            set
            {
                if (_htnetvente != value)
                {
                    _htnetvente = value;
                }
                this.RaisePropertyChanged("htnetvente");
            }
        }
        public decimal ttcvente
        {
            get { return _ttcvente; }
            set
            {
                if (_ttcvente != value)
                {
                    _ttcvente = value;
                }
                this.RaisePropertyChanged("ttcvente");
            }
        }
        /// <summary>
        /// margevente is likewise only stored, never derived from the other sale figures here.
        /// </summary>
        public decimal margevente
        {
            get { return _margevente; }
            set
            {
                if (_margevente != value)
                {
                    _margevente = value;
                }
                this.RaisePropertyChanged("margevente");
            }
        }
        public decimal htvente2
        {
            get { return _htvente2; }
            set
            {
                if (_htvente2 != value)
                {
                    _htvente2 = value;
                }
                this.RaisePropertyChanged("htvente2");
            }
        }
        public decimal remisevente2
        {
            get { return _remisevente2; }
            set
            {
                if (_remisevente2 != value)
                {
                    _remisevente2 = value;
                }
                this.RaisePropertyChanged("remisevente2");
            }
        }
        public decimal htnetvente2
        {
            get { return _htnetvente2; }
            set
            {
                if (_htnetvente2 != value)
                {
                    _htnetvente2 = value;
                }
                this.RaisePropertyChanged("htnetvente2");
            }
        }
        public decimal margevente2
        {
            get { return _margevente2; }
            set
            {
                if (_margevente2 != value)
                {
                    _margevente2 = value;
                }
                this.RaisePropertyChanged("margevente2");
            }
        }
        /// <summary>
        /// This last property of the second group notifies under "ttcvente2"; the suffix must stay
        /// in the string for bindings on it to update.
        /// </summary>
        public decimal ttcvente2
        {
            get { return _ttcvente2; }
            set
            {
                if (_ttcvente2 != value)
                {
                    _ttcvente2 = value;
                }
                this.RaisePropertyChanged("ttcvente2");
            }
        }







        #endregion
    }
}
