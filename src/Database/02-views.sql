-- Views that departmentContext maps with ToView (OnModelCreating), one per view class.
-- Plainest working form: each column is taken from the table it comes from, cast to the type of
-- the view class property; a column with no source in the tables, or that no screen reads, is a
-- typed constant. The report views compute what their screens filter, group or sum; the lines and
-- operations they share are in two views the program does not map (galvalia_document_lines,
-- galvalia_report_operations), beside the function getjournalproduit that the journals call.
-- Load after 01-tables.sql.

CREATE VIEW detbonentreeviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.bonentreedate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    ''::text AS docorigine3,
    COALESCE((d.bonentreeid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detbonentreeid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    0::numeric AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    0::numeric AS remise2,
    0::numeric AS remise3,
    0::numeric AS remiseg,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detbonentrees d
    JOIN bonentrees h ON h.bonentreeid = d.bonentreeid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detbonsortieviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.bonsortiedate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    ''::text AS docorigine3,
    COALESCE((d.bonsortieid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detbonsortieid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    0::numeric AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    0::numeric AS remise2,
    0::numeric AS remise3,
    0::numeric AS remiseg,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detbonsorties d
    JOIN bonsorties h ON h.bonsortieid = d.bonsortieid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detcavoirviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cavoirdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    (SELECT b.cbrnumero FROM detcbrs l JOIN cbrs b ON b.cbrid = l.cbrid WHERE l.detcbrid = d.detcbrid)::text AS docorigine1,
    ''::text AS docorigine2,
    ''::text AS docorigine3,
    ''::text AS docorigine4,
    COALESCE((d.cavoirid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detcavoirid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detcavoirs d
    JOIN cavoirs h ON h.cavoirid = d.cavoirid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detcbltviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cbltdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.cbltid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detcbltid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detcblts d
    JOIN cblts h ON h.cbltid = d.cbltid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detcblviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cbldate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    (SELECT c.ccommandenumero FROM detccs l JOIN ccommandes c ON c.ccommandeid = l.ccommandeid WHERE l.detccid = d.detccid)::text AS docorigine1,
    (SELECT v.cdevisnumero FROM detcdeviss l JOIN cdeviss v ON v.cdevisid = l.cdevisid WHERE l.detcdevisid = d.detcdevisid)::text AS docorigine2,
    COALESCE((d.cblid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detcblid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detcbls d
    JOIN cbls h ON h.cblid = d.cblid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detcbrviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cbrdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.cbrid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detcbrid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detcbrs d
    JOIN cbrs h ON h.cbrid = d.cbrid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detccviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.ccommandedate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    (d.descriptiontechnique)::text AS descriptiontechnique,
    ''::text AS docorigine,
    (SELECT v.cdevisnumero FROM detcdeviss l JOIN cdeviss v ON v.cdevisid = l.cdevisid WHERE l.detcdevisid = d.detcdevisid)::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.ccommandeid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detccid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detccs d
    JOIN ccommandes h ON h.ccommandeid = d.ccommandeid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detcdevisviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cdevisdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    (d.descriptiontechnique)::text AS descriptiontechnique,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.cdevisid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detcdevisid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detcdeviss d
    JOIN cdeviss h ON h.cdevisid = d.cdevisid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = h.siteid AND st.produit2id IS NULL;

CREATE VIEW detcfactureviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cfacturedate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    NULL::text AS descriptiontechniqque,
    ''::text AS docorigine,
    (SELECT b.cblnumero FROM detcbls l JOIN cbls b ON b.cblid = l.cblid WHERE l.detcblid = d.detcblid)::text AS docorigine1,
    (SELECT c.ccommandenumero FROM detccs l JOIN ccommandes c ON c.ccommandeid = l.ccommandeid WHERE l.detccid = d.detccid)::text AS docorigine2,
    (SELECT v.cdevisnumero FROM detcdeviss l JOIN cdeviss v ON v.cdevisid = l.cdevisid WHERE l.detcdevisid = d.detcdevisid)::text AS docorigine3,
    (SELECT t.cticketnumero FROM detctickets l JOIN ctickets t ON t.cticketid = l.cticketid WHERE l.detcticketid = d.detcticketid)::text AS docorigine4,
    COALESCE((d.cfactureid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detcfactureid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detcfactures d
    JOIN cfactures h ON h.cfactureid = d.cfactureid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detcticketviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cticketdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    (SELECT c.ccommandenumero FROM detccs l JOIN ccommandes c ON c.ccommandeid = l.ccommandeid WHERE l.detccid = d.detccid)::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.cticketid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detcticketid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    COALESCE((d.largeur)::numeric, 0) AS largeur,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.longueur)::numeric, 0) AS longueur,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detctickets d
    JOIN ctickets h ON h.cticketid = d.cticketid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detfavoirviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.favoirdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    ''::text AS docorigine3,
    COALESCE((d.favoirid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detfavoirid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.remise3)::numeric, 0) AS remise3,
    0::numeric AS remiseg,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detfavoirs d
    JOIN favoirs h ON h.favoirid = d.favoirid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detfblviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.fbldate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    (d.dlc)::timestamp without time zone AS dlc,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.fblid)::bigint, 0) AS documentid,
    (d.emplacementid)::integer AS emplacementid,
    (em.libelle)::text AS emplacementlibelle,
    (d.fabriquantid)::integer AS fabriquantid,
    (fa.libelle)::text AS fabriquantlibelle,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.grammagegr)::numeric, 0) AS grammagegr,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detfblid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    COALESCE((d.largeurmm)::numeric, 0) AS largeurmm,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.longueurm)::numeric, 0) AS longueurm,
    (d.lot)::text AS lot,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.poids)::numeric, 0) AS poids,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.remise3)::numeric, 0) AS remise3,
    COALESCE((d.remiseglobal)::numeric, 0) AS remiseg,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva,
    (d.typematiereid)::integer AS typematiereid,
    (tm.libelle)::text AS typematierelibelle
FROM detfbls d
    JOIN fbls h ON h.fblid = d.fblid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN emplacements em ON em.emplacementid = d.emplacementid
    LEFT JOIN fabriquants fa ON fa.fabriquantid = d.fabriquantid
    LEFT JOIN typematieres tm ON tm.typematiereid = d.typematiereid;

CREATE VIEW detfbrviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.fbrdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.fbrid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detfbrid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.remise3)::numeric, 0) AS remise3,
    COALESCE((d.remiseglobal)::numeric, 0) AS remiseg,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detfbrs d
    JOIN fbrs h ON h.fbrid = d.fbrid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detfcviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.fcommandedate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.fcommandeid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detfcid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detfcs d
    JOIN fcommandes h ON h.fcommandeid = d.fcommandeid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW detfdevisviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.fdevisdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((h.fdevisdate)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.fdevisid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detfdevisid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detfdeviss d
    JOIN fdeviss h ON h.fdevisid = d.fdevisid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = h.siteid AND st.produit2id IS NULL;

CREATE VIEW detffactureviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.ffacturedate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    ''::text AS docorigine3,
    COALESCE((d.ffactureid)::bigint, 0) AS documentid,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detffactureid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.remise3)::numeric, 0) AS remise3,
    COALESCE((d.remiseglobal)::numeric, 0) AS remiseg,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detffactures d
    JOIN ffactures h ON h.ffactureid = d.ffactureid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL;

CREATE VIEW vstockfbllots AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    COALESCE((p.codesimilaire)::integer, 0) AS codesimilaire,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.fbldate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    (d.dlc)::timestamp without time zone AS dlc,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    COALESCE((d.fblid)::bigint, 0) AS documentid,
    COALESCE((h.fblnumero)::bigint, 0) AS documentnumero,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    (fh.nom)::text AS fournisseurlibelle,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detfblid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    (d.lot)::text AS lot,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((d.qte)::numeric, 0) AS qtenet,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.remise3)::numeric, 0) AS remise3,
    COALESCE((d.remiseglobal)::numeric, 0) AS remiseg,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detfbls d
    JOIN fbls h ON h.fblid = d.fblid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN fournisseurs fh ON fh.fournisseurid = h.fournisseurid;

CREATE VIEW vstockffacturelots AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    COALESCE((p.codesimilaire)::integer, 0) AS codesimilaire,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.ffacturedate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    (d.detfblid)::bigint AS detfblid,
    (d.dlc)::timestamp without time zone AS dlc,
    ''::text AS docorigine,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    ''::text AS docorigine3,
    COALESCE((d.ffactureid)::bigint, 0) AS documentid,
    COALESCE((h.ffacturenumero)::bigint, 0) AS documentnumero,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    (fh.nom)::text AS fournisseurlibelle,
    COALESCE((d.ht)::numeric, 0) AS htachat,
    COALESCE((d.detffactureid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    (d.lot)::text AS lot,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((d.qte)::numeric, 0) AS qtenet,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.remise3)::numeric, 0) AS remise3,
    COALESCE((d.remiseglobal)::numeric, 0) AS remiseg,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detffactures d
    JOIN ffactures h ON h.ffactureid = d.ffactureid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN fournisseurs fh ON fh.fournisseurid = h.fournisseurid;

-- Ticket lines for the sales syntheses (syntheseventeView groups by employeeid under the name in
-- commercial, and filters on the till day datedebutjournee when asked): the day is the opening and
-- closing of the ticket's till journal.
CREATE VIEW statdetcticketviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (h.clientid)::bigint AS clientid,
    (p.produitcode)::text AS code,
    (e.name)::text AS commercial,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cticketnumero)::bigint, 0) AS cticketnumero,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS date,
    COALESCE((jc.dateouverture)::timestamp without time zone, h.cticketdate, '0001-01-01') AS datedebutjournee,
    COALESCE((h.cticketdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((jc.datecloture)::timestamp without time zone, h.cticketdate, '0001-01-01') AS datefinjournee,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    COALESCE((d.cticketid)::bigint, 0) AS documentid,
    (h.employeeid)::bigint AS employeeid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    (p.fournisseurid)::bigint AS fournisseurid,
    (fr.nom)::text AS fournisseurlibelle,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detcticketid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (h.journalcaisseid)::bigint AS journalcaisseid,
    (p.produitlibelle)::text AS libelle,
    (cl.nom)::text AS nom,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::bigint, 0) AS prodid,
    COALESCE((d.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.retour)::boolean, false) AS retour,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid
FROM detctickets d
    JOIN ctickets h ON h.cticketid = d.cticketid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN clients cl ON cl.clientid = h.clientid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN employees e ON e.employeeid = h.employeeid
    LEFT JOIN journalcaisses jc ON jc.journalcaisseid = h.journalcaisseid;

CREATE VIEW statdetfblviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.produitcode)::text AS code,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS date,
    COALESCE((h.fbldate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    COALESCE((d.fblid)::bigint, 0) AS documentid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((h.fblnumero)::bigint, 0) AS fblnumero,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    (p.fournisseurid)::bigint AS fournisseurid,
    (fh.nom)::text AS fournisseurlibelle,
    COALESCE((d.detfblid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::bigint, 0) AS prodid,
    COALESCE((d.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.tva)::numeric, 0) AS tva,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid
FROM detfbls d
    JOIN fbls h ON h.fblid = d.fblid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN fournisseurs fh ON fh.fournisseurid = p.fournisseurid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id;

CREATE VIEW statdetfbrviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.produitcode)::text AS code,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS date,
    COALESCE((h.fbrdate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    COALESCE((d.fbrid)::bigint, 0) AS documentid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((h.fbrnumero)::bigint, 0) AS fbrnumero,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    (p.fournisseurid)::bigint AS fournisseurid,
    (fh.nom)::text AS fournisseurlibelle,
    COALESCE((d.detfbrid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::bigint, 0) AS prodid,
    COALESCE((d.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.tva)::numeric, 0) AS tva,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid
FROM detfbrs d
    JOIN fbrs h ON h.fbrid = d.fbrid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN fournisseurs fh ON fh.fournisseurid = p.fournisseurid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id;

CREATE VIEW statdetffactureviews AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.produitcode)::text AS code,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS date,
    COALESCE((h.ffacturedate)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datesaisie,
    COALESCE((d.taxe1)::numeric, 0) AS dc,
    (d.description)::text AS description,
    (d.detfblid)::bigint AS detfblid,
    ''::text AS docorigine1,
    ''::text AS docorigine2,
    ''::text AS docorigine3,
    COALESCE((d.ffactureid)::bigint, 0) AS documentid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((h.ffacturenumero)::bigint, 0) AS ffacturenumero,
    COALESCE((d.taxe2)::numeric, 0) AS fodec,
    (h.fournisseurid)::bigint AS fournisseurid,
    (fh.nom)::text AS fournisseurlibelle,
    COALESCE((d.detffactureid)::bigint, 0) AS id,
    false::boolean AS isnewrow,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.ht)::numeric, 0) AS prixht,
    COALESCE((d.ttc)::numeric, 0) AS prixttc,
    COALESCE((d.totalttcnet / NULLIF(d.qte, 0))::numeric, 0) AS prixttcnet,
    COALESCE((d.prodid)::bigint, 0) AS prodid,
    (p2.produit2code)::text AS produit2code,
    COALESCE((d.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.tva)::numeric, 0) AS tva,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid
FROM detffactures d
    JOIN ffactures h ON h.ffactureid = d.ffactureid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN fournisseurs fh ON fh.fournisseurid = h.fournisseurid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id;

CREATE VIEW statdetinventaireview AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    NULL::bigint AS clientid,
    (p.produitcode)::text AS code,
    NULL::text AS commercial,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((d.datecreation)::timestamp without time zone, '0001-01-01') AS date,
    '0001-01-01'::timestamp without time zone AS datedebutjournee,
    COALESCE((h.dateouverture)::timestamp without time zone, '0001-01-01') AS datedocument,
    '0001-01-01'::timestamp without time zone AS datefinjournee,
    COALESCE((d.datecreation)::timestamp without time zone, '0001-01-01') AS datesaisie,
    0::numeric AS dc,
    (d.description)::text AS description,
    COALESCE((d.inventaireid)::bigint, 0) AS documentid,
    NULL::bigint AS employeeid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    0::numeric AS fodec,
    (h.fournisseurid)::bigint AS fournisseurid,
    (fh.nom)::text AS fournisseurlibelle,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((d.detinventaireid)::bigint, 0) AS id,
    COALESCE((h.inventairenumero)::bigint, 0) AS inventairenumero,
    false::boolean AS isnewrow,
    NULL::bigint AS journalcaisseid,
    (p.produitlibelle)::text AS libelle,
    (fh.nom)::text AS nom,
    COALESCE((ta.ordre)::integer, 0) AS ordre,
    COALESCE((d.htachat)::numeric, 0) AS prixht,
    COALESCE((d.ttcachat)::numeric, 0) AS prixttc,
    COALESCE((d.ttcachat)::numeric, 0) AS prixttcnet,
    0::bigint AS prodid,
    COALESCE((d.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.stockreel)::numeric, 0) AS qte,
    COALESCE((st.qtestock + st.qtestock2)::numeric, 0) AS qtestock,
    0::numeric AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((fh.remise)::numeric, 0) AS remise,
    0::numeric AS remise2,
    false::boolean AS retour,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.htachat * d.stockreel)::numeric, 0) AS totalht,
    COALESCE((d.htachat * d.stockreel)::numeric, 0) AS totalhtnet,
    COALESCE((d.ttcachat * d.stockreel)::numeric, 0) AS totalttc,
    COALESCE((d.ttcachat * d.stockreel)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    0::numeric AS tva,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid
FROM detinventaires d
    JOIN inventaires h ON h.inventaireid = d.inventaireid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN fournisseurs fh ON fh.fournisseurid = h.fournisseurid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id;

CREATE VIEW ventreeprods AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.datecreation)::timestamp without time zone, '0001-01-01') AS datesaisie,
    (d.description)::text AS description,
    COALESCE((d.entreeprodid)::bigint, 0) AS documentid,
    (d.emplacementid)::integer AS emplacementid,
    (em.libelle)::text AS emplacementlibelle,
    (d.fabriquantid)::integer AS fabriquantid,
    (fa.libelle)::text AS fabriquantlibelle,
    COALESCE((d.grammagegr)::numeric, 0) AS grammagegr,
    COALESCE((d.entreeprodid)::bigint, 0) AS id,
    COALESCE((d.largeurmm)::numeric, 0) AS largeurmm,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.longueurm)::numeric, 0) AS longueurm,
    (d.lot)::text AS lot,
    COALESCE((d.modereceptionid)::integer, 0) AS modereceptionid,
    COALESCE((d.poids)::numeric, 0) AS poids,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    (s.libelle)::text AS sitelibelle,
    COALESCE((d.stockorigineid)::bigint, 0) AS stockorigineid,
    (d.typematiereid)::integer AS typematiereid,
    (tm.libelle)::text AS typematierelibelle
