/*
 * Holds one detail line with a code, a value text, a count and a total. Each setter stores the
 * value and raises PropertyChanged under its own property name so a bound view refreshes; total is
 * not computed from nombre or Valeur and keeps whatever the caller assigns.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.ComponentModel;

namespace Galvalia
{
    public class DetailEspece : INotifyPropertyChanged
    {
        private string _code, _valeur;
        private decimal _total;
        private int _nombre;
        public event PropertyChangedEventHandler
            PropertyChanged;

        /// <summary>
        /// Returns early when nothing is subscribed, so the setters also work before any binding
        /// exists.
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
            set
            {
                // The notification below runs on every assignment, even when the value is
                // unchanged; the if only skips a store that would write the same value.
                if (_code != value)
                    _code = value;

                RaisePropertyChanged("code");
            }
        }
        public string Valeur
        {
            get { return _valeur; }
            set
            {
                if (_valeur != value)
                    _valeur = value;

                RaisePropertyChanged("Valeur");
            }
        }
        public int nombre
        {
            get { return _nombre; }
            set
            {
                if (_nombre != value)
                    _nombre = value;

                RaisePropertyChanged("nombre");
            }
        }
        public decimal total
        {
            get { return _total; }
            set
            {
                if (_total != value)
                    _total = value;

                RaisePropertyChanged("total");
            }
        }
    }
}
