/*
 * Holds the values of one document line as bindable properties: product identity, document type
 * and number, unit prices, discounts, quantity, four taxes plus VAT with their amounts, totals,
 * and width, length and surface. Every property except ordre writes its private or public backing
 * field and then raises PropertyChanged through RaisePropertyChanged, so views bound to an
 * instance refresh on each assignment. No setter derives one value from another: totals, tax
 * amounts and surface are stored exactly as callers assign them, so the caller must keep them
 * consistent.
 */
using System.ComponentModel;

namespace Galvalia.Model
{
    /// <summary>
    /// MyMasterObjectSource exposes these rows as MyDocumentInfodets, so an instance here is one
    /// element of that collection.
    /// </summary>
    public class MyDocumentInfodet : INotifyPropertyChanged
    {
        #region "PROPERTIES"
        int _id;
        long _produitid;
        string _produitcode;
        /// <summary>
        /// Several backing fields, such as this one and the tax, total, description, tiers and size
        /// fields below, are public. Writing them directly skips RaisePropertyChanged, so bound
        /// views are not told of the change; assign through the property when a view must update.
        /// </summary>
        public string _typedoc;
        public long _numero;
        string _produitlibelle;
        string _reference;
        int _taxefamille;
        decimal _ht;
        decimal _ttc;
        decimal _totalht;
        decimal _remise;
        decimal _remise2;
        decimal _qte;
        public decimal _taxe1;
        public decimal _vtaxe1;
        public decimal _taxe2;
        public decimal _vtaxe2;
        public decimal _taxe3;
        public decimal _vtaxe3;
        public decimal _taxe4;
        public decimal _vtaxe4;
        public decimal _tva;
        public decimal _vtva;
        public decimal _totalttc;
        decimal _totalhtnet;
        decimal _totalttcnet;
        public string _description;
        public string _tiers;
        public decimal _largeur;
        public decimal _longueur;
        public decimal _surface;
        /// <summary>
        /// Reached from outside only through IsSelected, which raises the notification.
        /// </summary>
        private bool isSelected;
        #endregion
        #region "INOTIFY PROPERTIES"
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// With no subscribers the event is null and the call returns without doing anything.
        /// Callers pass nameof(...), so renaming a property keeps the reported name in step.
        /// </summary>
        private void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null)
                return;
            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        /// <summary>
        /// The if guards only the assignment; the notification is raised on every set, including
        /// when the new value equals the old one, so handlers run even for unchanged values.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                    isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
        /// <summary>
        /// Each setter below follows the IsSelected pattern: assign when different, then always
        /// notify.
        /// </summary>
        public int id
        {
            get => _id;
            set
            {
                if (_id != value)
                    _id = value;
                RaisePropertyChanged(nameof(id));
            }
        }
        /// <summary>
        /// The only auto-property in the class: it has no backing field and raises no notification,
        /// so bindings do not see changes to it.
        /// </summary>
        public int ordre { get; set; }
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
        public string typedoc
        {
            get => _typedoc;
            set
            {
                if (_typedoc != value)
                    _typedoc = value;
                RaisePropertyChanged(nameof(typedoc));
            }
        }
        public long numero
        {
            get => _numero;
            set
            {
                if (_numero != value)
                    _numero = value;
                RaisePropertyChanged(nameof(numero));
            }
        }
        public string produitcode
        {
            get => _produitcode;
            set
            {
                if (_produitcode != value)
                    _produitcode = value;
                RaisePropertyChanged(nameof(produitcode));
            }
        }
        public int taxefamille
        {
            get => _taxefamille;
            set
            {
                if (_taxefamille != value)
                    _taxefamille = value;
                RaisePropertyChanged(nameof(taxefamille));
            }
        }
        
        public string produitlibelle
        {
            get => _produitlibelle;
            set
            {
                if (_produitlibelle != value)
                    _produitlibelle = value;
                RaisePropertyChanged(nameof(produitlibelle));
            }
        }
        public string reference
        {
            get => _reference;
            set
            {
                if (_reference != value)
                    _reference = value;
                RaisePropertyChanged(nameof(reference));
            }
        }
        /// <summary>
        /// ht and ttc are independent; setting ht does not update ttc, totalht or totalttc. With
        /// qte 3 and ht 10, totalht keeps its previous value (0 on a new instance) until assigned.
        /// </summary>
        public decimal ht
        {
            get => _ht;
            set
            {
                if (_ht != value)
                    _ht = value;
                RaisePropertyChanged(nameof(ht));
            }
        }
        public decimal ttc
        {
            get => _ttc;
            set
            {
                if (_ttc != value)
                    _ttc = value;
                RaisePropertyChanged(nameof(ttc));
            }
        }
        /// <summary>
        /// Both discounts are stored as given; no setter applies them to totalhtnet or totalttcnet.
        /// </summary>
        public decimal remise
        {
            get => _remise;
            set
            {
                if (_remise != value)
                    _remise = value;
                RaisePropertyChanged(nameof(remise));
            }
        }
        public decimal remise2
        {
            get => _remise2;
            set
            {
                if (_remise2 != value)
                    _remise2 = value;
                RaisePropertyChanged(nameof(remise2));
            }
        }
    
