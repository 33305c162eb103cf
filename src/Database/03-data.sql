-- The plainest rows a first start needs. Load after 01-tables.sql and 02-views.sql, into an empty database.
-- Login (Views/loginview.xaml.cs, myconnect): the user is found by its password, then its userdroits row
-- (notbackoffice must be false), its employee, and the first societes row, whose licence and trial are checked.
BEGIN;

-- the site of myedit.ini (Siteid=100), of the user and of the company; 100 is the site the code writes
-- by default (Model/stock.cs, stock2.cs, bordereau.cs, EmployeeViewModel.SaveCore, reglementcticketdetViewModel)
INSERT INTO sites (siteid, siteabrege, libelle, ordre, bloque, isvente, isachat, isstock, istransfert, isdefault, modestockmin, isstockweb)
VALUES (100, 'S1', 'Site principal', 1, false, true, true, true, true, true, 0, false);
SELECT setval(pg_get_serial_sequence('sites', 'siteid'), 100);

-- a demo company within its trial period: the trial starts the day the database is created
INSERT INTO societes (raison, libelle, bloque, droittimbre, tauxrs, siteid, appupdate, emailport,
                      isdemo, debutdemo, licenseexpired, periodeessai)
VALUES ('Societe de demonstration', 'Demo', false, 0, 0, (SELECT min(siteid) FROM sites), false, 0,
        true, CURRENT_DATE, false, 30);

-- the rights of the administrator: nothing forbidden
INSERT INTO userdroits (libelle, description, modedevisid, modecommandeid, modeblid, modefactureid, modereglementid,
                        reculventeid, reculachatid, notdeletedocvente, notdeletedocachat, notupdatedocvente,
                        notupdatedocachat, showmargeht, showmargettc, notupdatereglement, notdeletereglement,
                        updatesitevente, notshowinfoachat, notshowstock, notbackoffice, notcaisse, showallstock,
                        notupdateclient, docventebysite, updatesoldeclient, notshowinfovente, notupdatedocregle,
                        notacceptnonaffecte, lettrageauto, modeupdatetransfert)
VALUES ('Administrateur', 'Tous les droits', 0, 0, 0, 0, 0, 0, 0, false, false, false, false, true, true, false, false,
        true, false, false, false, false, true, false, false, true, false, false, false, false, 0);

-- the employee "Admin" (the login falls back to it by name)
INSERT INTO employees (name, nom, siteid, tauxcommission, bloque, isvendeur, isdefault, dateinitialcommission,
                       totalqtecommission, totalcommission, montantcommission, qtecommission, datederniercommission)
VALUES ('Admin', 'Admin', (SELECT min(siteid) FROM sites), 0, false, true, true, CURRENT_DATE, 0, 0, 0, 0, CURRENT_DATE);

-- the user Admin, password "admin"; as user 1 it sees every user (user.Getinfo)
INSERT INTO users (login, password, userdroitid, societeid, employeeid, siteid, plafonremise)
VALUES ('Admin', 'admin', (SELECT min(userdroitid) FROM userdroits), (SELECT min(societeid) FROM societes),
        (SELECT min(employeeid) FROM employees), (SELECT min(siteid) FROM sites), 0);

