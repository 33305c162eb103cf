/*
 * Builds per-product replenishment journal rows for an Excel export from transfer lines, delivery
 * lines, invoices, purchase returns and stock, read through DbHelper with Dapper. GetList4,
 * GetList5, GetList6 and GetList7 share one pipeline. Each runs filtered queries, reduces every
 * source to single-quantity journalproduit fragments per produitid, regroups them by product, and
 * then runs two lookup passes that attach stock totals and pair each fragment with every fragment
 * of its group. GetList8 instead reads stored journalproduit rows as they are. ExportExcelSource5
 * shifts the period, sets the static _dataSource that the GetList methods read for their second
 * database, calls GetList4, filters by family and subfamily, and adds to the static counters
 * compstock2 and compstock3. GetList4 through GetList7 each append negative ids to the magasinids
 * list they are given.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Dapper;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using Galvalia;
using Galvalia.Model;
using galvalia.scesale.Views;

namespace Galvalia.Views
{
    public partial class reassortViewModel : ViewModelBase
    {
        /// <summary>
        /// Builds the per-product replenishment journal from stock, transfers, deliveries, invoiced
        /// deliveries and purchase returns between debut and fin. Each source is reduced to one
        /// journalproduit fragment per product that carries a single quantity field. The fragments
        /// are then regrouped by produitid, so one product can have up to ten fragments. magasinids
        /// must not be null, because it is appended to before any null check runs.
        /// </summary>
        public static async Task<List<journalproduit>> GetList4(DateTime debut, DateTime fin, List<long>? famille, List<long>? magasinids, long acheteurid, string refproduit)
        {
            // These three ids are appended to the caller's list itself, not to a copy. They are
            // always included in the transfer filters below, and a second call with the same list
            // adds them again. A duplicate id only repeats a value inside the IN list.
            magasinids.Add(-1);
            // After these three Add calls, a list passed in as [12] reads [12, -1, -2, -3]. That
            // mutated list is what the store conditions below join into the SQL text.
            magasinids.Add(-2);
            magasinids.Add(-3);


            // The stock query ignores the store, family and reference filters. It reads every
            // product held under these three ids, so the stock fragments can name products that
            // have no movement in the period.
            var req3 = $"SELECT * FROM stock WHERE magasinid in (-1,-2,-3)";
           
   
            // Stock is read only through the static DbHelper, never through dbhelper or
            // dbhelpermed. The second database therefore contributes transfer lines but no stock
            // rows. The anonymous object is empty because req3 has no parameters.
            var stockq = await DbHelper.QueryAsync<stock>(req3, new
            {

            });

            // Gives one row per product, summed over the three ids. For example, 4 units under -1
            // and 6 under -3 give qtestock 10.
            var stockgrou = stockq.GroupBy(v=>v.produitid).Select(l1 => new stock{ qtestock = l1.Sum(v=>v.qtestock), produitid = l1.Key});

            // Built the same way as stockgrou. It feeds qtestockmag2, while stockgrou feeds
            // qtestock, so both fields carry the same total.
            var stockgrou2 = stockq.GroupBy(v=>v.produitid).Select(l1 => new stock{ qtestock = l1.Sum(v=>v.qtestock), produitid = l1.Key});

            
            // The fallback path is built by plain string concatenation. LastMedAppDir has to end
            // with a directory separator, or the file name is glued onto the last folder name.
            var repMed = CommonApp.LastMedAppDir;
            // Built with the parameterless constructor, so which connection it opens is decided
            // inside DbHelper. The same req text and parameters are run through it as through the
            // static helper.
            var dbhelper = new DbHelper();
            // The fallback path is used only when _dataSource is still null. ExportExcelSource5
            // sets _dataSource before calling GetList4, so on that path the second database comes
            // from appsettings.json.
            var dbhelpermed = new DbHelper(_dataSource ?? "DATA SOURCE=" + repMed + "galvaliamed2016med.exe.db");

            // Transfer lines that are not flagged bontransfert=1. Dates are inclusive at both
            // ends, so a line stamped exactly at fin is counted.
            var req = $"SELECT * FROM detbontransfert WHERE bontransfert!=1 AND date>=@debut AND date<=@fin";

            // Any circuit other than "générale" keeps only lines whose origin is internal
            // restocking.
            if (circuit != "générale") 	
                req += $" AND origineid={(int)(OrigineModeTransaction.reassortimentinterne)}";

            // A line matches when the store is either the source or the destination, so a transfer
            // between two listed stores is still fetched once per database. Because the three ids
            // are always appended above, this condition is always added.
            if (magasinids != null && magasinids.Count > 0)
                req += $" AND (magasinsourceid in ({string.Join(',', magasinids)}) OR magasindestinationid in ({string.Join(',', magasinids)}))";
            // A null or empty family list adds no condition, so no selection means every family.
            // The ids are joined as unquoted numbers. For example, [3, 8] gives famillearticleid
            // in (3,8).
            if (famille != null && famille.Count > 0)
                req += $" AND famillearticleid in ({string.Join(',', famille)})";

            // -1 means no buyer filter.
            if (acheteurid != -1 )
                req += $" AND acheteurid={acheteurid}";
            // A null reference means no product filter. The barcode is cast to text so that a
            // reference typed as a string can match a numeric barcode column.
            if (refproduit != null)
                req += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // The same query runs against three connections: the static helper, a default instance
            // and the second database. Their rows are concatenated below without removing
            // duplicates, so a line present in two of them is counted twice.
            var dettransfert = await DbHelper.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
            // Each await completes before the next query starts, so the three reads run one after
            // another, not in parallel. All three use identical SQL text and parameter values.
            var qq = await dbhelper.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
             // Reads the same transfer lines from the second database. When ExportExcelSource5 has
             // run, that database is the one named by the Db entry in appsettings.json.
             var qq2 = await dbhelpermed.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
             // q6 holds the manual transfer lines from all three sources. It feeds qteent and
             // qtesor below.
             var q6 =  dettransfert.Concat(qq).Concat(qq2).AsList();

            //auto


            var reqa = $"SELECT * FROM detbontransfert WHERE bontransfert=1 AND acheteurid!= 21473 AND origineid!=@origineid AND date>=@debut AND date<=@fin";

           
            // The automatic set takes lines flagged bontransfert=1. It leaves out buyer 21473 and
            // every line whose origin is reassortimentinterne, and that origin is bound as
            // @origineid rather than written into the text. The circuit condition used for the
            // manual set is not applied here.
            if (magasinids != null && magasinids.Count > 0)
                reqa += $" AND (magasinsourceid in ({string.Join(',', magasinids)}) OR magasindestinationid in ({string.Join(',', magasinids)}))";
            // Uses the same family condition as the manual set, so both transfer sets cover the
            // same families.
            if (famille != null && famille.Count > 0)
                reqa += $" AND famillearticleid in ({string.Join(',', famille)})";

            // This adds to the acheteurid!= 21473 already in reqa. Passing 21473 as acheteurid
            // makes the two conditions contradict, so the automatic set comes back empty while the
            // manual set still filters on that buyer.
            if (acheteurid != -1)
                reqa += $" AND acheteurid={acheteurid}";
            // The clause names @refproduit, which each anonymous object below supplies. When
            // refproduit is null the clause is absent, so the null value that is still passed is
            // never referenced.
            if (refproduit != null)
                reqa += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Besides debut, fin and refproduit, each of the three calls must supply origineid,
            // because reqa names @origineid in its base text whatever filters are added.
            var detauto = await DbHelper.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne

            });

             // Second copy of the automatic set, read through the parameterless helper with
             // identical SQL and values.
             var qqa = await dbhelper.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne

            });
             // Third copy, from the second database. The three results are merged below by Concat,
             // in the same order as the manual set.
             var qq2a = await dbhelpermed.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne
               
            });
             // q7 holds the automatic transfer lines. They add a second qteent and a second qtesor
             // fragment per product, alongside the ones from q6.
             var q7 =  detauto.Concat(qqa).Concat(qq2a).AsList();



            //achat

            var req8 = $"SELECT * FROM detbl WHERE date>=@debut AND date<=@fin";

           
            // Delivery lines selected by their own date take only the family and reference
            // filters. The store list, the buyer and circuit do not narrow them, so qteexpediefc
            // covers deliveries for every store.
            if (famille != null && famille.Count > 0)
                req8 += $" AND famillearticleid in ({string.Join(',', famille)})";


            // Same three-way reference match as for transfers, bound to the same @refproduit
            // value.
            if (refproduit != null)
                req8 += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // det8 holds each delivery line dated in the period, and its quantities become the
            // qteexpediefc fragment. A line can also appear in det9bl when its codebl equals an
            // invoice id from the period, and it then counts in both qteexpediefc and qteachat.
            var det8 = await DbHelper.QueryAsync<detbl>(req8, new
            {
                debut,
                fin,
                refproduit
            });


            // The invoice ids found in the period are used as codebl keys for delivery lines.
            // Invoiced deliveries are therefore selected by invoice date, not by line date.
            var req9fr = $"SELECT * FROM facture WHERE date>=@debut AND date<=@fin";


            // Only the id of each invoice header is used below. The other columns are read and
            // then dropped.
            var det9fr = await DbHelper.QueryAsync<facture>(req9fr, new
            {
                debut,
                fin
            });

            // For invoices with ids 5 and 9, the next query reads codebl in (5,9). With no invoice
            // in the period the list is empty, and the text becomes codebl in ().
            var finalond = det9fr.Select(v => v.id).AsList();

            // The ids are written straight into the IN list. The debut and fin parameters passed
            // with this query are not referenced in its SQL.
            var req9bl = $"SELECT * FROM detbl WHERE codebl in ({String.Join(',', finalond)})";

           
            // The family filter is applied to the delivery lines, not to the invoices. An invoice
            // in the period therefore contributes whichever of its lines match the selected
            // families.
            if (famille != null && famille.Count > 0)
                req9bl += $" AND famillearticleid in ({string.Join(',', famille)})";
          

            // The reference filter also narrows lines, not invoices. An invoice with lines for
            // several products contributes only the matching product's lines.
            if (refproduit != null)
                req9bl += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // det9bl is the source of the positive qteachat fragment. Its lines are limited to the
            // period only through the date of the invoice whose id they carry, not by a date of
            // their own.
            var det9bl = await DbHelper.QueryAsync<detbl>(req9bl, new
            {
                debut,
                fin,
                refproduit
            });

            // Purchase returns follow the same two-step pattern: first the headers by date, then
            // their lines by codebl.
            var req10r = $"SELECT * FROM retourachat WHERE date>=@debut AND date<=@fin";


            // Return headers are chosen by their own date, and only their ids go forward.
            var det10r = await DbHelper.QueryAsync<retourachat>(req10r, new
            {
                debut,
                fin
            });

            // Empty when no return falls in the period. detretourachat is then queried with an
            // empty IN list.
            var finalret = det10r.Select(v => v.id).AsList();

            // The return lines are read into the retourachat type. Dapper fills properties by
            // column name, so the grouping below depends on that type's produitid and qte being
            // filled from detretourachat columns with those names.
            var req9ret = $"SELECT * FROM detretourachat WHERE codebl in ({String.Join(',', finalret)})";

           
            // No store or buyer condition applies to returns, so a return from any store lowers
            // qteachat.
            if (famille != null && famille.Count > 0)
                req9ret += $" AND famillearticleid in ({string.Join(',', famille)})";
           

            // The reference match is the same as on delivery lines, so with a product reference
            // set, only that product's returns are netted.
            if (refproduit != null)
                req9ret += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // The returned quantities are subtracted from qteachat further down. For example, 50
            // units invoiced and 8 returned give a net qteachat of 42 once the fragments are
            // summed.
            var det9ret = await DbHelper.QueryAsync<retourachat>(req9ret, new
            {
                debut,
                fin,
                refproduit
            });


                    // Every Concat adds fragments, and each fragment sets a single quantity,
                    // leaving the other fields at their defaults. For the manual and automatic
                    // transfers, qteent counts units into the warehouse minus units out of it.
                    // Lines whose other end is the medicine store are left out of both sides.
                    // qtesor is the same difference with the opposite sign. For example, 10 units
                    // arriving at the warehouse and 4 leaving give qteent 6 and qtesor -6.
                    var journal = det9bl.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteachat = l3.Sum(v=>v.qte),
                    produitid = l3.Key
                }).Concat(det9ret.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteachat = -l3.Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(det8.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteexpediefc = l3.Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(q6.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteent = l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)- l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(q6.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qtesor = l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)- l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(q7.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                   
                    qtesor = l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)-l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),

                    produitid = l3.Key
                })).Concat(q7.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteent = l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)-l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),

                    produitid = l3.Key
                })).Concat(stockgrou.GroupBy(l3 => l3.produitid).Select(l1 => new journalproduit
                {
                    qtestock = l1.Sum(v=>v.qtestock),
                    produitid = l1.Key
                })).Concat(stockgrou2.GroupBy(l3 => l3.produitid).Select(l1 => new journalproduit
                {
                    qtestockmag2 = l1.Sum(v=>v.qtestock),
                    produitid = l1.Key
                })).GroupBy(l1=>l1.produitid);

                // Materialises each product group into a list of its fragments. A product present
                // only in stock has two fragments, qtestock and qtestockmag2.
                var resultat = await journal.SelectAsync(l1 => new
                {
                    Details = l1.AsList(),

                }).ToListAsync();

                // For each stock row, collects the stock rows with the same produitid. Since
                // stockgrou already has one row per product, each list holds exactly that row.
                var subquerie = from m in stockgrou
                                select new
                                {
                                    // stockgrou is a deferred query. This inner Where regroups
                                    // stockq and creates fresh stock objects for every outer row,
                                    // and the match is made by produitid value, not by object
                                    // identity.
                                    Details = stockgrou.Where(l2 => l2.produitid == m.produitid).DefaultIfEmpty().AsList(),
                                    m,
                                };

                // Projects each stock row into a journalproduit with its descriptive fields. The
                // null-coalescing defaults apply only when DefaultIfEmpty supplied a null, which
                // gives ids of -1, an empty tiers and zero quantities.
                var subquerie2 = from det in subquerie
                                 select new
                                 {
                                     // det is carried along so that subquerie3 can read the
                                     // grouped total through m.det.m. The stock objects made by
                                     // stockgrou set only qtestock and produitid. Produit, the
                                     // family fields, fournisseurid, tiers and ttc here therefore
                                     // come from the stock type's own defaults.
                                     det,
                                     det2 = det.Details.Where(l3 => (long?)l3.produitid == det.m.produitid).DefaultIfEmpty().Select(l3 => new journalproduit { produit = l3?.produit, produitid = l3?.produitid ?? -1, famillelibelle = l3?.famillelibelle, sousfamillelibelle = l3?.sousfamillelibelle, fournisseurid = l3?.fournisseurid ?? -1, tiers = l3?.tiers ?? string.Empty, familleid = l3?.familleid ?? -1, sousfamilleid = l3?.sousfamilleid ?? -1, qtestock = l3?.qtestock ?? decimal.Zero, ttc = l3?.ttc ?? decimal.Zero }).AsList(),
                                 };

                // qtestock2 is taken from the grouped stock total m.det.m.qtestock, so for each
                // product it equals the three-store total from stockgrou.
                var subquerie3 = from m in subquerie2
                                 from det2a in m.det2.DefaultIfEmpty()
                                 select new journalproduit { produit = det2a?.produit, produitid = det2a?.produitid ?? -1, famillelibelle = det2a?.famillelibelle, sousfamillelibelle = det2a?.sousfamillelibelle, fournisseurid = det2a?.fournisseurid ?? -1, tiers = det2a?.tiers ?? string.Empty, familleid = det2a?.familleid ?? -1, sousfamilleid = det2a?.sousfamilleid ?? -1, qtestock = det2a?.qtestock ?? decimal.Zero, ttc = det2a?.ttc ?? decimal.Zero, qtestock2 = m.det.m.qtestock };

                // Groups are ordered by fragment count, fewest first, which decides the order of
                // the rows returned. DefaultIfEmpty keeps a group even when it is empty, with det3
                // set to null.
                var subquerie4 = from det in resultat.OrderBy(v=>v.Details.Count)
                                 from det3 in det.Details.DefaultIfEmpty().AsList()
                                 select new
                                 {
                                     // m3 takes the first non-zero stock total for the product. m2
                                     // and m5 take the first match whether it is zero or not, so
                                     // for them a zero value is possible and not only null.
                                     det,
                                     det3,
                                     m3 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtestock2 != 0))?.qtestock2,
                                     m2 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid ))?.qteent2 ,
                                     m5 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid ))?.qtesor2 
                                 };


                          // Each fragment det3 is paired with every fragment of its own group
                          // through det4, which is not read. A product with 3 fragments therefore
                          // yields 3 × 3 = 9 rows, and sums over these rows scale with that count.
                          var subquerie5 = from det in subquerie4
                                           from det4 in det.det.Details.DefaultIfEmpty().AsList()
                                           select new journalproduit
                                    {
                                        // A null det3 gives produitid -1 and zero quantities. The
                                        // fields with the suffix 3 come from the stock lookup, and
                                        // the other fields are copied from the fragment.
                                        produitid = det.det3?.produitid ?? -1,
                                        produit = det.det3?.produit,
                                        familleid = det.det3?.familleid ?? -1,
                                        sousfamilleid = det.det3?.sousfamilleid ?? -1,
                                        fournisseurid = det.det3?.fournisseurid ?? -1,
                                        tiers = det.det3?.tiers,
                                        sousfamillelibelle = det.det3?.sousfamillelibelle,
                                        famillelibelle = det.det3?.famillelibelle,
                                        qtestock = det.det3?.qtestock ?? decimal.Zero,
                                        ttc = det.det3?.ttc ?? decimal.Zero,
                                        qtestock2 = det.det3?.qtestock2 ?? decimal.Zero,
                                        qteent2 = det.det3?.qteent2 ?? decimal.Zero,
                                        qtesor2 = det.det3?.qtesor2 ?? decimal.Zero,
                                        qtestock3 =det.m3 ?? decimal.Zero,
                                        qteent3 =det.m2 ?? decimal.Zero,
                                        qtesor3 =det.m5  ?? decimal.Zero,
                                    };

                            // Second pass. For each row, gathers every row of subquerie5 with the
                            // same produitid, so this is quadratic in the row count.
                            var subquerie6 = from m in subquerie5
                                 select new
                                 {
                                     // subquerie5 is itself deferred, so each Where call here
                                     // re-runs subquerie4 and subquerie5 from resultat. For a
                                     // product with 3 fragments, subquerie5 yields 9 rows, and
                                     // each of those 9 rows scans every row of subquerie5 again.
                                     Details = subquerie5.Where(l2 => l2.produitid==m.produitid).DefaultIfEmpty().AsList(),
                                     m,
                                 };

                // Only tiers and the stock quantity, renamed qtestock4, are kept from the rows
                // matched in this pass.
                var subquerie22 = from det in subquerie6
                                 select new
                                 {
                                     // Selection is by produitid equality alone, and
                                     // DefaultIfEmpty never fires here because m itself is always
                                     // among its own matches. det keeps m so that subquerie23 can
                                     // take m.det.m.produitid.
                                     det,
                                     det2 = det.Details.Where(l3 => (long?)l3.produitid == det.m.produitid).DefaultIfEmpty().Select(l3 => new journalproduit { tiers = l3?.tiers ?? string.Empty, qtestock4 = l3?.qtestock ?? decimal.Zero }).AsList(),
                                 };

                // These rows carry the produitid of their subquerie5 row and set qtestock4. Their
                // qteent4 and qtesor4 keep the journalproduit defaults.
                var subquerie23 = from m in subquerie22
                                 from det2a in m.det2.DefaultIfEmpty()
                                 select new journalproduit {produitid = m.det.m.produitid, qtestock4 = det2a?.qtestock4 ?? decimal.Zero  };


                // Same shape as subquerie4, but the lookups read subquerie23. m4 requires a
                // non-zero qtesor4, while m2 has no non-zero condition.
                var subquerie24= from det in resultat.OrderBy(v=>v.Details.Count)
                                 from det3 in det.Details.DefaultIfEmpty().AsList()
                                 select new
                                 {
                                     // This pass iterates resultat again, so det3 is once more a
                                     // raw fragment from the regrouped journal, not a row of
                                     // subquerie5. subquerie23 sets only produitid and qtestock4,
                                     // so m2 reads journalproduit's default qteent4, and m4 finds
                                     // a row only if that type's default qtesor4 is non-zero.
                                     det,
                                     det3,
                                     m3 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtestock4 != 0))?.qtestock4,
                                     m2 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid))?.qteent4 ,
                                     m4 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtesor4 != 0))?.qtesor4
                                 };


                          // Like subquerie5, each fragment is repeated once per fragment in its
                          // group, and the result carries the fields with suffixes 2, 3 and 4.
                          var subquerie7 = from det in subquerie24
                                           from det4 in det.det.Details.DefaultIfEmpty().AsList()
                                           select new journalproduit
                                    {
                                        // Except for qtestock4, qteent4 and qtesor4, every field
                                        // is copied from the raw fragment det3, including all
                                        // fields with suffixes 2 and 3. None of them is taken from
                                        // subquerie5.
                                        produitid = det.det3?.produitid ?? -1,
                                        produit = det.det3?.produit,
                                        familleid = det.det3?.familleid ?? -1,
                                        sousfamilleid = det.det3?.sousfamilleid ?? -1,
                                        fournisseurid = det.det3?.fournisseurid ?? -1,
                                        tiers = det.det3?.tiers,
                                        sousfamillelibelle = det.det3?.sousfamillelibelle,
                                        famillelibelle = det.det3?.famillelibelle,
                                        qtestock = det.det3?.qtestock ?? decimal.Zero,
                                        ttc = det.det3?.ttc ?? decimal.Zero,
                                        qtestock2 = det.det3?.qtestock2 ?? decimal.Zero,
                                        qtestock3 = det.det3?.qtestock3 ?? decimal.Zero,
                                        qteent2 = det.det3?.qteent2 ?? decimal.Zero,
                                        qtesor2 = det.det3?.qtesor2 ?? decimal.Zero,
                                        qteent3 = det.det3?.qteent3 ?? decimal.Zero,
                                        qtesor3 = det.det3?.qtesor3 ?? decimal.Zero,
                                        qtestock4 =det.m3 ?? decimal.Zero,
                                        qteent4 = det.m2 ?? decimal.Zero,
                                        qtesor4 =det.m4 ?? decimal.Zero,
                                    };
                            // The list holds one row for each pair of fragments in the same
                            // product group, not one row per product.
                            return subquerie7.AsList();
        }

        /// <summary>
        /// Same pipeline as GetList4, with a fourth id (-4) in both the store list and the stock
        /// query. Its m2 and m5 lookups also require a non-zero value.
        /// </summary>
        public static async Task<List<journalproduit>> GetList5(DateTime debut, DateTime fin, List<long>? famille, List<long>? magasinids, long acheteurid, string refproduit)
        {
            // Mutates the caller's list, as in GetList4. magasinids must not be null.
            magasinids.Add(-1);
            // The store list grows by four ids on every call here. A list passed as [5] leaves the
            // method as [5, -1, -2, -3, -4].
            magasinids.Add(-2);
            magasinids.Add(-3);
            // The stock query below writes the same four ids as its own literal list. Changing
            // which ids apply means editing both places.
            magasinids.Add(-4);



            // The stock totals include -4 here, so qtestock and qtestock2 cover four ids instead
            // of three.
            var req3 = $"SELECT * FROM stock WHERE magasinid in (-1,-2,-3,-4)";
           
   
            // Reads stock under all four ids. For example, 4 units under -1 and 3 under -4 give a
            // product total of 7, where GetList4 would report 4.
            var stockq = await DbHelper.QueryAsync<stock>(req3, new
            {

            });

            // One row per product, summed over the four ids. This feeds the qtestock fragment.
            var stockgrou = stockq.GroupBy(v=>v.produitid).Select(l1 => new stock{ qtestock = l1.Sum(v=>v.qtestock), produitid = l1.Key});

            // The same per-product totals a second time, feeding qtestockmag2. Each stocked
            // product therefore enters the journal with two stock fragments of equal value.
            var stockgrou2 = stockq.GroupBy(v=>v.produitid).Select(l1 => new stock{ qtestock = l1.Sum(v=>v.qtestock), produitid = l1.Key});

            
            // Read only to build the fallback path, which is used when _dataSource is null.
            var repMed = CommonApp.LastMedAppDir;
            var dbhelper = new DbHelper();
            // ExportExcelSource5 calls GetList4, not this method, yet the _dataSource it assigns
            // stays in the static field and is used here as well.
            var dbhelpermed = new DbHelper(_dataSource ?? "DATA SOURCE=" + repMed + "galvaliamed2016med.exe.db");

            // Manual transfers are lines not flagged bontransfert=1, with both ends of the period
            // included.
            var req = $"SELECT * FROM detbontransfert WHERE bontransfert!=1 AND date>=@debut AND date<=@fin";

            // circuit is read from static state because this method is static. Its value at call
            // time decides, for every caller, whether only reassortimentinterne lines are kept.
            if (circuit != "générale") 	
                req += $" AND origineid={(int)(OrigineModeTransaction.reassortimentinterne)}";

            // The four negative ids are always in the list by this point, so this condition is
            // always added and also matches lines whose source or destination is -4.
            if (magasinids != null && magasinids.Count > 0)
                req += $" AND (magasinsourceid in ({string.Join(',', magasinids)}) OR magasindestinationid in ({string.Join(',', magasinids)}))";
            // Family ids are joined as numbers into the text. An empty or null list means no
            // family condition.
            if (famille != null && famille.Count > 0)
                req += $" AND famillearticleid in ({string.Join(',', famille)})";

            // Only -1 turns the buyer filter off. Any other value, including 0, is written into
            // the SQL as a number.
            if (acheteurid != -1 )
                req += $" AND acheteurid={acheteurid}";
            // With a reference set, a line matches on ref, on code, or on its barcode compared as
            // text.
            if (refproduit != null)
                req += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // First of three reads of the manual set, through the static helper.
            var dettransfert = await DbHelper.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
            // Second read of the manual set, through the parameterless helper.
            var qq = await dbhelper.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
             // Third read, from the second database chosen above.
             var qq2 = await dbhelpermed.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
             // Rows from the three connections are concatenated without deduplication.
             var dettransfertsmanuels =  dettransfert.Concat(qq).Concat(qq2).AsList();

            //auto


            var reqa = $"SELECT * FROM detbontransfert WHERE bontransfert=1 AND acheteurid!= 21473 AND origineid!=@origineid AND date>=@debut AND date<=@fin";

           
            // The automatic set uses the same store condition, so -4 applies to it too.
            if (magasinids != null && magasinids.Count > 0)
                reqa += $" AND (magasinsourceid in ({string.Join(',', magasinids)}) OR magasindestinationid in ({string.Join(',', magasinids)}))";
            // Family condition, identical to the manual set.
            if (famille != null && famille.Count > 0)
                reqa += $" AND famillearticleid in ({string.Join(',', famille)})";

            // Combined with the built-in acheteurid!= 21473, an acheteurid of 21473 leaves this
            // set empty.
            if (acheteurid != -1)
                reqa += $" AND acheteurid={acheteurid}";
            // Same reference clause, bound to @refproduit.
            if (refproduit != null)
                reqa += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // origineid must be in every parameter object for reqa, because @origineid is part of
            // its base text.
            var detauto = await DbHelper.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne

            });

             // Second read of the automatic set.
             var qqa = await dbhelper.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne

            });
             // Third read of the automatic set, from the second database.
             var qq2a = await dbhelpermed.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne
               
            });
             // Automatic lines from all three sources. They provide the second qtesor fragment and
             // the second qteent fragment.
             var dettransfertsauto =  detauto.Concat(qqa).Concat(qq2a).AsList();



            //achat

            var reqdetbl = $"SELECT * FROM detbl WHERE date>=@debut AND date<=@fin";

           
            // Dated delivery lines get no store filter, so adding -4 does not change qteexpediefc.
            if (famille != null && famille.Count > 0)
                reqdetbl += $" AND famillearticleid in ({string.Join(',', famille)})";


            // Reference match for delivery lines.
            if (refproduit != null)
                reqdetbl += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // lignesbl becomes the qteexpediefc fragment.
            var lignesbl = await DbHelper.QueryAsync<detbl>(reqdetbl, new
            {
                debut,
                fin,
                refproduit
            });


            // Invoice headers dated in the period. Only their ids are used.
            var reqfacture = $"SELECT * FROM facture WHERE date>=@debut AND date<=@fin";


            // Read through the static helper only, like every purchase-side query here.
            var factures = await DbHelper.QueryAsync<facture>(reqfacture, new
            {
                debut,
                fin
            });

            // For example, invoice ids 11, 12 and 20 make the next query read codebl in
            // (11,12,20).
            var factureids = factures.Select(v => v.id).AsList();

            // Delivery lines are matched by codebl against invoice ids, whatever date the lines
            // carry.
            var reqdetblfacture = $"SELECT * FROM detbl WHERE codebl in ({String.Join(',', factureids)})";

           
            // Family narrowing applies to the matched lines.
            if (famille != null && famille.Count > 0)
                reqdetblfacture += $" AND famillearticleid in ({string.Join(',', famille)})";
          

            // Reference narrowing applies to the matched lines.
            if (refproduit != null)
                reqdetblfacture += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // debut and fin are passed, but only @refproduit appears in this SQL.
            var lignesblfacture = await DbHelper.QueryAsync<detbl>(reqdetblfacture, new
            {
                debut,
                fin,
                refproduit
            });

            // Return headers selected by their own date.
            var reqretourachat = $"SELECT * FROM retourachat WHERE date>=@debut AND date<=@fin";

          
            // Only the ids of these headers are used below.
            var retourachats = await DbHelper.QueryAsync<retourachat>(reqretourachat, new
            {
                debut,
                fin
            });

            // An empty period gives an empty id list here.
            var retourachatids = retourachats.Select(v => v.id).AsList();

            // Return lines belonging to those headers, matched through codebl.
            var reqdetretourachat = $"SELECT * FROM detretourachat WHERE codebl in ({String.Join(',', retourachatids)})";

           
            // Family condition on return lines.
            if (famille != null && famille.Count > 0)
                reqdetretourachat += $" AND famillearticleid in ({string.Join(',', famille)})";
           


            // Reference condition on return lines.
            if (refproduit != null)
                reqdetretourachat += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Mapped into retourachat. The summed qte of these rows is negated in the journal.
            var lignesretourachat = await DbHelper.QueryAsync<retourachat>(reqdetretourachat, new
            {
                debut,
                fin,
                refproduit
            });




            // Nine fragment streams are concatenated in this order: invoiced deliveries, returns,
            // dated deliveries, manual qteent, manual qtesor, automatic qtesor, automatic qteent,
            // qtestock and qtestockmag2. For example, a product with 50 units invoiced, 8 returned
            // and 10 in stock gets fragments qteachat 50, qteachat -8, qtestock 10 and
            // qtestockmag2 10. GroupBy keeps that source order inside each group.
            var journal = lignesblfacture.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteachat = l3.Sum(v=>v.qte),
                    produitid = l3.Key
                }).Concat(lignesretourachat.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteachat = -l3.Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(lignesbl.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteexpediefc = l3.Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(dettransfertsmanuels.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteent = l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)- l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(dettransfertsmanuels.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qtesor = l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)- l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(dettransfertsauto.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                   
                    qtesor = l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)-l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),

                    produitid = l3.Key
                })).Concat(dettransfertsauto.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteent = l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)-l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),

                    produitid = l3.Key
                })).Concat(stockgrou.GroupBy(l3 => l3.produitid).Select(l1 => new journalproduit
                {
                    qtestock = l1.Sum(v=>v.qtestock),
                    produitid = l1.Key
                })).Concat(stockgrou2.GroupBy(l3 => l3.produitid).Select(l1 => new journalproduit
                {
                    qtestockmag2 = l1.Sum(v=>v.qtestock),
                    produitid = l1.Key
                })).GroupBy(l1 => l1.produitid);

                // One entry per product, holding all of its fragments.
                var resultat = await journal.SelectAsync(l1 => new
                {
                    Details = l1.AsList(),

                }).ToListAsync();

                // Query syntax form of the same self-lookup on stockgrou. Each per-product stock
                // row is matched with the rows sharing its produitid.
                var subquerie = from m in stockgrou
                                select new
                                {
                                    Details = (from l2 in stockgrou
                                               where l2.produitid == m.produitid
                                               select l2).DefaultIfEmpty().AsList(),
                                    m,
                                };

                // From stockgrou's construction, each new journalproduit takes only qtestock and
                // produitid. The remaining fields come from the stock type's defaults, or from the
                // ?? fallbacks when a row is null.
                var subquerie2 = from det in subquerie
                                 select new
                                 {
                                     det,
                                     det2 = det.Details.Where(l3 => (long?)l3.produitid == det.m.produitid).DefaultIfEmpty().Select(l3 => new journalproduit { produit = l3?.produit, produitid = l3?.produitid ?? -1, famillelibelle = l3?.famillelibelle, sousfamillelibelle = l3?.sousfamillelibelle, fournisseurid = l3?.fournisseurid ?? -1, tiers = l3?.tiers ?? string.Empty, familleid = l3?.familleid ?? -1, sousfamilleid = l3?.sousfamilleid ?? -1, qtestock = l3?.qtestock ?? decimal.Zero, ttc = l3?.ttc ?? decimal.Zero }).AsList(),
                                 };

                // qtestock2 is the four-id total here, for example 7 for the product with 4 units
                // under -1 and 3 under -4.
                var subquerie3 = from m in subquerie2
                                 from det2a in m.det2.DefaultIfEmpty()
                                 select new journalproduit { produit = det2a?.produit, produitid = det2a?.produitid ?? -1, famillelibelle = det2a?.famillelibelle, sousfamillelibelle = det2a?.sousfamillelibelle, fournisseurid = det2a?.fournisseurid ?? -1, tiers = det2a?.tiers ?? string.Empty, familleid = det2a?.familleid ?? -1, sousfamilleid = det2a?.sousfamilleid ?? -1, qtestock = det2a?.qtestock ?? decimal.Zero, ttc = det2a?.ttc ?? decimal.Zero, qtestock2 = m.det.m.qtestock };

                // Unlike GetList4, m2 and m5 skip zero values here, so a product whose first match
                // is zero falls through to a later non-zero match or to null.
                var subquerie4 = from det in resultat.OrderBy(v=>v.Details.Count)
                                 from det3 in det.Details.DefaultIfEmpty().AsList()
                                 select new
                                 {
                                     // All three lookups skip zeros. subquerie3 sets no qteent2 or
                                     // qtesor2, so m2 and m5 stay null unless journalproduit gives
                                     // those fields a non-zero default, and ?? then turns a null
                                     // into 0 in subquerie5.
                                     det,
                                     det3,
                                     m3 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtestock2 != 0))?.qtestock2,
                                     m2 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qteent2 != 0))?.qteent2,
                                     m5 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtesor2 != 0))?.qtesor2
                                 };


                          // Each fragment is paired with every fragment of its group. n fragments
                          // give n × n rows.
                          var subquerie5 = from det in subquerie4
                                           from det4 in det.det.Details.DefaultIfEmpty().AsList()
                                           select new journalproduit
                                    {
                                        // A null det3, possible only through DefaultIfEmpty on an
                                        // empty group, gives produitid -1. Otherwise the
                                        // fragment's own fields are copied, and the first-pass
                                        // lookups go into the suffix-3 fields.
                                        produitid = det.det3?.produitid ?? -1,
                                        produit = det.det3?.produit,
                                        familleid = det.det3?.familleid ?? -1,
                                        sousfamilleid = det.det3?.sousfamilleid ?? -1,
                                        fournisseurid = det.det3?.fournisseurid ?? -1,
                                        tiers = det.det3?.tiers,
                                        sousfamillelibelle = det.det3?.sousfamillelibelle,
                                        famillelibelle = det.det3?.famillelibelle,
                                        qtestock = det.det3?.qtestock ?? decimal.Zero,
                                        ttc = det.det3?.ttc ?? decimal.Zero,
                                        qtestock2 = det.det3?.qtestock2 ?? decimal.Zero,
                                        qteent2 = det.det3?.qteent2 ?? decimal.Zero,
                                        qtesor2 = det.det3?.qtesor2 ?? decimal.Zero,
                                        qtestock3 =det.m3 ?? decimal.Zero,
                                        qteent3 =det.m2 ?? decimal.Zero,
                                        qtesor3 =det.m5  ?? decimal.Zero,
                                    };

                            // Self-match of subquerie5 by produitid. Each Where call re-runs the
                            // deferred subquerie5.
                            var subquerie6 = from m in subquerie5
                                 select new
                                 {
                                     Details = subquerie5.Where(l2 => l2.produitid==m.produitid).DefaultIfEmpty().AsList(),
                                     m,
                                 };

                // For each subquerie5 row, its same-product rows are reduced to tiers and
                // qtestock4.
                var subquerie22 = from det in subquerie6
                                 select new
                                 {
                                     // tiers is filled here but subquerie23 does not copy it.
                                     det,
                                     det2 = det.Details.Where(l3 => (long?)l3.produitid == det.m.produitid).DefaultIfEmpty().Select(l3 => new journalproduit { tiers = l3?.tiers ?? string.Empty, qtestock4 = l3?.qtestock ?? decimal.Zero }).AsList(),
                                 };

                // One row for each pair of same-product rows of subquerie5. A product with 9 rows
                // there gives 81 rows here.
                var subquerie23 = from m in subquerie22
                                 from det2a in m.det2.DefaultIfEmpty()
                                 select new journalproduit {produitid = m.det.m.produitid, qtestock4 = det2a?.qtestock4 ?? decimal.Zero  };


                // m2 requires a non-zero qteent4 here as well.
                var subquerie24= from det in resultat.OrderBy(v=>v.Details.Count)
                                 from det3 in det.Details.DefaultIfEmpty().AsList()
                                 select new
                                 {
                                     // All three second-pass lookups skip zeros. Since subquerie23
                                     // sets only produitid and qtestock4, m2 and m4 depend on
                                     // journalproduit's defaults for qteent4 and qtesor4.
                                     det,
                                     det3,
                                     m3 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtestock4 != 0))?.qtestock4,
                                     m2 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qteent4 != 0))?.qteent4,
                                     m4 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtesor4 != 0))?.qtesor4
                                 };


                          // The group is walked again through det4, which is not read, so each
                          // fragment appears once per fragment of its group.
                          var subquerie7 = from det in subquerie24
                                           from det4 in det.det.Details.DefaultIfEmpty().AsList()
                                           select new journalproduit
                                    {
                                        // Fields with suffixes 2 and 3 are copied from the raw
                                        // fragment det3, not from subquerie5. Only the suffix-4
                                        // fields come from the lookups.
                                        produitid = det.det3?.produitid ?? -1,
                                        produit = det.det3?.produit,
                                        familleid = det.det3?.familleid ?? -1,
                                        sousfamilleid = det.det3?.sousfamilleid ?? -1,
                                        fournisseurid = det.det3?.fournisseurid ?? -1,
                                        tiers = det.det3?.tiers,
                                        sousfamillelibelle = det.det3?.sousfamillelibelle,
                                        famillelibelle = det.det3?.famillelibelle,
                                        qtestock = det.det3?.qtestock ?? decimal.Zero,
                                        ttc = det.det3?.ttc ?? decimal.Zero,
                                        qtestock2 = det.det3?.qtestock2 ?? decimal.Zero,
                                        qtestock3 = det.det3?.qtestock3 ?? decimal.Zero,
                                        qteent2 = det.det3?.qteent2 ?? decimal.Zero,
                                        qtesor2 = det.det3?.qtesor2 ?? decimal.Zero,
                                        qteent3 = det.det3?.qteent3 ?? decimal.Zero,
                                        qtesor3 = det.det3?.qtesor3 ?? decimal.Zero,
                                        qtestock4 =det.m3 ?? decimal.Zero,
                                        qteent4 = det.m2 ?? decimal.Zero,
                                        qtesor4 =det.m4 ?? decimal.Zero,
                                    };
                            // Returns the paired rows, not one row per product.
                            return subquerie7.AsList();
        }




        /// <summary>
        /// Same pipeline as GetList4, except that the automatic transfer set is the lines entered
        /// under buyer 21473. For those lines the bontransfert and origin conditions do not apply.
        /// </summary>
        static async Task<List<journalproduit>>  GetList6(DateTime debut,DateTime fin, List<long> ?famille,List<long> ? magasinids, long acheteurid,string refproduit)
        {
            // Mutates the caller's list. magasinids must not be null.
            magasinids.Add(-1);
            // Three ids only. GetList5's fourth id -4 is not used here or in the stock query.
            magasinids.Add(-2);
            magasinids.Add(-3);


            // Stock under the three literal ids, through the static helper.
            var req3 = $"SELECT * FROM stock WHERE magasinid in (-1,-2,-3)";
           
   
            // No parameters are needed, hence the empty anonymous object.
            var stockq = await DbHelper.QueryAsync<stock>(req3, new
            {

            });

            // Per-product total over the three ids. For example, 2 + 5 + 0 gives 7.
            var stockgrou = stockq.GroupBy(v=>v.produitid).Select(l1 => new stock{ qtestock = l1.Sum(v=>v.qtestock), produitid = l1.Key});

            // Equal totals for the qtestockmag2 fragment.
            var stockgrou2 = stockq.GroupBy(v=>v.produitid).Select(l1 => new stock{ qtestock = l1.Sum(v=>v.qtestock), produitid = l1.Key});

            
            // Used only when _dataSource is null.
            var repMed = CommonApp.LastMedAppDir;
            var dbhelper = new DbHelper();
            // Picks the appsettings database once ExportExcelSource5 has run, because _dataSource
            // is static.
            var dbhelpermed = new DbHelper(_dataSource ?? "DATA SOURCE=" + repMed + "galvaliamed2016med.exe.db");

            // Manual transfers, with both period ends included.
            var req = $"SELECT * FROM detbontransfert WHERE bontransfert!=1 AND date>=@debut AND date<=@fin";

            // The static circuit value decides whether only reassortimentinterne lines are kept.
            if (circuit != "générale") 	
                req += $" AND origineid={(int)(OrigineModeTransaction.reassortimentinterne)}";

            // The appended ids make this condition always present.
            if (magasinids != null && magasinids.Count > 0)
                req += $" AND (magasinsourceid in ({string.Join(',', magasinids)}) OR magasindestinationid in ({string.Join(',', magasinids)}))";
            // Family ids are written as numbers into the text.
            if (famille != null && famille.Count > 0)
                req += $" AND famillearticleid in ({string.Join(',', famille)})";

            // When acheteurid is neither -1 nor 21473, the manual set filters on that buyer. The
            // automatic set below becomes empty, since it would need acheteurid= 21473 and the
            // given buyer at once.
            if (acheteurid != -1 )
                req += $" AND acheteurid={acheteurid}";
            // Three-way reference match.
            if (refproduit != null)
                req += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // First of three manual reads.
            var dettransfert = await DbHelper.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
            // Second manual read, through the parameterless helper.
            var qq = await dbhelper.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
             // Third manual read, from the second database.
             var qq2 = await dbhelpermed.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
             // A line from buyer 21473 whose bontransfert is not 1 lands in q6 and also matches
             // the automatic query below. Its quantity then shows in both the manual and the
             // automatic fragments.
             var q6 =  dettransfert.Concat(qq).Concat(qq2).AsList();

            //auto


            var reqa = $"SELECT * FROM detbontransfert WHERE acheteurid= 21473 AND date>=@debut AND date<=@fin";

           
            // This set drops the bontransfert and origin tests but keeps the store condition, so
            // only buyer-21473 lines touching a listed store are read.
            if (magasinids != null && magasinids.Count > 0)
                reqa += $" AND (magasinsourceid in ({string.Join(',', magasinids)}) OR magasindestinationid in ({string.Join(',', magasinids)}))";
            // Family condition, as for the manual set.
            if (famille != null && famille.Count > 0)
                reqa += $" AND famillearticleid in ({string.Join(',', famille)})";

            // An acheteurid of 21473 leaves this set unchanged, because it repeats the built-in
            // condition.
            if (acheteurid != -1)
                reqa += $" AND acheteurid={acheteurid}";
            // Reference condition, bound to @refproduit.
            if (refproduit != null)
                reqa += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // origineid is still passed, but reqa here contains no @origineid.
            var detauto = await DbHelper.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne

            });

             // Second read of the buyer-21473 lines.
             var qqa = await dbhelper.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne

            });
             // Third read, from the second database.
             var qq2a = await dbhelpermed.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne
               
            });
             // q7 here holds only the buyer-21473 transfers. Their net warehouse flow becomes the
             // second qteent and qtesor fragments.
             var q7 =  detauto.Concat(qqa).Concat(qq2a).AsList();



            //achat

            var req8 = $"SELECT * FROM detbl WHERE date>=@debut AND date<=@fin";

           
            // Dated delivery lines take the family condition only.
            if (famille != null && famille.Count > 0)
                req8 += $" AND famillearticleid in ({string.Join(',', famille)})";


            // Reference condition for dated delivery lines.
            if (refproduit != null)
                req8 += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Becomes the qteexpediefc fragment.
            var det8 = await DbHelper.QueryAsync<detbl>(req8, new
            {
                debut,
                fin,
                refproduit
            });


            // Invoice headers selected by date.
            var req9fr = $"SELECT * FROM facture WHERE date>=@debut AND date<=@fin";


            // Only the ids are kept below.
            var det9fr = await DbHelper.QueryAsync<facture>(req9fr, new
            {
                debut,
                fin
            });

            // For example, ids 3 and 4 lead to codebl in (3,4).
            var finalond = det9fr.Select(v => v.id).AsList();

            // Delivery lines attached to those invoices, whatever their own date.
            var req9bl = $"SELECT * FROM detbl WHERE codebl in ({String.Join(',', finalond)})";

           
            // Family condition on invoiced lines.
            if (famille != null && famille.Count > 0)
                req9bl += $" AND famillearticleid in ({string.Join(',', famille)})";
          

            // Reference condition on invoiced lines.
            if (refproduit != null)
                req9bl += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Becomes the positive qteachat fragment.
            var det9bl = await DbHelper.QueryAsync<detbl>(req9bl, new
            {
                debut,
                fin,
                refproduit
            });

            // Return headers selected by date.
            var req10r = $"SELECT * FROM retourachat WHERE date>=@debut AND date<=@fin";


            // Header ids only are used.
            var det10r = await DbHelper.QueryAsync<retourachat>(req10r, new
            {
                debut,
                fin
            });

            // Empty when there are no returns in the period.
            var finalret = det10r.Select(v => v.id).AsList();

            // Return lines matched through codebl.
            var req9ret = $"SELECT * FROM detretourachat WHERE codebl in ({String.Join(',', finalret)})";

           
            // Family condition on return lines.
            if (famille != null && famille.Count > 0)
                req9ret += $" AND famillearticleid in ({string.Join(',', famille)})";
           


            // Reference condition on return lines.
            if (refproduit != null)
                req9ret += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Becomes the negative qteachat fragment.
            var det9ret = await DbHelper.QueryAsync<retourachat>(req9ret, new
            {
                debut,
                fin,
                refproduit
            });




            // Worked case, with no line touching Magasins.magasinmedicament: manual lines of 10
            // units into Magasins.magasinentrepot and 4 out of it, plus buyer-21473 lines of 3
            // units out of it. These give fragments qteent 6, qtesor -6, qtesor 3 and qteent -3.
            var journal = det9bl.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteachat = l3.Sum(v=>v.qte),
                    produitid = l3.Key
                }).Concat(det9ret.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteachat = -l3.Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(det8.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteexpediefc = l3.Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(q6.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteent = l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)- l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(q6.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qtesor = l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)- l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(q7.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                   
                    qtesor = l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)-l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),

                    produitid = l3.Key
                })).Concat(q7.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteent = l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)-l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),

                    produitid = l3.Key
                })).Concat(stockgrou.GroupBy(l3 => l3.produitid).Select(l1 => new journalproduit
                {
                    qtestock = l1.Sum(v=>v.qtestock),
                    produitid = l1.Key
                })).Concat(stockgrou2.GroupBy(l3 => l3.produitid).Select(l1 => new journalproduit
                {
                    qtestockmag2 = l1.Sum(v=>v.qtestock),
                    produitid = l1.Key
                })).GroupBy(l1=>l1.produitid);

                // One entry per product, holding that product's fragments in source order.
                var resultat = await journal.SelectAsync(l1 => new
                {
                    Details = l1.AsList(),

                }).ToListAsync();

                // Self-lookup over the deferred stockgrou, which is rebuilt on each enumeration.
                var subquerie = from m in stockgrou
                                select new
                                {
                                    // Each outer stock row matches exactly its own product here.
                                    Details = stockgrou.Where(l2 => l2.produitid == m.produitid).DefaultIfEmpty().AsList(),
                                    m,
                                };

                // Converts each matched stock row to a journalproduit.
                var subquerie2 = from det in subquerie
                                 select new
                                 {
                                     // det keeps the outer pair so that subquerie3 can read
                                     // m.det.m.qtestock.
                                     det,
                                     det2 = det.Details.Where(l3 => (long?)l3.produitid == det.m.produitid).DefaultIfEmpty().Select(l3 => new journalproduit { produit = l3?.produit, produitid = l3?.produitid ?? -1, famillelibelle = l3?.famillelibelle, sousfamillelibelle = l3?.sousfamillelibelle, fournisseurid = l3?.fournisseurid ?? -1, tiers = l3?.tiers ?? string.Empty, familleid = l3?.familleid ?? -1, sousfamilleid = l3?.sousfamilleid ?? -1, qtestock = l3?.qtestock ?? decimal.Zero, ttc = l3?.ttc ?? decimal.Zero }).AsList(),
                                 };

                // qtestock2 takes the three-id grouped total.
                var subquerie3 = from m in subquerie2
                                 from det2a in m.det2.DefaultIfEmpty()
                                 select new journalproduit { produit = det2a?.produit, produitid = det2a?.produitid ?? -1, famillelibelle = det2a?.famillelibelle, sousfamillelibelle = det2a?.sousfamillelibelle, fournisseurid = det2a?.fournisseurid ?? -1, tiers = det2a?.tiers ?? string.Empty, familleid = det2a?.familleid ?? -1, sousfamilleid = det2a?.sousfamilleid ?? -1, qtestock = det2a?.qtestock ?? decimal.Zero, ttc = det2a?.ttc ?? decimal.Zero, qtestock2 = m.det.m.qtestock };

                // Groups with fewer fragments come first. The order then carries through to the
                // returned list.
                var subquerie4 = from det in resultat.OrderBy(v=>v.Details.Count)
                                 from det3 in det.Details.DefaultIfEmpty().AsList()
                                 select new
                                 {
                                     // m3 skips zeros, while m2 and m5 take the first match as it
                                     // is.
                                     det,
                                     det3,
                                     m3 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtestock2 != 0))?.qtestock2,
                                     m2 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid ))?.qteent2 ,
                                     m5 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid ))?.qtesor2 
                                 };


                          // Each fragment is emitted once per fragment of its group.
                          var subquerie5 = from det in subquerie4
                                           from det4 in det.det.Details.DefaultIfEmpty().AsList()
                                           select new journalproduit
                                    {
                                        // A null fragment gives produitid -1. Otherwise the fields
                                        // are copied from det3.
                                        produitid = det.det3?.produitid ?? -1,
                                        produit = det.det3?.produit,
                                        familleid = det.det3?.familleid ?? -1,
                                        sousfamilleid = det.det3?.sousfamilleid ?? -1,
                                        fournisseurid = det.det3?.fournisseurid ?? -1,
                                        tiers = det.det3?.tiers,
                                        sousfamillelibelle = det.det3?.sousfamillelibelle,
                                        famillelibelle = det.det3?.famillelibelle,
                                        qtestock = det.det3?.qtestock ?? decimal.Zero,
                                        ttc = det.det3?.ttc ?? decimal.Zero,
                                        qtestock2 = det.det3?.qtestock2 ?? decimal.Zero,
                                        qteent2 = det.det3?.qteent2 ?? decimal.Zero,
                                        qtesor2 = det.det3?.qtesor2 ?? decimal.Zero,
                                        qtestock3 =det.m3 ?? decimal.Zero,
                                        qteent3 =det.m2 ?? decimal.Zero,
                                        qtesor3 =det.m5  ?? decimal.Zero,
                                    };

                            // Self-match over subquerie5, which re-runs the deferred chain per
                            // row.
                            var subquerie6 = from m in subquerie5
                                 select new
                                 {
                                     // DefaultIfEmpty cannot fire, since each row matches itself.
                                     Details = subquerie5.Where(l2 => l2.produitid==m.produitid).DefaultIfEmpty().AsList(),
                                     m,
                                 };

                // Keeps only tiers and qtestock4 from matched rows.
                var subquerie22 = from det in subquerie6
                                 select new
                                 {
                                     // qtestock4 takes the matched row's qtestock.
                                     det,
                                     det2 = det.Details.Where(l3 => (long?)l3.produitid == det.m.produitid).DefaultIfEmpty().Select(l3 => new journalproduit { tiers = l3?.tiers ?? string.Empty, qtestock4 = l3?.qtestock ?? decimal.Zero }).AsList(),
                                 };

                // One row per same-product pair of subquerie5 rows.
                var subquerie23 = from m in subquerie22
                                 from det2a in m.det2.DefaultIfEmpty()
                                 select new journalproduit {produitid = m.det.m.produitid, qtestock4 = det2a?.qtestock4 ?? decimal.Zero  };


                // Walks resultat again, so det3 is a raw fragment once more.
                var subquerie24= from det in resultat.OrderBy(v=>v.Details.Count)
                                 from det3 in det.Details.DefaultIfEmpty().AsList()
                                 select new
                                 {
                                     // m3 and m4 skip zeros. m2 takes the first match as it is.
                                     det,
                                     det3,
                                     m3 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtestock4 != 0))?.qtestock4,
                                     m2 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid))?.qteent4 ,
                                     m4 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtesor4 != 0))?.qtesor4
                                 };


                          // Each fragment is repeated once per fragment of its group.
                          var subquerie7 = from det in subquerie24
                                           from det4 in det.det.Details.DefaultIfEmpty().AsList()
                                           select new journalproduit
                                    {
                                        // Only the suffix-4 fields come from the lookups. The rest
                                        // are copied from det3.
                                        produitid = det.det3?.produitid ?? -1,
                                        produit = det.det3?.produit,
                                        familleid = det.det3?.familleid ?? -1,
                                        sousfamilleid = det.det3?.sousfamilleid ?? -1,
                                        fournisseurid = det.det3?.fournisseurid ?? -1,
                                        tiers = det.det3?.tiers,
                                        sousfamillelibelle = det.det3?.sousfamillelibelle,
                                        famillelibelle = det.det3?.famillelibelle,
                                        qtestock = det.det3?.qtestock ?? decimal.Zero,
                                        ttc = det.det3?.ttc ?? decimal.Zero,
                                        qtestock2 = det.det3?.qtestock2 ?? decimal.Zero,
                                        qtestock3 = det.det3?.qtestock3 ?? decimal.Zero,
                                        qteent2 = det.det3?.qteent2 ?? decimal.Zero,
                                        qtesor2 = det.det3?.qtesor2 ?? decimal.Zero,
                                        qteent3 = det.det3?.qteent3 ?? decimal.Zero,
                                        qtesor3 = det.det3?.qtesor3 ?? decimal.Zero,
                                        qtestock4 =det.m3 ?? decimal.Zero,
                                        qteent4 = det.m2 ?? decimal.Zero,
                                        qtesor4 =det.m4 ?? decimal.Zero,
                                    };
                            // Rows come back in group order, smallest groups first.
                            return subquerie7.AsList();
        }
/// <summary>
/// Same pipeline as GetList5, but over three ids, and with the non-zero checks only on m3 and m5 in
/// the first pass.
/// </summary>
public static async Task<List<journalproduit>> GetList7(DateTime debut, DateTime fin, List<long>? famille, List<long>? magasinids, long acheteurid, string refproduit)
        {
            // Mutates the caller's list. magasinids must not be null.
            magasinids.Add(-1);
            // The caller's list gains -2 and -3 next. Repeated calls with one list keep appending
            // them.
            magasinids.Add(-2);
            magasinids.Add(-3);


            // Three-id stock scope, as in GetList4.
            var req3 = $"SELECT * FROM stock WHERE magasinid in (-1,-2,-3)";
           
   
            // Stock is read through the static helper only.
            var stockq = await DbHelper.QueryAsync<stock>(req3, new
            {

            });

            // Per-product total feeding qtestock.
            var stockgrou = stockq.GroupBy(v=>v.produitid).Select(l1 => new stock{ qtestock = l1.Sum(v=>v.qtestock), produitid = l1.Key});

            // Same totals feeding qtestockmag2.
            var stockgrou2 = stockq.GroupBy(v=>v.produitid).Select(l1 => new stock{ qtestock = l1.Sum(v=>v.qtestock), produitid = l1.Key});

            
            var repMed = CommonApp.LastMedAppDir;
            var dbhelper = new DbHelper();
            // Second database: _dataSource when set, otherwise the path built from LastMedAppDir.
            var dbhelpermed = new DbHelper(_dataSource ?? "DATA SOURCE=" + repMed + "galvaliamed2016med.exe.db");

            // Manual transfer lines, with both ends of the period included.
            var req = $"SELECT * FROM detbontransfert WHERE bontransfert!=1 AND date>=@debut AND date<=@fin";

            // The static circuit value may restrict the lines to reassortimentinterne.
            if (circuit != "générale") 	
                req += $" AND origineid={(int)(OrigineModeTransaction.reassortimentinterne)}";

            // Always added, because the ids were appended above.
            if (magasinids != null && magasinids.Count > 0)
                req += $" AND (magasinsourceid in ({string.Join(',', magasinids)}) OR magasindestinationid in ({string.Join(',', magasinids)}))";
            // Family condition.
            if (famille != null && famille.Count > 0)
                req += $" AND famillearticleid in ({string.Join(',', famille)})";

            // Buyer condition unless acheteurid is -1.
            if (acheteurid != -1 )
                req += $" AND acheteurid={acheteurid}";
            // Reference condition.
            if (refproduit != null)
                req += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Manual set, first read.
            var dettransfert = await DbHelper.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
            // Manual set, second read.
            var qq = await dbhelper.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
            // Manual set, read from the second database.
            var qq2 = await dbhelpermed.QueryAsync<detbontransfert>(req, new
            {
                debut,
                fin,
                refproduit
            });
            // Merged without deduplication, in the order static, default, second.
            var dettransfertsmanuels = dettransfert.Concat(qq).Concat(qq2).AsList();

            //auto


            var reqa = $"SELECT * FROM detbontransfert WHERE bontransfert=1 AND acheteurid!= 21473 AND origineid!=@origineid AND date>=@debut AND date<=@fin";

           
            // Automatic set with the same store condition. Its base text excludes buyer 21473 and
            // the reassortimentinterne origin.
            if (magasinids != null && magasinids.Count > 0)
                reqa += $" AND (magasinsourceid in ({string.Join(',', magasinids)}) OR magasindestinationid in ({string.Join(',', magasinids)}))";
            // Family condition.
            if (famille != null && famille.Count > 0)
                reqa += $" AND famillearticleid in ({string.Join(',', famille)})";

            // Buyer condition. 21473 here makes the set empty.
            if (acheteurid != -1)
                reqa += $" AND acheteurid={acheteurid}";
            // Reference condition.
            if (refproduit != null)
                reqa += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // origineid binds the @origineid in reqa.
            var detauto = await DbHelper.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne

            });

            // Automatic set, second read.
            var qqa = await dbhelper.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne

            });
            // Automatic set, third read.
            var qq2a = await dbhelpermed.QueryAsync<detbontransfert>(reqa, new
            {
                debut,
                fin,
                refproduit,
                origineid = (int)OrigineModeTransaction.reassortimentinterne
               
            });
            // Feeds the automatic qtesor and qteent fragments.
            var dettransfertsauto = detauto.Concat(qqa).Concat(qq2a).AsList();



            //achat

            var reqdetbl = $"SELECT * FROM detbl WHERE date>=@debut AND date<=@fin";

           
            // Family condition on dated delivery lines.
            if (famille != null && famille.Count > 0)
                reqdetbl += $" AND famillearticleid in ({string.Join(',', famille)})";


            // Reference condition on dated delivery lines.
            if (refproduit != null)
                reqdetbl += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Becomes qteexpediefc.
            var lignesbl = await DbHelper.QueryAsync<detbl>(reqdetbl, new
            {
                debut,
                fin,
                refproduit
            });


            // Invoice headers of the period.
            var reqfacture = $"SELECT * FROM facture WHERE date>=@debut AND date<=@fin";


            // Read through the static helper.
            var factures = await DbHelper.QueryAsync<facture>(reqfacture, new
            {
                debut,
                fin
            });

            // Ids that become the codebl list.
            var factureids = factures.Select(v => v.id).AsList();

            // Lines of invoiced deliveries, selected by invoice id.
            var reqdetblfacture = $"SELECT * FROM detbl WHERE codebl in ({String.Join(',', factureids)})";

           
            // Family condition.
            if (famille != null && famille.Count > 0)
                reqdetblfacture += $" AND famillearticleid in ({string.Join(',', famille)})";
          

            // Reference condition.
            if (refproduit != null)
                reqdetblfacture += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Becomes the positive qteachat fragment.
            var lignesblfacture = await DbHelper.QueryAsync<detbl>(reqdetblfacture, new
            {
                debut,
                fin,
                refproduit
            });

            // Return headers of the period.
            var reqretourachat = $"SELECT * FROM retourachat WHERE date>=@debut AND date<=@fin";

          
            // Read through the static helper.
            var retourachats = await DbHelper.QueryAsync<retourachat>(reqretourachat, new
            {
                debut,
                fin
            });

            // Ids that become the codebl list for return lines.
            var retourachatids = retourachats.Select(v => v.id).AsList();

            // Return lines, matched by header id.
            var reqdetretourachat = $"SELECT * FROM detretourachat WHERE codebl in ({String.Join(',', retourachatids)})";

           
            // Family condition.
            if (famille != null && famille.Count > 0)
                reqdetretourachat += $" AND famillearticleid in ({string.Join(',', famille)})";
           


            // Reference condition.
            if (refproduit != null)
                reqdetretourachat += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Becomes the negative qteachat fragment.
            var lignesretourachat = await DbHelper.QueryAsync<retourachat>(reqdetretourachat, new
            {
                debut,
                fin,
                refproduit
            });




            // For example, 30 units invoiced, 30 delivered by date and 5 returned give fragments
            // qteachat 30, qteachat -5 and qteexpediefc 30.
            var journal = lignesblfacture.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteachat = l3.Sum(v=>v.qte),
                    produitid = l3.Key
                }).Concat(lignesretourachat.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteachat = -l3.Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(lignesbl.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteexpediefc = l3.Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(dettransfertsmanuels.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteent = l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)- l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(dettransfertsmanuels.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qtesor = l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)- l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),
                    produitid = l3.Key
                })).Concat(dettransfertsauto.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                   
                    qtesor = l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)-l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),

                    produitid = l3.Key
                })).Concat(dettransfertsauto.GroupBy(l1 => l1.produitid).Select(l3 => new journalproduit
                {
                    qteent = l3.Where(v=>v.magasindestinationid==(long)Magasins.magasinentrepot && v.magasinsourceid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte)-l3.Where(v=>v.magasinsourceid==(long)Magasins.magasinentrepot && v.magasindestinationid!=(long)Magasins.magasinmedicament).Sum(v=>v.qte),

                    produitid = l3.Key
                })).Concat(stockgrou.GroupBy(l3 => l3.produitid).Select(l1 => new journalproduit
                {
                    qtestock = l1.Sum(v=>v.qtestock),
                    produitid = l1.Key
                })).Concat(stockgrou2.GroupBy(l3 => l3.produitid).Select(l1 => new journalproduit
                {
                    qtestockmag2 = l1.Sum(v=>v.qtestock),
                    produitid = l1.Key
                })).GroupBy(l1 => l1.produitid);

                // Materialises the regrouped journal before the lookups read it.
                var resultat = await journal.SelectAsync(l1 => new
                {
                    Details = l1.AsList(),

                }).ToListAsync();

                // Each stock row collects the stock rows sharing its produitid.
                var subquerie = from m in stockgrou
                                select new
                                {
                                    // The deferred stockgrou is re-evaluated for this inner query.
                                    Details = (from l2 in stockgrou
                                               where l2.produitid == m.produitid
                                               select l2).DefaultIfEmpty().AsList(),
                                    m,
                                };

                // Turns matched stock rows into journalproduit values.
                var subquerie2 = from det in subquerie
                                 select new
                                 {
                                     // det is kept for the qtestock2 assignment in subquerie3.
                                     det,
                                     det2 = det.Details.Where(l3 => (long?)l3.produitid == det.m.produitid).DefaultIfEmpty().Select(l3 => new journalproduit { produit = l3?.produit, produitid = l3?.produitid ?? -1, famillelibelle = l3?.famillelibelle, sousfamillelibelle = l3?.sousfamillelibelle, fournisseurid = l3?.fournisseurid ?? -1, tiers = l3?.tiers ?? string.Empty, familleid = l3?.familleid ?? -1, sousfamilleid = l3?.sousfamilleid ?? -1, qtestock = l3?.qtestock ?? decimal.Zero, ttc = l3?.ttc ?? decimal.Zero }).AsList(),
                                 };

                // qtestock2 takes the grouped three-id total.
                var subquerie3 = from m in subquerie2
                                 from det2a in m.det2.DefaultIfEmpty()
                                 select new journalproduit { produit = det2a?.produit, produitid = det2a?.produitid ?? -1, famillelibelle = det2a?.famillelibelle, sousfamillelibelle = det2a?.sousfamillelibelle, fournisseurid = det2a?.fournisseurid ?? -1, tiers = det2a?.tiers ?? string.Empty, familleid = det2a?.familleid ?? -1, sousfamilleid = det2a?.sousfamilleid ?? -1, qtestock = det2a?.qtestock ?? decimal.Zero, ttc = det2a?.ttc ?? decimal.Zero, qtestock2 = m.det.m.qtestock };

                // The first-pass m2 and m5 skip zero values, as in GetList5.
                var subquerie4 = from det in resultat.OrderBy(v=>v.Details.Count)
                                 from det3 in det.Details.DefaultIfEmpty().AsList()
                                 select new
                                 {
                                     // A zero total is skipped by all three lookups, so m3, m2 and
                                     // m5 become null and then 0 through ??.
                                     det,
                                     det3,
                                     m3 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtestock2 != 0))?.qtestock2,
                                     m2 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qteent2 != 0))?.qteent2,
                                     m5 = ((from w in subquerie3
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtesor2 != 0))?.qtesor2
                                 };


                          // Pairs each fragment with each fragment of its group.
                          var subquerie5 = from det in subquerie4
                                           from det4 in det.det.Details.DefaultIfEmpty().AsList()
                                           select new journalproduit
                                    {
                                        // The suffix-3 fields take the first-pass lookups. The
                                        // other fields are copied from det3.
                                        produitid = det.det3?.produitid ?? -1,
                                        produit = det.det3?.produit,
                                        familleid = det.det3?.familleid ?? -1,
                                        sousfamilleid = det.det3?.sousfamilleid ?? -1,
                                        fournisseurid = det.det3?.fournisseurid ?? -1,
                                        tiers = det.det3?.tiers,
                                        sousfamillelibelle = det.det3?.sousfamillelibelle,
                                        famillelibelle = det.det3?.famillelibelle,
                                        qtestock = det.det3?.qtestock ?? decimal.Zero,
                                        ttc = det.det3?.ttc ?? decimal.Zero,
                                        qtestock2 = det.det3?.qtestock2 ?? decimal.Zero,
                                        qteent2 = det.det3?.qteent2 ?? decimal.Zero,
                                        qtesor2 = det.det3?.qtesor2 ?? decimal.Zero,
                                        qtestock3 =det.m3 ?? decimal.Zero,
                                        qteent3 =det.m2 ?? decimal.Zero,
                                        qtesor3 =det.m5  ?? decimal.Zero,
                                    };

                            // Self-match over subquerie5.
                            var subquerie6 = from m in subquerie5
                                 select new
                                 {
                                     // Each Where re-runs the deferred subquerie5.
                                     Details = subquerie5.Where(l2 => l2.produitid==m.produitid).DefaultIfEmpty().AsList(),
                                     m,
                                 };

                // Reduces matched rows to tiers and qtestock4.
                var subquerie22 = from det in subquerie6
                                 select new
                                 {
                                     // qtestock4 mirrors the matched row's qtestock.
                                     det,
                                     det2 = det.Details.Where(l3 => (long?)l3.produitid == det.m.produitid).DefaultIfEmpty().Select(l3 => new journalproduit { tiers = l3?.tiers ?? string.Empty, qtestock4 = l3?.qtestock ?? decimal.Zero }).AsList(),
                                 };

                // One row per same-product pair.
                var subquerie23 = from m in subquerie22
                                 from det2a in m.det2.DefaultIfEmpty()
                                 select new journalproduit {produitid = m.det.m.produitid, qtestock4 = det2a?.qtestock4 ?? decimal.Zero  };


                // The second-pass m2 has no non-zero check, as in GetList4.
                var subquerie24= from det in resultat.OrderBy(v=>v.Details.Count)
                                 from det3 in det.Details.DefaultIfEmpty().AsList()
                                 select new
                                 {
                                     // m3 and m4 skip zeros, while m2 does not.
                                     det,
                                     det3,
                                     m3 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtestock4 != 0))?.qtestock4,
                                     m2 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid))?.qteent4 ,
                                     m4 = ((from w in subquerie23
                                            select w).FirstOrDefault(l3 => (long?)l3.produitid == det3?.produitid && l3.qtesor4 != 0))?.qtesor4
                                 };


                          // Second pairing pass over the raw fragments.
                          var subquerie7 = from det in subquerie24
                                           from det4 in det.det.Details.DefaultIfEmpty().AsList()
                                           select new journalproduit
                                    {
                                        // The suffix-4 fields come from the lookups. Every other
                                        // field is copied from det3.
                                        produitid = det.det3?.produitid ?? -1,
                                        produit = det.det3?.produit,
                                        familleid = det.det3?.familleid ?? -1,
                                        sousfamilleid = det.det3?.sousfamilleid ?? -1,
                                        fournisseurid = det.det3?.fournisseurid ?? -1,
                                        tiers = det.det3?.tiers,
                                        sousfamillelibelle = det.det3?.sousfamillelibelle,
                                        famillelibelle = det.det3?.famillelibelle,
                                        qtestock = det.det3?.qtestock ?? decimal.Zero,
                                        ttc = det.det3?.ttc ?? decimal.Zero,
                                        qtestock2 = det.det3?.qtestock2 ?? decimal.Zero,
                                        qtestock3 = det.det3?.qtestock3 ?? decimal.Zero,
                                        qteent2 = det.det3?.qteent2 ?? decimal.Zero,
                                        qtesor2 = det.det3?.qtesor2 ?? decimal.Zero,
                                        qteent3 = det.det3?.qteent3 ?? decimal.Zero,
                                        qtesor3 = det.det3?.qtesor3 ?? decimal.Zero,
                                        qtestock4 =det.m3 ?? decimal.Zero,
                                        qteent4 = det.m2 ?? decimal.Zero,
                                        qtesor4 =det.m4 ?? decimal.Zero,
                                    };
                            // Returns the paired rows, n × n per product group.
                            return subquerie7.AsList();
        }




         /// <summary>
         /// Reads precomputed journal rows directly. There is no store or buyer filter. The
         /// codeachateur parameter is passed but not referenced in the SQL.
         /// </summary>
         async static Task<List<journalproduit>> GetList8(DateTime debut, DateTime fin, List<long>? famille, List<long>? magasinids, long acheteurid, string refproduit)
        {

            // Both ends of the period are inclusive.
            var req = $"SELECT * FROM journalproduit WHERE date>=@debut AND date<=@fin";

            // Filters on familleid here, whereas the other queries use famillearticleid.
            if (famille != null && famille.Count > 0)
                req += $" AND familleid in ({string.Join(',', famille)})";


            // The reference clause needs ref, code and codebarre columns in the journalproduit
            // table, the same names the other queries use.
            if (refproduit != null)
                req += $" AND (ref=@refproduit OR code=@refproduit OR CAST(codebarre AS TEXT)=@refproduit)";

            // Dapper maps each column onto the journalproduit property of the same name. The rows
            // come back with their stored quantities, without fragments or pairing.
            var det = await DbHelper.QueryAsync<journalproduit>(req, new
            {
                debut,
                fin,
                refproduit,
                codeachateur=code_user_
                

            });


            // One row per stored record. magasinids and acheteurid are accepted but not used, so
            // the caller's store list is left unchanged.
            return det.AsList();

        }


        /// <summary>
        /// Static, so a value set by one export stays in place for later calls and for every
        /// instance. It overrides the fallback database path in the GetList methods.
        /// </summary>
        static string? _dataSource = null;
        /// <summary>
        /// Running totals across exports. This method only adds to them, so each export adds to
        /// whatever earlier calls left.
        /// </summary>
        static decimal compstock2 = 0;
        /// <summary>
        /// Accumulates stockdarc in the same way that compstock2 accumulates qtestock4.
        /// ExportExcelSource5 never resets either counter.
        /// </summary>
        static decimal compstock3 = 0;
        /// <summary>
        /// Applies the time offset, loads the second database path, builds the journal with
        /// GetList4, narrows it by family and subfamily, and then adds the stock totals to the
        /// static counters. _dataSource must be set before GetList4 runs, or the fallback path is
        /// used.
        /// </summary>
        public async Task ExportExcelSource5()
        {
           
            // decalage is expected as "HH:MM". For example, "02:30" shifts both debut and fin
            // forward by 2 h 30 min. The shifted values are written back to the properties, so
            // each run shifts them again.
            if (decalage != "00:00")
            {
                // For "02:30" this gives ["02", "30"], and anything after a second colon is
                // ignored. A value without a colon gives one element, so split[1] throws
                // IndexOutOfRangeException before debut or fin changes.
                var split = decalage.Split(':');

                // No range check is made on either part. Both go straight to AddHours and
                // AddMinutes.
                var f1y = split[0].ToInt();
                var f2y = split[1].ToInt();

                // DateTime is immutable, so assigning the results back is what makes the shift
                // apply.
                debut = debut.AddHours(f1y);
                debut = debut.AddMinutes(f2y);

                // fin gets exactly the same offset, so the length of the period is kept.
                fin = fin.AddHours(f1y);
                fin = fin.AddMinutes(f2y);
            }

            // The path is relative, so the file is looked up in the process's current directory.
            // File.ReadAllText throws if it cannot be read, and the export stops before any query
            // runs.
            var json = File.ReadAllText("appsettings.json");
            // Only the Db setting of ApplicationSettings is used here.
            var appsettings = json.FromJson<ApplicationSettings>();
            // Stored in the static field. From here on, every GetList method uses this database as
            // its second source, for all instances, until _dataSource is assigned again.
            _dataSource = $"DATA SOURCE={appsettings.Db};PRAGMA journal_mode=WAL;";


            // This export always uses GetList4, with the three-id stock scope.
            var res1 = await GetList4(debut, fin, FamilleLabo, magasinids, IdAcheteur,refproduit);
         

            // Family selection. When it is empty, the family filter is skipped and all rows
            // remain.
            var listîem = FamillesArticle.AsList();

            // The full filter list is loaded so that the selection size can be compared against it
            // in BoolComparer.
            var liste = await ListeGeneriqueFiltre2();
          

            // The family filter applies only when some families are selected and BoolComparer
            // accepts the two counts.
            if (listîem.Count > 0 && BoolComparer(listîem.Count, liste.Count))
            {
                // Rows with familleid -1, which come from a null fragment, drop out whenever this
                // filter applies.
                res1 = res1.Where(v => listîem.Contains(v.familleid)).AsList();
   

            }

            // Subfamily selection, kept in its own list.
            var listïem = sousfamille.AsList();

            
            // The subfamily filter is checked against the same full list size used for families.
            if (listïem.Count > 0 && BoolComparer(listïem.Count, liste.Count))
            {
                // Runs after the family filter, so a row must pass both when both apply. Rows with
                // sousfamilleid -1 drop out here.
                res1 = res1.Where(v => listïem.Contains(v.sousfamilleid)).AsList();

            }
            // stockmagph is reset on every row first, so a row that hits any continue keeps 0.
            for (int i = 0; i < res1?.Count; i++)
            {
                // Every row is visited, including the repeated pair rows, so each copy gets its
                // own stockmagph.
                res1[i].stockmagph = decimal.Zero;
                // Rows with no second-pass stock (qtestock4 of zero) never receive a store stock
                // value.
                if (res1[i].qtestock4 == decimal.Zero)
                        continue;

                    // The "PHXX" code with the medicine store check skips the row.
                    if (CheckMedoc(Magasins.magasinmedicament) && Codepharmacie  == "PHXX")
                        continue;

                // Compared with ordinal string equality, so "ph01" does not match.
                const string retourstockCodepharmacie = "PH01";

                    // Only code "PH01" gets past this point.
                    if (Codepharmacie != retourstockCodepharmacie)
                        continue;

                    // CheckMedoc is called again with the same argument. Reaching the assignment
                    // needs Codepharmacie equal to "PH01" and CheckMedoc returning true.
                    if (!( CheckMedoc(Magasins.magasinmedicament)))
                        continue;

                    // The row's stock total plus the first-pass lookup value. For example,
                    // qtestock2 12 and qtestock3 5 give stockmagph 17.
                    res1[i].stockmagph = res1[i].qtestock2 + res1[i].qtestock3;
            }
   
        
   
                // Each product's rows are summed into the static counters. Because rows are
                // repeated per fragment pair, a product with 3 fragments contributes its qtestock4
                // values from 9 rows.
                res1.GroupBy(v => v.produitid).AsList().ForEach(l4 =>

                {
                
                    // A product whose rows carry qtestock4 10 and that has 3 fragments adds 9 × 10
                    // = 90 to compstock2, provided no row was removed by the family or subfamily
                    // filter.
                    compstock2 += l4.Sum(v => v.qtestock4);


                    // stockdarc is never set by the GetList methods, so it contributes only
                    // whatever value the rows already carry.
                    compstock3 += l4.Sum(v => v.stockdarc);

                });

        }
    }
}
