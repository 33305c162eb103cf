/*
 * Drives the sales-summary screen's filter lookups, print buttons and export, as one part of the
 * syntheseventeView user control. The family, subfamily, size, colour, season, department and site
 * lists load from mycontext without change tracking the first time they are read, and are then
 * cached. Suppliers are queried again on every read. btnfiltre_Click feeds these lists to the
 * synthesefilter dialog and calls Afficher(null) when the dialog is accepted. The three print
 * handlers share one recipe: pick the rows, build a date subtitle, resolve the indicator id and
 * the first selected site, then hand everything to mycalcul.Printsynthesevente with a different
 * pair of flags.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Printing;
using DevExpress.Xpf.Grid.TreeList.Printing;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galvalia.Views
{
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Called by the chart for each series point it draws. Every point gets the same fixed RGB
        /// colour, whatever its value or series.
        /// </summary>
        private void Chartrayon1_CustomDrawSeriesPoint(object sender, DevExpress.Xpf.Charts.CustomDrawSeriesPointEventArgs e)
        {
            try
            {
                e.DrawOptions.Color = Color.FromRgb(255, 69, 00);
            }
            catch (Exception ex)
            {

              
            }
        }

        private void Chartrayon1_CustomDrawCrosshair(object sender, DevExpress.Xpf.Charts.CustomDrawCrosshairEventArgs e)
        {
           
        }

      
        /// <summary>
        /// Bindable result collection. The setter only swaps the reference and raises
        /// PropertyChanged, so bound views rebind when the collection is replaced. Additions and
        /// removals inside it are reported by ObservableCollection itself. Listedet3s and Listedets
        /// below follow the same pattern.
        /// </summary>
        public ObservableCollection<synthesevente> Listedet2s
        {
            get {
                try
                {
                    return _Listedet2s;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Listedet2s = value;
                RaisePropertyChanged("Listedet2s");
            }
        }
        public ObservableCollection<synthesevente> Listedet3s
        {
            get
            {
                try
                {
                    return _Listedet3s;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Listedet3s = value;
                RaisePropertyChanged("Listedet3s");
            }
        }

        /// <summary>
        /// Returns the week of year from the current culture's calendar, with weeks starting on
        /// Monday. Week 1 is the first week holding at least four days of the new year. Early
        /// January days that fall before that week get the previous year's last week number (52 or
        /// 53). Late December days can be numbered 53 rather than 1. Any exception yields 0, which
        /// is never a real week number.
        /// </summary>
        private int GetWeekNumber(DateTime mydate)
        {
            try
            {
                return System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
                  mydate,
                  System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                  DayOfWeek.Monday);
            }
            catch (Exception ex)
            {

            }
            return 0;
        }
      

        public ObservableCollection<synthesevente> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }
        /// <summary>
        /// Loaded from mycontext.sousfamilles without change tracking on the first read, then
        /// cached. The query only runs again after the setter assigns null. If loading throws, the
        /// getter returns null, and the next read retries because the field is still null.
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }
        /// <summary>
        /// Same lazy, untracked load-and-cache pattern as sousfamilles. There is no OrderBy, so the
        /// items keep whatever order the query returns.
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }
        /// <summary>
        /// Cached like the other lookups, but sorted by taillelibelle before caching, so the size
        /// picker lists sizes in label order.
        /// </summary>
        public ObservableCollection<taille> tailles
        {
            get
            {
                try
                {
                    if (_tailles == null)
                    {
                        _tailles = new ObservableCollection<taille>(mycontext.tailles.AsNoTracking().OrderBy(x => x.taillelibelle));
                    }
                    return _tailles;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _tailles = value;
                RaisePropertyChanged("tailles");
            }
        }
        /// <summary>
        /// Sorted by couleurlibelle before caching; otherwise identical to tailles.
        /// </summary>
        public ObservableCollection<couleur> couleurs
        {
            get
            {
                try
                {
                    if (_couleurs == null)
                    {
                        _couleurs = new ObservableCollection<couleur>(mycontext.couleurs.AsNoTracking().OrderBy(x => x.couleurlibelle));
                    }
                    return _couleurs;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _couleurs = value;
                RaisePropertyChanged("couleurs");
            }
        }
        /// <summary>
        /// Seasons come from the categories4 set, loaded once and cached like the other lookups.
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _saisons = value;
                RaisePropertyChanged("saisons");
            }
        }
        /// <summary>
        /// Departments come from the categories set, loaded once and cached like the other lookups.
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _rayons = value;
                RaisePropertyChanged("rayons");
            }
        }
      
        /// <summary>
        /// Unlike the other lookups, nothing is cached here. Each read runs
        /// fournisseur.GetfournisseurInfo over mycontext.fournisseurs and wraps the result in a new
        /// collection. As a result, every opening of the filter dialog sees the current suppliers.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {

                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }

        /// <summary>
        /// Holds the chosen sites as plain objects. The print handlers cast entry 0 to
        /// Galvalia.Model.site and use its libelle, so when several sites are selected, only the
        /// first one names the report.
        /// </summary>
        public List<object> Selectedsites {
            get
            {
                return selectedsites;
            }
            set
            {
                selectedsites = value;
                RaisePropertyChanged("Selectedsites");
            }
        }

        /// <summary>
        /// Sites load lazily without change tracking and are cached until the setter replaces them.
        /// </summary>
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
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }
        
        /// <summary>
        /// Opens the synthesefilter dialog with this view as its DataContext, so the dialog's
        /// bindings read and write this control's properties. Each lookup editor receives its item
        /// list and then its current selection, such as Myfournisseurid or Selectedfamilles.
        /// </summary>
        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                synthesefilter mywindow = new synthesefilter();
                mywindow.DataContext = this;
                mywindow.lookfournisseur.ItemsSource = LookUpfournisseurs;
                mywindow.Lookfamille.ItemsSource = familles;
                mywindow.Looksousfamille.ItemsSource = sousfamilles;
                mywindow.Lookrayon.ItemsSource = rayons;
                mywindow.Looksaison.ItemsSource = saisons;
                mywindow.Looktaille.ItemsSource = tailles;
                mywindow.Lookcouleur.ItemsSource = couleurs;
                mywindow.lookfournisseur.EditValue = Myfournisseurid;
                mywindow.Lookfamille.EditValue = Selectedfamilles;
                mywindow.Looksousfamille.EditValue = Selectedsousfamilles;
                mywindow.Lookrayon.EditValue = Selectedrayons;
                mywindow.Looksaison.EditValue = Selectedsaisons;
                mywindow.Looktaille.EditValue = Selectedtailles;
                mywindow.Lookcouleur.EditValue = Selectedcouleurs;
                // Refreshes through Afficher(null) only when the dialog returns true. Cancelling
                // or closing the dialog skips the refresh.
                if (mywindow.ShowDialog() == true)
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
       
        /// <summary>
        /// Manual refresh, making the same call the filter dialog makes once it is accepted.
        /// </summary>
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
        /// Prints the summary only if the "showinfovente" right check passes. Without that right,
        /// it returns silently and shows no message.
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
           
            try
            {
                if (mydbinit.verifdroitbyname("showinfovente") == false)
                    return;
                List<synthesevente> list = new List<synthesevente>();
                // Only a multi-row selection narrows the printout. With zero or one row selected,
                // every visible row of the grid is printed. If the as-cast meets a collection of
                // another type, it yields null; Select then throws and the catch ends the print.
                // Rows that are not synthesevente become null entries.
                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1)
                {

               
                    list = (gridControl.SelectedItems as ObservableCollection<Object>).Select(x => x as synthesevente).ToList();

                }
                else
                {
                    list = (gridControl.VisibleItems as ObservableCollection<Object>).Select(x => x as synthesevente).ToList();
                }
                ObservableCollection<synthesevente> myList1s = new ObservableCollection<synthesevente>(list);
                // Builds a subtitle such as "Periode DU : <start> AU : <end>", with dates in the
                // current culture's short format. With only an end date, the subtitle starts with
                // " AU : ". With neither date, it stays empty.
                string subtitle1 = "";
                if (datedebut != null)
                {
                    subtitle1 = subtitle1 + "Periode DU : " + datedebut.Value.ToShortDateString();
                }
                
                if (datefin != null)
                {

                    subtitle1 = subtitle1 + " AU : " + datefin.Value.ToShortDateString();
                }
                // When no indicator is chosen, the id falls back to 1. A value that is not an
                // indicateurstat makes the as-cast null, and the .id access then throws.
                int indicateur = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                string mysite1 = "";
                if (Selectedsites != null && Selectedsites.Count > 0)
                {
                    mysite1 = (Selectedsites[0] as Galvalia.Model.site).libelle;
                }
                // The two booleans select the print variant. This button passes false, false;
                // btprint2 passes true, false; btprint3 passes false, true. The indicator label
                // comes from indicateurlib.
                mycalcul.Printsynthesevente(myList1s, subtitle1, false,false,indicateur, mysite1,indicateurlib,comboperformance.Text);

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Indicator label handed to Printsynthesevente by bprint_Click and btprint2_Click.
        /// btprint3_Click uses comboindicateur.Text instead.
        /// </summary>
        string indicateurlib { get; set; }
        /// <summary>
        /// Uses the same row, subtitle, indicator and site logic as bprint_Click, but passes true
        /// as the first print flag.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<synthesevente> list = new List<synthesevente>();

                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1)
                {


                    list = (gridControl.SelectedItems as ObservableCollection<Object>).Select(x => x as synthesevente).ToList();

                }
                else
                {
                    list = (gridControl.VisibleItems as ObservableCollection<Object>).Select(x => x as synthesevente).ToList();
                }
                ObservableCollection<synthesevente> myList1s = new ObservableCollection<synthesevente>(list);
                string subtitle1 = "";
                if (datedebut != null)
                {
                    subtitle1 = subtitle1 + "Periode DU : " + datedebut.Value.ToShortDateString();
                }

                if (datefin != null)
                {

                    subtitle1 = subtitle1 + " AU : " + datefin.Value.ToShortDateString();
                }
                int indicateur = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                string mysite1 = "";
                if (Selectedsites != null && Selectedsites.Count > 0)
                {
                    mysite1 = (Selectedsites[0] as Galvalia.Model.site).libelle;
                }
                mycalcul.Printsynthesevente(myList1s, subtitle1, true, false, indicateur, mysite1, indicateurlib, comboperformance.Text);


            }
            catch (Exception ex)
            {

            }
        }

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Site-level print that requires exactly one selected site. Zero sites or several sites
        /// show a message and stop before any rows are gathered.
        /// </summary>
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Selectedsites == null || Selectedsites.Count<1 || Selectedsites.Count >1)
                {
                    DXMessageBox.Show("veuilez selectionner un seul Site");
                    return;
                }
                List<synthesevente> list = new List<synthesevente>();

                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1)
                {


                    list = (gridControl.SelectedItems as ObservableCollection<Object>).Select(x => x as synthesevente).ToList();

                }
                else
                {
                    list = (gridControl.VisibleItems as ObservableCollection<Object>).Select(x => x as synthesevente).ToList();
                }
                ObservableCollection<synthesevente> myList1s = new ObservableCollection<synthesevente>(list);
                // This subtitle omits the "Periode" prefix and gives " DU : <start> AU : <end>";
                // its leading space is kept even when both dates are set.
                string subtitle1 = "";
                if (datedebut != null)
                {
                    subtitle1 = subtitle1 + " DU : " + datedebut.Value.ToShortDateString();
                }

                if (datefin != null)
                {

                    subtitle1 = subtitle1 + " AU : " + datefin.Value.ToShortDateString();
                }
                int indicateur = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                string mysite1 = "";
                if (Selectedsites != null && Selectedsites.Count > 0)
                {
                    mysite1 = (Selectedsites[0] as Galvalia.Model.site).libelle;
                }
                // Passes the combo's display text as the indicator label instead of indicateurlib.
                mycalcul.Printsynthesevente(myList1s, subtitle1, false, true, indicateur, mysite1,comboindicateur.Text, comboperformance.Text);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the exportinfo window non-modally. It lists each currently visible column of
        /// TableView, in display order, as a pair of field name and header text. Hidden columns are
        /// left out, and the grid itself is handed over as gridcontrolfinal.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo myexport = new exportinfo("synthesevente");
                GridControl mygrid = gridControl;
                var collections = TableView.VisibleColumns;
                List<exportdata> mylist = new List<exportdata>();
                foreach (GridColumn c in collections)
                {
                    // Header.ToString() throws on a column that has no header. Unlike the other
                    // handlers, this catch shows the exception message to the user.
                    mylist.Add(new exportdata() { colonne = c.FieldName, libelle =c.Header.ToString() });
                }
                myexport.gridControl2.ItemsSource=mylist;
                myexport.gridcontrolfinal = mygrid;
                myexport.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

       

        private void comboindicateur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Shows comboindicateur2 and lbgroupe only for indicator ids 1 and 6; an empty combo
        /// counts as 1. Any other id sets them to Hidden, which keeps their layout space instead of
        /// collapsing it.
        /// </summary>
        private void comboindicateur_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                int indicateurid = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                if (indicateurid == 1 || indicateurid == 6)
                {
                    comboindicateur2.Visibility = Visibility.Visible;
                    lbgroupe.Visibility = Visibility.Visible;
                }
                else
                {

                    comboindicateur2.Visibility = Visibility.Hidden;
                    lbgroupe.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
 

}
