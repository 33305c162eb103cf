/*
 * Builds a journal of sales ticket lines that were sold into negative stock and publishes them as
 * journalproduit rows in detjournalproduits, with quantity totals. The user's choices of sites,
 * families, subfamilies, categories, document types, client, product and date range become
 * filters. Site, date, client and product filters go into the Entity Framework queries, while
 * family, subfamily and category filters are applied afterwards in memory. Ticket lines (typeid 4)
 * are the only rows gathered, and only when ISVENTE is set, tickets aren't ignored by mydbinit and
 * the ticket type is selected or the document filter is left open. A progress dialog in pb spans
 * the work and is closed in the finally block.
 */
using DevExpress.Mvvm;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        /// <summary>
        /// Runs the whole query in one synchronous pass and replaces the current journal contents.
        /// Any exception is caught and shown to the user as a message box instead of being
        /// propagated to the caller.
        /// </summary>
        public void Consulternegatif()
        {
            try
            {
                // A new dialog is created on every call and kept in the field pb, so the catch and
                // finally blocks can reach it and close it.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);

                RaisePropertyChanged("ISOPEN");
                // Each list collects the ids from one multi-select control, and each is later
                // compared to the size of its full source collection. The category list holds
                // nullable ints because categoryid can be null on products.
                List<int> distsiteid = new List<int>();
                List<int> distdocid = new List<int>();
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                List<int?> distcategoryid = new List<int?>();

                // The filter flags start as true and are turned off further down once the
                // selection counts are known.
                bool issite = true;
                if (Selectedsites != null)
                {
                    foreach (site downItem in Selectedsites)
                    {
                        distsiteid.Add(downItem.siteid);
                    }
                }

                bool isfamille = true;
                if (Selectedfamilles != null)
                {
                    foreach (famille downItem in Selectedfamilles)
                    {
                        distfamilleid.Add(downItem.familleid);
                    }
                }

                bool issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (sousfamille downItem in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(downItem.sousfamilleid);
                    }
                }

                bool iscategory = true;
                if (Selectedcategorys != null)
                {
                    foreach (category downItem in Selectedcategorys)
                    {
                        distcategoryid.Add(downItem.categoryid);
                    }
                }

                // An empty selection and a complete selection both mean "no filter". For example,
                // with 5 families loaded, choosing 0 or all 5 disables the family test, while
                // choosing 2 keeps only rows from those 2 families.
                if ((distfamilleid.Count == 0) || (distfamilleid.Count == familles.Count))
                {
                    isfamille = false;
                }

                if ((distsousfamilleid.Count == 0) || (distsousfamilleid.Count == sousfamilles.Count))
                {
                    issousfamille = false;
                }

                if ((distcategoryid.Count == 0) || (distcategoryid.Count == categorys.Count))
                {
                    iscategory = false;
                }

                // Clears the previous results before rebuilding them. The null-conditional
                // operator covers the first run, when no collection exists yet.
                _detjournalproduits?.Clear();

                // Both bounds drop their time of day, and the queries compare against
                // cticketdate.Date. A start at 15:30 becomes midnight of that day, so the first
                // and last days are included in full. A null bound leaves that side of the range
                // open.
                DateTime? datedepart = datedebut;
                if (datedebut != null)
                {
                    datedepart = datedebut.Value.Date;
                }

                DateTime? mydatefin = datefin;
                if (datefin != null)
                {
                    mydatefin = datefin.Value.Date;

                }

                // Follows the same rule as the family flag. When it stays true, the site ids are
                // matched inside the database query rather than in memory.
                if ((distsiteid.Count == 0) || (distsiteid.Count == sites.Count))
                {
                    issite = false;
                }

                // Unlike the other flags, isdoc becomes true when the document-type selection
                // imposes no restriction.
                bool isdoc = false;

                bool isclient = false;
                bool isproduit = false;

                if (SelectedClient != null)
                {
                    isclient = true;
                }


                if (SelectedProduct != null)
                {
                    isproduit = true;
                }

                // Blocks the calling thread for 200 ms before the database work starts.
                Thread.Sleep(200);

                List<journalproduit> mygeneraljournalproduits = new List<journalproduit>();

                // Products are loaded once, untracked, through GetProduitInfo2 and joined in
                // memory. A detail line whose product is missing from this list is dropped by the
                // inner join.
                List<produit> prods = produit.GetProduitInfo2(mycontext.produits.AsNoTracking()).ToList();
                
                List<client> clts = mycontext.clients.AsNoTracking().Select(x => new client()
                {
                    clientid = x.clientid,
                    nom = x.nom
                }).ToList();
                if (ISVENTE)
                {
                    pb.UpdateProgress(30);

                    if (Selectedventes != null)
                    {
                        foreach (TypeDoc downItem in Selectedventes)
                        {
                            distdocid.Add(downItem.docid);
                        }
                    }

                    // If no type is selected, or every type is, all document types count as
                    // wanted.
                    if ((distdocid.Count == 0) || (distdocid.Count == ventes.Count))
                    {
                        isdoc = true;
                    }

                    // Tickets are read when all types are wanted or the type with id 4 is
                    // selected. The rows built below carry typeid 4 for the same reason.
                    bool iscom = isdoc || distdocid.Contains(4);
                    if (!mydbinit.ignoreticket && iscom)
                    {
                        // Loads the ticket headers in the date range, and for the chosen client if
                        // one is set. Their number, date, client and employee feed the journal
                        // rows through the second join.
                        List<cticket> mytickets = cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => true
                                                                                               && (datedepart != null ? x.cticketdate.Date >= datedepart : true)
                                                                                               && (mydatefin != null ? x.cticketdate.Date <= mydatefin : true)
                                                                                               && (isclient ? x.clientid == Myclientid : true))).ToList();
                        // Skips the detail query entirely when no header matched, which leaves the
                        // journal empty for tickets.
                        if (mytickets.Any())
                        {
                            // Keeps only non-return lines flagged stocknegatif. The date and
                            // client conditions are applied again through the cticket navigation,
                            // so the details match the header set. The site and product filters
                            // exist only here.
                            List<detcticket> detailtickets = mycontext.detctickets.AsNoTracking().Where(x => true
                                                                                                             && x.retour == false
                                                                                                             && x.stocknegatif == true
                                                                                                             && (isproduit ? x.produitid == Myproduitid : true)
                                                                                                             && (datedepart != null ? x.cticket.cticketdate.Date >= datedepart : true)
                                                                                                             && (mydatefin != null ? x.cticket.cticketdate.Date <= mydatefin : true)
                                                                                                             && (issite ? distsiteid.Contains(x.siteid) : true)
                                                                                                             && (isclient ? x.cticket.clientid == Myclientid : true)).ToList();
                           

                                // Grouped mode collapses each product to one row. Quantities and
                                // amounts are summed, and every other field is taken from the
                                // product's first joined line. For example, two lines of the same
                                // product with qte 2 and 3 give one row with qte2 5, showing the
                                // first line's ticket number, date and site. The
                                // ToList().AsQueryable() step makes the grouping run over the
                                // in-memory list.
                                if (isregroupe)
                                { List<journalproduit> tickets = detailtickets.Join(prods,
                                      l1 => l1.produitid,
                                      l2 => l2.produitid,
                                      (l1, l2) => new { l1, l2 }).Join(mytickets,
                                      a => a.l1.cticketid,
                                      l3 => l3.cticketid,
                                      (a, l3) => new journalproduit
                                      {
                                          produitid = a.l1.produitid,
                                          produit = a.l2,
                                          docnumero = l3.cticketnumero,
                                          description = a.l1.description,
                                          docid = l3.cticketid,
                                          detid = a.l1.detcticketid,
                                         
                                          clientid = l3.clientid,
                                          familleid = a.l2.familleid,
                                          sousfamilleid = a.l2.sousfamilleid,
                                          categoryid = a.l2.categoryid,
                                          qte2 = a.l1.qte,
                                          qtetrans = a.l1.qtetrans,
                                          transfere = (a.l1.qte == a.l1.qtetrans) ? true : false,
                                          totalht = a.l1.totalht,
                                          ht = a.l1.ht,
                                          ttc = a.l1.ttc,
                                          remise = a.l1.remise,
                                          totalhtnet = a.l1.totalhtnet,
                                          totalttc = a.l1.totalttcnet,
                                          tva = a.l1.vtva,
                                          siteid = a.l1.siteid,
                                          sitelibelle = sites.Where(x => x.siteid == a.l1.siteid).FirstOrDefault().libelle,
                                          date = l3.cticketdate,
                                          totalttcnet = a.l1.totalttcnet,
                                          typeid = 4,
                                          doclibelle = "Ticket",
                                          doctype = "Vente",
                                          tiers = l3.client.nom,
                                      }).ToList().AsQueryable().GroupBy(x => x.produitid).Select(x => new journalproduit
                                      {
                                          produitid = x.Key,
                                          produit = x.Select(j => j.produit).FirstOrDefault(),
                                          ht = x.Select(j => j.ht).FirstOrDefault(),
                                          qte2 = x.Sum(j => j.qte2),
                                          totalttc = x.Sum(j => j.totalttc),
                                          totalhtnet = x.Sum(j => j.totalhtnet),
                                          qtetrans = x.Sum(j => j.qtetrans),
                                          totalht = x.Sum(j => j.totalht),
                                        
                                          ttc = x.Select(j => j.ttc).FirstOrDefault(),
                                          tva = x.Select(j => j.tva).FirstOrDefault(),
                                        
                                          typeid = x.Select(j => j.typeid).FirstOrDefault(),
                                          clientid = x.Select(j => j.clientid).FirstOrDefault(),
                                          siteid = x.Select(j => j.siteid).FirstOrDefault(),
                                          sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(),
                                          familleid = x.Select(j => j.familleid).FirstOrDefault(),
                                          sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                                          categoryid = x.Select(j => j.categoryid).FirstOrDefault(),                                        
                                          docid = x.Select(j => j.docid).FirstOrDefault(),
                                          docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                                          date = x.Select(j => j.date).FirstOrDefault(),
                                          doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                                          doctype = x.Select(j => j.doctype).FirstOrDefault()
                                      }).ToList();


                                    mygeneraljournalproduits.AddRange(tickets);
                            }
                                else
                                {
                                    // Detail mode keeps one row per ticket line and adds the
                                    // variant, size, colour and salesperson. Size and colour are
                                    // null when the line has no produit2, and commercial is empty
                                    // when the ticket has no employee. The join is deferred and is
                                    // only enumerated by the AddRange below.
                                    var tickets = detailtickets.Join(prods,
                                       l1 => l1.produitid,
                                       l2 => l2.produitid,
                                       (l1, l2) => new { l1, l2 }).Join(mytickets,
                                       a => a.l1.cticketid,
                                       l3 => l3.cticketid,
                                       (a, l3) => new journalproduit
                                       {
                                           produitid = a.l1.produitid,
                                           produit = a.l2,
                                           docnumero = l3.cticketnumero,
                                           description = a.l1.description,
                                           docid = l3.cticketid,
                                           detid = a.l1.detcticketid,
                                          
                                           clientid = l3.clientid,
                                           familleid = a.l2.familleid,
                                           sousfamilleid = a.l2.sousfamilleid,
                                           categoryid = a.l2.categoryid,
                                           qte2 = a.l1.qte,
                                           qtetrans = a.l1.qtetrans,
                                           transfere = (a.l1.qte == a.l1.qtetrans) ? true : false,
                                           totalht = a.l1.totalht,
                                           ht = a.l1.ht,
                                           ttc = a.l1.ttc,
                                           remise = a.l1.remise,
                                           totalhtnet = a.l1.totalhtnet,
                                           totalttc = a.l1.totalttcnet,
                                           tva = a.l1.vtva,
                                           siteid = a.l1.siteid,
                                           sitelibelle = sites.Where(x => x.siteid == a.l1.siteid).FirstOrDefault().libelle,
                                           date = l3.cticketdate,
                                           totalttcnet = a.l1.totalttcnet,
                                           typeid = 4,
                                           doclibelle = "Ticket",
                                           doctype = "Vente",
                                           tiers = l3.client.nom,
                                           produit2id = a.l1.produit2id,
                                           produit2 = a.l1.produit2,
                                           Taille = a.l1.produit2 != null ? a.l1.produit2.taille.taillelibelle : null,
                                           Couleur = a.l1.produit2 != null ? a.l1.produit2.couleur.couleurlibelle : null,
                                           commercial = l3.employee != null ? l3.employee.name : "",

                                           
                                       });

                                    mygeneraljournalproduits.AddRange(tickets);

                                }
                            }
                        }
                        // The progress bar advances to these fixed steps whether or not any
                        // tickets were read.
                        pb.UpdateProgress(40);

                        pb.UpdateProgress(70);

                    }

              
                // These filters run only when at least one of the three narrows the selection.
                // Otherwise the collected rows are used as they are.
                if (isfamille || issousfamille || iscategory)
                {
                    // The nested tests act as a logical AND, and a disabled dimension always
                    // passes. A row survives only if it matches every active filter.
                    var good = mygeneraljournalproduits.Where(x =>
                    {
                        if (isfamille ? distfamilleid.Contains(x.familleid) : true)
                        {
                            if (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)
                            {
                                if (iscategory ? distcategoryid.Contains(x.categoryid) : true)
                                {
                                    return true;
                                }
                            }
                        }

                        return false;
                    });

                    // Rows are ordered by date, then by document type, so entries from the same
                    // day stay together.
                    _detjournalproduits = new ObservableCollection<journalproduit>(from xx in good
                    orderby xx.date, xx.typeid
                    select xx);
                }
                else
                {
                    _detjournalproduits = new ObservableCollection<journalproduit>(from xx in mygeneraljournalproduits 
                 orderby xx.date, xx.typeid
                 select xx);

                }

                // The backing field is assigned directly, so the bound view is notified by name
                // here.
                RaisePropertyChanged("detjournalproduits");

                
                // The totals are read through the detjournalproduits property, after the
                // collection has been replaced. Mytotstock sums qte, while Mytotstocksortie sums
                // qte2, which holds the sold quantity of each row.
                Mytotstock = detjournalproduits.Sum(x => x.qte);
                RaisePropertyChanged("Mytotstock");
                Mytotstocksortie = detjournalproduits.Sum(x => x.qte2);
                RaisePropertyChanged("Mytotstocksortie");
                // The remainder is the difference of the two totals computed just above. For
                // example, totals of 10 and 4 give 6.
                Mytotreste = Mytotstock - Mytotstocksortie;
                RaisePropertyChanged("Mytotreste");
            }
            catch (Exception x)
            {
                // The dialog is closed before the message box so it doesn't stay open behind the
                // error.
                if (pb != null)
                {
                    pb.Close();
                }

                System.Windows.MessageBox.Show(x.Message);
            }
            finally
            {
                // Runs on success and after the catch block, so the dialog closes however the
                // method ends.
                if (pb != null)
                {
                    pb.Close();
                }

            }
        }

    }
}
