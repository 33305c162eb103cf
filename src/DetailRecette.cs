/*
 * Holds one detail line with a code, a mode, a count, a reduction and a total, notifying bound
 * views on each assignment. It derives from BindableBase but declares its own PropertyChanged,
 * which hides the base event; because the class relists INotifyPropertyChanged, interface-based
 * listeners such as WPF bindings attach to this new event, and the setters here never raise
 * BindableBase's.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.ComponentModel;

namespace Galvalia
{
    public class DetailRecette : BindableBase, INotifyPropertyChanged
    {
        private string _code, _mode;
        private decimal _total, _reduction;
        private int _nombre;
        public event PropertyChangedEventHandler
            PropertyChanged;

        /// <summary>
        /// Raises only this class's event, not BindableBase's, and does nothing when no handler is
        /// attached.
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
                if (_code != value)
                    _code = value;

                RaisePropertyChanged("code");
            }
        }
        public string mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                    _mode = value;

                RaisePropertyChanged("mode");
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
        
        public decimal reduction
        {
            get { return _reduction; }
            set
            {
                if (_reduction != value)
                    _reduction = value;

                RaisePropertyChanged("reduction");
            }
        }
        /// <summary>
        /// total is stored as given; it is not recomputed from nombre or reduction.
        /// </summary>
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
