/*
 * Lets a cashier pick a product for the current sale from a DevExpress grid of sellable products
 * and pass it to the cash register view model. Products come from the database function getstock
 * for the current site. They are loaded lazily on the first read of LookupProduits and reloaded by
 * remplirprod whenever the group changes. The group combo box calls RemplirGroupe, which sets
 * TypeGroupe, fills ProduitGroupe with families or sub-families and selects the first one; the
 * SelectedGroupe setter then reloads the filtered list. Double-click, Enter or the add button send
 * the grid's current row through setproduct, and the close button returns to the register screen.
 */
using Galvalia.Model;
using Galvalia.ViewModels;

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for ListProduitsCaisseBG.xaml
    /// </summary>
    public partial class ListProduitsCaisseBG : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read creates a context, which
        /// every later query in this control then reuses.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value; RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies WPF bindings, whose DataContext is this control, that a property changed;
        /// nothing is raised when no handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        /// <summary>
        /// Cached product list; it is null until LookupProduits is first read, after which
        /// remplirprod replaces it through the property setter.
        /// </summary>
        ObservableCollection<vproduitstock> _LookupProduits;
        mygroupeproduit mySelectedGroupe;
        /// <summary>
        /// Grouping mode set by RemplirGroupe: "Tous" for no filter, "Famille" or "Sous Famille";
        /// remplirprod and LookupProduits read it to decide which id column SelectedGroupe.id is
        /// compared with.
        /// </summary>
        private string TypeGroupe = "Tous";

        /// <summary>
        /// Group choices for the group selector; RemplirGroupe replaces this with a new collection
        /// each time a family or sub-family grouping is chosen.
        /// </summary>
        ObservableCollection<mygroupeproduit> _produitGroupe = new ObservableCollection<mygroupeproduit>();

        public ListProduitsCaisseBG(bool isfavori = false)
        {
            try
            {
                // DataContext is set before InitializeComponent so the XAML bindings resolve
                // against this control's properties from the start; any failure while building the
                // view is shown in a message box instead of being thrown.
                DataContext = this;
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public bool IsGroup { get; set; }
        public ObservableCollection<mygroupeproduit> ProduitGroupe
        {
            get
            {
                try
                {
                    return _produitGroupe;

                }
                catch (Exception)
                {
                }
                return null;
            }

            set
            {
                _produitGroupe = value;
                RaisePropertyChanged("ProduitGroupe");
            }
        }
        int Mysiteid { get; set; }
        /// <summary>
        /// Reloads products from the database and assigns them through LookupProduits, whose setter
        /// raises the change so the grid refreshes. The SelectedGroupe setter and RemplirGroupe
        /// call it. Any exception is swallowed, leaving the previous list in place.
        /// </summary>
        private void remplirprod()
        {
            try
            {
                int mysiteid = mydbinit.mysite.siteid;
                Mysiteid = mysiteid > 0 ? mysiteid : mydbinit.mysite.siteid;
                // modegroupe 0 means no group filter; it becomes 1 or 2 only when a group is
                // selected and TypeGroupe names the family or sub-family mode.
                int modegroupe = 0;
                if (SelectedGroupe != null)
                {
                    if (TypeGroupe != "Tous")
                    {
                        switch (TypeGroupe)
                        {
                            case "Famille":
                                modegroupe = 1;
                                break;
                            case "Sous Famille":
                                modegroupe = 2;
                                break;
                        }
                    }
                }
                // getstock is called for the current site, with the interpolated site id sent as a
                // SQL parameter; every returned row is loaded into memory before the filter below
                // runs.
                var _LookupPro = mycontext.vproduitstocks.FromSql($"select  produitid, barcode2, reference, produitlibelle, produitlibellecourt, produitcode,typeproduitid, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid,groupelibelle, qtestock, siteid,stockinducator,entreeencour,cout_revient,prix_revient,dernachat from getstock({Mysiteid})").ToList();
                // Keeps sellable rows for this site or with siteid 0, then applies the group
                // filter. Example: TypeGroupe "Famille" and SelectedGroupe.id 5 give modegroupe 1,
                // so only rows with familleid 5 pass. With modegroupe 0 both group tests are true
                // and nothing is removed. The result is ordered by produitcode.
                LookupProduits = new ObservableCollection<vproduitstock>(_LookupPro.Where(x => x.isvente && (x.siteid == Mysiteid || x.siteid == 0) &&
                (((modegroupe == 1 ? x.familleid == SelectedGroupe.id : true) &&
                 (modegroupe == 2 ? x.sousfamilleid == SelectedGroupe.id : true)))).OrderBy(v => v.produitcode));

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Products shown in the grid. The getter loads them only while the cache is null, using
        /// the same query and filter as remplirprod; if that load fails it returns null.
        /// </summary>
        public ObservableCollection<vproduitstock> LookupProduits
        {
            get
            {
                int modegroupe = 0;
                try
                {
                    int mysiteid = mydbinit.mysite.siteid;
                    Mysiteid = mysiteid > 0 ? mysiteid : mydbinit.mysite.siteid;
                    if (_LookupProduits == null)
                    {
                        if (SelectedGroupe != null)
                        {
                            if (TypeGroupe != "Tous")
                            {
                                switch (TypeGroupe)
                                {
                                    case "Famille":
                                        modegroupe = 1;

                                        break;
                                    case "Sous Famille":
                                        modegroupe = 2;
                                        break;
                                }
                            }
                        }

                        var _LookupPro = mycontext.vproduitstocks.FromSql($"select  produitid, barcode2, reference, produitlibelle, produitlibellecourt, produitcode,typeproduitid, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid,groupelibelle, qtestock, siteid,stockinducator,entreeencour,cout_revient,prix_revient,dernachat from getstock({Mysiteid})").ToList();
                        _LookupProduits = new ObservableCollection<vproduitstock>(_LookupPro.Where(x => x.isvente && (x.siteid == Mysiteid || x.siteid == 0) && (((modegroupe == 1 ? x.familleid == SelectedGroupe.id : true) && (modegroupe == 2 ? x.sousfamilleid == SelectedGroupe.id : true)))
                    ).OrderBy(v => v.produitcode));
                    }
                }
                catch (Exception)
                {

                }
                return _LookupProduits;
            }
            set
            {
                // Assigning the same collection instance raises nothing; each new collection built
                // by remplirprod raises the change.
                if (_LookupProduits == value)
                    return;
                _LookupProduits = value;
                RaisePropertyChanged("LookupProduits");
            }

        }
        /// <summary>
        /// obj is the combo box index: 0 or below gives "Tous", 1 gives "Famille", and any other
        /// value gives "Sous Famille". An index of -1, meaning no selection, therefore means no
        /// grouping.
        /// </summary>
        public void RemplirGroupe(int obj)
        {
            try
            {
                // TypeGroupe must be set before SelectedGroupe changes below, because the
                // SelectedGroupe setter reloads products and uses TypeGroupe to pick the id
                // column.
                if (obj <= 0) TypeGroupe = "Tous";
                else
                {
                    if (obj == 1) { TypeGroupe = "Famille"; }
                    else TypeGroupe = "Sous Famille";
                }
                if (obj <= 0 || TypeGroupe.ToString() == "Tous")
                {
                    IsGroup = false;
                    RaisePropertyChanged("IsGroup");
                    // With no grouping, SelectedGroupe is left as it was, and remplirprod
                    // rebuilds the full list so that products hidden by an earlier group filter
                    // are shown again.
                    remplirprod();
                }
                else
                {
                    // A fresh collection is built so the selector drops the groups of the previous
                    // mode.
                    ProduitGroupe = new ObservableCollection<mygroupeproduit>();
                    // dynamic lets the two branches hold lists of different anonymous types; the
                    // loop below reads their members by name and casts them to int and string.
                    dynamic exm = null;
                    switch (TypeGroupe.ToString())
                    {
                        case "Famille":
                            exm = mycontext.familles.Select(x => new { x.familleid, x.famillelibelle }).ToList();
                            break;
                        case "Sous Famille":
                            exm = mycontext.sousfamilles.Select(x => new { x.sousfamilleid, x.sousfamillelibelle }).ToList();
                            break;
                    }
                    if (exm != null)
                    {

                        foreach (var v in exm)
                        {
                            int _id = 0; string _libelle = null;
                            switch (TypeGroupe.ToString())
                            {
                                case "Famille":
                                    _id = (int)v.familleid;
                                    _libelle = (string)v.famillelibelle;
                                    break;
                                case "Sous Famille":
                                    _id = (int)v.sousfamilleid;
                                    _libelle = (string)v.sousfamillelibelle;
                                    break;
                            }
                            ProduitGroupe.Add(new mygroupeproduit { id = _id, libelle = _libelle });
                        }
                    }
                    RaisePropertyChanged("ProduitGroupe");
                    IsGroup = true;
                    RaisePropertyChanged("IsGroup");
                    // Selecting the first group goes through the setter, which reloads the product
                    // list filtered on that group. With no groups, FirstOrDefault gives null, and
                    // the reload, if it runs, shows all products because modegroupe stays 0.
                    SelectedGroupe = ProduitGroupe.FirstOrDefault();
                    RaisePropertyChanged("SelectedGroupe");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The supplier column is shown only when verifdroitbyname("showinfoachat") returns true,
        /// since the two negations cancel out. Failures, such as a missing column, are ignored.
        /// </summary>
        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var myval = !mydbinit.verifdroitbyname("showinfoachat");
                this.gridclt.Columns["fournisseur"].Visible = !myval;

            }
            catch (Exception)
            {
            }
        }

        public mygroupeproduit SelectedGroupe
        {
            get => mySelectedGroupe;
            // A new non-null group raises LookupProduits early; remplirprod then reloads and
            // raises it again with the filtered list. Setting null still reloads, which gives the
            // unfiltered list.
            set
            {
                if (mySelectedGroupe == value)
                    return;
                mySelectedGroupe = value;
                if (mySelectedGroupe != null)
                {
                    RaisePropertyChanged("LookupProduits");
                }
                RaisePropertyChanged("SelectedGroupe");
                remplirprod();
            }
        }
        /// <summary>
        /// Sends the grid's current row to the register's default view model, with two null
        /// arguments. Nothing happens when no row is current, and a row that is not a vproduitstock
        /// is passed as null. Errors are swallowed.
        /// </summary>
        private void setproduct()
        {
            try
            {
                try
                {
                    if (this.gridclt.CurrentItem == null)
                        return;
                    vproduitstock currentproduct = this.gridclt.CurrentItem as vproduitstock;
                    caisseViewModel.DefaultCaisse.myrefreshArticle(currentproduct, null, null);
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {
            }
        }
        public vproduitstock SelectedEntity
        {
            get;
            set;
        }


        private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                setproduct();

            }
            catch (Exception)
            {
            }
        }

        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter adds the current product, just as a double-click or the add button does.
                if (e.Key == Key.Enter)
                {
                    setproduct();

                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Same Enter handling as Viewclt_KeyDown.
        /// </summary>
        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    setproduct();
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            {
            }
        }

        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    setproduct();

                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
            {
            }
        }


        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                setproduct();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Changing the combo box selection rebuilds the group list and, through SelectedGroupe,
        /// the product list.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                RemplirGroupe(this.comboBox1.SelectedIndex);
            }
            catch (Exception)
            {
            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns to the register screen through the default register view model.
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception)
            {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Language id 1 switches the column headers and the title to the Viewarabe texts
                // and lays the grid out right to left; other ids keep the XAML headers.
                if (mydbinit.langueid == 1)
                {
                    colcode.Header = Viewarabe.Colcode;
                    colreference.Header = Viewarabe.Colreference;
                    collibelle.Header = Viewarabe.ColProduitNom;
                    colpttc.Header = Viewarabe.ColPrixVente;
                    colbarcode.Header = Viewarabe.Barcode;
                    colpht.Header = Viewarabe.colpvttc;
                    colfournisseur.Header = Viewarabe.Fournisseur;
                    colfamille.Header = Viewarabe.famille;
                    colsousfamille.Header = Viewarabe.sousfamille;
                    coltvavente.Header = Viewarabe.tva;
                    colstock.Header = Viewarabe.Stock;
                    gridclt.FlowDirection = FlowDirection.RightToLeft;
                    txtlistearticle.Content = Viewarabe.Article;
                }

                // Applies the same purchase-info rule as gridclt_Loaded, so the supplier column
                // follows the user's showinfoachat right whichever load event runs last.
                var myval = !mydbinit.verifdroitbyname("showinfoachat");
                this.gridclt.Columns["fournisseur"].Visible = !myval;
            }
            catch (Exception)
            {

            }
        }
    }
}
