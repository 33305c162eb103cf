/*
 * Prepares the database and the shared mydbinit state when the application starts. It first finds
 * or registers the row in stations that stands for the current machine, then decides whether that
 * machine works as a till. Next it fills or reads the default configuration, and seeds the fixed
 * lookup tables whenever they are empty. It then picks the working site. For tills only, it loads
 * the seller, the open cash journal and the walk-in client, and creates the voucher and "*99"
 * products if they are missing. Each seeding step calls SaveChanges on its own, so a table that
 * already holds rows is left alone while its neighbours are still seeded.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Logging;
using System;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Galvalia.Model;

public partial class departmentContext : DbContext
{
    /// <summary>
    /// Runs in a fixed order: the station comes first, because the till checks further down depend
    /// on mydbinit.mystation. Default configuration is set up before the site and till steps read
    /// mydbinit.myfamille and the other defaults. Every lookup uses FirstOrDefault, so a missing
    /// row leaves the matching mydbinit field null rather than throwing.
    /// </summary>
    internal void initData()
    {
        // The machine name is stored as the label of a new station row; it is not used for
        // matching.
        string machinne = Environment.MachineName;

        // The CPU id and volume serial are saved on a new station row, and the serial also serves
        // as the first match key below.
        string procid = mycalcul.getCPUId();
        string serialnumber = mycalcul.GetVolumeSerial(null);

        string mac = GetMacAddress();
        // maccc holds "" when no MAC address was found, and the station query treats "" as "no MAC
        // to match on".
        string maccc = "";
        if (mac != null)
        {
            // Strips leading and trailing whitespace so that the stored and compared values are
            // the same text.
            maccc = mac.ToString().TrimEnd().TrimStart();
        }


        // Matches on volume serial or on MAC address, so one machine is still found after either
        // value changes. Without the maccc != "" guard, a machine with no MAC would match any
        // station whose adressemac is empty. When several rows match, FirstOrDefault takes
        // whichever one the database returns first.
        station mystation = stations.Where(x => x.volumeserialnumber == serialnumber || (maccc != "" && x.adressemac == maccc)).FirstOrDefault();
        if (mystation != null)
        {
            // The station matched an existing row, so no row is written.
            mydbinit.mystation = mystation;
        }
        else
        {
			//Version
			string Version="";
			// When reading the version throws, any exception is swallowed and versioncom is saved
			// as "".
			try
			{
				Version = (System.Windows.Application.ResourceAssembly.GetName().Version.ToString());
			}
			catch (Exception ex) { }
			// Registers this machine as a new station with today's date and an unexpired licence.
			// caisseid is not set in this initializer.
			stations.Add(new station
            {
                libelle = machinne,
                cpuid = procid,
                volumeserialnumber = serialnumber,
                datecreation = DateTime.Now.Date,
                licenseexpired = false,
			   versioncom = Version,
               adressemac = maccc
            });

            // Saves the new row before reading it back, so the database has assigned its keys by
            // the time it is returned.
            this.SaveChanges();
            // Runs the same filter again, which now returns the row just saved.
            mydbinit.mystation = stations.Where(x => x.volumeserialnumber == serialnumber || (maccc != "" && x.adressemac == maccc)).FirstOrDefault();

        }
        // A station with a cash register (station.caisseid) runs as a till.
        mydbinit.iscaisse = mydbinit.mystation?.caisseid != null;
        // Uses the local mystation, which is still null when the station was created a moment ago.
        // mycaisse is therefore loaded only for a station that already existed on entry.
        if (mystation != null && mydbinit.iscaisse)
        {
            // Finds the till by comparing caisse.machineid with the station's stationid.
            mydbinit.mycaisse = caisses.Where(x => x.machineid == mystation.stationid).FirstOrDefault();

        }



        // When defaultconfigs is empty, it is seeded from the first row of each reference table. A
        // table with no rows adds no entry. If every table is empty nothing is written, so the
        // table is still empty on the next start and seeding is tried again.
        if (!defaultconfigs.Any())
        {
            // The first groupe returned becomes the default groupe, and its id is stored under the
            // name "groupeid".
            groupe mygroupe = groupes.FirstOrDefault();
            if (mygroupe != null)
            {
                defaultconfigs.Add(new defaultconfig
                {
                    paramintname = "groupeid",
                    paramintvalue = mygroupe.groupeid
                });
                mydbinit.mygroupe = mygroupe;
            }

            // The same first-row rule gives the default famille, stored under "familleid".
            famille myfamille = familles.FirstOrDefault();
            if (myfamille != null)
            {
                defaultconfigs.Add(new defaultconfig
                {
                    paramintname = "familleid",
                    paramintvalue = myfamille.familleid
                });
                mydbinit.myfamille = myfamille;
            }

            // The first sousfamille becomes the default, stored under "sousfamilleid".
            sousfamille mysousfamille = sousfamilles.FirstOrDefault();
            if (mysousfamille != null)
            {
                defaultconfigs.Add(new defaultconfig
                {
                    paramintname = "sousfamilleid",
                    paramintvalue = mysousfamille.sousfamilleid
                });
                mydbinit.mysousfamille = mysousfamille;
            }

            // The first unite becomes the default, stored under "uniteid".
            unite myunite = unites.FirstOrDefault();
            if (myunite != null)
            {
                defaultconfigs.Add(new defaultconfig
                {
                    paramintname = "uniteid",
                    paramintvalue = myunite.uniteid
                });
                mydbinit.myunite = myunite;
                // myunites is filled only in this seeding branch; the load branch below never sets
                // it.
                mydbinit.myunites=unites.ToList();
			}

            // The first taxefamille becomes the default tax family, stored under "taxefamilleid".
            taxefamille mytaxefamille = taxefamilles.FirstOrDefault();
            if (mytaxefamille != null)
            {
                defaultconfigs.Add(new defaultconfig
                {
                    paramintname = "taxefamilleid",
                    paramintvalue = mytaxefamille.taxefamilleid
                });
                mydbinit.mytaxefamille = mytaxefamille;
            }
            // A single SaveChanges writes all the default rows added above together.
            this.SaveChanges();
        }
        else
        {

            // Loads the configs in full before the loop, so the queries made in each case do not
            // run while this query is still being read.
            foreach (defaultconfig dd in defaultconfigs.ToList())
            {
                // Looks up each entry by name; names that no case handles are skipped. If the same
                // name appears twice, the later row overwrites the earlier value. An id that no
                // longer exists leaves the field null.
                switch (dd.paramintname)
                {
                    case "groupeid":
                        mydbinit.mygroupe = groupes.Where(x => x.groupeid == dd.paramintvalue).FirstOrDefault();
                        break;
                    case "familleid":
                        mydbinit.myfamille = familles.Where(x => x.familleid == dd.paramintvalue).FirstOrDefault();
                        break;
                    case "sousfamilleid":
                        mydbinit.mysousfamille = sousfamilles.Where(x => x.sousfamilleid == dd.paramintvalue).FirstOrDefault();
                        break;
                    case "uniteid":
                        mydbinit.myunite = unites.Where(x => x.uniteid == dd.paramintvalue).FirstOrDefault();
                        break;
                    // "saisonid" resolves against categories4 and "rayonid" against categories.
                    // The seeding branch above never writes either name.
                    case "saisonid":
                        mydbinit.mysaison = categories4.Where(x => x.category4id == dd.paramintvalue).FirstOrDefault();
                        break;
                    case "rayonid":
                        mydbinit.myrayon = categories.Where(x => x.categoryid == dd.paramintvalue).FirstOrDefault();
                        break;
                    case "taxefamilleid":
                        mydbinit.mytaxefamille = taxefamilles.Where(x => x.taxefamilleid == dd.paramintvalue).FirstOrDefault();
                        break;
                    // The import tax family and the scale unit reuse the taxefamilles and unites
                    // tables under their own names.
                    case "taxefamilleimportid":
                        mydbinit.mytaxefamilleimport = taxefamilles.Where(x => x.taxefamilleid == dd.paramintvalue).FirstOrDefault();
                        break;
                    case "unitebalance":
                        mydbinit.myunitebalance = unites.Where(x => x.uniteid == dd.paramintvalue).FirstOrDefault();
                        break;
                }
            }
        }

        // Seeds eleven payment methods with fixed ids 1 to 11, only when the table has no row at
        // all.
        if (modalitereglements.FirstOrDefault() == null)
        {
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 1,
                libelle = "ESPECE",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 2,
                libelle = "COMPTANT AVEC 3% DE REMISE",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 3,
                libelle = "VIREMENT",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 4,
                libelle = "CHEQUE AU COMPTANT",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 5,
                libelle = "CHEQUE 60 JOURS",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 6,
                libelle = "CHEQUE 90 JOURS",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 7,
                libelle = "CHEQUE 120 JOURS",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 8,
                libelle = "ACOMPTE EN ESPECE",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 9,
                libelle = "TRAITE 60 JOURS",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 10,
                libelle = "TRAITE 90 JOURS",
                libelle2 = ""
            });
            modalitereglements.Add(new modalitereglement
            {
                modalitereglementid = 11,
                libelle = "TRAITE 120 JOURS",
                libelle2 = ""
            });
            // Saved on its own, so the tables seeded below do not depend on this one.
            this.SaveChanges();
        }

        // Seeds three customer-claim states, where priorite equals the id: waiting, in progress,
        // finished.
        if (etatreclamationclts.FirstOrDefault() == null)
        {
            etatreclamationclts.Add(new etatreclamationclt
            {
                etatreclamationcltid = 1,
                libelle = "En attente",
                priorite = 1
            });
            etatreclamationclts.Add(new etatreclamationclt
            {
                etatreclamationcltid = 2,
                libelle = "En cours",
                priorite = 2
            });
            etatreclamationclts.Add(new etatreclamationclt
            {
                etatreclamationcltid = 3,
                libelle = "Terminé",
                priorite = 3
            });

            this.SaveChanges();
        }

        // Seeds eleven order states with fixed ids, from drafting (1) through delivered (10) to
        // cancelled (11). Unlike the claim states, these rows carry no priorite.
        if (!etatpcommandes.Any())
        {
            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 1,
                libelle = "En cours de rédaction",
            });

            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 2,
                libelle = "En attente de confirmation",
            });

            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 3,
                libelle = "Confirmée",
            });

            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 4,
                libelle = "En cours de production",
            });

            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 5,
                libelle = "En cours de correction",
            });

            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 6,
                libelle = "En attente de validation",
            });

            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 7,
                libelle = "Emballage en cours",
            });

            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 8,
                libelle = "Prèt pour livraison",
            });

            etatpcommandes.Add(new etatpcommande
            {
                etatpcommandeid = 9,
                libelle = "Livrée Partiellement",
            });

			etatpcommandes.Add(new etatpcommande
			{
				etatpcommandeid = 10,
				libelle = "Livrée",
			});

			etatpcommandes.Add(new etatpcommande
			{
				etatpcommandeid = 11,
				libelle = "Annulée",
			});


			// Saves the order states on their own.
			this.SaveChanges();
        }


        // Seeds six production-sheet states, numbered 1 to 6 with priorite equal to the id.
        if (!etatficheprods.Any())
        {
            etatficheprods.Add(new etatficheprod
            {
                etatficheprodid = 1,
                libelle = "En cours de rédaction",
                priorite = 1
            });



            etatficheprods.Add(new etatficheprod
            {
                etatficheprodid = 2,
                libelle = "En cours de production",
                priorite = 2
            });


            etatficheprods.Add(new etatficheprod
            {
                etatficheprodid = 3,
                libelle = "Prèt pour livraison",
                priorite = 3
            });

            etatficheprods.Add(new etatficheprod
            {
                etatficheprodid = 4,
                libelle = "Livrée Partiellement",
                priorite = 4
            });

            etatficheprods.Add(new etatficheprod
            {
                etatficheprodid = 5,
                libelle = "Livrée",
                priorite = 5
            });

            etatficheprods.Add(new etatficheprod
            {
                etatficheprodid = 6,
                libelle = "Annulée",
                priorite = 6
            });



            // Saves the production-sheet states on their own.
            this.SaveChanges();
        }



        // Seeds nine follow-up-sheet states with fixed ids, ending with delivered (8) and
        // cancelled (9).
        if (!etatfichesuiveuses.Any())
        {
            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 1,
                libelle = "En cours de rédaction",
            });



            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 2,
                libelle = "En cours de production",
            });


            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 3,
                libelle = "En cours de correction",
            });

            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 4,
                libelle = "En attente de validation",
            });

            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 5,
                libelle = "Emballage en cours",
            });

            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 6,
                libelle = "Prèt pour livraison",
            });

            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 7,
                libelle = "Livrée Partiellement",
            });

            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 8,
                libelle = "Livrée",
            });

            etatfichesuiveuses.Add(new etatfichesuiveuse
            {
                etatfichesuiveuseid = 9,
                libelle = "Annulée",
            });

            // Saves the follow-up-sheet states on their own.
            this.SaveChanges();
        }

        // Seeds four transfer-request states, each with a priorite and a hex colour code for
        // display.
        if (!etatdemandetransferts.Any())
        {
            etatdemandetransferts.Add(new etatdemandetransfert
            {

                etatdemandetransfertid = 1,
                libelle = "En cours de rédaction",
                priorite = 1,
                couleurcode = "#ffd800"
            });

            etatdemandetransferts.Add(new etatdemandetransfert
            {
                etatdemandetransfertid = 2,
                libelle = "Envoyé",
                priorite = 2,
                couleurcode = "#ff6a00"
            });

            etatdemandetransferts.Add(new etatdemandetransfert
            {
                etatdemandetransfertid = 3,
                libelle = "Confirmé",
                priorite = 3,
                couleurcode = "#00ff90"
            });
            etatdemandetransferts.Add(new etatdemandetransfert
            {
                etatdemandetransfertid = 4,
                libelle = "Annulée",
                priorite = 4,
                couleurcode = "#FF0000"
            });
            // Saves the transfer-request states on their own.
            this.SaveChanges();
        }

        // Seeds seven invoice statuses, each with a description and a hex colour. Ids 3 (paid) and
        // 7 (settled by credit note) share the same colour.
        if (!statusfactures.Any())
        {
            statusfactures.Add(new statusfacture
            {
                statusfactureid = 1,
                libelle = "Non payée/En attente",
                description = "Facture créée mais non envoyée",
                couleur = "#FFC107"
            });

            statusfactures.Add(new statusfacture
            {
                statusfactureid = 2,
                libelle = "Non payée/Envoyée",
                description = "Facture envoyée au client",
                couleur = "#FFB6C1"
            });

            statusfactures.Add(new statusfacture
            {
                statusfactureid = 3,
                libelle = "Payée",
                description = "Facture réglée en totalité",
                couleur = "#4CAF50"
            });

            statusfactures.Add(new statusfacture
            {
                statusfactureid = 4,
                libelle = "Partiellement payée",
                description = "Paiement partiel reçu",
                couleur = "#FF9800"
            });

            statusfactures.Add(new statusfacture
            {
                statusfactureid = 5,
                libelle = "Non payée/En retard",
                description = "Facture échue mais non payée",
                couleur = "#F44336"
            });

            statusfactures.Add(new statusfacture
            {
                statusfactureid = 6,
                libelle = "Annulée",
                description = "Facture invalidée ou remboursée",
                couleur = "#C0C0C0"
            });
            statusfactures.Add(new statusfacture
            {
                statusfactureid = 7,
                libelle = "Avoir",
                description = "Facture réglée par avoir",
                couleur = "#4CAF50"
            });
            // Saves the invoice statuses on their own.
            this.SaveChanges();
        }


        // Reads the configs back after seeding, so the list includes any rows written above.
        mydbinit.mydefaultconfigs = defaultconfigs.ToList();
        // The first societe becomes the current company; it stays null when the table is empty,
        // which the till product checks below guard against.
        mydbinit.mysociete = societes.FirstOrDefault();


        // A start site given as text takes precedence over the user's site. For example, "3"
        // selects site 3. If no site 3 exists, the user's site is not tried; the fallback below
        // picks the site with the lowest id instead.
        if (!String.IsNullOrEmpty(mydbinit.startsiteid))
        {
            // The text is passed through Convert.ToInt32, so it has to hold an integer.
            var currentStartSite = sites.FirstOrDefault(x => x.siteid == Convert.ToInt32(mydbinit.startsiteid));
            if (currentStartSite != null)
            {
                mydbinit.mysite = currentStartSite;
            }
        }
        else
        {
            // With no start site, the current user's siteid chooses the site.
            mydbinit.mysite = sites.Where(x => x.siteid == mydbinit.CurrentUser.siteid).FirstOrDefault();
        }

        // The last fallback is the site with the lowest siteid, and it is null only when the sites
        // table is empty.
        if (mydbinit.mysite == null)
        {
            mydbinit.mysite = sites.OrderBy(x => x.siteid).FirstOrDefault();
        }

        // The size/colour mode is read from the paramboolvalue of the first config named
        // "taillecouleur". It is false when no such row exists. The same query is sent twice.
        mydbinit.Istaillecouleur = defaultconfigs.Where(x => x.paramboolname == "taillecouleur").FirstOrDefault() != null ? defaultconfigs.Where(x => x.paramboolname == "taillecouleur").FirstOrDefault().paramboolvalue : false;
        // iscaisse is true only when mydbinit.mystation and its caisseid are both non-null, so
        // mystation can be dereferenced safely in this block.
        if (mydbinit.iscaisse)
        {
            // The seller marked as default wins; failing that, an employee whose nom or name is
            // "Admin" is used.
            mydbinit.myvendeur = employees.Where(x => x.isdefault == true).FirstOrDefault();

            if (mydbinit.myvendeur == null)
            {
                mydbinit.myvendeur = employees.Where(x => x.nom == "Admin" || x.name == "Admin").FirstOrDefault();
            }

            // Takes the journal with the highest journalcaisseid for this till as the latest one.
            var maxid = journalcaisses.Where(x => x.caisseid == mydbinit.mystation.caisseid).OrderByDescending(x => x.journalcaisseid).FirstOrDefault();
            // A till with no journal yet, or whose latest journal is closed, starts with the day
            // marked closed. Otherwise that journal stays open as the current one.
            if (maxid == null || maxid.isclosed == true)
            {
                mydbinit.IsClosedJournee = true;
            }
            else
            {
                mydbinit.CurrentJournalCaisse = maxid;
                mydbinit.IsClosedJournee = false;
            }

            // The client named "Passager" is the default client for till sales.
            mydbinit.myclient = clients.Where(x => x.nom == "Passager").FirstOrDefault();
            // Reloads the configs just before initparamscaisse runs, so that call sees the current
            // rows.
            mydbinit.mydefaultconfigs = defaultconfigs.ToList();
            mydbinit.initparamscaisse();


            // Creating a product needs a default family, subfamily, tax family, unit and company,
            // so nothing is created unless all five are set.
            if (mydbinit.myfamille != null && mydbinit.mysousfamille != null && mydbinit.mytaxefamille != null && mydbinit.myunite != null && mydbinit.mysociete != null)
            {
                // The voucher product is looked up by its label "Bon d'achat", and it is created
                // only when none exists.
                if (produits.Where(x => x.produitlibelle == "Bon d\'achat").FirstOrDefault() == null)
                {
                    // For the debutproduitcode values "aleatoire" and "aleatoire2" a fixed code is
                    // used; any other value takes its code from produit.Getcode.
                    if (mydbinit.mysociete.debutproduitcode != "aleatoire" && mydbinit.mysociete.debutproduitcode != "aleatoire2")
                    {
                        // myfamille, mysousfamille, mytaxefamille, myunite and mysociete are all
                        // checked above before they are dereferenced here.
                        var code = produit.Getcode(produits);
                        // The voucher is hidden (ismasque) and flagged as not bought, not stocked,
                        // not sold and not part of loyalty.
                        produits.Add(new produit
                        {
                            produitcode = code,
                            produitlibelle = "Bon d\'achat",
                            familleid = mydbinit.myfamille.familleid,
                            sousfamilleid = mydbinit.mysousfamille.sousfamilleid,
                            taxefamilleid = mydbinit.mytaxefamille.taxefamilleid,
                            uniteid = mydbinit.myunite.uniteid,
                            typeproduitid = 1,
                            ismasque = true,
                            isachat = false,
                            isstock = false,
                            isvente = false,
                            isfidelite = false,
                            datecreation = DateTime.Now
                        });
                    }
                    else
                    {
                        // Same voucher row as above, except that produitcode is the fixed text
                        // "Bonachat".
                        produits.Add(new produit
                        {
                            produitcode = "Bonachat",
                            produitlibelle = "Bon d\'achat",
                            familleid = mydbinit.myfamille.familleid,
                            sousfamilleid = mydbinit.mysousfamille.sousfamilleid,
                            taxefamilleid = mydbinit.mytaxefamille.taxefamilleid,
                            uniteid = mydbinit.myunite.uniteid,
                            typeproduitid = 1,
                            ismasque = true,
                            isachat = false,
                            isstock = false,
                            isvente = false,
                            isfidelite = false,
                            datecreation = DateTime.Now
                        });

                    }

                    // Saves the voucher on its own, before the "*99" check runs.
                    SaveChanges();
                }
            }

            // Uses the same five defaults as the voucher check above.
            if (mydbinit.myfamille != null && mydbinit.mysousfamille != null && mydbinit.mytaxefamille != null && mydbinit.myunite != null && mydbinit.mysociete != null)
            {
                // The "*99" product is identified by barcode2, not by its label, which is empty.
                if (produits.Where(x => x.barcode2 == "*99").FirstOrDefault() == null)
                {
                    if (mydbinit.mysociete.debutproduitcode != "aleatoire" && mydbinit.mysociete.debutproduitcode != "aleatoire2")
                    {
                        var code = produit.Getcode(produits);
                        // Unlike the voucher, this product is visible and can be bought and sold,
                        // but it is not stocked.
                        produits.Add(new produit
                        {
                            produitcode = code,
                            barcode2 = "*99",
                            produitlibelle = "",
                            familleid = mydbinit.myfamille.familleid,
                            sousfamilleid = mydbinit.mysousfamille.sousfamilleid,
                            taxefamilleid = mydbinit.mytaxefamille.taxefamilleid,
                            uniteid = mydbinit.myunite.uniteid,
                            typeproduitid = 1,
                            ismasque = false,
                            isachat = true,
                            isstock = false,
                            isvente = true,
                            isfidelite = false,
                            datecreation = DateTime.Now
                        });
                    }
                    else
                    {
                        // In the fixed-code case, produitcode equals the barcode "*99".
                        var code = "*99";
                        produits.Add(new produit
                        {
                            produitcode = code,
                            barcode2 = "*99",
                            produitlibelle = "",
                            familleid = mydbinit.myfamille.familleid,
                            sousfamilleid = mydbinit.mysousfamille.sousfamilleid,
                            taxefamilleid = mydbinit.mytaxefamille.taxefamilleid,
                            uniteid = mydbinit.myunite.uniteid,
                            typeproduitid = 1,
                            ismasque = false,
                            isachat = true,
                            isstock = false,
                            isvente = true,
                            isfidelite = false,
                            datecreation = DateTime.Now
                        });

                    }

                    // Saves the "*99" product.
                    SaveChanges();
                }
            }
        }


    }
}
