/*
 * Turns purchase-document lines and stock-movement lines into journalproduit rows for the journal
 * view. Each method takes a cp pair, whose l1 is the document line and whose l2 is its produit,
 * together with the line's header document, and returns one row built by copying fields. Every
 * method reads the shared sites collection to turn a site id into its libelle. The plain and
 * Declinaison methods come in pairs. The Declinaison form also carries the line's produit2 and the
 * size and colour labels taken from it. Purchase rows are tagged doctype "Achat" and movement rows
 * "Stock", each with a fixed typeid and doclibelle.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using System;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        /// <summary>
        /// Builds the row for one quote line. The quantity goes into qte, and the site comes from
        /// the header's siteid, not from the line as in the other purchase mappings. transfere is
        /// true only when qte equals qtetrans: with qte 10 and qtetrans 10 it is true, and with
        /// qtetrans 4 it is false. typeid is the constant 12, paired with "Devis".
        /// </summary>
        private journalproduit journalDevisAchat(cp<detfdevis, Galvalia.Model.produit> ligne, fdevis l3)
        {
            // ligne.l2 supplies famille, sousfamille and category, and l3.fournisseur supplies
            // tiers, so both must be non-null or the initializer throws. sitelibelle takes the
            // first sites entry with a matching siteid. FirstOrDefault gives null when none
            // matches, and reading libelle then throws.
            return new journalproduit
            {
              produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.fdevisnumero,
                description=ligne.l1.description,
                docid=l3.fdevisid,
                detid=ligne.l1.detfdevisid,
              fournisseurid=l3.fournisseurid,
              familleid = ligne.l2.familleid,
              sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte=ligne.l1.qte,
                qtetrans=ligne.l1.qtetrans,
                transfere=ligne.l1.qte==ligne.l1.qtetrans,
                totalht=ligne.l1.totalht,
                ht=ligne.l1.ht,
                ttc=ligne.l1.ttc,
                remise=ligne.l1.remise,
                totalhtnet=ligne.l1.totalhtnet,
                totalttc=ligne.l1.totalttcnet,
                tva=ligne.l1.vtva,
              siteid=l3.siteid,
              sitelibelle =sites.Where(x=>x.siteid==l3.siteid).FirstOrDefault().libelle,
              date=l3.fdevisdate,
              totalttcnet=ligne.l1.totalttcnet,
              typeid=12,
              doclibelle="Devis",
              doctype="Achat",
                tiers=l3.fournisseur.nom
            };
        }

        /// <summary>
        /// Builds the same quote row as journalDevisAchat and adds the line's produit2id and
        /// produit2. It also adds the Taille and Couleur labels, which stay null when the line has
        /// no produit2. When produit2 is set, its taille and couleur must both be loaded, because
        /// their libelle fields are read without a check.
        /// </summary>
        private journalproduit journalDevisAchatDeclinaison(cp<detfdevis, Galvalia.Model.produit> ligne, fdevis l3)
        {
            // totalttc and totalttcnet both receive the line's totalttcnet, so these two columns
            // always hold the same value in rows built here.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.fdevisnumero,
                description = ligne.l1.description,
                docid = l3.fdevisid,
                detid = ligne.l1.detfdevisid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = l3.siteid,
                sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
                date = l3.fdevisdate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 12,
                doclibelle = "Devis",
                doctype = "Achat",
                tiers = l3.fournisseur.nom,
                produit2id=ligne.l1.produit2id,
                produit2=ligne.l1.produit2,
                Taille=ligne.l1.produit2!=null? ligne.l1.produit2.taille.taillelibelle:null,
                Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null,
            };
        }

        /// <summary>
        /// Builds the row for one purchase order line, with typeid 13 and "Commande". Unlike the
        /// quote mapping, siteid and sitelibelle come from the line's own siteid. An order whose
        /// lines sit on different sites therefore reports each line under its own site. transfere
        /// follows the same qte against qtetrans equality test.
        /// </summary>
        private journalproduit journalCommandeAchat(cp<detfc, Galvalia.Model.produit> ligne, fcommande l3)
        {
            // tva is copied from the line's vtva field as stored; nothing here recomputes it from
            // ht, ttc or the totals.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.fcommandenumero,
                description = ligne.l1.description,
                docid = l3.fcommandeid,
                detid = ligne.l1.detfcid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.fcommandedate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 13,
                doclibelle = "Commande",
                doctype = "Achat",
                tiers = l3.fournisseur.nom
            };
        }
        /// <summary>
        /// Builds the order row of journalCommandeAchat and adds the produit2 id, the produit2
        /// object and its Taille and Couleur labels. The labels are null when produit2 is null, and
        /// taille and couleur must be loaded when it is not.
        /// </summary>
        private journalproduit journalCommandeAchatDeclinaison(cp<detfc, Galvalia.Model.produit> ligne, fcommande l3)
        {
            // The site comes from the line, as in journalCommandeAchat, so the sites lookup needs
            // an entry for that line's siteid.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.fcommandenumero,
                description = ligne.l1.description,
                docid = l3.fcommandeid,
                detid = ligne.l1.detfcid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid =ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.fcommandedate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 13,
                doclibelle = "Commande",
                doctype = "Achat",
                tiers = l3.fournisseur.nom,
                produit2id = ligne.l1.produit2id,
                produit2 = ligne.l1.produit2,
                Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
                Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null,
            };
        }

        /// <summary>
        /// Builds the row for one delivery note line, with typeid 15 and doclibelle "BL". The
        /// quantity goes into qte and the site is taken from the line. transfere compares qte with
        /// qtetrans: 8 against 8 gives true, and 8 against 0 gives false.
        /// </summary>
        private journalproduit journalBLAchat(cp<detfbl, Galvalia.Model.produit> ligne, fbl l3)
        {
            // The document number, id and date come from the fbl header, while detid is the line's
            // own detfblid. The row can therefore be traced back to the exact line.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.fblnumero,
                description = ligne.l1.description,
                docid = l3.fblid,
                detid = ligne.l1.detfblid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.fbldate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 15,
                doclibelle = "BL",
                doctype = "Achat",
                tiers = l3.fournisseur.nom
            };
        }
        /// <summary>
        /// Builds the delivery note row with the produit2 fields added. Taille and Couleur are read
        /// through produit2.taille and produit2.couleur only when produit2 is non-null. Otherwise
        /// they are left null.
        /// </summary>
        private journalproduit journalBLAchatDeclinaison(cp<detfbl, Galvalia.Model.produit> ligne, fbl l3)
        {
            // Apart from the four produit2-related members, every assignment here matches
            // journalBLAchat. A change to one mapping usually needs the same change in the other.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.fblnumero,
                description = ligne.l1.description,
                docid = l3.fblid,
                detid = ligne.l1.detfblid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.fbldate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 15,
                doclibelle = "BL",
                doctype = "Achat",
                tiers = l3.fournisseur.nom,
                produit2id = ligne.l1.produit2id,
                produit2 = ligne.l1.produit2,
                Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
                Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null,
            };
        }

        /// <summary>
        /// Builds the row for one invoice line, with typeid 16 and "Facture". transfere is forced
        /// to false whatever the quantities hold, so a line with qte 5 and qtetrans 5 still shows
        /// false. piecetype takes the libelle of the invoice's typefacture, or an empty string when
        /// the invoice has none.
        /// </summary>
        private journalproduit journalFactureAchat(cp<detffacture, Galvalia.Model.produit> ligne, ffacture l3)
        {
            // qtetrans is still copied from the line, even though transfere here does not depend
            // on it.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.ffacturenumero,
                description = ligne.l1.description,
                docid = l3.ffactureid,
                detid = ligne.l1.detffactureid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = false,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.ffacturedate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 16,
                doclibelle = "Facture",
                doctype = "Achat",
                piecetype = l3.typefacture!=null?l3.typefacture.libelle:"",
                tiers = l3.fournisseur.nom
            };
        }
        /// <summary>
        /// Builds the invoice row with produit2, Taille and Couleur added. transfere stays false
        /// and piecetype follows the same typefacture test, giving an empty string when typefacture
        /// is null.
        /// </summary>
        private journalproduit journalFactureAchatDeclinaison(cp<detffacture, Galvalia.Model.produit> ligne, ffacture l3)
        {
            // Taille and Couleur are null for lines without a produit2. Otherwise taille and
            // couleur must be loaded on that produit2.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.ffacturenumero,
                description = ligne.l1.description,
                docid = l3.ffactureid,
                detid = ligne.l1.detffactureid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = false,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.ffacturedate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 16,
                doclibelle = "Facture",
                doctype = "Achat",
                piecetype = l3.typefacture != null ? l3.typefacture.libelle : "",
                tiers = l3.fournisseur.nom,
                produit2id = ligne.l1.produit2id,
                produit2 = ligne.l1.produit2,
                Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
                Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null,
            };
        }
        /// <summary>
        /// Builds the row for one credit note line, with typeid 18 and "Avoir". The line quantity
        /// goes into qte2 instead of qte, so these rows leave qte at journalproduit's default.
        /// transfere still compares the line's own qte and qtetrans, for example 3 against 3 gives
        /// true.
        /// </summary>
        private journalproduit journalAvoirAchat(cp<detfavoir, Galvalia.Model.produit> ligne, favoir l3)
        {
            // The site and its libelle come from the line's siteid. That value must match an entry
            // in sites.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.favoirnumero,
                description = ligne.l1.description,
                docid = l3.favoirid,
                detid = ligne.l1.detfavoirid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte2 = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.favoirdate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 18,
                doclibelle = "Avoir",
                doctype = "Achat",
                tiers = l3.fournisseur.nom
            };
        }
        /// <summary>
        /// Builds the credit note row with produit2, Taille and Couleur added. As in
        /// journalAvoirAchat, the quantity is placed in qte2 and the site comes from the line.
        /// </summary>
        private journalproduit journalAvoirAchatDeclinaison(cp<detfavoir, Galvalia.Model.produit> ligne, favoir l3)
        {
            // Taille and Couleur are derived only when produit2 is non-null, and produit2's taille
            // and couleur must then be present.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.favoirnumero,
                description = ligne.l1.description,
                docid = l3.favoirid,
                detid = ligne.l1.detfavoirid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte2 = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.favoirdate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 18,
                doclibelle = "Avoir",
                doctype = "Achat",
                tiers = l3.fournisseur.nom,
                produit2id = ligne.l1.produit2id,
                produit2 = ligne.l1.produit2,
                Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
                Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null,
            };
        }

        /// <summary>
        /// Builds the row for one purchase return line, with typeid 17 and "Retour". Like the
        /// credit note mappings, it puts the quantity in qte2 rather than qte. transfere is true
        /// only when the line's qte equals its qtetrans.
        /// </summary>
        private journalproduit journalRetourAchat(cp<detfbr, Galvalia.Model.produit> ligne, fbr l3)
        {
            // tiers is read from l3.fournisseur.nom with no null test, so the return header must
            // have its fournisseur loaded.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.fbrnumero,
                description = ligne.l1.description,
                docid = l3.fbrid,
                detid = ligne.l1.detfbrid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte2 = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.fbrdate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 17,
                doclibelle = "Retour",
                doctype = "Achat",
                tiers = l3.fournisseur.nom
                
            };
        }
        /// <summary>
        /// Builds the return row with produit2 id, produit2 and the Taille and Couleur labels
        /// added. The labels are null when the line has no produit2.
        /// </summary>
        private journalproduit journalRetourAchatDeclinaison(cp<detfbr, Galvalia.Model.produit> ligne, fbr l3)
        {
            // Apart from the produit2-related members, the fields match journalRetourAchat,
            // including qte2 and typeid 17.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.fbrnumero,
                description = ligne.l1.description,
                docid = l3.fbrid,
                detid = ligne.l1.detfbrid,
                fournisseurid = l3.fournisseurid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte2 = ligne.l1.qte,
                qtetrans = ligne.l1.qtetrans,
                transfere = ligne.l1.qte == ligne.l1.qtetrans,
                totalht = ligne.l1.totalht,
                ht = ligne.l1.ht,
                ttc = ligne.l1.ttc,
                remise = ligne.l1.remise,
                totalhtnet = ligne.l1.totalhtnet,
                totalttc = ligne.l1.totalttcnet,
                tva = ligne.l1.vtva,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.fbrdate,
                totalttcnet = ligne.l1.totalttcnet,
                typeid = 17,
                doclibelle = "Retour",
                doctype = "Achat",
                tiers = l3.fournisseur.nom,
                produit2id = ligne.l1.produit2id,
                produit2 = ligne.l1.produit2,
                Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
                Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null,
            };
        }

        /// <summary>
        /// Builds the row for one stock exit line, with doctype "Stock", typeid 7 and "Sortie". The
        /// tiers is the client, or an empty string when the header has no client. The quantity goes
        /// into qte2, qtetrans is 0 and transfere is false. totalht is the only amount copied, so
        /// ht, ttc, remise, tva and the net totals keep journalproduit's defaults.
        /// </summary>
        private journalproduit journalSortie(cp<detbonsortie, Galvalia.Model.produit> ligne, bonsortie l3)
        {
            // clientid goes through Convert.ToInt64. If l3.clientid is a nullable value without a
            // value, it arrives as null and Convert.ToInt64 returns 0.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.bonsortienumero,
                description = ligne.l1.description,
                docid = l3.bonsortieid,
                detid = ligne.l1.detbonsortieid,
                clientid =Convert.ToInt64(l3.clientid),
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte2 = ligne.l1.qte,
                qtetrans = 0,
                transfere = false,
                totalht = ligne.l1.totalht,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.bonsortiedate,
                typeid = 7,
                doclibelle = "Sortie",
                doctype = "Stock",
                tiers = l3.client!=null?l3.client.nom:""
            };
        }
        /// <summary>
        /// Builds the exit row with the same fields as journalSortie, except qtetrans and
        /// transfere, which keep journalproduit's defaults. Unlike the purchase Declinaison
        /// methods, it sets no produit2, Taille or Couleur.
        /// </summary>
        private journalproduit journalSortieDeclinaison(cp<detbonsortie, Galvalia.Model.produit> ligne, bonsortie l3)
        {
            // client is tested for null before its nom is read, so exits without a client still
            // map, with an empty tiers.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.bonsortienumero,
                description = ligne.l1.description,
                docid = l3.bonsortieid,
                detid = ligne.l1.detbonsortieid,
                clientid = Convert.ToInt64(l3.clientid),
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte2 = ligne.l1.qte,
                totalht = ligne.l1.totalht,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.bonsortiedate,
                typeid = 7,
                doclibelle = "Sortie",
                doctype = "Stock",
                tiers = l3.client != null ? l3.client.nom : "",
            };
        }

        /// <summary>
        /// Builds the receiving side of one transfer line. The quantity goes into qte and the site
        /// is the line's siterecepteurid. A line of 3 units from site A to site B gives a row at B
        /// with qte 3. Transfer rows carry no tiers, clientid or fournisseurid. typeid 9 is shared
        /// by the three transfer mappings, which differ only by doclibelle.
        /// </summary>
        private journalproduit journalEntreeTransfert(cp<detbontransfert, Galvalia.Model.produit> ligne, bontransfert l3)
        {
            // Only totalht is copied among the amounts. sitelibelle needs a sites entry for the
            // receiving site id.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.bontransfertnumero,
                description = ligne.l1.description,
                docid = l3.bontransfertid,
                detid = ligne.l1.detbontransfertid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,

                totalht = ligne.l1.totalht,
                siteid = ligne.l1.siterecepteurid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siterecepteurid).FirstOrDefault().libelle,
                date = l3.bontransfertdate,
                typeid = 9,
                doclibelle = "EntreeTransfert",
                doctype = "Stock"
            };
        }
        /// <summary>
        /// Builds the sending side of one transfer line. The quantity goes into qte2 and the site
        /// is the line's siteid. The same 3 units from A to B give a row at A with qte2 3, matching
        /// the receiving row from journalEntreeTransfert.
        /// </summary>
        private journalproduit journalSortieTransfert(cp<detbontransfert, Galvalia.Model.produit> ligne, bontransfert l3)
        {
            // doclibelle "SortieTransfert" is what tells this row apart from the entry and the
            // combined transfer rows, which share typeid 9.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.bontransfertnumero,
                description = ligne.l1.description,
                docid = l3.bontransfertid,
                detid = ligne.l1.detbontransfertid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte2 = ligne.l1.qte,

                totalht = ligne.l1.totalht,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                date = l3.bontransfertdate,
                typeid = 9,
                doclibelle = "SortieTransfert",
                doctype = "Stock"
            };
        }

        /// <summary>
        /// Builds one combined row for a transfer line that holds both ends. siteid and sitelibelle
        /// describe the sending site, and siterecepteurid and siterecepteurlibelle describe the
        /// receiving one. The quantity goes into qte, with qtetrans 0 and transfere false.
        /// </summary>
        private journalproduit journalTransfert(cp<detbontransfert, Galvalia.Model.produit> ligne, bontransfert l3)
        {
            // This method runs two separate lookups in sites, one for each site id. Both ids must
            // match an entry, because FirstOrDefault returns null for a missing one and reading
            // libelle on that null throws.
            return new journalproduit
            {
                produitid = ligne.l1.produitid,
                produit = ligne.l2,
                docnumero = l3.bontransfertnumero,
                description = ligne.l1.description,
                docid = l3.bontransfertid,
                detid = ligne.l1.detbontransfertid,
                familleid = ligne.l2.familleid,
                sousfamilleid = ligne.l2.sousfamilleid,
                categoryid = ligne.l2.categoryid,
                qte = ligne.l1.qte,
                qtetrans = 0,
                transfere = false,
                totalht = ligne.l1.totalht,
                siteid = ligne.l1.siteid,
                sitelibelle = sites.Where(x => x.siteid == ligne.l1.siteid).FirstOrDefault().libelle,
                siterecepteurid=ligne.l1.siterecepteurid,
                siterecepteurlibelle= sites.Where(x => x.siteid == ligne.l1.siterecepteurid).FirstOrDefault().libelle,
                date = l3.bontransfertdate,
                typeid = 9,
                doclibelle = "Transfert",
                doctype = "Stock"
            };
        }
    }
}
