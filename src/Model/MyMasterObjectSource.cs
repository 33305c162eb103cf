/*
 * Gathers, for one consumer, the current company and user plus a large set of typed collections,
 * scalar parameters and totals on a single object. The constructor copies the company and user
 * from mydbinit, then wraps the company in a one-element collection; any exception during this is
 * swallowed, leaving the rest unset. Every other member is a plain auto-property with no logic, so
 * each collection stays null until a caller assigns it. The class implements no change
 * notification, so replacing a property value is not reported. Only the ObservableCollection
 * instances themselves report item additions and removals. MySousTaxe and MySousTotal are small
 * value holders used by the SousTaxe and SousTotal collections.
 */
using Galvalia.ViewModels;
using Galvalia.Views;
using static Galvalia.Views.rapportjournalierView;
using static Galvalia.Views.rapportmensuelView;
using System;
using System.Collections.ObjectModel;

namespace Galvalia.Model
{
    /// <summary>
    /// Pure data holder: no method reads or combines these members, so all filling and ordering is
    /// done by the code that builds an instance.
    /// </summary>
    public class MyMasterObjectSource
    {
        /// <summary>
        /// If reading mydbinit throws, the catch leaves mysociete, myuser and lsociete at their
        /// defaults (null) and construction still succeeds, so consumers must expect nulls here.
        /// </summary>
        public MyMasterObjectSource()
        {
            try
            {
                // Set before lsociete because the collection is built from this value.
                mysociete = mydbinit.mysociete;
                myuser = mydbinit.CurrentUser;
                // The collection always holds exactly one element when this line runs; if
                // mysociete is null, that element is null rather than the collection being empty.
                lsociete = new ObservableCollection<societe>() { mysociete };
            }
            catch (Exception) { }
        }
        /// <summary>
        /// General-purpose parameter slots with no validation or defaults beyond the language's:
        /// strings start null.
        /// </summary>
        public string paramsemail { get; set; }
        public string paramsemailsubject { get; set; }
        public string paramstring { get; set; }
        public string paramstring2 { get; set; }
        public string paramstring3 { get; set; }
        public string paramstring4 { get; set; }
        public string paramstring5 { get; set; }
        /// <summary>
        /// Nullable, so a date that was never given can be told apart from any real date.
        /// </summary>
        public DateTime? paramdate { get; set; }
        public DateTime? paramdate2 { get; set; }
        /// <summary>
        /// Flags default to false when not assigned.
        /// </summary>
        public bool parambool { get; set; }
        public bool parambool2 { get; set; }
        public bool parambool3 { get; set; }
        /// <summary>
        /// Numeric parameters default to 0, so an unassigned value cannot be told apart from an
        /// explicit zero.
        /// </summary>
        public int paramint { get; set; }
        public decimal paramdecimal { get; set; }
        public decimal paramdecimal2 { get; set; }
        public decimal paramdecimal3 { get; set; }
        public ObservableCollection<societe> lsociete { get; set; }
        public societe mysociete { get; set; }
        /// <summary>
        /// Unlike lsociete, Users is not filled by the constructor and stays null until assigned.
        /// </summary>
        public ObservableCollection<user> Users { get; set; }
        public user myuser { get; set; }
        /// <summary>
        /// From here on each collection is null on a new instance; enumerate only after checking
        /// for null or assigning a collection.
        /// </summary>
        public ObservableCollection<projetdev> projetdevs { get; set; }
        public ObservableCollection<bonachat> bonachats { get; set; }
        /// <summary>
        /// Element types nested in rapportjournalierView and rapportmensuelView can be named here
        /// without qualification because of the using static directives at the top.
        /// </summary>
        public ObservableCollection<DetailJournee> DetailJournees { get; set; }
        public ObservableCollection<vdetficheprodchiffrage> vdetficheprodchiffrages { get; set; }
        public ObservableCollection<vbalance> vbalances { get; set; }
        public ObservableCollection<echeance> echeances { get; set; }
        public ObservableCollection<detdemandetransfertsview> detdemandetransfertsviews { get; set; }
        public ObservableCollection<depense> listedepensecommissions { get; set; }
        public ObservableCollection<detcticketsview> etatjourneeventes { get; set; }
        public ObservableCollection<detcticketsview> etatjourneeventebysf { get; set; }
        public ObservableCollection<detcticketsview> etatjourneeventebyvendeur { get; set; }
        public ObservableCollection<depense> listeacomptepersonnels { get; set; }
        public ObservableCollection<depense> listedepensedivers { get; set; }
        public ObservableCollection<ClotureObjectSource> ClotureObjectSources { get; set; }





