/*
 * Manages the detail-line grid of a purchase document. Before a row is edited, permission and
 * document-state checks run through verifupdatedoc and may cancel the edit. Keyboard handling
 * moves between grid cells, skipping columns that are not tab stops. Picking a product builds a
 * fresh pending line, Row0, which addrow0 validates and appends. The grid is then refocused on its
 * new-row through focucednewrow.
 */
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Services;
using Galvalia.ViewModels;
using MimeKit;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetachat.xaml
    /// </summary>
    public partial class framedetachat : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns an empty string when the line may be modified, otherwise a message to show. The
        /// checks run in a fixed order. A document that is not in edit mode is refused first. A
        /// type id above 6 only needs the "updatedocachat" right. Type ids 0 to 2 are also refused
        /// when the entity is transferred. Type ids 3 to 6 skip that transfer check. Any exception
        /// is reported as a refusal.
        /// </summary>
        private string verifupdatedoc()
        {
            try
            {
                if (!Isedit) return "Document Vide";
                if (Mytypeid > 6)
                {
                    if (!mydbinit.verifdroitbyname("updatedocachat"))
                        return "Modification non autorisé";
                    return ("");
                }
                else
                {
                    if (Mytypeid < 3 && Entity.transfere)
                        return "Modification impossible ,ligne bl facturé";
                }
                if (!mydbinit.verifdroitbyname("updatedocachat"))
                    return "Modification non autorisé";


                // Example: a user with notupdatedocregle set, on a document with acompte 50 and
                // totalqte 2, is refused. The same document with totalqte 0 passes.
                if (mydbinit.CurrentUserdroit.notupdatedocregle == true
                   && ((Entity.acompte) > 0)
                   && Entity.totalqte > 0) return "Operation Réfusé,Reglement affecté ! ";


                return ("");
            }
            catch (Exception ex)
            {
                return "Modification non autorisé";
            }


        }
        #region event
        private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {
            try
            {
                // Display mode 1 makes the grid read-only. Execution still continues, so the
                // message from verifupdatedoc can still appear after the edit is cancelled.
                if (mydbinit.modeaffichedetdocument == 1)
                    e.Cancel = true;

                // For type 3, an invoice state above 1 blocks editing, and so does the
                // bon-de-sortie condition.
                if (Mytypeid == 3)
                {
                    if (MyDataContext.Entity.etatfactureid > 1) e.Cancel = true;
                    if (getisdobonsortie()) e.Cancel = true;


                }
                var verif = verifupdatedoc();
                if (verif != null && verif.Length > 0)
                {
                    e.Cancel = true;
                    DXMessageBox.Show(verif);
                }


            }
            catch (Exception)
            {

                throw;
            }
        }
        private void griddet_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                GridControl gridControl = (GridControl)sender;
                ColumnBase currentItem;
                int columnIndexIncrement = 0;
                if (e.Key == Key.F2)
                {
                    e.Handled = true;
                    Search();

                }
                else if (e.Key == Key.F4) { e.Handled = true; editdescription(false); }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    e.Handled = true;

                    if (Keyboard.IsKeyDown(Key.F))
                    {
                        Search();
                    }
                   
                }

                switch (e.Key)
                {
                    case Key.Tab:
                        columnIndexIncrement = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1;
                        break;
                    case Key.Enter:
                        columnIndexIncrement = 1;
                        break;
                    case Key.Right:
                        columnIndexIncrement = 1;
                        break;
                    case Key.Left:
                        columnIndexIncrement = -1;
                        break;
                    // Escape abandons navigation and returns to the new-row, so the loop below is
                    // skipped.
                    case Key.Escape: focucednewrow(); return;

                }
                if (columnIndexIncrement == 0) return;

                // Keeps stepping while the reached column is not a tab stop. It stops when a move
                // leaves the current column unchanged, which prevents an endless loop at the grid
                // edge.
                do
                {
                    currentItem = gridControl.CurrentColumn;
                    if (columnIndexIncrement == 1) gridControl.View.MoveNextCell(); else gridControl.View.MovePrevCell();
                } while (!gridControl.CurrentColumn.TabStop && currentItem != gridControl.CurrentColumn);
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void buttonsave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                focucednewrow();
            }
            catch (Exception)
            {
            }
        }
        private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
        {
            try
            {

                focucednewrow();


            }
            catch (Exception)
            {
            }
        }
        #endregion


        #region rowaffect
        /// <summary>
        /// Pending line filled from the product lookup. It is only added to the document when
        /// addrow0 accepts it.
        /// </summary>
        private Detailvente Row0 { get; set; }

        private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // A new instance on each change, so values from the previous product never carry
                // over.
                Row0 = new Detailvente();


                long id;
                if (e.NewValue != null)
                {
                    // A value that is not a number, or a null value, both look up a null id.
                    if (long.TryParse(e.NewValue.ToString(), out id))
                    {
                        getproduitbyid(id, Row0);
                    }
                    else
                    {
                        long? DN = null;
                        getproduitbyid(DN, Row0);
                    }
                }
                else
                {
                    long? DN = null;


                    getproduitbyid(DN, Row0);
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

                // The quantity editors and the journal text are refreshed from Row0 after the
                // reference and code boxes.
                affectrow0tospinedit();
                settxtjournal();

            }
            catch (Exception)
            {
            }
        }


        private void addrow0()
        {
            try
            {

                // Type 3 documents cannot be added to in an accounting database unless updating
                // that database is allowed.
                if (Mytypeid == 3 && mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta)
                {
                    return;
                }
                    string verif = verifaddindoc();
                if (verif != null && verif.Length > 0)
                {
                    DXMessageBox.Show(verif);
                    return;
                }
                if (Row0 != null)
                {
                    // The product id is taken from Myproduitid rather than from the lookup result.
                    Row0.produitid = Myproduitid;
                    if (!Row0.produitid.HasValue) { DXMessageBox.Show("Veuillez selectionner article"); return; }
                    if (Row0.qte <= 0) { DXMessageBox.Show("Qte non Valide"); return; }
                    // Example: a price of 0 is refused unless acceptprix0 is set. A negative price
                    // is refused in every case.
                    if (Row0.prixht <= 0 && !mydbinit.acceptprix0) { DXMessageBox.Show("Erreur ,Prix 0"); return; }
                    addrowdet(Row0);

                }
                // Only reached when no validation check returned early.
                Ancienprodid = Row0.produitid;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
              // Runs after every outcome, including early returns and exceptions, so focus always
              // returns to the new-row.
              focucednewrow() ;
            }

        }
        #endregion
        public Model.client Selectedclient
        {
            get { return _selectedclient; }
            set
            {
                // Change notification is raised only when a different value is assigned.
                if (_selectedclient == value)
                {
                    return;
                }

                _selectedclient = value;


                RaisePropertyChanged("Selectedclient");
            }
        }
        private bool IsNew { get; set; }
    }
}
