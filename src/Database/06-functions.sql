-- Functions the program calls by name in its own SQL. Load after 01-tables.sql to 05-stock.sql.
--
-- The program passes its values as parameters (FromSql / SqlQuery with interpolated values), so
-- each signature takes the types Npgsql sends for them: int -> integer, long -> bigint,
-- string -> text, DateTime -> timestamp without time zone (departmentContext turns on Npgsql's
-- legacy timestamp behaviour). The rows come back by column name into the mapped row classes.

-- ---------------------------------------------------------------------------------------------------
-- getstock(siteid): the products with their stock at one site, read into vproduitstock (the till's
-- product list ListProduitsCaisseBG.xaml.cs remplirprod and LookupProduits, produitfavoriview.xaml.cs,
-- produitshowView.xaml.cs). The rows of vproduitstocks (02-views.sql), each product once (the view
-- repeats it for each of its stocks rows) with the stocks row of that site (produit2id null), plus the
-- other columns the callers select, from produits and unites. A product with
-- no stocks row there has qtestock 0 and siteid 0, as in the view: the callers keep the rows of their
-- site or of site 0.
-- ---------------------------------------------------------------------------------------------------
CREATE FUNCTION getstock(p_siteid integer)
RETURNS TABLE (produitid bigint, barcode2 text, reference text, produitlibelle text, produitlibellecourt text,
               produitcode text, typeproduitid integer, ht_vente numeric, ttc_vente numeric, tvavente numeric,
               fodecvente numeric, dcvente numeric, taxefamilleid integer, promoactif boolean, remiseduau numeric,
               remise_vente numeric, remise_achat numeric, ht_achat numeric, ttc_achat numeric, tvaachat numeric,
               fodecachat numeric, dcachat numeric, declinaison boolean, codepromoid integer,
               datepremption timestamp without time zone, datedebutremise timestamp without time zone,
               datefinremise timestamp without time zone, isfidelite boolean, ispack boolean, tarifid integer,
               tarif text, remise_max numeric, familleid integer, famillelibelle text, sousfamilleid integer,
               sousfamillelibelle text, categoryid integer, categorylibelle text, category2id integer,
               category2libelle text, category3id integer, category3libelle text, category4id integer,
               category4libelle text, fournisseurid bigint, fournisseur text, uniteid integer, unitevente text,
               uniteachat text, unitestockage text, isvente boolean, isachat boolean, isstock boolean,
               groupeid integer, groupelibelle text, qtestock numeric, siteid integer, stockinducator text,
               entreeencour numeric, cout_revient numeric, prix_revient numeric, dernachat numeric)
LANGUAGE sql STABLE AS $$
SELECT v.produitid, v.barcode2, v.reference, v.produitlibelle, v.produitlibellecourt, v.produitcode, v.typeproduitid,
    v.ht_vente, v.ttc_vente, v.tvavente, v.fodecvente, v.dcvente, v.taxefamilleid, v.promoactif, v.remiseduau,
    v.remise_vente, v.remise_achat, v.ht_achat, v.ttc_achat, v.tvaachat, v.fodecachat, v.dcachat, v.declinaison,
    (p.codepromoid)::integer, (p.datepremption)::timestamp without time zone, v.datedebutremise, v.datefinremise,
    v.isfidelite, COALESCE((p.ispack)::boolean, false), (p.tarifid)::integer, v.tarif, v.remise_max, v.familleid,
    v.famillelibelle, v.sousfamilleid, v.sousfamillelibelle, v.categoryid, v.categorylibelle, v.category2id,
    v.category2libelle, v.category3id, v.category3libelle, v.category4id, v.category4libelle, v.fournisseurid,
    v.fournisseur, (p.uniteid)::integer, v.unitevente, (u.uniteachat)::text, (u.unitestockage)::text, v.isvente,
    v.isachat, v.isstock, v.groupeid, v.groupelibelle, COALESCE((st.qtestock)::numeric, 0),
    COALESCE((st.siteid)::integer, 0), NULL::text, COALESCE((st.entreeencour)::numeric, 0), v.cout_revient,
    v.prix_revient, v.dernachat
FROM (SELECT DISTINCT ON (produitid) * FROM vproduitstocks ORDER BY produitid) v
    JOIN produits p ON p.produitid = v.produitid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN LATERAL (SELECT s.qtestock, s.siteid, s.entreeencour FROM stocks s WHERE s.produitid = p.produitid
                       AND s.siteid = p_siteid AND s.produit2id IS NULL ORDER BY s.stockid LIMIT 1) st ON true
$$;

