/*
 * Lets the user pick another trial formula and copy its detail lines either into a production
 * formula or back into the current trial formula. The parent passes the target ids as a parameter,
 * which loads the candidate trials along with costs and percentages summed from their lines. The
 * user then selects a trial and runs Details to load its lines, and only after that is the save
 * command enabled. Saving replaces every detail line of the target in one transaction, rescales
 * quantities to the target's quantity and then asks the parent view model to reload. A production
 * formula id above zero alone decides which target is written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Built through DevExpress POCO generation, which is why the constructor is protected and some
    /// properties are virtual. The generated subclass adds change notification to virtual
    /// properties and exposes methods marked [Command] as bindable commands.
    /// </summary>
    public class nomenclatureessaicloneViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first use and shared by all read queries; the save path opens separate
        /// contexts of its own for writing.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); }  set { _context = value; } }
        private departmentContext _context;
        private bool _showProductsPanel = true;
        private bool _detenabled=true;
        /// <summary>
        /// Trial formula left out of the candidate list; when no production formula id is set, it
        /// is also the target of the copy.
        /// </summary>
        private int Myessaiid;
        /// <summary>
        /// Production formula to copy into; any value above zero switches both the candidate filter
        /// and the save branch.
        /// </summary>
        private int Mynomenclatureid;
        /// <summary>
        /// Read only by the save command's can-execute check, which requires it to be true.
        /// </summary>
        private bool Busy = true;
        private int _TabIndex;
		private SfDataGrid gridnomenclatureessaiclone;
        private nomenclatureessai myCurrentItem;
        private ObservableCollection<nomenclatureessai> _LookUpnomenclatureessais;
        private ObservableCollection<nomenclatureessaidet> _LookUpnomenclatureessaidets;
        /// <summary>
        /// The plain properties set here do not notify on their own, so the constructor raises both
        /// notifications itself after overriding the field defaults.
        /// </summary>
        protected nomenclatureessaicloneViewModel()
        {
            this.SavenomenclatureessaidetCommand = new RelayCommand(ExecuteSavenomenclatureessaidet, SavenomenclatureessaidetCanExecute);
            ShowProductsPanel = false;
            Detenabled = true;
            RaisePropertyChanged("ShowProductsPanel");
            RaisePropertyChanged("Detenabled");
        }

        /// <summary>
        /// Expects a dictionary whose "nomenclatureid" and "essaiid" values are boxed ints. Any
        /// other value type fails the unboxing cast, which ends the loop, so the remaining entries
        /// are not read.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null)
                {
                    if (parameter is Dictionary<string, object>)
                    {
                        foreach (var iparam in (parameter as Dictionary<string, object>))
                        {
                            if (iparam.Key == "nomenclatureid")
                            {
                                this.Mynomenclatureid = (int)iparam.Value;                                
                            }
                            if (iparam.Key == "essaiid")
                            {
                                this.Myessaiid = (int)iparam.Value;
                            }
                        }
                    }
                    // Runs for any non-null parameter, so a parameter that is not a dictionary
                    // still loads the list, with both ids left at zero.
                    this.remplir_gridnomenclatureessaiclone();
                }
            }
            catch (Exception)
            {               
            }
            
        }
        [Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        /// <summary>
        /// A plain property with no notification, so every writer raises ShowProductsPanel itself,
        /// as the commands here do.
        /// </summary>
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set
            {
                _showProductsPanel = value;
            }
        }

        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                _TabIndex = value;
            }
        }
        public bool Detenabled
        {
            get { return _detenabled; }
            set
            {
                _detenabled = value;
            }
        }
        /// <summary>
        /// Receives the grid control from the view and keeps it, reloads the candidates, shows
        /// group captions as the bare key and expands every group.
        /// </summary>
        [Command]
        public void Getgridnomenclatureessaiclone(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridnomenclatureessaiclone = obj as SfDataGrid;
                    this.remplir_gridnomenclatureessaiclone();
                    gridnomenclatureessaiclone.GroupCaptionTextFormat = "{Key}";
                    gridnomenclatureessaiclone.ExpandAllGroup();
                    // Clearing the selection also clears the loaded lines and resets the title
                    // through the setter, so save stays disabled until a trial is chosen and
                    // Details runs again.
                    MyCurrentItem = null;

                }
            }
            catch (Exception)
            {           
            }
        }
        /// <summary>
        /// The title reset and the clearing of lines happen before the equality check, so assigning
        /// the same item again still empties the loaded lines.
        /// </summary>
        public nomenclatureessai MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                this.TileEdit = "Copie Formule Essai Production";
                this.LookUpnomenclatureessaidets = null;
                if (myCurrentItem == value) return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (MyCurrentItem != null)
                {
                    this.TileEdit = "Formule Essai Production:" + MyCurrentItem.nomenclatureessaiid.ToString() + " " + MyCurrentItem.libelle + "  Quantité:" + MyCurrentItem.qte.ToString() + " " + MyCurrentItem.libelle;
                }

            }
        }

        /// <summary>
        /// Loads untracked candidate trials and fills each one's cost and percentage fields from
        /// its own detail lines.
        /// </summary>
        private void remplir_gridnomenclatureessaiclone()
        {
            try
            {
                // Leaves out the current trial; when no essai id was passed, the filter compares
                // against zero.
                var mysetting = new ObservableCollection<nomenclatureessai>(nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais.AsNoTracking().Where(x => x.nomenclatureessaiid != this.Myessaiid)));
                // When copying into a production formula, this query replaces the first one, so
                // only confirmed trials are offered.
                if (this.Mynomenclatureid > 0)
                {
                    mysetting = new ObservableCollection<nomenclatureessai>(nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais.AsNoTracking().Where(x => x.confirme == true && x.nomenclatureessaiid != this.Myessaiid)));
                }
                foreach (var item in mysetting)
                {
                    // Only lines with a product count toward cost. For example, product lines with
                    // unit costs 2 and 3 on a trial of qte 10 give coutunitaire 5 and couttotal
                    // 50; a line holding only a sample id is left out.
                    var couttotal = nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.AsNoTracking().Where(v => (v.nomenclatureessaiid == item.nomenclatureessaiid) && (v.produitid != null))).Sum(v => v.coutunitaire);
                    item.couttotal = couttotal * item.qte;
                    item.coutunitaire = couttotal;
                    // Unlike the cost, the percentage sums every line of the trial, including
                    // lines without a product.
                    item.pourcentage= mycontext.nomenclatureessaidets.AsNoTracking().Where(v => (v.nomenclatureessaiid == item.nomenclatureessaiid)).Sum(v => v.pourcentage);
                }                
                _LookUpnomenclatureessais = mysetting;               
                this.RaisePropertyChanged(x => x.LookUpnomenclatureessais);
            }
            catch (Exception)
            {               
            }          
        }
        /// <summary>
        /// This query is tracked and ordered by detail id, and that order is the order in which
        /// lines are later copied. With no current item the query throws, and the list stays as it
        /// was.
        /// </summary>
        private void remplir_gridnomenclatureessaidet()
        {
            try
            {
                this._LookUpnomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.Where(x => x.nomenclatureessaiid == MyCurrentItem.nomenclatureessaiid).OrderBy(x => x.nomenclatureessaidetid)).ToList());
                this.RaisePropertyChanged(x => x.LookUpnomenclatureessaidets);
            }
            catch (Exception)
            {
            }          
        }
        /// <summary>
        /// The command argument is ignored; the lines always come from MyCurrentItem.
        /// </summary>
        [Command]
        public void Details(object obj)
        {
            try
            {
                remplir_gridnomenclatureessaidet();
            }
            catch (Exception) { }

        }
        [Command]
        public void Editnomenclatureessaiclone()
        {
            try
            {
                this.ShowProductsPanel = true;
                RaisePropertyChanged("ShowProductsPanel");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replacing the collection notifies the grid; changes made inside the collection rely on
        /// ObservableCollection's own events.
        /// </summary>
        public ObservableCollection<nomenclatureessai> LookUpnomenclatureessais
        {
            get
            {
                return _LookUpnomenclatureessais;
            }
            set
            {
                _LookUpnomenclatureessais = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclatureessais);
            }
        }
        public ObservableCollection<nomenclatureessaidet> LookUpnomenclatureessaidets
        {
            get
            {
                return _LookUpnomenclatureessaidets;
            }
            set
            {
                _LookUpnomenclatureessaidets = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclatureessaidets);
            }
        }
        /// <summary>
        /// Virtual so the generated subclass raises a notification whenever the MyCurrentItem
        /// setter rewrites it.
        /// </summary>
        public virtual string TileEdit { get; set; }
        public virtual string Tilenomenclatureessaidet { get; set; }
        public bool ISADD
        { get; set; }
        public virtual bool ISADD2
        { get; set; }
        public ICommand SavenomenclatureessaidetCommand { get; set; }
        /// <summary>
        /// Returns without changes if no lines are loaded or the user answers No. Otherwise it
        /// rewrites the target's lines, then refreshes the parent. Any return inside the method
        /// also skips that refresh.
        /// </summary>
        private void ExecuteSavenomenclatureessaidet(object o)
        {
            try
            {
                if (this.LookUpnomenclatureessaidets == null || mycalcul.Count(this.LookUpnomenclatureessaidets) == 0)
                {
                    return;
                }
                // Answering No returns before any context is opened, so nothing changes and the
                // parent is not refreshed.
                if (DXMessageBox.Show("Confirmation", "Voulez vous copier cette formule", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                if (this.Mynomenclatureid > 0)
                {
                    // Inside this block _context is the new local context and hides the field of
                    // the same name, while mycontext still reads through the shared one.
                    using (var _context = new departmentContext())
                    {
                        try
                        {
                            _context.Database.BeginTransaction();
                            // The target's quantity is read through the shared context, outside
                            // the transaction. If no production formula matches, the value is null
                            // and the first line's qte computation throws, which rolls back.
                            var mynomenclature = nomenclature.GetnomenclatureInfo(mycontext.nomenclatures.AsNoTracking().Where(x => x.nomenclatureid == Mynomenclatureid)).FirstOrDefault();
                            // EF Core sends the {0} placeholder as a parameter. Because the delete
                            // runs inside the transaction, a later failure restores the old lines.
                            _context.Database.ExecuteSqlRaw("delete from nomenclaturedets where nomenclatureid={0}", Mynomenclatureid);
                            foreach (var cc in LookUpnomenclatureessaidets)
                            {
                                // A line with a product uses it directly; for a line with only a
                                // sample id, the code looks up the product whose echantillonid
                                // matches.
                                long? produitid = 0;
                                produitid = cc.produitid;

                                if (cc.produitid == null)
                                {
                                    if (cc.echantillonid != null)
                                    {
                                        var echan = _context.produits.Where(x => x.echantillonid == cc.echantillonid).FirstOrDefault();
                                        if (echan != null)
                                            produitid = echan.produitid;
                                    }
                                }
                                // A line with neither a product nor a matching sample product
                                // aborts the whole copy: the transaction is rolled back, and the
                                // return also skips the parent refresh.
                                if (produitid == null)
                                {
                                    _context.Database.RollbackTransaction();
                                    DXMessageBox.Show("Erreur", "Echantillon non confirmé");
                                    return;
                                }

                                // Line quantities are rescaled to the target formula's batch size,
                                // and costs with them. For example, a target qte of
                                // 200 and a line at 15 % gives qte 30. Unit price is cout / qte of
                                // the source line; a zero source qte makes that division throw or
                                // give infinity, depending on the numeric type.
                                _context.nomenclaturedets.Add(new nomenclaturedet
                                {
                                    nomenclatureid = Mynomenclatureid,
                                    produitid = (long)produitid,
                                    qte = mynomenclature.qte * cc.pourcentage / 100,
                                    pourcentage = cc.pourcentage,
                                    prixu = cc.cout / cc.qte,
                                    cout = Math.Round(cc.cout / cc.qte * (mynomenclature.qte * cc.pourcentage / 100), 3),
                                    coutureel = cc.coutureel,
                                    coutunitaire = cc.cout / cc.qte,
                                    phaseproductionid = cc.phaseproductionid,
                                    priorite = cc.priorite
                                });
                            }
                            // All new lines go out in a single SaveChanges before the commit, so
                            // the delete and the inserts succeed or fail together.
                            _context.SaveChanges();
                            _context.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            // Any failure during the copy is rolled back and reported by the outer
                            // handler, and the parent is still refreshed afterwards.
                            _context.Database.RollbackTransaction();
                            throw;
                        }

                    }
                }
                else
                {
                    // The trial-to-trial copy keeps both the product and sample ids as they are,
                    // so this branch does no product lookup.
                    using (var _context = new departmentContext())
                    {
                        try
                        {
                            _context.Database.BeginTransaction();
                            // If Myessaiid matches no trial, the quantity read here is null and
                            // the first line throws, which rolls back.
                            var mynomenclatureessai = nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais.AsNoTracking().Where(x => x.nomenclatureessaiid == Myessaiid)).FirstOrDefault();
                            _context.Database.ExecuteSqlRaw("delete from nomenclatureessaidets where nomenclatureessaiid={0}", Myessaiid);
                            foreach (var cc in LookUpnomenclatureessaidets)
                            {

                                // Uses the same rescaling as the production branch. For example, a
                                // target trial of qte 50 and a line at 10 % with cout 12 over qte
                                // 4 give qte 5, prixu and coutunitaire 3, and cout 15.
                                _context.nomenclatureessaidets.Add(new nomenclatureessaidet
                                {
                                    nomenclatureessaiid = Myessaiid,
                                    produitid = cc.produitid,
                                    echantillonid = cc.echantillonid,
                                    qte = mynomenclatureessai.qte * cc.pourcentage / 100,
                                    pourcentage = cc.pourcentage,
                                    prixu = cc.cout / cc.qte,
                                    cout = Math.Round(cc.cout / cc.qte * (mynomenclatureessai.qte * cc.pourcentage / 100), 3),
                                    coutureel = cc.coutureel,
                                    coutunitaire = cc.cout / cc.qte,
                                    phaseproductionid = cc.phaseproductionid,
                                    priorite = cc.priorite
                                });
                            }
                            _context.SaveChanges();
                            _context.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            _context.Database.RollbackTransaction();
                            throw;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Reached after a successful save or after a caught failure. The parent is cast
            // according to the branch, so a parent of another type casts to null, and the
            // resulting exception is caught here.
            try
            {
                if (this.Mynomenclatureid > 0)
                {
                    ((this as ISupportParentViewModel).ParentViewModel as nomenclatureViewModel).initindex();
                }
                else
                {
                    ((this as ISupportParentViewModel).ParentViewModel as nomenclatureessaiViewModel).initindex();
                }
            }
            catch (Exception) { }

        }
        /// <summary>
        /// Save needs a selected trial and its loaded lines. Selecting a trial clears the lines, so
        /// Details must run after each selection.
        /// </summary>
        private bool SavenomenclatureessaidetCanExecute(object o)
        {

            if (this.MyCurrentItem == null || _LookUpnomenclatureessaidets == null || !this.Busy)
                return false;
            return true;
        }
    }
}
