/*
 * Saves the line being edited on a document into the detail table that matches the document's
 * type, then refreshes the line grid and the parent view model. The type code Mytypeid drives both
 * switches: ExecuteSavedet uses it to pick the detail entity and its foreign-key column, and
 * Refreshparent uses it to pick which parent view model gets refreshed. Columns are written by
 * reflection, so a detail type that lacks a column simply skips it. LookUpproduits builds the
 * product pick list on first read and caches it afterwards. When Showstock is set, that list is
 * joined with stock quantities read by raw SQL, either for the current site or summed over all
 * sites.
 */
using Dapper;
using DevExpress.Mvvm;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Authentication;
using System.Text.Json;
using System.Windows;
using static Dapper.SqlMapper;
namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
        /// <summary>
        /// Document type code read by both switches below. Codes 12 to 18 are above 9, which the
        /// product filters treat as purchase documents. Codes 7, 8 and 9 select items flagged
        /// isstock instead.
        /// </summary>
        public int Mytypeid { get; set; }
        public int Mysiteid { get; set; }
        /// <summary>
        /// Restricts the pick list to one supplier's products, but only when showartparfrs is on
        /// and Mytypeid is above 9.
        /// </summary>
        public long? Myfournisseurid { get; set; }

        /// <summary>
        /// Refreshes the grid and then the parent. The parent is found through
        /// ISupportParentViewModel and cast to the view model class that matches Mytypeid.
        /// </summary>
        private void Refreshparent()
        {
            // Any exception is swallowed, so a failed parent refresh never reaches the save
            // command that called this.
            try
            {
                // Refills the line grid first, so the lines stay current even when the parent call
                // below throws.
                remplir_griddet();
                // For example, 16 casts the parent to ffactureViewModel. If the parent is of
                // another class, the as cast yields null and the call throws into the empty catch.
                // Any other code refreshes only the grid.
                switch (Mytypeid)
                {
                    case 12:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as fdevisViewModel).myrefresh();
                        break;
                    case 13:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as fcommandeViewModel).myrefresh();
                        break;
                    case 15:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as fblViewModel).myrefresh();
                        break;
                    case 16:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as ffactureViewModel).myrefresh();
                        break;
                    case 17:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as fbrViewModel).myrefresh();
                        break;
                    case 18:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as favoirViewModel).myrefresh();
                        break;
                    case 7:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as bonsortieViewModel).myrefresh();
                        break;
                    case 8:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as bonentreeViewModel).myrefresh();
                        break;
                    case 9:
                        ((dynamic)((ISupportParentViewModel)this).ParentViewModel as bontransfertViewModel).myrefresh();
                        break;



                }

            }
            catch (Exception)
            {

            }


        }
        /// <summary>
        /// Saves the line being edited into the detail table of the document type (Mytypeid:
        /// 12 quote, 13 order, 15 delivery note, 16 invoice, 17 return, 18 credit note, 7 exit
        /// voucher, 8 entry voucher, 9 transfer): a new line (ISADD) is added to the document
        /// Mydocumentid after its last line, an existing one is read back by its key and updated,
        /// with the fields the form shows. The lines and the parent document are then refreshed
        /// and a new line starts.
        /// </summary>
        private void ExecuteSavedet(object o)
        {
            try
            {
                // Checked here as well as in SavedetCanExecute, because that method only requires
                // a product when ISARTICLE is set.
                if (SelectedProduct == null)
                {
                    DXMessageBox.Show("Article obligatoire");
                    return;
                }
                Type dettype;
                string docfield;
                // Each document type maps to its detail entity and to the column holding the
                // parent document's id. An unknown code returns without saving or refreshing.
                switch (Mytypeid)
                {
                    case 12: dettype = typeof(detfdevis); docfield = "fdevisid"; break;
                    case 13: dettype = typeof(detfc); docfield = "fcommandeid"; break;
                    case 15: dettype = typeof(detfbl); docfield = "fblid"; break;
                    case 16: dettype = typeof(detffacture); docfield = "ffactureid"; break;
                    case 17: dettype = typeof(detfbr); docfield = "fbrid"; break;
                    case 18: dettype = typeof(detfavoir); docfield = "favoirid"; break;
                    case 7: dettype = typeof(detbonsortie); docfield = "bonsortieid"; break;
                    case 8: dettype = typeof(detbonentree); docfield = "bonentreeid"; break;
                    case 9: dettype = typeof(detbontransfert); docfield = "bontransfertid"; break;
                    default: return;
                }
                // Sets a column by name when the line type has it; nullable columns take the
                // plain value, and a column the type lacks is skipped.
                void setdet(object row, string name, object value)
                {
                    // Looks up a public property by exact name. A missing or read-only property
                    // makes the call a no-op, not an error.
                    var prop = row.GetType().GetProperty(name);
                    if (prop == null || !prop.CanWrite) return;
                    var target = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    // Converts to the underlying type, so an int such as Mysiteid stored into a
                    // long? column arrives as a long. A null value is written as null without
                    // conversion.
                    prop.SetValue(row, value == null ? null : Convert.ChangeType(value, target), null);
                }
                using (var context = new departmentContext())
                {
                    object row;
                    // A line counts as new in add mode or when no grid line is selected. Otherwise
                    // the selected line is reloaded and overwritten.
                    if (ISADD || Selecteddet == null)
                    {
                        row = Activator.CreateInstance(dettype);
                        setdet(row, docfield, Mydocumentid);
                        setdet(row, "siteid", Mysiteid);
                        // A transfer line also records the receiving site (site2id of the slip).
                        setdet(row, "siterecepteurid", Mysite2id);
                        setdet(row, "date", Mydate);
                        // The new line goes after the last one of the document.
                        int ordre = Listedets == null || Listedets.Count == 0 ? 1 : (int)Listedets.Max(x => getmyvalue(x, "ordre")) + 1;
                        setdet(row, "ordre", ordre);
                        // Only marks the row for insertion. Nothing reaches the database before
                        // SaveChanges.
                        context.Add(row);
                    }
                    else
                    {
                        // The key property is named after the detail type plus "id", so
                        // detffacture reads detffactureid from Selecteddet. A line deleted
                        // meanwhile makes Find return null, and the method returns without
                        // refreshing.
                        row = context.Find(dettype, dettype.GetProperty(dettype.Name + "id").GetValue((object)Selecteddet));
                        if (row == null)
                            return;
                    }
                    // From here on, new and existing lines get the same fields from the form.
                    // Columns a detail type lacks are skipped, so one list serves all nine tables.
                    setdet(row, "produitid", SelectedProduct.produitid);
                    setdet(row, "taxefamilleid", SelectedProduct.taxefamilleid);
                    setdet(row, "qte", Myqte);
                    setdet(row, "ht", Myht);
                    setdet(row, "ttc", Myttc);
                    setdet(row, "totalht", Mybrutht);
                    setdet(row, "totalhtnet", Mynetht);
                    // Unlike its neighbours, this total is computed here rather than taken from a
                    // form property. For example, Myttc 12.5 and Myqte 4 give 50.
                    setdet(row, "totalttc", Myttc * Myqte);
                    setdet(row, "totalttcnet", Mynetttc);
                    setdet(row, "remise", Myremise);
                    setdet(row, "tva", Mytauxtva);
                    setdet(row, "vtva", Myvtva);
                    setdet(row, "taxe1", Mytauxdc);
                    setdet(row, "vtaxe1", Myvdc);
                    setdet(row, "taxe2", Mytauxfodec);
                    setdet(row, "vtaxe2", Myvfodec);
                    setdet(row, "description", Mydescription);
                    setdet(row, "dlc", dlc);
                    setdet(row, "dateproduction", dateproduction);
                    setdet(row, "lot", Mylot);
                    // The insert or update is committed in one call. A failure skips the refreshes
                    // below and is shown by the catch.
                    context.SaveChanges();
                }
                // As after a delete, the stock shown in the product list follows the saved line.
                if (Showstock && Myproduitid > 0 && LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault() != null)
                    LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault().qtestock = getstock(Myproduitid, null);
                // The grid and the parent are refreshed before the editor is cleared.
                Refreshparent();
                // Clearing the current item is what the summary calls starting a new line.
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                // The inner exception is shown when there is one, so a wrapped database error
                // displays its own message instead of the wrapper's.
                DXMessageBox.Show((ex.InnerException ?? ex).Message);
            }
        }
        private bool SavedetCanExecute(object o)
        {
            // && binds before ||, so saving is disabled in three cases. The first is ISARTICLE
            // with no product. The second is ISNEWARTICLE missing a label, a code or a tax family.
            // The third is any quantity of zero or less, whatever the other flags.
            if (ISARTICLE && SelectedProduct == null || (ISNEWARTICLE && (string.IsNullOrEmpty(Mylibelleimport) || string.IsNullOrEmpty(Mycode) || Mytaxefamille == null)) || Myqte <= 0m)
            {
                return false;
            }

            return true;
        }
        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    // Built once and cached. Only the setter, or a failed build that leaves the
                    // field null, causes the next read to rebuild it.
                    if (_LookUpproduits != null)
                    {
                        return _LookUpproduits;
                    }

                    if (Showstock)
                    {
                        List<stock> mylst = new List<stock>();
                        try
                        {
                            // Runs on the context's own connection and opens it if it is closed.
                            // The connection is not closed here afterwards.
                            DbConnection? sqlConnection1 = mycontext.Database.GetDbConnection();
                            if (sqlConnection1.State.Equals(System.Data.ConnectionState.Closed))
                            { sqlConnection1.Open(); }
                            using (var cmd = sqlConnection1.CreateCommand())
                            {



                                // Global mode sums all sites into one row per product, and
                                // coalesce turns a product with no stock rows into 0.
                                if (mydbinit.showstockglobal)
                                {
                                    cmd.CommandText = "select p.produitid ,coalesce(sum(s.qtestock), 0) as qtestock\r\nFROM produits p\r\n LEFT OUTER JOIN stocks s ON p.produitid = s.produitid where p.isachat and p.ismasque = false group by p.produitid";
                                }
                                else if (mydbinit.Istaillecouleur)
                                {
                                    // Keeps only stock rows whose produit2id is null for the site.
                                    // The filter on s.siteid drops products with no stock row at
                                    // that site, and the later join gives those products 0.
                                    cmd.CommandText = "select p.produitid ,s.qtestock as qtestock\r\nFROM produits p\r\n LEFT OUTER JOIN stocks s ON p.produitid = s.produitid where s.siteid=@siteid and s.produit2id isnull and  p.isachat and p.ismasque = false ";
                                    var siteParameter = cmd.CreateParameter();
                                    siteParameter.ParameterName = "@siteid";
                                    siteParameter.Value = Mysiteid;
                                    cmd.Parameters.Add(siteParameter);
                                }
                                else
                                {
                                    // Unlike the branch above, this query does not filter on
                                    // produit2id. A product with several stock rows at the site
                                    // yields several rows here.
                                    cmd.CommandText = "select p.produitid ,s.qtestock as qtestock\r\nFROM produits p\r\n LEFT OUTER JOIN stocks s ON p.produitid = s.produitid where s.siteid=@siteid and  p.isachat and p.ismasque = false ";
                                    var siteParameter = cmd.CreateParameter();
                                    siteParameter.ParameterName = "@siteid";
                                    siteParameter.Value = Mysiteid;
                                    cmd.Parameters.Add(siteParameter);
                                }

                                using (var dataReader = cmd.ExecuteReader())
                                {
                                    while (dataReader.Read())
                                    {
                                        // Both casts assume non-null values of these exact types.
                                        // A read failure ends the loop in the empty catch, keeping
                                        // only the rows read so far.
                                        mylst.Add(new stock
                                        {
                                            produitid = (long)dataReader["produitid"],
                                            qtestock = (decimal)dataReader["qtestock"]
                                        });
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        // This mode lists every purchasable, unmasked product. It ignores both
                        // Mytypeid and the supplier filter applied in the other branch.
                        if (mydbinit.modestockdn == 1)
                        {
                            var products =
    from prod in mycontext.produits.Where(x => x.isachat == true && x.ismasque == false).ToList()// Table des produits
    join st in mylst on prod.produitid equals st.produitid into Details
    from stockligne in Details.DefaultIfEmpty()
    select new produit
    {
        // The product table is loaded in full and joined in memory. A product with no stock entry
        // gets qtestock 0, and one with several entries appears once per entry.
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
        qtestock = stockligne == null ? 0 : stockligne.qtestock, // Assigner la quantité en stock
        declinaison = prod.declinaison,
        pmarge = prod.pmarge,
        pmarge2 = prod.pmarge2,
        dernachat = prod.dernachat,
        cout_revient = prod.cout_revient
    };
                            // Only this projection copies dernachat and remise_vente2. Only the
                            // other branch copies prixarrondi and qtecolisage.
                            _LookUpproduits = new ObservableCollection<produit>(products.OrderBy(x => x.produitcode).ToList());
                        }
                        else
                        {
                            // For types above 9, purchasable products are kept; for 7, 8 and 9,
                            // stock items are kept; masked products are always excluded. With
                            // showartparfrs, purchase documents also keep only Myfournisseurid's
                            // products.
                            var lr = mycontext.produits.AsNoTracking().Where(x => (Mytypeid > 9 ? x.isachat == true && x.ismasque == false : x.isstock && x.ismasque == false) && (mydbinit.showartparfrs && Mytypeid > 9 ? x.fournisseurid == Myfournisseurid : true)).ToList()
                       .GroupJoin(mylst, eventDocument => eventDocument.produitid,

                       Details => Details.produitid, (eventDocument, Details) => new { eventDocument, Details })
                                        .SelectMany(m => m.Details.DefaultIfEmpty(), (x, m) => new { eventDocument = x.eventDocument, m }).Select(x => new produit
                                        {
                                            produitid = x.eventDocument.produitid,
                                            produitlibelle = x.eventDocument.produitlibelle,
                                            produitcode = x.eventDocument.produitcode,
                                            produitlibellecourt = x.eventDocument.produitlibellecourt,
                                            description = x.eventDocument.description,
                                            reference = x.eventDocument.reference,
                                            barcode2 = x.eventDocument.barcode2,
                                            uniteid = x.eventDocument.uniteid,
                                            unite = x.eventDocument.unite,
                                            typeproduitid = x.eventDocument.typeproduitid,
                                            typeproduit = x.eventDocument.typeproduit,
                                            ht_achat = x.eventDocument.ht_achat,
                                            ht_vente = x.eventDocument.ht_vente,
                                            ht_vente2 = x.eventDocument.ht_vente2,
                                            tvavente = x.eventDocument.tvavente,
                                            tvaachat = x.eventDocument.tvaachat,
                                            fodecachat = x.eventDocument.fodecachat,
                                            fodecvente = x.eventDocument.fodecvente,
                                            dcvente = x.eventDocument.dcvente,
                                            dcachat = x.eventDocument.dcachat,
                                            ttc_achat = x.eventDocument.ttc_achat,
                                            ttc_vente = x.eventDocument.ttc_vente,
                                            ttc_vente2 = x.eventDocument.ttc_vente2,
                                            fournisseurid = x.eventDocument.fournisseurid,
                                            fournisseur = x.eventDocument.fournisseur,
                                            sousfamilleid = x.eventDocument.sousfamilleid,
                                            sousfamille = x.eventDocument.sousfamille,
                                            taxefamilleid = x.eventDocument.taxefamilleid,
                                            taxefamille = x.eventDocument.taxefamille,
                                            remise_vente = x.eventDocument.remise_vente,
                                            remise_achat = x.eventDocument.remise_achat,
                                            qtestock = x.m != null ? x.m.qtestock : 0,
                                            declinaison = x.eventDocument.declinaison,
                                            pmarge = x.eventDocument.pmarge,
                                            pmarge2 = x.eventDocument.pmarge2,
                                            prixarrondi = x.eventDocument.prixarrondi,
                                            qtecolisage = x.eventDocument.qtecolisage,
                                            cout_revient = x.eventDocument.cout_revient
                                        }).OrderBy(x => x.produitcode).ToList();
                            // Ordered by product code, like the other branch, before it is cached.
                            _LookUpproduits = new ObservableCollection<produit>(lr);
                        }




                    }
                    else
                    {
                        // Without stock display, the same product filter feeds GetProduitInfo, so
                        // no stock query runs at all.
                        _LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => (Mytypeid > 9 ? x.isachat == true && x.ismasque == false : x.isstock && x.ismasque == false) && (mydbinit.showartparfrs && Mytypeid > 9 ? x.ismasque == false && x.fournisseurid == Myfournisseurid : true)).OrderBy(x => x.produitcode), false, 0).ToList());

                    }

                    return _LookUpproduits;
                }
                catch (Exception)
                {

                }
                // Returns null on failure. The cache stays unset, so the next read tries again.
                return null;


            }
            set
            {
                // Assigning null discards the cached list, so the next read rebuilds it with the
                // current type, site and supplier.
                _LookUpproduits = value;
                // Notifies bindings that the pick list has changed.
                RaisePropertyChanged("LookUpproduits");

            }
        }


    }
}