        /// <summary>
        /// Four separate collections share the journalcaissedet element type; nothing here ties
        /// their contents together.
        /// </summary>
        public ObservableCollection<journalcaissedet> caisse { get; set; }
        public ObservableCollection<journalcaissedet> caisse2 { get; set; }
        public ObservableCollection<journalcaissedet> autreinfo { get; set; }
        public ObservableCollection<journalcaissedet> nombre { get; set; }
        public ObservableCollection<depensesview> depenseviews { get; set; }
        public ObservableCollection<depensesview> acomptespersonnels { get; set; }
        public ObservableCollection<bonconvention> bonconventions { get; set; }
        public ObservableCollection<demandetransfert> demandetransferts { get; set; }
        public ObservableCollection<detdemandetransfert> detdemandetransferts { get; set; }
        public ObservableCollection<journalproduit> journalproduit2s { get; set; }
        public ObservableCollection<journalcaisseview> journalcaisseviews { get; set; }
        /// <summary>
        /// Named with its full path, since rapportmvtcltsView is not imported with using static.
        /// </summary>
        public ObservableCollection<Galvalia.Views.rapportmvtcltsView.Caventeparclient> Caventeparclients { get; set; }
        
        /// <summary>
        /// Header collections and their detail collections, such as planningprods and
        /// detplanningprods, are independent properties; no link between a header and its lines is
        /// kept or checked here.
        /// </summary>
        public ObservableCollection<planningprod> planningprods { get; set; }
        public ObservableCollection<detplanningprod> detplanningprods { get; set; }
        public ObservableCollection<vdetplanningprod> vdetplanningprods { get; set; }
        public ObservableCollection<planningprodemp> planningprodemps { get; set; }
        public ObservableCollection<fichetechniqueessai> fichetechniqueessais { get; set; }
        public ObservableCollection<fichetechniqueessaidet> fichetechniqueessaidets { get; set; }
        public ObservableCollection<suiviecmdprod> suiviecmdprods { get; set; }
        public ObservableCollection<bordereaulivraison> bordereaulivraisons { get; set; }
        public ObservableCollection<employee> employees { get; set; }
        public ObservableCollection<journalproduit> journalproduits { get; set; }
        public ObservableCollection<produit> produits { get; set; }
        public ObservableCollection<barcodeprint> barcodeprints { get; set; }
        public ObservableCollection<pagebarcodeprint> pagebarcodeprints { get; set; }
        public ObservableCollection<client> clients { get; set; }
        public ObservableCollection<fournisseur> fournisseurs { get; set; }
        public ObservableCollection<codesoldepromo> codesoldepromos { get; set; }
        public ObservableCollection<detcodesoldepromo> detcodesoldepromos { get; set; }
        public ObservableCollection<vdetcodesoldepromo> vdetcodesoldepromos { get; set; }
        public ObservableCollection<detreleveclient> detreleveclients { get; set; }
        public ObservableCollection<composantchiffrage> composantchiffrages { get; set; }
        public ObservableCollection<composantcdevis> composantcdevis { get; set; }
        public ObservableCollection<composant> composants { get; set; }
        public ObservableCollection<chiffrage> chiffrages { get; set; }
        public ObservableCollection<detchiffrage> detchiffrages { get; set; }
        public ObservableCollection<produitsview> produitsviews { get; set; }
        public ObservableCollection<cavoir> cavoirs { get; set; }
        public ObservableCollection<detcavoir> detcavoirs { get; set; }
        public ObservableCollection<cbr> cbrs { get; set; }
        public ObservableCollection<detcbr> detcbrs { get; set; }
        public ObservableCollection<cdevis> cdeviss { get; set; }
        public ObservableCollection<detcdevis> detcdevis { get; set; }
        public ObservableCollection<dossiertravail> dossiertravails { get; set; }
        public ObservableCollection<ccommande> ccommandes { get; set; }
        public ObservableCollection<detcc> detccommandes { get; set; }
        public ObservableCollection<cbl> cbls { get; set; }
        public ObservableCollection<detcbl> detcbls { get; set; }
        public ObservableCollection<cblt> cblts { get; set; }
        public ObservableCollection<detcblt> detcblts { get; set; }
        public ObservableCollection<cticket> ctickets { get; set; }
        public ObservableCollection<detcticket> detctickets { get; set; }
        public ObservableCollection<lignecreance> lignecreances { get; set; }
        public ObservableCollection<cfacture> cfactures { get; set; }
        public ObservableCollection<detcfacture> detcfactures { get; set; }
        /// <summary>
        /// Shares the detcfacture element type with detcfactures but is a separate collection;
        /// filling one does not fill the other.
        /// </summary>
        public ObservableCollection<detcfacture> detcfgaranties { get; set; }
        public ObservableCollection<bonentree> bonentrees { get; set; }
        public ObservableCollection<detbonentree> detbonentrees { get; set; }
        public ObservableCollection<bontransformation> bontransformations { get; set; }
        public ObservableCollection<fdevis> fdeviss { get; set; }
        public ObservableCollection<detfdevis> detfdevis { get; set; }
        public ObservableCollection<fcommande> fcommandes { get; set; }
        public ObservableCollection<detfc> detfcommandes { get; set; }
        public ObservableCollection<fbl> fbls { get; set; }
        public ObservableCollection<detfbl> detfbls { get; set; }
        public ObservableCollection<ffacture> ffactures { get; set; }
        public ObservableCollection<detffacture> detffactures { get; set; }
        public ObservableCollection<favoir> favoirs { get; set; }
        public ObservableCollection<detfavoir> detfavoirs { get; set; }
        public ObservableCollection<fbr> fbrs { get; set; }
        public ObservableCollection<detfbr> detfbrs { get; set; }
        public ObservableCollection<bonsortie> bonsorties { get; set; }
        public ObservableCollection<bontransfert> bontransferts { get; set; }
        public ObservableCollection<detbonsortie> detbonsorties { get; set; }
        public ObservableCollection<detbontransfert> detbontransferts { get; set; }
        public ObservableCollection<detbontransfertsview> detbontransfertsviews { get; set; }
        public ObservableCollection<inventaire> inventaires { get; set; }
        public ObservableCollection<site> sites { get; set; }
        /// <summary>
        /// A second collection of the same site type, kept apart from sites.
        /// </summary>
        public ObservableCollection<site> site2s { get; set; }
        public ObservableCollection<fichesuiveuse> fichesuiveuses { get; set; }
        public ObservableCollection<fichesuiveusedet> fichesuiveusedets { get; set; }
        public ObservableCollection<fichesuiveuseversion> fichesuiveuseversions { get; set; }
        public ObservableCollection<fichesuiveuseversiondet> fichesuiveuseversiondets { get; set; }
        public ObservableCollection<nomenclature> nomenclatures { get; set; }
        public ObservableCollection<nomenclaturedet> nomenclaturedets { get; set; }
        public ObservableCollection<nomenclatureessai> nomenclatureessais { get; set; }
        public ObservableCollection<nomenclatureessaidet> nomenclatureessaidets { get; set; }
        public ObservableCollection<echantillon> echantillons { get; set; }
        public ObservableCollection<personnelfichesuiveuse> personnelfichesuiveuses { get; set; }
        /// <summary>
        /// Four independent collections of the same etapesfabrication type; each must be assigned
        /// on its own.
        /// </summary>
        public ObservableCollection<etapesfabrication> etapesfabrications1 { get; set; }
        public ObservableCollection<etapesfabrication> etapesfabrications11 { get; set; }
        public ObservableCollection<etapesfabrication> etapesfabrications2 { get; set; }
        public ObservableCollection<etapesfabrication> etapesfabrications3 { get; set; }
        public ObservableCollection<stock> stocks { get; set; }
        public ObservableCollection<stockstcview> stockstcviews { get; set; }

