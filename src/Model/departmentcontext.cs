/*
 * Entity Framework Core context for the Galvalia.Model entities. Each DbSet property registers one
 * entity type, and the property name gives its default table or view name unless model
 * configuration says otherwise. Callers build a context with either constructor, query or change
 * entities through these sets, and write changes with SaveChanges inherited from DbContext. The
 * instance also holds a flag fixed at construction, some public settings strings and a private
 * file path. Neither constructor passes options to DbContext, so the database provider must be set
 * in OnConfiguring before the first query runs.
 */
using System;
using System.Windows;
using Microsoft.EntityFrameworkCore;
namespace Galvalia.Model
{
    public partial class departmentContext : DbContext, IDisposable
    {
        /// <summary>
        /// A public, mutable flag. The initializer sets it to false, the Boolean constructor can
        /// overwrite it, and any caller can change it later because it is a plain field.
        /// </summary>
        public Boolean issecondbase = false;
        /// <summary>
        /// Leaves issecondbase at false. A call written as new departmentContext() binds here and
        /// not to the overload below, because C# prefers a candidate that needs no default
        /// arguments filled in. Field initializers, including the settings strings and the path,
        /// run before this empty body.
        /// </summary>
        public departmentContext()
        {
        }
        /// <summary>
        /// Runs when a Boolean argument is given. For example, new departmentContext(true) leaves
        /// issecondbase true, while passing false gives the same state as the parameterless
        /// constructor.
        /// </summary>
        public departmentContext(Boolean issecond = false)
        {
            // Overwrites the false set by the field initializer, which always runs before a
            // constructor body.
            this.issecondbase = issecond;
        }
        /// <summary>
        /// EF Core finds every public DbSet property that has a setter and assigns it when the
        /// context is constructed. These properties are therefore not null on a live instance and
        /// need no explicit initialization. Adding a property here adds its type to the model, and
        /// the database schema must then match that type.
        /// </summary>
        public DbSet<anomalieapi> anomalieapis { get; set; }
        public DbSet<libelleintervention> libelleinterventions { get; set; }
        public DbSet<intervention> interventions { get; set; }
        public DbSet<detintervention> detinterventions { get; set; }
        public DbSet<typeintervention> typeinterventions { get; set; }
        public DbSet<entreeprod> entreeprods { get; set; }
        public DbSet<etageemplacement> etageemplacements { get; set; }
        public DbSet<niveauemplacement> niveauemplacements { get; set; }
        public DbSet<rayonemplacement> rayonemplacements { get; set; }
        public DbSet<stockbybobine> stockbybobines { get; set; }
        public DbSet<typematiere> typematieres { get; set; }
        public DbSet<fabriquant> fabriquants { get; set; }
        public DbSet<emplacement> emplacements { get; set; }
        public DbSet<projetdev> projetdevs { get; set; }
        public DbSet<prospect> prospects { get; set; }
        public DbSet<typeemballage> typeemballages { get; set; }
        /// <summary>
        /// Territories keeps its capital letter, and the default mapped name follows the property
        /// name exactly. A provider with case-sensitive identifiers therefore looks for that casing
        /// rather than a lowercase one.
        /// </summary>
        public DbSet<department> departments { get; set; }
        public DbSet<employee> employees { get; set; }
        public DbSet<region> regions { get; set; }
        public DbSet<territory> Territories { get; set; }
        public DbSet<category> categories { get; set; }
        /// <summary>
        /// The default table name comes from the property name, not the entity type name, so
        /// category2 is looked up as categories2. Renaming a property changes the mapped name
        /// unless model configuration fixes it.
        /// </summary>
        public DbSet<category2> categories2 { get; set; }
        public DbSet<category3> categories3 { get; set; }
        public DbSet<category4> categories4 { get; set; }
        public DbSet<groupe> groupes { get; set; }
        public DbSet<famille> familles { get; set; }
        public DbSet<sousfamille> sousfamilles { get; set; }
        public DbSet<produit> produits { get; set; }
        public DbSet<produit2> produit2s { get; set; }
        public DbSet<produitprix> produitprixs { get; set; }
        public DbSet<produitlot> produitlots { get; set; }
        public DbSet<nomenclature> nomenclatures { get; set; }
        public DbSet<unite> unites { get; set; }
        public DbSet<taxe> taxes { get; set; }
        public DbSet<taxeconfig> taxeconfigs { get; set; }
        public DbSet<taxefamille> taxefamilles { get; set; }

