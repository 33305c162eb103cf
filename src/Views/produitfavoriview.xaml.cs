/*
 * Lists the favourite products that are on sale at the current site and sends a chosen one to the
 * cash register's default view model. The control is its own DataContext, and LookupProduits loads
 * the list from the database on first read and keeps it afterwards. Clicking inside a row or
 * pressing the add button passes MyCurrentItem to myrefreshArticle, and the close button asks the
 * same view model to show the register again. Exceptions are caught and dropped, so failures show
 * nothing to the user.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows;
using wpf = System.Windows.Controls;
using wpfa = System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using System.Data;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for produitfavoriview.xaml
    /// </summary>

    public partial class produitfavoriView : UserControl, INotifyPropertyChanged
    {
        Model.departmentContext _context;
        /// <summary>
        /// Creates a departmentContext on first use and reuses it for every later query; assigning
        /// a new one replaces it and notifies bindings.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new Model.departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }



        }
        Model.vproduitstock _MyCurrentItem;
        ObservableCollection<vproduitstock> _LookupProduits;
        
        public event PropertyChangedEventHandler PropertyChanged;


        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public produitfavoriView()
        {
            try
            {
                this.DataContext = this;
                InitializeComponent();
            }
            catch (Exception exc)
            {
            }
        }
        void setproduct()
        {
            try
            {
                if (MyCurrentItem != null)

                {
                    caisseViewModel.DefaultCaisse.myrefreshArticle(MyCurrentItem, null, null);
                }
            }
            catch (Exception exc)
            {
            }
        }

        public Model.vproduitstock MyCurrentItem
        {
            get { return _MyCurrentItem; }
            set
            {
                _MyCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
            }
        }

       

        private void gc_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                // Hit-testing the element under the pointer decides whether the press landed on a
                // row; presses elsewhere in the view add nothing.
                var ss = mycardview.CalcHitInfo((DependencyObject)e.OriginalSource);


                if (ss.InRow)
                {
                    setproduct();

                }
            }
            catch (Exception)
            {
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

            }
            catch (Exception exc)
            {
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With langueid 1 the title text is taken from Viewarabe.favoris; any other value
                // keeps the title from the markup.
                if (mydbinit.langueid == 1)
                {
                    txttitle.Content = Viewarabe.favoris;
                }

            }
            catch (Exception exc)
            {
            }
        }
        int Mysiteid
        { get; set; }

        public ObservableCollection<vproduitstock> LookupProduits
        {
            get
            {
                // numsite stays 0, so Mysiteid always comes from mydbinit.mysite.siteid.
                int numsite = 0;
                try
                {
                    Mysiteid = numsite > 0 ? numsite : mydbinit.mysite.siteid;
                    // The list is built only once, and later reads return the cached collection
                    // until the setter replaces it. Setting null makes the next read reload it. If
                    // loading throws, the field stays null, null is returned, and the next read
                    // tries again.
                    if (this._LookupProduits == null)
                    {

                        // Only the ids of products flagged favori are fetched, with change
                        // tracking off.
                        var distid = mycontext.produits.AsNoTracking().Where(x => x.favori == true).Select(x => x.produitid).ToList();



                        // getstock receives the site id through the {0} placeholder of a
                        // FormattableString, so FromSql sends it as a database parameter rather
                        // than pasting it into the SQL text.
                        List<vproduitstock> resultst = mycontext.vproduitstocks
                                    .FromSql(FormattableStringFactory.Create("select  produitid, barcode2, reference, produitlibelle, produitlibellecourt, produitcode,typeproduitid, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid,groupelibelle, qtestock, siteid,stockinducator,entreeencour,cout_revient,prix_revient,dernachat from getstock({0})", Mysiteid))

                                        .ToList();

                        // Rows are filtered in memory: a row stays if it is for sale, its
                        // produitid is among the favourite ids, and its siteid is the current site
                        // or 0. For example, with Mysiteid 2, rows of site 2 and site 0 stay and
                        // rows of site 3 go. The result is sorted by produitcode.
                        _LookupProduits = new ObservableCollection<vproduitstock>(resultst.Where(x => x.isvente && distid.Any(vv => vv == x.produitid) && (x.siteid == Mysiteid || x.siteid == 0)).OrderBy(v=>v.produitcode));


                    }
                }
                catch (Exception exc)
                {
                }

                return this._LookupProduits;
            }
            set
            {
                if (this._LookupProduits == value)
                    return;
                this._LookupProduits = value;
                RaisePropertyChanged("LookupProduits");
            }
        }
      

        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                setproduct();

            }
            catch (Exception exc)
            {
            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                caisseViewModel.DefaultCaisse.ShowCaisse();
            }
            catch (Exception exc)
            {
            }
        }
    }
}