FROM entreeprods d
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN emplacements em ON em.emplacementid = d.emplacementid
    LEFT JOIN fabriquants fa ON fa.fabriquantid = d.fabriquantid
    LEFT JOIN typematieres tm ON tm.typematiereid = d.typematiereid;

CREATE VIEW vsortieprods AS
SELECT
    (p.barcode2)::text AS barcode,
    (p.produitcode)::text AS code,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS datedocument,
    COALESCE((d.datecreation)::timestamp without time zone, '0001-01-01') AS datesaisie,
    (d.description)::text AS description,
    COALESCE((d.sortieprodid)::bigint, 0) AS documentid,
    (d.emplacementid)::integer AS emplacementid,
    (em.libelle)::text AS emplacementlibelle,
    (d.fabriquantid)::integer AS fabriquantid,
    (fa.libelle)::text AS fabriquantlibelle,
    COALESCE((d.grammagegr)::numeric, 0) AS grammagegr,
    COALESCE((d.sortieprodid)::bigint, 0) AS id,
    COALESCE((d.largeurmm)::numeric, 0) AS largeurmm,
    (p.produitlibelle)::text AS libelle,
    COALESCE((d.longueurm)::numeric, 0) AS longueurm,
    (d.lot)::text AS lot,
    COALESCE((d.modereceptionid)::integer, 0) AS modereceptionid,
    COALESCE((d.poids)::numeric, 0) AS poids,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    (s.libelle)::text AS sitelibelle,
    COALESCE((d.stockorigineid)::bigint, 0) AS stockorigineid,
    (d.typematiereid)::integer AS typematiereid,
    (tm.libelle)::text AS typematierelibelle
FROM sortieprods d
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN emplacements em ON em.emplacementid = d.emplacementid
    LEFT JOIN fabriquants fa ON fa.fabriquantid = d.fabriquantid
    LEFT JOIN typematieres tm ON tm.typematiereid = d.typematiereid;

CREATE VIEW produitsviews AS
SELECT
    (p.barcode2)::text AS barcode2,
    (p.categoriewebid)::integer AS categoriewebid,
    (cw.libelle)::text AS categorieweblibelle,
    (cw.souslibelle)::text AS categoriewebsouslibelle,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.codebalance)::text AS codebalance,
    COALESCE((p.cout_revient)::numeric, 0) AS cout_revient,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.declinaison)::boolean, false) AS declinaison,
    COALESCE((p.dernachat)::numeric, 0) AS dernachat,
    (p.dlcbalance)::text AS dlcbalance,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    (p.groupeid)::integer AS groupeid,
    (g.groupelibelle)::text AS groupelibelle,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.ht_vente2)::numeric, 0) AS ht_vente2,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.ispesable)::boolean, false) AS ispesable,
    COALESCE((p.isserial)::boolean, false) AS isserial,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p.isventeweb)::boolean, false) AS isventeweb,
    COALESCE((p.prix_revient)::numeric, 0) AS prix_revient,
    (p.produitcode)::text AS produitcode,
    COALESCE((p.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((p.qtecolisage)::numeric, 0) AS qtecolisage,
    COALESCE((p.qtestock)::numeric, 0) AS qtestock,
    COALESCE((p.stock_min)::numeric, 0) AS qtestockmin,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remise_vente2)::numeric, 0) AS remise_vente2,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    (tf.libelle)::text AS tarif,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.ttc_vente2)::numeric, 0) AS ttc_vente2,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid,
    (tp.typeproduitlibelle)::text AS typeproduitlibelle,
    (u.unitevente)::text AS unitevente,
    COALESCE((p.webid)::bigint, 0) AS webid
FROM produits p
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN typeproduits tp ON tp.typeproduitid = p.typeproduitid
    LEFT JOIN tarifs tf ON tf.tarifid = p.tarifid
    LEFT JOIN categoriewebs cw ON cw.categoriewebid = p.categoriewebid
    LEFT JOIN groupes g ON g.groupeid = p.groupeid
WHERE p.ismasque = false;

CREATE VIEW vproduitstocks AS
SELECT
    (p.barcode2)::text AS barcode2,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    COALESCE((p.cout_revient)::numeric, 0) AS cout_revient,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.declinaison)::boolean, false) AS declinaison,
    COALESCE((p.dernachat)::numeric, 0) AS dernachat,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    (p.groupeid)::integer AS groupeid,
    (g.groupelibelle)::text AS groupelibelle,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p.prix_revient)::numeric, 0) AS prix_revient,
    (p.produitcode)::text AS produitcode,
    COALESCE((p.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    COALESCE((st.siteid)::integer, 0) AS siteid,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    (tf.libelle)::text AS tarif,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid,
    (u.unitevente)::text AS unitevente
FROM produits p
    LEFT JOIN stocks st ON st.produitid = p.produitid AND st.produit2id IS NULL
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN tarifs tf ON tf.tarifid = p.tarifid
    LEFT JOIN groupes g ON g.groupeid = p.groupeid;

CREATE VIEW vproduitswebs AS
SELECT
    (p.barcode2)::text AS barcode2,
    (p.categoriewebid)::bigint AS categoriewebid,
    (cw.libelle)::text AS categorieweblibelle,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    COALESCE((p.cout_revient)::numeric, 0) AS cout_revient,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.declinaison)::boolean, false) AS declinaison,
    COALESCE((p.dernachat)::numeric, 0) AS dernachat,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    (p.groupeid)::integer AS groupeid,
    (g.groupelibelle)::text AS groupelibelle,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p.isventeweb)::boolean, false) AS isventeweb,
    COALESCE((p.prix_revient)::numeric, 0) AS prix_revient,
    (p.produitcode)::text AS produitcode,
    COALESCE((p.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    (st.qtestock)::numeric AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    (st.siteid)::integer AS siteid,
    (cw.souslibelle)::text AS souscategorieweb,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    (tf.libelle)::text AS tarif,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid,
    (u.unitevente)::text AS unitevente,
    (p.webid)::bigint AS webid
FROM produits p
    LEFT JOIN stocks st ON st.produitid = p.produitid AND st.produit2id IS NULL
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN tarifs tf ON tf.tarifid = p.tarifid
    LEFT JOIN categoriewebs cw ON cw.categoriewebid = p.categoriewebid
    LEFT JOIN groupes g ON g.groupeid = p.groupeid;

CREATE VIEW vpropositionachats AS
SELECT
    (p.barcode2)::text AS barcode2,
    (p.categoriewebid)::integer AS categoriewebid,
    (cw.libelle)::text AS categorieweblibelle,
    (cw.souslibelle)::text AS categoriewebsouslibelle,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.codebalance)::text AS codebalance,
    COALESCE((p.cout_revient)::numeric, 0) AS cout_revient,
    COALESCE((pa.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((pa.date)::timestamp without time zone, '0001-01-01') AS dateproposition,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.declinaison)::boolean, false) AS declinaison,
    COALESCE((p.dernachat)::numeric, 0) AS dernachat,
    (pa.description)::text AS description,
    (pa.description2)::text AS description2,
    (p.dlcbalance)::text AS dlcbalance,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (p.fournisseurid)::bigint AS fournisseurid,
    (fr.nom)::text AS fournisseurlibelle,
    (p.groupeid)::integer AS groupeid,
    (g.groupelibelle)::text AS groupelibelle,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.ht_vente2)::numeric, 0) AS ht_vente2,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.ispesable)::boolean, false) AS ispesable,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p.isventeweb)::boolean, false) AS isventeweb,
    (p.produitlibelle)::text AS libelle,
    (p.produitlibellecourt)::text AS libelle2,
    COALESCE((p.prix_revient)::numeric, 0) AS prix_revient,
    (p.produitcode)::text AS produitcode,
    COALESCE((pa.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((pa.qtedemande)::numeric, 0) AS qtedemande,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    COALESCE((p.stock_min)::numeric, 0) AS qtestockmin,
    COALESCE((pa.qtevalide)::numeric, 0) AS qtevalide,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remise_vente2)::numeric, 0) AS remise_vente2,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    COALESCE((pa.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    (tf.libelle)::text AS tarif,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.ttc_vente2)::numeric, 0) AS ttc_vente2,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid,
    (tp.typeproduitlibelle)::text AS typeproduitlibelle,
    (u.unitevente)::text AS unitevente,
    COALESCE((p.webid)::bigint, 0) AS webid
FROM propositionachats pa
    LEFT JOIN produits p ON p.produitid = pa.produitid
    LEFT JOIN sites s ON s.siteid = pa.siteid
    LEFT JOIN stocks st ON st.produitid = pa.produitid AND st.siteid = pa.siteid AND st.produit2id IS NULL
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN typeproduits tp ON tp.typeproduitid = p.typeproduitid
    LEFT JOIN tarifs tf ON tf.tarifid = p.tarifid
    LEFT JOIN categoriewebs cw ON cw.categoriewebid = p.categoriewebid
    LEFT JOIN groupes g ON g.groupeid = p.groupeid;

