/*
 * Backs a screen for listing, creating, editing and deleting tax families, each holding a label, a
 * description, a blocked flag and purchase and sale rates named dc, fodec and tva. The list is
 * loaded untracked from a lazily created context, and setting MyCurrentItem copies the chosen
 * family into the editable My* properties that the form binds to. Save reads those properties
 * back: a new family is inserted, while an update also rewrites the rates and TTC prices of every
 * product in that family. Delete is refused while any product uses the family. After saving, a
 * ProduitViewModel parent is told which family to pick.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public class taxefamilleViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first read, so a view model that never touches the database never opens a
        /// context; Refresch swaps in a new one to drop whatever the old one had cached.
        /// </summary>
        private departmentContext _context; protected departmentContext mycontext { get => _context ?? (_context = new departmentContext()); set { _context = value; RaisePropertyChanged("mycontext"); } }
        // init context
        private dynamic _Myparent;
        /// <summary>
        /// Falls back to ParentViewModel on the first read and keeps it, so the parent is taken
        /// from the view model hierarchy unless it was set explicitly; being dynamic, the call made
        /// on it after saving is bound only at run time.
        /// </summary>
        public dynamic Myparent { get { if (_Myparent == null) { _Myparent = ParentViewModel; } return _Myparent; } set { if (_Myparent == value) return; _Myparent = value; RaisePropertyChanged("Myparent"); } }
        private bool _isBusy = true;
        private SfDataGrid mygrid;

        public bool IsBusy { get { return _isBusy; } set { if (value == _isBusy) return; _isBusy = value; RaisePropertyChanged("IsBusy"); } }
        // collection list
        private ObservableCollection<taxefamille> _Listetaxefamilles = new ObservableCollection<taxefamille>();
        // init constructeur
        public taxefamilleViewModel()
        {
            try
            {
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Opens on the family whose id matches; when none matches the item is set to null and the
        /// form resets to new-record mode, but an id of zero or less leaves the form unset, with
        /// Selectedtaxefamille null, so Save does nothing until a family or New is chosen.
        /// </summary>
        public taxefamilleViewModel(int id)
        {
            try
            {
                remplir_griddet();
                if (id > 0)
                {
                    var mycurrentItem = Listetaxefamilles.Where(x => x.taxefamilleid == id).FirstOrDefault();

                    MyCurrentItem = mycurrentItem;
                }


            }
            catch (Exception) { }
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);



        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {


        }

        public virtual System.Collections.Generic.List<string> Listprint { get; set; }
        /// <summary>
        /// These edit fields are plain auto-properties with no notification of their own, so every
        /// code path that changes them raises PropertyChanged by name.
        /// </summary>
        public String Mylibelle { get; set; }
        public decimal Mydcachat { get; set; }
        public decimal Mydcvente { get; set; }
        public decimal Myfodecachat { get; set; }
        public decimal Myfodecvente { get; set; }
        public decimal Mytvaachat { get; set; }
        public decimal Mytvavente { get; set; }
        public String Mydescription { get; set; }
        public bool isbloque { get; set; }
        private taxefamille mySelectedtaxefamille;
        public taxefamille Selectedtaxefamille { get => mySelectedtaxefamille; set { if (mySelectedtaxefamille == value) return; mySelectedtaxefamille = value; RaisePropertyChanged("Selectedtaxefamille"); } }

        private taxefamille myCurrentItem;
        public taxefamille MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {

                // A null item means create mode: the fields are cleared and ISNEW is set before
                // the equality check, so the reset runs even when the current item is already
                // null.
                if (value == null)
                {
                    ISNEW = true;
                    Selectedtaxefamille = new taxefamille();
                    Mylibelle = "";
                    Mydescription = "";
                    Mydcachat = 0;
                    Mydcvente = 0;
                    Myfodecachat = 0;
                    Myfodecvente = 0;
                    Mytvavente = 0;
                    Mytvaachat = 0;
                    isbloque = false;
                    RaisePropertyChanged("isbloque");
                    Tiletaxefamille = "Nouveau taxefamille";
                    RaisePropertyChanged("Mylibelle");
                    RaisePropertyChanged("Mydcachat");
                    RaisePropertyChanged("Mydcvente");
                    RaisePropertyChanged("Myfodecachat");
                    RaisePropertyChanged("Myfodecvente");
                    RaisePropertyChanged("Mytvavente");
                    RaisePropertyChanged("Mytvaachat");
                    RaisePropertyChanged("Mydescription");
                }
                // Leaving early here is why Newtaxefamille raises MyCurrentItem itself when the
                // item was already null.
                if (myCurrentItem == value) { return;}
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (myCurrentItem != null)
                {

                    try
                    {
                        ISNEW = false;
                        // Selectedtaxefamille is the very list object, which was loaded with
                        // AsNoTracking, so Save can attach it to a fresh context without a
                        // tracking conflict.
                        Selectedtaxefamille = MyCurrentItem;
                        Mylibelle = MyCurrentItem.taxefamillelibelle;
                        Mydescription = myCurrentItem.description;
                        Mydcachat = MyCurrentItem.dcachat;
                        Mydcvente = MyCurrentItem.dcvente;
                        Myfodecachat = MyCurrentItem.fodecachat;
                        Myfodecvente = MyCurrentItem.fodecvente;
                        Mytvaachat = MyCurrentItem.tvaachat;
                        Mytvavente = MyCurrentItem.tvavente;
                        isbloque = MyCurrentItem.bloque;
                        RaisePropertyChanged("isbloque");
                        Tiletaxefamille = "Détail Taxes  " + Mylibelle;
                        RaisePropertyChanged("Mylibelle");
                        RaisePropertyChanged("Mydcachat");
                        RaisePropertyChanged("Mydcvente");
                        RaisePropertyChanged("Myfodecachat");
                        RaisePropertyChanged("Myfodecvente");
                        RaisePropertyChanged("Mytvavente");
                        RaisePropertyChanged("Mytvaachat");
                        RaisePropertyChanged("Mydescription");
                    }
                    catch (Exception) { }
                }

            }

        }

        #region CommandClose
        [Command]
        public void MyClose()
        {
            try
            {
                // Closes the screen by removing its menu entry, keyed by the view name.
                DevAVDbViewModel.DefaultMenu.RemoveByid("taxefamilleView");
            }
            catch (Exception) { }
        }
        #endregion
        public virtual string TileEdit { get; set; }
        public virtual string Tiletaxefamille { get; set; }
        public virtual bool ISNEW { get; set; }
        #region Command
        [Command]
        public void Newtaxefamille(object obj)
        {
            try
            {
                MyCurrentItem = null;
                ISNEW = true;
                // Raised explicitly because the setter stays silent when MyCurrentItem was already
                // null.
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception) { }
        }
        [Command]
        public void Deletetaxefamille(object obj)
        {
            try
            {
                if (myCurrentItem == null) { return; }
                MessageBoxResult a = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row,
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (a != MessageBoxResult.Yes) { return; }
                // Any single product still referencing the family blocks the delete; the check
                // uses the long-lived context, while the removal runs in a short-lived one.
                if (mycontext.produits.Where(x => x.taxefamilleid == MyCurrentItem.taxefamilleid).FirstOrDefault() != null) { DXMessageBox.Show("Suppression Impossible Famille utilisée"); return;}                
                using (var context = new departmentContext())
                {
                    var index = context.taxefamilles.Where(x => x.taxefamilleid == myCurrentItem.taxefamilleid).FirstOrDefault();
                    if (index != null)
                    {
                        context.taxefamilles.Remove(index);
                        context.SaveChanges();
                    }
                }
                // The list is reloaded from the database and the form goes back to new mode, so
                // the deleted row no longer stays selected.
                remplir_griddet();
                MyCurrentItem = null;
            }
            catch (Exception err) { System.Windows.MessageBox.Show(err.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        [Command]
        public void Savetaxefamille(object obj)
        {
            try
            {
                // A form with no label, or with no target entity, is silently ignored.
                if (Selectedtaxefamille == null || string.IsNullOrEmpty(Mylibelle)) { return; }
                
                using (var context = new departmentContext())
                {
                    if (ISNEW)
                    {
                        context.taxefamilles.Add(new taxefamille
                        {
                            taxefamillelibelle  = Mylibelle,
                            description = Mydescription,
                            dcachat=Mydcachat,
                            dcvente=Mydcvente,
                            fodecachat=Myfodecachat,
                            fodecvente=Myfodecvente,                           
                            tvaachat=Mytvaachat,
                            tvavente=Mytvavente,
                            bloque=isbloque
                        }
                        );
                        context.SaveChanges();
                    }
                    else
                    {
                        // Only a root user can update: others get a message when products use the
                        // family and otherwise return silently, and a root user is always asked to
                        // confirm the price rewrite.
                        if (!mydbinit.isroot && mycontext.produits.Where(x => x.taxefamilleid == MyCurrentItem.taxefamilleid).FirstOrDefault() != null) { DXMessageBox.Show("Modification Impossible"); return;}
                        if (!mydbinit.isroot) { return; }
                        MessageBoxResult a = DXMessageBox.Show("Confirmation", "Des Produits sont déja affectés à cette famille taxe ,Voulez Vous Continuer et Modifier Les prix TTC Achat et Vente selon les nouveaux taxes ",MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (a != MessageBoxResult.Yes) { return; }
                        try
                        {
                            // The family update and the product price rewrite run in one
                            // transaction, so the products never keep the old rates next to a
                            // changed family. Any failure rolls both back and is rethrown, so the
                            // outer handler shows the message.
                            context.Database.BeginTransaction();
                            Selectedtaxefamille.taxefamillelibelle = Mylibelle;
                            Selectedtaxefamille.description = Mydescription;
                            Selectedtaxefamille.dcachat = Mydcachat;
                            Selectedtaxefamille.dcvente = Mydcvente;
                            Selectedtaxefamille.fodecachat = Myfodecachat;
                            Selectedtaxefamille.fodecvente = Myfodecvente;
                            Selectedtaxefamille.bloque= isbloque;
                            Selectedtaxefamille.tvaachat = Mytvaachat;
                            Selectedtaxefamille.tvavente = Mytvavente;
                            // The entity came from an untracked query, so it is attached and
                            // marked Modified, which makes SaveChanges write every column from the
                            // form values copied above.
                            context.taxefamilles.Attach(Selectedtaxefamille);
                            context.Entry(Selectedtaxefamille).State = EntityState.Modified;
                            context.SaveChanges();
                            // Copies the family's six rates onto its products and recomputes TTC
                            // from HT, compounding the three rates as percentages; for example, HT
                            // 100 with dc 1, fodec 0 and tva 19 gives 100 × 1.01 × 1 × 1.19 =
                            // 120.19. It runs after SaveChanges so that it reads the new rates
                            // from the same transaction.
                            context.Database.ExecuteSqlRaw("update produits as prod set dcachat = fam.dcachat, dcvente = fam.dcvente, fodecachat = fam.fodecachat, fodecvente = fam.fodecvente, tvaachat = fam.tvaachat, tvavente = fam.tvavente,ttc_achat =ht_achat *(1+fam.dcachat/100)*(1+fam.fodecachat/100)*(1+fam.tvaachat/100),ttc_vente =ht_vente *(1+fam.dcvente/100)*(1+fam.fodecvente/100)*(1+fam.tvavente/100) from taxefamilles as fam where fam.taxefamilleid={0} and  prod.taxefamilleid = fam.taxefamilleid", MyCurrentItem.taxefamilleid);
                            context.Database.CommitTransaction();
                        }
                        catch (Exception )
                        {
                            context.Database.RollbackTransaction();
                            throw;
                        }
                        

                    }
                }
                // The list is reloaded first so that a family just inserted can be found with its
                // generated id.
                remplir_griddet();
                if (Myparent is ProduitViewModel)
                {
                    int b = 0;
                    // ISNEW still reflects the save mode here, because the reset to new mode
                    // happens only below; a new family is found by label, so with duplicate labels
                    // the first match is reported, and an update reports 0.
                    if (ISNEW)
                    {
                        var c = Listetaxefamilles.Where(x => x.taxefamillelibelle == Mylibelle).FirstOrDefault();
                        if (c != null) { b = c.taxefamilleid; }
                    }
                    Myparent.MyPropertyChanged("taxefamille", b);
                }
                // Clears the form for the next entry once the save and the parent notification are
                // done.
                Newtaxefamille(null);
            }
            catch (Exception err) { System.Windows.MessageBox.Show(err.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        #endregion
        //Load Grid for print

        #region CommandLoadGrid
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Keeps the grid passed in from the view; an argument that is not an
                    // SfDataGrid sets the field to null.
                    mygrid = obj as SfDataGrid;
                }
            }
            catch (Exception) { }
        }
        #endregion
        //Fill collection list
        #region METHODE
        void remplir_griddet()
        {
            try
            {
                // Builds a new collection instead of clearing the old one, so bindings pick up the
                // replacement through the notification; AsNoTracking leaves the listed entities
                // detached from mycontext.
                _Listetaxefamilles = new ObservableCollection<taxefamille>(mycontext.taxefamilles.AsNoTracking());
                RaisePropertyChanged("Listetaxefamilles");
            }
            catch (Exception) { }
        }
        [Command]
        public void Refresch()
        {
            try
            {
                // A new context avoids serving stale data that the previous one may still hold.
                mycontext=new departmentContext();
                remplir_griddet();
            }
            catch (Exception) { }

        }
        #endregion

        //Retour
        #region RETOUR
        public ObservableCollection<taxefamille> Listetaxefamilles
        {
            get
            {
                try
                {
                    // Returns the field as it is; remplir_griddet and the setter are the only
                    // places that replace it.
                    return _Listetaxefamilles;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listetaxefamilles = value;

                RaisePropertyChanged("Listetaxefamilles");
            }
        }
        #endregion

    }
}
