/*
 * Loads the point-of-sale settings into static fields of mydbinit, reading through the database
 * context mycontext. The method first copies every retailconfig row, and the caisseconfig rows of
 * the current till, into shared lists, and resets the two default lists to empty. It then fills
 * each setting field through Getrowretailconfig for shop-wide settings and Getrowcaisseconfig for
 * till settings. Last, it picks the active loyalty configuration. Any exception stops the loading
 * without being reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    public static partial class mydbinit
    {
        public static void initparamscaisse()
        {
            try
            {
                // AsNoTracking reads the rows without the context tracking them, so changes made
                // to these objects are not picked up by the context's change tracking.
                Galvalia.mydbinit.initretailconfigs = mycontext.retailconfigs.AsNoTracking().ToList();
                Galvalia.mydbinit.defaultretailconfigs = new List<Galvalia.Model.retailconfig>();
                // Only rows whose caisseid equals the current till's are kept, so settings that
                // belong to other tills never reach this list.
                Galvalia.mydbinit.initcaisseconfigs = mycontext.caisseconfigs.AsNoTracking().Where(x => x.caisseid == Galvalia.mydbinit.mycaisse.caisseid).ToList();
                Galvalia.mydbinit.defaultcaisseconfigs = new List<Galvalia.Model.caisseconfig>();

                Galvalia.mydbinit.DefaultTicket = Getrowretailconfig("defaultticket", 0, "modelticket1", "Modele Ticket de caisse", 2, "Impression", 1);
                Galvalia.mydbinit.Imprimerticket = Getrowretailconfig("imprimerticket", 0, "OUI", "Avertissement Impression Ticket", 2, "Impression",2);
                Galvalia.mydbinit.DefaultTicketCloture = Getrowretailconfig("defaultticketcloture", 0, "journalcaisse", "Modele Ticket de clôture", 2, "Impression",3);

                


                // Group numbers pair with the same names in every call: 1 is Général, 2 is
                // Impression, 3 is Cloture, 4 is Balance and 5 is Fidelité.
                Galvalia.mydbinit.ModelProduitCaisse = Getrowretailconfig("modelproduitcaisse", 1, 1, "Model Produit Caisse", 1, "Général",1);                
                Galvalia.mydbinit.AfficherStockProduit = Getrowretailconfig("afficherstockproduit", 2, true, "Afficher Qte Stock Produit", 1, "Général",2);
                Galvalia.mydbinit.AfficherfrsProduit = Getrowretailconfig("afficherfournisseurproduit", 2, true, "Afficher Fournisseur Produit", 1, "Général",3);
                Galvalia.mydbinit.DefaultGroupProduit = Getrowretailconfig("defaultgroupproduit", 0, "Famille", "Default Groupe Produit", 2, "Général",4);
                Galvalia.mydbinit.UseProduitSimilaire = Getrowretailconfig("useproduitsimilaire", 2, true, "Utiliser Produit similaire", 1, "Général",5);
                Galvalia.mydbinit.AdditionnerProduitticket = Getrowretailconfig("additionnerproduitticket", 2, true, "Regrouper Produit en double", 1, "Général",6);
                Galvalia.mydbinit.showarticlesvendus = Getrowretailconfig("showarticlesvendus", 2, false, "Afficher article vendus en cloture", 1, "Général",7);
                Galvalia.mydbinit.isprintdetailcaisse = Getrowretailconfig("isprintdetailcaisse", 2, false, "Imprimer cloture caisse avec détail", 1, "Général",8);

                // The three mail settings default to empty strings. The port and host below get
                // concrete defaults instead.
                Galvalia.mydbinit.MailClotureFrom = Getrowretailconfig("mailcloture", 0, "", "mailcloture", 3, "Cloture", 1);
                Galvalia.mydbinit.MailClotureTo = Getrowretailconfig("mailclotureto", 0, "", "mailclotureto", 3, "Cloture", 2);
                Galvalia.mydbinit.MailCloturePwd = Getrowretailconfig("mailcloturepwd", 0, "", "mailcloturepwd", 3, "Cloture", 3);
                Galvalia.mydbinit.Portcloture = Getrowretailconfig("portcloture", 1, 587, "", 3, "Cloture", 4);
                Galvalia.mydbinit.Hostcloture = Getrowretailconfig("hotscloture", 0, "smtp.office365.com", "", 3, "Cloture", 5);
                Galvalia.mydbinit.Showrecapcloture = Getrowretailconfig("showrecapcloture", 2, false, "Cloture avec recap", 3, "Cloture", 6);
                Galvalia.mydbinit.SendCloturePDF = Getrowretailconfig("sendcloturepdf", 2, true, "Envoi Cloture Format pdf", 3, "Cloture", 7);



                Galvalia.mydbinit.isfidelite = Getrowretailconfig("isfidelite", 2, false, "Fidelité activé", 5, "Fidelité", 1);
                Galvalia.mydbinit.DefaultbonachatFidelite = Getrowretailconfig("defaultbonachatfidelite", 0, "BonachatFidelite", "Etat bon achatfidelité", 5, "Fidelité", 2);
                Galvalia.mydbinit.Modetransfertfidelite = Getrowretailconfig("Modetransfertfidelite", 1, 0, "Modetransfertfidelite", 5, "Fidelité", 3);
                Galvalia.mydbinit.Defaultbonachat = Getrowretailconfig("defaultbonachat", 0, "Bonachat001", "defaultbonachat", 5, "Fidelité", 4);
               
                Galvalia.mydbinit.periode_retour = Getrowretailconfig("perioderetour", 1, 0, "perioderetour", 1,"Général", 9);
                Galvalia.mydbinit.UseBarcode = Getrowretailconfig("isbarcode2", 2, true, "isbarcode2", 1, "Général", 10);
                // The default 10m is a decimal literal, which is why this call uses kind code 3.
                Galvalia.mydbinit.MytauxTicketresto = Getrowretailconfig("tauxticketresto", 3, 10m, "tauxticketresto", 1, "Général", 11);


                Galvalia.mydbinit.Istempsreel = Getrowretailconfig("istempsreel", 2, false, "istempsreel", 1, "Général", 12);

                Galvalia.mydbinit.Isbalance = Getrowretailconfig("isbalance", 2, false, "", 4, "Balance", 1);
                Galvalia.mydbinit.Exporter_Formatticketbalance = Getrowretailconfig("exporterformatticketbalance", 2, true, "", 4, "Balance", 2);
                Galvalia.mydbinit.Formatticketbalance = Getrowretailconfig("formatticketbalance", 1, 20, "", 4, "Balance", 3);

                Galvalia.mydbinit.TarifClient_en_Remise = Getrowretailconfig("tarifclientenremise", 2, false, "", 1, "Général", 13);
                Galvalia.mydbinit.ignorercontrolretour = Getrowretailconfig("ignorercontrolretour", 2, false, "", 1, "Général", 14);
                Galvalia.mydbinit.isprinttalentcticket = Getrowretailconfig("isprinttalentcticket", 2, false, "", 1, "Général", 15);

                Galvalia.mydbinit.modegridcaisse = Getrowretailconfig("modegridcaisse", 1, 0, "Modele grid détails Ticket", 1, "Général",16);

                // The field's current value is passed as its own default, so whatever
                // TicketPrinter held before this call becomes the fallback.
                Galvalia.mydbinit.TicketPrinter = Getrowcaisseconfig("ticketprinter", 0, TicketPrinter, "Imprimante Ticket par défault", 0);
                // Till calls pass a key, a kind code, the default, a label and a sequence number.
                // Across these calls the sequence number runs from 0 to 9.
                Galvalia.mydbinit.Myporttiroir = Getrowcaisseconfig("porttiroir", 0, "COM1", "Port Tiroir", 1);
                Galvalia.mydbinit.cheminbalance = Getrowcaisseconfig("cheminbalance", 0, "", "Chemin Export info balance", 2);
                Galvalia.mydbinit.cheminimportbalance = Getrowcaisseconfig("cheminimportbalance", 0, "", "Chemin Import info balance", 3);
                Galvalia.mydbinit.TypeCaisse = Getrowcaisseconfig("typecaisse", 1, 1, "", 4);
                Galvalia.mydbinit.Height_toolbarCaisse = Getrowcaisseconfig("height_toolbarCaisse", 1, 50, "", 5);

                Galvalia.mydbinit.Myportafficheur = Getrowcaisseconfig("portafficheur", 0, "COM5", "", 6);
                Galvalia.mydbinit.Myafficheur_espace = Getrowcaisseconfig("afficheur_nbresp", 1, 0, "", 7);
                Galvalia.mydbinit.Myafficheur_caractere = Getrowcaisseconfig("afficheur_nbrcaractere", 1, 20, "", 8);

                Galvalia.mydbinit.modevalidationvente = Getrowcaisseconfig("modevalidationvente", 1, 0, "", 9);


                Galvalia.mydbinit.modesaisie = Getrowretailconfig("modesaisie", 1, 0, "", 1, "Général", 17);
                Galvalia.mydbinit.searchprodindex = Getrowretailconfig("searchprodindex", 1, 0, "Focus recherche produit", 1, "Général", 18);
                Galvalia.mydbinit.modefiltreprod = Getrowretailconfig("modefiltreprod", 1, 0, "Mode filtre produit", 1, "Général",17);


                // FirstOrDefault returns the first configfidelites row whose bloque is false, or
                // null when there is none, so code that reads myconfigfidelite must allow for
                // null. Unlike the earlier reads, this query runs with tracking.
                Galvalia.mydbinit.myconfigfidelite = mycontext.configfidelites.Where(x => x.bloque == false).FirstOrDefault();

            }
            catch (Exception ex)
            {

            }

        }




    }
}
