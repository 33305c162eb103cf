/*
 * Builds report data sources for transfer, exit, entry and transformation documents and passes
 * each one to ShowReport, together with a report definition looked up by its libelle in
 * masterreports. Each method reads the header and detail rows through the shared mycontext and
 * wraps them in ObservableCollections on a MyMasterObjectSource, usually with site rows and
 * mydbinit.mysociete. It then picks the report name, often switched by sansprix. PrintMybonsortie
 * and PrintMybonentree first replace mycontext with a new departmentContext, and later calls from
 * any method use that replacement. Exceptions are caught and only their message is shown, and a
 * missing report row means nothing is displayed.
 */
using System;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    public static partial class mycalcul
    {
        /// <summary>
        /// Prints the ticket layout of one transfer. Only bontransfertid, siteid and
        /// siterecepteurid are read from mybs, and the header and lines are reloaded from the
        /// database, so unsaved changes on mybs are not printed.
        /// </summary>
        public static void PrintMybontransfertticket(bontransfert mybs)
        {
            try
            {
                // AsNoTracking keeps these read-only rows out of the context's change tracker.
                // FirstOrDefault yields null when the id has no row, and that null is still added
                // to the collection below.
                var myfirstbt = bontransfert.GetbontransfertInfo(mycontext.bontransferts.AsNoTracking().Where(x => x.bontransfertid == mybs.bontransfertid)).FirstOrDefault();
                // Lines are sorted by ascending detbontransfertid before wrapping, which fixes the
                // row order the report receives.
                var mydet = new ObservableCollection<detbontransfert>(detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.bontransfertid == mybs.bontransfertid), null).OrderBy(x => x.detbontransfertid));
                ObservableCollection<bontransfert> mybt = new ObservableCollection<bontransfert>();
                mybt.Add(myfirstbt);
                // sites holds the row matching siteid and site2s the row matching siterecepteurid.
                // Each is a one-element collection when the id exists and empty otherwise.
                MyMasterObjectSource mynewmaster = new MyMasterObjectSource
                {
                    bontransferts = mybt,
                    detbontransferts = mydet,
                    sites = new ObservableCollection<site>(mycontext.sites.Where(x => x.siteid == mybs.siteid)),
                    site2s = new ObservableCollection<site>(mycontext.sites.Where(x => x.siteid == mybs.siterecepteurid)),
                    mysociete = mydbinit.mysociete
                };

                // The report definition is found by exact libelle match. If no row matches, the
                // method returns without showing or reporting anything.
                var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "bontransfert_ticket").FirstOrDefault() ;
                if (myetat != null) ShowReport(mynewmaster, myetat);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints a grouped transfer from rows the caller already built, so no transfer rows are
        /// queried here. numero, vehicule and chauffeur go into paramstring, paramstring2 and
        /// paramstring3, and dateprint goes into paramdate.
        /// </summary>
        public static void PrintMygroupetransfert(ObservableCollection<detbontransfertsview> lsbt, int siteid1, int siteid2, DateTime dateprint, string numero = "",string vehicule = "", string chauffeur = "", bool sansprix=true)
        {
            try
            {
                MyMasterObjectSource mynewmaster = new MyMasterObjectSource
                {
                    detbontransfertsviews = lsbt,
                    paramdate = dateprint,
                    paramstring = numero,
                    paramstring2 = vehicule,
                    paramstring3 = chauffeur,
                    sites = new ObservableCollection<site>(mycontext.sites.Where(x => x.siteid == siteid1)),
                    site2s = new ObservableCollection<site>(mycontext.sites.Where(x => x.siteid == siteid2)),
                    mysociete = mydbinit.mysociete
                };
                // When sansprix is true, bontransfert_groupe is used; when it is false,
                // bontransfert_groupe2 is used. There is no fallback between the two names.
                if (sansprix)
                {
                    var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "bontransfert_groupe").FirstOrDefault();
                    if (myetat != null) ShowReport(mynewmaster, myetat);
                }
                else
                {
                    var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "bontransfert_groupe2").FirstOrDefault();
                    if (myetat != null) ShowReport(mynewmaster, myetat);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Loads data the same way as the ticket print, but can merge lines per product before
        /// reporting.
        /// </summary>
        public static void PrintMybontransfert(bontransfert mybs, bool sansprix = true)
        {
            try
            {
                var myfirstbt = bontransfert.GetbontransfertInfo(mycontext.bontransferts.AsNoTracking().Where(x => x.bontransfertid == mybs.bontransfertid)).FirstOrDefault();
                ObservableCollection<detbontransfert> mydet = new ObservableCollection<detbontransfert>();
                var mydet2 = new ObservableCollection<detbontransfert>(detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.bontransfertid == mybs.bontransfertid), null).OrderBy(x => x.detbontransfertid));
                // When Istaillecouleur is set, lines are merged by produitid and remise. Example:
                // two lines for produit 5 with remise 0, qte 2 and qte 3, become one line with qte
                // 5 and summed totals and tax amounts, while tva, ht, ttc, taxe1 and taxe2 are
                // taken from the first line. The merged line's dtcts holds the original lines of
                // that pair whose produit2id is set, ordered by produit2.ordree.
                if (mydbinit.Istaillecouleur)
                {
                    mydet = new ObservableCollection<detbontransfert>(mydet2.GroupBy(v => new { v.produitid, v.remise }).Select(x => new detbontransfert { produitid = x.Key.produitid, produit = x.Select(j => j.produit).FirstOrDefault(), qte = x.Sum(j => j.qte), totalht = x.Sum(j => j.totalht), totalhtnet = x.Sum(j => j.totalhtnet), tva = x.Select(j => j.tva).FirstOrDefault(), ht = x.Select(j => j.ht).FirstOrDefault(), ttc = x.Select(j => j.ttc).FirstOrDefault(), taxe1 = x.Select(j => j.taxe1).FirstOrDefault(), taxe2 = x.Select(j => j.taxe2).FirstOrDefault(), remise = x.Key.remise, vtva = x.Sum(j => j.vtva), vtaxe1 = x.Sum(j => j.vtaxe1), vtaxe2 = x.Sum(j => j.vtaxe2), vtaxe3 = x.Sum(j => j.vtaxe3), vtaxe4 = x.Sum(j => j.vtaxe4), totalttc = x.Sum(j => j.totalttc), totalttcnet = x.Sum(j => j.totalttcnet), dtcts = new ObservableCollection<detbontransfert>(mydet2.Where(vv=>vv.produitid==x.Key.produitid && vv.remise== x.Key.remise && vv.produit2id!=null).OrderBy(cc=>cc.produit2.ordree)) }));
                }
                else
                {
                    // Otherwise the sorted lines are passed on unchanged.
                    mydet = mydet2;
                }
                ObservableCollection<bontransfert> mybt = new ObservableCollection<bontransfert>();
                mybt.Add(myfirstbt);
                MyMasterObjectSource mynewmaster = new MyMasterObjectSource
                {
                    bontransferts = mybt,
                    detbontransferts = mydet,
                    sites = new ObservableCollection<site>(mycontext.sites.Where(x => x.siteid == mybs.siteid)),
                    site2s = new ObservableCollection<site>(mycontext.sites.Where(x => x.siteid == mybs.siterecepteurid)),
                    mysociete = mydbinit.mysociete,

                };
                // When sansprix is true, bontransfert_entete is used; when it is false,
                // bontransfert_entete2 is used.
                if (sansprix)
                {
                    var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "bontransfert_entete").FirstOrDefault();
                    if (myetat != null) ShowReport(mynewmaster, myetat);
                }
                else
                {
                    var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "bontransfert_entete2").FirstOrDefault();
                    if (myetat != null) ShowReport(mynewmaster, myetat);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prints an exit document. libelle only matters when sansprix is false.
        /// </summary>
        public static void PrintMybonsortie(bonsortie mybs, bool sansprix=true,string libelle="")
        {
            try
            {
                // The shared mycontext is replaced by a new departmentContext, so the reads below
                // run on a context with no previously tracked entities. The replacement stays in
                // place for every later call in this class.
                mycontext = new departmentContext();
                var myfirstbt = GetbonsortieInfoToPrint( mybs);
                var mydet = new ObservableCollection<detbonsortie>(detbonsortie.GetProduitInfo(mycontext.detbonsorties.Where(x => x.bonsortieid == mybs.bonsortieid)).OrderBy(x => x.bonsortieid).ToList());
                ObservableCollection<bonsortie> mybt = new ObservableCollection<bonsortie>();
                mybt.Add( myfirstbt);
                MyMasterObjectSource mynewmaster = new MyMasterObjectSource
                {
                    bonsorties = mybt,
                    detbonsorties = mydet,
                };
                // This step runs only for an exit linked to a ccommande: its number goes into
                // paramstring3 and its date into paramdate. Otherwise both keep their default
                // values.
                if (myfirstbt.ccommandeid!=null)
                {
                    var myccomm = mycontext.ccommandes.AsNoTracking().FirstOrDefault(x => x.ccommandeid == myfirstbt.ccommandeid);
                    mynewmaster.paramstring3 = myccomm.ccommandenumero.ToString();
                    mynewmaster.paramdate = myccomm.ccommandedate;
                }
                mynewmaster.mysociete = mydbinit.mysociete;
                if (sansprix)
                {
                    // With sansprix true, only bonsortie_entete2 is tried and libelle is ignored.
                    var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "bonsortie_entete2").FirstOrDefault();
                    if (myetat != null) ShowReport(mynewmaster, myetat);
                }
                else
                {
                    // The lookup tries the caller's libelle first, or bonsortie_entete when
                    // libelle is null or empty. If that name has no report row, bonsortie_entete
                    // is tried. Example: libelle "custom" with no matching row prints with
                    // bonsortie_entete.
                    string libelleetat = libelle;
                    if (string.IsNullOrEmpty(libelleetat)) libelleetat = "bonsortie_entete";
                    var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == libelleetat).FirstOrDefault();
                    if (myetat != null)  ShowReport(mynewmaster, myetat);
                    else
                    {
                        myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "bonsortie_entete").FirstOrDefault();
                        if (myetat != null) ShowReport(mynewmaster, myetat);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                
            }
        }
        /// <summary>
        /// The given object is passed on without reloading, and no company or site data is attached
        /// to the source.
        /// </summary>
        public static void Printtransformation(bontransformation mybs)
        {
            try
            {
                MyMasterObjectSource mynewmaster = new MyMasterObjectSource
                {
                    bontransformations = new ObservableCollection<bontransformation> { mybs },

                };
                var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "transformation_entete").FirstOrDefault();
                if (myetat != null) ShowReport(mynewmaster, myetat);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }
        public static void PrintMybonentree(bonentree mybs)
        {
            try
            {
                // As in PrintMybonsortie, the shared context is replaced before reading, and the
                // new context stays for later calls.
                mycontext = new departmentContext();
                var myfirstbt = GetbonentreeInfoToPrint(mybs);
                var mydet = new ObservableCollection<detbonentree>(detbonentree.GetProduitInfo(mycontext.detbonentrees.Where(x => x.bonentreeid == mybs.bonentreeid)).OrderBy(x => x.bonentreeid).ToList());
                ObservableCollection<bonentree> mybt = new ObservableCollection<bonentree>();
                mybt.Add(myfirstbt);
                MyMasterObjectSource mynewmaster = new MyMasterObjectSource
                {
                    bonentrees = mybt,
                    detbonentrees = mydet,

                };
                mynewmaster.mysociete = mydbinit.mysociete;
                // Only the bonentree_entete name is looked up, with no fallback.
                var myetat = mycontext.masterreports.AsNoTracking().Where(x => x.libelle == "bonentree_entete").FirstOrDefault();
                if (myetat != null) ShowReport(mynewmaster, myetat);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