-- the defaults initData reads from defaultconfigs (paramintname/paramintvalue) and the rows they name:
-- without them mydbinit.mygroupe, myfamille, mysousfamille, myunite and mytaxefamille stay null
INSERT INTO groupes (groupelibelle, libellecourt, ordre, bloque, remise, remisebloque, hideinweb)
VALUES ('DIVERS', 'DIV', 1, false, 0, false, false);
INSERT INTO familles (famillelibelle, libellecourt, groupeid, ordre, bloque, remise, remisebloque, hideinweb, retourbloque, webid)
VALUES ('DIVERS', 'DIV', (SELECT min(groupeid) FROM groupes), 1, false, 0, false, false, false, 0);
INSERT INTO sousfamilles (sousfamillelibelle, libellecourt, familleid, ordre, bloque, remise, remisebloque, hideinweb, retourbloque, webid)
VALUES ('DIVERS', 'DIV', (SELECT min(familleid) FROM familles), 1, false, 0, false, false, false, 0);
INSERT INTO unites (unitestockage, uniteachat, coefachat, unitevente, coefvente, bloque)
VALUES ('U', 'U', 1, 'U', 1, false);
INSERT INTO taxefamilles (taxefamillelibelle, dcachat, dcvente, fodecachat, fodecvente, tvaachat, tvavente, bloque)
VALUES ('TVA 0', 0, 0, 0, 0, 0, 0, false);
-- new products take typeproduitid 1 (mydbinit.typeproduitid defaults to 1)
INSERT INTO typeproduits (typeproduitlibelle) VALUES ('Article');
-- the production and essai confirmations create their products with typeproduitid 3 (PF)
-- (nomenclatureessaiViewModel.cs:304, fichesuiveuseversionviewmodel.cs:391); a stocktake import creates an unknown
-- code's product with 4 (inventaireViewModel.ImportDeleteFilter.cs:155)
INSERT INTO typeproduits (typeproduitid, typeproduitlibelle) VALUES (3, 'Produit fini'), (4, 'Article importé');
SELECT setval(pg_get_serial_sequence('typeproduits', 'typeproduitid'), 4);

INSERT INTO defaultconfigs (paramintname, paramintvalue, paramlongvalue, typeid, paramboolvalue) VALUES
    ('groupeid', (SELECT min(groupeid) FROM groupes), 0, 0, false),
    ('familleid', (SELECT min(familleid) FROM familles), 0, 0, false),
    ('sousfamilleid', (SELECT min(sousfamilleid) FROM sousfamilles), 0, 0, false),
    ('uniteid', (SELECT min(uniteid) FROM unites), 0, 0, false),
    ('taxefamilleid', (SELECT min(taxefamilleid) FROM taxefamilles), 0, 0, false);

