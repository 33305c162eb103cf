/*
 * Drives the editable detail grid of a sales document and its product entry row. The view's edit
 * and key handlers gate editing through verifupdatedoc and the document type, and steer cell
 * navigation. A product chosen in the lookup fills a fresh Row0 that addrow0 validates before
 * passing it to addrowdet. Most handlers end by calling focucednewrow. Client and tariff
 * properties raise PropertyChanged so bound controls refresh.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System.Security.Principal;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns an empty string when editing is allowed, otherwise the message of the first
        /// failing check, in the order shown. Any exception during the checks turns into a refusal
        /// message rather than an allowance.
        /// </summary>
        private string verifupdatedoc()
        {
            try
            {
                if (!this.Isedit) { return "Document Vide"; }
                // Type ids 3 and 6 skip the transfere check, so only other types are blocked once
                // the line is transferred.
                if (Mytypeid != 3 && Mytypeid != 6 && Entity.transfere) { return "Modification impossible ,ligne bl facturé"; }
                if (!mydbinit.verifdroitbyname("updatedocvente")) { return "Modification non autorisé"; }
                // The settled-document rule applies only when the user has notupdatedocregle and
                // the document has both a positive acompte and a positive totalqte.
                if (mydbinit.CurrentUserdroit.notupdatedocregle) { if (Entity.acompte > 0 && Entity.totalqte > 0) return "Operation Réfusé,Reglement affecté ! "; }

            }
            catch (Exception)
            {
                return "Modification non autorisé";
            }
            return "";
        }

        private void gridview_RowEditStarting(object sender, DevExpress.Xpf.Grid.RowEditStartingEventArgs e)
        {
            try
            {
                // Cancellations accumulate and never reset e.Cancel to false. verifupdatedoc still
                // runs after an earlier cancel, so its message can appear even when the edit was
                // already refused.
                if (mydbinit.modeaffichedetdocument == 1) { e.Cancel = true; }
                if (Mytypeid == 3)
                {
                    if (MyDataContext.Entity.etatfactureid > 0)
                    {
                        e.Cancel = true;
                    }
                    if (getisdocbl())
                    {
                        e.Cancel = true;
                    }

                }
                var error = verifupdatedoc();
                if (error?.Length > 0)
                {
                    e.Cancel = true;
                    DXMessageBox.Show(error);
                }


            }
            catch (System.Exception)
            {
                throw;
            }
        }

        private void griddet_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                var item = (DevExpress.Xpf.Grid.GridControl)sender;
                DevExpress.Xpf.Grid.ColumnBase lastcolumn;
                int direction = 0;
                // F2 and F4 are marked handled here but still reach the switch, where they leave
                // direction at 0 and return. With Ctrl held, any key is marked handled and only F
                // additionally opens the search.
                if (e.Key == Key.F2)
                {
                    e.Handled = true;
                    Search();
                }
                else if (e.Key == Key.F4)
                {
                    e.Handled = true;
                    editdescription(false);
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    e.Handled = true;
                    if (Keyboard.IsKeyDown(Key.F)) { Search(); }
                }

                switch (e.Key)
                {
                    case Key.Tab:
                        // Shift+Tab moves backward and plain Tab moves forward; Enter and Right
                        // move forward, Left moves backward.
                        direction = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1;
                        break;
                    case Key.Enter:
                        direction = 1;
                        break;
                    case Key.Right:
                        direction = 1;
                        break;
                    case Key.Left:
                        direction = -1;
                        break;
                    case Key.Escape:
                        focucednewrow();
                        return;
                }
                if (direction == 0) { return; }

                // Keeps stepping over cells whose column has TabStop false. The loop also stops
                // when a move leaves the current column unchanged, as at the grid's edge. For
                // example, Tab with the next two columns not tab-stoppable advances three cells.
                do
                {
                    lastcolumn = item.CurrentColumn;
                    if (direction == 1)
                    {
                        item.View.MoveNextCell();
                    }
                    else
                    {
                        item.View.MovePrevCell();
                    }
                } while (!item.CurrentColumn.TabStop && lastcolumn != item.CurrentColumn);
                // Marking the key handled keeps the grid's own handling of Tab, Enter or the arrow
                // keys from moving a second time.
                e.Handled = true;
               
            }
            catch (System.Exception)
            {

            }
        }



        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                focucednewrow();
            }
            catch (Exception)
            {
            }
        }

        private void gridview_RowEditFinished(object sender, DevExpress.Xpf.Grid.RowEditFinishedEventArgs e)
        {
            try
            {
                focucednewrow();
            }
            catch (Exception)
            {
                
            }
        }

        private Galvalia.ViewModels.Detailvente Row0 { get; set; }

        private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // Each lookup change starts a fresh Row0, so values typed for the previous product
                // are dropped. A value of "125" parses to id 125. A null or non-numeric value
                // loads with a null id instead.
                Row0 = new Detailvente();
                if (e.NewValue != null)
                {
                    if (long.TryParse(e.NewValue.ToString(), out var Gotid))
                    {
                        getproduitbyid(Gotid, Row0);
                    }
                    else
                    {
                        getproduitbyid(null, Row0);
                    }
                }
                else
                {
                    getproduitbyid(null, Row0);
                }

                if (Row0 != null)
                {
                    txtreference.EditValue = Row0.reference;
                    txtcode.EditValue = Row0.code;


                }
                else
                {
                    txtreference.EditValue = "";
                    txtcode.EditValue = "";
                }

                // Runs after the reference and code boxes are set, so the spin editors and journal
                // text reflect the newly loaded Row0.
                affectrow0tospinedit();
                settxtjournal();
            }
            catch (System.Exception)
            {
            }


        }

        private void addrow0()
        {
            try
            {
                // For type ids 3 and 6, adding is silently skipped when the database is an
                // accounting one without update permission. No message is shown.
                if (Mytypeid == 3 || Mytypeid == 6) { if (mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta) { return; } }
                var adderr = verifaddindoc();
                if (adderr?.Length > 0)
                {
                    DXMessageBox.Show(adderr);
                    return;
                }
                if (Row0 != null)
                {
                    // The product id is taken from Myproduitid rather than from the lookup's
                    // loaded row, and is required before any quantity or price check.
                    Row0.produitid = Myproduitid;
                    if (!Row0.produitid.HasValue)
                    {
                        DXMessageBox.Show("Veuillez selectionner article");
                        return;
                    }
                    if ( Row0.qte <= 0)
                    {
                        DXMessageBox.Show("Qte non Valide");
                        return;
                    }
                    // A zero or negative price passes when acceptprix0 is set or the selected
                    // product's label contains TESTEUR in any case. For example, prixht 0 with
                    // "Testeur parfum" is accepted.
                    if (Row0.prixht <= 0 && !mydbinit.acceptprix0)
                    {
                        if (SelectedProduct == null || !(SelectedProduct).produitlibelle.ToUpper().Contains("TESTEUR"))
                        {
                            DXMessageBox.Show("Erreur ,Prix 0");
                            return;
                        }

                    }

                    



                    addrowdet(Row0);

                }
                Ancienprodid = Row0.produitid;

            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every exit, including the early returns after a validation message, so
                // focus always returns to the new row.
                focucednewrow();
            }
        }



        public client Selectedclient
        {
            get
            {
                try
                {
                    // Loads the client once, untracked, when an id is set and nothing is cached
                    // yet. A lookup error is swallowed and leaves the value null.
                    if (Myclientid > 0 && _selectedclient == null)
                    {
                        _selectedclient = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                    }


                }
                catch (Exception)
                {
                }
                return _selectedclient;

            }
            set
            {
                // Compares by reference, so assigning the same instance raises no notification.
                if (_selectedclient == value)
                    return;
                _selectedclient = value;
                RaisePropertyChanged("Selectedclient");
            }
        }

        public bool Showtarif1
        {
            get
            {
                return _Showtarif1;
            }
            set
            {
                if ((_Showtarif1 == value))
                    return;

                _Showtarif1 = value;
                RaisePropertyChanged("Showtarif1");
            }
        }

        public bool Showtarif2
        {
            get
            {
                // The getter is always the inverse of Showtarif1, whatever was stored through the
                // setter.
                return !(Showtarif1);
            }
            set
            {
                if ((_Showtarif2 == value))
                    return;
                _Showtarif2 = value;
                RaisePropertyChanged("Showtarif2");
            }
        }

        private bool IsNew { get; set; }


    }
}
