/*
 * Lets the user pick another production formula, view its detail lines and copy them onto a
 * target, which is either a formula or a trial named by the navigation parameter.
 * OnParameterChanged reads the target ids and loads the formulas other than the target formula,
 * each with a computed total and unit cost. Selecting one sets the title and clears any loaded
 * details, and the Details command then loads that formula's lines. The save command works only
 * once details are loaded. After the user confirms, it uses one transaction to delete the target's
 * existing detail rows and insert recomputed copies: trial details when a trial id is set, formula
 * details otherwise. After a successful save it asks the parent view model to refresh.
 */
using System;
using DevExpress.Mvvm;
using System.Linq;
using System.Collections.ObjectModel;



using Galvalia.Model;

using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Core;

using System.Windows.Input;
using System.Collections.Generic;
using Galvalia.Common;
using System.Windows;
using System.Windows.Media.Media3D;
using DevExpress.Data.Filtering;

namespace Galvalia.ViewModels
{
    public class nomenclaturecloneViewModel : DevExpress.Mvvm.ViewModelBase

    {


        /// <summary>
        /// Created on the first read of mycontext and reused for every later read in this view
        /// model; the save path opens its own short-lived contexts instead.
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

                _context = value;
            }

        }


        /// <summary>
        /// Target trial id; zero means the copy goes to the formula in Mynomenclatureid rather than
        /// to a trial.
        /// </summary>
        int Myessaiid = 0;
        /// <summary>
        /// Target formula id, replaced when the parameter supplies nomenclatureid; this formula is
        /// left out of the list of sources.
        /// </summary>
        int Mynomenclatureid = 9;
        bool _showProductsPanel = true;
        bool _detenabled = true;
        public nomenclaturecloneViewModel()
        {


            SavenomenclaturedetCommand = new RelayCommand(ExecuteSavenomenclaturedet, SavenomenclaturedetCanExecute);


            ShowProductsPanel = false;
            Detenabled = true;

            // The property setters store values without notifying, so the view is told here.
            RaisePropertyChanged("ShowProductsPanel");
            RaisePropertyChanged("Detenabled");




        }

        int _TabIndex;

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null)
                {
                    if (parameter is Dictionary<string, object>)
                    {
                        // Only the two known keys are read. Each value is unboxed with (int), so a
                        // value that is not a boxed int throws, and the catch then skips the grid
                        // load.
                        foreach (KeyValuePair<string, object> item in parameter as Dictionary<string, object>)
                        {
                            if (item.Key == "nomenclatureid")
                            {
                                Mynomenclatureid = (int)item.Value;
                            }
                            if (item.Key == "essaiid")
                            {
                                Myessaiid = (int)item.Value;
                            }
                        }
                    }
                    // Runs for any non-null parameter, even one that is not a dictionary, using
                    // whatever ids are current.
                    remplir_gridnomenclatureclone();

                }


            }
            catch (Exception)
            {

            }

        }





        [DevExpress.Mvvm.DataAnnotations.Command]

        public void OpenSearchPanel() { ShowProductsPanel = true; RaisePropertyChanged("ShowProductsPanel"); }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void CloseSearchPanel() { ShowProductsPanel = false; RaisePropertyChanged("ShowProductsPanel"); }

        /// <summary>
        /// The setter raises no change notification, so OpenSearchPanel, CloseSearchPanel and
        /// Editnomenclatureclone raise it themselves after assigning.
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
            set { _TabIndex = value; }
        }


        public bool Detenabled
        {
            get { return _detenabled; }
            set { _detenabled = value; }
        }


        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Getgridnomenclatureclone(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Clearing the selection after the reload also empties the loaded details,
                    // which keeps saving disabled until Details runs again.
                    remplir_gridnomenclatureclone();
                    MyCurrentItem = null;

                }

            }
            catch (Exception)
            {

            }

        }







        nomenclature myCurrentItem;
        public nomenclature MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // The title reset and detail clearing run before the equality check, so
                // re-selecting the same formula still drops its loaded details. For example,
                // formula 12 for product Mix A with quantity 50 yields "Formule Production:12 Mix
                // A  Quantité:50".
                TileEdit = "Copie Formule Production";
                LookUpnomenclaturedets = null;

                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                if (MyCurrentItem != null)
                {
                    TileEdit = "Formule Production:" + MyCurrentItem.nomenclatureid.ToString() + " " + MyCurrentItem.produit.produitlibelle + "  Quantité:" + MyCurrentItem.qte.ToString();
                }


            }
        }



        private ObservableCollection<nomenclature> _LookUpnomenclatures;

        private void remplir_gridnomenclatureclone()
        {
            try
            {



                // Excluding the target formula keeps it from being chosen as its own source.
                _LookUpnomenclatures = new ObservableCollection<nomenclature>(nomenclature.GetnomenclatureInfo(mycontext.nomenclatures.Where(x => x.nomenclatureid != Mynomenclatureid)));


                foreach (nomenclature item in _LookUpnomenclatures)
                {
                    // The total is the sum of last purchase price times quantity over the
                    // formula's lines, read without tracking. For example, lines of 4 at 2.5 and 1
                    // at 10 give 20.
                    decimal m = nomenclaturedet.GetfichesuivedetInfo(mycontext.nomenclaturedets.AsNoTracking().Where(v => v.nomenclatureid == item.nomenclatureid)).Sum(v => v.produit.dernachat * v.qte);
                    item.couttotal = m;
                    // With a batch quantity of 5 the unit cost is 20 / 5 = 4; a zero or negative
                    // quantity gives 0 instead of a division.
                    item.coutunitaire = item.qte > 0 ? m / item.qte : 0;

                }




                // The field was assigned directly, bypassing the property setter, so the
                // notification is raised here.
                RaisePropertyChanged("LookUpnomenclatures");
            }
            catch (Exception)
            {

            }
        }



        private ObservableCollection<nomenclaturedet> _LookUpnomenclaturedets;

        private void remplir_gridnomenclaturedet()
        {
            try
            {
                // Needs a selected formula; with none the query fails, the catch swallows the
                // exception and the details stay as they were.
                _LookUpnomenclaturedets = new ObservableCollection<nomenclaturedet>(nomenclaturedet.GetfichesuivedetInfo(mycontext.nomenclaturedets.Where(x => x.nomenclatureid == MyCurrentItem.nomenclatureid)).ToList());
                RaisePropertyChanged("LookUpnomenclaturedets");
            }
            catch (Exception)
            {

            }
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Details(object obj)
        {
            try
            {

                remplir_gridnomenclaturedet();
            }
            catch (Exception)
            {

            }

        }


        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Editnomenclatureclone()
        {

            try
            {
                ShowProductsPanel = true;
                RaisePropertyChanged("ShowProductsPanel");

            }
            catch (Exception w)
            {

                DXMessageBox.Show(w.Message);
            }

        }

        bool Busy = true;



        public ObservableCollection<nomenclature> LookUpnomenclatures
        {
            get
            {
                return _LookUpnomenclatures;
            }
            set
            {

                _LookUpnomenclatures = value;
                RaisePropertyChanged("LookUpnomenclatures");
            }
        }



        public ObservableCollection<nomenclaturedet> LookUpnomenclaturedets
        {
            get
            {
                return _LookUpnomenclaturedets;
            }
            set
            {

                _LookUpnomenclaturedets = value;
                RaisePropertyChanged("LookUpnomenclaturedets");
            }
        }







        public virtual string TileEdit { get; set; }

        public virtual string Tilenomenclaturedet { get; set; }

        public bool ISADD { get; set; }


        public virtual bool ISADD2 { get; set; }



        public ICommand SavenomenclaturedetCommand { get; set; }




        private void ExecuteSavenomenclaturedet(object o)
        {


            try
            {

                // Stops when no details are loaded or when mycalcul.Count reports none.
                if (LookUpnomenclaturedets == null || mycalcul.Count(LookUpnomenclaturedets) == 0)
                    return;

                // Answering No returns before any context is opened, so nothing changes.
                if ((DXMessageBox.Show("Confirmation", "Voulez vous copier cette formule", MessageBoxButton.YesNo)) == MessageBoxResult.No)
                    return;

                // A positive trial id routes the copy to the trial's detail table; otherwise it
                // goes to the target formula's details.
                if (Myessaiid > 0)
                    using (departmentContext mycontext = new departmentContext())
                    {
                        try
                        {
                            // Delete and inserts share one transaction, so a failure part way
                            // leaves the old detail rows in place.
                            mycontext.Database.BeginTransaction();
                            // If no trial matches, essai is null, the first line's quantity
                            // calculation throws, and the catch rolls back.
                            Model.nomenclatureessai essai = mycontext.nomenclatureessais.Where(x => x.nomenclatureessaiid == Myessaiid).FirstOrDefault();
                            // Existing trial lines are removed first, so the copy replaces them
                            // rather than adding to them.
                            mycontext.Database.ExecuteSqlRaw("delete from nomenclatureessaidets where nomenclatureessaiid={0}", Myessaiid);
                            foreach (Model.nomenclaturedet item in LookUpnomenclaturedets)
                            {
                                // Quantities follow the trial's own quantity and the line's
                                // percentage. For a trial of 200 and 15 percent the quantity is
                                // 30; with a unit price of 1.2345 the cost is 37.035 after
                                // rounding to three decimals.
                                decimal qte = essai.qte * item.pourcentage / 100;
                                mycontext.nomenclatureessaidets.Add(new nomenclatureessaidet
                                {
                                    nomenclatureessaiid = Myessaiid,
                                    produitid = item.produitid,
                                    qte = essai.qte * item.pourcentage / 100,
                                    pourcentage = item.pourcentage,

                                    cout = Math.Round(item.prixu * qte, 3),
                                    prixu = item.prixu,




                                    coutunitaire = item.coutunitaire,
                                    couttheo = item.couttheo,
                                    coutureel = item.coutureel,

                                    phaseproductionid = item.phaseproductionid,
                                    priorite = item.priorite,
                                });
                            }

                            // Inserts are sent inside the open transaction and only become
                            // permanent at the commit that follows.
                            mycontext.SaveChanges();
                            mycontext.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {

                            // The failure is rolled back and passed on to the message below.
                            mycontext.Database.RollbackTransaction();
                            throw;
                        }



                    }
                else
                    using (departmentContext mycontext = new departmentContext())
                    {
                        try
                        {
                            mycontext.Database.BeginTransaction();
                            // Despite the name, this is the target formula; its qte is the batch
                            // size the copied lines are scaled to.
                            Model.nomenclature essai = mycontext.nomenclatures.Where(x => x.nomenclatureid == Mynomenclatureid).FirstOrDefault();
                            mycontext.Database.ExecuteSqlRaw("delete from nomenclaturedets where nomenclatureid={0}", Mynomenclatureid);
                            foreach (Model.nomenclaturedet item in LookUpnomenclaturedets)
                            {
                                // In mixing mode the quantity is percentage-based, as for trials.
                                // Otherwise each line keeps its share of the source batch: 3 out
                                // of a source batch of 10, copied to a target of 50, gives 15. A
                                // source batch of 0 makes the decimal division throw, which rolls
                                // back.
                                decimal qte = mydbinit.isproductionmelange ? essai.qte * item.pourcentage / 100 : item.qte / item.nomenclature.qte * essai.qte;


                                mycontext.nomenclaturedets.Add(new nomenclaturedet
                                {
                                    nomenclatureid = Mynomenclatureid,
                                    produitid = item.produitid,
                                    qte = mydbinit.isproductionmelange ? essai.qte * item.pourcentage / 100 : item.qte / item.nomenclature.qte * essai.qte,

                                    pourcentage = item.pourcentage,
                                    cout = item.cout,
                                    prixu = item.prixu,



                                    coutunitaire = item.coutunitaire,
                                    couttheo = item.couttheo,
                                    coutureel = item.coutureel,
                                    coutreel = item.prixu * qte,
                                    phaseproductionid = item.phaseproductionid,
                                    priorite = item.priorite,

                                });
                            }

                            mycontext.SaveChanges();
                            mycontext.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            mycontext.Database.RollbackTransaction();
                            throw;
                        }



                    }

            }
            catch (Exception r)
            {
                // Any save failure is shown here, and the return skips the parent refresh.
                System.Windows.MessageBox.Show(r.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;

            }




            try
            {




                // The parent is expected to be the formula view model when no trial id is set and
                // the trial view model otherwise; if the cast yields null, the call throws and the
                // catch ignores it.
                if (Myessaiid == 0)
                {

                    (((ISupportParentViewModel)this).ParentViewModel as nomenclatureViewModel).initindex();
                }
                else
                {
                    (((ISupportParentViewModel)this).ParentViewModel as nomenclatureessaiViewModel).initindex();
                }


            }
            catch (Exception)
            {


            }

        }


        /// <summary>
        /// Saving requires a selection, loaded details and Busy being true. Because changing the
        /// selection clears the details, the command stays off until Details has run.
        /// </summary>
        private bool SavenomenclaturedetCanExecute(object o)
        {
            if (MyCurrentItem == null || _LookUpnomenclaturedets == null || !Busy)
            {
                return false;
            }
            return true;
        }

    }

}
