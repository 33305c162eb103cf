// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. This file: the reads, computed from the program's database by the SQL the
// program itself holds for the same figures (the function getjournalproduit and the stock views and
// functions of src/Database) or by the queries of its own local path (the payment list of
// creglementCollectionViewModel.Getcollection, the product list of produit.GetProduitInfo, the
// masterviews of mydbinit.GetListMasterview, the report table masterreports).
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;

namespace UrlwebApi
{
    public sealed class Reads
    {
        readonly Db db;

        public Reads(Db db) => this.db = db;

        // The product journal (02-views.sql) with the stock display on: the lines that move the
        // stock, with the settings the program passes it (mydbinit.ignoreticket, isproduction,
        // ignorecfacture, ischiffrage), filtered as filterproduit says.
        const string Journal = @"getjournalproduit(@produitid, NULL, @fournisseurid, @datedebut, @datefin, true, true, true, true,
    @sites, @familles, @sousfamilles, NULL, true, galvalia_setting_flag('ignoreticket'), true, @categories, @category4s,
    galvalia_setting_flag('isproduction'), galvalia_setting_bool('ignorecfacture'), galvalia_setting_bool('ischiffrage'))";

        static void Bind(NpgsqlParameterCollection p, FilterProduit f)
        {
            Db.Add(p, "produitid", f.produitid, NpgsqlDbType.Bigint);
            Db.Add(p, "fournisseurid", f.fournisseurid, NpgsqlDbType.Bigint);
            Db.Add(p, "datedebut", Db.Day(f.datedebut), NpgsqlDbType.Timestamp);
            Db.Add(p, "datefin", Db.Day(f.datefin), NpgsqlDbType.Timestamp);
            Db.Add(p, "sites", Db.Ids(f.siteid), NpgsqlDbType.Array | NpgsqlDbType.Integer);
            Db.Add(p, "familles", Db.Ids(f.familleid), NpgsqlDbType.Array | NpgsqlDbType.Integer);
            Db.Add(p, "sousfamilles", Db.Ids(f.sousfamilleid), NpgsqlDbType.Array | NpgsqlDbType.Integer);
            Db.Add(p, "categories", Db.Ids(f.categoryid), NpgsqlDbType.Array | NpgsqlDbType.Integer);
            Db.Add(p, "category4s", Db.Ids(f.category4id), NpgsqlDbType.Array | NpgsqlDbType.Integer);
        }