        /// <summary>
        /// Every type registered here needs a key found by convention or configuration, or must be
        /// configured as keyless. Otherwise EF Core throws while building the model, when the
        /// context is first used.
        /// </summary>
        public DbSet<typeproduit> typeproduits { get; set; }
        public DbSet<gamme1> gamme1s { get; set; }
        public DbSet<gamme2> gamme2s { get; set; }
        public DbSet<detgamme1> detgamme1s { get; set; }
        public DbSet<detgamme2> detgamme2s { get; set; }
        public DbSet<taille> tailles { get; set; }
        public DbSet<couleur> couleurs { get; set; }

        /// <summary>
        /// Each set is independent. Relationships such as the one between ccommande and detcc come
        /// from navigation and foreign-key properties in the entity classes or from model
        /// configuration, not from how these declarations are ordered or grouped.
        /// </summary>
        public DbSet<ccommande> ccommandes { get; set; }
        public DbSet<detcc> detccs { get; set; }
        public DbSet<client> clients { get; set; }
        public DbSet<fournisseur> fournisseurs { get; set; }
        public DbSet<clientfamille> clientfamilles { get; set; }
        public DbSet<clientcategorie> clientcategories { get; set; }
        public DbSet<clientcategorie2> clientcategorie2s { get; set; }
        public DbSet<fournisseurfamille> fournisseurfamilles { get; set; }
        public DbSet<fournisseurcategorie> fournisseurcategories { get; set; }
        public DbSet<fournisseurcategorie2> fournisseurcategorie2s { get; set; }


        public DbSet<cticketbalance> cticketbalances { get; set; }
        public DbSet<detcticketbalance> detcticketbalances { get; set; }
        public DbSet<detbalance> detbalances { get; set; }

        public DbSet<bonachat> bonachats { get; set; }
        public DbSet<cdevis> cdeviss { get; set; }
        public DbSet<cbl> cbls { get; set; }
        public DbSet<cfacture> cfactures { get; set; }
        public DbSet<detcbl> detcbls { get; set; }
        public DbSet<detcdevis> detcdeviss { get; set; }
        public DbSet<detcfacture> detcfactures { get; set; }


        /// <summary>
        /// Entities loaded through any set are tracked by this one instance. A single SaveChanges
        /// call writes all of their pending changes together, and on relational providers it does
        /// so in one transaction by default.
        /// </summary>
        public DbSet<stock> stocks { get; set; }
        public DbSet<stockbylot> stockbylots { get; set; }

        public DbSet<user> users { get; set; }
        public DbSet<societe> societes { get; set; }
        public DbSet<userdroit> userdroits { get; set; }


        public DbSet<nomenclaturedet> nomenclaturedets { get; set; }


        /// <summary>
        /// Declaration order has no effect on the model, so a new set can go anywhere in the class.
        /// </summary>
        public DbSet<etatcommande> etatcommandes { get; set; }
        public DbSet<etatbl> etatbls { get; set; }
        public DbSet<etatdevis> etatdeviss { get; set; }
        public DbSet<etatfacture> etatfactures { get; set; }

        public DbSet<modepiece> modepieces { get; set; }
        public DbSet<site> sites { get; set; }
        public DbSet<reportlist> reportlists { get; set; }
        public DbSet<reportlistconfig> reportlistconfigs { get; set; }

        /// <summary>
        /// Queries on these sets are deferred. A LINQ expression over ctickets or detctickets
        /// reaches the database only when it is enumerated, as with ToList, First or foreach, not
        /// when it is written.
        /// </summary>
        public DbSet<cticket> ctickets { get; set; }
        public DbSet<detcticket> detctickets { get; set; }
        public DbSet<defaultconfigcaisse> defaultconfigcaisses { get; set; }
        public DbSet<sectionconfig> sectionconfigs { get; set; }
        public DbSet<sectioncloture> sectionclotures { get; set; }

