/*
 * Deletes detail lines from the document grid and opens a colour-edit window for the current line.
 * The delete handler runs a chain of guards before deleting: the accounting-database lock, the
 * document's transfere flag, documents with payments, the user's right, and fully transferred
 * lines. With more than one row selected, it asks for confirmation and deletes all of them by id.
 * Otherwise it deletes the current row, and may also delete another line of the same product when
 * mydbinit.Istaillecouleur is set. Errors are shown in a message box, and focus returns to the new
 * row after every exit.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
#pragma warning disable CS8618 // Un champ non nullable doit contenir une valeur non nulle lors de la fermeture du constructeur. Envisagez de déclarer le champ comme nullable.
#pragma warning disable CS8602 // Déréférencement d'une éventuelle référence null.

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetachat.xaml
    /// </summary>

    public partial class framedetachat 
    {
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // For type id 3 this returns with no message when isdbcompta is set and
                // autoriserupdatedbcompta is not.
                if (Mytypeid == 3 && mydbinit.isdbcompta && !mydbinit.autoriserupdatedbcompta)
                    return;
                object currenobj = griddet.CurrentItem;
                if (currenobj != null)
                {
                    // Entity.transfere is read only for type ids 1, 2 and 5; for any other type
                    // the && short-circuits to false.
                    dynamic transfere = (Mytypeid == 2 || Mytypeid == 5 || Mytypeid == 1) && Entity.transfere;
                    if (transfere)
                    {
                        DXMessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }

                    if (Mytypeid < 7 && Mytypeid > 0)
                    {
                        // This applies only to type ids 1 to 6, and blocks the delete when the
                        // user's notupdatedocregle right is set and both acompte and totalqte are
                        // above zero.
                        if (mydbinit.CurrentUserdroit.notupdatedocregle && Entity.acompte > 0 && Entity.totalqte > 0)
                        {
                            DXMessageBox.Show("Suppression non autorisé,Reglement affecté");
                            return;
                        }
                    }

                    // The cast comes after the null check; an item of another type throws, and the
                    // catch below shows the message.
                    var row = (ViewModels.Detailvente)currenobj;

                    if (!mydbinit.verifdroitbyname("deletedocvente"))
                    {
                        DXMessageBox.Show("Suppression non autorisé");

                        return;
                    }

                    // A line is refused when qte equals qtetrans; for example, qte 5 with qtetrans
                    // 5 counts as already invoiced.
                    if (row.qte == row.qtetrans)
                    {
                        DXMessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }

                    bool selectedMultiple = false;
                    List<Galvalia.ViewModels.Detailvente> list = new List<Galvalia.ViewModels.Detailvente>();
                    // The grid selection is only read when more than one row is selected; a single
                    // selection falls through to the current-row path.
                    if (griddet.SelectedItems != null && griddet.SelectedItems.Count > 1)
                    {
                        list = (griddet.SelectedItems as ObservableCollection<object>).Select(x => x as ViewModels.Detailvente).ToList();

                    }
                    if (list != null && list.Count > 1)
                    {
                        if (DXMessageBox.Show("Confirmation", "Voulez vous supprimer les lignes selectionnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                            return;


                        // The ids of all selected lines go to deleteallrowdet in one call.
                        var listid = list.Select(x => x.id.Value).ToList();
                        deleteallrowdet(listid);
                    }

                    else
                    {


                        if (mydbinit.Istaillecouleur)
                        {
                            bool supparent = false;
                            // This looks for another line with the same produitid. If the user
                            // confirms, that produitid is passed to deleterowdet as the second
                            // argument; otherwise 0 is passed.
                            var myparentbarcode = Listedets.Where(x => x.produitid == row.produitid && x.id != row.id).FirstOrDefault();
                            if (myparentbarcode != null && DXMessageBox.Show(Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                supparent = true;

                            if (supparent)
                                deleterowdet(row.id.Value, myparentbarcode.produitid.Value, false);
                            else
                                deleterowdet(row.id.Value, 0, false);

                        }

                        else
                            deleterowdet(row.id.Value, 0, selectedMultiple);
                    }

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                // This runs on every exit, including the early returns and caught exceptions.
                focucednewrow();
            }
        }


        private void editdetcolor()
        {
            // Unlike the delete handler, any exception here is swallowed without a message.
            try
            {

                // The editor opens only when Istaillecouleur is set and the grid is not on the
                // new-row position.
                if (mydbinit.Istaillecouleur && !isnewrow())
                {
                    object currenobj = griddet.CurrentItem;
                    if (currenobj != null)
                    {
                        var row = (ViewModels.Detailvente)currenobj;

                        // Every line sharing the current line's produitid and couleurlibelle is
                        // gathered, including the current line, and handed to the window as its
                        // collection.
                        var multip = (from x in Listedets where x.produitid == row.produitid && x.couleurlibelle == row.couleurlibelle select x).ToList();
                        var curprd = (from p in LookUpproduits where p.produitid == row.produitid select p).FirstOrDefault();

                        var Me = new editmultiple(Mydocumentdate, Mytypeid, row.produitid.Value, Mydocumentid, Mytypeid != 7, true, Entity.siteid, null, 0, curprd, true, new ObservableCollection<object>(multip));
                        // The Closed handler is attached before the window is shown, so closing it
                        // reaches Me_Closed.
                        Me.Closed += Me_Closed;
                        Me.iseditcolor = true;
                        mydbinit.Showwindow(Me);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }



        string libclassename { get; set; }
    }
}
