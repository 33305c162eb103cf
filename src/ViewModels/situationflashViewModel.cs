/*
 * Backs a WPF window that lists detail rows, each holding a label, value, priority and section
 * data, along with header values for the window. The constructor reads Myagence from
 * mydbinit.CurrentUser, raises change notifications for the header properties and calls
 * Remplirdetails with no window. Any exception in those steps is shown in an error message box
 * instead of propagating. Rows live in itemdetails, and Viewdetails wraps a sorted copy of them
 * for binding. Exit closes either the window passed in or one remembered from an earlier call.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Resources;
using System.Runtime;
using System.Windows.Media.Media3D;

namespace Galvalia.ViewModels
{
    public class situationflashViewModel : ViewModelBase
    {
        public System.Windows.WindowState WindowState { get; set; }
        /// <summary>
        /// Filled lazily by mycontext on first access, then the same context is reused for the life
        /// of this view model.
        /// </summary>
        Galvalia.Model.departmentContext _context;

        /// <summary>
        /// Gets the entities context.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Galvalia.Model.departmentContext()); }
        }


        /// <summary>
        /// Holds the last non-null window passed to Exit, so a later call with null can still close
        /// it.
        /// </summary>
        System.Windows.Window _mywindow;

        /// <summary>
        /// The DevExpress Command attribute exposes the method as a command that views can bind to.
        /// </summary>
        [Command]
        public void MyPrint()
        {
        }

        public virtual string Title { get; set; }

        public virtual string Myagence { get; set; }

        public virtual decimal Myfondcaisse { get; set; }

        public virtual DateTime Mydateouverture { get; set; }

        public virtual decimal Mymontantcaissetheo { get; set; }

        public virtual string Myuser { get; set; }
        IQueryable<Model.cbl> mybl { get; set; }

        public ListCollectionView Viewdetails
        {
            get
            {
                // Each read sorts a snapshot copy of itemdetails and wraps it in a new view, so
                // later changes to itemdetails appear only when the property is read again. Rows
                // with sectionorder 3, 1, 2 show as 1, 2, 3; OrderBy is stable, so ties keep their
                // insertion order.
                return
                    new ListCollectionView(itemdetails.OrderBy(x => x.sectionorder).ToList());

            }


        }


        /// <summary>
        /// One row of the details list; it raises PropertyChanged for each property so bound cells
        /// refresh.
        /// </summary>
        public class DetailJournee : System.ComponentModel.INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private void RaisePropertyChanged(String fieldName)
            {
                // With no subscribers the event is null, and returning here skips the raise.
                if (PropertyChanged == null)
                    return;
                PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
            }

            private string _code;

            private string _libelle;

            private string _sectioncloture;

            private decimal _valeur;

            private int _priorite;

            private int _sectionclotureid;
            private int _sectionorder;
            private long _journalcaisseid;
            public long journalcaisseid
            {
                get
                {
                    return _journalcaisseid;
                }
                set
                {
                    // Each setter stores the value only when it differs, but it raises
                    // PropertyChanged either way, so bindings refresh even on an identical
                    // assignment.
                    if (_journalcaisseid != value)
                    {
                        _journalcaisseid = value;
                    }
                    RaisePropertyChanged("journalcaisseid");
                }
            }


            public string libelle
            {
                get
                {
                    return _libelle;
                }
                set
                {
                    if (_libelle != value)
                    {
                        _libelle = value;
                    }
                    RaisePropertyChanged("libelle");
                }
            }


            public decimal valeur
            {
                get
                {
                    return _valeur;
                }
                set
                {
                    if (_valeur != value)
                    {
                        _valeur = value;
                    }
                    RaisePropertyChanged("valeur");
                }
            }

            public int priorite
            {
                get
                {
                    return _priorite;
                }
                set
                {
                    if (_priorite != value)
                    {
                        _priorite = value;
                    }
                    RaisePropertyChanged("priorite");
                }
            }

            public string sectioncloture
            {
                get
                {
                    return _sectioncloture;
                }
                set
                {
                    if (_sectioncloture != value)
                    {
                        _sectioncloture = value;
                    }
                    RaisePropertyChanged("sectioncloture");
                }
            }

            public int sectionclotureid
            {
                get
                {
                    return _sectionclotureid;
                }
                set
                {
                    if (_sectionclotureid != value)
                    {
                        _sectionclotureid = value;
                    }
                    RaisePropertyChanged("sectionclotureid");
                }
            }

            public int sectionorder
            {
                get
                {
                    return _sectionorder;
                }
                set
                {
                    if (_sectionorder != value)
                    {
                        _sectionorder = value;
                    }
                    RaisePropertyChanged("sectionorder");
                }
            }
        }


        /// <summary>
        /// Source rows for Viewdetails; the view copies them when it is built rather than tracking
        /// this collection.
        /// </summary>
        ObservableCollection<DetailJournee> itemdetails = new ObservableCollection<DetailJournee>();

        /// <summary>
        /// Protected, so it can be called only from a derived type.
        /// </summary>
        protected situationflashViewModel()
        {
            try
            {

                // If CurrentUser or agenceb is null, the exception jumps to the catch below and
                // the remaining steps are skipped.
                Myagence = mydbinit.CurrentUser.agenceb.libelle;


                // Notifies bindings so they read the initial values of the header properties.
                this.RaisePropertyChanged(vm => vm.Mymontantcaissetheo);
                this.RaisePropertyChanged(vm => vm.Title);
                this.RaisePropertyChanged(vm => vm.Myagence);
                this.RaisePropertyChanged(vm => vm.Myfondcaisse);
                this.RaisePropertyChanged(vm => vm.Mydateouverture);
                this.RaisePropertyChanged(vm => vm.Myuser);
                Remplirdetails(null);


                itemdetails.OrderBy(x => x.sectionclotureid).ToList();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }


        [Command()]
        public void Remplirdetails(System.Windows.Window wind)
        {
        }
        [Command()]
        public void Print(string obj)
        {

        }
        [Command()]
        public void Exit(System.Windows.Window wind)
        {
            try
            {
                if (wind != null)
                {
                    _mywindow = wind;
                }
                // When wind is null and no window was remembered earlier, _mywindow is null; the
                // resulting exception is caught and its message is shown.
                _mywindow.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
