/*
 * A WPF dialog for picking a product: it loads products with stock for one site, filters them by
 * mode, sorts them by product code and shows them in a DevExpress grid bound to the window itself.
 * Mode 1 keeps purchasable products and shows purchase price columns. Mode 0 keeps sellable
 * products, and any other mode keeps stocked ones. Both show sale price columns. Enter,
 * double-click or the add button close the window with DialogResult true, but only when
 * SelectedProduct is set. Escape closes it without a result.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http.Json;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitshowview.xaml
    /// </summary>
    public partial class produitshowView : Window, INotifyPropertyChanged
    {
        #region définition des variables 
        private departmentContext _context;
        #endregion
        #region définition des lookups

        #endregion
        #region définition des propriétés
        protected departmentContext mycontext
        {
            get
            {
                // The context is created on first read and reused afterwards, so every later query
                // in this window goes through the same instance.
                return this._context ?? (this._context = new departmentContext());
            }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Déclenche l'événement PropertyChanged s'il a des abonnés
        /// </summary>
        /// <param name="propertyName">propertyName – Nom de la propriété que vous voulez.</param>
        private void RaisePropertyChanged(string propertyName)
        {
            // Checking for subscribers first avoids a NullReferenceException when nothing listens.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region définition des constructeurs
        private int Mysiteid { get; set; }

        /// <summary>
        /// Any exception during setup is swallowed, so the window can open with fields left at
        /// their defaults.
        /// </summary>
        public produitshowView(object wdclt = null, int modeliste = 0, int siteid =0)
        {
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
            try
            {
                this.InitializeComponent();
                Modeid = modeliste;
                Windowparent = wdclt;
                // A siteid of 0 or less falls back to the application's current site. For example,
                // siteid 0 takes mydbinit.mysite.siteid, while siteid 5 uses 5.
                Mysiteid = (siteid > 0) ? siteid : mydbinit.mysite.siteid;
                // Bindings in the XAML resolve against this window, which gives them access to
                // LookUpproduits and SelectedProduct.
                this.DataContext = this;
                // The window is sized to 80% of the primary screen in both directions.
                Height = SystemParameters.PrimaryScreenHeight * 0.8;
                Width = SystemParameters.PrimaryScreenWidth * 0.8;
            }
            catch (Exception e)
            {

            }
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
        }
        #endregion

        #region définition des methodes
        private object Windowparent;
        private int Modeid;
		/// <summary>Obtient ou définit la sélection d’élément active.</summary>
		public vproduitstock SelectedProduct { get; set; }
		
		private ObservableCollection<vproduitstock> _LookUpproduits;
		/// <summary>
		/// Obtient ou définit la valeur LookUp de produits 
		/// </summary>
		/// <value>La produits du LookUp</value>
		public ObservableCollection<vproduitstock> LookUpproduits
		{
			get
			{
				try
				{
					// The query runs only while the field is null. Assigning null through the
					// setter makes the next read query the database again.
					if (_LookUpproduits is null)
					{
						// FromSql turns the interpolated Mysiteid into a database parameter. The
						// selected columns must match what vproduitstock maps.
						var listedetail = mycontext.vproduitstocks.FromSql($"select  produitid, barcode2, reference, produitlibelle, produitlibellecourt, produitcode,typeproduitid, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid,groupelibelle, qtestock, siteid,stockinducator,entreeencour,cout_revient,prix_revient,dernachat from getstock({Mysiteid})").ToList();
						
                        _LookUpproduits = new ObservableCollection<vproduitstock>(listedetail.Where(
                       x=>  
                       {
                            // For example, Modeid 1 keeps rows with isachat set whose siteid
                            // equals Mysiteid or is 0, and Modeid 2 does the same with isstock.
                            // Modeid 0 keeps isvente rows from any site the function returns.
                            if (Modeid != 0)
                            {
							    return ( Modeid==1 ? x.isachat : x.isstock) && (x.siteid == Mysiteid || x.siteid == 0);
						    }
                            else
                            {
                                return x.isvente;
                            }
                        }).OrderBy(v => v.produitcode));
                    }
                }
                catch (Exception ex)
				{
				}

                // If the first load throws, this returns null and the grid stays empty. The next
                // read tries the query again.
                return _LookUpproduits;
			}
			set
			{
				// This is a reference comparison, so assigning the same collection again raises no
				// notification.
				if (_LookUpproduits == value)
					return;

				_LookUpproduits = value;
				this.RaisePropertyChanged("LookUpproduits");
			}
		}

        
		public void remplirgriddet()
        {

		}
        #endregion




        #region Evènement 
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next grid cell instead of its default action. If the sender
                // is not a TableView, the cast throws and the exception is swallowed.
                if (e.Key == Key.Enter)
                {
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.
                    ((TableView)sender).MoveNextCell();
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
#pragma warning restore CS8602 // Déréférencement d'une éventuelle référence null.
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);
            }
             catch (Exception)
            {

            }
        }
        private void btfiltrer_Click(object sender, RoutedEventArgs e)
        {
        }

		private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				setproduct();
			}
			catch (Exception ex)
			{

			}
		}

		private void btaddrowClick(object sender, RoutedEventArgs e)
		{
            try
			{
				setproduct();
			}
			catch (Exception ex)
			{

			}
		}

		private void gridclt_KeyDown(object sender, KeyEventArgs e)
		{
            try
			{
				base.OnPreviewKeyDown(e);
			}
			catch (Exception ex)
			{

			}
		}

		/// <summary>
		/// Setting DialogResult is only allowed on a window opened with ShowDialog. Otherwise it
		/// throws, and the catch leaves the window open.
		/// </summary>
		private void setproduct()
		{
			try
			{
				if (SelectedProduct != null)
				{
					
					this.DialogResult = true;
					this.Close();
				}
			}
			catch (Exception ex)
			{

			}
		}

		private void Viewclt_KeyDown(object sender, KeyEventArgs e)
		{
			

			try
			{
				if (e.Key==Key.Enter)
				{
					this.setproduct();
				}
				else if (e.Key == Key.Escape)
				{
					// Escape closes the window without setting DialogResult, so ShowDialog returns
					// false.
					this.Close();
				}
				base.OnPreviewKeyDown(e);
			}
			catch (Exception ex)
			{

			}
		}

		/// <summary>
		/// This repeats Viewclt_KeyDown for the grid. Enter does not set Handled here, so the event
		/// keeps routing.
		/// </summary>
		private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == Key.Enter)
				{
					this.setproduct();
				}
				else if (e.Key == Key.Escape)
				{
					this.Close();
				}
				base.OnPreviewKeyDown(e);
			}
			catch (Exception ex)
			{

			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {
				this.gridclt.Focus();
				// Purchase price columns show only in mode 1, and sale price columns show in every
				// other mode.
				gridclt.Columns["ht_achat"].Visible=(Modeid==1);
				gridclt.Columns["ttc_achat"].Visible = (Modeid == 1);
                gridclt.Columns["tvaachat"].Visible = (Modeid == 1);
                gridclt.Columns["ht_vente"].Visible = !(Modeid == 1);
                gridclt.Columns["ttc_vente"].Visible = !(Modeid == 1);
                gridclt.Columns["tvavente"].Visible = !(Modeid == 1);
                // The supplier column depends on the user holding the "showinfoachat" right.
                var showfournisseur = mydbinit.verifdroitbyname("showinfoachat");
                gridclt.Columns["fournisseur"].Visible= showfournisseur;
            }
			catch (Exception ex)
			{

			}
		}

		private void gridclt_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Focusing is queued on the dispatcher, so it runs after the current loading work,
				// once the view's search control is in place.
				this.Dispatcher.BeginInvoke(() =>
                {
                    ((GridControl)sender).View.SearchControl.Focus();

                }, null);
			}
			catch (Exception ex)
			{
                
            }
		}
    }
    #endregion
}
