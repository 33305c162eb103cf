/*
 * Holds one document's header values for data binding, with its MyReglementInfo entries attached
 * through DocReglementInfo. Each setter calls BindableBase.SetProperty, which stores the value and
 * raises PropertyChanged only when it differs from the stored one.
 */
using System;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;

namespace Galvalia.ViewModels
{
    public class MyDocumentReglementInfo : BindableBase
    {

        private long _id;
        public long MyDocumentReglementInfoid { get => _id; set => SetProperty(ref _id, value); }

        private long _numero;
        public long numero { get => _numero; set => SetProperty(ref _numero, value); }

        private DateTime _date;
        public DateTime date { get => _date; set => SetProperty(ref _date, value); }


        private decimal _totalht;
        public decimal totalht { get => _totalht; set => SetProperty(ref _totalht, value); }

        private decimal _totalttc;
        public decimal totalttc { get => _totalttc; set => SetProperty(ref _totalttc, value); }

        private decimal _resteapaye;
        /// <summary>
        /// The public name restapaye differs from its field _resteapaye, so bindings must use
        /// restapaye.
        /// </summary>
        public decimal restapaye { get => _resteapaye; set => SetProperty(ref _resteapaye, value); }

        private long _clientid;
        public long clientid { get => _clientid; set => SetProperty(ref _clientid, value); }

        private string _raison;
        public string raison { get => _raison; set => SetProperty(ref _raison, value); }

        private ObservableCollection<MyReglementInfo> _itemdet;

        /// <summary>
        /// Notifies only when the whole collection is replaced; adding or removing entries is
        /// reported by the ObservableCollection's own CollectionChanged event.
        /// </summary>
        public virtual ObservableCollection<MyReglementInfo> DocReglementInfo { get => this._itemdet; set => this.SetProperty<ObservableCollection<MyReglementInfo>>(ref this._itemdet, value, "DocReglementInfo"); }
    }
}
