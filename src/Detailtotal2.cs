/*
 * Holds a set of totals together with a code and NumTicket, for binding. code and NumTicket go
 * through BindableBase.SetProperty, while every decimal goes through a plain setter that stores
 * the value and raises this class's PropertyChanged. None of the totals is derived from another:
 * setting totalbrutht and remise leaves totalnetht and totalttc as they were until they are
 * assigned.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.ComponentModel;

namespace Galvalia
{
    public class Detailtotal2 : BindableBase, INotifyPropertyChanged
    {
        private string _code, _numeroticket;
        /// <summary>
        /// Twelve decimal backing fields, all zero at construction; each backs one property, and
        /// _totalligne backs totalLigne.
        /// </summary>
        private decimal _totalbrutht, _totalnetht, _totaltva, _timbre, _remise, _vremise, _totalttc, _acompte, _netapayer,_totalqte, _totalligne,_totalavremise;
        /// <summary>
        /// This event hides BindableBase.PropertyChanged. code and NumTicket notify through
        /// SetProperty, on both events and only when the value changes. The decimal setters
        /// raise this event on every assignment. A listener on this event sees every change.
        /// </summary>
        public event PropertyChangedEventHandler
            PropertyChanged;

        /// <summary>
        /// Raises only the event declared in this class and returns early when nobody listens.
        /// </summary>
        private void RaisePropertyChanged(string fieldName)
        {
           
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        public string code
        {
            get { return _code; }
            // SetProperty returns true only on a real change, and only then is this class's event
            // raised too. Example: assigning "A" twice notifies on the first assignment and on
            // neither event the second time.
            set { if (SetProperty(ref _code, value, "code")) RaisePropertyChanged("code"); }
        }

        public string NumTicket
        {
            get { return _numeroticket; }
            // Same pattern as code; the name reported is NumTicket while the value lives in
            // _numeroticket.
            set { if (SetProperty(ref _numeroticket, value, "NumTicket")) RaisePropertyChanged("NumTicket"); }
        }

        /// <summary>
        /// Here, as in every decimal setter below, the if only guards the store; the notification
        /// sits outside it.
        /// </summary>
        public decimal totalbrutht
        {
            get { return _totalbrutht; }
            set
            {
                if (_totalbrutht != value)
                    _totalbrutht = value;

                RaisePropertyChanged("totalbrutht");
            }
        }
        public decimal remise
        {
            get { return _remise; }
            set
            {
                if (_remise != value)
                    _remise = value;

                RaisePropertyChanged("remise");
            }
        }
        public decimal vremise
        {
            get { return _vremise; }
            set
            {
                if (_vremise != value)
                    _vremise = value;

                RaisePropertyChanged("vremise");
            }
        }
        public decimal totalnetht
        {
            get { return _totalnetht; }
            set
            {
                if (_totalnetht != value)
                    _totalnetht = value;

                RaisePropertyChanged("totalnetht");
            }
        }
        public decimal totaltva
        {
            get { return _totaltva; }
            set
            {
                if (_totaltva != value)
                    _totaltva = value;

                RaisePropertyChanged("totaltva");
            }
        }
        public decimal timbre
        {
            get { return _timbre; }
            set
            {
                if (_timbre != value)
                    _timbre = value;

                RaisePropertyChanged("timbre");
            }
        }
        
        public decimal totalttc
        {
            get { return _totalttc; }
            set
            {
                if (_totalttc != value)
                    _totalttc = value;

                RaisePropertyChanged("totalttc");
            }
        }
        public decimal acompte
        {
            get { return _acompte; }
            set
            {
                if (_acompte != value)
                    _acompte = value;

                RaisePropertyChanged("acompte");
            }
        }
        /// <summary>
        /// netapayer is not computed from totalttc and acompte; it keeps its last assigned value
        /// until set again.
        /// </summary>
        public decimal netapayer
        {
            get { return _netapayer; }
            set
            {
                if (_netapayer != value)
                    _netapayer = value;

                RaisePropertyChanged("netapayer");
            }
        }
        public decimal totalavremise
        {
            get { return _totalavremise; }
            set
            {
                if (_totalavremise != value)
                    _totalavremise = value;

                RaisePropertyChanged("totalavremise");
            }
        }
        public decimal totalqte
        {
            get { return _totalqte; }
            set
            {
                if (_totalqte != value)
                    _totalqte = value;

                RaisePropertyChanged("totalqte");
            }
        }

        /// <summary>
        /// The notification name is "totalLigne", matching the property, so bindings use that
        /// casing rather than the field's.
        /// </summary>
        public decimal totalLigne
        {
            get { return _totalligne; }
            set
            {
                if (_totalligne != value)
                    _totalligne = value;

                RaisePropertyChanged("totalLigne");
            }
        }
    }
}
