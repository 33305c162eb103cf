/*
 * Holds one detail line: a label and a decimal value, a 64-bit journalcaisseid, a priority, and a
 * section given by name, id and order. Every setter raises PropertyChanged with the property's own
 * name whether or not the value changed, so bound views refresh on each assignment.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;
using System.ComponentModel;

namespace Galvalia
{
    public class DetailJournee : INotifyPropertyChanged
    {
        private string _code, _libelle, _sectioncloture;
        private decimal _valeur;
        private int _priorite, _sectionclotureid, _sectionorder;
        /// <summary>
        /// journalcaisseid is 64-bit while the other ids are int, so it can hold values beyond the
        /// Int32 range.
        /// </summary>
        private Int64 _journalcaisseid;
        public event PropertyChangedEventHandler
            PropertyChanged;

        private void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        public Int64 journalcaisseid
        {
            get { return _journalcaisseid; }
            set
            {
                // The event below fires even for an unchanged value; the if only decides whether
                // to store.
                if (_journalcaisseid != value)
                    _journalcaisseid = value;

                RaisePropertyChanged("journalcaisseid");
            }
        }
        public string libelle
        {
            get { return _libelle; }
            set
            {
                if (_libelle != value)
                    _libelle = value;

                RaisePropertyChanged("libelle");
            }
        }
       
        public decimal valeur
        {
            get { return _valeur; }
            set
            {
                if (_valeur != value)
                    _valeur = value;

                RaisePropertyChanged("valeur");
            }
        }

        /// <summary>
        /// priorite is a plain int; no range or ordering is enforced here.
        /// </summary>
        public int priorite
        {
            get { return _priorite; }
            set
            {
                if (_priorite != value)
                    _priorite = value;

                RaisePropertyChanged("priorite");
            }
        }
        /// <summary>
        /// sectioncloture, sectionclotureid and sectionorder are set independently; nothing here
        /// keeps the name, id and order consistent with one another, so changing one leaves the
        /// others as they were.
        /// </summary>
        public string sectioncloture
        {
            get { return _sectioncloture; }
            set
            {
                if (_sectioncloture != value)
                    _sectioncloture = value;

                RaisePropertyChanged("sectioncloture");
            }
        }
        public int sectionclotureid
        {
            get { return _sectionclotureid; }
            set
            {
                if (_sectionclotureid != value)
                    _sectionclotureid = value;

                RaisePropertyChanged("sectionclotureid");
            }
        }
        public int sectionorder
        {
            get { return _sectionorder; }
            set
            {
                if (_sectionorder != value)
                    _sectionorder = value;

                RaisePropertyChanged("sectionorder");
            }
        }
        
    }
}