        public ObservableCollection<entreeclt> entreeclts { get; set; }
        public ObservableCollection<sortieclt> sortieclts { get; set; }
        public ObservableCollection<retourprod> retourprods { get; set; }
        public ObservableCollection<sortieprod> sortieprods { get; set; }

        public ObservableCollection<produitclt> produitclts { get; set; }
        public ObservableCollection<detinventaire> detinventaires { get; set; }
        public ObservableCollection<agenceb> agencebs { get; set; }
        public ObservableCollection<cretenue> cretenues { get; set; }
        public ObservableCollection<detcretenue> detcretenues { get; set; }
        public ObservableCollection<fretenue> fretenues { get; set; }
        public ObservableCollection<detfretenue> detfretenues { get; set; }
        public ObservableCollection<synthesevente> syntheseventes { get; set; }
        public ObservableCollection<dispatchingprod> dispatchingprods { get; set; }



        public ObservableCollection<creglement> creglements { get; set; }
        public ObservableCollection<freglement> freglements { get; set; }
        public ObservableCollection<cheque> cheques { get; set; }
        public ObservableCollection<bordereau> bordereaus { get; set; }
        public ObservableCollection<reclamationclt> reclamationclts { get; set; }
        public ObservableCollection<depense> depenses { get; set; }
        public ObservableCollection<alimentation> alimentations { get; set; }
        /// <summary>
        /// Hold the rows described by the MySousTotal and MySousTaxe classes below; nothing here
        /// sorts them by priorite or sums them.
        /// </summary>
        public ObservableCollection<MySousTotal> SousTotal { get; set; }
        public ObservableCollection<MySousTaxe> SousTaxe { get; set; }
        /// <summary>
        /// Elements are MyDocumentInfodet rows, which raise PropertyChanged on every property set,
        /// so item edits reach bindings even though this class does not notify.
        /// </summary>
        public ObservableCollection<MyDocumentInfodet> MyDocumentInfodets { get; set; }
        public ObservableCollection<encaissement> encaissements { get; set; }
        public ObservableCollection<rotationzoneproduit> rotationzoneproduits { get; set; }
        public ObservableCollection<rotationjournalier2> rotationjournalier2s { get; set; }
        public ObservableCollection<rotationmensuel2> rotationmensuel2s { get; set; }

