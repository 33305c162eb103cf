/*
 * Holds one tax entry's values for data binding, with each property stored in a private field and
 * announced through PropertyChanged. Every setter except Taxeformat raises the event even when the
 * value does not change, so assigning the same value still refreshes bindings. Taxeformat notifies
 * only on an actual change.
 */
using System.ComponentModel;

namespace Galvalia.Common
{
    public class Datataxe : INotifyPropertyChanged
    {

        int taxeid;

        decimal taxebase;
        decimal taxep;
        decimal taxevalue;
        string taxecode;
        string taxelib;
        string taxeexpression;
        bool istaxeachat;
        bool istaxevente;
        int taxepriorite;
        bool isenabledv;
        bool isenabledp;
        string taxeformat;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it passes the given property name
        /// unchanged to the handlers.
        /// </summary>
        private void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }

        /// <summary>
        /// The inequality check only guards the store, and notification follows in every case. For
        /// example, setting 5 when the field already holds 5 leaves the field as it is and still
        /// raises "Taxeid".
        /// </summary>
        public int Taxeid
        {
            get
            {
                return taxeid;
            }
            set
            {
                if (taxeid != value)
                {
                    taxeid = value;
                }
                RaisePropertyChanged("Taxeid");
            }
        }
        public int Taxepriorite
        {
            get
            {
                return taxepriorite;
            }
            set
            {
                if (taxepriorite != value)
                {
                    taxepriorite = value;
                }
                RaisePropertyChanged("Taxepriorite");
            }
        }
        /// <summary>
        /// String != compares by value, so assigning equal text or null over null skips the store
        /// but still notifies.
        /// </summary>
        public string Taxecode
        {
            get
            {
                return taxecode;
            }
            set
            {
                if (taxecode != value)
                {
                    taxecode = value;
                }
                RaisePropertyChanged("Taxecode");
            }
        }
        public string Taxeexpression
        {
            get
            {
                return taxeexpression;
            }
            set
            {
                if (taxeexpression != value)
                {
                    taxeexpression = value;
                }
                RaisePropertyChanged("Taxeexpression");
            }
        }
        public string Taxelib
        {
            get
            {
                return taxelib;
            }
            set
            {
                if (taxelib != value)
                {
                    taxelib = value;
                }
                RaisePropertyChanged("Taxelib");
            }
        }
        /// <summary>
        /// Decimal equality is numeric, so assigning 1.00m over 1.0m counts as unchanged. The field
        /// keeps the 1.0m scale, and the event still fires.
        /// </summary>
        public decimal Taxebase
        {
            get
            {
                return taxebase;
            }
            set
            {
                if (taxebase != value)
                {
                    taxebase = value;
                }
                RaisePropertyChanged("Taxebase");
            }
        }
        /// <summary>
        /// Same store-then-always-notify pattern as Taxebase, including the decimal scale rule.
        /// </summary>
        public decimal Taxep
        {
            get
            {
                return taxep;
            }
            set
            {
                if (taxep != value)
                {
                    taxep = value;
                }
                RaisePropertyChanged("Taxep");
            }
        }
        public decimal Taxevalue
        {
            get { return taxevalue; }
            set
            {
                if (taxevalue != value) { taxevalue = value; };
                RaisePropertyChanged("Taxevalue");
            }
        }
        /// <summary>
        /// Getter returns the stored field: setting true reads back true. Bindings
        /// see the stored value.
        /// </summary>
        public bool Isenabledp
        {
            get { return isenabledp; }
            set
            {
                if (isenabledp != value) { isenabledp = value; };
                RaisePropertyChanged("Isenabledp");
            }
        }
        /// <summary>
        /// Returns the stored field the same way as Isenabledp.
        /// </summary>
        public bool Isenabledv
        {
            get { return isenabledv; }
            set { if (isenabledv != value) { isenabledv = value; }; RaisePropertyChanged("Isenabledv"); }
        }
        /// <summary>
        /// Same pattern as the other setters: stores only on a change and always raises
        /// "Istaxeachat".
        /// </summary>
        public bool Istaxeachat
        {
            get { return istaxeachat; }
            set { if (istaxeachat != value) { istaxeachat = value; }; RaisePropertyChanged("Istaxeachat"); }
        }
        public bool Istaxevente
        {
            get { return istaxevente; }
            set
            {
                if (istaxevente != value) { istaxevente = value; };
                RaisePropertyChanged("Istaxevente");
            }
        }
        /// <summary>
        /// The only property that raises PropertyChanged solely when the stored value actually
        /// changes.
        /// </summary>
        public string Taxeformat
        {
            get { return taxeformat; }
            set { if (taxeformat != value) { taxeformat = value; RaisePropertyChanged("Taxeformat"); } }
        }
    }
}
