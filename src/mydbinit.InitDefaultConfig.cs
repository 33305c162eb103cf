/*
 * Loads application-wide settings into the static fields of mydbinit from the in-memory list
 * mydefaultconfigs, plus a few reads through mycontext. initetatname fetches each setting in one
 * of two ways. Some are looked up inline by matching paramstringname or paramintname and reading
 * the typed column. Others go through Getrowconfigvalue with a kind code and a fallback.
 * Printed-document names are pushed into mycalcul, two print-service values come from mystation,
 * and the current user's links and rights are loaded last. Everything runs inside a single try
 * block, so the first exception silently stops every assignment after it.
 */
using DevExpress.Mvvm.Native;
using DsxGridCtrl;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Windows;

namespace Galvalia
{
    public static partial class mydbinit
    {
        /// <summary>
        /// Refreshes the settings fields from mydefaultconfigs, so that list, mycontext, mystation
        /// and CurrentUser must be ready before the call. When a name is missing, each setting
        /// falls back to a literal default: false, 0, or a specific value such as 30 or
        /// "cfacture_entete". When several rows share a name, the first one in list order wins,
        /// because every lookup uses FirstOrDefault.
        /// </summary>
        public static void initetatname()
        {
            try
            {
               
                    
                // Set before any lookup and not read from configuration, so this flag is true even
                // when a later step throws.
                usecodeclient = true;
                // This is the same List reference as mydefaultconfigs, not a copy. If
                // mydefaultconfigs is null, the first Where throws ArgumentNullException, the
                // catch swallows it, and only usecodeclient has changed.
                List< defaultconfig> listdefaultconfig = mydefaultconfigs;
                // The row is matched on paramintname, not paramstringname. Comparing a nullable
                // int with 1 gives false when the row is missing or its paramintvalue is null, so
                // only a stored 1 turns this on.
                ISchequier = listdefaultconfig.Where(x => x.paramintname == "ischequier")?.FirstOrDefault()?.paramintvalue == 1 ;
                // The null-conditional chain gives null for a missing row or a null
                // paramboolvalue, and ?? turns both cases into false. The same pattern repeats in
                // the inline boolean lookups below.
                usecodecommercial = listdefaultconfig.Where(x => x.paramstringname == "usecodecommercial")?.FirstOrDefault()?.paramboolvalue ?? false;
                showstock = listdefaultconfig.Where(x => x.paramstringname == "showstock")?.FirstOrDefault()?.paramboolvalue ?? false;
                ShowSummarystandard = listdefaultconfig.Where(x => x.paramstringname == "ShowSummarystandard")?.FirstOrDefault()?.paramboolvalue ?? false;
                Showpopup = listdefaultconfig.Where(x => x.paramstringname == "Showpopup")?.FirstOrDefault()?.paramboolvalue ?? false;
                showfrs = listdefaultconfig.Where(x => x.paramstringname == "showfrs")?.FirstOrDefault()?.paramboolvalue ?? false;
                showref= listdefaultconfig.Where(x => x.paramstringname == "showref")?.FirstOrDefault()?.paramboolvalue ?? false;
                // Checks that the row exists before reading it, because the second lookup
                // dereferences FirstOrDefault() without ?. and would throw on a missing row. For
                // example, a present row with a null paramintvalue still yields 0 through the ??.
                if (listdefaultconfig.Where(x => x.paramstringname == "typefactureid")?.FirstOrDefault() != null)
                {
                    typefactureid = listdefaultconfig.Where(x => x.paramstringname == "typefactureid")?.FirstOrDefault().paramintvalue ?? 0;

                }
                else
                {
                    typefactureid = 0;
                }

                // Same guard as for typefactureid: the row must exist before .paramintvalue is
                // read. Both a missing row and a null value end as 0.
                if (listdefaultconfig.Where(x => x.paramstringname == "typecommandeid")?.FirstOrDefault() != null)
                {
                    typecommandeid = listdefaultconfig.Where(x => x.paramstringname == "typecommandeid")?.FirstOrDefault().paramintvalue ?? 0;

                }
                else
                {
                    typecommandeid = 0;
                }




                // The calls here pair the second argument with the type of the fallback: 0 or no
                // argument with text, 1 with integers, 2 with false, 3 with decimal amounts. How
                // that code is used is inside Getrowconfigvalue.
                doccreglementid = Getrowconfigvalue("doccreglementid",1,0);
                typeproduitid = Getrowconfigvalue("typeproduitid", 1,1);
                // No third argument is passed here, so the fallback is whatever Getrowconfigvalue
                // supplies by default.
                starturlimage = Getrowconfigvalue("starturlimage", 0);
                showimporttk = Getrowconfigvalue("showimporttk", 2, false);
                ismultisite = Getrowconfigvalue("ismultisite", 2, false);
                sequencefacturebysite = Getrowconfigvalue("sequencefacturebysite", 2, false);
                isbonificationcontrol = Getrowconfigvalue("isbonificationcontrol", 2, false);
                showstockinart = Getrowconfigvalue("showstockinart", 2, false);
                selectbarcode = Getrowconfigvalue("selectbarcode", 2, false);
                codeclientaleatoire = Getrowconfigvalue("codeclientaleatoire", 2, false);
                isdbcompta = Getrowconfigvalue("isdbcompta", 2, false);
                // These two are read inline rather than through Getrowconfigvalue, so a missing
                // row or a null bool gives false directly here.
                showstockglobal = listdefaultconfig.Where(x => x.paramstringname == "showstockglobal")?.FirstOrDefault()?.paramboolvalue ?? false;
                isproduction = listdefaultconfig.Where(x => x.paramstringname == "isproduction")?.FirstOrDefault()?.paramboolvalue ?? false;
                etapefabricationstatique = Getrowconfigvalue("etapefabricationstatique", 2, false);
                // Unlike most integer settings, these two fall back to non-zero ids, 21 and 1,
                // when no row is found.
                sousfamillempid = Getrowconfigvalue("sousfamillempid", 1, 21);
                famillempid = Getrowconfigvalue("famillempid", 1, 1);
                lotachatobligatoire = Getrowconfigvalue("lotachatobligatoire", 2, false);
                lotventeobligatoire = Getrowconfigvalue("lotventeobligatoire", 2, false);
                composantprodrepetitif = Getrowconfigvalue("composantprodrepetitif", 2, false);
                lotprodauto = Getrowconfigvalue("lotprodauto", 2, false);
                lotprodobligatoire = Getrowconfigvalue("lotprodobligatoire", 2, false);
                mpgroupebynomchimique = Getrowconfigvalue("mpgroupebynomchimique", 2, false);
                // The fallback label is used when no libellefichesuiveuse row is found.
                libellefichesuiveuse = Getrowconfigvalue("libellefichesuiveuse", 0, "Ordre fabrication");
                // The lookup key is lowercase "showqteunitaire" while the field is
                // ShowQteunitaire. Matching uses ==, so the stored name must be exactly lowercase.
                ShowQteunitaire = listdefaultconfig.Where(x => x.paramstringname == "showqteunitaire")?.FirstOrDefault()?.paramboolvalue ?? false;
                useunitevente = Getrowconfigvalue("useunitevente", 2, false);
                usetarifunitevente = Getrowconfigvalue("usetarifunitevente", 2, false);
                cmdprodobligatoire = Getrowconfigvalue("cmdprodobligatoire", 2, false);
                modeformatlotprod = Getrowconfigvalue("modeformatlotprod", 1, 0);
                isproductionmelange = listdefaultconfig.Where(x => x.paramstringname == "isproductionmelange")?.FirstOrDefault()?.paramboolvalue ?? false;
                // On a cash-register station (iscaisse), the scale settings in these five lines
                // keep the value already in the field. Otherwise they are replaced from the
                // general configuration, with format 20 as the integer fallback.
                Isbalance = iscaisse ? Isbalance : Getrowconfigvalue("isbalance", 2, false);
                Formatticketbalance = iscaisse ? Formatticketbalance : Getrowconfigvalue("formatticketbalance", 1, 20);
                Exporter_Formatticketbalance = iscaisse ? Exporter_Formatticketbalance : Getrowconfigvalue("exporterformatticketbalance", 2, false);
                cheminbalance = iscaisse ? cheminbalance : Getrowconfigvalue("cheminbalance");
                cheminimportbalance = iscaisse ? cheminimportbalance : Getrowconfigvalue("cheminimportbalance");
                isbaseimport = Getrowconfigvalue("isbaseimport", 2, false);
                // On the second base (issecondbase), the import host, port and database fields
                // keep their current values instead of being overwritten.
                if (!issecondbase)
                {
                    ipimport = Getrowconfigvalue("ipimport");
                    portimport = Getrowconfigvalue("portimport");
                    baseimport = Getrowconfigvalue("baseimport");
                }
                importachatauto = listdefaultconfig.Where(x => x.paramstringname == "importachatauto")?.FirstOrDefault()?.paramboolvalue ?? false;
                // The row's paramstringvalue is parsed with decimal.Parse under the current
                // culture. A missing row or a null string gives 0. Text that does not parse
                // throws, and the catch then leaves every later field unassigned. The same applies
                // to the next two lines.
                maxcbl = listdefaultconfig.Where(x => x.paramstringname == "maxcbl")?.FirstOrDefault()?.paramstringvalue != null ? decimal.Parse(listdefaultconfig.Where(x => x.paramstringname == "maxcbl")?.FirstOrDefault().paramstringvalue):0;
                maxcfacture = listdefaultconfig.Where(x => x.paramstringname == "maxcfacture")?.FirstOrDefault()?.paramstringvalue != null ? decimal.Parse(listdefaultconfig.Where(x => x.paramstringname == "maxcfacture")?.FirstOrDefault().paramstringvalue) : 0;
                mincfacture = listdefaultconfig.Where(x => x.paramstringname == "mincfacture")?.FirstOrDefault()?.paramstringvalue != null ? decimal.Parse(listdefaultconfig.Where(x => x.paramstringname == "mincfacture")?.FirstOrDefault().paramstringvalue):0;
                transfertreglementauto = Getrowconfigvalue("transfertreglementauto", 2, false);
                remisebyinterval = Getrowconfigvalue("remisebyinterval", 2, false);
                issoldepromo = Getrowconfigvalue("issoldepromo", 2, false);
                useproductbysite = Getrowconfigvalue("useproductbysite", 2, false);
                Showcoutttc = Getrowconfigvalue("showcoutttc", 2, false);
                lookprod_searchcolumns =Getrowconfigvalue("lookprod_searchcolumns", 0,"");
                transfertprixvente = Getrowconfigvalue("transfertprixvente", 2, false);
                acceptprix0 = Getrowconfigvalue("acceptprix0", 2, false);
                // Falls back to "TESTEUR" when the row or its string value is absent.
                bonusdescription = listdefaultconfig.Where(x => x.paramstringname == "bonusdescription")?.FirstOrDefault()?.paramstringvalue ??"TESTEUR";
                showsite = listdefaultconfig.Where(x => x.paramstringname == "showsite")?.FirstOrDefault()?.paramboolvalue ?? false;
                showsitevente = listdefaultconfig.Where(x => x.paramstringname == "showsitevente")?.FirstOrDefault()?.paramboolvalue ?? false;
                Showsuspension = listdefaultconfig.Where(x => x.paramstringname == "Showsuspension")?.FirstOrDefault()?.paramboolvalue ?? false;
                isnotebl = listdefaultconfig.Where(x => x.paramstringname == "isnotebl")?.FirstOrDefault()?.paramboolvalue ?? false;
                prixventefixe = listdefaultconfig.Where(x => x.paramstringname == "prixventefixe")?.FirstOrDefault()?.paramboolvalue ?? false;
                prixrevientttc = listdefaultconfig.Where(x => x.paramstringname == "prixrevientttc")?.FirstOrDefault()?.paramboolvalue ?? false;
                // Loads the whole unites table from the database on every call, replacing any
                // earlier list.
                myunites = mycontext.unites.ToList();
                // These five settings are keyed on paramintname and read paramintvalue, so the
                // rows must carry their name in that column.
                modeemballage = listdefaultconfig.Where(x => x.paramintname == "modeemballage")?.FirstOrDefault()?.paramintvalue ?? 0;
                modecout = listdefaultconfig.Where(x => x.paramintname == "modecout")?.FirstOrDefault()?.paramintvalue ?? 0;
                modegroupebl = listdefaultconfig.Where(x => x.paramintname == "modegroupebl")?.FirstOrDefault()?.paramintvalue ?? 0;
                modemarge = listdefaultconfig.Where(x => x.paramintname == "modemarge")?.FirstOrDefault()?.paramintvalue ?? 0;
                modeprint = listdefaultconfig.Where(x => x.paramintname == "modeprint")?.FirstOrDefault()?.paramintvalue ?? 0;
                showdocnumero = listdefaultconfig.Where(x => x.paramstringname == "showdocnumero")?.FirstOrDefault()?.paramboolvalue ?? false;
                isjournalnegatif = listdefaultconfig.Where(x => x.paramstringname == "isjournalnegatif")?.FirstOrDefault()?.paramboolvalue ?? false;
                showartparfrs = listdefaultconfig.Where(x => x.paramstringname == "showartparfrs")?.FirstOrDefault()?.paramboolvalue ?? false;
                ismultitarif = listdefaultconfig.Where(x => x.paramstringname == "ismultitarif")?.FirstOrDefault()?.paramboolvalue ?? false;
                Istaillecouleur = Getrowconfigvalue("istaillecouleur", 2, false);
                issaveprint = listdefaultconfig.Where(x => x.paramstringname == "issaveprint")?.FirstOrDefault()?.paramboolvalue ?? false;
                ignoreticket = listdefaultconfig.Where(x => x.paramstringname == "ignoreticket")?.FirstOrDefault()?.paramboolvalue ?? false;
                showrsbl = listdefaultconfig.Where(x => x.paramstringname == "showrsbl")?.FirstOrDefault()?.paramboolvalue ?? false;
                showmarge = listdefaultconfig.Where(x => x.paramstringname == "showmarge")?.FirstOrDefault()?.paramboolvalue ?? false;
                isregroupeqte = listdefaultconfig.Where(x => x.paramstringname == "isregroupeqte")?.FirstOrDefault()?.paramboolvalue ?? false;
                isdateoperation = listdefaultconfig.Where(x => x.paramstringname == "isdateoperation")?.FirstOrDefault()?.paramboolvalue ?? false;
                controledupliquelibelle = listdefaultconfig.Where(x => x.paramstringname == "controledupliquelibelle")?.FirstOrDefault()?.paramboolvalue ?? false;
                isupperlibelle = listdefaultconfig.Where(x => x.paramstringname == "isupperlibelle")?.FirstOrDefault()?.paramboolvalue ?? false;
                isdernierprixclt = listdefaultconfig.Where(x => x.paramstringname == "isdernierprixclt")?.FirstOrDefault()?.paramboolvalue ?? false;
                prixarrondi = listdefaultconfig.Where(x => x.paramstringname == "prixarrondi")?.FirstOrDefault()?.paramboolvalue ?? false;
                // These two are matched on paramstringname but read paramintvalue. The row's name
                // must therefore sit in the string-name column even though the value is an
                // integer.
                modestockdn = listdefaultconfig.Where(x => x.paramstringname == "modestockdn")?.FirstOrDefault()?.paramintvalue ?? 0;
                modestockmin = listdefaultconfig.Where(x => x.paramstringname == "modestockmin")?.FirstOrDefault()?.paramintvalue ?? 0;
                // Layout sizes that fall back to 30, 500 and 800 when no row exists.
                heightrow2 = listdefaultconfig.Where(x => x.paramintname == "heightrow2")?.FirstOrDefault()?.paramintvalue ?? 30;
                maxdetailwidh = listdefaultconfig.Where(x => x.paramintname == "maxdetailwidh")?.FirstOrDefault()?.paramintvalue ?? 500;
                maxdetailwidh2 = listdefaultconfig.Where(x => x.paramintname == "maxdetailwidh2")?.FirstOrDefault()?.paramintvalue ?? 800;
                cfacturefictif = listdefaultconfig.Where(x => x.paramstringname == "cfacturefictif")?.FirstOrDefault()?.paramboolvalue ?? false;
                IScontrolretenue = listdefaultconfig.Where(x => x.paramstringname == "IScontrolretenue")?.FirstOrDefault()?.paramboolvalue ?? false;
                // Matched on paramintname with fallback 0. The following Modecalculemarge is
                // matched on paramstringname and falls back to 1, not 0.
                reculfichesuiveuse = listdefaultconfig.Where(x => x.paramintname == "reculfichesuiveuse")?.FirstOrDefault()?.paramintvalue ?? 0; ;
                Modecalculemarge = listdefaultconfig.Where(x => x.paramstringname == "Modecalculemarge")?.FirstOrDefault()?.paramintvalue ?? 1; ;
                isprintblafterreglement = listdefaultconfig.Where(x => x.paramstringname == "isprintblafterreglement")?.FirstOrDefault()?.paramboolvalue ?? false;
                // A single etat_cfacture row feeds three settings. Its bool gives
                // ISPrintcfactgroupe, an int equal to 5 gives ISPrintarabe, and its string names
                // the invoice report for mycalcul further down. A missing row gives false, false
                // and "cfacture_entete".
                defaultconfig etatcfacturerow = listdefaultconfig.Where(x => x.paramstringname == "etat_cfacture")?.FirstOrDefault();
                ISPrintcfactgroupe = etatcfacturerow?.paramboolvalue ?? false;
                // A null paramintvalue or a missing row compares unequal to 5, so the flag is
                // false.
                ISPrintarabe = etatcfacturerow?.paramintvalue == 5;
                // Cash-register stations read the printer from the register configuration through
                // Getrowcaisseconfig, other stations from the general one. Either way the current
                // TicketPrinter value is passed as the fallback.
                TicketPrinter = iscaisse ? Getrowcaisseconfig("ticketprinter", 0, TicketPrinter):Getrowconfigvalue("ticketprinter", 0, TicketPrinter);
                typecommande2id = listdefaultconfig.Where(x => x.paramstringname == "typecommande2id")?.FirstOrDefault()?.paramintvalue ?? 0;
                typeimpressionid = listdefaultconfig.Where(x => x.paramstringname == "typeimpressionid")?.FirstOrDefault()?.paramintvalue ?? 0;
                modeprintremise = Getrowconfigvalue("modeprintremise",1,0);

                mycalcul.mynameetatcfacture = etatcfacturerow?.paramstringvalue ?? "cfacture_entete";
                mycalcul.mynameetatcbl = listdefaultconfig.Where(x => x.paramstringname == "etat_cbl")?.FirstOrDefault()?.paramstringvalue ?? "cbl_entete";
                // The priceless delivery-note report has its own row, etat_cblsansprix, separate
                // from etat_cbl.
                mycalcul.mynameetatcblsansprix = listdefaultconfig.Where(x => x.paramstringname == "etat_cblsansprix")?.FirstOrDefault()?.paramstringvalue ??"cblsansprix_entete";
                mycalcul.mynameetatccommande = listdefaultconfig.Where(x => x.paramstringname == "etat_ccommande")?.FirstOrDefault()?.paramstringvalue ?? "ccommande_entete";
                mycalcul.mynameetatcdevis = listdefaultconfig.Where(x => x.paramstringname == "etat_cdevis")?.FirstOrDefault()?.paramstringvalue ?? "cdevis_entete";
                mycalcul.mynameetatcavoir = listdefaultconfig.Where(x => x.paramstringname == "etat_cavoir")?.FirstOrDefault()?.paramstringvalue ?? "cavoir_entete";
                mycalcul.mynameetatcbr = listdefaultconfig.Where(x => x.paramstringname == "etat_cbr")?.FirstOrDefault()?.paramstringvalue ?? "cbr_entete";
                mycalcul.mynameetatcticket = listdefaultconfig.Where(x => x.paramstringname == "etat_cticket")?.FirstOrDefault()?.paramstringvalue ?? "cticket_entete";
                mycalcul.mynameetatfcommande = listdefaultconfig.Where(x => x.paramstringname == "etat_fcommande")?.FirstOrDefault()?.paramstringvalue ?? "fcommande_entete";
                mycalcul.mynameetatfbl = listdefaultconfig.Where(x => x.paramstringname == "etat_fbl")?.FirstOrDefault()?.paramstringvalue ?? "fbl_entete";
                mycalcul.mynameetatffacture = listdefaultconfig.Where(x => x.paramstringname == "etat_ffacture")?.FirstOrDefault()?.paramstringvalue ?? "ffacture_entete";
                mycalcul.mynameetatfdevis = listdefaultconfig.Where(x => x.paramstringname == "etat_fdevis")?.FirstOrDefault()?.paramstringvalue ?? "fdevis_entete";
                mycalcul.mynameetatfavoir = listdefaultconfig.Where(x => x.paramstringname == "etat_favoir")?.FirstOrDefault()?.paramstringvalue ?? "favoir_entete";
                mycalcul.mynameetatfbr = listdefaultconfig.Where(x => x.paramstringname == "etat_fbr")?.FirstOrDefault()?.paramstringvalue ?? "fbr_entete";
                // Last of the report names. Every mycalcul name here is set only if no earlier
                // line threw.
                mycalcul.mynameetatbonsortie = listdefaultconfig.Where(x => x.paramstringname == "etat_bonsortie")?.FirstOrDefault()?.paramstringvalue ?? "bonsortie_entete";
                ispromotion = Getrowconfigvalue("ispromotion", 2, false);
                // These barcode settings pass no fallback, so a missing row yields whatever
                // Getrowconfigvalue returns by default.
                mybarcodesolde = Getrowconfigvalue("barcodesolde");
                mybarcodemodele1 = Getrowconfigvalue("barcodemodele");
                mybarcodeprinter = Getrowconfigvalue("barcodeprinter");
                printderniervente = Getrowconfigvalue("printderniervente",2,false);
                modecomposition = Getrowconfigvalue("modecomposition", 1, 0);
                modemultitarif= Getrowconfigvalue("modemultitarif", 1, 0);
                istarifbyqte = Getrowconfigvalue("istarifbyqte", 2, false);
                ischiffrage = Getrowconfigvalue("ischiffrage", 2, false);
                notacceptprixachat0 = Getrowconfigvalue("notacceptprixachat0", 2, false);
                saisiegridrow = Getrowconfigvalue("saisiegridrow", 2, false);
                modeproduction = Getrowconfigvalue("modeproduction", 1, 0);
                modegroupecfacture = Getrowconfigvalue("modegroupecfacture", 1, 0);
                modestock = Getrowconfigvalue("modestock", 1, 0);
                modeprintreglement = Getrowconfigvalue("modeprintreglement", 1, 0);
                // Read inline through paramintname instead of Getrowconfigvalue, unlike the
                // neighbouring mode settings.
                modeupdateproduit = listdefaultconfig.Where(x => x.paramintname == "modeupdateproduit")?.FirstOrDefault()?.paramintvalue ?? 0;
                modeupdateimport = Getrowconfigvalue("modeupdateimport", 1, 0);
                modeprintticket = Getrowconfigvalue("modeprintticket", 1, 0);
                moderegroupeqte = Getrowconfigvalue("moderegroupeqte", 1, 0);
                modereleve = Getrowconfigvalue("modereleve", 1, 0);
                tarifreleveid = Getrowconfigvalue("tarifreleveid", 1, 0);
                modebontransfert = Getrowconfigvalue("modebontransfert", 1, 0);
                modeaffichagereassort = Getrowconfigvalue("modeaffichagereassort", 1, 0);
                modeaffichagestockreassort = Getrowconfigvalue("modeaffichagestockreassort", 1, 0);
                // The fallback label is used when the configuration has no libellegratuite row.
                libellegratuite = Getrowconfigvalue("libellegratuite", 0,"Un article Gratuit");
                siteclientobligatoire = Getrowconfigvalue("siteclientobligatoire", 2, false);
                modetransfertticket = Getrowconfigvalue("modetransfertticket", 1, 0);
                modeupdatefrsproduit = Getrowconfigvalue("modeupdatefrsproduit", 1, 0);
                modeprixsolde = Getrowconfigvalue("modeprixsolde", 1, 0);
                modesynthesevente = Getrowconfigvalue("modesynthesevente", 1, 0);
                // Two of the few mode-style integers with non-zero fallbacks: 5 for maxonglet and
                // 30 for maxjourecheance.
                maxonglet = Getrowconfigvalue("maxonglet", 1, 5);
                maxjourecheance = Getrowconfigvalue("maxjourecheance", 1, 30);
                modewebid = Getrowconfigvalue("modewebid", 1, 0);
                // These two come from the mystation object rather than the configuration list, so
                // mystation must be loaded before the call.
                UrlApi = mystation.urlapilbtprint;
                Apiprintservicename = mystation.apilbtprint;
                site1id = Getrowconfigvalue("site1id", 1, 0);
                site2id = Getrowconfigvalue("site2id", 1, 0);
                site3id = Getrowconfigvalue("site3id", 1, 0);
                // Uses kind 3 with an integer literal of 3 as the fallback. seuilstockweb below
                // uses the same pair.
                minstockweb = Getrowconfigvalue("minstockweb", 3, 3);
                UrlwebApi = Getrowconfigvalue("UrlwebApi", 0,"");
                Showlastprod = Getrowconfigvalue("Showlastprod", 2, false);
                modesaisiedeclinaison = Getrowconfigvalue("modesaisiedeclinaison", 1, 0);
                modeaffichedetdocument = Getrowconfigvalue("modeaffichedetdocument", 1, 0);
                tokenwordpress = Getrowconfigvalue("tokenwordpress", 0,"");
                wordpressapi = Getrowconfigvalue("wordpressapi", 0,"");
                FolderImageWeb = Getrowconfigvalue("FolderImageWeb", 0,"");
                isstockwebbyvariation = Getrowconfigvalue("isstockwebbyvariation", 2, false);
                ignorecfacture = Getrowconfigvalue("ignorecfacture", 2, false);
                isbaseexport = Getrowconfigvalue("isbaseexport", 2, false);
                seuilstockweb = Getrowconfigvalue("seuilstockweb", 3, 3);
                // Falls back to activity id 1 rather than 0.
                activiteid = Getrowconfigvalue("activiteid", 1, 1);
                isstockbybobine = Getrowconfigvalue("isstockbybobine",2,false);
                remiseinficheproduit = Getrowconfigvalue("remiseinficheproduit", 2, false);
                modefacturationjournalier = Getrowconfigvalue("modefacturationjournalier", 1, 0);
                usestockdepart= Getrowconfigvalue("usestockdepart", 2, false);
                modedernierprixfrs=Getrowconfigvalue("modedernierprixfrs", 1, 0);
                // The fallback is the decimal zero 0M, matching kind 3.
                valeurarrondisolde = Getrowconfigvalue("valeurarrondisolde", 3, 0M);
                autoriserupdatedbcompta = Getrowconfigvalue("autoriserupdatedbcompta", 2, false);
                isintervention = Getrowconfigvalue("isintervention", 2, false);
                controlprixvente = Getrowconfigvalue("controlprixvente", 2, false);
                hidebarcodeinventaire= Getrowconfigvalue("hidebarcodeinventaire", 2, false);
                showstatusdocid = Getrowconfigvalue("showstatusdocid", 1, 0);
                langueid = Getrowconfigvalue("langueid", 1, 0);
                modeprinttraite = Getrowconfigvalue("modeprinttraite", 1, 0);
                // Falls back to 1, while most other mode settings fall back to 0.
                modewebApi = Getrowconfigvalue("modewebApi", 1, 1);
                // The API and mail settings in this block pass no fallback, so a missing row
                // yields Getrowconfigvalue's default.
                apihost = Getrowconfigvalue("apihost");
                apikey = Getrowconfigvalue("apikey");
                apiimages = Getrowconfigvalue("apiimages");
                apidomain = Getrowconfigvalue("apidomain");
                apiversion = Getrowconfigvalue("apiversion");
                modeperiodereleve = Getrowconfigvalue("modeperiodereleve",1,0);
                modeprintcertificatgarantie = Getrowconfigvalue("modeprintcertificatgarantie",1,0);
                mailinterventionto = Getrowconfigvalue("mailinterventionto");
                calcultempdocid = Getrowconfigvalue("calcultempdocid",1,0);
                modechiffrage = Getrowconfigvalue("modechiffrage", 1, 0);
                mailadminto = Getrowconfigvalue("mailadminto");
                menubackground = Getrowconfigvalue("menubackground");
                apismskey = Getrowconfigvalue("apismskey");
                apismssenderid = Getrowconfigvalue("apismssenderid");
                modetransformation = Getrowconfigvalue("modetransformation", 1, 0);
                modeimageproduit = Getrowconfigvalue("modeimageproduit", 1, 0);
                // Pricing inputs with kind 3 and numeric fallbacks. For example, with no rows,
                // tvapct is 19, coutkwh 0.35, tauxhoraire 10 and margepct 20.
                tvapct = Getrowconfigvalue("tvapct",3, 19);
                coutkwh = Getrowconfigvalue("coutkwh",3, 0.35M);
                tauxhoraire = Getrowconfigvalue("tauxhoraire",3, 10M);
                margepct = Getrowconfigvalue("margepct",3, 20M);
                fraisgenerauxpct = Getrowconfigvalue("fraisgenerauxpct",3,5M);
                risquepct= Getrowconfigvalue("risquepct", 3, 5M);
                pertefdmpct = Getrowconfigvalue("pertefdmpct", 3, 10M);
                perteresinepct = Getrowconfigvalue("perteresinepct", 3, 15M);
                // The material prices and nozzle rate fall back to 0 when no row exists.
                prixfdm = Getrowconfigvalue("prixfdm", 3, 0);
                prixresine = Getrowconfigvalue("prixresine", 3, 0);
                prixtankml = Getrowconfigvalue("prixtankml", 3, 0);
                prixbuildtakh = Getrowconfigvalue("prixbuildtakh", 3, 0);
                FDM_BuseParHeure = Getrowconfigvalue("FDM_BuseParHeure", 3, 0);
                // Queries the database for the back links of the current user, so CurrentUser must
                // be set beforehand. The list replaces any previous Currentlinks.
                Currentlinks = mycontext.userbacklinks.Where(x => x.userid == CurrentUser.userid).ToList();
                // Runs last, so the current user's rights are filled only when every earlier
                // assignment succeeded without throwing.
                remplircurrentdroit(CurrentUserdroit);

            }
            catch (Exception)
            {
            }
              
        }
    }
}