        /// <summary>
        /// stock/Getetatdestock (etatstockView): one etatstock row per product (or variant) and site.
        /// The rows are the stocks rows of the stock views vproduitstocks / vproduit2stocks, and the
        /// product, variant and site of any journal line of the period; a product's own row counts its
        /// variants' lines too (05-stock.sql), so it keeps only what its variant rows do not hold, and
        /// is left out where they hold it all: each unit is counted once. The period's quantities come
        /// from the journal (achat: receptions and purchase invoices; retourachat: supplier returns
        /// and credit notes; vente: delivery notes, invoices, tickets; retourvente: returns, credit
        /// notes, ticket returns; entrer / sortie: the stock documents, transfers, inventory gaps,
        /// production); stock is the stocks row's quantity, or with an end date the stock at the end
        /// of that day (galvalia_stock_quantity, 05-stock.sql; a product's own row less its
        /// variants'); valstk is that stock at the product's sale price (pvttc, ttc_vente).
        /// </summary>
        public List<Dictionary<string, object>> Etatdestock(FilterProduit f) => db.Rows(@"
WITH j AS (
    SELECT l.vproduitid AS produitid, l.vsiteid AS siteid, COALESCE(l.vtaille, '') AS taille, COALESCE(l.vcouleur, '') AS couleur,
        min(l.vproduitcode) AS code, min(l.vreference) AS reference, min(l.vproduitlibelle) AS libelle,
        COALESCE(sum(l.vqteentree) FILTER (WHERE l.vtypeid IN (9, 10)), 0) AS achat,
        COALESCE(sum(l.vqtesortie) FILTER (WHERE l.vtypeid IN (11, 12)), 0) AS retourachat,
        COALESCE(sum(l.vqtesortie) FILTER (WHERE l.vtypeid IN (2, 3, 4)), 0) AS vente,
        COALESCE(sum(l.vqteentree) FILTER (WHERE l.vtypeid IN (4, 5, 6)), 0) AS retourvente,
        COALESCE(sum(l.vqteentree) FILTER (WHERE l.vtypeid >= 13), 0) AS entrer,
        COALESCE(sum(l.vqtesortie) FILTER (WHERE l.vtypeid >= 13), 0) AS sortie
    FROM " + Journal + @" l
    GROUP BY 1, 2, 3, 4),
s AS (
    SELECT produitid, NULL::bigint AS produit2id, produitcode AS code, reference, produitlibelle AS libelle, '' AS taille,
        '' AS couleur, siteid, qtestock - v.held AS qtestock, familleid, sousfamilleid, categoryid, category4id, fournisseurid
    FROM vproduitstocks p CROSS JOIN LATERAL (SELECT count(*) AS n, COALESCE(sum(w.qtestock), 0) AS held FROM vproduit2stocks w
        WHERE w.produitid = p.produitid AND w.siteid = p.siteid) v
    WHERE siteid > 0 AND (v.n = 0 OR qtestock <> v.held)
    UNION ALL
    SELECT produitid, produit2id, produit2code, reference, produitlibelle, COALESCE(taillelibelle, ''), COALESCE(couleurlibelle, ''),
        siteid, qtestock, familleid, sousfamilleid, categoryid, category4id, fournisseurid
    FROM vproduit2stocks WHERE siteid IS NOT NULL),
sf AS (
    SELECT * FROM s
    WHERE (@produitid IS NULL OR produitid = @produitid) AND (@fournisseurid IS NULL OR fournisseurid = @fournisseurid)
        AND (COALESCE(cardinality(@sites), 0) = 0 OR siteid = ANY (@sites))
        AND (COALESCE(cardinality(@familles), 0) = 0 OR familleid = ANY (@familles))
        AND (COALESCE(cardinality(@sousfamilles), 0) = 0 OR sousfamilleid = ANY (@sousfamilles))
        AND (COALESCE(cardinality(@categories), 0) = 0 OR categoryid = ANY (@categories))
        AND (COALESCE(cardinality(@category4s), 0) = 0 OR category4id = ANY (@category4s))),
r AS (
    SELECT COALESCE(sf.produitid, j.produitid) AS produitid, COALESCE(sf.siteid, j.siteid) AS siteid,
        CASE WHEN sf.produitid IS NOT NULL THEN sf.produit2id ELSE
            (SELECT p2.produit2id FROM produit2s p2 LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
                LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
             WHERE j.taille || j.couleur <> '' AND p2.produitid = j.produitid AND COALESCE(ta.taillelibelle, '') = j.taille
                AND COALESCE(co.couleurlibelle, '') = j.couleur ORDER BY p2.produit2id LIMIT 1) END AS produit2id,
        COALESCE(sf.code, j.code) AS code, COALESCE(sf.reference, j.reference) AS reference, COALESCE(sf.libelle, j.libelle) AS libelle,
        COALESCE(sf.couleur, j.couleur) AS couleur, COALESCE(sf.taille, j.taille) AS taille, COALESCE(sf.qtestock, 0) AS qtestock,
        COALESCE(j.achat, 0) AS achat, COALESCE(j.retourachat, 0) AS retourachat, COALESCE(j.vente, 0) AS vente,
        COALESCE(j.retourvente, 0) AS retourvente, COALESCE(j.entrer, 0) AS entrer, COALESCE(j.sortie, 0) AS sortie
    FROM sf FULL JOIN j ON j.produitid = sf.produitid AND j.siteid = sf.siteid AND j.taille = sf.taille AND j.couleur = sf.couleur)
SELECT r.code AS produit2code, r.reference, r.libelle AS produitlibelle, r.couleur AS couleurlibelle, r.taille AS taillelibelle,
    COALESCE(p.ttc_vente, 0) AS pvttc, round(k.stock * COALESCE(p.ttc_vente, 0), 3) AS valstk, r.achat, r.vente, r.retourachat,
    r.retourvente, r.entrer, r.sortie, k.stock, si.libelle AS sitelibelle
FROM r
    JOIN produits p ON p.produitid = r.produitid
    LEFT JOIN sites si ON si.siteid = r.siteid
    CROSS JOIN LATERAL (SELECT CASE WHEN @datefin IS NULL THEN r.qtestock
        ELSE galvalia_stock_quantity(r.siteid, r.produitid, r.produit2id, (@datefin::date + 1)::timestamp)
            - CASE WHEN r.produit2id IS NULL THEN COALESCE((SELECT sum(galvalia_stock_quantity(r.siteid, r.produitid, p2.produit2id,
                (@datefin::date + 1)::timestamp)) FROM produit2s p2 WHERE p2.produitid = r.produitid), 0) ELSE 0 END END AS stock) k
ORDER BY r.libelle, r.produitid, r.taille, r.couleur, si.libelle", p => Bind(p, f));

        /// <summary>
        /// produit/Getmvtsproduits (mvtsproduitsView): one mvtsproduits row per journal line that
        /// moves the stock; achat / vente are the line's price (ttc) on a purchase / sale line,
        /// intitule the document kind and its customer or supplier, time the document's time.
        /// </summary>
        public List<Dictionary<string, object>> Mvtsproduits(FilterProduit f) => db.Rows(@"
SELECT l.vproduitcode AS produitcode, l.vreference AS reference, l.vproduitlibelle AS produitlibelle, l.vcouleur AS couleurlibelle,
    l.vtaille AS taillelibelle, CASE WHEN l.vdoctype = 'Achat' THEN COALESCE(l.vttc, 0) ELSE 0 END AS achat,
    CASE WHEN l.vdoctype = 'Vente' THEN COALESCE(l.vttc, 0) ELSE 0 END AS vente, l.vqteentree AS entrer, l.vqtesortie AS sortie,
    COALESCE(l.vdocnumero, 0)::numeric AS docnumero, l.vdate AS date, to_char(l.vdate, 'HH24:MI:SS') AS time,
    concat_ws(' ', l.vdoclibelle, l.vtiers) AS intitule, COALESCE(l.vsiteid, 0) AS siteid, l.vsitelibelle AS sitelibelle
FROM " + Journal + @" l
ORDER BY l.vdate, l.vdocnumero, l.vdetid", p => Bind(p, f));

        /// <summary>
        /// creglement/Getcollection (creglementCollectionViewModel.Refresh): the payments as its
        /// local path Getcollection reads them: the filter's days, modes, statuses and group, the
        /// projection of creglement.GetfichesuivedetInfo (its related rows and computed members) and
        /// documentnumero, the paid document's number, or for a payment spread over several
        /// documents (documentid 0) the numbers of its creglementdets' documents joined by spaces.
        /// </summary>
        public List<Dictionary<string, object>> Creglements(CreglementFilter f) => db.Rows(@"
SELECT r.*, row_to_json(c) AS client, row_to_json(s) AS site, row_to_json(m) AS modereglement, row_to_json(st) AS statusreglement,
    row_to_json(ab) AS agenceb, row_to_json(b) AS bordereau, row_to_json(e) AS employee, to_jsonb(u) - 'password' AS ""user"",
    (r.typeid <> 4 AND r.documentid = 0) AS docmultiple,
    CASE r.typeid WHEN 0 THEN 'Facture' WHEN 1 THEN 'Ticket' WHEN 2 THEN 'BL' WHEN 3 THEN 'Commande' WHEN 5 THEN 'Avoir'
        WHEN 6 THEN 'Retour' WHEN 77 THEN 'Impayé' ELSE 'Acompte' END AS documenttype,
    CASE WHEN r.typeid >= 3 THEN r.montant ELSE r.nonaffecte END AS nonaffecte,
    CASE WHEN b.bordereauid IS NOT NULL THEN bab.libelle ELSE '' END AS agencebord,
    CASE WHEN r.montantbordereau > 0 THEN r.montantbordereau ELSE r.montantnet END AS montantbordereau,
    CASE WHEN r.statusreglementid = 4 AND r.montantnet - r.acompteimpaye >= 0 THEN round(r.montantnet - r.acompteimpaye, 3)
        ELSE 0 END AS resteimpaye,
    CASE WHEN r.documentid <= 0 THEN COALESCE((SELECT string_agg(n.num, ' ' ORDER BY d.creglementdetid) FROM creglementdets d
            CROSS JOIN LATERAL (SELECT CASE d.typeid
                WHEN 0 THEN (SELECT cfacturenumero::text FROM cfactures WHERE cfactureid = d.documentid)
                WHEN 1 THEN (SELECT cticketnumero::text FROM ctickets WHERE cticketid = d.documentid)
                WHEN 2 THEN (SELECT cblnumero::text FROM cbls WHERE cblid = d.documentid)
                WHEN 3 THEN (SELECT ccommandenumero::text FROM ccommandes WHERE ccommandeid = d.documentid) END AS num) n
            WHERE d.creglementid = r.creglementid AND d.documentid > 0 AND n.num <> ''), '')
        ELSE COALESCE(CASE r.typeid
            WHEN 0 THEN (SELECT cfacturenumero::text FROM cfactures WHERE cfactureid = r.documentid)
            WHEN 1 THEN (SELECT cticketnumero::text FROM ctickets WHERE cticketid = r.documentid)
            WHEN 2 THEN (SELECT cblnumero::text FROM cbls WHERE cblid = r.documentid)
            WHEN 3 THEN (SELECT ccommandenumero::text FROM ccommandes WHERE ccommandeid = r.documentid) END, '') END AS documentnumero
FROM creglements r
    LEFT JOIN clients c ON c.clientid = r.clientid
    LEFT JOIN sites s ON s.siteid = r.siteid
    LEFT JOIN modereglements m ON m.modereglementid = r.modereglementid
    LEFT JOIN statusreglements st ON st.statusreglementid = r.statusreglementid
    LEFT JOIN agencebs ab ON ab.agencebid = r.agencebid
    LEFT JOIN bordereaus b ON b.bordereauid = r.bordereauid
    LEFT JOIN agencebs bab ON bab.agencebid = b.agencebid
    LEFT JOIN employees e ON e.employeeid = r.employeeid
    LEFT JOIN users u ON u.userid = r.userid
WHERE (@d1 IS NULL OR r.date::date >= @d1::date) AND (@d2 IS NULL OR r.date::date <= @d2::date)
    AND (@e1 IS NULL OR r.echeance::date >= @e1::date) AND (@e2 IS NULL OR r.echeance::date <= @e2::date)
    AND (COALESCE(cardinality(@modes), 0) = 0 OR r.modereglementid = ANY (@modes))
    AND (COALESCE(cardinality(@status), 0) = 0 OR r.statusreglementid = ANY (@status))
    AND (@groupeid IS NULL OR CASE @groupetype WHEN 'Client' THEN r.clientid = @groupeid
        WHEN 'Utilisateur' THEN r.userid = @groupeid WHEN 'Commercial' THEN r.employeeid = @groupeid
        WHEN 'Mois' THEN extract(year FROM r.date) = @groupeid / 100 AND extract(month FROM r.date) = @groupeid % 100
        ELSE true END)", p =>
        {
            Db.Add(p, "d1", Db.Day(f.DateDebut), NpgsqlDbType.Timestamp);
            Db.Add(p, "d2", Db.Day(f.DateFin), NpgsqlDbType.Timestamp);
            Db.Add(p, "e1", Db.Day(f.DateDebut2), NpgsqlDbType.Timestamp);
            Db.Add(p, "e2", Db.Day(f.DateFin2), NpgsqlDbType.Timestamp);
            Db.Add(p, "modes", Db.Ids(f.ModeIds), NpgsqlDbType.Array | NpgsqlDbType.Integer);
            Db.Add(p, "status", Db.Ids(f.StatusIds), NpgsqlDbType.Array | NpgsqlDbType.Integer);
            Db.Add(p, "groupetype", f.GroupeType, NpgsqlDbType.Text);
            Db.Add(p, "groupeid", string.IsNullOrEmpty(f.GroupeType) ? null : f.GroupeId, NpgsqlDbType.Bigint);
        });

        /// <summary>lookup/modes, lookup/status, lookup/users: the tables the local path lists (users without their password).</summary>
        public List<Dictionary<string, object>> Lookup(string name) => db.Rows(name switch
        {
            "modes" => "SELECT * FROM modereglements ORDER BY modereglementid",
            "status" => "SELECT * FROM statusreglements ORDER BY statusreglementid",
            _ => "SELECT userid, login, userdroitid, societeid, agencebid, clientid, employeeid, siteid, plafonremise FROM users ORDER BY userid",
        });

        /// <summary>
        /// produit/Getcollectionproduit (produitCollectionViewModel.Refresh, which sends an empty
        /// filter): the products with the related rows produit.GetProduitInfo projects.
        /// </summary>
        public List<Dictionary<string, object>> Produits(FilterProduit f) => db.Rows(@"
SELECT p.*, row_to_json(fa) AS famille, row_to_json(sf) AS sousfamille, row_to_json(c1) AS category, row_to_json(u) AS unite,
    row_to_json(fr) AS fournisseur
FROM produits p
    LEFT JOIN familles fa ON fa.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
WHERE (@produitid IS NULL OR p.produitid = @produitid) AND (@fournisseurid IS NULL OR p.fournisseurid = @fournisseurid)
    AND (COALESCE(cardinality(@familles), 0) = 0 OR p.familleid = ANY (@familles))
    AND (COALESCE(cardinality(@sousfamilles), 0) = 0 OR p.sousfamilleid = ANY (@sousfamilles))
    AND (COALESCE(cardinality(@categories), 0) = 0 OR p.categoryid = ANY (@categories))
    AND (COALESCE(cardinality(@category4s), 0) = 0 OR p.category4id = ANY (@category4s))
ORDER BY p.produitid", p => Bind(p, f));

        /// <summary>
        /// MasterView/Getmasterviewbyclassename/{name} (ApiCollectionViewModel.Affectcolumns): the
        /// screen's first standard or public masterview (mydbinit.GetListMasterview without a user:
        /// the call names none) and its visible masterviewdets by ordree, as packmasterviews; null
        /// when the screen has none.
        /// </summary>
        public Dictionary<string, object> Masterview(string classename)
        {
            var views = db.Rows("SELECT * FROM masterviews WHERE classename = @c AND (standard OR ispublic) ORDER BY masterviewid LIMIT 1",
                p => Db.Add(p, "c", classename, NpgsqlDbType.Text));
            if (views.Count == 0) return null;
            var dets = db.Rows("SELECT * FROM masterviewdets WHERE masterviewid = @id AND visible ORDER BY ordree",
                p => Db.Add(p, "id", views[0]["masterviewid"], NpgsqlDbType.Integer));
            return new Dictionary<string, object> { ["masterviews"] = views[0], ["masterviewdets"] = dets };
        }

        /// <summary>Initprint/Getreportbyname/{name} (PrintService): the first masterreports row of that libelle, or null.</summary>
        public Dictionary<string, object> Report(string name)
        {
            var rows = db.Rows("SELECT * FROM masterreports WHERE libelle = @n ORDER BY masterreportid LIMIT 1",
                p => Db.Add(p, "n", name, NpgsqlDbType.Text));
            return rows.Count == 0 ? null : rows[0];
        }
    }
}
