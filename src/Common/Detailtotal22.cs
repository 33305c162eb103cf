/*
 * Holds the same totals as Detailtotal minus timbre and totalqte, built on BindableBase alone.
 * Each setter calls SetProperty, which raises PropertyChanged only when the value actually
 * changes, and the class declares no event of its own. Nothing here is computed between the
 * fields.
 */
using DevExpress.Mvvm;

namespace Galvalia.Common
{
    public class Detailtotal22: BindableBase
    {
        #region Members
        string _code;
        decimal _totalbrutht;
        decimal _totalnetht;
        decimal _totaltva;
        decimal _remise;
        decimal _vremise;

        decimal _totalttc;
        decimal _acompte;
        decimal _netapayer;

        #endregion

        #region Properties
        public string code
        {
            get { return _code; }
            // The lambda ties the notified name to the property, so a rename stays consistent,
            // unlike the string literals in Detailtotal.
            set { SetProperty(ref _code, value, () => code); }
        }
        public decimal totalbrutht
        {
            get { return _totalbrutht; }
            set { SetProperty(ref _totalbrutht, value, () => totalbrutht); }
        }
        public decimal remise
        {
            get { return _remise; }
            // Assigning the value already held raises nothing, so bound views re-read remise only
            // after a real change.
            set { SetProperty(ref _remise, value, () => remise); }
        }
        public decimal vremise
        {
            get { return _vremise; }
            set { SetProperty(ref _vremise, value, () => vremise); }
        }
        public decimal totalnetht
        {
            get { return _totalnetht; }
            set { SetProperty(ref _totalnetht, value, () => totalnetht); }
        }
        public decimal totaltva
        {
            get { return _totaltva; }
            set { SetProperty(ref _totaltva, value, () => totaltva); }
        }
        public decimal totalttc
        {
            get { return _totalttc; }
            // totalttc is stored as given and is not summed from totalnetht and totaltva.
            set { SetProperty(ref _totalttc, value, () => totalttc); }
        }

        public decimal acompte
        {
            get { return _acompte; }
            set { SetProperty(ref _acompte, value, () => acompte); }
        }
        public decimal netapayer
        {
            get { return _netapayer; }
            // netapayer is independent of totalttc and acompte here; each is set by the caller.
            set { SetProperty(ref _netapayer, value, () => netapayer); }
        }

        #endregion
    }



}
