/*
 * Lets a user browse, create, edit and delete unitevente records that are stored through the EF
 * Core departmentContext. remplir_griddet loads every row without tracking into Listeuniteventes,
 * and assigning MyCurrentItem copies one row, or blank defaults when it is null, into the editable
 * My* fields and sets ISNEW. Saveunitevente either inserts a new entity built from those fields or
 * attaches the edited Selectedunitevente to a fresh context as modified. It then reloads the list
 * and resets the form to new mode. Deleteunitevente refuses when any detccs row references the
 * unit, and otherwise removes it and reloads.
 */
#nullable disable
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Transactions;
using Galvalia;
using Galvalia.Model;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using DevExpress.Mvvm.DataAnnotations;

namespace Galvalia.ViewModels
{
    public class uniteventeViewModel : ViewModelBase
    {
        /// <summary>
        /// Long-lived context, created lazily through mycontext and used only for reads; every
        /// write opens its own short-lived departmentContext.
        /// </summary>
        private departmentContext _context;
        private dynamic _Myparent;
            
        /// <summary>
        /// The list is loaded before MyCurrentItem is cleared, so the form opens in new mode with
        /// defaults.
        /// </summary>
        public uniteventeViewModel()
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
        /// An id that matches no loaded row gives null from FirstOrDefault. For example, id 5 with
        /// no unit 5 opens the blank new form, the same as an id of 0 or less.
        /// </summary>
        public uniteventeViewModel(int id)
            {
           try
                {
                    remplir_griddet();

                    if (id > 0)
                    {
                       MyCurrentItem = Listeuniteventes.Where(x => x.uniteventeid == id).FirstOrDefault();
                    }
                    else
                    {
                        MyCurrentItem = null;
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
        /// Starts true, and the equality check in the setter skips notifications when the value
        /// does not change.
        /// </summary>
        private bool _isBusy = true;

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

        public object Myparent
        {
            // Reads ParentViewModel lazily on the first get and caches it, so a parent assigned
            // after that read is not picked up until the field is set again.
            get { if (this._Myparent == null) this._Myparent = ((ISupportParentViewModel)this).ParentViewModel; return _Myparent; }

            set
            {
                if (value == this._Myparent) return;
                _Myparent = value;
                RaisePropertyChanged("Myparent");
            }
        }
        public string Mylibelle { get;set;}
        public string Mylibellecourt { get;set;}
        public string Mylibelleproduction { get;set;}
        public bool isbloque { get; set; }
        public decimal Myqtebyunite { get; set; }
        public decimal Mycoefprod { get; set; }
        public bool remisebloque { get; set; }
        public DateTime? Mydatedebut { get; set; }
        public DateTime? Mydatefin { get; set; }

        private unitevente mySelectedunitevente;
        public unitevente Selectedunitevente {
            get {return mySelectedunitevente; }
            set
            {
                if (this.mySelectedunitevente == value) return;
                this.mySelectedunitevente = value;
                RaisePropertyChanged("Selectedunitevente");
            }
        }

        /// <summary>
        /// Assigning this property drives the edit form: null switches to new mode and a row
        /// switches to edit mode, and in both cases the result is copied into the separate My*
        /// fields that Save reads.
        /// </summary>
        private unitevente myCurrentItem;
        public unitevente MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                // The reset runs before the equality check. Clearing an already-null item still
                // restores the defaults, but it returns at the check without raising
                // MyCurrentItem.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedunitevente = new unitevente();
                    Mylibelle = "";
                    Mylibelleproduction = "";
                    // A quantity per unit and production coefficient of 1 are the defaults for a
                    // new record.
                    Myqtebyunite = 1;
                    Mycoefprod = 1;
                    isbloque = false;
                    RaisePropertyChanged("Myqtebyunite");
                    RaisePropertyChanged("Mycoefprod");
                    RaisePropertyChanged("isbloque");
                    Tileunitevente = "Nouveau unitevente";
                    RaisePropertyChanged("Tileunitevente");
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mylibelleproduction");

                }

                if (this.myCurrentItem == value) return;
                this.myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {
                    try
                    {
                        ISNEW = false;
                        // Selectedunitevente holds the same instance as the list row, so a later
                        // save writes onto that detached object.
                        Selectedunitevente = MyCurrentItem;
                        Mylibelle = MyCurrentItem.libelle;
                        Mylibelleproduction = myCurrentItem.libelleproduction;
                        Myqtebyunite = myCurrentItem.qtebyunite;
                        Mycoefprod = myCurrentItem.coefprod;
                        isbloque = MyCurrentItem.bloque;
                        RaisePropertyChanged("Myqtebyunite");
                        RaisePropertyChanged("Mycoefprod");
                        RaisePropertyChanged("isbloque");
                        Tileunitevente = Mylibelle;
                        RaisePropertyChanged("Tileunitevente");
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mylibelleproduction");

                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }
       protected departmentContext mycontext
         {
            // Creates the context on first access and keeps it for the lifetime of the view model.
            get { return _context ?? (_context = new departmentContext()); }
        set {
            _context = value;
            RaisePropertyChanged("mycontext");
            }
         }
        public virtual List<string> Listprint { get; set; }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyClose()
        {
            try
            {
             
                // Closes this screen by removing its menu entry under the key uniteventeView; any
                // failure is ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid("uniteventeView");
            }
            catch (Exception ex)
            {
            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tileunitevente { get; set; }
        public virtual bool ISNEW { get; set; }

        /// <summary>
        /// Puts the form into new mode.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Newunitevente(object obj )
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                // Raised explicitly because the setter does not notify when MyCurrentItem was
                // already null.
                this.RaisePropertyChanged(p => p.MyCurrentItem);
            }
            catch (Exception ex)
            {

            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Deleteunitevente(object obj)
        {
            try
            {
                // Only an item currently loaded into the form can be deleted.
                if(myCurrentItem == null)
                    return;
                 if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;
                // Any single detccs row that references this unit is enough to block the delete;
                // AsNoTracking keeps the check from adding entities to the long-lived context.
                var ls = mycontext.detccs.Where(x => x.uniteventeid == MyCurrentItem.uniteventeid).AsNoTracking().FirstOrDefault();

                if (ls != null)
                {
                    DXMessageBox.Show("Suppression Impossible unitevente utilisée");
                    return;
                }
                else
                {
                    // A separate context loads and removes the entity, so the long-lived read
                    // context is left untouched.
                    using (departmentContext dp = new departmentContext())
                    {
                        unitevente uniteasupprimer = dp.uniteventes.Where(x => x.uniteventeid == myCurrentItem.uniteventeid).FirstOrDefault();
                       // If the row is already gone, nothing is removed, but the list is still
                       // reloaded and the form reset below.
                       if (uniteasupprimer != null)
                        {
                            dp.uniteventes.Remove(uniteasupprimer);
                            dp.SaveChanges();
                        }


                    }
                    remplir_griddet();
                    MyCurrentItem = null;

                }


                }
            catch (Exception ex)
            {
                // Database or dialog errors are shown to the user instead of being swallowed.
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Saveunitevente(object obj)
        {
            try
            {
              
                // A save with an empty libelle or libelleproduction returns silently with no
                // message, and the form stays as it is.
                if(Selectedunitevente == null )
                    return;
                if(string.IsNullOrEmpty(Mylibelle )|| string.IsNullOrEmpty(Mylibelleproduction))
                    return;
                using (departmentContext dp = new departmentContext())
                {
                    if (ISNEW == true)
                    {
                        // A new entity is built from the edit fields, so its key comes from the
                        // database and not from Selectedunitevente.
                        dp.uniteventes.Add(new unitevente() { libelle = Mylibelle, libelleproduction=Mylibelleproduction,qtebyunite=Myqtebyunite,coefprod=Mycoefprod,bloque=isbloque });
                        dp.SaveChanges();
                    }
                    else
                    {
                     
                        // Edits are copied onto the object that came from the untracked list.
                        Selectedunitevente.libelle = Mylibelle;
                        Selectedunitevente.libelleproduction = Mylibelleproduction;
                        Selectedunitevente.bloque = isbloque;
                        Selectedunitevente.qtebyunite = Myqtebyunite;
                        Selectedunitevente.coefprod = Mycoefprod;
                        Selectedunitevente.bloque = isbloque;
          
                        // Attaching and marking the entity Modified makes SaveChanges update every
                        // mapped column of that row, without first reading it back.
                        dp.uniteventes.Attach(Selectedunitevente);

                        dp.Entry(Selectedunitevente).State = EntityState.Modified;
                        dp.SaveChanges();
                    }

                }
                // Reloading replaces the list with fresh copies, and Newunitevente then clears the
                // form for the next entry.
                remplir_griddet();
                this.Newunitevente(null);
             
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        //-------------------------------griddet
        private ObservableCollection<unitevente> _Listeuniteventes = new ObservableCollection<unitevente>();
        private void remplir_griddet()
        {
            try
            {
                // A new collection instance replaces the old one instead of being cleared, so
                // bound views pick up the change only through the notification that follows.
                // AsNoTracking means each reload reads current database values instead of reusing
                // entities cached in the long-lived context.
                _Listeuniteventes = new ObservableCollection<unitevente>(this.mycontext.uniteventes.AsNoTracking().ToList());
                RaisePropertyChanged("Listeuniteventes");
         
            }
            catch (Exception ex)
            {

            }
        }
        

        /// <summary>
        /// Reloads the grid on demand; errors while loading are swallowed inside remplir_griddet.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Refresch()
        {
            try
            {
                remplir_griddet();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// The setter swaps the backing collection and notifies bindings, the same way
        /// remplir_griddet does.
        /// </summary>
        public ObservableCollection<unitevente> Listeuniteventes
        {
            get
            {
                try
                {
                    return _Listeuniteventes;
                }
                catch (Exception ex)
                {


                }
                return null;
            }
            set
            {
                _Listeuniteventes = value;
                RaisePropertyChanged("Listeuniteventes");
            }
        }
    }
}
