/*
 * Backs an editing screen for supplier families. It loads all families into a list through a
 * shared `departmentContext` that is created lazily, and lets the user pick a family, create one,
 * save it or delete it. Choosing an item through `MyCurrentItem` copies its values into the edit
 * fields and clears `ISNEW`, while setting it to null blanks the fields and sets `ISNEW`. Save and
 * delete each open their own short-lived context, then reload the list from the shared one. After
 * a save the form returns to new mode, and a `clientViewModel` parent is told which family to
 * reselect.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Mvvm;
using Galvalia.Model;
using DevExpress.Mvvm.DataAnnotations;
using System.Collections.Generic;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Mvvm.POCO;
using System.Windows;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public class fournisseurfamilleViewModel : ViewModelBase
    {
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
             // Created on first read and then kept; `Refresch` replaces it with a new instance, so
             // later queries go through the new context.
             return _context ?? (_context = new departmentContext());
            }
            set
            {
               _context = value;
                RaisePropertyChanged("mycontext");
            }
        }


        /// <summary>
        /// Starts as true; the setter raises a notification only when the value actually changes.
        /// </summary>
        bool _isBusy = true;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;

                RaisePropertyChanged("IsBusy");
            }
        }
        public virtual List<string> Listprint { get; set; }

        #region PARENTVIEWMODEL
        dynamic _Myparent;
        public object Myparent
        {
            get
            {
                // Read from the framework's parent on first access rather than in the constructor,
                // and cached once non-null; holding it in a dynamic field lets `Savegroupe` call
                // `MyPropertyChanged` on it without a compile-time type.
                if (_Myparent == null) _Myparent = ((ISupportParentViewModel)this).ParentViewModel;
                return _Myparent;
            }
            set
            {
                if (value == _Myparent) return;
                _Myparent = value;
                RaisePropertyChanged("Myparent");
            }
        }
        #endregion

        ObservableCollection<fournisseurfamille> _Listefournisseurfamilles = new ObservableCollection<fournisseurfamille>();
        public fournisseurfamilleViewModel()
        {
            try
            {
                // Loads the list first, then null puts the form in new mode with blank fields and
                // `ISNEW` true; if loading fails, the list stays the empty collection created by
                // the field initializer.
                remplir_griddet();
                MyCurrentItem = null;

            }
            catch (Exception)
            {
            }
        }
        public fournisseurfamilleViewModel(int id)
        {
            try
            {
                remplir_griddet();
                // An id of zero or below, or an id that is not in the list, sets null, which puts
                // the form in "new" mode.
                if (id > 0)
                {
                    MyCurrentItem = Listefournisseurfamille.Where(x => x.fournisseurfamilleid == id).FirstOrDefault();
                }
                else
                    MyCurrentItem = null;
            }
            catch (Exception)
            {
            }
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }
        void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Plain auto-properties with no change notification of their own, which is why the
        /// `MyCurrentItem` setter raises their names by hand after assigning them.
        /// </summary>
        public long Mycode { get; set; }
        public string Mylibelle { get; set; }
        public string Mylibellecourt { get; set; }
        public string Mydescription { get; set; }
        public bool isbloque { get; set; }

        fournisseurfamille mySelectedfournisseurfamille;
        public fournisseurfamille Selectedfournisseurfamille
        {
            get
            {
                return mySelectedfournisseurfamille;
            }

            set
            {
                // Reference comparison, so reassigning the same object raises nothing.
                if (mySelectedfournisseurfamille == value)
                    return;
                mySelectedfournisseurfamille = value;
                RaisePropertyChanged("Selectedfournisseurfamille");
            }
        }

        fournisseurfamille myCurrentItem = null;
        public fournisseurfamille MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }

            set
            {
                // The null branch runs before the equality check, so assigning null while nothing
                // is selected still blanks the fields. It also gives `Selectedfournisseurfamille`
                // a fresh empty entity, so `Savegroupe`'s null check passes in new mode.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedfournisseurfamille = new fournisseurfamille();

                    Mylibelle = "";
                    Mydescription = "";
                    Mylibellecourt = "";
                    isbloque = false;
                    RaisePropertyChanged("isbloque");
                    Tilegroupe = "Nouveau Famille";
                    RaisePropertyChanged("Tilegroupe");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mylibellecourt");
                    RaisePropertyChanged("Mydescription");
                    RaisePropertyChanged("Mycode");
                }
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;

                RaisePropertyChanged("MyCurrentItem");

                // Points `Selectedfournisseurfamille` at the same object as the chosen item, so an
                // edit save writes straight into it; the title becomes the fixed prefix followed
                // by the label.
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        Selectedfournisseurfamille = MyCurrentItem;
                        Mylibelle = MyCurrentItem.fournisseurfamillelibelle;
                        Mydescription = myCurrentItem.description;
                        isbloque = MyCurrentItem.bloque;
                        RaisePropertyChanged("isbloque");
                        Tilegroupe = "Détail Zone  " + Mylibelle;
                       
                        RaisePropertyChanged("Tilegroupe");
                        RaisePropertyChanged("Mylibellecourt");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydescription");
                        RaisePropertyChanged("Mycode");
                       
                    }
                    catch (Exception)
                    {

                    }
                }



            }
        }

        [Command()]
        public void MyClose()
        {
            try
            {
                // Finds the tab whose content has this instance as `DataContext` and removes it
                // from the shared menu by its ID; any error is ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid(DevAVDbViewModel.DefaultMenu.TabItems.FirstOrDefault(x => (x.Content as System.Windows.FrameworkElement)?.DataContext == this)?.ID);
            }
            catch (Exception)
            {
            }

        }

        public virtual string TileEdit
        {
            get;
            set;
        }
        public virtual string Tilegroupe
        {
            get;
            set;
        }

        public virtual bool ISNEW
        {
            get;
            set;
        }
        [Command()]
        public void Newgroupe(object obj)
        {
            try
            {
                // Null resets the form; the extra notification matters when the item was already
                // null, because the setter then returns before raising `MyCurrentItem`.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception)
            {
            }

        }
        [Command()]
        public void Deletegroupe(object obj)
        {
            try
            {
                // Nothing is removed without a current item, and nothing unless the user answers
                // Yes.
                if (myCurrentItem == null) return;
                if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

                // A family still referenced by any supplier is refused. This check reads through
                // the shared context, while the removal below uses a fresh one.
                if (mycontext.fournisseurs.Where(x => x.fournisseurfamilleid == MyCurrentItem.fournisseurfamilleid).FirstOrDefault() != null)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Suppression Impossible Zone utilisée");
                    return;
                }


                using (var _context = new departmentContext())
                {
                    // Looked up again by id inside the new context so that context tracks it and
                    // can remove it; the list items come from a no-tracking query.
                    var machine = _context.fournisseurfamilles.Where(x => x.fournisseurfamilleid == myCurrentItem.fournisseurfamilleid).FirstOrDefault();
                    if (machine != null)
                    {
                        _context.fournisseurfamilles.Remove(machine);
                        _context.SaveChanges();
                    }
                }
                // Reloads the grid, then returns the form to new mode.
                remplir_griddet();

                MyCurrentItem = null;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        [Command()]
        public void Savegroupe(object obj)
        {
            try
            {
                // An empty label cancels the save silently, with no message.
                if (Selectedfournisseurfamille == null)
                    return;
                if (string.IsNullOrEmpty(Mylibelle))
                    return;
                using (var _context = new departmentContext())
                {
                    if (ISNEW)
                    {
                        // New mode inserts a fresh entity built from the three edit fields; no id
                        // is set on it here.
                        _context.fournisseurfamilles.Add(new fournisseurfamille
                        {
                            fournisseurfamillelibelle =    Mylibelle ,
                            description = Mydescription,
                            bloque = isbloque
                          
                        });
                        _context.SaveChanges();
                    }
                    else
                    {
                        // Edit mode writes the fields onto the list object itself, which no
                        // context tracks because the list came from `AsNoTracking`. Attaching it
                        // and marking it `Modified` makes `SaveChanges` update its row by key with
                        // all its values.
                        Selectedfournisseurfamille.fournisseurfamillelibelle = Mylibelle;
                        Selectedfournisseurfamille.description = Mydescription;
                        Selectedfournisseurfamille.bloque = isbloque;
                        _context.fournisseurfamilles.Attach(Selectedfournisseurfamille);
                      
                        _context.Entry(Selectedfournisseurfamille).State = EntityState.Modified;
                        _context.SaveChanges();
                    }
                }
                remplir_griddet();
                // `ISNEW` still holds the mode used for the save, because `Newgroupe` resets it
                // only afterwards. For a new family the id is found by matching the label in the
                // reloaded list, taking the first match; for an edit the parent receives 0.
                if (Myparent is clientViewModel)
                {
                    int id = 0;
                    if (ISNEW)
                    {
                        var no = Listefournisseurfamille.Where(x => x.fournisseurfamillelibelle == Mylibelle).FirstOrDefault();
                        if (no != null)
                            id = no.fournisseurfamilleid;
                    }
                    ((dynamic)Myparent).MyPropertyChanged("fournisseurfamilleCollectionView", id);

                }


                // Leaves the form in new mode after every successful save.
                Newgroupe(null);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        SfDataGrid mygrid;

        [Command()]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // `as` yields null for any argument that is not an `SfDataGrid`, which then
                    // clears the stored grid.
                    mygrid = obj as SfDataGrid;


                }
            }
            catch (Exception)
            {
            }

        }

        void remplir_griddet()
        {
            {
                try
                {
                    // Replaces the backing collection with a fresh no-tracking snapshot and raises
                    // the list property's name so bound grids read it again. On failure the
                    // previous collection stays in place.
                    _Listefournisseurfamilles = new ObservableCollection<fournisseurfamille>(mycontext.fournisseurfamilles.AsNoTracking());
                    RaisePropertyChanged("Listefournisseurfamille");
                }
                catch (Exception)
                {
                }
            }
        }

        [Command()]
        public void Refresch()
        {
            {
                try
                {
                    //refait le contexte 
                    mycontext = new departmentContext();
                    remplir_griddet();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// The getter returns the backing field, and the setter replaces it and raises the same
        /// name that `remplir_griddet` raises.
        /// </summary>
        public ObservableCollection<fournisseurfamille> Listefournisseurfamille
        {
            get
            {
                try
                {
                    return _Listefournisseurfamilles;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _Listefournisseurfamilles = value;
                RaisePropertyChanged("Listefournisseurfamille");
            }
        }
    }
}
