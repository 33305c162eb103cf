/*
 * Defines two small bindable records built on BindableBase.SetProperty, which stores and notifies
 * only when the new value differs.
 */
using System;
using DevExpress.Mvvm;
using Galvalia.Model;
namespace Galvalia.ViewModels{
    public class MyDocument : BindableBase
    {

        private long _id;
        public long id
        {
            get => _id;
            // The lambda supplies the property name for the notification, so renaming the property
            // keeps it in step.
            set => SetProperty(ref _id, value, () => id);
        }
       
        private long _numero;
        public long numero
        {
            get => _numero;
            set => SetProperty(ref _numero, value, () => numero);
        }

        private DateTime _date;
        public DateTime date
        {
            get => _date;
            set => SetProperty(ref _date, value, () => date);
        }
    }
    public class TypeDocument : BindableBase
    {

        private int _id;
        public int id
        {
            get => _id;
            // Unlike MyDocument.id, this id is an int.
            set => SetProperty(ref _id, value, () => id);
        }

        private string _libelle;
        public string libelle
        {
            get => _libelle;
            set => SetProperty(ref _libelle, value, () => libelle);
        }
    }
}
