/*
 * Holds one entry's values for data binding: dates, three decimal amounts, text fields and a link
 * back to its MyDocumentReglementInfo. Each setter calls BindableBase.SetProperty, so bound views
 * see a change only when the new value differs from the stored one. The link is kept twice, as a
 * number and as an object reference, and nothing here keeps the two in step.
 */
using System;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;

namespace Galvalia.ViewModels
{
    public class MyReglementInfo : BindableBase
    {

        private long _id;
        public long id { get => _id; set => SetProperty(ref _id, value); }
        private long _numero;
        public long numero { get => _numero; set => SetProperty(ref _numero, value); }

        private DateTime _date;
        public DateTime date { get => _date; set => SetProperty(ref _date, value); }

        private DateTime _echeance;

       
        public DateTime echeance { get => _echeance; set => SetProperty(ref _echeance, value); }

        private decimal _montant;
        public decimal montant { get => _montant; set => SetProperty(ref _montant, value); }

        private decimal _montantrs;
        public decimal montantrs { get => _montantrs; set => SetProperty(ref _montantrs, value); }

        /// <summary>
        /// Stored on its own; nothing in this class derives montantnet from montant and montantrs.
        /// </summary>
        private decimal _montantnet;
        public decimal montantnet { get => _montantnet; set => SetProperty(ref _montantnet, value); }

        private string _mode;
        public string mode { get => _mode; set => SetProperty(ref _mode, value); }

        private string _status;
        public string status { get => _status; set => SetProperty(ref _status, value); }

        private string _agence;
        public string agence { get => _agence; set => SetProperty(ref _agence, value); }

        private string _banque;
        public string banque { get => _banque; set => SetProperty(ref _banque, value); }

        private long _docid;
        /// <summary>
        /// Shares its name with the id property of MyDocumentReglementInfo, but setting it does not
        /// change the MyDocumentReglementInfo reference below.
        /// </summary>
        public long  MyDocumentReglementInfoid { get => _docid; set => SetProperty(ref _docid, value); }

        private MyDocumentReglementInfo _MyDocumentInfodet;

        /// <summary>
        /// Raises PropertyChanged only when the reference itself is replaced; changes inside the
        /// referenced document are raised by that object.
        /// </summary>
        public virtual MyDocumentReglementInfo MyDocumentReglementInfo { get => this._MyDocumentInfodet; set => this.SetProperty<MyDocumentReglementInfo>(ref this._MyDocumentInfodet, value, "MyDocumentReglementInfo"); }
        private ObservableCollection<object> _mydet;

    }
}
