/*
 * Bindable totals record with code, totalbrutht, remise, vremise, totalnetht, totaltva, timbre,
 * totalttc, acompte, netapayer and totalqte. It derives from BindableBase, yet it also declares
 * its own PropertyChanged event and re-lists INotifyPropertyChanged. Listeners that subscribe
 * through that interface, as WPF bindings do, are therefore wired to this class's event. The
 * decimal setters raise it directly on every assignment, and no total is computed from the others
 * here.
 */
using DevExpress.Mvvm;
using System.ComponentModel;

namespace Galvalia.Common
{
    public class Detailtotal:BindableBase ,INotifyPropertyChanged
    {
        /// <summary>
        /// Because the interface is re-listed, INotifyPropertyChanged.PropertyChanged maps to this
        /// declaration rather than to the inherited event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null) return;
            // Returns quietly when nothing is subscribed, so setters can run before any binding
            // attaches.
            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        #region Members
        string _code;
        decimal _totalbrutht;
        decimal _totalnetht;
        decimal _totaltva;
        /// <summary>
        /// timbre exists here but not in Detailtotal22, so code moving data between the two must
        /// handle it separately.
        /// </summary>
        decimal _timbre;
        decimal _remise;
        decimal _vremise;
        decimal _totalttc;
        decimal _acompte;
        decimal _netapayer;
        /// <summary>
        /// All decimal fields start at 0, so a fresh record shows zero totals until each setter
        /// runs.
        /// </summary>
        decimal _totalqte;

        #endregion

        #region Properties
        public string code
        {
            get { return _code; }
            // Unlike the other properties, this one notifies through BindableBase as well, and only
            // when the value changes.
            set { if (SetProperty(ref _code, value, () => code)) this.RaisePropertyChanged("code"); }
        }
        public decimal totalbrutht
        {
            get { return _totalbrutht; }
            set 
            {
                if (_totalbrutht != value)
                {
                    _totalbrutht = value;
                }
                // Fires even for an unchanged value, so every assignment makes bound views re-read
                // totalbrutht.
                this.RaisePropertyChanged("totalbrutht");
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
                // remise and vremise are separate fields; setting remise does not recompute
                // vremise or totalnetht.
                this.RaisePropertyChanged("remise");
            }
        }
        public decimal vremise
        {
            get { return _vremise; }
            set
            {
                if (_vremise != value)
                {
                    _vremise = value;
                }
                this.RaisePropertyChanged("vremise");
            }
        }
        public decimal totalnetht
        {
            get { return _totalnetht; }
            set
            {
                if (_totalnetht != value)
                {
                    _totalnetht = value;
                }
                this.RaisePropertyChanged("totalnetht");
            }
        }
        public decimal totaltva
        {
            get { return _totaltva; }
            set
            {
                if (_totaltva != value)
                {
                    _totaltva = value;
                }
                // totaltva is stored as given, not derived from totalnetht.
                this.RaisePropertyChanged("totaltva");
            }
        }
        public decimal timbre
        {
            get { return _timbre; }
            set
            {
                if (_timbre != value)
                {
                    _timbre = value;
                }
                this.RaisePropertyChanged("timbre");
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
                // totalttc is not summed from totalnetht, totaltva and timbre here. For example,
                // assigning totalnetht 100 and totaltva 19 leaves totalttc at its previous value.
                this.RaisePropertyChanged("totalttc");
            }
        }

        public decimal acompte
        {
            get { return _acompte; }
            set
            {
                if (_acompte != value)
                {
                   _acompte = value;
                }
                this.RaisePropertyChanged("acompte");
            }
        }
        public decimal netapayer
        {
            get { return _netapayer; }
            set
            {
                if (_netapayer != value)
                {
                    _netapayer = value;
                }
                // netapayer is likewise not computed from totalttc and acompte here.
                this.RaisePropertyChanged("netapayer");
            }
        }
        public decimal totalqte
        {
            get { return _totalqte; }
            set
            {
                if (_totalqte != value)
                {
                   _totalqte = value;
                }
                // totalqte is a decimal, so fractional values fit. Like the rest, it notifies on
                // every set.
                this.RaisePropertyChanged("totalqte");
            }
        }


        #endregion
    }



}
