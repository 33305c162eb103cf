/*
 * Builds, once per cache cycle, the list of sellable products (isvente true, ismasque false)
 * offered for lookup by this view model, sorted by produitcode. The getter picks one of three
 * sources. In production mode with mandatory nomenclature and Mytypeid 1, it takes products linked
 * to the client's unblocked nomenclature rows. When Showstock is set, it reads stock quantities by
 * raw SQL and left-joins them in memory onto products. Otherwise it uses the shared GetProduitInfo
 * projection. Getter and setter share only the _LookUpproduits cache, and assigning null makes the
 * next read rebuild it.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : DevExpress.Mvvm.ViewModelBase
    {
        #region ItemCollections

        /// <summary>
        /// Bindable lookup list whose contents depend on mydbinit settings, Mytypeid, Myclientid
        /// and Mysiteid as they stand at the first read after the cache is empty; changing those
        /// later has no effect until the property is reset.
        /// </summary>
        public ObservableCollection<Model.produit> LookUpproduits
        {
            // Every path that succeeds stores its result in _LookUpproduits before returning it,
            // so the database is queried only when the cache is empty.
            get
            {
                // Any exception thrown while building the list is caught below and the getter
                // returns null, leaving the cache empty so the next read tries again.
                try
                {
                    // Cache hit: a previously built or assigned collection is returned as is, even
                    // if it is empty.
                    if (this._LookUpproduits != null) return this._LookUpproduits;
                    // The nomenclature path runs only when all three conditions hold. For example,
                    // with production on but cmdprodobligatoire false, control falls through to
                    // the Showstock check instead.
                    if (mydbinit.isproduction && (this.Mytypeid == 1) && mydbinit.cmdprodobligatoire)
                    {
                        // Both sources are untracked queries that stay unexecuted here. They are
                        // combined and run as one database query when the ObservableCollection
                        // constructor enumerates the result.
                        var itemstolistprod = mycontext.produits.AsNoTracking().Where(x => x.isvente == true && x.ismasque == false);
                        // Only nomenclature rows for the current client that are not blocked can
                        // make a product appear.
                        var itemstolistnomenclature = mycontext.nomenclatures.AsNoTracking().Where(x => x.isbloque == false && x.clientid == Myclientid);
                        // The group join followed by "from subpet in gj" without DefaultIfEmpty
                        // behaves as an inner join. A product with no qualifying nomenclature row
                        // is left out, and one with two qualifying rows appears twice.
                        _LookUpproduits = new ObservableCollection<Model.produit>((from prod in itemstolistprod
                                                                                  join stk in itemstolistnomenclature on prod.produitid equals stk.produitid into gj
                                                                                  from subpet in gj
                                                                                  select new Model.produit
                                                                                  {
                                                                                      // The projection copies the product's own fields but
                                                                                      // forces qtestock to 0, since this path reads no
                                                                                      // stock at all.
                                                                                      produitid = prod.produitid,
                                                                                      produitlibelle = prod.produitlibelle,
                                                                                      produitcode = prod.produitcode,
                                                                                      produitlibellecourt = prod.produitlibellecourt,
                                                                                      description = prod.description,
                                                                                      reference = prod.reference,
                                                                                      barcode2 = prod.barcode2,
                                                                                      uniteid = prod.uniteid,
                                                                                      unite = prod.unite,
                                                                                      typeproduitid = prod.typeproduitid,
                                                                                      typeproduit = prod.typeproduit,
                                                                                      ht_achat = prod.ht_achat,
                                                                                      ht_vente = prod.ht_vente,
                                                                                      ht_vente2 = prod.ht_vente2,
                                                                                      tvavente = prod.tvavente,
                                                                                      tvaachat = prod.tvaachat,
                                                                                      fodecachat = prod.fodecachat,
                                                                                      fodecvente = prod.fodecvente,
                                                                                      dcvente = prod.dcvente,
                                                                                      dcachat = prod.dcachat,
                                                                                      ttc_achat = prod.ttc_achat,
                                                                                      ttc_vente = prod.ttc_vente,
                                                                                      ttc_vente2 = prod.ttc_vente2,
                                                                                      fournisseurid = prod.fournisseurid,
                                                                                      fournisseur = prod.fournisseur,
                                                                                      sousfamilleid = prod.sousfamilleid,
                                                                                      sousfamille = prod.sousfamille,
                                                                                      taxefamilleid = prod.taxefamilleid,
                                                                                      taxefamille = prod.taxefamille,
                                                                                      remise_vente = prod.remise_vente,
                                                                                      remise_vente2 = prod.remise_vente2,
                                                                                      remise_achat = prod.remise_achat,
                                                                                      qtestock = 0,
                                                                                      declinaison = prod.declinaison,
                                                                                      pmarge = prod.pmarge,
                                                                                      pmarge2 = prod.pmarge2,
                                                                                      dernachat = prod.dernachat,
                                                                                      cout_revient = prod.cout_revient,
                                                                                      remise_max = prod.remise_max                                                                                      
                                                                                  }).OrderBy(x => x.produitcode));

                    }
                    else if (this.Showstock)
                    {
                        // Filled by the raw SQL reader below and consumed by the in-memory left
                        // joins. If it stays empty, every product ends up with qtestock 0.
                        List<Model.stock> stocks = new List<Model.stock>();
                        // Failures while opening the connection or reading rows are swallowed
                        // here. The list keeps whatever rows were read before the failure, and the
                        // build still continues with those quantities.
                        try
                        {
                            // Reuses the connection behind the EF context so the raw query runs
                            // against the same database as the product queries.
                            var cmd = mycontext.Database.GetDbConnection();
                            // Opens the connection only if it is closed, so an already open
                            // connection is not opened a second time.
                            if (cmd.State.Equals(ConnectionState.Closed))
                                cmd.Open();
                            using (var command = cmd.CreateCommand())
                            {
                                //query des stocks

                                if (mydbinit.showstockglobal)
                                {
                                    // Global mode sums every stock row per product across all
                                    // sites. The LEFT JOIN with coalesce gives 0 to products with
                                    // no stock row, so each sellable product yields exactly one
                                    // row. For example, rows of 3 and 2 for one product give 5.
                                    command.CommandText = "select p.produitid ,coalesce(sum(s.qtestock), 0) as qtestock"+"\r\n"+
                                                          "FROM produits p"+"\r\n"+
                                                          " LEFT OUTER JOIN stocks s ON p.produitid = s.produitid where p.isvente and p.ismasque = false group by p.produitid";
                                }
                                else
                                {
                                    // Site mode returns raw stock rows rather than sums. Because
                                    // the WHERE clause tests s.siteid, products with no stock row
                                    // for the site drop out of the result and later get qtestock 0
                                    // from the in-memory join.
                                    if (mydbinit.Istaillecouleur)
                                    {
                                        // With size/colour handling on, only rows whose produit2id
                                        // is null are kept. A product's quantity then comes from
                                        // its base rows, not from its variant rows.
                                        command.CommandText = "select p.produitid ,s.qtestock as qtestock"+"\r\n" +
                                                         "FROM produits p"+"\r\n"+
                                                          " LEFT OUTER JOIN stocks s ON p.produitid = s.produitid where s.siteid=@siteid and s.produit2id isnull and  p.isvente and p.ismasque = false ";
                                    }
                                    else
                                    {
                                        // Without that filter, every stock row of a product at the
                                        // site is returned. A product with several rows there
                                        // yields several stock entries and therefore several
                                        // lookup entries after the join.
                                        command.CommandText = "select p.produitid ,s.qtestock as qtestock" + "\r\n" +
                                                         "FROM produits p" + "\r\n" +
                                                          " LEFT OUTER JOIN stocks s ON p.produitid = s.produitid where s.siteid=@siteid and  p.isvente and p.ismasque = false ";
                                    }
                                    // The site id is passed as a command parameter, not
                                    // concatenated into the SQL text. Both site-mode query texts
                                    // refer to @siteid.
                                    var siteparam = command.CreateParameter();
                                    siteparam.ParameterName = "@siteid";
                                    siteparam.Value = Mysiteid;
                                    command.Parameters.Add(siteparam);
                                }
                                // Rows are read forward only. Each row must have a long produitid
                                // and a non-null decimal qtestock, or the cast throws and reading
                                // stops in the catch above.
                                using (var reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Only produitid and qtestock are filled on each stock
                                        // object. The join below uses nothing else.
                                        stocks.Add(new Model.stock { produitid = (long)reader["produitid"], qtestock = (decimal)reader["qtestock"] });
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }

                        // With modestockdn 1 the result can be filtered by stock for some document
                        // types, while the other branch never filters but also copies the
                        // promotion fields.
                        if (mydbinit.modestockdn == 1)
                        {
                            // Products are loaded with ToList first, so the join with the
                            // in-memory stocks list runs in LINQ to Objects. DefaultIfEmpty keeps
                            // every product, and a product without a stock entry gets null for a,
                            // which the projection maps to 0.
                            var ressource = (from eventDocument in mycontext.produits.Where(x => x.isvente == true && x.ismasque == false).ToList()
                                             join Details in stocks
                                             on eventDocument.produitid equals Details.produitid into THG
                                             from a in THG.DefaultIfEmpty()
                                             select new Model.produit
                                             {
                                                 produitid = eventDocument.produitid,
                                                 produitlibelle = eventDocument.produitlibelle,
                                                 produitcode = eventDocument.produitcode,
                                                 produitlibellecourt = eventDocument.produitlibellecourt,
                                                 description = eventDocument.description,
                                                 reference = eventDocument.reference,
                                                 barcode2 = eventDocument.barcode2,
                                                 uniteid = eventDocument.uniteid,
                                                 unite = eventDocument.unite,
                                                 typeproduitid = eventDocument.typeproduitid,
                                                 typeproduit = eventDocument.typeproduit,
                                                 ht_achat = eventDocument.ht_achat,
                                                 ht_vente = eventDocument.ht_vente,
                                                 ht_vente2 = eventDocument.ht_vente2,
                                                 tvavente = eventDocument.tvavente,
                                                 tvaachat = eventDocument.tvaachat,
                                                 fodecachat = eventDocument.fodecachat,
                                                 fodecvente = eventDocument.fodecvente,
                                                 dcvente = eventDocument.dcvente,
                                                 dcachat = eventDocument.dcachat,
                                                 ttc_achat = eventDocument.ttc_achat,
                                                 ttc_vente = eventDocument.ttc_vente,
                                                 ttc_vente2 = eventDocument.ttc_vente2,
                                                 fournisseurid = eventDocument.fournisseurid,
                                                 fournisseur = eventDocument.fournisseur,
                                                 sousfamilleid = eventDocument.sousfamilleid,
                                                 sousfamille = eventDocument.sousfamille,
                                                 taxefamilleid = eventDocument.taxefamilleid,
                                                 taxefamille = eventDocument.taxefamille,
                                                 remise_vente = eventDocument.remise_vente,
                                                 remise_vente2 = eventDocument.remise_vente2,
                                                 remise_achat = eventDocument.remise_achat,
                                                 qtestock = (a == null) ? 0 : a.qtestock,
                                                 declinaison = eventDocument.declinaison,
                                                 pmarge = eventDocument.pmarge,
                                                 pmarge2 = eventDocument.pmarge2,
                                                 dernachat = eventDocument.dernachat,
                                                 cout_revient = eventDocument.cout_revient,
                                                 remise_max = eventDocument.remise_max
                                             });                       

                            // For Mytypeid 2 or 3, only products with a positive quantity are
                            // kept. A product at 0 or below, including one with no stock row, is
                            // dropped.
                            if (this.Mytypeid == 2 || this.Mytypeid == 3)
                            {
                                // The ressource query is deferred, so the join and projection run
                                // here. A quantity of 0.5 passes the filter, while 0 or -1 does
                                // not.
                                _LookUpproduits = new ObservableCollection<Model.produit>(ressource.Where(x => x.qtestock > 0 ).OrderBy(x => x.produitcode).ToList());
                            }
                            else
                            {
                                // Other document types list every sellable product, whatever its
                                // quantity.
                                _LookUpproduits = new ObservableCollection<Model.produit>(ressource.OrderBy(x => x.produitcode).ToList());
                            }
                               


                        }
                        else
                        {
                            // Loads all sellable, non-hidden products into memory before joining
                            // them with the stock rows read by SQL.
                            var itemstolistprod = mycontext.produits.Where(x => x.isvente == true && x.ismasque == false).ToList();
                            // Same left join as above, but it also copies promoactif, remiseduau,
                            // datedebutremise and datefinremise, which the modestockdn 1
                            // projection does not carry over. It never filters on quantity.
                            var itemstolist = (from eventDocument in itemstolistprod
                                               join Details in stocks
                                               on eventDocument.produitid equals Details.produitid into THG
                                               from a in THG.DefaultIfEmpty()
                                               select new Model.produit
                                               {
                                                   produitid = eventDocument.produitid,
                                                   produitlibelle = eventDocument.produitlibelle,
                                                   produitcode = eventDocument.produitcode,
                                                   produitlibellecourt = eventDocument.produitlibellecourt,
                                                   description = eventDocument.description,
                                                   reference = eventDocument.reference,
                                                   barcode2 = eventDocument.barcode2,
                                                   uniteid = eventDocument.uniteid,
                                                   unite = eventDocument.unite,
                                                   typeproduitid = eventDocument.typeproduitid,
                                                   typeproduit = eventDocument.typeproduit,
                                                   ht_achat = eventDocument.ht_achat,
                                                   ht_vente = eventDocument.ht_vente,
                                                   ht_vente2 = eventDocument.ht_vente2,
                                                   tvavente = eventDocument.tvavente,
                                                   tvaachat = eventDocument.tvaachat,
                                                   fodecachat = eventDocument.fodecachat,
                                                   fodecvente = eventDocument.fodecvente,
                                                   dcvente = eventDocument.dcvente,
                                                   dcachat = eventDocument.dcachat,
                                                   ttc_achat = eventDocument.ttc_achat,
                                                   ttc_vente = eventDocument.ttc_vente,
                                                   ttc_vente2 = eventDocument.ttc_vente2,
                                                   fournisseurid = eventDocument.fournisseurid,
                                                   fournisseur = eventDocument.fournisseur,
                                                   sousfamilleid = eventDocument.sousfamilleid,
                                                   sousfamille = eventDocument.sousfamille,
                                                   taxefamilleid = eventDocument.taxefamilleid,
                                                   taxefamille = eventDocument.taxefamille,
                                                   remise_vente = eventDocument.remise_vente,
                                                   remise_vente2 = eventDocument.remise_vente2,
                                                   remise_achat = eventDocument.remise_achat,
                                                   qtestock = (a == null) ? 0 : a.qtestock,
                                                   declinaison = eventDocument.declinaison,
                                                   pmarge = eventDocument.pmarge,
                                                   pmarge2 = eventDocument.pmarge2,
                                                   dernachat = eventDocument.dernachat,
                                                   cout_revient = eventDocument.cout_revient,
                                                   promoactif = eventDocument.promoactif,
                                                   remiseduau = eventDocument.remiseduau,
                                                   datedebutremise = eventDocument.datedebutremise,
                                                   datefinremise = eventDocument.datefinremise,
                                                   remise_max = eventDocument.remise_max
                                               }).OrderBy(x => x.produitcode).ToList();
                            // The sorted list is wrapped as is, so duplicates produced by several
                            // stock rows for one product stay in the lookup.
                            _LookUpproduits = new ObservableCollection<Model.produit>(itemstolist);
                        }
                       



                    }
                    else
                    {
                        // Without stock display, the filtered and sorted product query is handed
                        // to GetProduitInfo with the arguments false and 0, and its result is
                        // materialised with ToList.
                        var itemstolist = Model.produit.GetProduitInfo(mycontext.produits.Where(x => x.isvente == true && x.ismasque == false).OrderBy(x => x.produitcode),false,0).ToList();
                        _LookUpproduits = new ObservableCollection<Model.produit>(itemstolist);
                    }

                   

                    // Reached only after one of the branches has assigned the cache, so later
                    // reads take the early return.
                    return this._LookUpproduits;
                }
                catch (Exception ex)
                {

                }
                // Only reached through the catch. Callers binding to this property must tolerate a
                // null list.
                return null;
            }
            // Assigning a collection replaces the cache outright, and the getter then returns it
            // without querying. Assigning null clears the cache and forces a rebuild on the next
            // read.
            set
            {
                this._LookUpproduits = value;
                // Notifies bindings with the property name as a string literal, so renaming the
                // property requires changing this text as well.
                this.RaisePropertyChanged("LookUpproduits");
                
                

            }
        }
        #endregion //プロパティ
    }
}
