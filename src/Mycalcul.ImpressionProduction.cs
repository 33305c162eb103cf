/*
 * Builds the data behind printed documents: bills of materials, stock exit and entry slips, and
 * production tracking sheets. Every method reads through the shared static field mycontext. The
 * three GetXInfoToPrint methods first replace that field with a new departmentContext, while the
 * Print methods and GetstockdlcInfo use whatever context it holds at the time. Each Print method
 * loads a header record and its detail collections into a MyMasterObjectSource, looks up the
 * report definition in masterreports by its libelle, and passes both to ShowReport. Exceptions are
 * caught: the getters return null and the Print methods show the message in a box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core;


namespace Galvalia
{
    public static partial class mycalcul
    {
        #region production 	
		/// <summary>
		/// Returns the nomenclature whose id matches obj.nomenclatureid, with its detail lines
		/// attached and sorted by the named column. A null filed_name forces a sort on pourcentage
		/// ascending and ignores any stort_type that was passed. Any stort_type other than exactly
		/// "Ascending" sorts descending, so "asc" or null sorts descending.
		/// </summary>
		public static nomenclature GetnomenclatureInfoToPrint(nomenclature obj, string filed_name, string stort_type)
        {
            try
            {
                // Replaces the shared context for the whole class. Callers such as
                // PrintMyformulepesage run their later queries against this new instance.
                mycontext = new departmentContext();
                ObservableCollection<nomenclaturedet> mydet = null;

              
                if (filed_name == null)
                {
                    filed_name = "pourcentage";
                    stort_type = "Ascending";
                }

                // The key selector built from the column name serves both sort branches below. An
                // unknown name therefore affects both directions in the same way.
                var mycolTosort = GetDefaultSortExpression<nomenclaturedet>(filed_name);

                GetDefaultSortExpression<nomenclaturedet>(filed_name);

                if (stort_type == "Ascending")
                {
                    // Building the ObservableCollection enumerates the query. The detail lines are
                    // therefore loaded here, before the header query, and that same collection is
                    // then attached to the result.
                    mydet = new ObservableCollection<nomenclaturedet>(nomenclaturedet.GetfichesuivedetInfo(mycontext.nomenclaturedets).Where(x => x.nomenclatureid == obj.nomenclatureid).OrderBy(mycolTosort));
                }
                else
                {
                    mydet = new ObservableCollection<nomenclaturedet>(nomenclaturedet.GetfichesuivedetInfo(mycontext.nomenclaturedets).Where(x => x.nomenclatureid == obj.nomenclatureid).OrderByDescending(mycolTosort));
                }


                // Projects into a new nomenclature instead of returning the loaded entity.
                // uniteproduction is copied from produit.unite, and the id filter is applied after
                // the projection. FirstOrDefault gives null when no header matches.
                return mycontext.nomenclatures.Select(x =>
                      new nomenclature
                      {
                          nomenclatureid = x.nomenclatureid,
                          produitid = x.produitid,
                          produit = x.produit,
                          qte = x.qte,
                          libelle = x.libelle,
                          coutunitaire = x.coutunitaire,
                          couttotal = x.couttotal,
                          NomenclaturedetsItems = mydet,
                          uniteproduction = x.produit.unite.uniteproduction
                      }).Where(x => x.nomenclatureid == obj.nomenclatureid).FirstOrDefault();


            }
            catch (Exception ex)
            {
                // The exception is discarded, so a query failure and a missing header both return
                // null.
                return null;
            }
        }

        #endregion


        #region stock

        /// <summary>
        /// Builds a printable copy of the exit slip that matches obj.bonsortieid. The client is
        /// loaded separately through client.GetclientInfo and attached as clt. The detail lines
        /// come from detbonsortie.GetProduitInfo, filtered on the same slip id, and are loaded
        /// before the header query runs.
        /// </summary>
        public static bonsortie GetbonsortieInfoToPrint(bonsortie obj)
        {
            try
            {
                mycontext = new departmentContext();
                var clt = client.GetclientInfo(mycontext.clients).Where(x => x.clientid == obj.clientid).FirstOrDefault();
                var mydet = new ObservableCollection<detbonsortie>(detbonsortie.GetProduitInfo(mycontext.detbonsorties).Where(x => x.bonsortieid == obj.bonsortieid));

                return mycontext.bonsorties.Select(x =>
                      new bonsortie
                      {
                          bonsortieid = x.bonsortieid,
                          clientid = x.clientid,
                          client = clt,
                          ccommandeid = x.ccommandeid,
                          ccommande = x.ccommande,
                          siteid = x.siteid,
                          site = x.site,
                          bonsortienumero = x.bonsortienumero,
                          bonsortiedate = x.bonsortiedate,
                          numerointerne = x.numerointerne,
                          datecreation = x.datecreation,
                          description = x.description,
                          detbonsorties = mydet,
                          datedebut = x.datedebut,
                          datefin = x.datefin,
                          chauffeur = x.chauffeur,
                          vehicule = x.vehicule,
                          trajet = x.trajet,
                          chauffeurlibelle = x.chauffeurlibelle,
                          vehiculelibelle = x.vehiculelibelle
                      }).Where(x => x.bonsortieid == obj.bonsortieid).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Same pattern as the exit slip, for the entry slip matching obj.bonentreeid. The detail
        /// lines come from detbonentree.GetProduitInfo, and the client comes from the header's own
        /// client navigation.
        /// </summary>
        public static bonentree GetbonentreeInfoToPrint(bonentree obj)
        {
            try
            {
                mycontext = new departmentContext();
                var clt = client.GetclientInfo(mycontext.clients).Where(x => x.clientid == obj.clientid).FirstOrDefault();
                var mydet = new ObservableCollection<detbonentree>(detbonentree.GetProduitInfo(mycontext.detbonentrees).Where(x => x.bonentreeid == obj.bonentreeid));

                return mycontext.bonentrees.Select(x =>
                      new bonentree
                      {
                          bonentreeid = x.bonentreeid,
                          clientid = x.clientid,
                          client = x.client,
                          siteid = x.siteid,
                          site = x.site,
                          bonentreenumero = x.bonentreenumero,
                          bonentreedate = x.bonentreedate,
                          numerointerne = x.numerointerne,
                          datecreation = x.datecreation,
                          description = x.description,
                          detbonentrees = mydet
                      }).Where(x => x.bonentreeid == obj.bonentreeid).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #endregion

        #region production

        public static void PrintMyFicheSuiveuseversion(fichesuiveuseversion fact, string report_name)
        {
        }

        /// <summary>
        /// Prints the cost report for one tracking sheet, using the current mycontext without
        /// creating a new one. Detail lines are ordered by pourcentage descending, so the largest
        /// share is listed first.
        /// </summary>
        public static void PrintMyFicheSuiveuseCout(fichesuiveuse myfiche)
        {
            try
            {

                var fichesuiveuses = new ObservableCollection<fichesuiveuse>(fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid)));
                var fichesuivedets = new ObservableCollection<fichesuiveusedet>(fichesuiveusedet.GetfichesuivedetInfo3(mycontext.fichesuiveusedets.Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid).OrderByDescending(x => x.pourcentage)));

                var data_context = new MyMasterObjectSource();
                data_context.fichesuiveuses = fichesuiveuses;
                data_context.fichesuiveusedets = fichesuivedets;
                // FirstOrDefault yields null when no report row has the label "fichesuiveuseCout",
                // and that null is passed on to ShowReport.
                var myreports = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "fichesuiveuseCout").FirstOrDefault();

                ShowReport(data_context, myreports);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints the full manufacturing file in one report. It gathers the header, detail lines,
        /// company data from mydbinit.mysociete, and personnel ordered by id. It also loads every
        /// manufacturing step of the sheet, across all pages.
        /// </summary>
        public static void PrintMydossierfabrication(fichesuiveuse myfiche)
        {
            try
            {

                var fichesuiveuses = new ObservableCollection<fichesuiveuse>(fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid)));
                var data_context = new MyMasterObjectSource();
                data_context.fichesuiveuses = fichesuiveuses;
                data_context.fichesuiveusedets = new ObservableCollection<fichesuiveusedet>(fichesuiveusedet.GetfichesuivedetInfo3(mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid)));
                data_context.mysociete = mydbinit.mysociete;

                var mypersonneldet = new ObservableCollection<personnelfichesuiveuse>(personnelfichesuiveuse.GetpersonnelfichesuiveuseInfo(mycontext.personnelfichesuiveuses.Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid).OrderBy(x => x.personnelfichesuiveuseid)));
                data_context.personnelfichesuiveuses = mypersonneldet;

                var p = etapesfabrication.GetInfo(mycontext.etapesfabrications.Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid));
                // paramstring takes the observation of the first step printed on page 6. It falls
                // back to "" when page 6 has no step, and stays unset when the sheet has no steps
                // at all. Example: steps on pages 2 and 6 give the observation of the page 6 step.
                if (p.Any())
                    data_context.paramstring = p.Where(x => x.pageimpression == 6).FirstOrDefault() != null ? p.Where(x => x.pageimpression == 6).FirstOrDefault().observation : "";

                // All steps from every page go into one collection here, unlike
                // PrintMydossierfabrication2, which splits them per page.
                data_context.etapesfabrications1 = new ObservableCollection<etapesfabrication>(p); 

                data_context.fichesuiveuses = fichesuiveuses;
                var myreports = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "dossierfabrication").FirstOrDefault();

                ShowReport(data_context, myreports);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints a single page of the manufacturing file. Page 1 loads only the personnel, and any
        /// other page loads only the steps tagged with that pageimpression. When reportname is
        /// null, the data is still queried but no report is shown.
        /// </summary>
        public static void PrintMydossierfabrication2(fichesuiveuse myfiche, int pageimpression, string reportname)
        {
            try
            {

                var fichesuiveuses = new ObservableCollection<fichesuiveuse>(fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid)));
                MyMasterObjectSource data_context = null;
                data_context = new MyMasterObjectSource();
                if (pageimpression == 1)
                {
                    var mypersonneldet = new ObservableCollection<personnelfichesuiveuse>(personnelfichesuiveuse.GetpersonnelfichesuiveuseInfo(mycontext.personnelfichesuiveuses.Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid).OrderBy(x => x.personnelfichesuiveuseid)));
                    data_context.personnelfichesuiveuses = mypersonneldet;
                }
                else
                {
                    // Only steps whose pageimpression equals the requested page are kept.
                    var p = etapesfabrication.GetInfo(mycontext.etapesfabrications.Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid && x.pageimpression == pageimpression));
                    if (p.Any())
                    {
                        // The observation of the first matching step, in query order, becomes
                        // paramstring. If no step matches, paramstring stays unset.
                        data_context.paramstring = p.FirstOrDefault().observation;
                    }

                    // Page 5 splits its steps by typeid 4, 5 and 6 into three collections, and
                    // steps with any other typeid are left out. Example: page 5 steps with typeid
                    // 4, 4 and 6 fill etapesfabrications1 with two steps, leave
                    // etapesfabrications2 empty and put one step in etapesfabrications3.
                    if (pageimpression != 5)
                        data_context.etapesfabrications1 = new ObservableCollection<etapesfabrication>(p);
                    else
                    {
                        data_context.etapesfabrications1 = new ObservableCollection<etapesfabrication>(p.Where(x => x.typeid == 4));
                        data_context.etapesfabrications2 = new ObservableCollection<etapesfabrication>(p.Where(x => x.typeid == 5));
                        data_context.etapesfabrications3 = new ObservableCollection<etapesfabrication>(p.Where(x => x.typeid == 6));
                    }

                }


                if (reportname != null && data_context != null)
                {
                    data_context.fichesuiveuses = fichesuiveuses;
                    var myreports = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == reportname).FirstOrDefault();

                    ShowReport(data_context, myreports);

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints the weighing formula for a tracking sheet. The nomenclature of the first loaded
        /// sheet is passed to GetnomenclatureInfoToPrint with null sort arguments, so its attached
        /// detail lines are sorted by pourcentage ascending.
        /// </summary>
        public static void PrintMyformulepesage(fichesuiveuse myfiche)
        {
            try
            {

                var fichesuiveuses = new ObservableCollection<fichesuiveuse>(fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveuseid == myfiche.fichesuiveuseid)));

                // This call replaces mycontext, so the detail and report queries further down run
                // on the new context.
                var mynomenclatures = mycalcul.GetnomenclatureInfoToPrint(fichesuiveuses.FirstOrDefault().nomenclature, null, null);
                var data_context = new MyMasterObjectSource();

                var nlist = new ObservableCollection<nomenclature>();
                // The report binds to a collection, so the single nomenclature is wrapped in a
                // one-element list.
                nlist.Add(mynomenclatures);

                data_context.fichesuiveuses = fichesuiveuses;

                data_context.nomenclatures = new ObservableCollection<nomenclature>(nlist);
                // Detail lines are queried again here by myfiche.nomenclatureid, without sorting.
                // This list is separate from the sorted list attached to the header.
                data_context.nomenclaturedets = new ObservableCollection<nomenclaturedet>(nomenclaturedet.GetfichesuivedetInfo(mycontext.nomenclaturedets.AsNoTracking().Where(x => x.nomenclatureid == myfiche.nomenclatureid)));
                var myreports = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "formulepesage").FirstOrDefault();

                ShowReport(data_context, myreports);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Returns the stock lots of product prod whose qtestock is strictly positive, so lots at
        /// zero or below are excluded. The query is deferred and runs when the caller enumerates
        /// it. Only errors raised while building it reach this catch, which shows the message and
        /// returns null.
        /// </summary>
        public static IQueryable<stockbylot> GetstockdlcInfo( long prod)
        { try
            {  
            return mycontext.stockbylots.AsNoTracking().Where(x => x.produitid == prod && x.qtestock > 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }
    }
}