-- ---------------------------------------------------------------------------------------------------
-- getstockprolongee(siteid, produitid, reference): the variants (size/colour) offered for a product
-- picked in the till's product list, with their stock at the site, read into vproduit2stock
-- (ListProduitsCaisse.xaml.cs remplirprod2). The reference is the product's, upper-cased, or null
-- when it has none: the variants of every product of that reference are offered (setproduct2 looks a
-- chosen variant's own product up in the list, which may be another than the one picked), otherwise
-- the product's own. The rows of vproduit2stocks (02-views.sql), each variant once with the stocks row
-- of that site, plus the other columns the caller selects, from produits and unites.
-- ---------------------------------------------------------------------------------------------------
CREATE FUNCTION getstockprolongee(p_siteid integer, p_produitid bigint, p_reference text)
RETURNS TABLE (produitid bigint, produit2code text, barcode2 text, reference text, produitlibelle text,
               produitlibellecourt text, produitcode text, ht_vente numeric, ttc_vente numeric, tvavente numeric,
               fodecvente numeric, dcvente numeric, taxefamilleid integer, promoactif boolean, remiseduau numeric,
               remise_vente numeric, remise_achat numeric, ht_achat numeric, ttc_achat numeric, tvaachat numeric,
               fodecachat numeric, dcachat numeric, declinaison boolean, codepromoid integer,
               datepremption timestamp without time zone, datedebutremise timestamp without time zone,
               datefinremise timestamp without time zone, isfidelite boolean, ispack boolean, tarifid integer,
               tarif text, remise_max numeric, familleid integer, famillelibelle text, sousfamilleid integer,
               sousfamillelibelle text, categoryid integer, categorylibelle text, category2id integer,
               category2libelle text, category3id integer, category3libelle text, category4id integer,
               category4libelle text, fournisseurid bigint, fournisseur text, uniteid integer, unitevente text,
               uniteachat text, unitestockage text, isvente boolean, isachat boolean, isstock boolean,
               groupeid integer, qtestock numeric, siteid integer, ordree integer, produit2id bigint,
               tailleid integer, taillelibelle text, couleurid integer, couleurlibelle text, couleurcode text,
               stockinducator text, entreeencour numeric)
LANGUAGE sql STABLE AS $$
SELECT v.produitid, v.produit2code, v.barcode2, v.reference, v.produitlibelle, v.produitlibellecourt, v.produitcode,
    v.ht_vente, v.ttc_vente, v.tvavente, v.fodecvente, v.dcvente, v.taxefamilleid, v.promoactif, v.remiseduau,
    v.remise_vente, v.remise_achat, v.ht_achat, v.ttc_achat, v.tvaachat, v.fodecachat, v.dcachat, v.declinaison,
    (p.codepromoid)::integer, (p.datepremption)::timestamp without time zone, v.datedebutremise, v.datefinremise,
    v.isfidelite, COALESCE((p.ispack)::boolean, false), (p.tarifid)::integer, v.tarif, v.remise_max, v.familleid,
    v.famillelibelle, v.sousfamilleid, v.sousfamillelibelle, v.categoryid, v.categorylibelle, v.category2id,
    v.category2libelle, v.category3id, v.category3libelle, v.category4id, v.category4libelle, v.fournisseurid,
    v.fournisseur, (p.uniteid)::integer, v.unitevente, (u.uniteachat)::text, (u.unitestockage)::text, v.isvente,
    v.isachat, v.isstock, v.groupeid, COALESCE((st.qtestock)::numeric, 0), (st.siteid)::integer, v.ordree,
    v.produit2id, v.tailleid, v.taillelibelle, v.couleurid, v.couleurlibelle, v.couleurcode, v.stockinducator,
    COALESCE((st.entreeencour)::numeric, 0)
FROM (SELECT DISTINCT ON (produit2id) * FROM vproduit2stocks WHERE produitid = p_produitid OR upper(reference) = p_reference
      ORDER BY produit2id) v
    JOIN produits p ON p.produitid = v.produitid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN LATERAL (SELECT s.qtestock, s.siteid, s.entreeencour FROM stocks s WHERE s.produit2id = v.produit2id
                       AND s.siteid = p_siteid ORDER BY s.stockid LIMIT 1) st ON true
$$;

-- ---------------------------------------------------------------------------------------------------
-- getstockbydateid(produitid, [produit2id,] siteid, date): the stock of a product at a site before a
-- date, with the usestockdepart setting (inventaireViewModel.AddproduitStockactuel.cs getstockactuel: the stock a count
-- line records when it is scanned; editmultiple.RemplirGriddet.cs getstockactuel). It is the stock of
-- 05-stock.sql's rules (galvalia_stock_quantity) counting only the movements dated before the date,
-- as the callers' own sum does without the setting. The variant form is called in size/colour mode
-- (Istaillecouleur): a variant above 0 gives that variant's stock; 0 (a count line without a
-- variant), like the form without a variant, gives the product's, which counts all its variants, as
-- the callers' sum reads "produit2id > 0 ? x.produit2id == produit2id : true".
-- ---------------------------------------------------------------------------------------------------
CREATE FUNCTION getstockbydateid(p_produitid bigint, p_produit2id bigint, p_siteid integer,
                                 p_date timestamp without time zone) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT galvalia_stock_quantity(p_siteid, p_produitid, CASE WHEN p_produit2id > 0 THEN p_produit2id END, p_date)
$$;

CREATE FUNCTION getstockbydateid(p_produitid bigint, p_siteid integer, p_date timestamp without time zone)
RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT getstockbydateid(p_produitid, 0, p_siteid, p_date)
$$;
