/*
 * Bindable row holding the identifiers id, numero, numero2 and journalcaisseid, a typelib and
 * libelle, a date, the amounts totalttc, dejapaye, resteapaye, rs, rspaye and montantaffecte, and
 * an iselected flag. Setters store differing values and then raise PropertyChanged by name on
 * every assignment. None of the amounts is derived from another here, so each holds exactly what
 * was last assigned.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Galvalia.Common
{
    public class Detailreglements : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null) return;
            // The early return keeps an assignment from throwing when no listener is attached.
            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }

        #region Members
        long _id;
        string _typelib;
        long _numero;
        string _numero2;
        /// <summary>
        /// Until assigned, this holds DateTime.MinValue, not null.
        /// </summary>
        DateTime _date;
        /// <summary>
        /// Nullable, so a row may carry no journalcaisseid. The setter's != is lifted: null to 5 or
        /// 5 to null counts as a change, and null to null does not.
        /// </summary>
        System.Nullable<long> _journalcaisseid;
        decimal _totalttc;
        decimal _dejapaye;
        decimal _resteapaye;
        decimal _rs;
        decimal _rspaye;
        decimal _montantaffecte;
        bool _iselected;
        string _libelle;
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
                // Fires even when the same id is assigned again.
                this.RaisePropertyChanged("id");
            }
        }
        public long? journalcaisseid
        {
            get { return _journalcaisseid; }
            set
            {
                if (_journalcaisseid != value)
                {
                    _journalcaisseid = value;
                }
                this.RaisePropertyChanged("journalcaisseid");
            }
        }
        public long numero
        {
            get { return _numero; }
            set
            {
                if (_numero != value)
                {
                    _numero = value;
                }
                // numero is a long while numero2 is a string; the two are stored separately and
                // neither is derived from the other.
                this.RaisePropertyChanged("numero");
            }
        }
        public string typelib
        {
            get { return _typelib; }
            set
            {
                if (_typelib != value)
                {
                    _typelib = value;
                }
                this.RaisePropertyChanged("typelib");
            }
        }
        public string numero2
        {
            get { return _numero2; }
            set
            {
                if (_numero2 != value)
                {
                    _numero2 = value;
                }
                this.RaisePropertyChanged("numero2");
            }
        }
        public DateTime date
        {
            get { return _date; }
            set
            {
                // DateTime equality compares ticks only, so assigning the same instant with a
                // different Kind keeps the old value and its Kind.
                if (_date != value)
                {
                    _date = value;
                }
                this.RaisePropertyChanged("date");
            }
        }
        public string libelle
        {
            get { return _libelle; }
            set
            {
                if (_libelle != value)
                {
                    _libelle = value;
                }
                this.RaisePropertyChanged("libelle");
            }
        }
        public decimal totalttc
        {
            get { return _totalttc; }
            set
            {
                if (_totalttc != value)
                {
                    _totalttc = value;
                }
                // totalttc is not combined with dejapaye here. For example, with totalttc 100 and
                // dejapaye 40, resteapaye still holds whatever was last assigned, not 60.
                this.RaisePropertyChanged("totalttc");
            }
        }
        public decimal dejapaye
        {
            get { return _dejapaye; }
            set
            {
                if (_dejapaye != value)
                {
                    _dejapaye = value;
                }
                this.RaisePropertyChanged("dejapaye");
            }
        }
        public decimal resteapaye
        {
            get { return _resteapaye; }
            set
            {
                if (_resteapaye != value)
                {
                    _resteapaye = value;
                }
                // Notifies under "resteapaye" after any assignment, whether or not the amount
                // moved.
                this.RaisePropertyChanged("resteapaye");
            }
        }
        public decimal rs
        {
            get { return _rs; }
            set
            {
                if (_rs != value)
                {
                    _rs = value;
                }
                // rs and rspaye are independent fields; updating one never adjusts the other.
                this.RaisePropertyChanged("rs");
            }
        }
        public decimal rspaye
        {
            get { return _rspaye; }
            set
            {
                if (_rspaye != value)
                {
                    _rspaye = value;
                }
                this.RaisePropertyChanged("rspaye");
            }
        }
        public decimal montantaffecte
        {
            get { return _montantaffecte; }
            set
            {
                if (_montantaffecte != value)
                {
                    // montantaffecte is stored as given, with no check against resteapaye or
                    // totalttc.
                    _montantaffecte = value;
                }
                this.RaisePropertyChanged("montantaffecte");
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
                // The binding name is iselected, spelled as in the property. A binding path
                // written another way finds no property and never updates.
                this.RaisePropertyChanged("iselected");
            }
        }


        #endregion
    }
}