CREATE VIEW stocksviews AS
SELECT
    (p.barcode2)::text AS barcode2,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    (p.produitcode)::text AS produitcode,
    COALESCE((st.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    (s.libelle)::text AS site,
    COALESCE((st.siteid)::integer, 0) AS siteid,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((st.stockid)::bigint, 0) AS stockid,
    COALESCE((st.stockreserve)::numeric, 0) AS stockreserve,
    COALESCE((st.stockvirtuel)::numeric, 0) AS stockvirtuel,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid
FROM stocks st
    JOIN produits p ON p.produitid = st.produitid
    LEFT JOIN sites s ON s.siteid = st.siteid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
WHERE st.produit2id IS NULL;

CREATE VIEW vstockgeneralcts AS
SELECT
    (p.barcode2)::text AS barcode2,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.dernachat)::numeric, 0) AS dernachat,
    COALESCE((st.entreeencour)::numeric, 0) AS entreeencour,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.ismasque)::boolean, false) AS ismasque,
    COALESCE((p.ispack)::boolean, false) AS ispack,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((s.isstock)::boolean, false) AS isstocksite,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p.prix_revient)::numeric, 0) AS prix_revient,
    (p.produitcode)::text AS produitcode,
    COALESCE((st.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    (s.siteabrege)::text AS siteabrege,
    COALESCE((st.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((s.ordre)::integer, 0) AS siteordree,
    COALESCE((st.sorieencour)::numeric, 0) AS sortieencour,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((st.stockreserve)::numeric, 0) AS stockreserve,
    COALESCE((st.stockvirtuel)::numeric, 0) AS stockvirtuel,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid,
    COALESCE((st.qtestock * p.dernachat)::numeric, 0) AS valeurstkdernachat,
    COALESCE((st.qtestock * p.ht_achat * (100 - p.remise_achat) / 100)::numeric, 0) AS valeurstkhtachat,
    COALESCE((st.qtestock * p.ht_achat)::numeric, 0) AS valeurstkhtbrutachat,
    COALESCE((st.qtestock * p.ht_vente)::numeric, 0) AS valeurstkhtvente,
    COALESCE((st.qtestock * p.pamp)::numeric, 0) AS valeurstkpmp,
    COALESCE((st.qtestock * p.ttc_achat)::numeric, 0) AS valeurstkttcachat,
    COALESCE((st.qtestock * p.ttc_vente)::numeric, 0) AS valeurstkttcvente
FROM stocks st
    JOIN produits p ON p.produitid = st.produitid
    LEFT JOIN sites s ON s.siteid = st.siteid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
WHERE st.produit2id IS NULL;

CREATE VIEW produitctviews AS
SELECT
    (p2.barcode2)::text AS barcode2,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.produitcode)::text AS codeparent,
    (co.couleurcode)::text AS couleurcode,
    (p2.couleurid)::integer AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    (p2.couleurlibelleweb)::text AS couleurlibelleweb,
    (p2.couleurwebid)::integer AS couleurwebid,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.declinaison)::boolean, false) AS declinaison,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p2.ordree)::integer, 0) AS ordree,
    (p2.produit2code)::text AS produit2code,
    COALESCE((p2.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((p.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    0::numeric AS qtebarcode,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    0::numeric AS stock_max,
    COALESCE((p.stock_min)::numeric, 0) AS stock_min,
    (p2.tailleid)::integer AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    (ta.libelleweb)::text AS taillelibelleweb,
    COALESCE((ta.ordre)::integer, 0) AS tailleordre,
    (tf.libelle)::text AS tarif,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttcapresremise,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    (u.uniteachat)::text AS uniteachat,
    COALESCE((p.uniteid)::integer, 0) AS uniteid,
    (u.unitestockage)::text AS unitestockage,
    (u.unitevente)::text AS unitevente
FROM produit2s p2
    JOIN produits p ON p.produitid = p2.produitid
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN tarifs tf ON tf.tarifid = p.tarifid;

CREATE VIEW vproduit2stocks AS
SELECT
    (p2.barcode2)::text AS barcode2,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (co.couleurcode)::text AS couleurcode,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.declinaison)::boolean, false) AS declinaison,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    (p.groupeid)::integer AS groupeid,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p2.ordree)::integer, 0) AS ordree,
    (p2.produit2code)::text AS produit2code,
    COALESCE((p2.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((p.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    (st.siteid)::integer AS siteid,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    NULL::text AS stockinducator,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    (tf.libelle)::text AS tarif,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    (u.unitevente)::text AS unitevente
FROM produit2s p2
    JOIN produits p ON p.produitid = p2.produitid
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produit2id = p2.produit2id
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN tarifs tf ON tf.tarifid = p.tarifid;

CREATE VIEW vproduit2stockswebs AS
SELECT
    (p2.barcode2)::text AS barcode2,
    (p.categoriewebid)::bigint AS categoriewebid,
    (cw.libelle)::text AS categorieweblibelle,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (co.couleurcode)::text AS couleurcode,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.declinaison)::boolean, false) AS declinaison,
    COALESCE((st.entreeencour)::numeric, 0) AS entreeencour,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p2.ordree)::integer, 0) AS ordree,
    COALESCE((p.webid)::bigint, 0) AS productwebid,
    COALESCE((p2.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((p.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    (st.siteid)::integer AS siteid,
    (cw.souslibelle)::text AS souscategorieweb,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    NULL::text AS stockinducator,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    (tf.libelle)::text AS tarif,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    (u.unitevente)::text AS unitevente,
    COALESCE((p2.webid)::bigint, 0) AS variationwebid
FROM produit2s p2
    JOIN produits p ON p.produitid = p2.produitid
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN stocks st ON st.produit2id = p2.produit2id
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN tarifs tf ON tf.tarifid = p.tarifid
    LEFT JOIN categoriewebs cw ON cw.categoriewebid = p.categoriewebid;

CREATE VIEW stockstcviews AS
SELECT
    (p2.barcode2)::text AS barcode2,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    (p.produitcode)::text AS codeparent,
    (co.couleurcode)::text AS couleurcode,
    (p2.couleurid)::integer AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    COALESCE((s2.datedepart)::timestamp without time zone, '0001-01-01') AS datedepart,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((s2.entreeencour)::numeric, 0) AS entreeencour,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p2.ordree)::integer, 0) AS ordree,
    (p2.produit2code)::text AS produit2code,
    COALESCE((s2.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((s2.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((s2.qtedepart)::numeric, 0) AS qtedepart,
    COALESCE((s2.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    COALESCE((s2.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((s2.sorieencour)::numeric, 0) AS sorieencour,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((s2.stock2id)::bigint, 0) AS stock2id,
    COALESCE((s2.stockid)::bigint, 0) AS stockid,
    COALESCE((s2.stockreserve)::numeric, 0) AS stockreserve,
    COALESCE((s2.stockvirtuel)::numeric, 0) AS stockvirtuel,
    (p2.tailleid)::integer AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid,
    COALESCE((s2.qtestock * p.dernachat)::numeric, 0) AS valeurstkdernachat,
    COALESCE((s2.qtestock * p.ht_achat * (100 - p.remise_achat) / 100)::numeric, 0) AS valeurstkhtachat,
    COALESCE((s2.qtestock * p.ht_achat)::numeric, 0) AS valeurstkhtbrutachat,
    COALESCE((s2.qtestock * p.ht_vente)::numeric, 0) AS valeurstkhtvente,
    COALESCE((s2.qtestock * p.pamp)::numeric, 0) AS valeurstkpmp,
    COALESCE((s2.qtestock * p.ttc_achat)::numeric, 0) AS valeurstkttcachat,
    COALESCE((s2.qtestock * p.ttc_vente)::numeric, 0) AS valeurstkttcvente
FROM stock2s s2
    LEFT JOIN produit2s p2 ON p2.produit2id = s2.produit2id
    JOIN produits p ON p.produitid = s2.produitid
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN sites s ON s.siteid = s2.siteid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid;

CREATE VIEW stat_stockproddisponibles AS
SELECT
    (p.category2id)::integer AS category2id,
    (p.category4id)::integer AS category4id,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (p.fournisseurid)::bigint AS fournisseurid,
    (p.groupeid)::integer AS groupeid,
    (p.produitcode)::text AS produitcode,
    COALESCE((st.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    0::numeric AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((st.siteid)::integer, 0) AS siteid,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle
FROM stocks st
    JOIN produits p ON p.produitid = st.produitid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
WHERE st.produit2id IS NULL;

CREATE VIEW stat_stockprod2disponibles AS
SELECT
    (p.category2id)::integer AS category2id,
    (p.category4id)::integer AS category4id,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (p.fournisseurid)::bigint AS fournisseurid,
    COALESCE((p2.ordree)::integer, 0) AS ordree,
    COALESCE((s2.produit2id)::bigint, 0) AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((s2.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((s2.qtestock)::numeric, 0) AS qtestock,
    COALESCE((s2.entreeencour)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((s2.siteid)::integer, 0) AS siteid,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((p.stock_min)::numeric, 0) AS stock_min,
    (ta.taillelibelle)::text AS taillelibelle
FROM stock2s s2
    LEFT JOIN produit2s p2 ON p2.produit2id = s2.produit2id
    JOIN produits p ON p.produitid = s2.produitid
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid;

CREATE VIEW produitvs AS
SELECT
    (c1.categorylibelle)::text AS categorie,
    COALESCE((p.equivalentid)::bigint, 0) AS equivalentid,
    (f.famillelibelle)::text AS famille,
    (g.groupelibelle)::text AS groupe,
    (p.produitlibelle)::text AS libelle,
    (p.produitcode)::text AS produitcode,
    COALESCE((p.produitid)::bigint, 0) AS produitid,
    (p.reference)::text AS reference,
    (sf.sousfamillelibelle)::text AS sousfamille
FROM produits p
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN groupes g ON g.groupeid = p.groupeid;

CREATE VIEW vdetcodesoldepromos AS
SELECT
    COALESCE((dc.ancienprix)::numeric, 0) AS ancienprix,
    (p.barcode2)::text AS barcode2,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    COALESCE((dc.codesoldepromoid)::integer, 0) AS codesoldepromoid,
    COALESCE((p.cout_revient)::numeric, 0) AS cout_revient,
    COALESCE((cs.datedebut)::timestamp without time zone, '0001-01-01') AS datedebut,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    COALESCE((cs.datefin)::timestamp without time zone, '0001-01-01') AS datefin,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.dernachat)::numeric, 0) AS dernachat,
    COALESCE((dc.detcodesoldepromoid)::bigint, 0) AS detcodesoldepromoid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p.prix_revient)::numeric, 0) AS prix_revient,
    COALESCE((dc.prixttc)::numeric, 0) AS prixttc,
    COALESCE((dc.prixttc2)::numeric, 0) AS prixttc2,
    COALESCE((dc.prixttc3)::numeric, 0) AS prixttc3,
    COALESCE((dc.prixttc4)::numeric, 0) AS prixttc4,
    COALESCE((dc.prixttc5)::numeric, 0) AS prixttc5,
    (p.produitcode)::text AS produitcode,
    COALESCE((dc.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((p.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((dc.remise)::numeric, 0) AS remise,
    COALESCE((dc.remise2)::numeric, 0) AS remise2,
    COALESCE((dc.remise3)::numeric, 0) AS remise3,
    COALESCE((dc.remise4)::numeric, 0) AS remise4,
    COALESCE((dc.remise5)::numeric, 0) AS remise5,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((cs.remiseduau)::numeric, 0) AS remiseduau,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid
FROM detcodesoldepromos dc
    JOIN codesoldepromos cs ON cs.codesoldepromoid = dc.codesoldepromoid
    LEFT JOIN produits p ON p.produitid = dc.produitid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid;

CREATE VIEW vdetreassorts AS
SELECT
    (p.barcode2)::text AS barcode2,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    COALESCE((p.cout_revient)::numeric, 0) AS cout_revient,
    (p.datedebutremise)::timestamp without time zone AS datedebutremise,
    (p.datefinremise)::timestamp without time zone AS datefinremise,
    COALESCE((p.dcachat)::numeric, 0) AS dcachat,
    COALESCE((p.dcvente)::numeric, 0) AS dcvente,
    COALESCE((p.declinaison)::boolean, false) AS declinaison,
    COALESCE((p.dernachat)::numeric, 0) AS dernachat,
    COALESCE((dr.detreassortid)::bigint, 0) AS detreassortid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((p.fodecachat)::numeric, 0) AS fodecachat,
    COALESCE((p.fodecvente)::numeric, 0) AS fodecvente,
    (fr.nom)::text AS fournisseur,
    (p.fournisseurid)::bigint AS fournisseurid,
    (p.groupeid)::integer AS groupeid,
    (g.groupelibelle)::text AS groupelibelle,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((p.isachat)::boolean, false) AS isachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.isstock)::boolean, false) AS isstock,
    COALESCE((p.isvente)::boolean, false) AS isvente,
    COALESCE((p.prix_revient)::numeric, 0) AS prix_revient,
    (p.produitcode)::text AS produitcode,
    COALESCE((dr.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibellecourt)::text AS produitlibellecourt,
    COALESCE((p.promoactif)::boolean, false) AS promoactif,
    COALESCE((dr.qteentree)::numeric, 0) AS qteentree,
    COALESCE((dr.qtesortie)::numeric, 0) AS qtesortie,
    COALESCE((p.qtestock)::numeric, 0) AS qtestock,
    COALESCE((dr.qtestockdest)::numeric, 0) AS qtestockdest,
    COALESCE((dr.qtestockexp)::numeric, 0) AS qtestockexp,
    COALESCE((dr.qtetrans)::numeric, 0) AS qtetrans,
    COALESCE((dr.reassortid)::bigint, 0) AS reassortid,
    (p.reference)::text AS reference,
    COALESCE((p.remise_achat)::numeric, 0) AS remise_achat,
    COALESCE((p.remise_max)::numeric, 0) AS remise_max,
    COALESCE((p.remise_vente)::numeric, 0) AS remise_vente,
    COALESCE((p.remiseduau)::numeric, 0) AS remiseduau,
    COALESCE((dr.sitedestid)::integer, 0) AS sitedestid,
    (sd.libelle)::text AS sitedestlibelle,
    COALESCE((dr.siteexpid)::integer, 0) AS siteexpid,
    (se.libelle)::text AS siteexplibelle,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    (tf.libelle)::text AS tarif,
    COALESCE((p.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((p.tvaachat)::numeric, 0) AS tvaachat,
    COALESCE((p.tvavente)::numeric, 0) AS tvavente,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid,
    (u.unitevente)::text AS unitevente
FROM detreassorts dr
    LEFT JOIN produits p ON p.produitid = dr.produitid
    LEFT JOIN sites se ON se.siteid = dr.siteexpid
    LEFT JOIN sites sd ON sd.siteid = dr.sitedestid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN unites u ON u.uniteid = p.uniteid
    LEFT JOIN tarifs tf ON tf.tarifid = p.tarifid
    LEFT JOIN groupes g ON g.groupeid = p.groupeid;

CREATE VIEW vcollreassortsviews AS
SELECT
    COALESCE((r.confirme)::boolean, false) AS confirme,
    COALESCE((r.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    COALESCE((r.datereassort)::timestamp without time zone, '0001-01-01') AS datereassort,
    COALESCE((r.modeid)::integer, 0) AS modeid,
    COALESCE((r.reassortid)::bigint, 0) AS reassortid,
    (r.sitedestid)::text AS sitedestid,
    COALESCE((r.siteexpid)::integer, 0) AS siteexpid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((r.typestockid)::integer, 0) AS typestockid
FROM reassorts r
    LEFT JOIN sites s ON s.siteid = r.siteexpid;

CREATE VIEW vstockbybobines AS
SELECT
    COALESCE((b.arrivageid)::bigint, 0) AS arrivageid,
    (b.arrivagenumero)::text AS arrivagenumero,
    (p.barcode2)::text AS barcode2,
    COALESCE((b.datereception)::timestamp without time zone, '0001-01-01') AS datereception,
    (b.dlc)::timestamp without time zone AS dlc,
    (b.emplacementid)::integer AS emplacementid,
    (em.libelle)::text AS emplacementlibelle,
    NULL::text AS etagelibelle,
    (b.fabriquantid)::integer AS fabriquantid,
    (fa.libelle)::text AS fabriquantlibelle,
    COALESCE((b.grammagegr)::numeric, 0) AS grammagegr,
    COALESCE((b.largeurmm)::numeric, 0) AS largeurmm,
    COALESCE((b.longueurm)::numeric, 0) AS longueurm,
    (b.lot)::text AS lot,
    COALESCE((b.modereceptionid)::integer, 0) AS modereceptionid,
    NULL::text AS modereceptionlibelle,
    NULL::text AS niveaulibelle,
    COALESCE((b.poids)::numeric, 0) AS poids,
    COALESCE((b.poidstotal)::numeric, 0) AS poidstotal,
    (p.produitcode)::text AS produitcode,
    COALESCE((b.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((b.qtestock)::numeric, 0) AS qtestock,
    NULL::text AS rayonlibelle,
    (p.reference)::text AS reference,
    COALESCE((b.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((b.stockbybobineid)::bigint, 0) AS stockbybobineid,
    (b.typematiereid)::integer AS typematiereid,
    (tm.libelle)::text AS typematierelibelle
FROM stockbybobines b
    LEFT JOIN produits p ON p.produitid = b.produitid
    LEFT JOIN sites s ON s.siteid = b.siteid
    LEFT JOIN emplacements em ON em.emplacementid = b.emplacementid
    LEFT JOIN fabriquants fa ON fa.fabriquantid = b.fabriquantid
    LEFT JOIN typematieres tm ON tm.typematiereid = b.typematiereid;

CREATE VIEW detbontransfertsviews AS
SELECT
    (p.barcode2)::text AS barcode2,
    COALESCE((d.bontransfertid)::bigint, 0) AS bontransfertid,
    COALESCE((h.bontransfertnumero)::bigint, 0) AS bontransfertnumero,
    (co.couleurcode)::text AS couleurcode,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS date,
    (d.dateproduction)::timestamp without time zone AS dateproduction,
    (d.description)::text AS description,
    COALESCE((d.detbontransfertid)::bigint, 0) AS detbontransfertid,
    (d.dlc)::timestamp without time zone AS dlc,
    COALESCE((d.etatbontransfertid)::integer, 0) AS etatbontransfertid,
    COALESCE((d.ht)::numeric, 0) AS ht,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    (d.journalcaisseid)::bigint AS journalcaisseid,
    COALESCE((d.largeur)::numeric, 0) AS largeur,
    COALESCE((d.longueur)::numeric, 0) AS longueur,
    (d.lot)::text AS lot,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.pointer)::boolean, false) AS pointer,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((p2.ordree)::integer, 0) AS produitordree,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((d.qteecart)::numeric, 0) AS qteecart,
    COALESCE((d.qteenvoi)::numeric, 0) AS qteenvoi,
    COALESCE((d.qterecu)::numeric, 0) AS qterecu,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    COALESCE((st.qtestock2)::numeric, 0) AS qtestock2,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (s.libelle)::text AS site,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (sr.libelle)::text AS siterecepteur,
    COALESCE((d.siterecepteurid)::integer, 0) AS siterecepteurid,
    COALESCE((d.surface)::numeric, 0) AS surface,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.taxe1)::numeric, 0) AS taxe1,
    COALESCE((d.taxe2)::numeric, 0) AS taxe2,
    COALESCE((d.taxe3)::numeric, 0) AS taxe3,
    COALESCE((d.taxe4)::numeric, 0) AS taxe4,
    COALESCE((d.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttc,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((d.tva)::numeric, 0) AS tva,
    COALESCE((d.vtaxe1)::numeric, 0) AS vtaxe1,
    COALESCE((d.vtaxe2)::numeric, 0) AS vtaxe2,
    COALESCE((d.vtaxe3)::numeric, 0) AS vtaxe3,
    COALESCE((d.vtaxe4)::numeric, 0) AS vtaxe4,
    COALESCE((d.vtva)::numeric, 0) AS vtva
FROM detbontransferts d
    JOIN bontransferts h ON h.bontransfertid = d.bontransfertid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN sites sr ON sr.siteid = d.siterecepteurid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid;

CREATE VIEW detdemandetransfertsviews AS
SELECT
    (p.barcode2)::text AS barcode2,
    (e.couleurcode)::text AS couleurcode,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS date,
    (d.dateproduction)::timestamp without time zone AS dateproduction,
    COALESCE((d.demandetransfertid)::bigint, 0) AS demandetransfertid,
    COALESCE((h.demandetransfertnumero)::bigint, 0) AS demandetransfertnumero,
    (d.description)::text AS description,
    COALESCE((d.detdemandetransfertid)::bigint, 0) AS detdemandetransfertid,
    (d.dlc)::timestamp without time zone AS dlc,
    COALESCE((d.etatdemandetransfertid)::integer, 0) AS etatdemandetransfertid,
    (e.libelle)::text AS etatlibelle,
    COALESCE((d.ht)::numeric, 0) AS ht,
    COALESCE((p.ht_achat)::numeric, 0) AS ht_achat,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((d.largeur)::numeric, 0) AS largeur,
    COALESCE((d.longueur)::numeric, 0) AS longueur,
    (d.lot)::text AS lot,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.pointer)::boolean, false) AS pointer,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((p2.ordree)::integer, 0) AS produitordree,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((d.qteecart)::numeric, 0) AS qteecart,
    COALESCE((d.qteenvoi)::numeric, 0) AS qteenvoi,
    COALESCE((d.qterecu)::numeric, 0) AS qterecu,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    COALESCE((st2.qtestock)::numeric, 0) AS qtestockrecep,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    (s.libelle)::text AS site,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (sr.libelle)::text AS siterecepteur,
    COALESCE((d.siterecepteurid)::integer, 0) AS siterecepteurid,
    COALESCE((d.surface)::numeric, 0) AS surface,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.taxe1)::numeric, 0) AS taxe1,
    COALESCE((d.taxe2)::numeric, 0) AS taxe2,
    COALESCE((d.taxe3)::numeric, 0) AS taxe3,
    COALESCE((d.taxe4)::numeric, 0) AS taxe4,
    COALESCE((d.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttc,
    COALESCE((p.ttc_achat)::numeric, 0) AS ttc_achat,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((d.tva)::numeric, 0) AS tva,
    COALESCE((d.vtaxe1)::numeric, 0) AS vtaxe1,
    COALESCE((d.vtaxe2)::numeric, 0) AS vtaxe2,
    COALESCE((d.vtaxe3)::numeric, 0) AS vtaxe3,
    COALESCE((d.vtaxe4)::numeric, 0) AS vtaxe4,
    COALESCE((d.vtva)::numeric, 0) AS vtva
FROM detdemandetransferts d
    JOIN demandetransferts h ON h.demandetransfertid = d.demandetransfertid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN sites sr ON sr.siteid = d.siterecepteurid
    LEFT JOIN etatdemandetransferts e ON e.etatdemandetransfertid = d.etatdemandetransfertid
    LEFT JOIN stocks st ON st.produitid = d.produitid AND st.siteid = d.siteid AND st.produit2id IS NULL
    LEFT JOIN stocks st2 ON st2.produitid = d.produitid AND st2.siteid = d.siterecepteurid AND st2.produit2id IS NULL
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid;

CREATE VIEW detdispatchingsviews AS
SELECT
    (p.barcode2)::text AS barcode2,
    (co.couleurcode)::text AS couleurcode,
    COALESCE((p2.couleurid)::integer, 0) AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((d.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    (h.description)::text AS description,
    COALESCE((d.detdispatchingid)::bigint, 0) AS detdispatchingid,
    COALESCE((d.dispatchingdate)::timestamp without time zone, '0001-01-01') AS dispatchingdate,
    COALESCE((d.dispatchingid)::bigint, 0) AS dispatchingid,
    COALESCE((h.dispatchingnumero)::bigint, 0) AS dispatchingnumero,
    COALESCE((d.etatdispatchingid)::integer, 0) AS etatdispatchingid,
    NULL::text AS etatdispatchinglibelle,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    COALESCE((d.prodid)::integer, 0) AS prodid,
    (d.produit2id)::bigint AS produit2id,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((p2.ordree)::integer, 0) AS produitordree,
    COALESCE((d.qte)::numeric, 0) AS qte,
    (p.reference)::text AS reference,
    (s.libelle)::text AS site,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (sr.libelle)::text AS siterecepteur,
    COALESCE((d.siterecepteurid)::integer, 0) AS siterecepteurid,
    COALESCE((p2.tailleid)::integer, 0) AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle
FROM detdispatchings d
    JOIN dispatchings h ON h.dispatchingid = d.dispatchingid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN sites sr ON sr.siteid = d.siterecepteurid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid;

CREATE VIEW demandetransfertsviews AS
SELECT
    COALESCE((h.acompte)::numeric, 0) AS acompte,
    (ch.name)::text AS chauffeur,
    (h.chauffeurid)::integer AS chauffeurid,
    COALESCE((h.confirmer)::boolean, false) AS confirmer,
    COALESCE((h.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    COALESCE((h.datedebut)::timestamp without time zone, '0001-01-01') AS datedebut,
    COALESCE((h.datefin)::timestamp without time zone, '0001-01-01') AS datefin,
    COALESCE((h.demandetransfertdate)::timestamp without time zone, '0001-01-01') AS demandetransfertdate,
    COALESCE((h.demandetransfertid)::bigint, 0) AS demandetransfertid,
    COALESCE((h.demandetransfertnumero)::bigint, 0) AS demandetransfertnumero,
    (h.description)::text AS description,
    (e.couleurcode)::text AS etatcouleur,
    COALESCE((h.etatdemandetransfertid)::integer, 0) AS etatdemandetransfertid,
    (e.libelle)::text AS etatlibelle,
    (ve.matricule)::text AS matricule,
    COALESCE((h.netapayer)::numeric, 0) AS netapayer,
    (h.numerointerne)::text AS numerointerne,
    COALESCE((h.remise)::numeric, 0) AS remise,
    (s.libelle)::text AS site,
    COALESCE((h.siteid)::integer, 0) AS siteid,
    (sr.libelle)::text AS siterecepteur,
    COALESCE((h.siterecepteurid)::integer, 0) AS siterecepteurid,
    COALESCE((h.totalbrutht)::numeric, 0) AS totalbrutht,
    COALESCE((h.totalnetht)::numeric, 0) AS totalnetht,
    COALESCE((h.totalqte)::numeric, 0) AS totalqte,
    COALESCE((h.totalttc)::numeric, 0) AS totalttc,
    COALESCE((h.totaltva)::numeric, 0) AS totaltva,
    (h.trajet)::text AS trajet,
    (ve.libelle)::text AS vehicule,
    (h.vehiculeid)::integer AS vehiculeid,
    COALESCE((h.vremise)::numeric, 0) AS vremise
FROM demandetransferts h
    LEFT JOIN sites s ON s.siteid = h.siteid
    LEFT JOIN sites sr ON sr.siteid = h.siterecepteurid
    LEFT JOIN etatdemandetransferts e ON e.etatdemandetransfertid = h.etatdemandetransfertid
    LEFT JOIN vehicules ve ON ve.vehiculeid = h.vehiculeid
    LEFT JOIN employees ch ON ch.employeeid = h.chauffeurid;

CREATE VIEW vcollbontransfertsviews AS
SELECT
    COALESCE((h.acompte)::numeric, 0) AS acompte,
    COALESCE((h.bontransfertdate)::timestamp without time zone, '0001-01-01') AS bontransfertdate,
    COALESCE((h.bontransfertid)::bigint, 0) AS bontransfertid,
    COALESCE((h.bontransfertnumero)::bigint, 0) AS bontransfertnumero,
    (ch.name)::text AS chauffeur,
    (h.chauffeurid)::integer AS chauffeurid,
    COALESCE((h.confirmer)::boolean, false) AS confirmer,
    COALESCE((h.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    COALESCE((h.datedebut)::timestamp without time zone, '0001-01-01') AS datedebut,
    COALESCE((h.datefin)::timestamp without time zone, '0001-01-01') AS datefin,
    (h.description)::text AS description,
    COALESCE((h.etatbontransfertid)::integer, 0) AS etatbontransfertid,
    (e.couleurcode)::text AS etatcouleur,
    (e.libelle)::text AS etatlibelle,
    (h.libellelivraison)::text AS libellelivraison,
    (h.libelleprint)::text AS libelleprint,
    (ve.matricule)::text AS matricule,
    COALESCE((h.modereceptionid)::integer, 0) AS modereceptionid,
    COALESCE((h.netapayer)::numeric, 0) AS netapayer,
    (h.numerointerne)::text AS numerointerne,
    COALESCE((h.remise)::numeric, 0) AS remise,
    (s.libelle)::text AS site,
    COALESCE((h.siteid)::integer, 0) AS siteid,
    (sr.libelle)::text AS siterecepteur,
    COALESCE((h.siterecepteurid)::integer, 0) AS siterecepteurid,
    COALESCE((h.totalbrutht)::numeric, 0) AS totalbrutht,
    COALESCE((h.totalnetht)::numeric, 0) AS totalnetht,
    COALESCE((h.totalqte)::numeric, 0) AS totalqte,
    COALESCE((h.totalttc)::numeric, 0) AS totalttc,
    COALESCE((h.totaltva)::numeric, 0) AS totaltva,
    (h.trajet)::text AS trajet,
    NULL::text AS typelibelle,
    COALESCE((h.typetransfertid)::integer, 0) AS typetransfertid,
    (ve.libelle)::text AS vehicule,
    (h.vehiculeid)::integer AS vehiculeid,
    COALESCE((h.vremise)::numeric, 0) AS vremise
FROM bontransferts h
    LEFT JOIN sites s ON s.siteid = h.siteid
    LEFT JOIN sites sr ON sr.siteid = h.siterecepteurid
    LEFT JOIN vehicules ve ON ve.vehiculeid = h.vehiculeid
    LEFT JOIN employees ch ON ch.employeeid = h.chauffeurid
    LEFT JOIN etatbontranferts e ON e.etatbontransfertid = h.etatbontransfertid;

CREATE VIEW cticketsviews AS
SELECT
    COALESCE((h.acompte)::numeric, 0) AS acompte,
    COALESCE((cl.bloquercredit)::boolean, false) AS bloquercredit,
    (h.caisseid)::integer AS caisseid,
    (cl.nom)::text AS client,
    (cl.code)::text AS clientcode,
    COALESCE((h.clientid)::bigint, 0) AS clientid,
    COALESCE((h.cticketdate)::timestamp without time zone, '0001-01-01') AS cticketdate,
    COALESCE((h.cticketid)::bigint, 0) AS cticketid,
    COALESCE((h.cticketnumero)::bigint, 0) AS cticketnumero,
    COALESCE((h.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    (e.name)::text AS employee,
    (h.employeeid)::integer AS employeeid,
    (eb.libelle)::text AS etat,
    COALESCE((h.etatblid)::integer, 0) AS etatblid,
    COALESCE((cl.isventecomptoir)::boolean, false) AS isventecomptoir,
    (h.journalcaisseid)::bigint AS journalcaisseid,
    COALESCE((h.margeht)::numeric, 0) AS margeht,
    COALESCE((h.margettc)::numeric, 0) AS margettc,
    (e.matricule)::text AS matricule,
    COALESCE((h.modepieceid)::integer, 0) AS modepieceid,
    COALESCE((h.netapayer)::numeric, 0) AS netapayer,
    (h.numerointerne)::text AS numerointerne,
    COALESCE((cl.plafonremise)::numeric, 0) AS plafonremise,
    COALESCE((h.pmargeht)::numeric, 0) AS pmargeht,
    COALESCE((h.pmargettc)::numeric, 0) AS pmargettc,
    COALESCE((cl.pointfidelite)::numeric, 0) AS pointfidelite,
    COALESCE((h.remise)::numeric, 0) AS remise,
    COALESCE((cl.remise)::numeric, 0) AS remiseclient,
    COALESCE((h.retour)::boolean, false) AS retour,
    COALESCE((e.siteid)::integer, 0) AS siteemployee,
    COALESCE((h.siteid)::integer, 0) AS siteid,
    COALESCE((cl.solde)::numeric, 0) AS solde,
    COALESCE((cl.soldefidelite)::numeric, 0) AS soldefidelite,
    COALESCE((h.totalavremise)::numeric, 0) AS totalavremise,
    COALESCE((h.totalbrutht)::numeric, 0) AS totalbrutht,
    0::numeric AS totalbrutttc,
    COALESCE((h.totalfidelite)::numeric, 0) AS totalfidelite,
    COALESCE((h.totalnetht)::numeric, 0) AS totalnetht,
    COALESCE((h.totalqte)::numeric, 0) AS totalqte,
    COALESCE((h.totalttc)::numeric, 0) AS totalttc,
    COALESCE((h.totaltva)::numeric, 0) AS totaltva,
    COALESCE((h.transfere)::boolean, false) AS transfere,
    (us.login)::text AS user,
    (h.userid)::integer AS userid,
    COALESCE((h.vierge)::boolean, false) AS vierge,
    COALESCE((h.vremise)::numeric, 0) AS vremise
FROM ctickets h
    LEFT JOIN clients cl ON cl.clientid = h.clientid
    LEFT JOIN employees e ON e.employeeid = h.employeeid
    LEFT JOIN users us ON us.userid = h.userid
    LEFT JOIN sites se ON se.siteid = e.siteid
    LEFT JOIN etatbls eb ON eb.etatblid = h.etatblid;

CREATE VIEW detcticketsviews AS
SELECT
    (d.barcodebalance)::text AS barcodebalance,
    (p.category2id)::integer AS category2id,
    (c2.category2libelle)::text AS category2libelle,
    (p.category3id)::integer AS category3id,
    (c3.category3libelle)::text AS category3libelle,
    (p.category4id)::integer AS category4id,
    (c4.category4libelle)::text AS category4libelle,
    (p.categoryid)::integer AS categoryid,
    (c1.categorylibelle)::text AS categorylibelle,
    COALESCE((h.clientid)::bigint, 0) AS clientid,
    (p2.couleurid)::bigint AS couleurid,
    (co.couleurlibelle)::text AS couleurlibelle,
    COALESCE((h.cticketdate)::timestamp without time zone, '0001-01-01') AS cticketdate,
    COALESCE((d.cticketid)::bigint, 0) AS cticketid,
    COALESCE((h.cticketnumero)::bigint, 0) AS cticketnumero,
    COALESCE((d.date)::timestamp without time zone, '0001-01-01') AS date,
    (d.description)::text AS description,
    COALESCE((d.detcticketid)::bigint, 0) AS detcticketid,
    COALESCE((d.detventeid)::bigint, 0) AS detventeid,
    (e.name)::text AS employee,
    COALESCE((h.employeeid)::integer, 0) AS employeeid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    COALESCE((d.ht)::numeric, 0) AS ht,
    COALESCE((p.ht_vente)::numeric, 0) AS ht_vente,
    COALESCE((d.htachat)::numeric, 0) AS htachat,
    COALESCE((p.isfidelite)::boolean, false) AS isfidelite,
    COALESCE((p.ispack)::boolean, false) AS ispack,
    COALESCE((h.journalcaisseid)::integer, 0) AS journalcaisseid,
    COALESCE((h.netapayer)::numeric, 0) AS netapayer,
    COALESCE((d.ordre)::integer, 0) AS ordre,
    (d.produit2id)::bigint AS produit2id,
    (p.produitcode)::text AS produitcode,
    (p.description)::text AS produitdescription,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    (p.produitlibelle)::text AS produitlibelletc,
    COALESCE((d.puttcnet)::numeric, 0) AS puttcnet,
    COALESCE((d.qte)::numeric, 0) AS qte,
    ''::text AS qtelibelle,
    COALESCE((d.qtereduction)::numeric, 0) AS qtereduction,
    COALESCE((d.qteretour)::numeric, 0) AS qteretour,
    COALESCE((d.qtetrans)::numeric, 0) AS qtetrans,
    (p.reference)::text AS reference,
    COALESCE((d.remise)::numeric, 0) AS remise,
    COALESCE((d.remise2)::numeric, 0) AS remise2,
    COALESCE((d.retour)::boolean, false) AS retour,
    COALESCE((h.retour)::boolean, false) AS retourticket,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    (p2.tailleid)::bigint AS tailleid,
    (ta.taillelibelle)::text AS taillelibelle,
    COALESCE((d.taxe1)::numeric, 0) AS taxe1,
    COALESCE((d.taxe2)::numeric, 0) AS taxe2,
    COALESCE((d.taxe3)::numeric, 0) AS taxe3,
    COALESCE((d.taxe4)::numeric, 0) AS taxe4,
    COALESCE((d.taxefamilleid)::integer, 0) AS taxefamilleid,
    COALESCE((d.totalfidelite)::numeric, 0) AS totalfidelite,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.totalttc)::numeric, 0) AS totalttc,
    COALESCE((d.totalttcnet)::numeric, 0) AS totalttcnet,
    COALESCE((d.ttc)::numeric, 0) AS ttc,
    COALESCE((p.ttc_vente)::numeric, 0) AS ttc_vente,
    COALESCE((d.ttcachat)::numeric, 0) AS ttcachat,
    COALESCE((d.tva)::numeric, 0) AS tva,
    (u.uniteachat)::text AS uniteachat,
    (u.unitestockage)::text AS unitestockage,
    (u.unitevente)::text AS unitevente,
    COALESCE((d.venteid)::bigint, 0) AS venteid,
    COALESCE((d.vtaxe1)::numeric, 0) AS vtaxe1,
    COALESCE((d.vtaxe2)::numeric, 0) AS vtaxe2,
    COALESCE((d.vtaxe3)::numeric, 0) AS vtaxe3,
    COALESCE((d.vtva)::numeric, 0) AS vtva
FROM detctickets d
    JOIN ctickets h ON h.cticketid = d.cticketid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN employees e ON e.employeeid = h.employeeid
    LEFT JOIN produit2s p2 ON p2.produit2id = d.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories2 c2 ON c2.category2id = p.category2id
    LEFT JOIN categories3 c3 ON c3.category3id = p.category3id
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN unites u ON u.uniteid = p.uniteid;

CREATE VIEW cavoirsviews AS
SELECT
    COALESCE((h.acompte)::numeric, 0) AS acompte,
    COALESCE((h.bonachatid)::bigint, 0) AS bonachatid,
    COALESCE((h.cavoirdate)::timestamp without time zone, '0001-01-01') AS cavoirdate,
    COALESCE((h.cavoirid)::bigint, 0) AS cavoirid,
    COALESCE((h.cavoirnumero)::bigint, 0) AS cavoirnumero,
    (h.cbrid)::bigint AS cbrid,
    (h.cfactureid)::bigint AS cfactureid,
    (cl.nom)::text AS client,
    COALESCE((h.clientid)::bigint, 0) AS clientid,
    COALESCE((h.cloture)::boolean, false) AS cloture,
    (h.cticketid)::bigint AS cticketid,
    COALESCE((h.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    (h.datedeclaration)::timestamp without time zone AS datedeclaration,
    (h.dateimpression)::timestamp without time zone AS dateimpression,
    COALESCE((h.declare)::boolean, false) AS declare,
    (h.description)::text AS description,
    COALESCE((h.droittimbre)::numeric, 0) AS droittimbre,
    (e.name)::text AS employee,
    (h.employeeid)::integer AS employeeid,
    (ef.libelle)::text AS etatfacture,
    COALESCE((h.etatfactureid)::integer, 0) AS etatfactureid,
    NULL::bigint AS journalcaisseid,
    (mp.libelle)::text AS modepiece,
    COALESCE((h.modepieceid)::integer, 0) AS modepieceid,
    COALESCE((h.montantinit)::numeric, 0) AS montantinit,
    COALESCE((h.netapayer)::numeric, 0) AS netapayer,
    (h.numerointerne)::text AS numerointerne,
    (h.raison)::text AS raison,
    COALESCE((h.remise)::numeric, 0) AS remise,
    false::boolean AS retourargent,
    COALESCE((h.rspaye)::numeric, 0) AS rspaye,
    COALESCE((h.siteid)::integer, 0) AS siteid,
    COALESCE((h.tauxrs)::numeric, 0) AS tauxrs,
    COALESCE((h.totalbrutht)::numeric, 0) AS totalbrutht,
    COALESCE((h.totaldc)::numeric, 0) AS totaldc,
    COALESCE((h.totalfodec)::numeric, 0) AS totalfodec,
    COALESCE((h.totalnetht)::numeric, 0) AS totalnetht,
    COALESCE((h.totalqte)::numeric, 0) AS totalqte,
    COALESCE((h.totalrs)::numeric, 0) AS totalrs,
    COALESCE((h.totalttc)::numeric, 0) AS totalttc,
    COALESCE((h.totaltva)::numeric, 0) AS totaltva,
    (us.login)::text AS user,
    (h.userid)::integer AS userid,
    COALESCE((h.vremise)::numeric, 0) AS vremise
FROM cavoirs h
    LEFT JOIN clients cl ON cl.clientid = h.clientid
    LEFT JOIN employees e ON e.employeeid = h.employeeid
    LEFT JOIN users us ON us.userid = h.userid
    LEFT JOIN modepieces mp ON mp.modepieceid = h.modepieceid
    LEFT JOIN etatfactures ef ON ef.etatfactureid = h.etatfactureid;

CREATE VIEW creglementsviews AS
SELECT
    (ag.libelle)::text AS agence,
    COALESCE((r.agencebid)::integer, 0) AS agencebid,
    (r.agencebord)::text AS agencebord,
    (r.agencereglement)::text AS agencereglement,
    (r.bonconventionid)::bigint AS bonconventionid,
    NULL::text AS bordereau,
    (r.bordereauid)::bigint AS bordereauid,
    (cl.nom)::text AS client,
    COALESCE((r.clientid)::bigint, 0) AS clientid,
    COALESCE((r.cours)::numeric, 0) AS cours,
    NULL::text AS cpointage,
    (r.cpointageid)::bigint AS cpointageid,
    COALESCE((r.creglementid)::bigint, 0) AS creglementid,
    COALESCE((r.date)::timestamp without time zone, '0001-01-01') AS date,
    COALESCE((r.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    (r.description)::text AS description,
    (r.deviseid)::integer AS deviseid,
    COALESCE((r.documentavid)::bigint, 0) AS documentavid,
    COALESCE((CASE WHEN r.typeid = 1 AND r.documentid = 0
                   THEN (SELECT min(d.documentid) FROM creglementdets d WHERE d.creglementid = r.creglementid AND d.typeid = 1)
                   ELSE r.documentid END)::bigint, 0) AS documentid,
    COALESCE((r.echeance)::timestamp without time zone, '0001-01-01') AS echeance,
    (e.name)::text AS employee,
    (r.employeeid)::integer AS employeeid,
    (r.identitereglement)::text AS identitereglement,
    COALESCE((r.iscomplement)::boolean, false) AS iscomplement,
    COALESCE((r.ismultiple)::boolean, false) AS ismultiple,
    (r.journalcaisseid)::bigint AS journalcaisseid,
    (mr.libelle)::text AS modereglement,
    COALESCE((r.modereglementid)::integer, 0) AS modereglementid,
    COALESCE((r.montant)::numeric, 0) AS montant,
    COALESCE((r.montantav)::numeric, 0) AS montantav,
    COALESCE((r.montantecart)::numeric, 0) AS montantecart,
    COALESCE((r.montantnet)::numeric, 0) AS montantnet,
    COALESCE((r.montantrecu)::numeric, 0) AS montantrecu,
    COALESCE((r.montantrs)::numeric, 0) AS montantrs,
    COALESCE((r.multipleid)::bigint, 0) AS multipleid,
    COALESCE((r.nbrmultiple)::integer, 0) AS nbrmultiple,
    COALESCE((r.nonaffecte)::numeric, 0) AS nonaffecte,
    (r.numero)::text AS numero,
    (r.observation)::text AS observation,
    (r.raisonreglement)::text AS raisonreglement,
    COALESCE((r.rendu)::numeric, 0) AS rendu,
    COALESCE((r.retenuevalide)::boolean, false) AS retenuevalide,
    (s.libelle)::text AS site,
    COALESCE((r.siteid)::integer, 0) AS siteid,
    (sr.libelle)::text AS statusreglement,
    COALESCE((r.statusreglementid)::integer, 0) AS statusreglementid,
    COALESCE((r.tauxrs)::numeric, 0) AS tauxrs,
    (r.telreglement)::text AS telreglement,
    COALESCE((r.typeacompteid)::numeric, 0) AS typeacompteid,
    (r.typechequecadeauid)::bigint AS typechequecadeauid,
    COALESCE((r.typeid)::integer, 0) AS typeid,
    (us.login)::text AS user,
    (r.userid)::integer AS userid
FROM creglements r
    LEFT JOIN clients cl ON cl.clientid = r.clientid
    LEFT JOIN employees e ON e.employeeid = r.employeeid
    LEFT JOIN users us ON us.userid = r.userid
    LEFT JOIN sites s ON s.siteid = r.siteid
    LEFT JOIN modereglements mr ON mr.modereglementid = r.modereglementid
    LEFT JOIN statusreglements sr ON sr.statusreglementid = r.statusreglementid
    LEFT JOIN agencebs ag ON ag.agencebid = r.agencebid;

CREATE VIEW depensesviews AS
SELECT
    (ag.libelle)::text AS agence,
    COALESCE((r.agencebid)::integer, 0) AS agencebid,
    (r.benificiaire)::text AS benificiaire,
    (r.caisseid)::integer AS caisseid,
    (r.cbrid)::bigint AS cbrid,
    (cl.nom)::text AS client,
    (r.clientid)::bigint AS clientid,
    (r.cticketid)::bigint AS cticketid,
    COALESCE((r.date)::timestamp without time zone, '0001-01-01') AS date,
    COALESCE((r.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    COALESCE((r.depenseid)::bigint, 0) AS depenseid,
    (r.description)::text AS description,
    COALESCE((r.echeance)::timestamp without time zone, '0001-01-01') AS echeance,
    (e.name)::text AS employee,
    (r.employeeid)::integer AS employeeid,
    (fd.libelle)::text AS famille,
    COALESCE((r.familledepenseid)::integer, 0) AS familledepenseid,
    (r.fchequeid)::integer AS fchequeid,
    COALESCE((r.ismultiple)::boolean, false) AS ismultiple,
    (r.journalcaisseid)::bigint AS journalcaisseid,
    (r.libelle)::text AS libelle,
    (mr.libelle)::text AS modereglement,
    COALESCE((r.modereglementid)::integer, 0) AS modereglementid,
    COALESCE((r.montant)::numeric, 0) AS montant,
    COALESCE((r.multipleid)::bigint, 0) AS multipleid,
    COALESCE((r.nbrmultiple)::integer, 0) AS nbrmultiple,
    (r.numero)::text AS numero,
    (r.observation)::text AS observation,
    (s.libelle)::text AS site,
    COALESCE((r.siteid)::integer, 0) AS siteid,
    (sr.libelle)::text AS statusreglement,
    COALESCE((r.statusreglementid)::integer, 0) AS statusreglementid
FROM depenses r
    LEFT JOIN clients cl ON cl.clientid = r.clientid
    LEFT JOIN employees e ON e.employeeid = r.employeeid
    LEFT JOIN sites s ON s.siteid = r.siteid
    LEFT JOIN modereglements mr ON mr.modereglementid = r.modereglementid
    LEFT JOIN statusreglements sr ON sr.statusreglementid = r.statusreglementid
    LEFT JOIN agencebs ag ON ag.agencebid = r.agencebid
    LEFT JOIN familledepenses fd ON fd.familledepenseid = r.familledepenseid;

CREATE VIEW journalcaisseviews AS
SELECT
    (ag.libelle)::text AS agence,
    COALESCE((j.agencebid)::integer, 0) AS agencebid,
    (ca.libelle)::text AS caisse,
    (j.caisseid)::integer AS caisseid,
    COALESCE((j.caissierclotureid)::integer, 0) AS caissierclotureid,
    (j.datecloture)::timestamp without time zone AS datecloture,
    COALESCE((j.dateouverture)::timestamp without time zone, '0001-01-01') AS dateouverture,
    (e.name)::text AS employee,
    COALESCE((j.employeeid)::integer, 0) AS employeeid,
    COALESCE((j.envoyee)::boolean, false) AS envoyee,
    COALESCE((j.fondcaisse)::numeric, 0) AS fondcaisse,
    COALESCE((j.isclosed)::boolean, false) AS isclosed,
    COALESCE((j.journalcaisseid)::bigint, 0) AS journalcaisseid,
    COALESCE((j.montantcloture)::numeric, 0) AS montantcloture,
    COALESCE((j.montantdepense)::numeric, 0) AS montantdepense,
    COALESCE((j.montanttheorique)::numeric, 0) AS montanttheorique,
    (s.libelle)::text AS site,
    COALESCE((j.siteid)::integer, 0) AS siteid,
    (us.login)::text AS user,
    COALESCE((j.userid)::integer, 0) AS userid
FROM journalcaisses j
    LEFT JOIN agencebs ag ON ag.agencebid = j.agencebid
    LEFT JOIN caisses ca ON ca.caisseid = j.caisseid
    LEFT JOIN employees e ON e.employeeid = j.employeeid
    LEFT JOIN sites s ON s.siteid = j.siteid
    LEFT JOIN users us ON us.userid = j.userid;

-- Receipts and disbursements (balanceview, tableaucomparatifView): typebalanceid 0 the customer
-- payments (receipts, summed on debit), 1 the supplier payments and 2 the expenses (disbursements,
-- summed on credit); journee is the day the screens filter on.
CREATE VIEW vbalances AS
SELECT
    COALESCE((r.agencebid)::integer, 0) AS agencebid,
    (ag.libelle)::text AS agencelibelle,
    (r.agencereglement)::text AS agencereglement,
    COALESCE((EXTRACT(YEAR FROM r.date))::integer, 0) AS annee,
    COALESCE((to_char(r.date, 'YYYYMM'))::integer, 0) AS anneemois,
    r.credit AS credit,
    COALESCE((r.date)::timestamp without time zone, '0001-01-01') AS date,
    COALESCE((r.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    r.debit AS debit,
    (r.description)::text AS description,
    COALESCE((r.echeance)::timestamp without time zone, '0001-01-01') AS echeance,
    r.id AS id,
    NULL::text AS jourlibelle,
    COALESCE(date_trunc('day', r.date), '0001-01-01') AS journee,
    (mr.libelle)::text AS modelibelle,
    COALESCE((r.modereglementid)::integer, 0) AS modereglementid,
    COALESCE((EXTRACT(MONTH FROM r.date))::integer, 0) AS mois,
    NULL::text AS moisannelibelle,
    NULL::text AS moislibelle,
    COALESCE((r.montant)::numeric, 0) AS montant,
    COALESCE((r.montant)::numeric, 0) AS montantbrut,
    COALESCE((r.montantnet)::numeric, 0) AS montantreel,
    COALESCE((r.montantrs)::numeric, 0) AS montantrs,
    (r.numero)::text AS numero,
    (r.observation)::text AS observation,
    (r.raisonreglement)::text AS raisonreglement,
    COALESCE((r.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    (sr.libelle)::text AS statuslibelle,
    COALESCE((r.statusreglementid)::integer, 0) AS statusreglementid,
    r.tierscode AS tierscode,
    COALESCE(r.tiersid, 0) AS tiersid,
    r.tierslibelle AS tierslibelle,
    r.typebalanceid AS typebalanceid,
    r.typebalancelibelle AS typebalancelibelle,
    COALESCE((r.typeid)::integer, 0) AS typeid,
    (r.userid)::integer AS userid,
    (us.login)::text AS userlibelle
FROM (
    SELECT c.creglementid AS id, 0 AS typebalanceid, 'Encaissement'::text AS typebalancelibelle, c.montant AS debit,
        0::numeric AS credit, c.date, c.datecreation, c.echeance, c.montant, c.montantnet, c.montantrs, c.typeid,
        c.agencebid, c.agencereglement, c.raisonreglement, c.description, c.numero, c.observation, c.siteid,
        c.statusreglementid, c.modereglementid, c.userid, c.clientid AS tiersid, (cl.code)::text AS tierscode,
        cl.nom AS tierslibelle
    FROM creglements c LEFT JOIN clients cl ON cl.clientid = c.clientid
    UNION ALL
    SELECT f.freglementid, 1, 'Decaissement', 0, f.montant, f.date, f.datecreation, f.echeance, f.montant, f.montantnet,
        f.montantrs, f.typeid, f.agencebid, f.agencereglement, f.raisonreglement, f.description, f.numero, f.observation,
        f.siteid, f.statusreglementid, f.modereglementid, f.userid, f.fournisseurid, (fr.code)::text, fr.nom
    FROM freglements f LEFT JOIN fournisseurs fr ON fr.fournisseurid = f.fournisseurid
    UNION ALL
    SELECT d.depenseid, 2, 'Depense', 0, d.montant, d.date, d.datecreation, d.echeance, d.montant, d.montant, 0, 0,
        d.agencebid, NULL, NULL, d.description, d.numero, d.observation, d.siteid, d.statusreglementid,
        d.modereglementid, NULL, d.clientid, (cl.code)::text, COALESCE(d.benificiaire, cl.nom)
    FROM depenses d LEFT JOIN clients cl ON cl.clientid = d.clientid
) r
    LEFT JOIN sites s ON s.siteid = r.siteid
    LEFT JOIN modereglements mr ON mr.modereglementid = r.modereglementid
    LEFT JOIN statusreglements sr ON sr.statusreglementid = r.statusreglementid
    LEFT JOIN agencebs ag ON ag.agencebid = r.agencebid
    LEFT JOIN users us ON us.userid = r.userid;

-- A customer payment and the cash of it not yet allocated (releveclientwindowView and
-- releveclientmultipleView allocate diff to open documents; AjustementStockView sums it): its
-- montantnet (a rebate's, typeid 98/99, ristourne), of which a payment that names its document on its
-- header (documentid) is allocated whole, one that names them on its detail rows (creglementdets) by
-- their montant; a credit note or return slip an ordinary payment uses (row typeid 5/6) is credit
-- that those rows also put on documents, not cash (CreglementWindow addrow0, rempliraffectation).
CREATE VIEW vcreglementgraffect AS
SELECT
    COALESCE((r.clientid)::bigint, 0) AS clientid,
    COALESCE((r.creglementid)::bigint, 0) AS creglementid,
    COALESCE((r.date)::timestamp without time zone, '0001-01-01') AS date,
    CASE WHEN r.typeid IN (98, 99) THEN r.ristourne ELSE r.montantnet END - a.totalaffect AS diff,
    COALESCE((r.documentid)::bigint, 0) AS documentid,
    COALESCE((r.echeance)::timestamp without time zone, '0001-01-01') AS echeance,
    COALESCE((r.modereglementid)::integer, 0) AS modereglementid,
    COALESCE((r.montant)::numeric, 0) AS montant,
    a.montantaffect AS montantaffect,
    COALESCE((r.montantav)::numeric, 0) AS montantav,
    COALESCE((r.statusreglementid)::integer, 0) AS statusreglementid,
    a.totalaffect AS totalaffect,
    COALESCE((r.typeid)::integer, 0) AS typeid
FROM creglements r
    CROSS JOIN LATERAL (SELECT COALESCE(sum(d.montant), 0) AS montantaffect,
                               CASE WHEN r.documentid > 0 THEN r.montantnet ELSE 0 END
                               + COALESCE(sum(CASE WHEN d.typeid IN (5, 6) AND r.typeid NOT IN (98, 99) THEN -d.montant ELSE d.montant END), 0) AS totalaffect
                        FROM creglementdets d WHERE d.creglementid = r.creglementid) a;

CREATE VIEW vcfacturegraffect AS
SELECT
    COALESCE((h.acompte)::numeric, 0) AS acompte,
    COALESCE((h.clientid)::bigint, 0) AS clientid,
    COALESCE((h.cfacturedate)::timestamp without time zone, '0001-01-01') AS documentdate,
    COALESCE((h.cfactureid)::bigint, 0) AS documentid,
    COALESCE((h.cfacturenumero)::bigint, 0) AS documentnumero,
    COALESCE((h.netapayer)::numeric, 0) AS netapayer,
    COALESCE((h.netapayer)::numeric, 0) AS resteapayer,
    COALESCE((h.rspaye)::numeric, 0) AS rspaye,
    0::numeric AS totalav1,
    0::numeric AS totalreg,
    0::numeric AS totalreg1,
    0::numeric AS totalreg2,
    COALESCE((h.totalrs)::numeric, 0) AS totalrs,
    COALESCE((h.totalttc)::numeric, 0) AS totalttc
FROM cfactures h;

-- One row per customer for the multiple statement (releveclientmultipleView filters on zoneid, the
-- client's zone; its automatic allocation takes the customers with diff1 > 0 and nonaffecte > 0):
-- nonaffecte is what the customer's payments hold not yet allocated (vcreglementgraffect.diff),
-- restefacture and diff1 what the customer's invoices still owe (netapayer), which the allocation
-- can take.
CREATE VIEW verifsoldeclt AS
SELECT
    0::numeric AS acomptesursolde,
    (cl.adressefacturation)::text AS adressefacturation,
    (cl.adresselivraison)::text AS adresselivraison,
    0::numeric AS ca,
    0::numeric AS ca1,
    0::numeric AS ca2,
    (cl.code)::text AS clientcode,
    COALESCE((cl.clientid)::bigint, 0) AS clientid,
    COALESCE((cl.datesoldeinitial)::timestamp without time zone, '0001-01-01') AS datesoldeinitial,
    0::numeric AS diff,
    COALESCE(fa.reste, 0) AS diff1,
    0::numeric AS diff2,
    COALESCE((cl.echeance)::numeric, 0) AS echeance,
    (cl.email)::text AS email,
    (cl.employeeid)::integer AS employeeid,
    (e.name)::text AS employeelibelle,
    COALESCE((cl.clientfamilleid)::integer, 0) AS familleid,
    (cf.libelle)::text AS famillelibelle,
    COALESCE((cl.impaye)::numeric, 0) AS impaye,
    (cl.mf)::text AS mf,
    (cl.nom)::text AS nom,
    COALESCE(na.nonaffecte, 0) AS nonaffecte,
    (cl.rc)::text AS rc,
    COALESCE((cl.remise)::numeric, 0) AS remise,
    0::numeric AS resteavoir,
    0::numeric AS restebl,
    0::numeric AS resteblnonsolde,
    0::numeric AS restebr,
    0::numeric AS restefactnonsolde,
    COALESCE(fa.reste, 0) AS restefacture,
    0::numeric AS restenonsolde,
    COALESCE((cl.solde)::numeric, 0) AS solde,
    COALESCE((cl.soldeinitial)::numeric, 0) AS soldeinitial,
    COALESCE((cl.solde)::numeric, 0) AS soldenet,
    0::numeric AS soldenet1,
    0::numeric AS soldenet2,
    COALESCE((cl.solde)::numeric, 0) AS soldetheo,
    0::numeric AS soldetheo1,
    0::numeric AS soldetheo2,
    (cl.tarifid)::integer AS tarifid,
    (tf.libelle)::text AS tariflibelle,
    (cl.tel)::text AS tel,
    (cl.tel2)::text AS tel2,
    0::numeric AS totalavoir,
    0::numeric AS totalbl,
    0::numeric AS totalbr,
    0::numeric AS totaldepense,
    0::numeric AS totalfacture,
    0::numeric AS totalreglement,
    0::numeric AS totalristourne,
    (cl.clientcategorie2id)::integer AS zoneid,
    (z.libelle)::text AS zonelibelle
FROM clients cl
    LEFT JOIN employees e ON e.employeeid = cl.employeeid
    LEFT JOIN clientfamilles cf ON cf.clientfamilleid = cl.clientfamilleid
    LEFT JOIN tarifs tf ON tf.tarifid = cl.tarifid
    LEFT JOIN clientcategorie2s z ON z.clientcategorie2id = cl.clientcategorie2id
    LEFT JOIN (SELECT g.clientid, sum(g.diff) AS nonaffecte FROM vcreglementgraffect g
               WHERE g.diff > 0 AND g.montantav = 0 GROUP BY g.clientid) na ON na.clientid = cl.clientid
    LEFT JOIN (SELECT h.clientid, sum(h.netapayer) AS reste FROM cfactures h
               WHERE h.netapayer > 0 GROUP BY h.clientid) fa ON fa.clientid = cl.clientid;

-- Costing lines of the production sheets (ficheprodchiffrageview, chiffragecomposantView, the
-- shortage recap recapmanquechiffrageView that groups by affair, supplier, family, sub-family):
-- qtestock is the component's stock at the line's site, qtemanque what is asked and neither given
-- out (qteprod) nor in that stock; the lists of shortages keep qtemanque > 0, the release request
-- qtemanque <= 0. The affair and number are the costing's (chiffrages), as the purchase proposals
-- made from the shortages copy them.
CREATE VIEW vdetficheprodchiffrages AS
SELECT
    (ch.nomaffaire)::text AS affairelibelle,
    COALESCE((d.chiffrageid)::bigint, 0) AS chiffrageid,
    COALESCE((ch.chiffragenumero)::bigint, 0) AS chiffragenumero,
    (d.composantchiffrageid)::bigint AS composantchiffrageid,
    COALESCE((d.coutht)::numeric, 0) AS coutht,
    COALESCE((h.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    COALESCE((d.datesortie)::timestamp without time zone, '0001-01-01') AS datesortie,
    COALESCE((d.detchiffrageid)::bigint, 0) AS detchiffrageid,
    COALESCE((d.detficheprodchiffrageid)::bigint, 0) AS detficheprodchiffrageid,
    COALESCE((h.etatficheprodid)::integer, 0) AS etatficheprodid,
    (ef.libelle)::text AS etatproductionlibelle,
    COALESCE((pc.familleid)::integer, 0) AS famillecmpid,
    (fc.famillelibelle)::text AS famillecmplibelle,
    COALESCE((d.ficheprodchiffrageid)::bigint, 0) AS ficheprodchiffrageid,
    COALESCE((h.ficheproddate)::timestamp without time zone, '0001-01-01') AS ficheproddate,
    COALESCE((h.ficheprodnumero)::bigint, 0) AS ficheprodnumero,
    (pc.fournisseurid)::bigint AS frscmpid,
    (fr.nom)::text AS frscmplibelle,
    (p.produitlibelle)::text AS libelle,
    (s.libelle2)::text AS libelle2,
    NULL::text AS libelle3,
    NULL::integer AS marquecmpid,
    NULL::text AS marquecmplibelle,
    COALESCE((d.priorite)::integer, 0) AS priorite,
    COALESCE((d.prixuht)::numeric, 0) AS prixuht,
    COALESCE((d.prixuvht)::numeric, 0) AS prixuvht,
    COALESCE((d.prixuvttc)::numeric, 0) AS prixuvttc,
    (pc.produitcode)::text AS produitcmpcode,
    COALESCE((d.produitcmpid)::bigint, 0) AS produitcmpid,
    (pc.produitlibelle)::text AS produitcmplibelle,
    (pc.reference)::text AS produitcmpreference,
    (p.produitcode)::text AS produitcode,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((d.qtechiffre)::numeric, 0) AS qtechiffre,
    COALESCE((d.qtedemande)::numeric, 0) AS qtedemande,
    COALESCE((d.qtedemande - d.qteprod - COALESCE(st.qtestock, 0))::numeric, 0) AS qtemanque,
    0::numeric AS qtepf,
    COALESCE((d.qteprod)::numeric, 0) AS qteprod,
    COALESCE((d.qtepropose)::numeric, 0) AS qtepropose,
    COALESCE((d.qtereserve)::numeric, 0) AS qtereserve,
    COALESCE((st.qtestock)::numeric, 0) AS qtestock,
    (p.reference)::text AS reference,
    COALESCE((d.siteid)::integer, 0) AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((pc.sousfamilleid)::integer, 0) AS sousfamillecmpid,
    (sfc.sousfamillelibelle)::text AS sousfamillecmplibelle,
    0::numeric AS totalvht,
    0::numeric AS totalvttc,
    COALESCE((ch.versionnumero)::integer, 0) AS versionnumero
FROM detficheprodchiffrages d
    JOIN ficheprodchiffrages h ON h.ficheprodchiffrageid = d.ficheprodchiffrageid
    LEFT JOIN produits p ON p.produitid = d.produitid
    LEFT JOIN produits pc ON pc.produitid = d.produitcmpid
    LEFT JOIN sites s ON s.siteid = d.siteid
    LEFT JOIN chiffrages ch ON ch.chiffrageid = d.chiffrageid
    LEFT JOIN etatficheprods ef ON ef.etatficheprodid = h.etatficheprodid
    LEFT JOIN familles fc ON fc.familleid = pc.familleid
    LEFT JOIN sousfamilles sfc ON sfc.sousfamilleid = pc.sousfamilleid
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = pc.fournisseurid
    LEFT JOIN stocks st ON st.produitid = d.produitcmpid AND st.siteid = d.siteid AND st.produit2id IS NULL;

-- Lines of a production plan (planningprodViewModel, planningprodView): the follow sheet made for
-- the line (fichesuiveuses.detplanningprodid; a line that has one is not edited), its number and lot,
-- the employees put on the line (planningprodemps, one name a line as the plan's print writes them)
-- and what the order line still has to produce.
CREATE VIEW vdetplanningprods AS
SELECT
    COALESCE((cc.ccommandedate)::timestamp without time zone, '0001-01-01') AS ccommandedate,
    COALESCE((dc.ccommandeid)::bigint, 0) AS ccommandeid,
    COALESCE((cc.ccommandenumero)::bigint, 0) AS ccommandenumero,
    COALESCE((cc.clientid)::bigint, 0) AS clientid,
    (cl.code)::text AS codeclient,
    COALESCE((d.confirme)::boolean, false) AS confirme,
    COALESCE((d.datecreation)::timestamp without time zone, '0001-01-01') AS datecreation,
    (cc.dateproduction)::timestamp without time zone AS dateproduction,
    COALESCE((d.detccid)::bigint, 0) AS detccid,
    COALESCE((d.detplanningprodid)::bigint, 0) AS detplanningprodid,
    (SELECT string_agg(e.name || E' \n', '' ORDER BY pe.planningprodempid) FROM planningprodemps pe
        JOIN employees e ON e.employeeid = pe.employeeid WHERE pe.detplanningprodid = d.detplanningprodid) AS emplist,
    (fs.fichesuiveuseid)::bigint AS fichesuiveuseid,
    (fs.fichesuiveusenumero)::bigint AS fichesuiveusenumero,
    COALESCE((d.heuredebut)::interval, '0') AS heuredebut,
    COALESCE((d.heuredebutreel)::interval, '0') AS heuredebutreel,
    COALESCE((d.heurefin)::interval, '0') AS heurefin,
    COALESCE((d.heurefinreel)::interval, '0') AS heurefinreel,
    (cl.nom)::text AS nomclient,
    (fs.numerolot)::text AS numerolot,
    (d.observation)::text AS observation,
    COALESCE((d.planningproddate)::timestamp without time zone, '0001-01-01') AS planningproddate,
    COALESCE((d.planningprodid)::bigint, 0) AS planningprodid,
    COALESCE((d.priorite)::integer, 0) AS priorite,
    (p.produitcode)::text AS produitcode,
    COALESCE((dc.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((dc.qte)::numeric, 0) AS qtecmd,
    COALESCE((d.qte)::numeric, 0) AS qteplanning,
    COALESCE((dc.qteprod)::numeric, 0) AS qteprod,
    COALESCE((dc.qte - dc.qteprod)::numeric, 0) AS qtereste,
    COALESCE((d.valide)::boolean, false) AS valide
FROM detplanningprods d
    JOIN planningprods h ON h.planningprodid = d.planningprodid
    LEFT JOIN detccs dc ON dc.detccid = d.detccid
    LEFT JOIN ccommandes cc ON cc.ccommandeid = dc.ccommandeid
    LEFT JOIN clients cl ON cl.clientid = cc.clientid
    LEFT JOIN produits p ON p.produitid = dc.produitid
    LEFT JOIN LATERAL (SELECT f.fichesuiveuseid, f.fichesuiveusenumero, f.numerolot FROM fichesuiveuses f
        WHERE f.detplanningprodid = d.detplanningprodid ORDER BY f.fichesuiveuseid DESC LIMIT 1) fs ON true;

-- The production follow-up of the customer order lines (suiviecmdprodView, planningprodView checks a
-- planned quantity against qtereste): what is left to produce, and the latest follow sheet made for
-- the line (fichesuiveuses.detccid) with its state, number and lot.
CREATE VIEW suiviecmdprods AS
SELECT
    COALESCE((dc.ccommandeid)::integer, 0) AS ccommandeid,
    COALESCE((cc.clientid)::bigint, 0) AS clientid,
    (cl.code)::text AS codeclient,
    0::integer AS colorid,
    COALESCE((cc.ccommandedate)::timestamp without time zone, '0001-01-01') AS date,
    (cc.dateproduction)::timestamp without time zone AS dateproduction,
    (dc.description)::text AS description,
    COALESCE((dc.detccid)::bigint, 0) AS detccid,
    (ef.libelle)::text AS etatlibelle,
    (fs.fichesuiveuseid)::integer AS fichesuiveuseid,
    (cl.nom)::text AS nomclient,
    COALESCE((cc.ccommandenumero)::integer, 0) AS numero,
    (fs.numerolot)::text AS numerolot,
    (fs.fichesuiveusenumero)::integer AS numeroproduction,
    (p.produitcode)::text AS produitcode,
    COALESCE((dc.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((dc.qte)::numeric, 0) AS qte,
    COALESCE((dc.qteplanning)::numeric, 0) AS qteplanning,
    COALESCE((dc.qteprod)::numeric, 0) AS qteprod,
    COALESCE((dc.qte - dc.qteprod)::numeric, 0) AS qtereste
FROM detccs dc
    JOIN ccommandes cc ON cc.ccommandeid = dc.ccommandeid
    LEFT JOIN clients cl ON cl.clientid = cc.clientid
    LEFT JOIN produits p ON p.produitid = dc.produitid
    LEFT JOIN LATERAL (SELECT f.fichesuiveuseid, f.fichesuiveusenumero, f.numerolot, f.etatfichesuiveuseid FROM fichesuiveuses f
        WHERE f.detccid = dc.detccid ORDER BY f.fichesuiveusedate DESC, f.fichesuiveuseid DESC LIMIT 1) fs ON true
    LEFT JOIN etatfichesuiveuses ef ON ef.etatfichesuiveuseid = fs.etatfichesuiveuseid;

CREATE VIEW suiviecmdprod2s AS
SELECT
    COALESCE((dc.ccommandeid)::integer, 0) AS ccommandeid,
    COALESCE((cc.clientid)::bigint, 0) AS clientid,
    (cl.code)::text AS codeclient,
    0::integer AS colorid,
    COALESCE((cc.ccommandedate)::timestamp without time zone, '0001-01-01') AS date,
    (dc.description)::text AS description,
    COALESCE((dc.detccid)::bigint, 0) AS detccid,
    NULL::text AS etatlibelle,
    (cl.nom)::text AS nomclient,
    COALESCE((cc.ccommandenumero)::integer, 0) AS numero,
    (p.produitcode)::text AS produitcode,
    COALESCE((dc.produitid)::bigint, 0) AS produitid,
    (p.produitlibelle)::text AS produitlibelle,
    COALESCE((dc.qte)::numeric, 0) AS qte,
    COALESCE((dc.qteplanning)::numeric, 0) AS qteplanning,
    COALESCE((dc.qteprod)::numeric, 0) AS qteprod,
    COALESCE((dc.qte - dc.qteplanning - dc.qteprod)::numeric, 0) AS qtereste
FROM detccs dc
    JOIN ccommandes cc ON cc.ccommandeid = dc.ccommandeid
    LEFT JOIN clients cl ON cl.clientid = cc.clientid
    LEFT JOIN produits p ON p.produitid = dc.produitid;

CREATE VIEW vfichetechniqueessaidets AS
SELECT
    COALESCE((d.fichetechniqueessaidetid)::bigint, 0) AS fichetechniqueessaidetid,
    COALESCE((d.fichetechniqueessaiid)::integer, 0) AS fichetechniqueessaiid,
    (d.libellefonction)::text AS libellefonction,
    (d.libelleproduit)::text AS libelleproduit,
    (d.nomchimique)::text AS nomchimique,
    (d.nomenclatureessaidetid)::bigint AS nomenclatureessaidetid,
    COALESCE((h.nomenclatureessaiid)::bigint, 0) AS nomenclatureessaiid,
    COALESCE((d.pourcentage)::numeric, 0) AS pourcentage
FROM fichetechniqueessaidets d
    LEFT JOIN fichetechniqueessais h ON h.fichetechniqueessaiid = d.fichetechniqueessaiid;

CREATE VIEW journalproduits AS
SELECT
    COALESCE((d.detcticketid)::bigint, 0) AS detid,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    COALESCE((d.ht)::numeric, 0) AS ht,
    COALESCE((d.prixreduction)::numeric, 0) AS prixreduction,
    (d.produit2id)::bigint AS produit2id,
    COALESCE((d.produitid)::bigint, 0) AS produitid,
    COALESCE((d.qte)::numeric, 0) AS qte,
    COALESCE((d.qtereduction)::numeric, 0) AS qtereduction,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    COALESCE((d.taxe1)::numeric, 0) AS taxe1,
    COALESCE((d.taxe2)::numeric, 0) AS taxe2,
    COALESCE((d.totalht)::numeric, 0) AS totalht,
    COALESCE((d.totalhtnet)::numeric, 0) AS totalhtnet,
    COALESCE((d.ttc)::numeric, 0) AS ttc,
    COALESCE((d.tva)::numeric, 0) AS tva
FROM detctickets d
    LEFT JOIN produits p ON p.produitid = d.produitid;

-- Every document line that the product journal, the sales/purchase analyser, the stock C/T movements
-- and the rotation per zone read, one row per line (a transfer line gives two: its exit at the sending
-- site and its entry at the receiving one). Not mapped by the program; the views and the function
-- getjournalproduit below read it.
--   typeid: the product journal's document kinds (journalproduitViewModel TypeDocs and Edit):
--     0 devis, 1 commande, 2 BL, 3 facture, 4 ticket, 5 retour, 6 avoir (sales); 7 demande de prix,
--     8 commande, 9 reception, 10 facture, 11 retour, 12 avoir (purchases); 13 sortie, 14 entree,
--     15 transfert, 16 inventaire, 17 production; 44 chiffrage output (verifstockViewModel's
--     "Sortie Chiffrage").
--   modedocid: the kinds vdetventeachats carries (verifstockViewModel.CalculDepart/.5, analyseurgeneralView):
--     0 ticket, 1 ticket return, 2 BL, 3 return, 4 invoice, 5 credit note (sales); 6 reception,
--     7 return, 8 invoice, 9 credit note (purchases).
--   isstock: the line moves the stock, by the program's stock rule (verifstockViewModel.Correction Corriger,
--     stockbydateViewModel): quotes and orders do not; an invoice line made from a delivery note or a
--     ticket line, a credit-note line made from a return or the till's voucher for a return ticket
--     (cavoirs.cticketid) and a supplier invoice/credit-note line made from a reception/return do not
--     (their source line already moved it); an inventory counts its
--     validated gap, a follow sheet its confirmed output and use, a costing sheet past state 1 what it
--     gave out (qteprod).
--   Quantities: qteentree (into stock) and qtesortie (out of stock), both positive; amounts are
--     signed, negative for returns and credit notes (a ticket line marked retour included, as
--     04-totals.sql counts it). coutht/coutttc: the cost of what a sales line sold (htachat x qte).
CREATE VIEW galvalia_document_lines AS
SELECT 0 AS typeid, NULL::integer AS modedocid, 'Vente'::text AS doctype, 'Devis'::text AS doclibelle, 'V'::text AS piecetype,
    false AS isstock, h.cdevisid AS docid, d.detcdevisid AS detid, h.cdevisnumero AS docnumero, h.cdevisdate AS docdate,
    d.date AS linedate, h.siteid AS siteid, 0 AS siterecepteurid, d.produitid AS produitid, d.produit2id AS produit2id,
    h.clientid AS tierid, h.employeeid AS employeeid, d.description AS description, 0::numeric AS qteentree,
    d.qte AS qtesortie, d.qtetrans AS qtetrans, d.ht AS ht, d.ttc AS ttc, d.remise AS remise, d.tva AS tva, d.taxe1 AS taxe1,
    d.taxe2 AS taxe2, d.totalht AS totalht, d.totalhtnet AS totalhtnet, d.totalttc AS totalttc, d.totalttcnet AS totalttcnet,
    d.htachat * d.qte AS coutht, d.ttcachat * d.qte AS coutttc
FROM detcdeviss d JOIN cdeviss h ON h.cdevisid = d.cdevisid
UNION ALL
SELECT 1, NULL, 'Vente', 'Commande Vente', 'V', false, h.ccommandeid, d.detccid, h.ccommandenumero, h.ccommandedate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.clientid, h.employeeid, d.description, 0, d.qte, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, d.htachat * d.qte, d.ttcachat * d.qte
FROM detccs d JOIN ccommandes h ON h.ccommandeid = d.ccommandeid
UNION ALL
SELECT 2, 2, 'Vente', 'Livraison', 'V', true, h.cblid, d.detcblid, h.cblnumero, h.cbldate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.clientid, h.employeeid, d.description, 0, d.qte, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, d.htachat * d.qte, d.ttcachat * d.qte
FROM detcbls d JOIN cbls h ON h.cblid = d.cblid
UNION ALL
SELECT 3, 4, 'Vente', 'Facture Vente', 'V', d.detcblid IS NULL AND d.detcticketid IS NULL, h.cfactureid, d.detcfactureid,
    h.cfacturenumero, h.cfacturedate, d.date, d.siteid, 0, d.produitid, d.produit2id, h.clientid, h.employeeid, d.description,
    0, d.qte, d.qtetrans, d.ht, d.ttc, d.remise, d.tva, d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet,
    d.htachat * d.qte, d.ttcachat * d.qte
FROM detcfactures d JOIN cfactures h ON h.cfactureid = d.cfactureid
UNION ALL
SELECT 4, CASE WHEN d.retour THEN 1 ELSE 0 END, 'Vente', CASE WHEN d.retour THEN 'Retour Ticket' ELSE 'Ticket' END, 'V', true,
    h.cticketid, d.detcticketid, h.cticketnumero, h.cticketdate, d.date, d.siteid, 0, d.produitid, d.produit2id, h.clientid,
    h.employeeid, d.description, CASE WHEN d.retour THEN d.qte ELSE 0 END, CASE WHEN d.retour THEN 0 ELSE d.qte END, d.qtetrans,
    d.ht, d.ttc, d.remise, d.tva, d.taxe1, d.taxe2, s.sign * d.totalht, s.sign * d.totalhtnet, s.sign * d.totalttc,
    s.sign * d.totalttcnet, s.sign * d.htachat * d.qte, s.sign * d.ttcachat * d.qte
FROM detctickets d JOIN ctickets h ON h.cticketid = d.cticketid
    CROSS JOIN LATERAL (SELECT CASE WHEN d.retour THEN -1 ELSE 1 END AS sign) s
UNION ALL
SELECT 5, 3, 'Vente', 'Retour Vente', 'V', true, h.cbrid, d.detcbrid, h.cbrnumero, h.cbrdate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.clientid, h.employeeid, d.description, d.qte, 0, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, -d.totalht, -d.totalhtnet, -d.totalttc, -d.totalttcnet, -d.htachat * d.qte, -d.ttcachat * d.qte
FROM detcbrs d JOIN cbrs h ON h.cbrid = d.cbrid
UNION ALL
SELECT 6, 5, 'Vente', 'Avoir Vente', 'V', d.detcbrid IS NULL AND h.cticketid IS NULL, h.cavoirid, d.detcavoirid,
    h.cavoirnumero, h.cavoirdate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.clientid, h.employeeid, d.description, d.qte, 0, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, -d.totalht, -d.totalhtnet, -d.totalttc, -d.totalttcnet, -d.htachat * d.qte, -d.ttcachat * d.qte
FROM detcavoirs d JOIN cavoirs h ON h.cavoirid = d.cavoirid
UNION ALL
SELECT 7, NULL, 'Achat', 'Demande de Prix', 'A', false, h.fdevisid, d.detfdevisid, h.fdevisnumero, h.fdevisdate, h.fdevisdate,
    h.siteid, 0, d.produitid, d.produit2id, h.fournisseurid, NULL, d.description, d.qte, 0, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, 0, 0
FROM detfdeviss d JOIN fdeviss h ON h.fdevisid = d.fdevisid
UNION ALL
SELECT 8, NULL, 'Achat', 'Commande Achat', 'A', false, h.fcommandeid, d.detfcid, h.fcommandenumero, h.fcommandedate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.fournisseurid, NULL, d.description, d.qte, 0, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, 0, 0
FROM detfcs d JOIN fcommandes h ON h.fcommandeid = d.fcommandeid
UNION ALL
SELECT 9, 6, 'Achat', 'Reception', 'A', true, h.fblid, d.detfblid, h.fblnumero, h.fbldate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.fournisseurid, NULL, d.description, d.qte, 0, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, 0, 0
FROM detfbls d JOIN fbls h ON h.fblid = d.fblid
UNION ALL
SELECT 10, 8, 'Achat', 'Facture Achat', 'A', d.detfblid IS NULL, h.ffactureid, d.detffactureid, h.ffacturenumero, h.ffacturedate,
    d.date, d.siteid, 0, d.produitid, d.produit2id, h.fournisseurid, h.employeeid, d.description, d.qte, 0, d.qtetrans, d.ht,
    d.ttc, d.remise, d.tva, d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, 0, 0
FROM detffactures d JOIN ffactures h ON h.ffactureid = d.ffactureid
UNION ALL
SELECT 11, 7, 'Achat', 'Retour Achat', 'A', true, h.fbrid, d.detfbrid, h.fbrnumero, h.fbrdate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.fournisseurid, NULL, d.description, 0, d.qte, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, -d.totalht, -d.totalhtnet, -d.totalttc, -d.totalttcnet, 0, 0
FROM detfbrs d JOIN fbrs h ON h.fbrid = d.fbrid
UNION ALL
SELECT 12, 9, 'Achat', 'Avoir Achat', 'A', d.detfbrid IS NULL, h.favoirid, d.detfavoirid, h.favoirnumero, h.favoirdate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.fournisseurid, NULL, d.description, 0, d.qte, d.qtetrans, d.ht, d.ttc, d.remise,
    d.tva, d.taxe1, d.taxe2, -d.totalht, -d.totalhtnet, -d.totalttc, -d.totalttcnet, 0, 0
FROM detfavoirs d JOIN favoirs h ON h.favoirid = d.favoirid
UNION ALL
SELECT 13, NULL, 'Stock', 'Sortie', 'S', true, h.bonsortieid, d.detbonsortieid, h.bonsortienumero, h.bonsortiedate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.clientid, NULL, d.description, 0, d.qte, 0, d.ht, d.ttc, d.remise, d.tva,
    d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, 0, 0
FROM detbonsorties d JOIN bonsorties h ON h.bonsortieid = d.bonsortieid
UNION ALL
SELECT 14, NULL, 'Stock', 'Entree', 'S', true, h.bonentreeid, d.detbonentreeid, h.bonentreenumero, h.bonentreedate, d.date,
    d.siteid, 0, d.produitid, d.produit2id, h.clientid, NULL, d.description, d.qte, 0, 0, d.ht, d.ttc, d.remise, d.tva,
    d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, 0, 0
FROM detbonentrees d JOIN bonentrees h ON h.bonentreeid = d.bonentreeid
UNION ALL
SELECT 15, NULL, 'Stock', 'Transfert', 'S', true, h.bontransfertid, d.detbontransfertid, h.bontransfertnumero, h.bontransfertdate,
    d.date, t.siteid, d.siterecepteurid, d.produitid, d.produit2id, NULL, NULL, d.description, t.entree, t.sortie, 0, d.ht,
    d.ttc, d.remise, d.tva, d.taxe1, d.taxe2, d.totalht, d.totalhtnet, d.totalttc, d.totalttcnet, 0, 0
FROM detbontransferts d JOIN bontransferts h ON h.bontransfertid = d.bontransfertid
    CROSS JOIN LATERAL (VALUES (d.siteid, 0::numeric, d.qte), (d.siterecepteurid, d.qte, 0::numeric)) t(siteid, entree, sortie)
UNION ALL
SELECT 16, NULL, 'Stock', 'Inventaire', 'S', true, h.inventaireid, d.detinventaireid, h.inventairenumero, d.dateaffectaion,
    d.dateaffectaion, d.siteid, 0, d.produitid, d.produit2id, NULL, NULL, d.description, GREATEST(d.ecart, 0),
    GREATEST(-d.ecart, 0), 0, d.htachat, d.ttcachat, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0
FROM detinventaires d JOIN inventaires h ON h.inventaireid = d.inventaireid
WHERE d.validee
UNION ALL
SELECT 17, NULL, 'Stock', 'Production', 'S', true, f.fichesuiveuseid, f.fichesuiveuseid, f.fichesuiveusenumero,
    f.fichesuiveusedate, f.fichesuiveusedate, f.siteid, 0, f.produitid, NULL, f.clientid, NULL, f.description,
    f.qtereel / (CASE WHEN f.qteunitaire > 0 THEN f.qteunitaire ELSE 1 END), 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0
FROM fichesuiveuses f
WHERE f.confirme
UNION ALL
SELECT 17, NULL, 'Stock', 'Production', 'S', true, f.fichesuiveuseid, d.fichesuiveusedetid, f.fichesuiveusenumero,
    f.fichesuiveusedate, f.fichesuiveusedate, d.siteid, 0, d.produitid, NULL, f.clientid, NULL, f.description, 0, d.qtereel,
    0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0
FROM fichesuiveusedets d JOIN fichesuiveuses f ON f.fichesuiveuseid = d.fichesuiveuseid
WHERE d.confirme
UNION ALL
SELECT 17, NULL, 'Stock', 'Production', 'S', true, f.fichesuiveuseid, e.emballageid, f.fichesuiveusenumero,
    f.fichesuiveusedate, f.fichesuiveusedate, e.siteid, 0, e.produitid, NULL, f.clientid, NULL, e.libelle, 0, e.qte,
    0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0
FROM emballages e JOIN fichesuiveuses f ON f.fichesuiveuseid = e.fichesuiveuseid
WHERE e.confirme
UNION ALL
SELECT 44, NULL, 'Chiffrage', 'Sortie Chiffrage', 'S', true, h.ficheprodchiffrageid, d.detficheprodchiffrageid,
    h.ficheprodnumero, d.datesortie, d.datesortie, d.siteid, 0, d.produitcmpid, NULL, NULL, h.employeeid, h.description, 0,
    d.qteprod, 0, d.prixuht, 0, 0, 0, 0, 0, d.coutht, d.coutht, 0, 0, 0, 0
FROM detficheprodchiffrages d JOIN ficheprodchiffrages h ON h.ficheprodchiffrageid = d.ficheprodchiffrageid
WHERE h.etatficheprodid > 1 AND d.qteprod > 0;

-- The product journal, called with 21 values as parameters (journalproduitViewModel.Consulter,
-- tableaucomparatifView, syntheseventeView): product, client (a purchase line has none),
-- product supplier, first and last day, sales / purchases / stock kinds wanted, stock display (only
-- the lines that move the stock), sites, families, sub-families, document kinds (typeid, read when
-- not all documents), a value every call passes as true, ignore tickets, all documents, rayons
-- (categoryid), seasons (category4id), production, ignore customer invoices (and their credit
-- notes, as verifstockViewModel.Consulter does), costing. A null or empty list does not filter.
-- The days are compared by date (a timestamp or timestamptz argument alike). vdoctype is 'Vente',
-- 'Achat', 'Stock' or 'Chiffrage' (the screens sum vtotalttcnet of 'Vente' or 'Achat'); vqteentree
-- and vqtesortie are what goes into and out of the stock, amounts are signed (returns and credit
-- notes negative); vqtediff, the running balance, is left to the screen.
CREATE FUNCTION getjournalproduit(p_produitid bigint, p_tierid bigint, p_fournisseurid bigint,
    p_datedebut timestamp with time zone, p_datefin timestamp with time zone,
    p_isvente boolean, p_isachat boolean, p_isstock boolean, p_modestock boolean,
    p_siteids integer[], p_familleids integer[], p_sousfamilleids integer[], p_typedocids integer[],
    p_toujours boolean, p_ignoreticket boolean, p_alldocs boolean, p_categoryids integer[], p_category4ids integer[],
    p_isproduction boolean, p_ignorecfacture boolean, p_ischiffrage boolean)
RETURNS TABLE (vdetid bigint, vtypeid integer, vfamilleid integer, vsousfamilleid integer, vproduitid bigint,
    vsiteid integer, vtierid bigint, vproduitcode text, vproduitlibelle text, vdate timestamp without time zone,
    vdocid bigint, vpiecetype text, vdoctype text, vcommercial text, vdescription text, vdoclibelle text, vtiers text,
    vdocnumero bigint, vqteentree numeric, vqtesortie numeric, vqtediff numeric, vqtetrans numeric, vht numeric,
    vttc numeric, vtotalht numeric, vremise numeric, vtotalhtnet numeric, vtva numeric, vtaxe1 numeric, vtaxe2 numeric,
    vtotalttc numeric, vtotalttcnet numeric, vfamille text, vsousfamille text, vtaille text, vcouleur text,
    vdocorigin text, vsitelibelle text, vcategoryid integer, vcategory4id integer, vcategorylibelle text,
    vcategory4libelle text, vreference text, vsiterecepteurid integer, vsiterecepteurlibelle text, vfrsid bigint,
    vfrslibelle text, vtotalcoutht numeric, vtotalcoutttc numeric)
LANGUAGE sql STABLE AS $$
SELECT l.detid, l.typeid, COALESCE(p.familleid, 0), COALESCE(p.sousfamilleid, 0), l.produitid, l.siteid, l.tierid,
    p.produitcode, p.produitlibelle, l.docdate, l.docid, l.piecetype, l.doctype, e.name, l.description, l.doclibelle,
    CASE WHEN l.doctype = 'Achat' THEN ft.nom ELSE cl.nom END, l.docnumero, l.qteentree, l.qtesortie, 0::numeric,
    l.qtetrans, l.ht, l.ttc, l.totalht, l.remise, l.totalhtnet, l.tva, l.taxe1, l.taxe2, l.totalttc, l.totalttcnet,
    f.famillelibelle, sf.sousfamillelibelle, ta.taillelibelle, co.couleurlibelle, NULL::text, s.libelle, p.categoryid,
    p.category4id, c1.categorylibelle, c4.category4libelle, p.reference, l.siterecepteurid, sr.libelle, p.fournisseurid,
    fr.nom, l.coutht, l.coutttc
FROM galvalia_document_lines l
    LEFT JOIN produits p ON p.produitid = l.produitid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = p.fournisseurid
    LEFT JOIN produit2s p2 ON p2.produit2id = l.produit2id
    LEFT JOIN tailles ta ON ta.tailleid = p2.tailleid
    LEFT JOIN couleurs co ON co.couleurid = p2.couleurid
    LEFT JOIN sites s ON s.siteid = l.siteid
    LEFT JOIN sites sr ON sr.siteid = l.siterecepteurid
    LEFT JOIN employees e ON e.employeeid = l.employeeid
    LEFT JOIN clients cl ON l.doctype <> 'Achat' AND cl.clientid = l.tierid
    LEFT JOIN fournisseurs ft ON l.doctype = 'Achat' AND ft.fournisseurid = l.tierid
WHERE ((p_isvente AND l.typeid BETWEEN 0 AND 6) OR (p_isachat AND l.typeid BETWEEN 7 AND 12)
        OR (p_isstock AND l.typeid >= 13))
    AND (NOT COALESCE(p_modestock, false) OR l.isstock)
    AND (p_produitid IS NULL OR l.produitid = p_produitid)
    AND (p_tierid IS NULL OR (l.doctype <> 'Achat' AND l.tierid = p_tierid))
    AND (p_fournisseurid IS NULL OR p.fournisseurid = p_fournisseurid)
    AND (p_datedebut IS NULL OR l.docdate >= p_datedebut::date)
    AND (p_datefin IS NULL OR l.docdate < p_datefin::date + 1)
    AND (COALESCE(cardinality(p_siteids), 0) = 0 OR l.siteid = ANY (p_siteids))
    AND (COALESCE(cardinality(p_familleids), 0) = 0 OR p.familleid = ANY (p_familleids))
    AND (COALESCE(cardinality(p_sousfamilleids), 0) = 0 OR p.sousfamilleid = ANY (p_sousfamilleids))
    AND (COALESCE(cardinality(p_categoryids), 0) = 0 OR p.categoryid = ANY (p_categoryids))
    AND (COALESCE(cardinality(p_category4ids), 0) = 0 OR p.category4id = ANY (p_category4ids))
    AND (COALESCE(p_alldocs, true) OR COALESCE(cardinality(p_typedocids), 0) = 0 OR l.typeid = ANY (p_typedocids))
    AND (NOT COALESCE(p_ignoreticket, false) OR l.typeid <> 4)
    AND (NOT COALESCE(p_ignorecfacture, false) OR l.typeid NOT IN (3, 6))
    AND (COALESCE(p_isproduction, false) OR l.typeid <> 17)
    AND (COALESCE(p_ischiffrage, false) OR l.typeid <> 44)
$$;

-- departmentContext maps getjournalproduit as a view too: every line of the journal, every kind.
CREATE VIEW getjournalproduit AS
SELECT * FROM getjournalproduit(NULL, NULL, NULL, NULL, NULL, true, true, true, false, NULL, NULL, NULL, NULL, true,
    false, true, NULL, NULL, true, false, true);

-- Stock movements of the C/T stock screens (stocktccollectionview, stockgeneralctview), which compute
-- qteachat - qtevente + qtetransfert + qteinout + qteecart: the lines that move the stock, each in its
-- column with its sign (qtevente net of returns, qteachat net of returns, a transfer negative at the
-- sending site and positive at the receiving one, stock entries/exits, production and costing in
-- qteinout, the validated inventory gaps in qteecart). modedocid is the journal's typeid.
CREATE VIEW vdetmvtstcs AS
SELECT
    l.docdate AS dateoperation,
    l.detid AS detid,
    l.docid AS docid,
    l.doclibelle AS doclibelle,
    l.typeid AS modedocid,
    COALESCE(l.produit2id, 0) AS produit2id,
    l.produitid AS produitid,
    CASE WHEN l.doctype = 'Achat' THEN l.qteentree - l.qtesortie ELSE 0 END AS qteachat,
    CASE WHEN l.typeid = 16 THEN l.qteentree - l.qtesortie ELSE 0 END AS qteecart,
    CASE WHEN l.typeid IN (13, 14, 17, 44) THEN l.qteentree - l.qtesortie ELSE 0 END AS qteinout,
    CASE WHEN l.typeid = 15 THEN l.qteentree - l.qtesortie ELSE 0 END AS qtetransfert,
    CASE WHEN l.doctype = 'Vente' THEN l.qtesortie - l.qteentree ELSE 0 END AS qtevente,
    l.siteid AS siteid
FROM galvalia_document_lines l
WHERE l.isstock;

-- Sales and purchase lines (analyseurgeneralView, verifstockViewModel, the last sale/purchase price
-- of the document screens), by modedocid. Sales fill qte and the sales totals (cltid: the client),
-- purchases qteachat and the purchase totals (frsid: the supplier); returns and credit notes are
-- negative, qteinout is the stock move. fournisseurid is the supplier of a purchase line, the
-- product's supplier on a sales line; totalcout* is what a sales line cost.
CREATE VIEW vdetventeachats AS
SELECT
    (cl.nom)::text AS clientlibelle,
    CASE WHEN l.doctype = 'Vente' THEN l.tierid ELSE 0 END AS cltid,
    l.docdate AS datedocument,
    l.linedate AS datesaisie,
    l.taxe1 AS dc,
    l.docnumero AS documentnumero,
    COALESCE((p.familleid)::integer, 0) AS familleid,
    (f.famillelibelle)::text AS famillelibelle,
    l.taxe2 AS fodec,
    fr.fournisseurid AS fournisseurid,
    (fr.nom)::text AS fournisseurlibelle,
    CASE WHEN l.doctype = 'Achat' THEN l.tierid ELSE 0 END AS frsid,
    l.modedocid AS modedocid,
    (l.docnumero)::text AS piecenumero,
    l.ht AS prixht,
    l.ttc AS prixttc,
    l.produit2id AS produit2id,
    l.produitid AS produitid,
    CASE WHEN l.doctype = 'Vente' THEN l.qtesortie - l.qteentree ELSE 0 END AS qte,
    CASE WHEN l.doctype = 'Achat' THEN l.qteentree - l.qtesortie ELSE 0 END AS qteachat,
    l.qteentree - l.qtesortie AS qteinout,
    (p.categoryid)::integer AS rayonid,
    (c1.categorylibelle)::text AS rayonlibelle,
    l.remise AS remise,
    (p.category4id)::integer AS saisonid,
    (c4.category4libelle)::text AS saisonlibelle,
    l.siteid AS siteid,
    (s.libelle)::text AS sitelibelle,
    COALESCE((p.sousfamilleid)::integer, 0) AS sousfamilleid,
    (sf.sousfamillelibelle)::text AS sousfamillelibelle,
    CASE WHEN l.doctype = 'Vente' THEN l.coutht ELSE 0 END AS totalcoutht,
    CASE WHEN l.doctype = 'Vente' THEN l.coutttc ELSE 0 END AS totalcoutttc,
    CASE WHEN l.doctype = 'Vente' THEN l.totalht ELSE 0 END AS totalht,
    CASE WHEN l.doctype = 'Achat' THEN l.totalht ELSE 0 END AS totalhtachat,
    0::numeric AS totalhtinout,
    CASE WHEN l.doctype = 'Vente' THEN l.totalhtnet ELSE 0 END AS totalhtnet,
    CASE WHEN l.doctype = 'Achat' THEN l.totalhtnet ELSE 0 END AS totalhtnetachat,
    0::numeric AS totalhtnetinout,
    CASE WHEN l.doctype = 'Vente' THEN l.totalttc ELSE 0 END AS totalttc,
    CASE WHEN l.doctype = 'Achat' THEN l.totalttc ELSE 0 END AS totalttcachat,
    0::numeric AS totalttcinout,
    CASE WHEN l.doctype = 'Vente' THEN l.totalttcnet ELSE 0 END AS totalttcnet,
    CASE WHEN l.doctype = 'Achat' THEN l.totalttcnet ELSE 0 END AS totalttcnetachat,
    0::numeric AS totalttcnetinout,
    l.tva AS tva,
    COALESCE((p.typeproduitid)::integer, 0) AS typeproduitid
FROM galvalia_document_lines l
    LEFT JOIN produits p ON p.produitid = l.produitid
    LEFT JOIN sites s ON s.siteid = l.siteid
    LEFT JOIN clients cl ON l.doctype = 'Vente' AND cl.clientid = l.tierid
    LEFT JOIN fournisseurs fr ON fr.fournisseurid = CASE WHEN l.doctype = 'Achat' THEN l.tierid ELSE p.fournisseurid END
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
    LEFT JOIN categories c1 ON c1.categoryid = p.categoryid
    LEFT JOIN categories4 c4 ON c4.category4id = p.category4id
WHERE l.modedocid IS NOT NULL AND l.isstock;

-- Sales per product and client zone (rotationarticleparzoneView groups by zoneid): the sales lines
-- that move the stock, net of returns, in the zone of their client (clients.clientcategorie2id).
CREATE VIEW rotationzoneproduits AS
SELECT
    (p.produitlibelle)::text AS designation,
    l.docdate AS detdate,
    (f.famillelibelle)::text AS famille,
    (z.libelle)::text AS libellezone,
    (p.produitcode)::text AS produitcode,
    l.produitid AS produitid,
    (sf.sousfamillelibelle)::text AS sousfamille,
    l.totalhtnet AS totalhtnet,
    l.qtesortie - l.qteentree AS totalqte,
    l.totalttcnet AS totalttcnet,
    (cl.clientcategorie2id)::integer AS zoneid
FROM galvalia_document_lines l
    LEFT JOIN clients cl ON cl.clientid = l.tierid
    LEFT JOIN clientcategorie2s z ON z.clientcategorie2id = cl.clientcategorie2id
    LEFT JOIN produits p ON p.produitid = l.produitid
    LEFT JOIN familles f ON f.familleid = p.familleid
    LEFT JOIN sousfamilles sf ON sf.sousfamilleid = p.sousfamilleid
WHERE l.doctype = 'Vente' AND l.isstock;

-- What the daily and monthly reports (rapportjournalierView, rapportmensuelView) and the customer
-- turnover by month (rapportmvtcltsView) add up, one row per document or payment, under the codes
-- those screens read: tab cbl/cfacture/cbr/cavoir with typeop CAVENTE, tab fbl/ffacture/fbr/favoir
-- with CAACHAT (the screens add BL and invoice, take off returns and credit notes), tab creglement
-- REGVENTE, freglement REGACHAT, depense DEPENSE. value is the document's totalttc or the payment's
-- montant. A till ticket is the till's delivery note and counts under cbl. A delivery note, ticket or
-- return that has been turned into an invoice or credit note (transfere) is left out, as the
-- program's turnover of the day leaves it out (clientCollectionViewModel: "an invoice made from one
-- is not counted twice"); so is the till's voucher for a return ticket (cavoirs.cticketid set), the
-- return ticket already counting, negative, under cbl. Not mapped by the program.
CREATE VIEW galvalia_report_operations AS
SELECT h.cbldate AS dateoperation, h.siteid, 'cbl'::text AS tab, 'CAVENTE'::text AS typeop, h.totalttc AS value,
    h.clientid, NULL::integer AS modereglementid
FROM cbls h WHERE NOT h.transfere
UNION ALL
SELECT h.cticketdate, h.siteid, 'cbl', 'CAVENTE', h.totalttc, h.clientid, NULL FROM ctickets h WHERE NOT h.transfere
UNION ALL
SELECT h.cfacturedate, h.siteid, 'cfacture', 'CAVENTE', h.totalttc, h.clientid, NULL FROM cfactures h
UNION ALL
SELECT h.cbrdate, h.siteid, 'cbr', 'CAVENTE', h.totalttc, h.clientid, NULL FROM cbrs h WHERE NOT h.transfere
UNION ALL
SELECT h.cavoirdate, h.siteid, 'cavoir', 'CAVENTE', h.totalttc, h.clientid, NULL FROM cavoirs h WHERE h.cticketid IS NULL
UNION ALL
SELECT h.fbldate, h.siteid, 'fbl', 'CAACHAT', h.totalttc, NULL, NULL FROM fbls h WHERE NOT h.transfere
UNION ALL
SELECT h.ffacturedate, h.siteid, 'ffacture', 'CAACHAT', h.totalttc, NULL, NULL FROM ffactures h
UNION ALL
SELECT h.fbrdate, h.siteid, 'fbr', 'CAACHAT', h.totalttc, NULL, NULL FROM fbrs h WHERE NOT h.transfere
UNION ALL
SELECT h.favoirdate, h.siteid, 'favoir', 'CAACHAT', h.totalttc, NULL, NULL FROM favoirs h
UNION ALL
SELECT r.date, r.siteid, 'creglement', 'REGVENTE', r.montant, r.clientid, r.modereglementid FROM creglements r
UNION ALL
SELECT r.date, r.siteid, 'freglement', 'REGACHAT', r.montant, NULL, r.modereglementid FROM freglements r
UNION ALL
SELECT r.date, r.siteid, 'depense', 'DEPENSE', r.montant, NULL, r.modereglementid FROM depenses r;

-- One row per day, site, tab and typeop: the daily report adds up the rows of a day for each code.
CREATE VIEW rapportjournaliers AS
SELECT
    date_trunc('day', o.dateoperation) AS dateoperation,
    (o.siteid)::bigint AS site,
    o.tab AS tab,
    o.typeop AS typeop,
    sum(o.value) AS value
FROM galvalia_report_operations o
GROUP BY 1, 2, 3, 4;

-- The same per month: dateoperation is the month as 'YYYY-MM', which the screen reads with
-- Convert.ToDateTime (the 1st of the month) and sorts as text.
CREATE VIEW rapportmensuels AS
SELECT
    to_char(o.dateoperation, 'YYYY-MM') AS dateoperation,
    (o.siteid)::bigint AS site,
    o.tab AS tab,
    o.typeop AS typeop,
    sum(o.value) AS value
FROM galvalia_report_operations o
GROUP BY 1, 2, 3, 4;

-- Customer (REGVENTE) and supplier (REGACHAT) payments per day, site and payment mode: the donuts of
-- the daily report sum value per libelle.
CREATE VIEW reglementmodes AS
SELECT
    date_trunc('day', o.dateoperation) AS dateoperation,
    (mr.libelle)::text AS libelle,
    (o.modereglementid)::bigint AS modereglementid,
    (o.siteid)::bigint AS site,
    o.tab AS tab,
    o.typeop AS typeop,
    sum(o.value) AS value
FROM galvalia_report_operations o
    LEFT JOIN modereglements mr ON mr.modereglementid = o.modereglementid
WHERE o.typeop IN ('REGVENTE', 'REGACHAT')
GROUP BY 1, 2, 3, 4, 5, 6;

CREATE VIEW reglementmodemensuels AS
SELECT
    to_char(o.dateoperation, 'YYYY-MM') AS dateoperation,
    (mr.libelle)::text AS libelle,
    (o.modereglementid)::bigint AS modereglementid,
    (o.siteid)::bigint AS site,
    o.tab AS tab,
    o.typeop AS typeop,
    sum(o.value) AS value
FROM galvalia_report_operations o
    LEFT JOIN modereglements mr ON mr.modereglementid = o.modereglementid
WHERE o.typeop IN ('REGVENTE', 'REGACHAT')
GROUP BY 1, 2, 3, 4, 5, 6;

-- Sales per client and month (rapportmvtcltsView): dateoperation 'MM/YYYY', as the screen puts a row
-- in its month column by the first two characters and reads the date with Convert.ToDateTime;
-- zoneclient is the client's zone (clientcategorie2id) and commercial its salesman (employeeid), the
-- ids the screen's zone and salesman filters compare.
CREATE VIEW caventes AS
SELECT
    (cl.code)::text AS clientcode,
    o.clientid AS clientid,
    (cl.employeeid)::bigint AS commercial,
    to_char(o.dateoperation, 'MM/YYYY') AS dateoperation,
    (cl.nom)::text AS nom,
    o.tab AS tab,
    o.typeop AS typeop,
    sum(o.value) AS value,
    (cl.clientcategorie2id)::bigint AS zoneclient
FROM galvalia_report_operations o
    JOIN clients cl ON cl.clientid = o.clientid
WHERE o.typeop = 'CAVENTE'
GROUP BY cl.clientid, o.clientid, 4, o.tab, o.typeop;