        /// <summary>
        /// Rates taxe1 to taxe4 and tva pair with the amounts vtaxe1 to vtaxe4 and vtva further
        /// down, but no setter links a rate to its amount.
        /// </summary>
        public decimal taxe1
        {
            get => _taxe1;
            set
            {
                if (_taxe1 != value)
                    _taxe1 = value;
                RaisePropertyChanged(nameof(taxe1));
            }
        }
        public decimal taxe2
        {
            get => _taxe2;
            set
            {
                if (_taxe2 != value)
                    _taxe2 = value;
                RaisePropertyChanged(nameof(taxe2));
            }
        }
        public decimal taxe3
        {
            get => _taxe3;
            set
            {
                if (_taxe3 != value)
                    _taxe3 = value;
                RaisePropertyChanged(nameof(taxe3));
            }
        }
        public decimal taxe4
        {
            get => _taxe4;
            set
            {
                if (_taxe4 != value)
                    _taxe4 = value;
                RaisePropertyChanged(nameof(taxe4));
            }
        }
        public decimal tva
        {
            get => _tva;
            set
            {
                if (_tva != value)
                    _tva = value;
                RaisePropertyChanged(nameof(tva));
            }
        }
        /// <summary>
        /// Amount properties; with taxe1 set and vtaxe1 never assigned, vtaxe1 stays 0.
        /// </summary>
        public decimal vtaxe1
        {
            get => _vtaxe1;
            set
            {
                if (_vtaxe1 != value)
                    _vtaxe1 = value;
                RaisePropertyChanged(nameof(vtaxe1));
            }
        }
        public decimal vtaxe2
        {
            get => _vtaxe2;
            set
            {
                if (_vtaxe2 != value)
                    _vtaxe2 = value;
                RaisePropertyChanged(nameof(vtaxe2));
            }
        }
        public decimal vtaxe3
        {
            get => _vtaxe3;
            set
            {
                if (_vtaxe3 != value)
                    _vtaxe3 = value;
                RaisePropertyChanged(nameof(vtaxe3));
            }
        }
        public decimal vtaxe4
        {
            get => _vtaxe4;
            set
            {
                if (_vtaxe4 != value)
                    _vtaxe4 = value;
                RaisePropertyChanged(nameof(vtaxe4));
            }
        }
        public decimal vtva
        {
            get => _vtva;
            set
            {
                if (_vtva != value)
                    _vtva = value;
                RaisePropertyChanged(nameof(vtva));
            }
        }
        public decimal totalht
        {
            get => _totalht;
            set
            {
                if (_totalht != value)
                    _totalht = value;
                RaisePropertyChanged(nameof(totalht));
            }
        }
        /// <summary>
        /// Decimal, so fractional quantities are allowed. No range check is made: zero or negative
        /// values are stored as they are.
        /// </summary>
        public decimal qte
        {
            get => _qte;
            set
            {
                if (_qte != value)
                    _qte = value;
                RaisePropertyChanged(nameof(qte));
            }
        }
        
        /// <summary>
        /// Net totals are separate fields from totalht and totalttc and are never computed from
        /// them or from the discounts.
        /// </summary>
        public decimal totalhtnet
        {
            get => _totalhtnet;
            set
            {
                if (_totalhtnet != value)
                    _totalhtnet = value;
                RaisePropertyChanged(nameof(totalhtnet));
            }
        }
        public decimal totalttc
        {
            get => _totalttc;
            set
            {
                if (_totalttc != value)
                    _totalttc = value;
                RaisePropertyChanged(nameof(totalttc));
            }
        }
        public decimal totalttcnet
        {
            get => _totalttcnet;
            set
            {
                if (_totalttcnet != value)
                    _totalttcnet = value;
                RaisePropertyChanged(nameof(totalttcnet));
            }
        }
        /// <summary>
        /// Strings accept null; string != compares by value, so reassigning equal text leaves the
        /// field unchanged but still notifies.
        /// </summary>
        public string description
        {
            get => _description;
            set
            {
                if (_description != value)
                    _description = value;
                RaisePropertyChanged(nameof(description));
            }
        }

        public string tiers
        {
            get => _tiers;
            set
            {
                if (_tiers != value)
                    _tiers = value;
                RaisePropertyChanged(nameof(tiers));
            }
        }
        /// <summary>
        /// largeur, longueur and surface are independent. Setting largeur 2 and longueur 3 leaves
        /// surface at its previous value (0 by default) rather than 6.
        /// </summary>
        public decimal largeur
        {
            get => _largeur;
            set
            {
                if (_largeur != value)
                    _largeur = value;
                RaisePropertyChanged(nameof(largeur));
            }
        }
        public decimal longueur
        {
            get => _longueur;
            set
            {
                if (_longueur != value)
                    _longueur = value;
                RaisePropertyChanged(nameof(longueur));
            }
        }
        public decimal surface
        {
            get => _surface;
            set
            {
                if (_surface != value)
                    _surface = value;
                RaisePropertyChanged(nameof(surface));
            }
        }
    }


}