        /// <summary>
        /// Find on any of these sets checks entities already tracked by this instance before it
        /// queries. A row that was changed but not yet saved comes back in its changed state.
        /// </summary>
        public DbSet<fcommande> fcommandes { get; set; }
        public DbSet<fdevis> fdeviss { get; set; }
        public DbSet<fbl> fbls { get; set; }
        public DbSet<ffacture> ffactures { get; set; }
        public DbSet<detfbl> detfbls { get; set; }
        public DbSet<detfdevis> detfdeviss { get; set; }
        public DbSet<detfc> detfcs { get; set; }
        public DbSet<detffacture> detffactures { get; set; }

        public DbSet<produitct> produitcts { get; set; }
        public DbSet<produitv> produitvs { get; set; }

        /// <summary>
        /// C# resolves the type name case-sensitively, so reportConfig must match its class
        /// declaration exactly, while the mapped name comes from the lowercase property
        /// reportconfigs.
        /// </summary>
        public DbSet<report> reports { get; set; }
        public DbSet<reportConfig> reportconfigs { get; set; }

        public DbSet<fichesuiveuse> fichesuiveuses { get; set; }
        public DbSet<fichesuiveusedet> fichesuiveusedets { get; set; }
        public DbSet<fichesuiveuseversion> fichesuiveuseversions { get; set; }
        public DbSet<fichesuiveuseversiondet> fichesuiveuseversiondets { get; set; }
        public DbSet<etatfichesuiveuse> etatfichesuiveuses { get; set; }
        public DbSet<defaultconfig> defaultconfigs { get; set; }

        public DbSet<creglement> creglements { get; set; }
        public DbSet<modereglement> modereglements { get; set; }
        public DbSet<statusreglement> statusreglements { get; set; }
        public DbSet<statusfacture> statusfactures { get; set; }
        public DbSet<agenceb> agencebs { get; set; }
        public DbSet<creglementdet> creglementdets { get; set; }
        public DbSet<freglement> freglements { get; set; }
        public DbSet<freglementdet> freglementdets { get; set; }

        /// <summary>
        /// Add and Remove on a set only mark the entity in the change tracker. Nothing reaches the
        /// database until SaveChanges is called on this same instance.
        /// </summary>
        public DbSet<bonsortie> bonsorties { get; set; }
        public DbSet<detbonsortie> detbonsorties { get; set; }
        public DbSet<bonentree> bonentrees { get; set; }
        public DbSet<detbonentree> detbonentrees { get; set; }
        public DbSet<phaseproduction> phaseproductions { get; set; }
        public DbSet<detlotfichesuiveuse> detlotfichesuiveuses { get; set; }

        public DbSet<masterreport> masterreports { get; set; }
        public DbSet<reporttype> reporttypes { get; set; }
        public DbSet<depense> depenses { get; set; }

        public DbSet<devise> devises { get; set; }
        public DbSet<journaltransaction> journaltransactions { get; set; }
        public DbSet<station> stations { get; set; }
        public DbSet<familledepense> familledepenses { get; set; }
        public DbSet<tarifclientdet> tarifclientdets { get; set; }
        public DbSet<cavoir> cavoirs { get; set; }
        public DbSet<detcavoir> detcavoirs { get; set; }
        public DbSet<favoir> favoirs { get; set; }
        public DbSet<detfavoir> detfavoirs { get; set; }
        public DbSet<fbr> fbrs { get; set; }
        public DbSet<detfbr> detfbrs { get; set; }
        public DbSet<cbr> cbrs { get; set; }
        public DbSet<detcbr> detcbrs { get; set; }
        public DbSet<chargefixeprev> chargefixeprevs { get; set; }
        public DbSet<carnetcheque> carnetcheques { get; set; }
        public DbSet<cheque> cheques { get; set; }
        public DbSet<statuscheque> statuscheques { get; set; }
        public DbSet<caissierdroit> caissierdroits { get; set; }
        public DbSet<typedroitcaisse> typedroitcaisses { get; set; }
        public DbSet<caissierdroitdet> caissierdroitdets { get; set; }
        public DbSet<piecejointe> piecejointes { get; set; }
        public DbSet<note> notes { get; set; }
        public DbSet<masterview> masterviews { get; set; }
        public DbSet<masterviewdet> masterviewdets { get; set; }
        public DbSet<masterviewuser> masterviewusers { get; set; }
        public DbSet<masterviewclasse> masterviewclasses { get; set; }
        public DbSet<masterviewtrie> masterviewtries { get; set; }
        public DbSet<userlink> userlinks { get; set; }
        public DbSet<produitclt> produitclts { get; set; }
        public DbSet<entreeclt> entreeclts { get; set; }
        public DbSet<sortieclt> sortieclts { get; set; }
        public DbSet<inventaire> inventaires { get; set; }
        public DbSet<detinventaire> detinventaires { get; set; }

