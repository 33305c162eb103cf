/*
 * Lets the user browse, create, edit and delete product groups (groupe rows) through Entity
 * Framework Core. The group list is read untracked from a shared, lazily created
 * departmentContext. Each save or delete uses its own short-lived context. The MyCurrentItem
 * setter drives the form: null switches to new-entry mode and clears the flat editing fields,
 * while a group fills those fields and loads its famille rows. After a save the list is reloaded,
 * a ProduitViewModel parent is told the group id, and the form returns to new-entry mode. Most
 * steps catch and drop exceptions; only save and delete show them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DevExpress.Mvvm;
using Galvalia.Model;
using DevExpress.Mvvm.POCO;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Views;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.DataAnnotations;

namespace Galvalia.ViewModels
{ 
    /// <summary>
    /// Built on DevExpress ViewModelBase, which supplies RaisePropertyChanged, the [Command]
    /// handling and the parent view model link read by Myparent.
    /// </summary>
    public class groupeViewModel : ViewModelBase
    {
        departmentContext _context;
        /// <summary>
        /// Shared context used for every read (groups, families, product check); it is created on
        /// first access and replaced only by Refresch, while writes open their own contexts.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Loads the list, then sets MyCurrentItem to null so the form starts blank in new-entry
        /// mode with an empty family list.
        /// </summary>
        public groupeViewModel()
        {
            try
            {
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// With an id above 0 the matching group is looked up in the freshly loaded list; if none
        /// matches, FirstOrDefault yields null and the form falls into new-entry mode. With an id
        /// of 0 or less the reset never runs, so Selectedgroupe stays null and Savegroupe returns
        /// at once until a group is picked or Newgroupe runs.
        /// </summary>
        public groupeViewModel(int id)
        {
            try
            {
                remplir_griddet();
                if (id > 0)
                {
                    groupe groupe = Listegroupes.Where(x => x.groupeid == id).FirstOrDefault();
                    MyCurrentItem = groupe;
                }
            }
            catch (Exception ex)
            {
            }

        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Flat copies of the selected group's fields, bound by the view; as plain auto-properties
        /// they raise nothing themselves, so MyCurrentItem raises their names after setting them.
        /// </summary>
        public string Mylibelle { get; set; }
        public string Mylibellecourt { get; set; }
        public string Mydescription { get; set; }
        public bool isbloque { get; set; }
        public decimal Myremise { get; set; }
        public bool remisebloque { get; set; }
        public DateTime? Mydatedebut { get; set; }
        public DateTime? Mydatefin { get; set; }
        /// <summary>
        /// Starts true; the setter notifies only when the value actually changes.
        /// </summary>
        bool _isBusy = true;
        public bool IsBusy
        {
            get
            {
                    return _isBusy;
            }
            set { if (value == _isBusy) return; _isBusy = value; RaisePropertyChanged("IsBusy"); }

        }

        ObservableCollection<famille> _Listefamilles = new ObservableCollection<famille>();
        ObservableCollection<groupe> _Listegroupes = new ObservableCollection<groupe>();
        groupe mySelectedgroupe;
        /// <summary>
        /// The entity Savegroupe writes back in edit mode; in new-entry mode it is a blank groupe
        /// whose only role is to be non-null, since the add path builds its own entity.
        /// </summary>
        public groupe Selectedgroupe
        {
            get { return mySelectedgroupe; }
            set
            {
                if (mySelectedgroupe == value) return;
                {

                    mySelectedgroupe = value;
                    RaisePropertyChanged("Selectedgroupe");

                }
            }
        }
        groupe myCurrentItem;


        public virtual List<string> Listprint { get; set; }

        public groupe MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // This branch runs even when the item is already null, so choosing new-entry mode
                // again always clears the fields; the equality check below then returns before
                // MyCurrentItem is notified.
                if ((value == null))
                {
                    ISNEW = true;
                    Selectedgroupe = new groupe();
                    Mylibelle = "";
                    Mydescription = "";
                    Mylibellecourt = "";
                    isbloque = false;
                    remisebloque = false;
                    Myremise = 0;

                    Mydatedebut = null;
                    Mydatefin = null;

                    Tilegroupe = "Nouveau Groupe";

                    RaisePropertyChanged("Tilegroupe");
                    RaisePropertyChanged("isbloque");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mylibellecourt");
                    RaisePropertyChanged("Mydescription");
                    RaisePropertyChanged("remisebloque");
                    RaisePropertyChanged("Mydatedebut");
                    RaisePropertyChanged("Mydatefin");
                    RaisePropertyChanged("Myremise");
                    remplir_famille(0);
                }
                if (myCurrentItem == value)
                    return;

                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                // Example: selecting a group with groupeid 7 copies its fields, makes its label
                // the title and loads every famille whose groupeid is 7.
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        // Selectedgroupe is the same untracked instance held in Listegroupes, so
                        // edits made in Savegroupe change the list item before it is attached.
                        Selectedgroupe = MyCurrentItem;
                        Mylibelle = MyCurrentItem.groupelibelle;
                        Mydescription = myCurrentItem.description;
                        Mylibellecourt = MyCurrentItem.libellecourt;
                        isbloque = MyCurrentItem.bloque;
                        Tilegroupe = Mylibelle;
                        remisebloque = MyCurrentItem.remisebloque;
                        Myremise = MyCurrentItem.remise;
                        Mydatedebut = MyCurrentItem.datedebut;
                        Mydatefin = MyCurrentItem.datefin;
                        RaisePropertyChanged("Tilegroupe");
                        RaisePropertyChanged("isbloque");
                        RaisePropertyChanged("Mylibellecourt");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydescription");
                        RaisePropertyChanged("remisebloque");
                        RaisePropertyChanged("Mydatedebut");
                        RaisePropertyChanged("Mydatefin");
                        RaisePropertyChanged("Myremise");
                        remplir_famille(Selectedgroupe.groupeid);

                    }
                    catch (Exception ex)
                    {
                    }
                }
            }


        }


        [Command]
        public void MyClose()
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("groupeView");
            }
            catch (Exception ex)
            {
            }
        }

        dynamic _Myparent;
        public dynamic Myparent
        {
            get
            {
                // The parent is read from ISupportParentViewModel on first access and cached;
                // while it is still null the lookup is repeated on the next read. Being dynamic,
                // it lets Savegroupe call MyPropertyChanged without a static type.
                if (_Myparent == null) _Myparent = ((ISupportParentViewModel)this).ParentViewModel;
                return _Myparent;
            }
            set
            {
                if ((_Myparent == value))
                    return;
                _Myparent = value;
                RaisePropertyChanged("Myparent");

            }
        }

        public virtual string TileEdit { get; set; }
        public virtual string Tilegroupe { get; set; }
        public virtual bool ISNEW { get; set; }
        [Command]
        public void Newgroupe(object obj)
        {
            try
            {
                // Clears the form through the null branch of the setter; MyCurrentItem is raised
                // here because the setter skips that notification when the item was already null.
                MyCurrentItem = null;
                ISNEW = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Deletegroupe(object obj)
        {
            try
            {
                // Nothing happens without a selected group or without a Yes to the confirmation.
                if (myCurrentItem == null) return;
                var msg = DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (msg != MessageBoxResult.Yes)
                {
                    return;
                }
                // Any product whose groupeid points at this group blocks the delete.
                var p = mycontext.produits.Where(x => x.groupeid == MyCurrentItem.groupeid).FirstOrDefault();
                if (p != null)
                {
                    DXMessageBox.Show("Suppression Impossible Groupe utilisée");
                    return;
                }      
                // The row is re-read in a fresh context and removed; if it is already gone,
                // nothing is deleted and no error is shown.
                using (var con = new departmentContext())
                {
                    var groupe = con.groupes.Where(x => x.groupeid == myCurrentItem.groupeid).FirstOrDefault();
                    if (groupe != null)
                    {
                        con.groupes.Remove(groupe);
                        con.SaveChanges();
                    }
                }
                // Reloads the list and returns the form to new-entry mode.
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [Command]
        public void EditFamille(object obj)
        {
            try
            {
                if (MyCurrentItem == null) return;
                var m = new affectfamille(MyCurrentItem);
                m.Closed+= (sender, e) =>
                 {
                     remplir_famille(MyCurrentItem.groupeid);
                 };
                m.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        [Command]
        public void Savegroupe(object obj)
        {
            try
            {
                // A missing selection or an empty long or short label makes the save return
                // without any message.
                if (Selectedgroupe == null) return;
                if (string.IsNullOrEmpty(Mylibelle)) return;
                if (string.IsNullOrEmpty(Mylibellecourt)) return;
                using (var con = new departmentContext())
                {
                    if (ISNEW == true)
                    {
                        // A new group gets its id from the database on SaveChanges. Start and end
                        // dates are passed here.
                        con.groupes.Add(new groupe { groupelibelle = Mylibelle, description = Mydescription, libellecourt = Mylibellecourt,bloque=isbloque, remisebloque = remisebloque, remise = Myremise, datedebut = Mydatedebut, datefin = Mydatefin });
                        con.SaveChanges();
                    }
                    else
                    {
                        // The untracked list entity is updated, attached to a new context and
                        // marked Modified, so every mapped column is written, not just the changed
                        // ones.
                        Selectedgroupe.groupelibelle = Mylibelle;
                        Selectedgroupe.description = Mydescription;
                        Selectedgroupe.libellecourt = Mylibellecourt;
                        Selectedgroupe.bloque = isbloque;
                        Selectedgroupe.remisebloque = remisebloque;
                        Selectedgroupe.remise = Myremise;
                        Selectedgroupe.datedebut = Mydatedebut;
                        Selectedgroupe.datefin = Mydatefin;
                        Selectedgroupe.bloque = isbloque;
                        
                        con.groupes.Attach(Selectedgroupe);
                        con.Entry(Selectedgroupe).State = EntityState.Modified;
                        con.SaveChanges();
                    }
                }
                // The list is reloaded before the parent is notified, so the lookup below can see
                // the new row. Read before the reload: the grid then makes its first row current, which sets ISNEW and Mylibelle from it.
                bool isnew = ISNEW; string libelle = Mylibelle;
                remplir_griddet();

                // Example: after adding a group labelled with the saved label, the reloaded list
                // is searched for that label and the first match's id is sent to the parent; if
                // two groups share the label the first one wins. After an edit the id sent is 0.
                if (Myparent is ProduitViewModel)
                {
                    int newid = 0;
                    if (isnew == true)
                    {
                        var zg = Listegroupes.Where(x => x.groupelibelle == libelle).FirstOrDefault();
                        if (zg != null) { newid = zg.groupeid; }
                    }
                    Myparent.MyPropertyChanged("groupe", newid);
                }

                // Each successful save leaves the form blank for the next entry.
                Newgroupe(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                }
            }
            catch (Exception ex)
            {
            }
        }



        Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid;
        /// <summary>
        /// 0 gives an empty list without a query; any other value loads the families with that
        /// groupeid, untracked. A new collection instance is assigned each time, so the
        /// Listefamilles notification is needed for bindings to pick it up.
        /// </summary>
        void remplir_famille(int grid)
        {
            try
            {
                if (grid == 0)
                {
                    _Listefamilles = new ObservableCollection<famille>();
                }
                else
                {
                    _Listefamilles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking().Where(x => x.groupeid == grid));
                }
                RaisePropertyChanged("Listefamilles");
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Loads every group, untracked, into a new collection; entities from an earlier load are
        /// separate objects, so an item selected before a reload no longer belongs to the new list.
        /// </summary>
        void remplir_griddet ()
        {
            try
            {
                _Listegroupes = new ObservableCollection<groupe>(mycontext.groupes.AsNoTracking());
                RaisePropertyChanged("Listegroupes");
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Refresch()
        {
            try
            {
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Bound list of families for the current group; assigning it replaces the collection and
        /// notifies the view.
        /// </summary>
        public ObservableCollection<famille> Listefamilles
        {
            get
            {
                try
                {
                    return _Listefamilles;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _Listefamilles = value;
                RaisePropertyChanged("Listefamilles");
            }
        }
        /// <summary>
        /// Bound list of all groups; remplir_griddet replaces it on every load, and MyCurrentItem
        /// and the save lookup search it.
        /// </summary>
        public ObservableCollection<groupe> Listegroupes
        {
            get
            {
                try
                {
                    return _Listegroupes;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _Listegroupes = value;
                RaisePropertyChanged("Listegroupes");
            }
        }

    }
}
