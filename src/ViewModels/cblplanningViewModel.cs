/*
 * Backs a planning screen: on construction it fills two observable collections, Calendars from the
 * context's etatbls set and Appts from cbl.GetblInfo applied to a no-tracking query over cbls,
 * both read through one lazily created department context. The planning window later replaces
 * Appts with a fresh collection, and the setter's change notification lets bound controls pick up
 * the new instance.
 */
using System;
using System.Collections.ObjectModel;

using DevExpress.Mvvm;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public class cblplanningViewModel : ViewModelBase
    {
        #region Properties
        Galvalia.Model.departmentContext _context;
        protected Galvalia.Model.departmentContext mycontext
        {
            // The context is created on first read and reused after that; assigning through the
            // setter swaps it and raises a change notification.
            get { return _context ?? (_context = new Galvalia.Model.departmentContext()); }
            set
            {
                _context = value;
                this.RaisePropertyChanged(nameof(mycontext));
            }
        }
        protected ObservableCollection<cbl> _Appts = new ObservableCollection<cbl>();
        public ObservableCollection<cbl> Appts
        {
            get
            {
                return _Appts;
            }
            set
            {
                // Assigning the same collection instance returns early, so no change notification
                // is raised for it.
                if (_Appts == value) return;
                _Appts = value;
                RaisePropertyChanged("Appts");
            }
        }
        protected ObservableCollection<etatbl> _Calendars = new ObservableCollection<etatbl>();
        public ObservableCollection<etatbl> Calendars
        {
            get
            {
                return _Calendars;
            }
            set
            {
                if (_Calendars == value) return;
                _Calendars = value;
                RaisePropertyChanged("Calendars");
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// If either load throws, the error is shown in a message box and the collections that were
        /// not assigned stay empty.
        /// </summary>
        public cblplanningViewModel() : base()
        {
            try
            {
                Calendars = new ObservableCollection<etatbl>(mycontext.etatbls);
                Appts = new ObservableCollection<cbl>(cbl.GetblInfo(mycontext.cbls.AsNoTracking()));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