        public DbSet<alimentation> alimentations { get; set; }
        public DbSet<bordereau> bordereaus { get; set; }
        public DbSet<echantillon> echantillons { get; set; }
        public DbSet<nomenclatureessai> nomenclatureessais { get; set; }
        public DbSet<nomenclatureessaidet> nomenclatureessaidets { get; set; }

        public DbSet<typefacture> typefactures { get; set; }
        public DbSet<typecommande> typecommandes { get; set; }

        /// <summary>
        /// A context instance is not thread-safe, so concurrent work on these sets needs a separate
        /// departmentContext for each thread of work.
        /// </summary>
        public DbSet<cblt> cblts { get; set; }
        public DbSet<detcblt> detcblts { get; set; }

        public DbSet<dossiertravail> dossiertravails { get; set; }
        public DbSet<modelivraison> modelivraisons { get; set; }
        public DbSet<journalproduit> journalproduits { get; set; }
        public DbSet<sortieprod> sortieprods { get; set; }
        public DbSet<retourprod> retourprods { get; set; }
        public DbSet<emballage> emballages { get; set; }

        public DbSet<bordereaulivraison> bordereaulivraisons { get; set; }
        public DbSet<detbordereaulivraison> detbordereaulivraisons { get; set; }

        public DbSet<configfichesuiveuse> configfichesuiveuses { get; set; }
        public DbSet<personnelfichesuiveuse> personnelfichesuiveuses { get; set; }

        public DbSet<etapesfabrication> etapesfabrications { get; set; }

        public DbSet<modecommission> modecommissions { get; set; }
        public DbSet<detmodecommission> detmodecommissions { get; set; }
        public DbSet<formuleemballage> formuleemballages { get; set; }
        public DbSet<formuleemballageclt> formuleemballageclts { get; set; }

        public DbSet<typeimpression> typeimpressions { get; set; }
        public DbSet<tarif> tarifs { get; set; }
        public DbSet<produittarif> produittarifs { get; set; }
        public DbSet<bontransfert> bontransferts { get; set; }
        public DbSet<detbontransfert> detbontransferts { get; set; }
        public DbSet<cpointage> cpointages { get; set; }
        public DbSet<fpointage> fpointages { get; set; }
        public DbSet<journalcaisse> journalcaisses { get; set; }
        public DbSet<caisse> caisses { get; set; }
        public DbSet<produitsimilaire> produitsimilaires { get; set; }

        public DbSet<centrecharge> centrecharges { get; set; }
        public DbSet<postecharge> postecharges { get; set; }
        public DbSet<typepostecharge> typepostecharges { get; set; }

        public DbSet<gammeproductiondet> gammeproductiondets { get; set; }