-- the product of a voucher's remainder: when the till uses part of a credit note, the new note for the rest gets
-- one line for the product labelled "Bon d'achat", with its taxefamilleid (creglementcaisseViewModel.cs:1536-1542;
-- without it the payment is rolled back); the tax family seeded above (no tax, as the line's tva 0), the code
-- produit.Getcode gives the first product, every other figure and flag zero
INSERT INTO produits (produitcode, produitlibelle, groupeid, familleid, sousfamilleid, taxefamilleid, uniteid, typeproduitid,
                      ht_achat, ht_vente, remise_vente, remise_achat, remise_max, stock_min, pamp, pmarge, pmarque,
                      coefficient, frais, prix_revient, ttc_achat, ttc_vente, ismasque, isfidelite, isvente, isachat,
                      isstock, islotachat, islotvente, isserial, ispesable, isbloqueupdate, isbloqueremachat,
                      isbloqueremvente, declinaison, valstock, periodepamp, equivalentid, datecreation, datemodification,
                      productiondate, qtestock, tvaachat, tvavente, dcachat, dcvente, fodecachat, fodecvente, cout_revient,
                      dernachat, ht_vente2, remise_vente2, pmarge2, ttc_vente2, qtecolisage, prixarrondi, datedebutlot,
                      promoactif, remiseduau, favori, ispack, hideinweb, codesimilaire, webid, isventeweb, qtestockweb,
                      periodegarantie, tauxperte, tauxrisque)
VALUES ('1000000001', 'Bon d''achat', (SELECT min(groupeid) FROM groupes), (SELECT min(familleid) FROM familles),
        (SELECT min(sousfamilleid) FROM sousfamilles), (SELECT min(taxefamilleid) FROM taxefamilles),
        (SELECT min(uniteid) FROM unites), (SELECT min(typeproduitid) FROM typeproduits),
        0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, false, false, false, false,
        false, false, false, false, false, false, false,
        false, false, 0, 0, 0, CURRENT_DATE, CURRENT_DATE,
        false, 0, 0, 0, 0, 0, 0, 0, 0,
        0, 0, 0, 0, 0, 0, false, CURRENT_DATE,
        false, 0, false, false, false, 0, 0, false, 0,
        0, 0, 0);

-- Lookup rows whose fixed ids the program's jobs write (constructors, SaveTicket, payments, raw SQL updates)
-- or look up by id, and that nothing in the program seeds. Only the ids the code uses; labels as the code
-- shows them where it shows one. Explicit ids into identity columns, then each sequence is moved past them.
-- (initData seeds modalitereglements, etatreclamationclts, etatpcommandes, etatficheprods, etatfichesuiveuses,
-- etatdemandetransferts and statusfactures itself at login: not repeated here.)

-- etatbls: new tickets/BLs/returns take 1 (Model/cticket.cs:20, cbl.cs:22, cbr.cs:22, fbl.cs:21,
-- caisseViewModel.SaveTicket.cs:226); a ticket put on hold takes 2 (caisseViewModel.ReglementRemise.cs:817, shown as "tickets En attente"
-- by ClotureCaisse.cs:84); an invoiced ticket takes 3 (caisseViewModel.PopupGenererFacture.cs:243, message "Ticket facturée" :140)
INSERT INTO etatbls (etatblid, libelle) VALUES (1, 'Non facturé'), (2, 'En attente'), (3, 'Facturé');

-- modepieces: 1 for every new sales/purchase document and client (cbl.cs:23, cfacture.cs:23, ccommande.cs:28,
-- client.cs:23, caisseViewModel.SaveTicket.cs:239); 2 for a ticket made by its constructor (cticket.cs:21), priced without
-- taxes by tarifclientdetViewModel.cs:231 (so istva/istaxe strip the taxes as fblViewModel.cs:377 reads them);
-- 6 for credit notes and returns (cavoir.cs:26, favoir.cs:21, cbr.cs:23, fbr.cs:23), without stamp duty
-- (fbrViewModel.cs:824, so istimbre as favoirViewModel.cs:505 reads it)
INSERT INTO modepieces (modepieceid, libelle, istva, istaxe, istimbre, ispoid, isimport, retenuetva, avsurimpot) VALUES
    (1, 'Normal', false, false, false, false, false, 0, 0),
    (2, 'Exonéré', true, true, false, false, false, 0, 0),
    (6, 'Avoir', false, false, true, false, false, 0, 0);

-- statutdocuments: the till writes back the status GetblInfo computes, 1 to 4 (Model/cticket.cs:131,
-- caisseViewModel.Refresh.cs:382-391), and 5 is read as cancelled; the same six rows ticketlistViewModel.cs:91-101 adds
-- when the ticket list first opens (its block then finds the table filled)
INSERT INTO statutdocuments (statutdocumentid, libelle, couleurcode, priorite) VALUES
    (1, 'Non Payé', '#FFFFFF00', 1),
    (2, 'Payé', '#FF008000', 2),
    (3, 'Acompte', '#FFFFA500', 3),
    (4, 'Retour', '#FF9BBB59', 4),
    (5, 'Annulé', '#FFC0504D', 5),
    (6, 'Vide', '#FF00B0F0', 6);

-- statusreglements: 2 for a paid payment (creglement.cs:41, caisseViewModel.ReglementRemise.cs:417/440, caisseViewModel.SaveTicket.cs:532,
-- creglementcaisseViewModel.cs:436 looks it up; "Payé" in releveclientViewModel.RemplirReleve.cs:546, carnetcheque Payer :1248);
-- 1 for cheques/bills waiting for their due date (creglementcaisseViewModel.cs:453, depense.cs:33, ccommande.cs:29,
-- bordereauViewModel.cs:330; command Echeance carnetchequeCollectionViewModel.cs:893); 3 for payments on a deposit
-- slip or bank check (bordereau.cs:24, cpointage.cs:22, fpointage.cs:19); 4 is the unpaid status every statement
-- reads ("Impayé", releveclientViewModel.RemplirReleve.cs:546, facturesnonregleesView.xaml.cs:698)
INSERT INTO statusreglements (statusreglementid, libelle) VALUES
    (1, 'Echéance'), (2, 'Payé'), (3, 'Encaissé'), (4, 'Impayé');

-- modereglements: 1 cash is written by every till payment and expense (caisseViewModel.ReglementRemise.cs:416, creglement.cs:39,
-- depense.cs:31) and the payment screen selects it (creglementcaisseViewModel.cs:336); 2 by deposit slips and bank
-- checks (bordereau.cs:21, cpointage.cs:20); 7 for written-off remainders (reglementbl.xaml.cs:246, "Offre" in
-- etatjourneeView.xaml.cs:648); 3 prints a bill of exchange (creglementwindow.Impressions.cs:140); 4 and 5 are totalled as
-- "Carte Crédit" and "Chèque Cadeau" (etatjourneeView.xaml.cs:689-710); 6, 9 and 10 open the meal-ticket, credit-note
-- and voucher panels of the till payment (creglementcaisseViewModel.cs:563-594); labels from etatjourneeView
-- (1, 2, 4, 5, 7) and from those panels (3, 6, 9, 10)
INSERT INTO modereglements (modereglementid, libelle, priorite, isvisible, hidevente, hideincaisse, hideachat, nbprintcopie, reduction) VALUES
    (1, 'Espèces', 1, true, false, false, false, 0, 0),
    (2, 'Chèque', 2, true, false, false, false, 0, 0),
    (3, 'Traite', 3, true, false, false, false, 0, 0),
    (4, 'Carte Crédit', 4, true, false, false, false, 0, 0),
    (5, 'Chèque Cadeau', 5, true, false, false, false, 0, 0),
    (6, 'Ticket restaurant', 6, true, false, false, false, 0, 0),
    (7, 'Offre', 7, true, false, false, false, 0, 0),
    (9, 'Avoir', 9, true, false, false, false, 0, 0),
    (10, 'Bon d''achat', 10, true, false, false, false, 0, 0);

-- devises: 1 is the local currency of every new sales document (cbl.cs:28, cfacture.cs:33, cdevis.cs:26,
-- ccommande.cs:38, cavoir.cs:36); any other id prints as export (Mycalcul.ImpressionFacture.cs:230); label and precision as
-- Model/devise.cs:8-10 and ConvertisseurNombreEnLettre.cs:19 ("Dinars", 3 decimals)
INSERT INTO devises (deviseid, libelle, partprecision) VALUES (1, 'Dinars', 3);

-- etatdeviss, etatcommandes: new quotes and orders take 1 (cdevis.cs:19, fdevis.cs:23, chiffrage.cs:135;
-- ccommande.cs:27, fcommande.cs:22)
INSERT INTO etatdeviss (etatdevisid, libelle) VALUES (1, 'En cours');
INSERT INTO etatcommandes (etatcommandeid, libelle, priorite) VALUES (1, 'En cours', 1);

-- etatfactures: new invoices and credit notes take 1 (cfacture.cs:22, ffacture.cs:23, cavoir.cs:25,
-- caisseViewModel.PopupGenererFacture.cs:183); 2 once their commission is settled, read as "validated invoices"
-- (produitcommissionViewModel.cs:142, produitcommissionViewModel.CommissionsConfirmees.cs:66-70); 3 once declared to accounting
-- (exportcomptaView.xaml.cs:1117, cfacturewindowview.xaml.cs:459)
INSERT INTO etatfactures (etatfactureid, libelle) VALUES (1, 'En cours'), (2, 'Validée'), (3, 'Déclarée');

-- modelivraisons: new sales and production orders take 1 (ccommande.cs:35, pcommande.cs:25)
INSERT INTO modelivraisons (modelivraisonid, libelle) VALUES (1, 'Livraison');

-- etatbontranferts: a transfer is 1 when written (bontransfert.cs:24, bontransfertViewModel.cs:106-107 reads its
-- label), 2 once sent and 3 once received (bontransfertCollectionView.xaml.cs:486, 677); labels as initData gives
-- the same steps of etatdemandetransferts (departmentcontext.InitData.cs:486-502)
INSERT INTO etatbontranferts (etatbontransfertid, libelle, priorite) VALUES
    (1, 'En cours de rédaction', 1), (2, 'Envoyé', 2), (3, 'Confirmé', 3);

-- familledepenses: a new expense takes 1 (depense.cs:37, alimentation.cs:31), counted under "DEPENSES DIV"
-- (etatjourneeView.xaml.cs:553); a till refund takes 10 "Retour Argent" (caisseViewModel.SaveTicket.cs:537,
-- retourargent.xaml.cs:87, ClotureCaisse.cs:110); the day closing reads 7 as staff advances and 13 as commissions
-- (ClotureCaisse.cs:259-263, etatjourneeView.xaml.cs:564-575), the client statement 11 as "Credit Client"
-- (releveclientViewModel.RemplirReleve.cs:112-115)
INSERT INTO familledepenses (familledepenseid, libelle, paie) VALUES
    (1, 'DEPENSES DIV', false), (7, 'ACOMPTES PERSONNELS', false), (10, 'Retour Argent', false),
    (11, 'Credit Client', false), (13, 'Commission PERSONNELS', false);

-- statuscheques: a new cheque book writes its cheques with 4 (carnetchequeCollectionViewModel.cs:576), command
-- Dechirer sets 5 (:797), command Utiliser sets 6 (:854); 1-3 are the states of the payment or expense that took
-- the cheque (09-cheques.sql), labelled as statusreglements, which Payer, En cours and Impayé act on (:1248, :895, :1308)
INSERT INTO statuscheques (statuschequeid, libelle) VALUES
    (1, 'Echéance'), (2, 'Payé'), (3, 'Encaissé'), (4, 'Non utilisé'), (5, 'Déchiré'), (6, 'Utilisé');

-- agencebs: a payment, expense or deposit slip of a user without a bank agency takes agency 1 (creglement.cs:43,
-- depense.cs:34-36, freglement.cs:33, bordereau.cs:23)
INSERT INTO agencebs (agencebid, libelle, soldedepart, datedepart, bloque) VALUES (1, 'Caisse', 0, CURRENT_DATE, false);

-- clientfamilles, fournisseurfamilles: every new client and supplier takes family 100 (client.cs:24,
-- fournisseur.cs:22, traitementimport.cs:73)
INSERT INTO clientfamilles (clientfamilleid, libelle, bloque) VALUES (100, 'DIVERS', false);
INSERT INTO fournisseurfamilles (fournisseurfamilleid, fournisseurfamillelibelle, bloque) VALUES (100, 'DIVERS', false);

-- the walk-in client of the till: initData finds it by the name "Passager" (departmentcontext.InitData.cs:637); SaveTicket
-- reads clienttemp.clientid (caisseViewModel.SaveTicket.cs:50, 74, 99, 171) and gives a new ticket its clientid (:204, 225), and
-- ctickets.clientid is NOT NULL; counter-sale client (isventecomptoir) as caisseViewModel.PopupGenererFacture.cs:149 and
-- ClotureCaisse.cs:90 expect; code as client.GetCode gives the first client (Model/client.cs:212, "411" + "0001")
INSERT INTO clients (code, clientcode, nom, remise, solde, echeance, impaye, plafonecheance, plafonsolde, bloque,
                     autofacturation, fidelite, clientfamilleid, datecreation, datemodification, soldeinitial,
                     datesoldeinitial, plafonremise, isventecomptoir, pointfideliteinitial, bloquercredit, cumulfidelite,
                     pointfidelite, soldefidelite, datenaissance, isconvention, webid, tauxrs, latitude, longitude)
VALUES (0, '4110001', 'Passager', 0, 0, 0, 0, 0, 0, false, false, false, 100, CURRENT_DATE, CURRENT_DATE, 0,
        CURRENT_DATE, 0, true, 0, false, 0, 0, 0, CURRENT_DATE, false, 0, 0, 0, 0);

-- report layouts: every print loads its layout by name from masterreports (Mycalcul.ShowReport.cs ShowReport; a missing
-- name prints nothing). The document defaults of mydbinit.InitDefaultConfig.cs (mycalcul.mynameetat*, reports of type 1 as
-- defaultconfigViewModel.cs:382 lists them), the BL Transport's (Mycalcul.ImpressionBLTransport.cs PrintMycblt, also its e-mail)
-- and the till's ticket and closing (mydbinit.InitParamsCaisse.cs DefaultTicket, DefaultTicketCloture), each an empty one-page
-- layout for the report engine; type 4 for the barcode label models
-- that the label windows list (barcodesearch.xaml.cs:111), made on the Master Report screen
INSERT INTO reporttypes (reporttypeid, libelle) VALUES (1, 'Document'), (4, 'Code à barre');
INSERT INTO masterreports (libelle, reporttypeid, arriereplan, texteformat)
SELECT n, 1, false, '<?xml version="1.0" encoding="utf-8"?><Report><ReportPage Name="Page1"/></Report>'
FROM unnest(ARRAY['cfacture_entete', 'cbl_entete', 'cblsansprix_entete', 'ccommande_entete', 'cdevis_entete',
                  'cavoir_entete', 'cbr_entete', 'cticket_entete', 'cblt_entete', 'fcommande_entete', 'fbl_entete', 'ffacture_entete',
                  'fdevis_entete', 'favoir_entete', 'fbr_entete', 'bonsortie_entete', 'modelticket1', 'journalcaisse']) AS n;
SELECT setval(pg_get_serial_sequence('reporttypes', 'reporttypeid'), 4);

-- a new task takes type 1 and status 1 (Model/tache.cs:18-19, looked up by tacheview.xaml.cs Valider)
INSERT INTO typetaches (typetacheid, libelle, ordre) VALUES (1, 'Général', 1);
SELECT setval(pg_get_serial_sequence('typetaches', 'typetacheid'), 1);
INSERT INTO statustaches (statustacheid, libelle, ordre) VALUES (1, 'A faire', 1);
SELECT setval(pg_get_serial_sequence('statustaches', 'statustacheid'), 1);

-- a new work post takes type 1 (postechargeView.xaml.cs:34)
INSERT INTO typepostecharges (typepostechargeid, libelle) VALUES (1, 'Machine');
SELECT setval(pg_get_serial_sequence('typepostecharges', 'typepostechargeid'), 1);

-- move each identity past the explicit ids above
SELECT setval(pg_get_serial_sequence('etatbls', 'etatblid'), (SELECT max(etatblid) FROM etatbls));
SELECT setval(pg_get_serial_sequence('modepieces', 'modepieceid'), (SELECT max(modepieceid) FROM modepieces));
SELECT setval(pg_get_serial_sequence('statutdocuments', 'statutdocumentid'), (SELECT max(statutdocumentid) FROM statutdocuments));
SELECT setval(pg_get_serial_sequence('statusreglements', 'statusreglementid'), (SELECT max(statusreglementid) FROM statusreglements));
SELECT setval(pg_get_serial_sequence('modereglements', 'modereglementid'), (SELECT max(modereglementid) FROM modereglements));
SELECT setval(pg_get_serial_sequence('devises', 'deviseid'), (SELECT max(deviseid) FROM devises));
SELECT setval(pg_get_serial_sequence('etatdeviss', 'etatdevisid'), (SELECT max(etatdevisid) FROM etatdeviss));
SELECT setval(pg_get_serial_sequence('etatcommandes', 'etatcommandeid'), (SELECT max(etatcommandeid) FROM etatcommandes));
SELECT setval(pg_get_serial_sequence('etatfactures', 'etatfactureid'), (SELECT max(etatfactureid) FROM etatfactures));
SELECT setval(pg_get_serial_sequence('modelivraisons', 'modelivraisonid'), (SELECT max(modelivraisonid) FROM modelivraisons));
SELECT setval(pg_get_serial_sequence('etatbontranferts', 'etatbontransfertid'), (SELECT max(etatbontransfertid) FROM etatbontranferts));
SELECT setval(pg_get_serial_sequence('familledepenses', 'familledepenseid'), (SELECT max(familledepenseid) FROM familledepenses));
SELECT setval(pg_get_serial_sequence('statuscheques', 'statuschequeid'), (SELECT max(statuschequeid) FROM statuscheques));
SELECT setval(pg_get_serial_sequence('agencebs', 'agencebid'), (SELECT max(agencebid) FROM agencebs));
SELECT setval(pg_get_serial_sequence('clientfamilles', 'clientfamilleid'), (SELECT max(clientfamilleid) FROM clientfamilles));
SELECT setval(pg_get_serial_sequence('fournisseurfamilles', 'fournisseurfamilleid'), (SELECT max(fournisseurfamilleid) FROM fournisseurfamilles));

COMMIT;
