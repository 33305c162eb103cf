/*
 * Lists formulas (nomenclature rows), optionally filtered by date, and copies the selected
 * formula's component lines into the trial formula passed to the constructor. Opening the window
 * runs Afficher, which fills the top grid. Each change of its current row runs AfficherDetails,
 * which loads that formula's lines into Detailformules and the lower grid. Transferer and the
 * price update both work on Detailformules as it was last loaded. Reads go through the shared
 * lazily created mycontext, while each write opens its own context and transaction so a failure
 * rolls back as a whole.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Input;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for formuleessaicloneView.xaml
    /// </summary>
    public partial class formuleessaicloneView : System.Windows.Window, INotifyPropertyChanged
    {

        private Model.departmentContext _context;
        protected Model.departmentContext mycontext
        {

            get
            {
                // Creates the context on first access and reuses it for every later read in this
                // window.
                return this._context ?? (this._context = new Model.departmentContext());
            }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called by hand for Tilebl and Detailformules, because Tilebl is an auto-property that
        /// raises nothing when set.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public long Myclientid { get; set; }


        public long Mydocid { get; set; }
        public nomenclatureessai Entity { get; set; }


        private ObservableCollection<nomenclaturedet> _Detailformules = new ObservableCollection<nomenclaturedet>();
        private ObservableCollection<nomenclature> _Listeformules = new ObservableCollection<nomenclature>();



        /// <summary>
        /// DataContext is set to the window so XAML bindings resolve against these properties.
        /// Afficher(null) runs with both dates null, so the first list is unfiltered. Any exception
        /// here is swallowed, and the window still opens.
        /// </summary>
        public formuleessaicloneView(Galvalia.Model.nomenclatureessai _Entity)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Entity = _Entity;
                Afficher(null);
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Replaces every component line of Entity with the loaded Detailformules, then copies ph
        /// and modeoperatoire from the selected formula. All of this runs in one transaction. The
        /// window closes only after a commit.
        /// </summary>
        public void Transferer()
        {
            try
            {

                nomenclature nomencl = this.gridControl.CurrentItem as nomenclature;
                if (nomencl== null)
                {return;}
                // With no component lines it returns before the delete, so the trial's existing
                // lines are kept.
                if (this.Detailformules==null ||  !(this.Detailformules.Any()))
                { return; }
                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // The raw delete runs at once inside the open transaction. The SaveChanges
                        // after it has nothing tracked to save.
                        context.Database.ExecuteSqlRaw("delete from nomenclatureessaidets where nomenclatureessaiid={0}", this.Entity.nomenclatureessaiid);
                     
                       
                        context.SaveChanges();
                        foreach (var lot in this.Detailformules)
                        {
                            
                                // Example: prixu 2.5 and qte 4 give cout 10.000. With Entity.qte
                                // 8, coutureel is 1.250. If Entity.qte is 0, the division throws
                                // and the catch below rolls back.
                                decimal cout = Math.Round(lot.prixu *  lot.qte, 3);
                                decimal coutureel = Math.Round(cout / this.Entity.qte, 3);
                           
                            // qte is rescaled from the percentage to the trial's quantity, so
                            // Entity.qte 8 at 25 percent gives 2.
                            context.nomenclatureessaidets.Add(new Model.nomenclatureessaidet()
                            {
                                nomenclatureessaiid = this.Entity.nomenclatureessaiid,
                                produitid = lot.produitid,
                                 qte =   this.Entity.qte * lot.pourcentage / 100,
                               
                                pourcentage=lot.pourcentage,
                                prixu = lot.prixu,
                                cout = cout,
                                coutureel=coutureel,
                                coutunitaire=lot.prixu,
                                phaseproductionid=lot.phaseproductionid,
                                priorite=lot.priorite
                            });

                        }
                        context.SaveChanges();
                        // Reloads the trial row in this context so the write belongs to the same
                        // transaction.
                        var enn = context.nomenclatureessais.Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid).FirstOrDefault();
                        if (enn != null)
                        {
                            enn.ph = nomencl.ph;
                            enn.modeoperatoire = nomencl.modeoperatoire;
                            context.nomenclatureessais.Attach(enn);
                            // Marking the entry Modified makes SaveChanges write all its columns,
                            // not just the two that changed.
                            context.Entry(enn).State = EntityState.Modified;
                            context.SaveChanges();
                        }
                        context.Database.CommitTransaction();
                        
                        this.Close();
                        

                    }
                    catch (Exception ex)
                    {
                        // Any failure inside the transaction undoes the delete and the inserts,
                        // and the window stays open.
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        public ObservableCollection<nomenclaturedet> Detailformules
        {
            get
            {
                return this._Detailformules;
            }
            set
            {
                // The change event is raised even when the same collection is assigned again.
                if (this._Detailformules != value)
                {
                    this._Detailformules = value;
                }
                this.RaisePropertyChanged("Detailformules");
            }
        }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }

        public void Afficher(object obj)
        {
            try
            {
                DateTime? vdatedeb = (datedebut == null) ? null : (DateTime)datedebut;

                DateTime? vdatefin = (datefin == null) ? null : (DateTime)datefin;


                // Compares only the date part of nomenclaturedate, and both bounds are inclusive.
                // Example: from 1 March to 31 March keeps a row dated 31 March at 18:00. The rows
                // are read without tracking and ordered by date, then by id.
                this.Listeformules = new ObservableCollection<nomenclature>((nomenclature.GetnomenclatureInfo(this.mycontext.nomenclatures.AsNoTracking().Where(x => true
                && ((datedebut.HasValue) ? x.nomenclaturedate.Date >= (DateTime)vdatedeb : true)
                && ((datefin.HasValue) ? x.nomenclaturedate.Date <= (DateTime)vdatefin : true)
                ).OrderBy(x=>x.nomenclaturedate).ThenBy(x=>x.nomenclatureid))).ToList());

                // The grid source is also set directly, besides raising the property change.
                this.gridControl.ItemsSource = this.Listeformules;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public ObservableCollection<nomenclature> Listeformules
        {
            get
            {
                try
                {
                    return this._Listeformules;

                }
                catch (Exception exp)
                {
                }
                return null;
            }
            set
            {
                this._Listeformules = value;
                this.RaisePropertyChanged("Listeformules");
            }
        }
        /// <summary>
        /// Loads the current formula's component lines, or clears them when no row is current. It
        /// also sets Tilebl to the formula id, or an empty string.
        /// </summary>
        public void AfficherDetails()
        {
            try
            {
                nomenclature nomenclature = this.gridControl.CurrentItem as nomenclature;
                if (nomenclature == null)
                {
                    Detailformules = new ObservableCollection<nomenclaturedet>();
                    Tilebl = "";
                }
                else
                {
                    // The query runs on the shared context with tracking. The ordering by
                    // nomenclaturedetid happens in memory after ToList.
                    Detailformules = new ObservableCollection<nomenclaturedet>((nomenclaturedet.GetfichesuivedetInfo(this.mycontext.nomenclaturedets.Where(x => x.nomenclatureid == nomenclature.nomenclatureid)).ToList().OrderBy(x=>x.nomenclaturedetid)));
                    Tilebl = nomenclature.nomenclatureid.ToString();
                }
                this.RaisePropertyChanged("Tilebl");
                this.RaisePropertyChanged("Detailformules");
                this.griddet.ItemsSource = this.Detailformules;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }


        public string Tilebls { get; set; }
        public string Tilebl { get; set; }
 

        /// <summary>
        /// Enter moves to the next cell and is marked handled. Every key, Enter included, is then
        /// passed to the window's own OnPreviewKeyDown. If sender is not a TableView, the resulting
        /// exception is swallowed.
        /// </summary>
        void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TableView view = sender as TableView;


                    view.MoveNextCell();
                    e.Handled = true;
                }



                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {

            }
        }

        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {


        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {
        }

        private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btransfert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks for confirmation only when at least one loaded line has cout zero or below.
                // With no lines, Transferer returns at once.
                if (this.Detailformules.Where(x => x.cout <= 0).FirstOrDefault() != null)
                    if (DXMessageBox.Show("Confirmation", "il y a des composants avec prix 0 Voulez vous continuer ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    { return; }


                this.Transferer();
            }
            catch (Exception ex)
            {
            }
        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Afficher(null);
            }
            catch (Exception ex)
            {
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the detail grid in step with the row selected in the top grid.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                this.AfficherDetails();
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// For each loaded line, it takes the price of the most recent document across both
        /// stock-lot views for that product. It falls back to the product's ht_achat when neither
        /// view has a row. Each line is saved as it goes, inside one transaction.
        /// </summary>
        private void btupdateprix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour tous les prix de cette formule ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                { return; }

                using (var context = new Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        foreach (var dd in this.Detailformules )
                        {
                            
                            var listing1 = vstockfbllot.GetInfo(context.vstockfbllots.Where(x =>  x.produitid == dd.produitid)).ToList();
                            var listing2 = vstockffacturelot.GetInfo(context.vstockffacturelots.Where(x =>  x.produitid == dd.produitid)).ToList();
                            var listing = new List<Detailvente>();
                            listing.AddRange(listing1);
                            listing.AddRange(listing2);
                            var listingdery = listing.OrderByDescending(x => x.datedocument).FirstOrDefault();
                           
                            decimal prixu = 0;
                            if (listingdery != null) {
                                prixu = listingdery.prixht;
                            } else {
                                var pro = context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                if (pro != null) {
                                    prixu = pro.ht_achat;
                                }
                            }

                            // A price of zero or less leaves the stored line unchanged.
                            if (prixu >0)
                            {
                                // The line is reloaded by both formula id and line id in the write
                                // context. If it no longer exists, it is skipped.
                                var nomdet = context.nomenclaturedets.Where(x => x.nomenclatureid == dd.nomenclatureid && x.nomenclaturedetid==dd.nomenclaturedetid).FirstOrDefault();
                                if (nomdet != null)
                                {
                                    nomdet.prixu = prixu;
                                    // Example: prixu 3 and qte 5 give coutreel 15. With a formula
                                    // qte of 10, coutureel is 1.5. If the navigation is null or
                                    // the formula qte is not positive, coutureel keeps its old
                                    // value.
                                    nomdet.coutreel =prixu* dd.qte;
                                    if (dd.nomenclature !=null)
                                    {
                                        decimal qtenom = dd.nomenclature.qte;
                                        if (qtenom>0)
                                        {
                                            nomdet.coutureel = nomdet.coutreel / qtenom;
                                        }
                                    }
                                    context.nomenclaturedets.Attach(nomdet);
                                    context.Entry(nomdet).State = EntityState.Modified;
                                    context.SaveChanges();
                                }
                            }
                        }

                        context.Database.CommitTransaction();
                   
                    }
                    catch (Exception ex)
                    {
                        // A failure on any line rolls back the lines already saved in this run.
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }

                
                // Reloads the details after the update, whether the transaction committed or
                // rolled back.
                this.AfficherDetails();
            }
            catch (Exception ex)
            {
            }

        }
    }
}