        /// <summary>
        /// Queries through these sets return tracked entities unless AsNoTracking is applied.
        /// Read-only lookups over large tables otherwise keep every loaded row in memory for the
        /// life of the instance.
        /// </summary>
        public DbSet<codepromo> codepromos { get; set; }
        public DbSet<detcodepromo> detcodepromos { get; set; }
        public DbSet<codesoldepromo> codesoldepromos { get; set; }
        public DbSet<detcodesoldepromo> detcodesoldepromos { get; set; }
        public DbSet<etatreclamationclt> etatreclamationclts { get; set; }
        public DbSet<reclamationclt> reclamationclts { get; set; }
        public DbSet<vehicule> vehicules { get; set; }
        public DbSet<modalitereglement> modalitereglements { get; set; }
        public DbSet<userdroitdet> userdroitdets { get; set; }
        public DbSet<typedroit> typedroits { get; set; }
        public DbSet<caisse2> caisse2s { get; set; }
        public DbSet<unitevente> uniteventes { get; set; }
        
        public DbSet<tarifproduitdet> tarifproduitdets { get; set; }
        public DbSet<pcommande> pcommandes { get; set; }
        public DbSet<etatpcommande> etatpcommandes { get; set; }
        public DbSet<backconfig> backconfigs { get; set; }
        public DbSet<caisseconfig> caisseconfigs { get; set; }
        public DbSet<statutdocument> statutdocuments { get; set; }
        public DbSet<configfidelite> configfidelites { get; set; }
        public DbSet<journalcaissedet> journalcaissedets { get; set; }
        public DbSet<composant> composants { get; set; }
        public DbSet<chiffrage> chiffrages { get; set; }
        public DbSet<detchiffrage> detchiffrages { get; set; }
        public DbSet<composantchiffrage> composantchiffrages { get; set; }
        /// <summary>
        /// The property and the entity type share the name composantcdevis, which C# accepts. The
        /// default mapped name is that same string because it comes from the property.
        /// </summary>
        public DbSet<composantcdevis> composantcdevis { get; set; }
        public DbSet<produittarifqte> produittarifqtes { get; set; }
        /// <summary>
        /// The property name, whose spelling differs from the type name etatbontransfert, is what
        /// supplies the default mapped name. Correcting the spelling here changes the table EF Core
        /// looks for.
        /// </summary>
        public DbSet<etatbontransfert> etatbontranferts { get; set; }
        public DbSet<fichetechniqueessai> fichetechniqueessais { get; set; }
        public DbSet<fichetechniqueessaidet> fichetechniqueessaidets { get; set; }
        public DbSet<typestock> typestocks { get; set; }
        public DbSet<planningprod> planningprods { get; set; }
        public DbSet<detplanningprod> detplanningprods { get; set; }
        public DbSet<planningprodemp> planningprodemps { get; set; }
        public DbSet<loggedaction> loggedactions { get; set; }
        public DbSet<cretenue> cretenues { get; set; }
        public DbSet<detcretenue> detcretenues { get; set; }
        public DbSet<fretenue> fretenues { get; set; }
        public DbSet<detfretenue> detfretenues { get; set; }
        public DbSet<templateimport> templateimports { get; set; }
        public DbSet<dettemplateimport> dettemplateimports { get; set; }
        public DbSet<backgrlink> backgrlinks { get; set; }
        public DbSet<backlink> backlinks { get; set; }
        public DbSet<userbackgrlink> userbackgrlinks { get; set; }
        public DbSet<userbacklink> userbacklinks { get; set; }
        public DbSet<stock2> stock2s { get; set; }
        public DbSet<reassort> reassorts { get; set; }
        public DbSet<detreassort> detreassorts { get; set; }
        public DbSet<detreassorttc> detreassorttcs { get; set; }
        public DbSet<produit2minmaxbysite> produit2minmaxbysites { get; set; }
        public DbSet<produitminmaxbysite> produitminmaxbysites { get; set; }
        public DbSet<demandetransfert> demandetransferts { get; set; }
        public DbSet<detdemandetransfert> detdemandetransferts { get; set; }
        public DbSet<etatdemandetransfert> etatdemandetransferts { get; set; }
        public DbSet<bonconvention> bonconventions { get; set; }
        public DbSet<retailconfig> retailconfigs { get; set; }
        public DbSet<typechequecadeau> typechequecadeaus { get; set; }
        public DbSet<dispatching> dispatchings { get; set; }
        public DbSet<detdispatching> detdispatchings { get; set; }
        public DbSet<terminaldata> terminaldatas { get; set; }
        public DbSet<detterminaldata> detterminaldatas { get; set; }
        public DbSet<categorieweb> categoriewebs { get; set; }
        public DbSet<produitimage> produitimages { get; set; }
        /// <summary>
        /// These start as empty strings rather than null, so string operations on them before
        /// assignment do not throw. They are plain fields on the context, not DbSet properties, so
        /// they have no effect on the model.
        /// </summary>
        public string server = "";
        public string port = "";
        public string database = "";
        public string sitelibelle = "";
        public string cheminbackup = "";
        /// <summary>
        /// disposed and Disposed are two separate fields because C# is case-sensitive. Each holds
        /// its own value, so setting one leaves the other unchanged.
        /// </summary>
        private bool disposed = false;
        public bool Disposed = false;
        /// <summary>
        /// This initializer builds the path once per instance from the application base directory,
        /// before any constructor body runs. That directory usually ends with a separator, so the
        /// result is myedit.ini inside the application folder, and moving the executable moves
        /// where this path points.
        /// </summary>
        private string path = AppDomain.CurrentDomain.BaseDirectory + "myedit.ini";

