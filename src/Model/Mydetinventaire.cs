/*
 * Represents one inventory line as bindable properties: the product and its inventory, the
 * recorded and counted stock, the gap between them, a site, valuation amounts and an assignment
 * date. Each property setter writes its backing field and then raises PropertyChanged through a
 * wrapper that discards any exception a handler throws. No setter derives one value from another,
 * so ecart and the valuation figures hold whatever the caller assigns.
 */
using System;
using System.ComponentModel;

namespace Galvalia.Model
{
    /// <summary>
    /// Same property pattern as MyDocumentInfodet: assign when the value differs, then notify on
    /// every set, even when nothing changed.
    /// </summary>
    public class Mydetinventaire : INotifyPropertyChanged
    {
        #region "PROPERTIES"
        long _id;
        long _produitid;
        produit _produit;
        inventaire _inventaire;
        long _inventaireid;

        long? _produit2id;

        produit2 _produit2;
        decimal _stockactuelle;
        decimal _stockreel;
        decimal _ecart;
        bool _pointer;
        int _siteid;
        site _site;
        /// <summary>
        /// These backing fields are public; writing them directly bypasses RaisePropertyChanged, so
        /// bound views are not informed.
        /// </summary>
        public decimal _pmp;
        public decimal _valeurachat;
        public decimal _valeurstock;
        public decimal _valeurecart;
        public DateTime _dateaffectaion;
        public decimal _qteav;
        #endregion
        #region "INOTIFY PROPERTIES"
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        /// <summary>
        /// Handler exceptions are caught and dropped, so a failing subscriber cannot make a
        /// property set throw. Because the event is a multicast delegate, however, handlers after
        /// the failing one in the invocation list are not called for that change.
        /// </summary>
        private void RaisePropertyChanged(String fieldName)
        {
            try
            {
                if (PropertyChanged == null)
                    return;
                PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
            }
            catch (Exception)
            { }
        }
        public long id
        {
            get => _id;
            set
            {
                if (_id != value)
                    _id = value;
                RaisePropertyChanged(nameof(id));
            }
        }
        public long produitid
        {
            get => _produitid;
            set
            {
                if (_produitid != value)
                    _produitid = value;
                RaisePropertyChanged(nameof(produitid));
            }
        }

        /// <summary>
        /// produit and produitid are stored separately; assigning one does not update the other.
        /// </summary>
        public produit produit
        {
            get => _produit;
            set
            {
                if (_produit != value)
                    _produit = value;
                RaisePropertyChanged(nameof(produit));
            }
        }
        
        public long inventaireid
        {
            get => _inventaireid;
            set
            {
                if (_inventaireid != value)
                    _inventaireid = value;
                RaisePropertyChanged(nameof(inventaireid));
            }
        }
        
        /// <summary>
        /// inventaire and inventaireid are likewise independent of each other.
        /// </summary>
        public inventaire inventaire
        {
            get => _inventaire;
            set
            {
                if (_inventaire != value)
                    _inventaire = value;
                RaisePropertyChanged(nameof(inventaire));
            }
        }
        public decimal stockactuelle
        {
            get => _stockactuelle;
            set
            {
                if (_stockactuelle != value)
                    _stockactuelle = value;
                RaisePropertyChanged(nameof(stockactuelle));
            }
        }
        public decimal stockreel
        {
            get => _stockreel;
            set
            {
                if (_stockreel != value)
                    _stockreel = value;
                RaisePropertyChanged(nameof(stockreel));
            }
        }
        /// <summary>
        /// Not computed: with stockactuelle 10 and stockreel 8, ecart keeps its previous value (0
        /// by default) rather than becoming -2 or 2.
        /// </summary>
        public decimal ecart
        {
            get => _ecart;
            set
            {
                if (_ecart != value)
                    _ecart = value;
                RaisePropertyChanged(nameof(ecart));
            }
        }
        public bool pointer
        {
            get => _pointer;
            set
            {
                if (_pointer != value)
                    _pointer = value;
                RaisePropertyChanged(nameof(pointer));
            }
        }
        public int siteid
        {
            get => _siteid;
            set
            {
                if (_siteid != value)
                    _siteid = value;
                RaisePropertyChanged(nameof(siteid));
            }
        }

        public site site
        {
            get => _site;
            set
            {
                if (_site != value)
                    _site = value;
                RaisePropertyChanged(nameof(site));
            }
        }

        public decimal pmp
        {
            get => _pmp;
            set
            {
                if (_pmp != value)
                    _pmp = value;
                RaisePropertyChanged(nameof(pmp));
            }
        }

        public decimal valeurachat
        {
            get => _valeurachat;
            set
            {
                if (_valeurachat != value)
                    _valeurachat = value;
                RaisePropertyChanged(nameof(valeurachat));
            }
        }

        /// <summary>
        /// valeurachat, valeurstock and valeurecart are not derived from pmp or the stock
        /// quantities; each must be assigned.
        /// </summary>
        public decimal valeurstock
        {
            get => _valeurstock;
            set
            {
                if (_valeurstock != value)
                    _valeurstock = value;
                RaisePropertyChanged(nameof(valeurstock));
            }
        }

        public decimal valeurecart
        {
            get => _valeurecart;
            set
            {
                if (_valeurecart != value)
                    _valeurecart = value;
                RaisePropertyChanged(nameof(valeurecart));
            }
        }

        /// <summary>
        /// Non-nullable DateTime, so an instance that never had this set reports DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime dateaffectaion
        {
            get => _dateaffectaion;
            set
            {
                if (_dateaffectaion != value)
                    _dateaffectaion = value;
                RaisePropertyChanged(nameof(dateaffectaion));
            }
        }

        public decimal qteav
        {
            get => _qteav;
            set
            {
                if (_qteav != value)
                    _qteav = value;
                RaisePropertyChanged(nameof(qteav));
            }
        }
        #region Constructors
        /// <summary>
        /// Does nothing: decimals start at 0, references at null, pointer at false and siteid at 0.
        /// </summary>
        public Mydetinventaire()
        {

        }
        #endregion
    }


}
