/*
 * Holds the point-of-sale's application-wide settings and session state as static properties of
 * the partial mydbinit class, plus a few helpers that use them. Every caller in the process reads
 * and writes the same values. The helpers open a cash drawer over a serial port, check the current
 * user's right to an action, look up a unit label, show a window modally, and keep the per-class
 * cache MyMasterview. UpdateListMasterview fills that cache for one class name.
 * UpdateDetMasterview and GetDetMasterview can only attach detail rows once the list for that
 * class is in the cache. Most helpers catch every exception and fall back to a default result.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;

namespace Galvalia
{
    public static partial class mydbinit
    {
        /// <summary>
        /// Plain auto-properties like these have no backing field and raise no notification. Being
        /// static, each holds one value shared by the whole process, null or zero until something
        /// assigns it.
        /// </summary>
        public static List<retailconfig> defaultretailconfigs { get; set; }
        public static List<caisseconfig> defaultcaisseconfigs { get; set; }
        /// <summary>
        /// These decimal settings start at 0 until assigned. Nothing in this class computes or
        /// checks their ranges, so any value set here is kept as given.
        /// </summary>
        public static decimal tvapct { get; set; }
        public static decimal coutkwh { get; set; }
        public static decimal tauxhoraire { get; set; }
        public static decimal margepct { get; set; }
        public static decimal fraisgenerauxpct { get; set; }
        public static decimal prixtankml { get; set; }
        public static decimal prixbuildtakh { get; set; }
        public static decimal FDM_BuseParHeure { get; set; }
        public static decimal risquepct { get; set; }
        public static decimal pertefdmpct { get; set; }
        public static decimal prixfdm { get; set; }
        public static decimal prixresine { get; set; }
        public static decimal perteresinepct { get; set; }
        /// <summary>
        /// The setter stores the value in _myportafficheur, then calls RaisePropertyChanged with
        /// the property's own name. The other properties here that have a backing field follow the
        /// same store-then-notify order.
        /// </summary>
        public static string Myportafficheur { get { return _myportafficheur; } set { _myportafficheur = value; RaisePropertyChanged("Myportafficheur"); } }


        public static int Myafficheur_espace { get { return afficheur_espace; } set { afficheur_espace = value; RaisePropertyChanged("Myafficheur_espace"); } }
        public static int Myafficheur_caractere { get { return afficheur_caractere; } set { afficheur_caractere = value; RaisePropertyChanged("Myafficheur_caractere"); } }
        /// <summary>
        /// AdditionnerProduitticket is a plain auto-property, unlike its neighbours. Assigning it
        /// does not call RaisePropertyChanged.
        /// </summary>
        public static bool AdditionnerProduitticket { get; set; }
        public static bool TarifClient_en_Remise { get { return _tarifclient_avecremise; } set { _tarifclient_avecremise = value; RaisePropertyChanged("TarifClient_en_Remise"); } }
        public static bool Istempsreel { get { return _Istempsreel; } set { _Istempsreel = value; RaisePropertyChanged("Istempsreel"); } }
        public static int Modetransfertfidelite { get { return _Modetransfertfidelite; } set { _Modetransfertfidelite = value; RaisePropertyChanged("Modetransfertfidelite"); } }
        public static bool GrouperProdInventaire { get; set; }
        public static bool Showrecapcloture { get { return showrecapcloture; } set { showrecapcloture = value; RaisePropertyChanged("Showrecapcloture"); } }
        public static bool SendCloturePDF { get { return _SendCloturePDF; } set { _SendCloturePDF = value; RaisePropertyChanged("SendCloturePDF"); } }
        public static bool showarticlesvendus { get { return _showarticlesvendus; } set { _showarticlesvendus = value; RaisePropertyChanged("showarticlesvendus"); } }
        public static decimal MytauxTicketresto { get { return mytauxTicketresto; } set { mytauxTicketresto = value; RaisePropertyChanged("MytauxTicketresto"); } }

        /// <summary>
        /// Session objects for the client, seller, cashier and till currently in use. They stay
        /// null until assigned, so readers must handle the unset case.
        /// </summary>
        public static client myclient { get; set; }
        public static employee myvendeur { get; set; }
        public static employee mycaissier { get; set; }
        public static caisse mycaisse { get; set; }
        public static unite myunitebalance { get; set; }
        public static ObservableCollection<typedroit> initypedroits { get; set; }
        public static ObservableCollection<typedroit> currenttypedroits { get; set; }
        public static configfidelite myconfigfidelite { get; set; }
        public static ObservableCollection<caissierdroitdet> mycaissierdroitdet { get; set; }
        public static ObservableCollection<typedroitcaisse> mytypedroitcaisse { get; set; }
        public static string mybadge { get; set; }

        /// <summary>
        /// Same store-then-notify pattern, written across several lines. The name passed to
        /// RaisePropertyChanged matches the property.
        /// </summary>
        public static int TypeCaisse { 
            get { return _typeCaisse; } 
            set { _typeCaisse = value; RaisePropertyChanged("TypeCaisse"); } 
        }

        public static int ModelProduitCaisse
        {
            get { return _modelProduitCaisse; }
            set { _modelProduitCaisse = value; RaisePropertyChanged("ModelProduitCaisse"); }
        }

        public static string DefaultGroupProduit
        {
            get { return _defaultgroupe; }
            set { _defaultgroupe = value; RaisePropertyChanged("DefaultGroupProduit"); }
        }

        /// <summary>
        /// IsValidatedCalculator is a plain flag with no notification, placed between two notifying
        /// properties.
        /// </summary>
        public static bool IsValidatedCalculator { get; set; }
        public static string DefaultTicketCloture
        {
            get { return _myticketcloture; }
            set { _myticketcloture = value; RaisePropertyChanged("DefaultTicketCloture"); }
        }
        public static int Fontsize
        {
            get { return _fontsize; }
            set { _fontsize = value; RaisePropertyChanged("FontsizeRow"); }
        }

        public static int FixedSizecard
        {
            get { return _fixedSizecard; }
            set { _fixedSizecard = value; RaisePropertyChanged("FixedSizecard"); }
        }

        public static int PageSizecard
        {
            get { return _pageSizecard; }
            set { _pageSizecard = value; RaisePropertyChanged("PageSizecard"); }
        }

        public static int PageSizerow
        {
            get { return _pageSizerow; }
            set { _pageSizerow = value; RaisePropertyChanged("PageSizerow"); }
        }

        public static bool AfficherStockProduit
        {
            get { return _afficherstockproduit; }
            set { _afficherstockproduit = value; RaisePropertyChanged("AfficherStockProduit"); }
        }

        public static bool AfficherfrsProduit
        {
            get { return _afficherfrsproduit; }
            set { _afficherfrsproduit = value; RaisePropertyChanged("AfficherfrsProduit"); }
        }

        public static bool UseBarcode
        {
            get { return _UseBarcode; }
            set { _UseBarcode = value; RaisePropertyChanged("UseBarcode"); }
        }

        public static bool UseProduitSimilaire
        {
            get { return _UseProduitSimilaire; }
            set { _UseProduitSimilaire = value; RaisePropertyChanged("UseProduitSimilaire"); }
        }

        public static string Imprimerticket
        {
            get { return _imprimerticket; }
            set { _imprimerticket = value; RaisePropertyChanged("Imprimertycket"); }
        }

        public static int Widthbutton_cltvendeur
        {
            get { return _widthbutton_cltvendeur; }
            set { _widthbutton_cltvendeur = value; RaisePropertyChanged("Widthbutton_cltvendeur"); }
        }

        public static int Widthbutton_toolproduit
        {
            get { return _widthbutton_toolproduit; }
            set { _widthbutton_toolproduit = value; RaisePropertyChanged("Widthbutton_toolproduit"); }
        }

        public static int Height_toolproduit
        {
            get { return _height_toolproduit; }
            set { _height_toolproduit = value; RaisePropertyChanged("Height_toolproduit"); }
        }

        public static int Height_toolbarCaisse
        {
            get { return _height_toolbarCaisse; }
            set { _height_toolbarCaisse = value; RaisePropertyChanged("Height_toolbarCaisse"); }
        }

        /// <summary>
        /// Hostcloture and Portcloture are plain auto-properties, while the mail settings that
        /// follow call RaisePropertyChanged. Portcloture stays 0 until it is set.
        /// </summary>
        public static string Hostcloture { get; set; }
        public static int Portcloture { get; set; }
        public static string MailClotureFrom
        {
            get { return _mailCloturefrom; }
            set { _mailCloturefrom = value; RaisePropertyChanged("MailClotureFrom"); }
        }

        public static string MailCloturePwd
        {
            get { return _mailCloturepassword; }
            set { _mailCloturepassword = value; RaisePropertyChanged("MailCloturePwd"); }
        }
        public static string MailClotureTo
        {
            get { return _mailClotureto; }
            set { _mailClotureto = value; RaisePropertyChanged("MailClotureTo"); }
        }

        /// <summary>
        /// periode_retour stores its value and notifies under the name "periode_retour". It stays 0
        /// until assigned.
        /// </summary>
        public static int periode_retour
        {
            get { return _periode_retour; }
            set { _periode_retour = value; RaisePropertyChanged("periode_retour"); }
        }
        public static bool Showlastachat { get; set; }
        public static int calcultempdocid { get; set; }
        public static int showstatusdocid { get; set; }
        /// <summary>
        /// decimalprecision starts at 3 instead of the default 0 that the other int settings here
        /// get.
        /// </summary>
        public static int decimalprecision { get; set; } = 3;
        /// <summary>
        /// mydateedition is nullable and stays null until a date is assigned.
        /// </summary>
        public static DateTime? mydateedition { get; set; }
        /// <summary>
        /// mystrpassager starts as an empty string, so it is non-null until something assigns null
        /// to it.
        /// </summary>
        public static string mystrpassager { get; set; } = "";

        public static int langueid { get; set; }
        public static int activiteid { get; set; }

        //------------------------------------------------------------------------------------------------------------------------------
        public static int searchprodindex { get; set; }  // 0 = top_50 frequents produit, 1 = top_50 derniers produit
        public static int modefiltreprod { get; set; }   // 0 = afficher tous les produits vente, 1 = afficher produit selon ligne tarifaire
        public static bool ignorercontrolretour { get; set; }  //0 check delai retour, 1 non
        public static bool isprinttalentcticket { get; set; }  // 0 print simulation, 1 print talentc
        public static bool isprintdetailcaisse { get; set; }   // 0 print cloture detail, 1 print cloture vente groupé
        public static bool isjournalbalance { get; set; }   // 0 en mode date, 1 mode numerique
        public static bool isfidelite { get; set; }   //0 nornal, 1 en mode plein ecran touche fidelite
        public static int modegridcaisse { get; set; }   // 0 en mode datagrid, 1 mode touchScreen
        /// <summary>
        /// modevalidationvente and modesaisie have no listed meanings, unlike the mode fields
        /// above. Both start at 0.
        /// </summary>
        public static int modevalidationvente { get; set; }
        public static int modesaisie { get; set; }
        public static decimal myFontCaisse { get; set; }
        public static bool IsClosedJournee { get; set; }
        /// <summary>
        /// Myporttiroir holds the serial port name that open_cash uses. Setting it stores the name
        /// and notifies under "Myporttiroir".
        /// </summary>
        public static string Myporttiroir
        {
            get { return _myporttiroir; }
            set { _myporttiroir = value; RaisePropertyChanged("Myporttiroir"); }
        }

        public static string Defaultbonachat
        {
            get { return _mydefaultbonachat; }
            set { _mydefaultbonachat = value; RaisePropertyChanged("Defaultbonachat"); }
        }

        public static string DefaultbonachatFidelite
        {
            get { return _mydefaultbonachatfid; }
            set { _mydefaultbonachatfid = value; RaisePropertyChanged("DefaultbonachatFidelite"); }
        }

        public static string DefaultTicket
        {
            get { return _mydefaultticket; }
            set { _mydefaultticket = value; RaisePropertyChanged("DefaultTicket"); }
        }

        /// <summary>
        /// CurrentJournalCaisse is a plain property and stays null until assigned.
        /// </summary>
        public static journalcaisse CurrentJournalCaisse { get; set; }
        /// <summary>
        /// open_cash opens the port named by Myporttiroir, writes the five bytes of TDCommand, and
        /// closes the port again. It returns nothing, so a caller gets no sign of whether the bytes
        /// went out.
        /// </summary>
        public static void open_cash()
        {
            // A null or empty port name skips everything, so without a configured port the call
            // does nothing.
            if (!string.IsNullOrEmpty(Myporttiroir))
            {
                // Any exception raised while creating, opening or writing to the port is caught
                // and ignored below. No message is shown.
                try
                {
                    SerialPort port = new SerialPort(Myporttiroir);
                    // The port runs at 9600 baud with 8 data bits, no parity, one stop bit and no
                    // handshake. These must match what the device on that port expects.
                    port.BaudRate = 9600;
                    port.Parity = Parity.None;
                    port.DataBits = 8;
                    port.StopBits = StopBits.One;
                    port.Handshake = Handshake.None;
                    port.Open();
                    byte[] TDCommand = { 27, 0x70, 0, 25, 255 };
                    // The count of 5 matches the length of TDCommand. If bytes are added to the
                    // array, this count must grow with it.
                    port.Write(TDCommand, 0, 5);
                    port.Close();
                }
                catch (Exception)
                {

                }
            }
        }

        public static bool verifdroitcaisse(string typedroitcode)
        {
            // Starts as false, so if CurrentUser or CurrentUserdroit is null or the lookup throws,
            // the message is shown and the action is refused.
            bool btn = false;
            try
            {
                // A login of exactly "Admin", or a userdroitid of 1, grants the right at once
                // without calling verifdroitbycode. All other users get whatever verifdroitbycode
                // returns for typedroitcode.
                if (CurrentUser.login == "Admin" || CurrentUserdroit.userdroitid == 1)
                {
                    return true;
                }
                btn = verifdroitbycode(typedroitcode);
                return btn;
            }
            catch (Exception ex)
            {
                // The exception text is shown in a DevExpress message box before false is
                // returned.
                DXMessageBox.Show(ex.Message);
            }
            return btn;
        }



        //------------------------------------------------------------------------Masterview tabs...
        public static Dictionary<string, object> InitNewProduit { get; set; }
        /// <summary>
        /// TabItems stores the new collection and notifies under "TabItems". Replacing the
        /// collection is a separate change from changing its items.
        /// </summary>
        public static ObservableCollection<TabItem> TabItems { get { return tabItems; } set { tabItems = value; RaisePropertyChanged("TabItems"); } }
        //------------------------------------------------------------
        public static departmentContext mycontext
        {
            // The getter creates a departmentContext the first time it is read, then returns that
            // same instance on every later read.
            get
            {
                return _context == null ? _context = new departmentContext() : _context;
            }
            set
            {
                // Assigning null here means the next read creates a fresh departmentContext.
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public static bool Istaillecouleur { get { return _Istaillecouleur; } set { _Istaillecouleur = value; RaisePropertyChanged("Istaillecouleur"); } }
        public static bool issecondbase { get; set; }
        public static string mybarcodemodele1 { get; set; }
        public static string mybarcodesolde { get; set; }
        public static string mybarcodeprinter { get; set; }


        /// <summary>
        /// getunite returns the unitevente of the first entry in myunites whose uniteid equals id.
        /// It returns an empty string when no match exists.
        /// </summary>
        public static string getunite(int id)
        {
            try
            {
                // For example, getunite(7) with no unit 7 makes FirstOrDefault return null.
                // Reading unitevente then throws, and the catch returns "". A null myunites also
                // ends in that catch.
                return myunites.Where(x => x.uniteid == id).FirstOrDefault().unitevente;
            }
            catch (Exception)
            {
                return "";
            }
        }


        public static int Formatticketbalance
        {
            get { return _formatticketbalance; }
            set { _formatticketbalance = value; RaisePropertyChanged("Formatticketbalance"); }
        }
        public static bool Exporter_Formatticketbalance
        {
            get { return _exporterformatticketbalance; }
            set { _exporterformatticketbalance = value; RaisePropertyChanged("Exporter_Formatticketbalance"); }
        }

        /// <summary>
        /// These deployment and API settings are plain auto-properties with no notification. They
        /// stay null, 0 or false until assigned.
        /// </summary>
        public static bool Isbalance { get; set; }
        public static bool isbonificationcontrol { get; set; }
        public static string cheminbackup { get; set; }
        public static string startsiteid { get; set; }

        public static string starturlimage { get; set; }
        public static string TicketPrinter { get; set; }
        public static bool iscaisse { get; set; }
        public static int modeprintticket { get; set; }
        public static string UrlApi { get; set; }
        public static string UrlwebApi { get; set; }
        public static int modeimageproduit { get; set; }
        public static string apismskey { get; set; }
        public static string apismssenderid { get; set; }
        public static int modewebApi { get; set; }
        public static string apihost { get; set; }
        public static string apikey { get; set; }
        public static string apiimages { get; set; }
        public static string apidomain { get; set; }
        public static string apiversion { get; set; }
        public static string Apiprintservicename { get; set; }
        public static string tokenwordpress { get; set; }
        public static string wordpressapi { get; set; }
        public static string FolderImageWeb { get; set; }
        public static bool isstockwebbyvariation { get; set; }

        public static int maxonglet { get; set; }
        public static int maxjourecheance { get; set; }
        public static int moderegroupeqte { get; set; }
        public static decimal seuilstockweb { get; set; }
        public static int modereleve { get; set; }
        public static int modeperiodereleve { get; set; }
        public static int modebontransfert { get; set; }
        public static int modeaffichagereassort { get; set; }
        public static int modefacturationjournalier { get; set; }
        public static int modeaffichagestockreassort { get; set; }
        public static int modesaisiedeclinaison { get; set; }
        public static int modeaffichedetdocument { get; set; }
        public static societe mysociete { get; set; }
        public static site mysite { get; set; }
        public static int site1id { get; set; }
        public static int site2id { get; set; }
        public static int site3id { get; set; }
        /// <summary>
        /// ColumnsList is a two-level lookup of string dictionaries, keyed by string at both
        /// levels.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ColumnsList { get; set; }
        public static station mystation { get; set; }
        /// <summary>
        /// verifdroitcaisse reads CurrentUser and CurrentUserdroit. If either is null, that check
        /// ends in its catch and returns false.
        /// </summary>
        public static user CurrentUser { get; set; }
        /// <summary>
        /// userid is the key UpdateListMasterview uses to pick the current user's masterviewuser
        /// rows.
        /// </summary>
        public static int userid { get; set; }
        public static int restedemo { get; set; }
        public static userdroit CurrentUserdroit { get; set; }
        public static unite myunite { get; set; }
        public static groupe mygroupe { get; set; }
        public static famille myfamille { get; set; }
        public static sousfamille mysousfamille { get; set; }
        public static category4 mysaison { get; set; }
        public static category myrayon { get; set; }
        public static taxefamille mytaxefamille { get; set; }
        public static int typeproduitid { get; set; }
        public static int sousfamillempid { get; set; }
        public static int famillempid { get; set; }
        public static taxefamille mytaxefamilleimport { get; set; }
        public static List<defaultconfig> mydefaultconfigs { get; set; }
        /// <summary>
        /// myunites is the list getunite searches.
        /// </summary>
        public static List<unite> myunites { get; set; }
        public static IQueryable<masterviewuser> MyMasterviewuser { get; set; }
        public static List<int> Myaffectmasterview { get; set; }
        // key : classname value : masterview
        public static Dictionary<string, List<masterview>> MyMasterview { get; set; }
        public static System.Collections.IList MesClasses { get; set; }
        /// <summary>
        /// UpdateListMasterview reloads the cached masterview list for classname. It creates its
        /// own departmentContext when ctx is null. Any exception is swallowed, so a failure leaves
        /// MyMasterview unchanged for that class.
        /// </summary>
        public static void UpdateListMasterview(string classname, departmentContext ctx)
        {
            try
            {
                if (ctx == null) {
                    ctx = new departmentContext();
                }
                
                // muser selects the current user's links for this class. It is filtered by the
                // static userid, so userid must be set before calling.
                var muser = ctx.masterviewusers.Where(x => x.classename == classname && x.userid == userid);
                var mlistuser = muser.Select(x => x.masterviewid).ToList();
                // A masterview is kept when it is standard, public, or linked to the user through
                // muser. For example, a private view of another user is left out.
                var mlistmasterview = ctx.masterviews.Where(x => x.classename == classname && (x.standard || x.ispublic || mlistuser.Contains(x.masterviewid)));
                // on arrange le masterviewdefault si existe
                var muserdefault = muser.Where(x => x.isdefault).FirstOrDefault();
                if (muserdefault != null)
                {
                    mlistmasterview.Where(x => x.masterviewid == muserdefault.masterviewid).FirstOrDefault().isdefault = true;
                }
                if (mlistmasterview != null)
                {
                    // An existing entry for classname is replaced by the new list, and a missing
                    // one is added. If MyMasterview itself is null, this throws and the method
                    // ends in its catch.
                    if (MyMasterview.ContainsKey(classname))
                    {
                        MyMasterview[classname] = mlistmasterview.ToList();
                    }
                    else
                    {
                        MyMasterview.Add(classname, mlistmasterview.ToList());
                    }


                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// UpdateDetMasterview loads the masterviewdet and masterviewtrie rows for masterid and
        /// attaches both to the cached masterview, each sorted by ordree. Nothing happens unless
        /// UpdateListMasterview has already cached classname with that masterid. ctx is not
        /// replaced when null, so a null ctx ends in the catch with no change.
        /// </summary>
        public static void UpdateDetMasterview(string classname, int masterid, departmentContext ctx)
        {
            try
            {

                if (MyMasterview.ContainsKey(classname) && MyMasterview[classname].Where(x => x.masterviewid == masterid).FirstOrDefault() != null)
                {
                    var mymasterviewdet = ctx.masterviewdets.Where(x => x.masterviewid == masterid).ToList();
                    var mymasterviewTrie = ctx.masterviewtries.Where(x => x.masterviewid == masterid).ToList();

                    var mymaster = MyMasterview[classname].Where(x => x.masterviewid == masterid).FirstOrDefault();
                    // The sorted lists replace any detail lists the cached masterview already had.
                    MyMasterview[classname].Where(x => x.masterviewid == masterid).FirstOrDefault().Mymasterviewdet = mymasterviewdet.OrderBy(x => x.ordree).ToList();
                    MyMasterview[classname].Where(x => x.masterviewid == masterid).FirstOrDefault().masterviewtrie = mymasterviewTrie.OrderBy(x => x.ordree).ToList();
                    var mymastersearch = mymasterviewdet.Where(x => x.libelle == "reference").FirstOrDefault();
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Showwindow shows wpp as a modal dialog. The call blocks until that window closes.
        /// </summary>
        public static void Showwindow(System.Windows.Window wpp)
        {
            try
            {
                try
                {
                    // The first open MetroWindow, if there is one, becomes the owner of wpp. A
                    // failure here is caught on its own, so the dialog is still shown without an
                    // owner.
                    var mw = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (mw != null)
                    {
                        wpp.Owner = mw;
                    }
                }
                catch (Exception)
                {
                }

                // Any exception from ShowDialog is caught and ignored, so the caller cannot tell
                // whether the window was shown.
                wpp.ShowDialog();
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// GetDetMasterview returns the masterviewdet rows of masterid from the cache, loading them
        /// through ctx on the first request. It returns null when classname is not cached, its list
        /// is null, masterid is not in it, or any exception occurs.
        /// </summary>
        public static List<masterviewdet> GetDetMasterview(string classname, int masterid, departmentContext ctx)
        {

            try
            {
                if (MyMasterview.ContainsKey(classname))
                {
                    var mylistmaster = MyMasterview[classname];
                    if (mylistmaster != null)
                    {
                        var mymaster = mylistmaster.FirstOrDefault(x => x.masterviewid == masterid);
                        if (mymaster != null)
                        {
                            // Once Mymasterviewdet is set, the cached list is returned without
                            // touching ctx. Later database changes are not seen until
                            // UpdateDetMasterview or UpdateListMasterview replaces the cached
                            // data.
                            if (mymaster.Mymasterviewdet != null)
                            {
                                return mymaster.Mymasterviewdet;
                            }
                            // Rows loaded here are cached in the order the query returns them, not
                            // sorted by ordree as UpdateDetMasterview does. A null ctx throws here
                            // and the method returns null.
                            var mymasterviewdet = ctx.masterviewdets.Where(x => x.masterviewid == masterid).ToList();

                            MyMasterview[classname].FirstOrDefault(x => x.masterviewid == masterid).Mymasterviewdet = mymasterviewdet.ToList();
                            return mymasterviewdet;
                        }
                        return null;
                    }
                    return null;
                }
                return null;
            }
            catch (Exception)
            {

                return null;
            }
        }


    }//end class
}