        public DbSet<etatficheprod> etatficheprods { get; set; }
        public DbSet<ficheprodchiffrage> ficheprodchiffrages { get; set; }
        public DbSet<propositionachat> propositionachats { get; set; }
        public DbSet<detficheprodchiffrage> detficheprodchiffrages { get; set; }
        public DbSet<adresseclientdet> adresseclientdets { get; set; }
        public DbSet<tache> taches { get; set; }
        public DbSet<statustache> statustaches { get; set; }
        public DbSet<typetache> typetaches { get; set; }
        public DbSet<machine> machines { get; set; }
        public DbSet<bontransformation> bontransformations { get; set; }
        /// <summary>
        /// The entries from here on use type names with a leading v, or types from the
        /// Galvalia.ViewModels namespace. They are mapped through the same DbSet mechanism as the
        /// tables, so the database must provide a matching source for each of them.
        /// </summary>
        public DbSet<vdetmvtstc> vdetmvtstcs { get; set; }
        /// <summary>
        /// This type is qualified by its full namespace because it lives in Galvalia.ViewModels and
        /// not in Galvalia.Model. Moving the type requires updating this qualification.
        /// </summary>
        public DbSet<Galvalia.ViewModels.ventreeprod> ventreeprods { get; set; }
        /// <summary>
        /// Qualified like ventreeprod because the file imports no Galvalia.ViewModels namespace.
        /// Without the prefix, the name would be looked up only in Galvalia.Model, its enclosing
        /// namespaces and the imported System, System.Windows and EF Core namespaces.
        /// </summary>
        public DbSet<Galvalia.ViewModels.vsortieprod> vsortieprods { get; set; }
        /// <summary>
        /// Unqualified, so vdetventeachat must be declared in Galvalia.Model, Galvalia or one of
        /// the imported namespaces. Compilation fails if it exists only in Galvalia.ViewModels.
        /// </summary>
        public DbSet<vdetventeachat> vdetventeachats { get; set; }
        /// <summary>
        /// Like any entity here, vstockbybobine needs a key found by convention or configuration,
        /// or must be configured as keyless. Otherwise EF Core throws while building the model,
        /// before any query runs.
        /// </summary>
        public DbSet<vstockbybobine> vstockbybobines { get; set; }

        /// <summary>
        /// Its name ends with view rather than starting with v. It is mapped the same way as its
        /// neighbours, through the property name cavoirsviews.
        /// </summary>
        public DbSet<cavoirsview> cavoirsviews { get; set; }
        public DbSet<vfichetechniqueessaidet> vfichetechniqueessaidets { get; set; }
        /// <summary>
        /// This type is also referenced through Galvalia.ViewModels, while its neighbours resolve in
        /// the Galvalia.Model namespace.
        /// </summary>
        public DbSet<Galvalia.ViewModels.vstockfbllot> vstockfbllots { get; set; }
    }
}
