    /*
     * Loads, adds and updates the detail lines of a document shown in the griddet grid, and looks
     * up stock levels and discounts for the products on those lines. Reads go through mycontext
     * without tracking, and remplirgriddet fills Listedets, the grid's source, sorted newest-first
     * by ordre. addrowdet and editrowdet write through a fresh departmentContext and then reload
     * or refresh, and addrowdet relies on that descending order to number new lines.
     * TableView_ValidateRow sends grid edits to editrowdet, and Mytypeid selects which document
     * tables are read or written.
     */
    using DevExpress.Xpf.Editors;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Galvalia.ViewModels;
    using System.Collections.ObjectModel;
    using DevExpress.Xpf.Grid;
    using System.Windows.Controls;
    using System.Data;
    using System.ComponentModel;
    using Galvalia.Model;
    using Microsoft.EntityFrameworkCore;
    using TextBox = System.Windows.Controls.TextBox;
    using CheckBox = System.Windows.Controls.CheckBox;
    using Microsoft.Win32;

    namespace Galvalia.Views
    {
        public partial class framedetachat : UserControl, INotifyPropertyChanged
        {
            public void remplirgriddet()
            {
                try
                {
                    IsLoading = true;
                    // The product lookup is built only once per control. Document types above 9
                    // offer products flagged isachat, and others offer isstock products. When
                    // showartparfrs is on, the type is above 9 and a supplier is set, the list is
                    // further limited to that supplier's products. It is ordered by produitcode.
                    if(_LookUpproduits==null)
                    {
                        LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => ((Mytypeid > 9) ? x.isachat == true : x.isstock == true) && ((mydbinit.showartparfrs == true && Mytypeid > 9 && Myfournisseurid > 0) ? x.fournisseurid == Myfournisseurid : true )).OrderBy(v=>v.produitcode));
                    }
                    // A new document starts with an empty line list. Saved documents load their
                    // lines from the view matching Mytypeid.
                    if (IsNew)
                    {
                        Listedets = new ObservableCollection<Detailvente>();
                    }
                    else
                    {
                        // Type 0 and any type not listed leave Listedets as it was. Each case
                        // sorts by descending ordre, so the first item is the most recent line,
                        // which addrowdet uses to number the next one.
                        switch (Mytypeid)
                        {
                            case 0:
                                break;
                            case 1:
                                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfofc(mycontext.detfcviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                                break;
                            case 2:
                                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfofbl(mycontext.detfblviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                                break;
                            case 3:
                                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfoffacture(mycontext.detffactureviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                                break;
                            case 7:
                                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfobonsortie(mycontext.detbonsortieviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                                break;
                            case 8:
                                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfobonentree(mycontext.detbonentreeviews.AsNoTracking().Where(x => x.documentid == Mydocumentid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
                                break;
                        }
                    }
                    // The grid is rebound to the collection that was just built, so a reload
                    // replaces every row.
                    griddet.ItemsSource = Listedets;
                }
                catch (Exception ex)
                { }
                finally
                {
                    // Any exception ends the load without a message, and the finally block still
                    // clears the loading flag.
                    IsLoading = false;
                }
            }
            public void addrowdet(Detailvente rr)
            {
                try
                {
                    
                    // Without a site, the line is stored against the default site from mydbinit.
                    if (Mysiteid <= 0)
                    {
                        Mysiteid = mydbinit.mysite.siteid;

                    }

                    // Stock mode 1 warns and lets the user go on, and mode 2 refuses the line.
                    // Other modes skip the check. Example: a stock of 10, a quantity of 8 and a
                    // minimum of 5 give 10 − 8 = 2, which is below 5, so the check fires.
                    if (mydbinit.modestockmin == 1)
                    {
                        if (rr.qtestock - rr.qte < rr.qtestockmin)
                        {
                            if (DXMessageBox.Show("Confirmation", "Vous avez atteint le stock min de cet article, Voulez vous continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                return;
                        }
                    }
                    else if (mydbinit.modestockmin == 2)
                    {
                        if (rr.qtestock - rr.qte < rr.qtestockmin)
                        {
                            DXMessageBox.Show(string.Format("Stock non Disponible"));
                            return;
                        }
                    }




                    // Quantities are merged into an existing line only when grouping is on and its
                    // mode is not 2. Only lines that already have an id, meaning saved lines,
                    // count as matches. The match is made on SelectedProduct, not on rr.
                    if (mydbinit.isregroupeqte == true && mydbinit.moderegroupeqte != 2)
                    {
                        if (_Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault() != null)
                        {
                            if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                // Declining reloads the grid and adds nothing.
                                remplirgriddet();
                                return;
                            }
                            else
                            {
                                var p = _Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
                                // The merged line keeps its own prices and discounts, and its
                                // totals are recomputed from the new quantity. Example: quantities
                                // 2 + 3 = 5 at prixht 10 give totalht 50, and with remise 10 and
                                // remise2 5 this gives totalhtnet 50 × 0.9 × 0.95 = 42.75.
                                p.qte = p.qte + rr.qte;
                                p.totalht = p.qte * p.prixht;
                                p.totalhtnet = p.totalht * (1 - p.remise / 100) * (1 - p.remise2 / 100);
                                p.totalttc = p.prixttc * p.qte;
                                p.totalttcnet = p.totalttc * (1 - p.remise/100) * (1 - p.remise2 / 100);
                                p.prixttcnet = p.prixttc * (1 - p.remise / 100) * (1 - p.remise2 / 100);

                                // The merged line is saved as an update, so no new row is
                                // inserted. The grid is then reloaded to show the saved values.
                                editrowdet(p);
                                remplirgriddet();
                                return;
                            }
                        }
                    }

                    // Writes use a short-lived departmentContext that is disposed at the end of
                    // the block, while the reads above use mycontext. An error in the save is
                    // shown here, and the grid is still reloaded afterwards.
                    using (var context = new departmentContext())
                    {
                        try
                        {
                            // VAT is charged on the net amount raised by both taxes. Example:
                            // totalhtnet 100, dc 1, fodec 1 and tva 19 give 100 × 1.02 × 0.19 =
                            // 19.38, with vtaxe1 = 1 and vtaxe2 = 1.
                            var vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                            var vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                            var vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                            // The list is sorted by descending ordre, so its first line has the
                            // highest number. If the highest is 4, the new line gets 5, and an
                            // empty list gives 1.
                            var myd = Listedets.FirstOrDefault();
                            int myordre = 1;
                            if (myd != null)
                            {
                                myordre = myd.ordre + 1;
                            }

                            // Only bon de sortie (7) and bon d'entrée (8) lines are inserted here.
                            // For other types SaveChanges runs with nothing added.
                            switch (Mytypeid)
                            {
                                case 7:
                                    // rr.produitid.Value throws when the product id is null. The
                                    // inner catch then shows that message, and nothing is saved.
                                    context.detbonsorties.Add(new detbonsortie() { bonsortieid = Mydocumentid, produitid = rr.produitid.Value, produit2id = rr.produit2id, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, tva = rr.tva, vtva = vtva, taxe1 = rr.dc, vtaxe1 = vtaxe1, taxe2 = rr.fodec, vtaxe2 = vtaxe2, siteid = Mysiteid, date = Mydocumentdate, description = rr.description, ordre = myordre,prodid=rr.prodid });
                                    break;
                                case 8:
                                    context.detbonentrees.Add(new detbonentree() { bonentreeid = Mydocumentid, produitid = rr.produitid.Value, produit2id = rr.produit2id, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, tva = rr.tva, vtva = vtva, taxe1 = rr.dc, vtaxe1 = vtaxe1, taxe2 = rr.fodec, vtaxe2 = vtaxe2, siteid = Mysiteid, date = Mydocumentdate, description = rr.description, ordre = myordre, prodid = rr.prodid });
                                    break;
                            }
                            context.SaveChanges();
                            
                        }
                        catch (Exception ex) { DXMessageBox.Show(ex.Message); }
                    }
                                      
                    // Reloading picks up the database id of the new line, so a later edit or merge
                    // can find it.
                    remplirgriddet();
                    myrefresh();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
            }



            public void editrowdet(Detailvente rr)
            {
                try
                {
                    // The row is found by both its id and the current document id, so a line from
                    // another document is never updated. When nothing matches, nothing is saved,
                    // but myrefresh still runs.
                    using (var context = new departmentContext())
                    {
                        try
                        {
                            // The tax amounts use the same formula as addrowdet, recomputed from
                            // the edited net total.
                            var vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                            var vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                            var vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                            

                            switch (Mytypeid)
                            {
                                case 7:

                                    var dt7 = context.detbonsorties.Where(x => x.detbonsortieid == rr.id && x.bonsortieid == Mydocumentid).FirstOrDefault();
                                    if (dt7 != null)
                                    {
                                        dt7.vtva = vtva;
                                        dt7.vtaxe1 = vtaxe1;
                                        dt7.vtaxe2 = vtaxe2;
                                        dt7.qte = rr.qte;
                                        dt7.ht = rr.prixht;
                                        dt7.ttc = rr.prixttc;
                                        dt7.totalht = rr.totalht;
                                        dt7.totalhtnet = rr.totalhtnet;
                                        dt7.totalttc = rr.totalttc;
                                        dt7.totalttcnet = rr.totalttcnet;
                                        dt7.ttcnet = rr.prixttcnet;
                                        dt7.remise = rr.remise;
                                        dt7.description = rr.description;
                                        // Marking the entity Modified makes SaveChanges write
                                        // every column, not only the ones changed above.
                                        context.detbonsorties.Attach(dt7);
                                        context.Entry(dt7).State = EntityState.Modified;
                                        context.SaveChanges();
                                    }
                                    break;
                                case 8:
                                    var dt8 = context.detbonentrees.Where(x => x.detbonentreeid == rr.id && x.bonentreeid == Mydocumentid).FirstOrDefault();
                                    if (dt8 != null)
                                    {
                                        dt8.vtva = vtva;
                                        dt8.vtaxe1 = vtaxe1;
                                        dt8.vtaxe2 = vtaxe2;
                                        dt8.qte = rr.qte;
                                        dt8.ht = rr.prixht;
                                        dt8.ttc = rr.prixttc;
                                        dt8.totalht = rr.totalht;
                                        dt8.totalhtnet = rr.totalhtnet;
                                        dt8.totalttc = rr.totalttc;
                                        dt8.totalttcnet = rr.totalttcnet;
                                        dt8.ttcnet = rr.prixttcnet;
                                        dt8.remise = rr.remise;
                                        dt8.description = rr.description;
                                        context.detbonentrees.Attach(dt8);
                                        context.Entry(dt8).State = EntityState.Modified;
                                        context.SaveChanges();
                                    }
                                    break;
                            }
                           

                        }
                        catch (Exception ex) { DXMessageBox.Show(ex.Message); }
                    }
                    myrefresh();
                }
                catch (Exception ex)
                {
                }
            }


            public void myrefresh()
            {
                try
                {
                // Asks the bound data context to refresh itself. Any failure is ignored, so
                // callers never see it.
                MyDataContext.myrefresh();
                }
                catch (Exception ex) { }
            }



            private void btaddrow0Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    // Exceptions from addrow0 are caught here, so the click handler never raises
                    // them.
                    addrow0();
                }
                catch (Exception ex)
                {
                }
            }


           
            private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
            {
                int type = 0;
                Detailvente dtrr = null;
            try
                {
                    try
                    {
                        var myf1 = Keyboard.FocusedElement;
                        var flag = false;


                        // A row is validated only when the focus is in the "action" column or
                        // inside an in-place grid editor. The editor is recognised by the text its
                        // ToString returns.
                        if (gridview.FocusedColumn?.FieldName == "action" || (myf1 != null && myf1.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit"))
                        {
                            flag = true;
                        }

                        if (flag==false)
                        {
                            // In any other case the pending edits are dropped and focus goes back
                            // to the new-item row, so the row is neither validated nor saved.
                            gridview.CancelRowEdit();
                            gridview.CancelRowChanges();
                            focucednewrow();
                            return;
                        }
                    }
                    catch (Exception ex) { }


                    if (e.Row == null)
                    {
                        return;
                    }
                    var Row = (Detailvente)e.Row;
                    dtrr = Row;
                    // Only rows with a quantity above zero are valid. An invalid row keeps type at
                    // 0, so focus stays on it instead of jumping to the new row.
                    e.IsValid = Row.qte>0;
                    if (e.IsValid)
                    {
                        type = 2;                        
                    }
                    else
                    {
                        return;
                    }

                    switch (type)
                    {
                        case 2:
                            editrowdet(dtrr);
                            break;
                    }

                    griddet.RefreshData();
                }


                catch (Exception ex)
                {
                }
                finally
                {
                    // Focus moves back to the new-item row only after a valid row has been sent
                    // for saving.
                    if (type > 0)
                    {
                        focucednewrow();
                    }
                }
            }


            public System.Nullable<long> Myproduitid
            {
                get
                {
                    return _Myproduitid;
                }
                set
                {
                    // The change notice is raised only when the value actually changes, including
                    // changes to or from null.
                    if ((_Myproduitid == value))
                    {
                        return;
                    }
                    _Myproduitid = value;
                    RaisePropertyChanged("Myproduitid");
                }
            }




            public ObservableCollection<produitsview> LookUpproduits
            {
                get
                {
                    return _LookUpproduits;
                }
                set
                {

                    // The comparison is by reference, so assigning a new collection always
                    // notifies the grid, even when its contents are the same.
                    if ((_LookUpproduits == value))
                    {
                        return;
                    }
                    _LookUpproduits = value;
                    RaisePropertyChanged("LookUpproduits");
                }
            }

            private decimal getstockbyid(long id, long? id2 = null)
            {
                try
                {
                    // Looks up the first stock record for the product at the current site. When
                    // id2 is given, the record must also match that secondary product id. The
                    // result adds both quantity columns, so 12 and 3 return 15. No record, or an
                    // error, returns 0.
                    var st = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2!=null ? x.produit2id == id2 :true)).FirstOrDefault();
                    if (st != null)
                    {
                        return st.qtestock + st.qtestock2;
                    }

                }
                catch (Exception ex) { }

                return 0;
            }


            private decimal getremisebyfamille(produitsview prr)
            {
                try
                {
                    // A discount for the client's sub-family takes priority over one for the
                    // family. When neither exists, the result is 0.
                    var tr = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid == Myclientid).FirstOrDefault();
                    if (tr != null)
                    {
                        return tr.remise;
                    }
                    else
                    {
                        tr = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault();
                        if (tr != null)
                        {
                            return tr.remise;
                        }
                    }

                }
                catch (Exception ex) { }
                return 0;
            }



            private decimal Verifremisebyinterval(produitsview SelectedProduct, decimal Myqte)
            {

                try
                {
                    if (SelectedProduct == null)
                    {
                        return 0;
                    }
                    // The first tier whose range from qte1 to qte2 contains the quantity supplies
                    // the discount.
                    var tr = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte && x.qte2 >= Myqte).FirstOrDefault();
                    if (tr != null)
                    {
                        return tr.remise;
                    }
                    else
                    {
                        // When no range contains the quantity, the tier with the highest lower
                        // bound at or below it is used. Example: with tiers 1–10 at 2% and 11–50
                        // at 5%, a quantity of 30 gets 5%, a quantity of 80 also gets 5%, and a
                        // quantity of 0 gets 0.
                        tr = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte).OrderByDescending(x => x.qte1).FirstOrDefault();
                        if (tr != null)
                        {
                            return tr.remise;
                        }
                    }

                }
                catch (Exception ex) { MessageBox.Show(ex.Message + " remise"); }
                // Errors are shown with " remise" appended, and the method then returns no
                // discount.
                return 0;
            }



        }
    }
