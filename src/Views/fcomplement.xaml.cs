/*
 * Edits the extra fields of one stored document, picked by a type number and an id. The
 * constructor fills the editors from the entity on the dynamic view model, loads the
 * payment-modality list from its own database context, and shows rating values for types 2 and 3
 * and the rate field only for type 3. The validate handler opens a second context, loads the row
 * from the set matching the type number, copies the editor values onto it, saves and closes.
 * Changes to a rating editor recompute the average shown in txtvalorisation, guarded by a flag
 * against nested runs.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fcomplement.xaml
    /// </summary>
    public partial class fcomplement : Window
    {
        private dynamic Myviewmodel;
        private int Mytypeid;
        private Int64 Mydocumentid;
        /// <summary>
        /// Reads the starting values from _Myviewmodel.Entity rather than the database, so the
        /// dialog shows what the caller holds in memory; the id and type number are kept for the
        /// later reload and save.
        /// </summary>
        public fcomplement(dynamic _Myviewmodel, int _typeid, Int64 docid)
        {
            try
            {
                InitializeComponent();
                // Setting DataContext to the window lets XAML bindings reach its public
                // properties, such as Mymodaliteid and the lookup lists.
                DataContext = this;
                Myviewmodel = _Myviewmodel;
                
                Mytypeid = _typeid;
                Mydocumentid = docid;

                // Company default rate; for type 3 it is replaced by the document's own rate
                // further down.
                txttauxrs.Value =mydbinit.mysociete.tauxrs;

                mycontext = new departmentContext();

                txtdescription.Text = Myviewmodel.Entity.description;

                Lookupmodalitereglements = mycontext.modalitereglements.ToList();
                // The save handler writes this property back, not txtmodalite.EditValue directly.
                Mymodaliteid = Myviewmodel.Entity.modalitereglementid;

                txtmodalite.ItemsSource = Lookupmodalitereglements;
                txtmodalite.EditValue = Mymodaliteid;
                txtmodalite.ValueMember = "modalitereglementid";
                txtmodalite.DisplayMember = "libelle";

                // Only types 2 and 3 load ratings; for the other types the editors keep their
                // defaults and their save cases never read them.
                if (Mytypeid == 3 || Mytypeid == 2)
                {
                    txtdelai.EditValue = Myviewmodel.Entity.valodelai;
                    txtqte.EditValue = Myviewmodel.Entity.valoqte;
                    txtqlt.EditValue = Myviewmodel.Entity.valoqualite;

                }

                if (Mytypeid == 3)
                {
                    txttauxrs.Value = Myviewmodel.Entity.tauxrs;
                }
                else
                {
                    // Only type 3 saves tauxrs, so the rate label is hidden for every other type.
                    lbtauxrs.Visibility = Visibility.Hidden;
                }
                
            }
            catch (Exception) { }
        }
        private departmentContext mycontext { get; set; }

        public int? Mychauffeurid { get; set; }
        public int? Myvehiculeid { get; set; }
        public int? Mydeviseid { get; set; }
        public int? Mymodaliteid { get; set; }
        public List<agenceb> banques { get; set; }

        public List<devise> Lookupdevises { get; set; }
        public List<vehicule> Lookupvehicules { get; set; }
        public List<employee> Lookupchauffeurs { get; set; }
        public List<modalitereglement> Lookupmodalitereglements { get; set; }

        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dynamic mydoc;
                // A fresh short-lived context, separate from mycontext, so the row is loaded and
                // tracked only for this save and disposed afterwards.
                using (var db = new departmentContext())
                {
                    // Types 3 and 2 also save ratings and the average, type 3 the rate as well; 1,
                    // 0, 5 and 6 save only description and modality. Any other number matches no
                    // case, so nothing is saved but the window still closes.
                    switch (Mytypeid)
                    {
                        case 3:
                            mydoc = db.ffactures.Where(x => x.ffactureid == Mydocumentid).FirstOrDefault();
                            // When no row has this id nothing is written, and the window still
                            // closes without a message.
                            if (mydoc != null)
                            {
                                mydoc.description = txtdescription.Text;
                                mydoc.tauxrs= txttauxrs.Value;

                                mydoc.modalitereglementid = Mymodaliteid;
                                mydoc.valodelai = txtdelai.Value;
                                mydoc.valoqte = txtqte.Value;
                                mydoc.valoqualite = txtqlt.Value;
                                mydoc.valomoyenne = txtvalorisation.Value;

                                // Marking the entry Modified makes SaveChanges update every column
                                // of the row, not just the ones assigned here.
                                db.Entry(mydoc).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                db.SaveChanges();
                            }
                            break;

                        case 2:
                            mydoc = db.fbls.Where(x => x.fblid == Mydocumentid).FirstOrDefault();
                            if (mydoc != null)
                            {
                                mydoc.description = txtdescription.Text;
                                mydoc.modalitereglementid = Mymodaliteid;
                                mydoc.valodelai = txtdelai.Value;
                                mydoc.valoqte = txtqte.Value;
                                mydoc.valoqualite = txtqlt.Value;
                                mydoc.valomoyenne = txtvalorisation.Value;
                                db.Entry(mydoc).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                db.SaveChanges();
                            }
                            break;

                        case 1:
                            mydoc = db.fcommandes.Where(x => x.fcommandeid == Mydocumentid).FirstOrDefault();
                            if (mydoc != null)
                            {
                                mydoc.description = txtdescription.Text;
                                mydoc.modalitereglementid = Mymodaliteid;
                                
                                db.Entry(mydoc).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                db.SaveChanges();
                            }
                            break;

                        case 0:
                            mydoc = db.fdeviss.Where(x => x.fdevisid == Mydocumentid).FirstOrDefault();
                            if (mydoc != null)
                            {
                                mydoc.description = txtdescription.Text;
                                mydoc.modalitereglementid = Mymodaliteid;

                                db.Entry(mydoc).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                db.SaveChanges();
                            }
                            break;

                        case 5:
                            mydoc = db.fbrs.Where(x => x.fbrid == Mydocumentid).FirstOrDefault();
                            if (mydoc != null)
                            {
                                mydoc.description = txtdescription.Text;
                                mydoc.modalitereglementid = Mymodaliteid;

                                db.Entry(mydoc).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                db.SaveChanges();
                            }
                            break;
                        case 6:
                            mydoc = db.favoirs.Where(x => x.favoirid == Mydocumentid).FirstOrDefault();
                            if (mydoc != null)
                            {
                                mydoc.description = txtdescription.Text;
                                mydoc.modalitereglementid = Mymodaliteid;

                                db.Entry(mydoc).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                db.SaveChanges();
                            }
                            break;
                    }
                }
                // Reached only when no exception was thrown; on an exception the message box shows
                // and the window stays open for another try.
                this.Close();
            }
            catch (Exception dc) { DXMessageBox.Show(dc.Message); }
        }
        

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Tab moves focus to the next element in traversal order; setting Handled stops
                // the default Tab handling from moving focus a second time.
                if (e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// True while calculmoyenne is writing txtvalorisation; a call that arrives meanwhile
        /// returns at once instead of recomputing.
        /// </summary>
        private bool currentcalc = false;

        private void calculmoyenne()
        {
            try
            {
                if(currentcalc==true) { return; }
                currentcalc = true;
                // Plain mean of the three ratings, e.g. delay 4, quantity 3, quality 5 gives (4 +
                // 3 + 5) / 3 = 4.
                txtvalorisation.Value = (txtdelai.Value + txtqte.Value + txtqlt.Value) /3;
                currentcalc = false;

            }
            catch (Exception) 
            {
                // Resetting here keeps a failed calculation from leaving the flag true, which
                // would block every later recalculation.
                currentcalc = false;
            }
        }

        private void txtdelai_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // Any change to this editor recomputes the average at once, so the value saved as
                // valomoyenne follows the latest ratings.
                calculmoyenne();

            }
            catch (Exception) { }
        }
    }
}
