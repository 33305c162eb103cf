/*
 * Bindable line record holding the ids detfcid, fcommandid and produitid, a Model.produit
 * reference, a taxefamilleid, unit amounts ht and ttc, qte, the totals totalht, totalhtnet,
 * totalttc and totalttcnet, remise and remise2, four taxe/vtaxe pairs, tva/vtva, a description,
 * qtelivree, resteqte, qtealivree and an iselected flag. Each exposed setter stores a differing
 * value and then raises PropertyChanged with a literal name. No value is derived from another
 * here, so callers set each one, including both produit and produitid.
 */
using System;
using System.ComponentModel;

namespace Galvalia.Common
{
  public class FCommandeTolivraison:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null) return;
            // Invoked only when a handler exists; with none attached, an assignment does nothing
            // beyond storing the value.
            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }

        #region Members
        long _detfcid;
        long _fcommandeid;
        Model.produit _produit;
        long _produitid;
        int _taxefamilleid;
         
        decimal _ht;
        decimal _ttc;
        decimal _qte;
        decimal _totalht;
        decimal _remise;
        decimal _remise2;
        decimal _totalhtnet;
        decimal _taxe1;
        decimal _vtaxe1;
        decimal _taxe2;
        decimal _vtaxe2;
        decimal _taxe3;
        decimal _vtaxe3;
        decimal _taxe4;
        decimal _vtaxe4;
        decimal _tva;
        decimal _vtva;

        decimal _totalttc;
        decimal _totalttcnet;

        long? _detfdevisid;
        decimal _qtetrans;
        int _siteid;
        System.DateTime _date;
        string _description;

        decimal _qtelivree;
        decimal _resteqte;
        decimal _qtealivree;
        bool _iselected;
        #endregion
        #region Prpieties
        public long detfcid
        {
            get { return _detfcid; }
            set
            {
                if (_detfcid != value)
                {
                    _detfcid = value;
                }
                // Fires on every assignment to detfcid, changed or not.
                this.RaisePropertyChanged("detfcid");
            }
        }

           /// <summary>
           /// The property is fcommandid while its field is _fcommandeid. The notification string
           /// follows the property, which is what bindings resolve.
           /// </summary>
           public long fcommandid
        {
            get { return _fcommandeid; }
            set
            {
                if (_fcommandeid != value)
                {
                    _fcommandeid = value;
                }
                this.RaisePropertyChanged("fcommandid");
            }
        }

        public Model.produit produit
        {
           get { return _produit; }
           set
           {
               // Unless Model.produit defines its own != operator, this compares references. A
               // different instance with equal data still replaces the stored one.
               if (_produit != value)
               {
                    _produit = value;
               }
               // Raised even when the same instance is assigned again, so bound views re-read the
               // product's members after an in-place edit.
               this.RaisePropertyChanged("produit");
           }
        }

        public long produitid
        {
            get { return _produitid; }
            set
            {
                if (_produitid != value)
                {
                    // produitid is not synchronised with produit. For example, assigning a new
                    // produit leaves produitid at its previous number.
                    _produitid = value;
                }
                this.RaisePropertyChanged("produitid");
            }
        }

        /// <summary>
        /// taxefamilleid is an int while the other ids here are longs, so it cannot hold values
        /// above int.MaxValue.
        /// </summary>
        public int taxefamilleid
        {
            get { return _taxefamilleid; }
            set
            {
                if (_taxefamilleid != value)
                {
                    _taxefamilleid = value;
                }
                this.RaisePropertyChanged("taxefamilleid");
            }
        }

        public decimal ht
        {
            get { return _ht; }
            set
            {
                if (_ht != value)
                {
                    _ht = value;
                }
                // ht and ttc are stored independently; setting ht does not recompute ttc.
                this.RaisePropertyChanged("ht");
            }
        }

        public decimal ttc
        {
            get { return _ttc; }
            set
            {
                if (_ttc != value)
                {
                    _ttc = value;
                }
                this.RaisePropertyChanged("ttc");
            }
        }

        public decimal qte
        {
            get { return _qte; }
            set
            {
                if (_qte != value)
                {
                    _qte = value;
                }
                // Changing qte does not touch totalht. For example, qte going from 2 to 3 with ht
                // 10 leaves totalht at whatever was last assigned, not 30.
                this.RaisePropertyChanged("qte");
            }
        }

        public decimal totalht
        {
            get { return _totalht; }
            set
            {
                if (_totalht != value)
                {
                    _totalht = value;
                }
                this.RaisePropertyChanged("totalht");
            }
        }

        public decimal remise
        {
            get { return _remise; }
            set
            {
                if (_remise != value)
                {
                    _remise = value;
                }
                // remise and remise2 are separate fields, and neither feeds totalhtnet here.
                this.RaisePropertyChanged("remise");
            }
        }
        public decimal remise2
        {
            get { return _remise2; }
            set
            {
                if (_remise2 != value)
                {
                    _remise2 = value;
                }
                this.RaisePropertyChanged("remise2");
            }
        }

        public decimal totalhtnet
        {
            get { return _totalhtnet; }
            set
            {
                if (_totalhtnet != value)
                {
                    _totalhtnet = value;
                }
                this.RaisePropertyChanged("totalhtnet");
            }
        }

        /// <summary>
        /// taxe1 to taxe4 pair with vtaxe1 to vtaxe4. Setting a taxe never updates its vtaxe, so
        /// both sides of each pair must be assigned.
        /// </summary>
        public decimal taxe1
        {
            get { return _taxe1; }
            set
            {
                if (_taxe1 != value)
                {
                    _taxe1 = value;
                }
                this.RaisePropertyChanged("taxe1");
            }
        }

        public decimal taxe2
        {
            get { return _taxe2; }
            set
            {
                if (_taxe2 != value)
                {
                    _taxe2 = value;
                }
                this.RaisePropertyChanged("taxe2");
            }
        }

        public decimal taxe3
        {
            get { return _taxe3; }
            set
            {
                if (_taxe3 != value)
                {
                    _taxe3 = value;
                }
                this.RaisePropertyChanged("taxe3");
            }
        }

        public decimal taxe4
        {
            get { return _taxe4; }
            set
            {
                if (_taxe4 != value)
                {
                    _taxe4 = value;
                }
                this.RaisePropertyChanged("taxe4");
            }
        }

        /// <summary>
        /// vtaxe1 holds whatever amount was assigned; it is not computed from taxe1 and totalhtnet.
        /// </summary>
        public decimal vtaxe1
        {
            get { return _vtaxe1; }
            set
            {
                if (_vtaxe1 != value)
                {
                    _vtaxe1 = value;
                }
                this.RaisePropertyChanged("vtaxe1");
            }
        }

        public decimal vtaxe2
        {
            get { return _vtaxe2; }
            set
            {
                if (_vtaxe2 != value)
                {
                    _vtaxe2 = value;
                }
                this.RaisePropertyChanged("vtaxe2");
            }
        }

        public decimal vtaxe3
        {
            get { return _vtaxe3; }
            set
            {
                if (_vtaxe3 != value)
                {
                    _vtaxe3 = value;
                }
                this.RaisePropertyChanged("vtaxe3");
            }
        }

        public decimal vtaxe4
        {
            get { return _vtaxe4; }
            set
            {
                if (_vtaxe4 != value)
                {
                    _vtaxe4 = value;
                }
                this.RaisePropertyChanged("vtaxe4");
            }
        }

        public decimal tva
        {
            get { return _tva; }
            set
            {
                if (_tva != value)
                {
                    _tva = value;
                }
                this.RaisePropertyChanged("tva");
            }
        }

        /// <summary>
        /// vtva follows the same rule as the vtaxe fields: it is not derived from tva.
        /// </summary>
        public decimal vtva
        {
            get { return _vtva; }
            set
            {
                if (_vtva != value)
                {
                    _vtva = value;
                }
                this.RaisePropertyChanged("vtva");
            }
        }

        /// <summary>
        /// totalttc is not summed from totalhtnet, vtva and the vtaxe values in this class.
        /// </summary>
        public decimal totalttc
        {
            get { return _totalttc; }
            set
            {
                if (_totalttc != value)
                {
                    _totalttc = value;
                }
                this.RaisePropertyChanged("totalttc");
            }
        }
        public decimal totalttcnet
        {
            get { return _totalttcnet; }
            set
            {
                if (_totalttcnet != value)
                {
                    _totalttcnet = value;
                }
                // totalttcnet is held separately from totalttc, and nothing here links them.
                this.RaisePropertyChanged("totalttcnet");
            }
        }
        
        /// <summary>
        /// description stays null until assigned, so bound text shows empty for a new line.
        /// </summary>
        public string description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                }
                this.RaisePropertyChanged("description");
            }
        }

        public decimal qtelivree
        {
            get { return _qtelivree; }
            set
            {
                if (_qtelivree != value)
                {
                    _qtelivree = value;
                }
                this.RaisePropertyChanged("qtelivree");
            }
        }

        /// <summary>
        /// resteqte is not kept equal to qte minus qtelivree. For example, qte 10 with qtelivree 4
        /// leaves resteqte at its last assigned value rather than 6.
        /// </summary>
        public decimal resteqte
        {
            get { return _resteqte; }
            set
            {
                if (_resteqte != value)
                {
                    _resteqte = value;
                }
                this.RaisePropertyChanged("resteqte");
            }
        }
        public decimal qtealivree
        {
            get { return _qtealivree; }
            set
            {
                if (_qtealivree != value)
                {
                    _qtealivree = value;
                }
                // qtealivree is independent of resteqte; no upper bound against it is enforced
                // here.
                this.RaisePropertyChanged("qtealivree");
            }
        }

        public bool iselected
        {
            get { return _iselected; }
            set
            {
                if (_iselected != value)
                {
                    _iselected = value;
                }
                // iselected defaults to false, so a new line starts unselected.
                this.RaisePropertyChanged("iselected");
            }
        }


        #endregion

    }
}
