/*
 * Holds process-wide application settings as static properties of mydbinit and reads named
 * parameter values from in-memory config lists. GetListMasterview loads, through a
 * departmentContext, the saved views that the current user may use for a class name, and keeps
 * them in the MyMasterview dictionary so later calls for the same name skip the database.
 * Getrowcaisseconfig, Getrowretailconfig and Getrowconfigvalue turn a parameter's stored string
 * into a string, int, bool or decimal chosen by typeid 0 to 3. The caisse and retail readers also
 * record each requested parameter, with its caption and default, in a second list. Isconnect is
 * the only setting that reports changes, through the static PropertyChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    public static partial class mydbinit
    {
        /// <summary>
        /// Returns the cached list itself, not a copy, so a caller that adds, removes or edits
        /// entries changes what later calls get for the same class name. Any exception, including
        /// one thrown by the database queries, is shown in a message box, and the method then
        /// returns null.
        /// </summary>
        public static List<masterview> GetListMasterview(string classname, departmentContext ctx)
        {
            try
            {
                // The cache dictionary is created on the first call, so callers never need to set
                // it up first.
                if (MyMasterview == null)
                {
                    MyMasterview = new Dictionary<string, List<masterview>>();
                }
                // An entry holding an empty list does not count as cached. For a class name with
                // no views, the query therefore runs again on every call.
                if (MyMasterview.ContainsKey(classname))
                {
                    if (MyMasterview[classname].Count > 0)
                    {
                        return MyMasterview[classname];
                    }
                }
                // Without a supplied context, a new one is created and used only for the queries
                // in this call.
                if (ctx == null)
                {
                    ctx = new departmentContext();
                }
                // This query stays deferred. It is executed twice, by the ToList below and by the
                // FirstOrDefault further down, and each run is a separate database round trip.
                var usersmasterview = ctx.masterviewusers.AsNoTracking().Where(x => x.classename == classname && x.userid == userid);
                // The IDs are materialised in memory so the next query can use them in a Contains
                // filter.
                var userdistmasterview = usersmasterview.Select(x => x.masterviewid).ToList();

                // Includes standard and public views plus those linked to this user, whoever
                // created them. Read once, so the user's default flag set below stays on the
                // cached views.
                var masterviews = ctx.masterviews.AsNoTracking().Where(x => x.classename == classname && (x.standard || x.ispublic || userdistmasterview.Contains(x.masterviewid))).ToList();
                // Only one link flagged isdefault is used. If several of this user's links for the
                // class carry the flag, the database's unordered first match wins.
                var userdefault = usersmasterview.Where(x => x.isdefault).FirstOrDefault();
                if (userdefault != null)
                {
                    // The views were read with AsNoTracking, so setting isdefault changes only the
                    // in-memory object, and nothing here saves it back.
                    var defaultmasterview = masterviews.Where(x => x.masterviewid == userdefault.masterviewid).FirstOrDefault();
                    defaultmasterview.isdefault = true;
                }
                if (masterviews != null)
                {
                    // The add branch is taken on a first load. The replace branch is taken when an
                    // empty list for this class name was cached earlier.
                    if (!MyMasterview.ContainsKey(classname))
                    {
                        MyMasterview.Add(classname, masterviews.ToList());
                    }
                    else
                    {
                        MyMasterview[classname] = masterviews.ToList();
                    }
                    return MyMasterview[classname];
                }
                return null;
            }
            catch (Exception ex)
            {
                // DevExpress message box showing only the exception text. The caller sees just the
                // null result.
                DXMessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Plain static settings shared by the whole process. Each one starts at its type's default
        /// (false, 0 or null) unless an initializer below sets another value. Nothing in this code
        /// saves them.
        /// </summary>
        public static long clientid { get; set; }
        public static int modewebid { get; set; }
        public static bool isupperlibelle { get; set; }
        public static bool controledupliquelibelle { get; set; }
        public static string mydebutCodefrs { get; set; }
        /// <summary>
        /// This one starts as true, unlike the other bool settings.
        /// </summary>
        public static bool lookup_with_search { get; set; } = true;
        public static bool prixarrondi { get; set; }
        public static bool prixrevientttc { get; set; }
        public static int modemarge { get; set; }
        public static int modeupdateproduit { get; set; }
        public static int modeupdatefrsproduit { get; set; }
        public static int modeupdateimport { get; set; }
        public static bool isventeavecfrais { get; set; }
        public static bool prixventefixe { get; set; }
        public static bool usecodeclient { get; set; }
        public static bool usecodecommercial { get; set; }
        public static bool codeclientaleatoire { get; set; }
        public static bool siteclientobligatoire { get; set; }
        public static bool etapefabricationstatique { get; set; }
        public static bool ShowQtereel { get; set; }
        public static bool ShowQteunitaire { get; set; }
        public static bool Showcoutttc { get; set; }
        public static bool useunitevente { get; set; }
        public static bool usetarifunitevente { get; set; }
        public static bool cmdprodobligatoire { get; set; }
        public static bool isproductionmelange { get; set; }
        public static bool isroot { get; set; }
        public static bool isnotebl { get; set; }
        public static bool IScontrolretenue { get; set; }
        public static bool ISchequier { get; set; }
        public static bool ISPrintcfactgroupe { get; set; }
        public static bool ISPrintarabe { get; set; }
        public static int reculcbl { get; set; }
        public static int modeprint { get; set; }
        public static int modeprixsolde { get; set; }
        public static int modeprinttraite { get; set; }
        public static int modearchivebl { get; set; }
        public static int modesynthesevente { get; set; }
        public static int modechiffrage { get; set; }
        public static int modetransformation { get; set; }
        public static int modegroupebl { get; set; }
        public static int modegroupecfacture { get; set; }
        public static int modestock { get; set; }
        public static bool cfacturefictif { get; set; }
        public static int modecout { get; set; }
        public static int modeemballage { get; set; }
        public static bool lotprodobligatoire { get; set; }
        public static bool showstock { get; set; }
        public static bool showstockinart { get; set; }
        public static bool showmarge { get; set; }
        public static bool ischiffrage { get; set; }
        public static bool usestockdepart { get; set; }
        public static bool showimporttk { get; set; }
        public static bool showstockglobal { get; set; }
        public static bool acceptprix0 { get; set; }
        public static bool notacceptprixachat0 { get; set; }
        public static bool saisiegridrow { get; set; }
        public static bool composantprodrepetitif { get; set; }
        public static bool lotprodauto { get; set; }
        public static bool lotachatobligatoire { get; set; }
        public static bool lotventeobligatoire { get; set; }
        public static bool controlprixvente { get; set; }
        public static bool isplanningcbl { get; set; }
        public static bool Showlastprod { get; set; }
        public static bool showref { get; set; }
        public static bool showrsbl { get; set; }
        public static bool showfrs { get; set; }
        public static bool showdocnumero { get; set; }
        public static bool ShowSummarystandard { get; set; }
        public static bool Showpopup { get; set; }
        public static bool Showsuspension { get; set; }
        public static bool showsite { get; set; }
        public static bool showsitevente { get; set; }
        public static bool printderniervente { get; set; }
        public static bool transfertprixvente { get; set; }
        public static int modeprintremise { get; set; }
        public static int modeprintreglement { get; set; }
        public static int modeprintcertificatgarantie { get; set; }
        public static int modecomposition { get; set; }
        public static int modemultitarif { get; set; }
        public static int modetransfertticket { get; set; }
        public static int tarifreleveid { get; set; }
        public static bool selectbarcode { get; set; }
        public static bool useproductbysite { get; set; }
        public static int typefactureid { get; set; }
        public static int typeimpressionid { get; set; }
        public static int typecommandeid { get; set; }
        public static int typecommande2id { get; set; }
        public static int reculfichesuiveuse { get; set; }
        public static int maxdetailwidh { get; set; }
        public static int maxdetailwidh2 { get; set; }
        public static int heightrow2 { get; set; }
        public static decimal valeurarrondisolde { get; set; }
        public static decimal maxcbl { get; set; }
        public static decimal mincfacture { get; set; }
        public static decimal maxcfacture { get; set; }
        /// <summary>
        /// Starts at 1 rather than 0.
        /// </summary>
        public static decimal minstockweb { get; set; } = 1;
        public static int modeformatlotprod { get; set; }
        public static string libellefichesuiveuse { get; set; }
        public static string libellegratuite { get; set; }
        public static bool importachatauto { get; set; }
        public static bool transfertreglementauto { get; set; }
        public static bool isregroupeqte { get; set; }
        public static bool ismultitarif { get; set; }
        public static bool istarifbyqte { get; set; }
        public static bool ismultisite { get; set; }
        public static bool sequencefacturebysite { get; set; }
        public static bool isdernierprixclt { get; set; }
        public static int modedernierprixfrs { get; set; }
        public static bool isprintblafterreglement { get; set; }
        public static bool issaveprint { get; set; }
        public static bool ignoreticket { get; set; }
        public static bool ignorecfacture { get; set; }
        public static bool isdbcompta { get; set; }
        /// <summary>
        /// Starts as true.
        /// </summary>
        public static bool autoriserupdatedbcompta { get; set; } = true;
        public static bool isproduction { get; set; }
        public static bool mpgroupebynomchimique { get; set; }
        public static bool isjournalnegatif { get; set; }
        public static bool ispromotion { get; set; }
        public static bool issoldepromo { get; set; }
        public static bool isbaseimport { get; set; }
        public static bool isbaseexport { get; set; }
        public static bool hidebarcodeinventaire { get; set; }
        public static bool isstockbybobine { get; set; }
        public static bool isintervention { get; set; }
        public static bool remisebyinterval { get; set; }
        public static bool remiseinficheproduit { get; set; }
        public static bool isdateoperation { get; set; }
        public static List<statusfacture> statusfactures { get; set; }
        public static bool showartparfrs { get; set; }
        public static int modestockdn { get; set; }
        public static int modestockmin { get; set; }
        public static List<userbacklink> Currentlinks { get; set; }



        /// <summary>
        /// The DefaultValue attribute only describes the default to designers and serializers. The
        /// initializer is what actually sets the value to 3 at startup.
        /// </summary>
        [DefaultValue(3)]
        public static int Nombrechiffresdecimal { get; set; } = 3;
        public static int Modecalculemarge { get; set; }
        public static int modeproduction { get; set; }
        public static string bonusdescription { get; set; }
        public static string baseimport { get; set; }
        public static string portimport { get; set; }
        public static string ipimport { get; set; }
        public static string lookprod_searchcolumns { get; set; }
        public static int doccreglementid { get; set; }
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged,
        /// so listeners can receive repeated notifications with the same state.
        /// </summary>
        public static bool Isconnect
        {
            get
            {
                return _Isconnect;
            }
            set
            {
                _Isconnect = value;
                RaisePropertyChanged("Isconnect");
            }
        }
        public static event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static counterpart of the INotifyPropertyChanged pattern. There is no instance, so the
        /// sender passed to handlers is null.
        /// </summary>
        private static void RaisePropertyChanged(string fieldName)
        {
            // The check keeps a set with no subscribed handler from throwing
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(null, new PropertyChangedEventArgs(fieldName));
            }
        }
        /// <summary>
        /// Returns the whole first row whose paramname matches, or null if none matches. Null is
        /// also returned for any exception, such as Where throwing ArgumentNullException when
        /// mydefaultconfigs is null.
        /// </summary>
        public static defaultconfig Getrowconfig(string paramname)
        {
            try
            {
                return mydefaultconfigs.Where(x => x.paramname == paramname).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// typeid selects the result type: 0 string, 1 int, 2 bool, 3 decimal. A non-null value
        /// stored in initcaisseconfigs takes precedence. A row whose value is null yields the
        /// type's zero even when defaultvalue was given. With no row, defaultvalue is returned, or
        /// the type's zero when it is null. For a typeid outside 0 to 3, the supplied defaultvalue
        /// comes back unchanged.
        /// </summary>
        public static dynamic Getrowcaisseconfig(string paramname, int typeid, dynamic defaultvalue = null, string caption = "",int ordreaffichage=0)
        {
            try
            {
                dynamic mydefaultvalue = defaultvalue;
                // For example, typeid 2 with no defaultvalue starts from false. The literals here
                // are boxed into the dynamic as string, int, bool and decimal respectively.
                if (defaultvalue == null)
                {
                    switch (typeid)
                    {
                        case 0:
                            mydefaultvalue = "";
                            break;
                        case 1:
                            mydefaultvalue = 0;
                            break;
                        case 2:
                            mydefaultvalue = false;
                            break;
                        case 3:
                            mydefaultvalue = 0m;
                            break;
                    }
                }
                // Matching is by libelle only, exact and case-sensitive, and the first match is
                // taken.
                var mydata = initcaisseconfigs.Where(x => x.libelle == paramname).FirstOrDefault();

                if (mydata != null)
                {
                    // For example, with defaultvalue true, typeid 2 and a stored null, the result
                    // is false, not true.
                    if (mydata.value == null)
                    {
                        switch (typeid)
                        {
                            case 0:
                                mydefaultvalue = "";
                                break;
                            case 1:
                                mydefaultvalue = 0;
                                break;
                            case 2:
                                mydefaultvalue = false;
                                break;
                            case 3:
                                mydefaultvalue = 0m;
                                break;
                        }
                    }
                    else
                    {
                        // The Parse calls use the current culture. A decimal such as "1.5" can
                        // therefore fail under a comma-separator culture, and that failure falls
                        // to the catch block.
                        switch (typeid)
                        {
                            case 0:
                                mydefaultvalue = mydata.value;
                                break;
                            case 1:
                                mydefaultvalue = int.Parse(mydata.value);
                                break;
                            case 2:
                                mydefaultvalue = bool.Parse(mydata.value);
                                break;
                            case 3:
                                mydefaultvalue = decimal.Parse(mydata.value);
                                break;
                        }
                    }
                }
                // A parameter is recorded in defaultcaisseconfigs only on its first request. Later
                // calls with a different caption, order or default do not update the entry already
                // there.
                var data = defaultcaisseconfigs.Where(x => x.libelle == paramname).FirstOrDefault();
                if (data == null)
                {
                    // The value is kept as text. Booleans become "True" or "False", which
                    // bool.Parse reads back, and decimals use the current culture, as
                    // decimal.Parse does.
                    dynamic mydefaultvalue2 = Convert.ToString(mydefaultvalue);
                    // Without a caption, the parameter name is shown. typeid is recorded both as
                    // the value type and as the display type.
                    defaultcaisseconfigs.Add(new caisseconfig
                    {
                        libelle = paramname,
                        caption = caption == "" ? paramname : caption,
                        ordreaffichage = ordreaffichage,
                        value = mydefaultvalue2,
                        typevalueid = typeid,
                        typeaffichage = typeid,
                    });
                }
                // Returns the stored value when one was read, otherwise the default worked out
                // above.
                return mydefaultvalue;
            }
            catch (Exception)
            {
                // A failed parse returns the type's zero and ignores defaultvalue. Because the
                // throw happens before the registration step, the parameter is not recorded
                // either. For example, typeid 1, defaultvalue 5 and stored "abc" give 0, with no
                // entry added.
                switch (typeid)
                {
                    case 0:
                        return "";
                    case 1:
                        return 0;
                    case 2:
                        return false;
                    case 3:
                        return 0m;
                }
                return null;
            }
        }
        /// <summary>
        /// Same rules as Getrowcaisseconfig, but reading initretailconfigs and recording into
        /// defaultretailconfigs with a page id and page label. typeid defaults to 0, so a call with
        /// only a name returns a string.
        /// </summary>
        public static dynamic Getrowretailconfig(string paramname, int typeid = 0, dynamic defaultvalue = null, string caption = "",int pageid = 0, string pagelibelle = "", int ordreaffichage = 0)
        {
            try
            {
                dynamic mydefaultvalue = defaultvalue;
                if (defaultvalue == null)
                {
                    switch (typeid)
                    {
                        case 0:
                            mydefaultvalue = "";
                            break;
                        case 1:
                            mydefaultvalue = 0;
                            break;
                        case 2:
                            mydefaultvalue = false;
                            break;
                        case 3:
                            mydefaultvalue = 0m;
                            break;
                    }
                }
                // First entry whose libelle matches exactly. A stored non-null value overrides any
                // defaultvalue passed in.
                var mydata = initretailconfigs.Where(x => x.libelle == paramname).FirstOrDefault();

                if (mydata != null)
                {
                    // A stored null falls back to the type's zero, not to the caller's
                    // defaultvalue.
                    if (mydata.value == null)
                    {
                        switch (typeid)
                        {
                            case 0:
                                mydefaultvalue = "";
                                break;
                            case 1:
                                mydefaultvalue = 0;
                                break;
                            case 2:
                                mydefaultvalue = false;
                                break;
                            case 3:
                                mydefaultvalue = 0m;
                                break;
                        }
                    }
                    else
                    {
                        // Parsing failures, such as "yes" for typeid 2, jump to the catch block
                        // below.
                        switch (typeid)
                        {
                            case 0:
                                mydefaultvalue = mydata.value;
                                break;
                            case 1:
                                mydefaultvalue = int.Parse(mydata.value);
                                break;
                            case 2:
                                mydefaultvalue = bool.Parse(mydata.value);
                                break;
                            case 3:
                                mydefaultvalue = decimal.Parse(mydata.value);
                                break;
                        }
                    }
                }
                // Recording happens once per libelle. Later calls never change the caption, page
                // or default already kept.
                var data = defaultretailconfigs.Where(x => x.libelle == paramname).FirstOrDefault();
                if (data == null)
                {
                    // The value is converted to text so it fits the same string field the init
                    // list stores.
                    dynamic mydefaultvalue2 = Convert.ToString(mydefaultvalue);
                    defaultretailconfigs.Add(new retailconfig
                    {
                        libelle = paramname,
                        caption= caption == "" ? paramname : caption,
                        pageid = pageid,
                        pagelibelle = pagelibelle,
                        ordreaffichage = ordreaffichage,
                        value = mydefaultvalue2,
                        typevalueid = typeid,
                        typeaffichage = typeid,
                    });
                }
                return mydefaultvalue;
            }
            catch (Exception)
            {
                // Same fallback as the caisse reader: a parse failure gives the type's zero, and
                // the parameter is not recorded.
                switch (typeid)
                {
                    case 0:
                        return "";
                    case 1:
                        return 0;
                    case 2:
                        return false;
                    case 3:
                        return 0m;
                }
                return null;
            }
        }
        /// <summary>
        /// Reads from mydefaultconfigs by paramname and records nothing. With no matching row, the
        /// result is defaultvalue, or null when none was given, with no type-zero fallback. With a
        /// row but a typeid outside 0 to 3, the result is null.
        /// </summary>
        public static dynamic Getrowconfigvalue(string paramname, int typeid = 0, dynamic defaultvalue = null)
        {
            try
            {
                dynamic mydefaultvalue = null;
                var mydata = mydefaultconfigs.Where(x => x.paramname == paramname).FirstOrDefault();
                // For example, typeid 1 with no row and no defaultvalue returns null, not 0.
                // Callers assigning that result to an int then fail at runtime.
                if (mydata == null)
                {
                    if (defaultvalue != null)
                    {
                        mydefaultvalue = defaultvalue;
                    }
                    return mydefaultvalue;
                }
                // A null paramvalue gives null for typeid 0, but for typeid 1 int.Parse(null)
                // throws, and the catch block turns that into 0.
                switch (typeid)
                {
                    case 0:
                        mydefaultvalue = mydata.paramvalue;
                        break;
                    case 1:
                        mydefaultvalue = int.Parse(mydata.paramvalue);
                        break;
                    case 2:
                        mydefaultvalue = bool.Parse(mydata.paramvalue);
                        break;
                    case 3:
                        mydefaultvalue = decimal.Parse(mydata.paramvalue);
                        break;
                }
                return mydefaultvalue;
            }
            catch (Exception)
            {
                // Any exception, whether from parsing or from a null list, yields the type's zero
                // regardless of defaultvalue. For example, typeid 3 with stored "n/a" returns 0m.
                switch (typeid)
                {
                    case 0:
                        return "";
                    case 1:
                        return 0;
                    case 2:
                        return false;
                    case 3:
                        return 0m;
                }
                return null;
            }
        }
    }
}
