/*
 * Handles the delete button for the sales-document detail grid, removing either one current line
 * or several selected lines through deleteallrowdet or deleterowdet. The handler runs a chain of
 * guards first: accounting-database lock, the document's transfere, acompte and totalqte state,
 * the user's rights, and the current line's qte against qtetrans. Each check can abort with a
 * message. The extra prompts depend on Mytypeid and on the line's docorigine1 or docorigine4
 * values. Any exception is shown to the user, and focucednewrow runs afterwards on every path,
 * including early returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using System.Collections.ObjectModel;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    public partial class framedetvente : UserControl
	{

		/// <summary>
		/// Walks the guards from document level to line level, then splits into a multi-selection
		/// path or a single-row path. Every return still passes through the finally block.
		/// </summary>
		private void btdelete_Click(object sender, RoutedEventArgs e)
		{
            // Failures anywhere, such as an invalid cast of CurrentItem or a null id.Value, land
            // in the catch and are shown as the exception message instead of being raised.
            try
            {
                // When Mytypeid is 3 on an accounting database that does not allow updates, the
                // handler exits silently, with no message shown.
                if (Mytypeid == 3 && mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta)
                {
                   
                    return;
                }

                // CurrentItem is the focused grid row. A null row means nothing is focused, and
                // the handler does nothing.
                var row =(Detailvente) griddet.CurrentItem;
                if (row != null)
                {
                

                    // Types 3 and 6 are exempt from the document-level transfere check. Every
                    // other type refuses deletion once the document is flagged as transferred.
                    if (Mytypeid != 3 && Mytypeid != 6 && Entity.transfere)
                    { 
                        DXMessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }
                 
                    // The user right notupdatedocregle blocks deletion only when the document
                    // already has an acompte and a positive totalqte. With acompte 0, the deletion
                    // goes ahead.
                    if (mydbinit.CurrentUserdroit.notupdatedocregle && Entity.acompte > 0 && Entity.totalqte > 0)
                  
                    {
                        DXMessageBox.Show("Suppression non autorisé,Reglement affecté");
                        return;
                    }

                    // This is a named permission lookup, checked after the document-state guards,
                    // so those guards' messages take precedence.
                    if (!mydbinit.verifdroitbyname("deletedocvente"))
                    {
                        DXMessageBox.Show("Suppression non autorisé");
                        return;
                    }
                   
                    // This tests only the focused row, even when several rows are selected. A
                    // focused line with qte 5 and qtetrans 5 blocks the whole operation.
                    if (row.qte==row.qtetrans)
                    {
                        DXMessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }

                    // Becomes true only after the user confirms a prompt that names the row's
                    // origin document. It is then passed as the third argument of deleterowdet.
                    bool flag = false;
                    List<Detailvente> selecteditms = new List<Detailvente>();
                    {
                        // A single selected item does not count as multi-selection. In that case
                        // the focused row goes through the single-row path.
                        if (griddet.SelectedItems != null && griddet.SelectedItems.Count > 1)
                        {
                            selecteditms = ((object)griddet.SelectedItems as ObservableCollection<object>).Select(x => x as Detailvente).ToList();

                        }
                        if (selecteditms != null && selecteditms.Count > 1)
                        {
                            // For types 2 and 5, a multi-selection is rejected if any selected
                            // line has qte equal to qtetrans.
                            if (Mytypeid == 2)
                            {
                                if (selecteditms.Where(x => x.qte==x.qtetrans).FirstOrDefault() != null)
                                {
                                    DXMessageBox.Show("Suppression impossible ,Ligne BL facturé");
                                    return;

                                }
                            }
                            else if (Mytypeid == 5)
                            {
                                if (selecteditms.Where(x => x.qte == x.qtetrans).FirstOrDefault() != null)
                                {
                                    DXMessageBox.Show("Suppression impossible ,Ligne BR Transferé");
                                    return;

                                }
                            }
                            else if (Mytypeid == 3)
                            {
                                // For type 3, a partial selection of lines sharing an origin
                                // document is refused. The first non-empty docorigine1 in the
                                // selection is taken, and the number of Listedets lines carrying
                                // it must equal the number of selected lines carrying it. Example:
                                // 4 lines from one origin with 3 selected gives 4 versus 3, so
                                // deletion is refused.
                                var query =  selecteditms.Where(x => !string.IsNullOrEmpty(x.docorigine1));
                                if (query != null && query.Count() > 0)
                                {
                                    var doc = query.FirstOrDefault().docorigine1;
                                    var selectbl = Listedets.Where(x => x.docorigine1 == doc);
                                    if (selectbl != null)
                                    {
                                        if (selectbl.Count() != query.Where(x => x.docorigine1 == doc).Count())
                                        {
                                            DXMessageBox.Show("Suppression impossible ,Il faut seletionner tous les  Lignes de meme BL");
                                            return;
                                        }
                                    }
                                }
                              
                                // The same all-or-nothing count is repeated for docorigine4,
                                // checked after docorigine1 has passed.
                                query = selecteditms.Where(x => !string.IsNullOrEmpty(x.docorigine4));
                                if (query != null && query.Count() > 0)
                                {
                                    var doc = query.FirstOrDefault().docorigine4;
                                    var selectbl = Listedets.Where(x => x.docorigine4 == doc);
                                    if (selectbl != null)
                                    {
                                        if (selectbl.Count() != query.Where(x => x.docorigine4 == doc).Count())
                                        {
                                            DXMessageBox.Show("Suppression impossible ,Il faut seletionner tous les  Lignes de meme Ticket");
                                            return;
                                        }
                                    }
                                }


                            }
                            else if (Mytypeid == 6)
                            {
                                // Type 6 applies only the docorigine1 count check.
                                var query = selecteditms.Where(x => !string.IsNullOrEmpty(x.docorigine1));
                                if (query != null && query.Count() > 0)
                                {
                                    var doc = query.FirstOrDefault().docorigine1;
                                    var selectbl = Listedets.Where(x => x.docorigine1 == doc);
                                    if (selectbl != null)
                                    {
                                        if (selectbl.Count() != query.Where(x => x.docorigine1 == doc).Count())
                                        {
                                            DXMessageBox.Show("Suppression impossible ,Il faut seletionner tous les  Lignes de meme BR");
                                            return;
                                        }
                                    }
                                }
                            }

                            // One confirmation covers the whole selection. Answering No leaves
                            // everything untouched.
                            if (DXMessageBox.Show("Confirmation", "Voulez vous supprimer les lignes selectionnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                            {
                                return;
                            }
                            // The selected lines are reduced to their ids, and deleteallrowdet
                            // receives the list in a single call.
                            var listid = selecteditms.Select(x => x.id.Value).ToList();

                            deleteallrowdet(listid);
                        }
                        else
                        {
                          
                            // In the single-row path, type 3 checks docorigine1 first and
                            // docorigine4 only when docorigine1 is empty. A line carrying both is
                            // therefore prompted by its docorigine1 value.
                            if (Mytypeid == 3)
                            {
                                if (!string.IsNullOrEmpty(row.docorigine1))
                                {
                                    if (DXMessageBox.Show("Confirmation", "Voulez vous supprimer tous les articles de BL N° " + row.docorigine1, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                    {
                                        return;

                                    }
                                    flag = true;
                                }
                                else if (!string.IsNullOrEmpty(row.docorigine4))
                                {
                                    if (DXMessageBox.Show("Confirmation", "Voulez vous supprimer tous les articles de TK N° " + row.docorigine4, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                    {
                                        return;

                                    }
                                    flag = true;
                                }
                                else if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return;

                                }
                            }
                            else if (Mytypeid == 6)
                            {
                                if (!string.IsNullOrEmpty(row.docorigine1))
                                {
                                    if (DXMessageBox.Show("Confirmation", "Voulez vous supprimer tous les articles de BR N° " + row.docorigine1, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                    {
                                        return;

                                    }
                                    flag = true;
                                }
                                else if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return;

                                }
                            }
                            else if (Mytypeid == 2)
                            {

                                // For type 2 with a docorigine1, confirming sets flag. Otherwise
                                // the flow continues to the deletion with flag still false.
                                if (!string.IsNullOrEmpty(row.docorigine1))
                                {
                                    if (DXMessageBox.Show("Confirmation", "Voulez vous supprimer tous les articles de Commande N° " + row.docorigine1, MessageBoxButton.YesNo) != MessageBoxResult.No)
                                    {
                                        flag = true;

                                    }
                                }
                                else if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return;

                                }
                            }
                            else if (Mytypeid == 5)
                            { 
                                // Type 5 always gets the generic row-deletion prompt, with no
                                // origin-document handling.
                                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                            {
                                return;

                            }

                            }
                            

                            // With Istaillecouleur on, the handler looks for another line in
                            // Listedets with the same produitid. If one exists and the user
                            // answers Yes, that line's produitid becomes deleterowdet's second
                            // argument; otherwise 0 is passed. The third argument is false in this
                            // branch whatever flag holds.
                            if (mydbinit.Istaillecouleur)
                            {
                                bool istaille = false;
                                var selectedrow = Listedets.Where(x => x.produitid == row.produitid && x.id != row.id).FirstOrDefault();
                                if (selectedrow != null)
                                {
                                    if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                    {
                                        istaille = true;
                                    }
                                }
                                // selectedrow is non-null whenever istaille is true, because
                                // istaille is only set inside the selectedrow != null check.
                                if (istaille)
                                    deleterowdet(row.id.Value,selectedrow.produitid.Value,false);
                                else deleterowdet(row.id.Value, 0, false);



                            }
                            else deleterowdet(row.id.Value, 0, flag);
                           

                        }
                    }
                }
            }
			catch (Exception ex)
			{
                // Only the exception message is displayed, so the caller never sees the failure.
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success, after any early return and after an exception, so grid focus
                // is reset on every path.
                focucednewrow();
            }
		}
    }
}
