/*
 * Plain bindable record: nine backing fields, each exposed through a property whose setter stores
 * the value when it differs and then calls RaisePropertyChanged with the property's name. The
 * notification fires on every assignment, even an unchanged one, so bound views refresh whenever a
 * setter runs. Nothing here computes or validates values; callers fill each property themselves.
 */
using System.ComponentModel;

namespace Galvalia.Common
{
    public class Detailetapesfabrications : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string fieldName)
        {
            // With no handler attached, invoking the event would throw NullReferenceException, so
            // the method returns early instead.
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }


        #region Members
        int _id;
        /// <summary>
        /// This field backs the ordre property, whose name differs from the field's. The
        /// notification string must follow the property name, not the field name.
        /// </summary>
        int _num;
        string _etapes;
        string _consigne;
        string _reel;
        string _visa_operateur;
        string _typelibelle;
        int _typeid;
        /// <summary>
        /// Like the other int fields, this is 0 until set; string fields stay null.
        /// </summary>
        int _pageimpression;
        #endregion
        #region Prpieties
        public int id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                }
                // The literal must equal the property name exactly, or WPF bindings on id never
                // refresh.
                this.RaisePropertyChanged("id");
            }
        }
        public int ordre
        {
            get { return _num; }
            set
            {
                if (_num != value)
                {
                    _num = value;
                }
                // Notifies under "ordre", the name bindings use, even though the stored field is
                // _num.
                this.RaisePropertyChanged("ordre");
            }
        }
        public string etapes
        {
            get { return _etapes; }
            set
            {
                if (_etapes != value)
                {
                    _etapes = value;
                }
                // Strings compare by content, so assigning an equal but separate string keeps the
                // old reference. The event is raised regardless.
                this.RaisePropertyChanged("etapes");
            }
        }
        public string consigne
        {
            get { return _consigne; }
            set
            {
                if (_consigne != value)
                {
                    _consigne = value;
                }
                this.RaisePropertyChanged("consigne");
            }
        }
        public string reel
        {
            get { return _reel; }
            set
            {
                if (_reel != value)
                {
                    _reel = value;
                }
                this.RaisePropertyChanged("reel");
            }
        }
        public string visa_operateur
        {
            get { return _visa_operateur; }
            set
            {
                if (_visa_operateur != value)
                {
                    _visa_operateur = value;
                }
                this.RaisePropertyChanged("visa_operateur");
            }
        }
        public string typelibelle
        {
            get { return _typelibelle; }
            set
            {
                if (_typelibelle != value)
                {
                    _typelibelle = value;
                }
                this.RaisePropertyChanged("typelibelle");
            }
        }
        /// <summary>
        /// typeid and typelibelle are set independently; changing one does not update the other.
        /// </summary>
        public int typeid
        {
            get { return _typeid; }
            set
            {
                if (_typeid != value)
                {
                    _typeid = value;
                }
                this.RaisePropertyChanged("typeid");
            }
        }
        public int pageimpression
        {
            get { return _pageimpression; }
            set
            {
                if (_pageimpression != value)
                {
                    _pageimpression = value;
                }
                // Raised even when pageimpression already held the assigned value.
                this.RaisePropertyChanged("pageimpression");
            }
        }
        #endregion
    }
}
