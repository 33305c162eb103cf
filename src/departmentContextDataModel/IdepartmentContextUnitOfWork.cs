/*
 * Declares the data-access contract for the entity model. It has one get-only property per entity
 * type, each returning a DevExpress IRepository typed by that entity and by its primary-key type.
 * The interface inherits IUnitOfWork, so one object that implements it hands out every repository
 * along with the inherited unit-of-work members. Callers choose a repository by property name and
 * work with entities through it. The key type fixes what a lookup by key will accept.
 */
using DevExpress.Mvvm.DataModel;
using Galvalia.Model;

namespace Galvalia.departmentContextDataModel
{
    public interface IdepartmentContextUnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// The second type argument is the primary-key type, and most repositories here use long or
        /// int. Any key passed for a lookup must convert to that type.
        /// </summary>
        IRepository<bontransformation, long> bontransformations { get; }
        IRepository<intervention, long> interventions { get; }
        IRepository<cticketbalance, long> cticketbalances { get; }
        IRepository<prospect, long> prospects { get; }
        IRepository<projetdev, long> projetdevs { get; }
        IRepository<ficheprodchiffrage, long> ficheprodchiffrages { get; }
        IRepository<bonconvention, long> bonconventions { get; }
        /// <summary>
        /// userdroits is keyed by int, while most document repositories above use long. An int
        /// value passes to a long-keyed repository by implicit widening, but a long value needs an
        /// explicit cast for an int-keyed one.
        /// </summary>
        IRepository<userdroit, int> userdroits { get; }
        IRepository<cretenue, long> cretenues { get; }
        IRepository<fretenue, long> fretenues { get; }
        IRepository<planningprod, long> planningprods { get; }
        IRepository<chiffrage, long> chiffrages { get; }
        IRepository<pcommande, long> pcommandes { get; }
        IRepository<reclamationclt, long> reclamationclts { get; }
        IRepository<codepromo, int> codepromos { get; }
        IRepository<codesoldepromo, int> codesoldepromos { get; }
        IRepository<fpointage, long> fpointages { get; }
        IRepository<cpointage, long> cpointages { get; }
        IRepository<bontransfert, long> bontransferts { get; }
        IRepository<demandetransfert, long> demandetransferts { get; }
        /// <summary>
        /// This repository and the next three are typed on entity classes whose names end in view.
        /// They are declared like all the others, with long keys, so nothing in the interface marks
        /// them as different.
        /// </summary>
        IRepository<vcollreassortsview, long> vcollreassortsviews { get; }
        IRepository<vcollbontransfertsview, long> vcollbontransfertsviews { get; }
        IRepository<demandetransfertsview, long> demandetransfertsviews { get; }
        IRepository<detdemandetransfertsview, long> detdemandetransfertsviews { get; }
        IRepository<detbontransfert, long> detbontransferts { get; }
        IRepository<detbontransfertsview, long> detbontransfertsviews { get; }
        IRepository<bordereaulivraison, long> bordereaulivraisons { get; }
        IRepository<modelivraison, int> modelivraisons { get; }
        IRepository<site, int> sites { get; }
        IRepository<dossiertravail, long> dossiertravails { get; }
        IRepository<cblt, long> cblts { get; }
        IRepository<detcblt, long> detcblts { get; }
        IRepository<nomenclatureessaidet, long> nomenclatureessaidets { get; }
        IRepository<echantillon, long> echantillons { get; }
        IRepository<nomenclatureessai, int> nomenclatureessais { get; }
        IRepository<bordereau, long> bordereaus { get; }
        IRepository<alimentation, long> alimentations { get; }
        IRepository<inventaire, long> inventaires { get; }
        IRepository<masterviewclasse, int> masterviewclasses { get; }
        IRepository<masterview, int> masterviews { get; }
        /// <summary>
        /// masterviewdets is keyed by int, as are detgamme1s and detgamme2s, while most other
        /// detail repositories use long. Code that moves keys between them has to respect each
        /// repository's key type.
        /// </summary>
        IRepository<masterviewdet, int> masterviewdets { get; }
        IRepository<cheque, int> cheques { get; }
        IRepository<carnetcheque, int> carnetcheques { get; }
        IRepository<chargefixeprev, long> chargefixeprevs { get; }
        IRepository<detcbr, long> detcbrs { get; }
        IRepository<cbr, long> cbrs { get; }
        IRepository<detfbr, long> detfbrs { get; }
        IRepository<fbr, long> fbrs { get; }
        IRepository<detfavoir, long> detfavoirs { get; }
        IRepository<favoir, long> favoirs { get; }
        IRepository<detcavoir, long> detcavoirs { get; }
        IRepository<cavoir, long> cavoirs { get; }
        IRepository<tarifclientdet, long> tarifclientdets { get; }
        IRepository<devise, int> devises { get; }
        IRepository<depense, long> depenses { get; }
        IRepository<masterreport, int> masterreports { get; }
        IRepository<reporttype, int> reporttypes { get; }
        IRepository<phaseproduction, int> phaseproductions { get; }
        IRepository<modereglement, int> modereglements { get; }
        IRepository<statusreglement, int> statusreglements { get; }
        IRepository<agenceb, int> agencebs { get; }
        IRepository<freglement, long> freglements { get; }
        IRepository<creglement, long> creglements { get; }
        IRepository<cticket, long> ctickets { get; }
        IRepository<detcticket, long> detctickets { get; }
        IRepository<fcommande, long> fcommandes { get; }
        /// <summary>
        /// Property names add s to the entity name even when the name already ends in s, as in
        /// fdeviss, cdeviss and detfdeviss. Callers must use these exact spellings.
        /// </summary>
        IRepository<fdevis, long> fdeviss { get; }
        IRepository<fbl, long> fbls { get; }
        IRepository<ffacture, long> ffactures { get; }
        IRepository<detfdevis, long> detfdeviss { get; }
        IRepository<detfc, long> detfcs { get; }
        IRepository<detfbl, long> detfbls { get; }
        IRepository<detffacture, long> detffactures { get; }
        IRepository<nomenclature, int> nomenclatures { get; }
        IRepository<nomenclaturedet, long> nomenclaturedets { get; }
        /// <summary>
        /// categories through categories4 break the entity-plus-s pattern. Their entity types are
        /// category, category2, category3 and category4.
        /// </summary>
        IRepository<category, int> categories { get; }
        IRepository<category2, int> categories2 { get; }
        IRepository<category3, int> categories3 { get; }
        IRepository<category4, int> categories4 { get; }
        IRepository<groupe, int> groupes { get; }
        IRepository<famille, int> familles { get; }
        IRepository<sousfamille, int> sousfamilles { get; }
        /// <summary>
        /// Regions and Territories begin with a capital letter, unlike every other property here.
        /// C# names are case-sensitive, so callers must match that spelling.
        /// </summary>
        IRepository<region, int> Regions { get; }
        /// <summary>
        /// Territories is the only repository here keyed by string, so its lookups take a text key.
        /// </summary>
        IRepository<territory, string> Territories { get; }
        IRepository<department, int> departments { get; }
        IRepository<produit, long> produits { get; }
        IRepository<detcc, long> detccs { get; }
        IRepository<produit2, long> produit2s { get; }
        IRepository<taxe, int> taxes { get; }
        IRepository<taxeconfig, int> taxeconfigs { get; }
        IRepository<taxefamille, int> taxefamilles { get; }
        IRepository<unite, int> unites { get; }
        IRepository<gamme1, int> gamme1s { get; }
        IRepository<gamme2, int> gamme2s { get; }
        IRepository<detgamme1, int> detgamme1s { get; }
        IRepository<detgamme2, int> detgamme2s { get; }
        IRepository<taille, int> tailles { get; }
        IRepository<ccommande, long> ccommandes { get; }
        IRepository<cdevis, long> cdeviss { get; }
        IRepository<cbl, long> cbls { get; }
        IRepository<cfacture, long> cfactures { get; }
        IRepository<detcdevis, long> detcdeviss { get; }
        IRepository<detcbl, long> detcbls { get; }
        IRepository<detcfacture, long> detcfactures { get; }
        IRepository<client, long> clients { get; }
        IRepository<couleur, int> couleurs { get; }
        IRepository<typeproduit, int> typeproduits { get; }
        IRepository<fournisseur, long> fournisseurs { get; }
        IRepository<fournisseurfamille, int> fournisseurfamilles { get; }
        IRepository<fournisseurcategorie, int> fournisseurcategories { get; }
        IRepository<fournisseurcategorie2, int> fournisseurcategorie2s { get; }
        IRepository<employee, int> employees { get; }
        IRepository<stock, long> stocks { get; }
        IRepository<user, int> users { get; }
        IRepository<societe, int> societes { get; }
        IRepository<modepiece, int> modepieces { get; }
        IRepository<etatcommande, int> etatcommandes { get; }
        IRepository<etatbl, int> etatbls { get; }
        IRepository<etatdevis, int> etatdeviss { get; }
        IRepository<etatfacture, int> etatfactures { get; }
        IRepository<clientfamille, int> clientfamilles { get; }
        IRepository<clientcategorie, int> clientcategories { get; }
        IRepository<clientcategorie2, int> clientcategorie2s { get; }
        IRepository<reportlist, int> reportlists { get; }
        IRepository<reportlistconfig, int> reportlistconfigs { get; }
        IRepository<report, int> reports { get; }
        /// <summary>
        /// The entity type is reportConfig with a capital C, while the property is reportconfigs in
        /// lower case. Both spellings must be used as they stand.
        /// </summary>
        IRepository<reportConfig, int> reportconfigs { get; }
        IRepository<fichesuiveuse, long> fichesuiveuses { get; }
        IRepository<fichesuiveusedet, long> fichesuiveusedets { get; }
        IRepository<fichesuiveuseversion, long> fichesuiveuseversions { get; }
        IRepository<fichesuiveuseversiondet, long> fichesuiveuseversiondets { get; }
        IRepository<defaultconfig, int> defaultconfigs { get; }
        IRepository<bonsortie, long> bonsorties { get; }
        IRepository<detbonsortie, long> detbonsorties { get; }
        IRepository<bonentree, long> bonentrees { get; }
        /// <summary>
        /// Every property is get-only, so the implementation decides how each repository is created
        /// and whether the same instance comes back on each read.
        /// </summary>
        IRepository<detbonentree, long> detbonentrees { get; }
    }
}
