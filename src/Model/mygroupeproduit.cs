/*
 * Holds a product group's id, label and colour code as a bindable object. Each setter stores the
 * value only when it differs, then calls one shared helper that raises PropertyChanged so bound
 * views refresh.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class mygroupeproduit : INotifyPropertyChanged
    {
        private long _id;
        private string _libelle;
        private string _codecouleur;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies subscribers under the given name. It returns quietly when nobody is subscribed,
        /// and it swallows any exception a handler throws so a failing listener cannot abort the
        /// setter.
        /// </summary>
        private void RaisePropertyChanged(string fieldName)
        {
            try
            {
                if (PropertyChanged == null) return;
                PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
            }
            catch (Exception)
            {
            }
        }

        public long id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;

                }
                // This sits outside the comparison, so every assignment raises the event, even
                // when the value is unchanged.
                RaisePropertyChanged("id");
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
                RaisePropertyChanged("libelle");
            }
        }
        public string couleurcode
        {
            get { return _codecouleur; }
            set
            {
                if (_codecouleur != value)
                {
                    _codecouleur = value;

                }
                // The backing field is _codecouleur, but the notification uses the property's own
                // name, couleurcode.
                RaisePropertyChanged("couleurcode");
            }
        }
    }
}
