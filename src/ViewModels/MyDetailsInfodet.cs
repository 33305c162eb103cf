/*
 * Holds one flat record of ids, strings, a date and many decimal values as bindable properties.
 * Each setter stores the value only when it differs, yet raises PropertyChanged with the
 * property's name every time, so bound views are told of a change even when the assignment was
 * redundant. The class computes nothing: totals, paired values and surface are plain stored
 * numbers that callers must keep consistent. Every notification goes through one private helper
 * that drops any exception a handler throws.
 */
using System;
using System.ComponentModel;
using Galvalia.Model;
namespace Galvalia.ViewModels
{
    public class MyDetailsInfodet : INotifyPropertyChanged
    {
        private int _id;
        private long? _detblid;
        private long? _detfactid;
        private long? _produit2id;
        private produit2 _produit2;
        private long _produitid;
        private string _produitcode;
        private string _produitlibelle;
        private string _reference;
        private int _taxefamilleid;
        private decimal _ht;
        private decimal _ttc;
        private decimal _totalht;
        private decimal _remise;
        private decimal _remise2;
        private decimal _qte;
        private decimal _qteretour;
        private decimal _qtearetour;
        /// <summary>
        /// From here on most backing fields are public, so code writing them directly changes the
        /// value without any PropertyChanged, and bound views show the old value until that name is
        /// raised again.
        /// </summary>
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
        private decimal _totalhtnet;
        private decimal _totalttcnet;
        public string _description;
        public decimal _largeur;
        public decimal _longueur;
        public decimal _surface;
        public string _link;
        public DateTime _date;
        public string _document;
        public long _documentid;
        public long _documentnumero;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// An exception from a handler is caught and dropped, so a failing subscriber never breaks
        /// a setter. Because a multicast delegate stops at the first throw, subscribers after it in
        /// the invocation list are not called for that change.
        /// </summary>
        private void RaisePropertyChanged(String fieldName)
        {
            try
            {
                // With no subscribers the helper returns before allocating event arguments.
                if (PropertyChanged == null)
                    return;
                this.PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Shared by every property below: the store sits inside the comparison, but the
        /// notification sits outside it, so assigning link its current value still raises "link".
        /// </summary>
        public string link
        {
            get => _link;
            set
            {
                // String != compares contents, so an equal string in a different instance is not
                // stored; null and empty count as different.
                if (_link != value)
                {
                    _link = value;
                }
                RaisePropertyChanged("link");
            }
        }
        /// <summary>
        /// id is an int while documentid and documentnumero are long, so ids above int.MaxValue
        /// cannot be held here.
        /// </summary>
        public int id
        {
            get => _id;
            set
            {
                if (_id != value)
                {
                    _id = value;
                }
                RaisePropertyChanged("id");
            }
        }
        public string document
        {
            get => _document;
            set
            {
                if (_document != value)
                {
                    _document = value;
                }
                RaisePropertyChanged("document");
            }
        }
        public long documentid
        {
            get => _documentid;
            set
            {
                if (_documentid != value)
                {
                    _documentid = value;
                }
                RaisePropertyChanged("documentid");
            }
        }
        public long documentnumero
        {
            get => _documentnumero;
            set
            {
                if (_documentnumero != value)
                {
                    _documentnumero = value;
                }
                RaisePropertyChanged("documentnumero");
            }
        }
        /// <summary>
        /// Named Date with a capital letter, and the notification uses that exact name, so bindings
        /// must match the case. DateTime != compares ticks only, so a value with equal ticks but a
        /// different Kind is treated as unchanged and the stored Kind is kept.
        /// </summary>
        public DateTime Date
        {
            get => _date;
            set
            {
                if (_date != value)
                {
                    _date = value;
                }
                RaisePropertyChanged("Date");
            }
        }
        /// <summary>
        /// The nullable comparison is lifted: going from null to 5 stores 5, while assigning null
        /// when null is already held stores nothing but still notifies.
        /// </summary>
        public long? detblid
        {
            get => _detblid;
            set
            {
                if (_detblid != value)
                {
                    _detblid = value;
                }
                RaisePropertyChanged("detblid");
            }
        }
        /// <summary>
        /// detblid and detfactid are independent; nothing here requires one, both or neither to be
        /// set.
        /// </summary>
        public long? detfactid
        {
            get => _detfactid;
            set
            {
                if (_detfactid != value)
                {
                    _detfactid = value;
                }
                RaisePropertyChanged("detfactid");
            }
        }

        /// <summary>
        /// produit2id and produit2 are not kept in step: setting one neither loads nor clears the
        /// other.
        /// </summary>
        public long? produit2id
        {
            get => _produit2id;
            set
            {
                if (_produit2id != value)
                {
                    _produit2id = value;
                }
                RaisePropertyChanged("produit2id");
            }
        }
        public produit2 produit2
        {
            get => _produit2;
            set
            {
                // Unless produit2 defines its own equality operator, this is a reference check, so
                // a different instance with identical data is stored.
                if (_produit2 != value)
                {
                    _produit2 = value;
                }
                RaisePropertyChanged("produit2");
            }
        }
        /// <summary>
        /// Unlike produit2id this id is not nullable, so an unset value reads as 0 and cannot be
        /// told apart from a real 0.
        /// </summary>
        public long produitid
        {
            get => _produitid;
            set
            {
                if(_produitid!=  value)
                {
                    _produitid = value;
                }
                RaisePropertyChanged("produitid");
            }
        }
        /// <summary>
        /// produitcode, produitlibelle and reference are stored as given; nothing here derives them
        /// from produitid.
        /// </summary>
        public string produitcode
        {
            get => _produitcode;
            set
            {
                if (_produitcode != value)
                {
                    _produitcode = value;
                }
                RaisePropertyChanged("produitcode");
            }
        }

        /// <summary>
        /// Not nullable, so an unset taxefamilleid reads as 0.
        /// </summary>
        public int taxefamilleid
        {
            get => _taxefamilleid;
            set
            {
                if (_taxefamilleid != value)
                {
                    _taxefamilleid = value;
                }
                RaisePropertyChanged("taxefamilleid");
            }
        }
        public string produitlibelle
        {
            get => _produitlibelle;
            set
            {
                if (_produitlibelle != value)
                {
                    _produitlibelle = value;
                }
                RaisePropertyChanged("produitlibelle");
            }
        }
        public string reference
        {
            get => _reference;
            set
            {
                if (_reference != value)
                {
                    _reference = value;
                }
                RaisePropertyChanged("reference");
            }
        }
        public decimal ht
        {
            get => _ht;
            set
            {
                // Decimal != compares numeric value and ignores scale: if ht holds 1.0 and 1.00 is
                // assigned, the two are equal, nothing is stored, the notification still fires and
                // the held value keeps one decimal place.
                if (_ht != value)
                {
                    _ht = value;
                }
                RaisePropertyChanged("ht");
            }
        }
        /// <summary>
        /// ttc is not recomputed from ht or tva; setting ht leaves ttc at its last assigned value.
        /// </summary>
        public decimal ttc
        {
            get => _ttc;
            set
            {
                if (_ttc != value)
                {
                    _ttc = value;
                }
                RaisePropertyChanged("ttc");
            }
        }
        /// <summary>
        /// remise and remise2 are stored separately and are not applied to any total here.
        /// </summary>
        public decimal remise
        {
            get => _remise;
            set
            {
                if (_remise != value)
                {
                    _remise = value;
                }
                RaisePropertyChanged("remise");
            }
        }
        public decimal remise2
        {
            get => _remise2;
            set
            {
                if (_remise2 != value)
                {
                    _remise2 = value;
                }
                RaisePropertyChanged("remise2");
            }
        }
        /// <summary>
        /// Each taxeN has a matching vtaxeN, and neither is derived from the other, so updating
        /// taxe1 leaves vtaxe1 unchanged.
        /// </summary>
        public decimal taxe1
        {
            get => _taxe1;
            set
            {
                if (_taxe1 != value)
                {
                    _taxe1 = value;
                }
                RaisePropertyChanged("taxe1");
            }
        }
        public decimal taxe2
        {
            get => _taxe2;
            set
            {
                if (_taxe2 != value)
                {
                    _taxe2 = value;
                }
                RaisePropertyChanged("taxe2");
            }
        }
        public decimal taxe3
        {
            get => _taxe3;
            set
            {
                if (_taxe3 != value)
                {
                    _taxe3 = value;
                }
                RaisePropertyChanged("taxe3");
            }
        }
        public decimal taxe4
        {
            get => _taxe4;
            set
            {
                if (_taxe4 != value)
                {
                    _taxe4 = value;
                }
                RaisePropertyChanged("taxe4");
            }
        }
        /// <summary>
        /// tva and vtva follow the same rule as the taxeN pairs: each is set on its own.
        /// </summary>
        public decimal tva
        {
            get => _tva;
            set
            {
                if (_tva != value)
                {
                    _tva = value;
                }
                RaisePropertyChanged("tva");
            }
        }
        public decimal vtaxe1
        {
            get => _vtaxe1;
            set
            {
                if (_vtaxe1 != value)
                {
                    _vtaxe1 = value;
                }
                RaisePropertyChanged("vtaxe1");
            }
        }
        public decimal vtaxe2
        {
            get => _vtaxe2;
            set
            {
                if (_vtaxe2 != value)
                {
                    _vtaxe2 = value;
                }
                RaisePropertyChanged("vtaxe2");
            }
        }
        public decimal vtaxe3
        {
            get => _vtaxe3;
            set
            {
                if (_vtaxe3 != value)
                {
                    _vtaxe3 = value;
                }
                RaisePropertyChanged("vtaxe3");
            }
        }
        public decimal vtaxe4
        {
            get => _vtaxe4;
            set
            {
                if (_vtaxe4 != value)
                {
                    _vtaxe4 = value;
                }
                RaisePropertyChanged("vtaxe4");
            }
        }
        public decimal vtva
        {
            get => _vtva;
            set
            {
                if (_vtva != value)
                {
                    _vtva = value;
                }
                RaisePropertyChanged("vtva");
            }
        }
        /// <summary>
        /// totalht is stored as given: with qte 3 and ht 10 it does not become 30 here, so the
        /// caller must compute and assign it.
        /// </summary>
        public decimal totalht
        {
            get => _totalht;
            set
            {
                if (_totalht != value)
                {
                    _totalht = value;
                }
                RaisePropertyChanged("totalht");
            }
        }

        /// <summary>
        /// Being decimal, qte holds fractional values such as 2.5 exactly.
        /// </summary>
        public decimal qte
        {
            get => _qte;
            set
            {
                if (_qte != value)
                {
                    _qte = value;
                }
                RaisePropertyChanged("qte");
            }
        }

        /// <summary>
        /// No range checks apply: qteretour and qtearetour accept any decimal, including negatives
        /// or values above qte.
        /// </summary>
        public decimal qteretour
        {
            get => _qteretour;
            set
            {
                if (_qteretour != value)
                {
                    _qteretour = value;
                }
                RaisePropertyChanged("qteretour");
            }
        }

        public decimal qtearetour
        {
            get => _qtearetour;
            set
            {
                if (_qtearetour != value)
                {
                    _qtearetour = value;
                }
                RaisePropertyChanged("qtearetour");
            }
        }
        /// <summary>
        /// totalhtnet, totalttc and totalttcnet are independent of totalht, remise and remise2, so
        /// changing any of those leaves these totals as they were.
        /// </summary>
        public decimal totalhtnet
        {
            get => _totalhtnet;
            set
            {
                if (_totalhtnet != value)
                {
                    _totalhtnet = value;
                }
                RaisePropertyChanged("totalhtnet");
            }
        }

        public decimal totalttc
        {
            get => _totalttc;
            set
            {
                if (_totalttc != value)
                {
                    _totalttc = value;
                }
                RaisePropertyChanged("totalttc");
            }
        }
        public decimal totalttcnet
        {
            get => _totalttcnet;
            set
            {
                if (_totalttcnet != value)
                {
                    _totalttcnet = value;
                }
                RaisePropertyChanged("totalttcnet");
            }
        }
        /// <summary>
        /// Like the other strings, description can be null, and the reference-typed properties have
        /// no defaults.
        /// </summary>
        public string description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                }
                RaisePropertyChanged("description");
            }
        }
        public decimal largeur
        {
            get => _largeur;
            set
            {
                if (_largeur != value)
                {
                    _largeur = value;
                }
                RaisePropertyChanged("largeur");
            }
        }
        public decimal longueur
        {
            get => _longueur;
            set
            {
                if (_longueur != value)
                {
                    _longueur = value;
                }
                RaisePropertyChanged("longueur");
            }
        }
        /// <summary>
        /// surface is not computed from largeur and longueur: with largeur 2 and longueur 3 it
        /// stays at its last value until the caller assigns 6.
        /// </summary>
        public decimal surface
        {
            get => _surface;
            set
            {
                if (_surface != value)
                {
                    _surface = value;
                }
                RaisePropertyChanged("surface");
            }
        }
    }
}
