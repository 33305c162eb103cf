/*
 * Extends the sortieclt entity with display texts for its related product and client, and raises
 * PropertyChanged when those texts are assigned so bound views can refresh.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
namespace Galvalia.Model
{
    public partial class sortieclt : INotifyPropertyChanged
    {
        public virtual string category { get; set; }
        private string _desgcategory;
        /// <summary>
        /// The getter derives the text from the related produitclt and returns an empty string when
        /// none is loaded; a value passed to the setter goes into _desgcategory but is not what the
        /// getter returns.
        /// </summary>
        public string desgcategory
        {
            get
            {
                if (produitclt != null)
                {
                    return produitclt.libelle;
                }
                return "";
            }
            set
            {
                _desgcategory = value;
                OnPropertyChanged("desgcategory");
            }
        }
        private string _desgclient;
        /// <summary>
        /// Same pattern for the client: the getter reads client.nom, or an empty string when the
        /// client is not loaded.
        /// </summary>
        public string desgclient
        {
            get
            {
                if (client != null)
                {
                    return client.nom;
                }
                return "";
            }
            set
            {
                _desgclient = value;
                OnPropertyChanged("desgclient");
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
