/*
 * Supplies the analysis view with lookup lists for suppliers, families, sub-families, departments,
 * seasons and sites; all but the supplier list are read from mycontext without tracking on first
 * access and then cached. The filter dialog is filled with these lists and the current selections,
 * and confirming it refreshes the data through Afficher(null). The two print buttons collect grid
 * rows, build a period label and a site label, and use the chosen indicators to pick the report
 * layout passed to mycalcul.Printanalyseurgeneral. The config button sets classename from the
 * indicator, and initcolumns later uses that name to find a saved column layout, creating a
 * default one if none exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using DevExpress.Xpf.Editors.Settings;
using System.IO.Ports;
using Galvalia.ViewModels;
using MimeKit.Encodings;
using Syncfusion.XlsIO;
using System.Runtime;
using System.Globalization;
using Microsoft.Web.WebView2.Core;
using System.Windows.Threading;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour analyseurgeneralView.xaml
    /// </summary>
    public partial class analyseurgeneralView : UserControl, INotifyPropertyChanged
    {
        public ObservableCollection<synthesevente> Listedet2s
        {
            get { try { return _Listedet2s; } catch (Exception) { } return null; }

            set { _Listedet2s = value; RaisePropertyChanged("Listedet2s"); }
        }

        public ObservableCollection<synthesevente> Listedet3s
        {
            get { try { return _Listedet3s; } catch (Exception) { } return null; }

            set { _Listedet3s = value; RaisePropertyChanged("Listedet3s"); }
        }
		
		/// <summary>
		/// Uses the current culture's calendar with weeks starting Monday, where week 1 is the
		/// first week with at least four days in the new year; with a Gregorian calendar, Monday 4
		/// January 2021 gives 1. Returns 0 if the calendar call throws.
		/// </summary>
		int GetWeekNumber(DateTime mydate)
		{
			try
			{
				CultureInfo CurrCulture = CultureInfo.CurrentCulture;
				return CurrCulture.Calendar.GetWeekOfYear(mydate, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
			}
			catch (Exception) { }
			return 0;
		}


		public ObservableCollection<synthesevente> Listedets
        {
            get { try { return _Listedets; } catch (Exception) { } return null; }

            set { _Listedets = value; RaisePropertyChanged("Listedets"); }
        }



        /// <summary>
        /// Loaded once from mycontext.sousfamilles without change tracking and cached in
        /// _sousfamilles; later reads return the same instance until the setter replaces it and
        /// raises the change notice. The getter returns null if the query throws.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    if (_sousfamilles == null)
                    {
                        _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking());
                    }
                    return _sousfamilles;
                }
                catch (Exception)
                {

                }
                return null;
            }

            set { _sousfamilles = value; RaisePropertyChanged("sousfamilles"); }
        }
        /// <summary>
        /// Uses the same lazy, cached, untracked load as sousfamilles, but reads
        /// mycontext.familles.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    if (_familles == null)
                    {
                        _familles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking());
                    }
                    return _familles;
                }
                catch (Exception)
                {

                }
                return null;
            }

            set { _familles = value; RaisePropertyChanged("familles"); }
        }
        /// <summary>
        /// Loads category4 rows from mycontext.categories4 once, under the name saisons, and uses
        /// them as the season lookup in the filter dialog.
        /// </summary>
        public ObservableCollection<category4> saisons
        {
            get
            {
                try
                {
                    if (_saisons == null)
                    {
                        _saisons = new ObservableCollection<category4>(mycontext.categories4.AsNoTracking());
                    }
                    return _saisons;
                }
                catch (Exception)
                {

                }
                return null;
            }

            set { _saisons = value; RaisePropertyChanged("saisons"); }
        }
        /// <summary>
        /// Loads category rows from mycontext.categories once, under the name rayons, and uses them
        /// as the department lookup in the filter dialog.
        /// </summary>
        public ObservableCollection<category> rayons
        {
            get
            {
                try
                {
                    if (_rayons == null)
                    {
                        _rayons = new ObservableCollection<category>(mycontext.categories.AsNoTracking());
                    }
                    return _rayons;
                }
                catch (Exception)
                {

                }
                return null;
            }

            set { _rayons = value; RaisePropertyChanged("rayons"); }
        }


        /// <summary>
        /// Unlike the lists above, this getter is not cached: every read runs
        /// fournisseur.GetfournisseurInfo over mycontext.fournisseurs and wraps the result in a new
        /// collection.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception)
                {

                }
                return null;
            }

            set { _LookUpfournisseurs = value; RaisePropertyChanged("LookUpfournisseurs"); }

        }

        /// <summary>
        /// The print buttons use only the first entry of this list, cast to site, and take its
        /// libelle as the site label on the report.
        /// </summary>
        public List<object> Selectedsites
        {
            get { return selectedsites; }

            set { selectedsites = value; RaisePropertyChanged("Selectedsites"); }
        }


        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                    {
                        _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                    }
                    return _sites;
                }
                catch (Exception)
                {

                }
                return null;
            }

            set { _sites = value; RaisePropertyChanged("sites"); }
        }

        /// <summary>
        /// The dialog's DataContext is this view, so its bindings reach these properties directly.
        /// Its lookups are filled before their EditValue is set, so the current selections
        /// (Myfournisseurid, Selectedfamilles and so on) can match items that are already loaded.
        /// The data is reloaded only when ShowDialog returns true.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                synthesefilter myfitre = new synthesefilter();
                myfitre.DataContext = this;
                
                myfitre.lookfournisseur.ItemsSource = LookUpfournisseurs;
                myfitre.Lookfamille.ItemsSource = familles;
                myfitre.Looksousfamille.ItemsSource = sousfamilles;
                myfitre.Lookrayon.ItemsSource = rayons;
                myfitre.Looksaison.ItemsSource = saisons;


                myfitre.lookfournisseur.EditValue = Myfournisseurid;
                myfitre.Lookfamille.EditValue = Selectedfamilles; ;
                myfitre.Looksousfamille.EditValue = Selectedsousfamilles;
                myfitre.Lookrayon.EditValue = Selectedrayons;
                myfitre.Looksaison.EditValue = Selectedsaisons;
                if (myfitre.ShowDialog() == true)
                {
                    Afficher(null);

                }
            }
            catch (Exception ex)
            {
               
            }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void btremplir_Click(object sender, RoutedEventArgs e)
        {

        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception ex)
            {
               
            }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Returns without printing when mydbinit.verifdroitbyname rejects "showinfovente".
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
			try
			{
                if (!mydbinit.verifdroitbyname("showinfovente"))
                    return;
				List<synthesevente> myexportlist = new List<synthesevente>();

				// Only the selected rows are printed when more than one row is selected. With one
				// or no rows selected, all rows currently visible in the grid are printed, so a
				// single selected row is not printed on its own.
				if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1)
					myexportlist = (from x in gridControl.SelectedItems as ObservableCollection<object> select (x as synthesevente)).ToList();
				else
					myexportlist = (from x in gridControl.VisibleItems as ObservableCollection<object> select (x as synthesevente)).ToList();

                ObservableCollection<synthesevente> mysynthesevente = new ObservableCollection<synthesevente>(myexportlist);
				string mylib = "";

				// The label is built from whichever dates are set: both give "Periode DU : <start>
				// AU : <end>", only the end gives " AU : <end>" with a leading space, and neither
				// gives an empty string.
				if (datedebut != null)
					mylib += "Periode DU : " + datedebut.Value.ToShortDateString();

				if (datefin != null)
					mylib += " AU : " + datefin.Value.ToShortDateString();

				// With no indicator chosen, indicat defaults to 1, which selects the product
				// layouts below.
				int indicat = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
				string grid = "";
				if (Selectedsites != null && Selectedsites.Count > 0)
					grid = (Selectedsites[0] as site).libelle;

				string prodlib = comboindicateur2.EditValue != null ? (comboindicateur2.EditValue as indicateurstat).libelle : "";

				// Chooses the layout: indicator 1 with no second indicator gives
				// "analyseurgeneralprod", indicator 1 with a second indicator gives
				// "analyseurgeneralprod2", and any other indicator gives "analyseurgeneral". This
				// button passes false as the fourth argument.
				if (indicat == 1)
				{
					if (string.IsNullOrEmpty(prodlib))
						mycalcul.Printanalyseurgeneral("analyseurgeneralprod", mysynthesevente, mylib, false, false, grid, indicateurlib, prodlib);
					else
						mycalcul.Printanalyseurgeneral("analyseurgeneralprod2", mysynthesevente, mylib, false, false, grid, indicateurlib, prodlib);
				}
				else
					mycalcul.Printanalyseurgeneral("analyseurgeneral", mysynthesevente, mylib, false, false, grid, indicateurlib, prodlib);
			}
			catch (Exception ex)
			{
				
			}
		}

        /// <summary>
        /// Passed unchanged as a label to both print calls; nothing in this part of the class
        /// assigns it.
        /// </summary>
        string indicateurlib { get; set; }
        /// <summary>
        /// Collects rows and labels exactly as bprint_Click does, but uses the "nv" layout names
        /// and passes true as the fourth argument of Printanalyseurgeneral.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
			try
			{
                if (!mydbinit.verifdroitbyname("showinfovente"))
                    return;
				List<synthesevente> myexportlist = new List<synthesevente>();

				if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1)
					myexportlist = (from x in gridControl.SelectedItems as ObservableCollection<object> select (x as synthesevente)).ToList();
				else
					myexportlist = (from x in gridControl.VisibleItems as ObservableCollection<object> select (x as synthesevente)).ToList();

				ObservableCollection<synthesevente> mysynthesevente = new ObservableCollection<synthesevente>(myexportlist);
				string mylib = "";

				if (datedebut != null)
					mylib += "Periode DU : " + datedebut.Value.ToShortDateString();

				if (datefin != null)
					mylib += " AU : " + datefin.Value.ToShortDateString();

				int indicat = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
				string grid = "";
				if (Selectedsites != null && Selectedsites.Count > 0)
					grid = (Selectedsites[0] as site).libelle;

				// As with the first print button, a missing second indicator yields an empty label,
				// so the "prodnv" layout is chosen when indicator 1 is active and no second
				// indicator is selected.
				string prodlib = comboindicateur2.EditValue != null ? (comboindicateur2.EditValue as indicateurstat).libelle : "";
				// Any indicator other than 1 prints with "analyseurgeneralnv", whatever the second
				// indicator is.
				if (indicat == 1)
				{
					if (string.IsNullOrEmpty(prodlib))
						mycalcul.Printanalyseurgeneral("analyseurgeneralprodnv", mysynthesevente, mylib, true, false, grid, indicateurlib, prodlib);
					else
						mycalcul.Printanalyseurgeneral("analyseurgeneralprod2nv", mysynthesevente, mylib, true, false, grid, indicateurlib, prodlib);
				}
				else
					mycalcul.Printanalyseurgeneral("analyseurgeneralnv", mysynthesevente, mylib, true, false, grid, indicateurlib, prodlib);
			
			}
			catch (Exception ex)
			{
				
			}
        }



        /// <summary>
        /// Set by btconfig_Click and read by initcolumns as the key for saved column layouts, so
        /// the two windows keep separate layouts: "analyseurgeneralView1" for indicator 1 and
        /// "analyseurgeneralView2" for the others.
        /// </summary>
        string classename { get; set; }
        /// <summary>
        /// Both branches build the same kind of view model from classename and
        /// "EditanalyseurgeneralView1"; they differ only in the tab key,
        /// MasterViewanalyseurgeneral1 or 2. ParentViewModel is set to this view so the editor can
        /// reach it.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				int indicat = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;

				if (indicat == 1)
					classename = "analyseurgeneralView1";
				else
					classename = "analyseurgeneralView2";
                string masterviewname = "EditanalyseurgeneralView1";

				if (indicat == 1)
				{
					detailMasterViewModel mydtmv = Galvalia.ViewModels.detailMasterViewModel.Create(null, classename, masterviewname);
					mydtmv.ParentViewModel = this;

					DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView(null) { DataContext = mydtmv }, "MasterViewanalyseurgeneral1", masterviewname));
				}
				else
				{
					detailMasterViewModel mydtmv = Galvalia.ViewModels.detailMasterViewModel.Create(null, classename, masterviewname);
					mydtmv.ParentViewModel = this;

					DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView(null) { DataContext = mydtmv }, "MasterViewanalyseurgeneral2", masterviewname));
				}
			}
			catch (Exception ex)
			{
				
			}
		}


		/// <summary>
		/// Runs only while the grid has no columns, so later calls leave an existing layout alone.
		/// If no saved layout is found for classename and no masterviewclasse exists either, a
		/// class record and a public standard layout are inserted in a separate departmentContext
		/// and saved, then the list is read again through mycontext. If the class record already
		/// exists but has no layout, mymvid stays 0 and Affectcolumns receives 0.
		/// </summary>
		void initcolumns()
		{
			try
			{
				if (gridControl.Columns == null || !gridControl.Columns.Any())
				{
					var mymv = mydbinit.GetListMasterview(classename, mycontext);
					int mymvid = 0;
					if (!mymv.Any())
					{
						// Read without tracking, so this lookup adds nothing to mycontext's change
						// tracker before the insert through the other context.
						masterviewclasse? myclass = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == classename).FirstOrDefault();
						if (myclass == null)
						{
							try
							{
								using (departmentContext db = new departmentContext())
								{
									db.masterviewclasses.Add(new masterviewclasse { libelle = classename, tablename = "synthesevente", titre = "Analyseur général", isvisible = true });
									db.masterviews.Add(new masterview
									{
										classename = classename,
										tablename = "synthesevente",
										libelle = "Standard",
										standard = true,
										ispublic = true
									});
									db.SaveChanges();
								}
							}
							catch (Exception ex)
							{

							}

							// Reads again after the insert so that the new standard layout's
							// masterviewid is used; if the insert failed, the list is empty and
							// mymvid stays 0.
							mymv = mydbinit.GetListMasterview(classename, mycontext);
							if (mymv != null && mymv.Any())
								mymvid = mymv.FirstOrDefault().masterviewid;
						}
					}
					else
					{
						mymvid = mymv.FirstOrDefault().masterviewid;
					}
					Affectcolumns(mymvid, classename);

				}
			}
			catch (Exception ex)
			{
				
			}
		}


		public ObservableCollection<Column> Columns
		{
			get { try { return _Columns; } catch (Exception) { } return null; }

			set { _Columns = value; RaisePropertyChanged("Columns"); }
		}

		/// <summary>
		/// Every point of the chart is drawn in the same fixed orange-red (255, 69, 0), replacing
		/// the series colour.
		/// </summary>
		private void Chartrayon1_CustomDrawSeriesPoint(object sender, DevExpress.Xpf.Charts.CustomDrawSeriesPointEventArgs e)
		{
			try
			{
				Color mycolor = Color.FromRgb(255, 69, 0);
				e.DrawOptions.Color = mycolor;
			}
			catch (Exception ex) { }

		}

		private void Chartrayon1_CustomDrawCrosshair(object sender, DevExpress.Xpf.Charts.CustomDrawCrosshairEventArgs e)
		{
		}
	}

}
