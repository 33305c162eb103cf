-- The plainest rows a first start needs. Load after 01-tables.sql and 02-views.sql, into an empty database.
-- Login (Views/loginview.xaml.cs, myconnect): the user is found by its password, then its userdroits row
-- (notbackoffice must be false), its employee, and the first societes row, whose licence and trial are checked.
BEGIN;

-- the site of myedit.ini (Siteid=1), of the user and of the company
INSERT INTO sites (siteabrege, libelle, ordre, bloque, isvente, isachat, isstock, istransfert, isdefault, modestockmin, isstockweb)
VALUES ('S1', 'Site principal', 1, false, true, true, true, true, true, 0, false);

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

INSERT INTO defaultconfigs (paramintname, paramintvalue, paramlongvalue, typeid, paramboolvalue) VALUES
    ('groupeid', (SELECT min(groupeid) FROM groupes), 0, 0, false),
    ('familleid', (SELECT min(familleid) FROM familles), 0, 0, false),
    ('sousfamilleid', (SELECT min(sousfamilleid) FROM sousfamilles), 0, 0, false),
    ('uniteid', (SELECT min(uniteid) FROM unites), 0, 0, false),
    ('taxefamilleid', (SELECT min(taxefamilleid) FROM taxefamilles), 0, 0, false);

COMMIT;
