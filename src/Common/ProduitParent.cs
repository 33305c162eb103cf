/*
 * Holds a product's text fields and two decimal amounts as bindable properties that raise
 * PropertyChanged on every set. Each property stores its value in a public backing field and then
 * calls the shared RaisePropertyChanged helper with its own name, so a bound view reads the value
 * back through the getter.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Common
{
    public class ProduitParent :System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Any exception a subscriber throws is caught and discarded here, so a property setter
        /// never fails because of a handler.
        /// </summary>
        void RaisePropertyChanged(string fieldName)
        {

            try
            {
                // With no subscribers the event is null, and raising is skipped.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(fieldName));
                }
            }
            catch (Exception)
            {
            }
       

        }
        /// <summary>
        /// The backing fields are public, so assigning them directly changes the value without any
        /// PropertyChanged notification.
        /// </summary>
        public string _designation;

        public string designation
        {
            get { return this._designation; }
            set
            {
                if (this._designation != value)
                {
                    this._designation = value;
                }
                // The notification fires even when the value is unchanged; setting designation to
                // its current text still raises the event.
                RaisePropertyChanged("designation");
            }
        }

        public string _code;

        public string code
        {
            get { return this._code; }
            set
            {
                if (this._code != value)
                {
                    this._code = value;
                }
                RaisePropertyChanged("code");
            }
        }
        public string _reference;

        public string reference
        {
            get { return this._reference; }
            set
            {
                if (this._reference != value)
                {
                    this._reference = value;
                }
                RaisePropertyChanged("reference");
            }
        }
        public decimal _ht;

        /// <summary>
        /// ht and ttc are stored independently: setting one does not recalculate or notify the
        /// other.
        /// </summary>
        public decimal ht
        {
            get { return this._ht; }
            set
            {
                if (this._ht != value)
                {
                    this._ht = value;
                }
                RaisePropertyChanged("ht");
            }
        }
        public decimal _ttc;

        public decimal ttc
        {
            get { return this._ttc; }
            set
            {
                if (this._ttc != value)
                {
                    this._ttc = value;
                }
                RaisePropertyChanged("ttc");
            }
        }
    }
}