        /// <summary>
        /// A plain string with no conversion logic here; it is not derived from any total on this
        /// object.
        /// </summary>
        public string Totalenlettre { get; set; }
        public ObservableCollection<BlFact> BlFacts { get; set; }    
        
        public ObservableCollection<cticketsview> cticketsviews { get; set; }
        public ObservableCollection<detcticketsview> detcticketsviews { get; set; }
        public ObservableCollection<creglementsview> creglementsviews { get; set; }
        public ObservableCollection<cavoirsview> cavoirsviews { get; set; }

        public ObservableCollection<journalcaisse> journalcaisses { get; set; }
        public ObservableCollection<journalcaissedet> journalcaissedets { get; set; }
        public ObservableCollection<bonachatsview> bonachatsviews { get; set; }
        public ObservableCollection<etatstock> etatstocks { get; set; }

        public ObservableCollection<mvtsproduits> mvtsproduitss { get; set; }
        public ObservableCollection<intervention> interventions { get; set; }
        public ObservableCollection<detintervention> detinterventions { get; set; }

    }
    /// <summary>
    /// No member computes taxe from base_taxe and taux; all four numeric values are stored as
    /// assigned and default to 0.
    /// </summary>
    public class MySousTaxe
    {
        public string libelle { get; set; }
        public decimal base_taxe { get; set; }
        public decimal taux { get; set; }
        public decimal taxe { get; set; }
        public int priorite { get; set; }
        /// <summary>
        /// The empty constructor does nothing, so libelle starts null.
        /// </summary>
        public MySousTaxe()
        {

        }
    }
    /// <summary>
    /// Same shape as MySousTaxe without the base and rate: a label, an amount and a priority, none
    /// of them computed.
    /// </summary>
    public class MySousTotal
    {
        public MySousTotal()
        {

        }
        public string libelle { get; set; }
        public decimal montant { get; set; }
        public int priorite { get; set; }
    }
}
