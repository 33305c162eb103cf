/*
 * Supplies a unit of work whose repositories come from the DevExpress design-time base class
 * rather than from a live data context, so code written against IdepartmentContextUnitOfWork can
 * run without a database. Each member is an explicit interface property that calls the inherited
 * GetRepository with the entity type, its key type and a lambda that picks the key property. No
 * state is kept in this class itself; whatever repositories exist are created or held by the base
 * class. There is no required call order: any property can be read at any time, in any sequence.
 */
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataModel.DesignTime;
namespace Galvalia.departmentContextDataModel
{
    /// <summary>
    /// Because every member below is an explicit interface implementation, none of them is
    /// reachable through a variable typed as departmentContextDesignTimeUnitOfWork; callers must
    /// hold it as IdepartmentContextUnitOfWork. The language also requires one member here for each
    /// repository property the interface declares, so adding a property to the interface without
    /// adding the matching line here stops the build.
    /// </summary>
    public class departmentContextDesignTimeUnitOfWork : DesignTimeUnitOfWork, IdepartmentContextUnitOfWork
    {
        /// <summary>
        /// Each property is expression-bodied, so GetRepository is called again on every read
        /// rather than once at construction. The pattern is the same on every line: for
        /// bontransformation the key type is long and the lambda returns bontransformationid, so
        /// the repository uses that property as the key for its entities.
        /// </summary>
        IRepository<Galvalia.Model.bontransformation, long> IdepartmentContextUnitOfWork.bontransformations => GetRepository<Galvalia.Model.bontransformation, long>(x => x.bontransformationid);
        IRepository<Galvalia.Model.intervention, long> IdepartmentContextUnitOfWork.interventions => GetRepository<Galvalia.Model.intervention, long>(x => x.interventionid);
        /// <summary>
        /// The key type argument must be exactly the type the interface declares for this member;
        /// an explicit implementation whose return type differs even by key type (long against int)
        /// does not satisfy the interface and will not compile.
        /// </summary>
        IRepository<Galvalia.Model.cticketbalance, long> IdepartmentContextUnitOfWork.cticketbalances => GetRepository<Galvalia.Model.cticketbalance, long>(x => x.cticketbalanceid);
        IRepository<Galvalia.Model.prospect, long> IdepartmentContextUnitOfWork.prospects => GetRepository<Galvalia.Model.prospect, long>(x => x.prospectid);
        IRepository<Galvalia.Model.projetdev, long> IdepartmentContextUnitOfWork.projetdevs => GetRepository<Galvalia.Model.projetdev, long>(x => x.projetdevid);
        IRepository<Galvalia.Model.ficheprodchiffrage, long> IdepartmentContextUnitOfWork.ficheprodchiffrages => GetRepository<Galvalia.Model.ficheprodchiffrage, long>(x => x.ficheprodchiffrageid);
        IRepository<Galvalia.Model.bonconvention, long> IdepartmentContextUnitOfWork.bonconventions => GetRepository<Galvalia.Model.bonconvention, long>(x => x.bonconventionid);
        /// <summary>
        /// Unlike most lines, the key lambda here does not follow the entityname plus id pattern:
        /// vcollreassortsview is keyed by reassortid. Whatever property the lambda names is what
        /// the repository treats as the entity's key, so it should identify each row uniquely for
        /// lookups by key to give one result.
        /// </summary>
        IRepository<Galvalia.Model.vcollreassortsview, long> IdepartmentContextUnitOfWork.vcollreassortsviews => GetRepository<Galvalia.Model.vcollreassortsview, long>(x => x.reassortid);
        /// <summary>
        /// userdroit is one of the entities keyed by int rather than long; both the second type
        /// argument and the lambda's return type are int, and these must stay in step with the
        /// interface and the model property if either is ever widened.
        /// </summary>
        IRepository<Galvalia.Model.userdroit, int> IdepartmentContextUnitOfWork.userdroits => GetRepository<Galvalia.Model.userdroit, int>(x => x.userdroitid);
        IRepository<Galvalia.Model.cretenue, long> IdepartmentContextUnitOfWork.cretenues => GetRepository<Galvalia.Model.cretenue, long>(x => x.cretenueid);
        IRepository<Galvalia.Model.fretenue, long> IdepartmentContextUnitOfWork.fretenues => GetRepository<Galvalia.Model.fretenue, long>(x => x.fretenueid);
        IRepository<Galvalia.Model.planningprod, long> IdepartmentContextUnitOfWork.planningprods => GetRepository<Galvalia.Model.planningprod, long>(x => x.planningprodid);
        /// <summary>
        /// chiffrage and ficheprodchiffrage above are distinct entity types, so they get separate
        /// repositories even though their names overlap; nothing here links one to the other.
        /// </summary>
        IRepository<Galvalia.Model.chiffrage, long> IdepartmentContextUnitOfWork.chiffrages => GetRepository<Galvalia.Model.chiffrage, long>(x => x.chiffrageid);
        IRepository<Galvalia.Model.pcommande, long> IdepartmentContextUnitOfWork.pcommandes => GetRepository<Galvalia.Model.pcommande, long>(x => x.pcommandeid);
        IRepository<Galvalia.Model.reclamationclt, long> IdepartmentContextUnitOfWork.reclamationclts => GetRepository<Galvalia.Model.reclamationclt, long>(x => x.reclamationcltid);
        /// <summary>
        /// codepromo and codesoldepromo on the next line both use int keys; changing either model
        /// key to long means changing the type argument here, the lambda's target, and the
        /// interface declaration together.
        /// </summary>
        IRepository<Galvalia.Model.codepromo, int> IdepartmentContextUnitOfWork.codepromos => GetRepository<Galvalia.Model.codepromo, int>(x => x.codepromoid);
        IRepository<Galvalia.Model.codesoldepromo, int> IdepartmentContextUnitOfWork.codesoldepromos => GetRepository<Galvalia.Model.codesoldepromo, int>(x => x.codesoldepromoid);
        IRepository<Galvalia.Model.fpointage, long> IdepartmentContextUnitOfWork.fpointages => GetRepository<Galvalia.Model.fpointage, long>(x => x.fpointageid);
        IRepository<Galvalia.Model.cpointage, long> IdepartmentContextUnitOfWork.cpointages => GetRepository<Galvalia.Model.cpointage, long>(x => x.cpointageid);
        /// <summary>
        /// bontransfert, its detail lines and the transfer request entities that follow each get
        /// their own repository; any parent and child relation between them lives in the model
        /// types, not in this class.
        /// </summary>
        IRepository<Galvalia.Model.bontransfert, long> IdepartmentContextUnitOfWork.bontransferts => GetRepository<Galvalia.Model.bontransfert, long>(x => x.bontransfertid);
        IRepository<Galvalia.Model.demandetransfert, long> IdepartmentContextUnitOfWork.demandetransferts => GetRepository<Galvalia.Model.demandetransfert, long>(x => x.demandetransfertid);
        IRepository<Galvalia.Model.detbontransfert, long> IdepartmentContextUnitOfWork.detbontransferts => GetRepository<Galvalia.Model.detbontransfert, long>(x => x.detbontransfertid);
        /// <summary>
        /// This view type uses bontransfertid as its key, the same property name used for
        /// bontransfert above. The two repositories are still separate because GetRepository is
        /// called with different entity types, so a key value may appear in both without conflict.
        /// </summary>
        IRepository<Galvalia.Model.vcollbontransfertsview, long> IdepartmentContextUnitOfWork.vcollbontransfertsviews => GetRepository<Galvalia.Model.vcollbontransfertsview, long>(x => x.bontransfertid);
        /// <summary>
        /// The three view repositories from here on are keyed by the detail or request id of the
        /// rows they show, again using whatever property the lambda names rather than a
        /// view-specific id.
        /// </summary>
        IRepository<Galvalia.Model.detbontransfertsview, long> IdepartmentContextUnitOfWork.detbontransfertsviews => GetRepository<Galvalia.Model.detbontransfertsview, long>(x => x.detbontransfertid);
        IRepository<Galvalia.Model.demandetransfertsview, long> IdepartmentContextUnitOfWork.demandetransfertsviews => GetRepository<Galvalia.Model.demandetransfertsview, long>(x => x.demandetransfertid);
        IRepository<Galvalia.Model.detdemandetransfertsview, long> IdepartmentContextUnitOfWork.detdemandetransfertsviews => GetRepository<Galvalia.Model.detdemandetransfertsview, long>(x => x.detdemandetransfertid);
        IRepository<Galvalia.Model.bordereaulivraison, long> IdepartmentContextUnitOfWork.bordereaulivraisons => GetRepository<Galvalia.Model.bordereaulivraison, long>(x => x.bordereaulivraisonid);
        IRepository<Galvalia.Model.dossiertravail, long> IdepartmentContextUnitOfWork.dossiertravails => GetRepository<Galvalia.Model.dossiertravail, long>(x => x.dossiertravailid);
        /// <summary>
        /// site and modelivraison on the next line are keyed by int, while the delivery documents
        /// around them use long; the key type follows each model property, not any rule for the
        /// group.
        /// </summary>
        IRepository<Galvalia.Model.site, int> IdepartmentContextUnitOfWork.sites => GetRepository<Galvalia.Model.site, int>(x => x.siteid);
        IRepository<Galvalia.Model.modelivraison, int> IdepartmentContextUnitOfWork.modelivraisons => GetRepository<Galvalia.Model.modelivraison, int>(x => x.modelivraisonid);
        IRepository<Galvalia.Model.detcblt, long> IdepartmentContextUnitOfWork.detcblts => GetRepository<Galvalia.Model.detcblt, long>(x => x.detcbltid);
        /// <summary>
        /// cblt and its detail type detcblt on the line above form a header and detail pair, each
        /// exposed as its own repository with its own long key.
        /// </summary>
        IRepository<Galvalia.Model.cblt, long> IdepartmentContextUnitOfWork.cblts => GetRepository<Galvalia.Model.cblt, long>(x => x.cbltid);
        IRepository<Galvalia.Model.echantillon, long> IdepartmentContextUnitOfWork.echantillons => GetRepository<Galvalia.Model.echantillon, long>(x => x.echantillonid);
        IRepository<Galvalia.Model.nomenclatureessaidet, long> IdepartmentContextUnitOfWork.nomenclatureessaidets => GetRepository<Galvalia.Model.nomenclatureessaidet, long>(x => x.nomenclatureessaidetid);
        /// <summary>
        /// nomenclatureessai is keyed by int while its detail type nomenclatureessaidet on the line
        /// above is keyed by long, so the two key types differ within one pair.
        /// </summary>
        IRepository<Galvalia.Model.nomenclatureessai, int> IdepartmentContextUnitOfWork.nomenclatureessais => GetRepository<Galvalia.Model.nomenclatureessai, int>(x => x.nomenclatureessaiid);
        IRepository<Galvalia.Model.bordereau, long> IdepartmentContextUnitOfWork.bordereaus => GetRepository<Galvalia.Model.bordereau, long>(x => x.bordereauid);
        IRepository<Galvalia.Model.alimentation, long> IdepartmentContextUnitOfWork.alimentations => GetRepository<Galvalia.Model.alimentation, long>(x => x.alimentationid);
        IRepository<Galvalia.Model.inventaire, long> IdepartmentContextUnitOfWork.inventaires => GetRepository<Galvalia.Model.inventaire, long>(x => x.inventaireid);
        /// <summary>
        /// The masterview group, on this line and the next two, all use int keys named after their
        /// own entity types.
        /// </summary>
        IRepository<Galvalia.Model.masterviewdet, int> IdepartmentContextUnitOfWork.masterviewdets => GetRepository<Galvalia.Model.masterviewdet, int>(x => x.masterviewdetid);
        IRepository<Galvalia.Model.masterview, int> IdepartmentContextUnitOfWork.masterviews => GetRepository<Galvalia.Model.masterview, int>(x => x.masterviewid);
        IRepository<Galvalia.Model.masterviewclasse, int> IdepartmentContextUnitOfWork.masterviewclasses => GetRepository<Galvalia.Model.masterviewclasse, int>(x => x.masterviewclasseid);
        /// <summary>
        /// cheque and carnetcheque are both keyed by int; as with every other line, the lambda only
        /// names the key and does not describe any link between the two types.
        /// </summary>
        IRepository<Galvalia.Model.cheque, int> IdepartmentContextUnitOfWork.cheques => GetRepository<Galvalia.Model.cheque, int>(x => x.chequeid);
        IRepository<Galvalia.Model.carnetcheque, int> IdepartmentContextUnitOfWork.carnetcheques => GetRepository<Galvalia.Model.carnetcheque, int>(x => x.carnetchequeid);
        IRepository<Galvalia.Model.chargefixeprev, long> IdepartmentContextUnitOfWork.chargefixeprevs => GetRepository<Galvalia.Model.chargefixeprev, long>(x => x.chargefixeprevid);
        /// <summary>
        /// From here through detcavoir each header type is followed by its detail type, and each
        /// detail type gets a separate repository keyed by its own detail id rather than by the
        /// header id.
        /// </summary>
        IRepository<Galvalia.Model.fbr, long> IdepartmentContextUnitOfWork.fbrs => GetRepository<Galvalia.Model.fbr, long>(x => x.fbrid);
        IRepository<Galvalia.Model.detfbr, long> IdepartmentContextUnitOfWork.detfbrs => GetRepository<Galvalia.Model.detfbr, long>(x => x.detfbrid);
        IRepository<Galvalia.Model.cbr, long> IdepartmentContextUnitOfWork.cbrs => GetRepository<Galvalia.Model.cbr, long>(x => x.cbrid);
        IRepository<Galvalia.Model.detcbr, long> IdepartmentContextUnitOfWork.detcbrs => GetRepository<Galvalia.Model.detcbr, long>(x => x.detcbrid);
        IRepository<Galvalia.Model.favoir, long> IdepartmentContextUnitOfWork.favoirs => GetRepository<Galvalia.Model.favoir, long>(x => x.favoirid);
        IRepository<Galvalia.Model.detfavoir, long> IdepartmentContextUnitOfWork.detfavoirs => GetRepository<Galvalia.Model.detfavoir, long>(x => x.detfavoirid);
        IRepository<Galvalia.Model.cavoir, long> IdepartmentContextUnitOfWork.cavoirs => GetRepository<Galvalia.Model.cavoir, long>(x => x.cavoirid);
        IRepository<Galvalia.Model.detcavoir, long> IdepartmentContextUnitOfWork.detcavoirs => GetRepository<Galvalia.Model.detcavoir, long>(x => x.detcavoirid);
        IRepository<Galvalia.Model.tarifclientdet, long> IdepartmentContextUnitOfWork.tarifclientdets => GetRepository<Galvalia.Model.tarifclientdet, long>(x => x.tarifclientdetid);
        /// <summary>
        /// devise and the other reference types that follow use int keys, while depense between
        /// them uses long; each line must be checked on its own when changing key types.
        /// </summary>
        IRepository<Galvalia.Model.devise, int> IdepartmentContextUnitOfWork.devises => GetRepository<Galvalia.Model.devise, int>(x => x.deviseid);
        IRepository<Galvalia.Model.depense, long> IdepartmentContextUnitOfWork.depenses => GetRepository<Galvalia.Model.depense, long>(x => x.depenseid);
        IRepository<Galvalia.Model.masterreport, int> IdepartmentContextUnitOfWork.masterreports => GetRepository<Galvalia.Model.masterreport, int>(x => x.masterreportid);
        IRepository<Galvalia.Model.reporttype, int> IdepartmentContextUnitOfWork.reporttypes => GetRepository<Galvalia.Model.reporttype, int>(x => x.reporttypeid);
        IRepository<Galvalia.Model.phaseproduction, int> IdepartmentContextUnitOfWork.phaseproductions => GetRepository<Galvalia.Model.phaseproduction, int>(x => x.phaseproductionid);
        IRepository<Galvalia.Model.agenceb, int> IdepartmentContextUnitOfWork.agencebs => GetRepository<Galvalia.Model.agenceb, int>(x => x.agencebid);
        IRepository<Galvalia.Model.modereglement, int> IdepartmentContextUnitOfWork.modereglements => GetRepository<Galvalia.Model.modereglement, int>(x => x.modereglementid);
        IRepository<Galvalia.Model.statusreglement, int> IdepartmentContextUnitOfWork.statusreglements => GetRepository<Galvalia.Model.statusreglement, int>(x => x.statusreglementid);
        /// <summary>
        /// freglement and creglement are separate entity types with separate long-keyed
        /// repositories, next to the int-keyed mode and status types above them.
        /// </summary>
        IRepository<Galvalia.Model.freglement, long> IdepartmentContextUnitOfWork.freglements => GetRepository<Galvalia.Model.freglement, long>(x => x.freglementid);
        IRepository<Galvalia.Model.creglement, long> IdepartmentContextUnitOfWork.creglements => GetRepository<Galvalia.Model.creglement, long>(x => x.creglementid);
        IRepository<Galvalia.Model.defaultconfig, int> IdepartmentContextUnitOfWork.defaultconfigs => GetRepository<Galvalia.Model.defaultconfig, int>(x => x.defaultconfigid);
        IRepository<Galvalia.Model.nomenclaturedet, long> IdepartmentContextUnitOfWork.nomenclaturedets => GetRepository<Galvalia.Model.nomenclaturedet, long>(x => x.nomenclaturedetid);
        /// <summary>
        /// The fichesuiveuse group on this line and the next three covers the sheet, its detail
        /// rows, its versions and the version detail rows, each with its own long key and
        /// repository.
        /// </summary>
        IRepository<Galvalia.Model.fichesuiveuse, long> IdepartmentContextUnitOfWork.fichesuiveuses => GetRepository<Galvalia.Model.fichesuiveuse, long>(x => x.fichesuiveuseid);
        IRepository<Galvalia.Model.fichesuiveusedet, long> IdepartmentContextUnitOfWork.fichesuiveusedets => GetRepository<Galvalia.Model.fichesuiveusedet, long>(x => x.fichesuiveusedetid);
        IRepository<Galvalia.Model.fichesuiveuseversion, long> IdepartmentContextUnitOfWork.fichesuiveuseversions => GetRepository<Galvalia.Model.fichesuiveuseversion, long>(x => x.fichesuiveuseversionid);
        IRepository<Galvalia.Model.fichesuiveuseversiondet, long> IdepartmentContextUnitOfWork.fichesuiveuseversiondets => GetRepository<Galvalia.Model.fichesuiveuseversiondet, long>(x => x.fichesuiveuseversiondetid);
        IRepository<Galvalia.Model.nomenclature, int> IdepartmentContextUnitOfWork.nomenclatures => GetRepository<Galvalia.Model.nomenclature, int>(x => x.nomenclatureid);
        /// <summary>
        /// The four etat types from here on each use an int key named after their own type.
        /// </summary>
        IRepository<Galvalia.Model.etatfacture, int> IdepartmentContextUnitOfWork.etatfactures => GetRepository<Galvalia.Model.etatfacture, int>(x => x.etatfactureid);
        IRepository<Galvalia.Model.etatbl, int> IdepartmentContextUnitOfWork.etatbls => GetRepository<Galvalia.Model.etatbl, int>(x => x.etatblid);
        IRepository<Galvalia.Model.etatcommande, int> IdepartmentContextUnitOfWork.etatcommandes => GetRepository<Galvalia.Model.etatcommande, int>(x => x.etatcommandeid);
        IRepository<Galvalia.Model.etatdevis, int> IdepartmentContextUnitOfWork.etatdeviss => GetRepository<Galvalia.Model.etatdevis, int>(x => x.etatdevisid);
        IRepository<Galvalia.Model.modepiece, int> IdepartmentContextUnitOfWork.modepieces => GetRepository<Galvalia.Model.modepiece, int>(x => x.modepieceid);
        /// <summary>
        /// territory is the only entity in this class keyed by a string, and its key property is
        /// TerritoryID in mixed case; the property name Territories is capitalized as well, so both
        /// the type argument string and the exact casing must match the interface and the model.
        /// </summary>
        IRepository<Galvalia.Model.territory, string> IdepartmentContextUnitOfWork.Territories => GetRepository<Galvalia.Model.territory, string>(x => x.TerritoryID);
        /// <summary>
        /// Regions is capitalized in the interface while the key property regionid is lowercase; C#
        /// names are case-sensitive, so the casing here must follow each declaration as it stands.
        /// </summary>
        IRepository<Galvalia.Model.region, int> IdepartmentContextUnitOfWork.Regions => GetRepository<Galvalia.Model.region, int>(x => x.regionid);
        IRepository<Galvalia.Model.category, int> IdepartmentContextUnitOfWork.categories => GetRepository<Galvalia.Model.category, int>(x => x.categoryid);
        /// <summary>
        /// The interface member names for the numbered category types are categories2, categories3
        /// and categories4, not category2s; the entity types themselves are category2, category3
        /// and category4.
        /// </summary>
        IRepository<Galvalia.Model.category2, int> IdepartmentContextUnitOfWork.categories2 => GetRepository<Galvalia.Model.category2, int>(x => x.category2id);
        IRepository<Galvalia.Model.category3, int> IdepartmentContextUnitOfWork.categories3 => GetRepository<Galvalia.Model.category3, int>(x => x.category3id);
        IRepository<Galvalia.Model.category4, int> IdepartmentContextUnitOfWork.categories4 => GetRepository<Galvalia.Model.category4, int>(x => x.category4id);
        IRepository<Galvalia.Model.groupe, int> IdepartmentContextUnitOfWork.groupes => GetRepository<Galvalia.Model.groupe, int>(x => x.groupeid);
        IRepository<Galvalia.Model.famille, int> IdepartmentContextUnitOfWork.familles => GetRepository<Galvalia.Model.famille, int>(x => x.familleid);
        IRepository<Galvalia.Model.sousfamille, int> IdepartmentContextUnitOfWork.sousfamilles => GetRepository<Galvalia.Model.sousfamille, int>(x => x.sousfamilleid);
        IRepository<Galvalia.Model.department, int> IdepartmentContextUnitOfWork.departments => GetRepository<Galvalia.Model.department, int>(x => x.departmentid);
        /// <summary>
        /// employee and department above use int keys, while the produit types that follow use long
        /// keys.
        /// </summary>
        IRepository<Galvalia.Model.employee, int> IdepartmentContextUnitOfWork.employees => GetRepository<Galvalia.Model.employee, int>(x => x.employeeid);
        IRepository<Galvalia.Model.produit, long> IdepartmentContextUnitOfWork.produits => GetRepository<Galvalia.Model.produit, long>(x => x.produitid);
        /// <summary>
        /// produit2 is a separate entity type from produit on the line above, with its own key
        /// property produit2id and its own repository.
        /// </summary>
        IRepository<Galvalia.Model.produit2, long> IdepartmentContextUnitOfWork.produit2s => GetRepository<Galvalia.Model.produit2, long>(x => x.produit2id);
        IRepository<Galvalia.Model.detcc, long> IdepartmentContextUnitOfWork.detccs => GetRepository<Galvalia.Model.detcc, long>(x => x.detccid);
        IRepository<Galvalia.Model.taxe, int> IdepartmentContextUnitOfWork.taxes => GetRepository<Galvalia.Model.taxe, int>(x => x.taxeid);
        IRepository<Galvalia.Model.taxeconfig, int> IdepartmentContextUnitOfWork.taxeconfigs => GetRepository<Galvalia.Model.taxeconfig, int>(x => x.taxeconfigid);
        IRepository<Galvalia.Model.taxefamille, int> IdepartmentContextUnitOfWork.taxefamilles => GetRepository<Galvalia.Model.taxefamille, int>(x => x.taxefamilleid);
        IRepository<Galvalia.Model.unite, int> IdepartmentContextUnitOfWork.unites => GetRepository<Galvalia.Model.unite, int>(x => x.uniteid);
        IRepository<Galvalia.Model.typeproduit, int> IdepartmentContextUnitOfWork.typeproduits => GetRepository<Galvalia.Model.typeproduit, int>(x => x.typeproduitid);
        /// <summary>
        /// fournisseur and client both use long keys, while their family and category types further
        /// down use int keys.
        /// </summary>
        IRepository<Galvalia.Model.fournisseur, long> IdepartmentContextUnitOfWork.fournisseurs => GetRepository<Galvalia.Model.fournisseur, long>(x => x.fournisseurid);
        IRepository<Galvalia.Model.client, long> IdepartmentContextUnitOfWork.clients => GetRepository<Galvalia.Model.client, long>(x => x.clientid);
        /// <summary>
        /// gamme1, gamme2 and their detail types on the following lines all use int keys, including
        /// the detail types, unlike most detail types in this class.
        /// </summary>
        IRepository<Galvalia.Model.gamme1, int> IdepartmentContextUnitOfWork.gamme1s => GetRepository<Galvalia.Model.gamme1, int>(x => x.gamme1id);
        IRepository<Galvalia.Model.detgamme1, int> IdepartmentContextUnitOfWork.detgamme1s => GetRepository<Galvalia.Model.detgamme1, int>(x => x.detgamme1id);
        IRepository<Galvalia.Model.gamme2, int> IdepartmentContextUnitOfWork.gamme2s => GetRepository<Galvalia.Model.gamme2, int>(x => x.gamme2id);
        IRepository<Galvalia.Model.detgamme2, int> IdepartmentContextUnitOfWork.detgamme2s => GetRepository<Galvalia.Model.detgamme2, int>(x => x.detgamme2id);
        IRepository<Galvalia.Model.taille, int> IdepartmentContextUnitOfWork.tailles => GetRepository<Galvalia.Model.taille, int>(x => x.tailleid);
        IRepository<Galvalia.Model.couleur, int> IdepartmentContextUnitOfWork.couleurs => GetRepository<Galvalia.Model.couleur, int>(x => x.couleurid);
        /// <summary>
        /// ccommande and fcommande, together with pcommande earlier, are three distinct order
        /// entity types, each with its own long key.
        /// </summary>
        IRepository<Galvalia.Model.ccommande, long> IdepartmentContextUnitOfWork.ccommandes => GetRepository<Galvalia.Model.ccommande, long>(x => x.ccommandeid);
        IRepository<Galvalia.Model.fcommande, long> IdepartmentContextUnitOfWork.fcommandes => GetRepository<Galvalia.Model.fcommande, long>(x => x.fcommandeid);
        IRepository<Galvalia.Model.stock, long> IdepartmentContextUnitOfWork.stocks => GetRepository<Galvalia.Model.stock, long>(x => x.stockid);
        /// <summary>
        /// user and societe on the next line are keyed by int.
        /// </summary>
        IRepository<Galvalia.Model.user, int> IdepartmentContextUnitOfWork.users => GetRepository<Galvalia.Model.user, int>(x => x.userid);
        IRepository<Galvalia.Model.societe, int> IdepartmentContextUnitOfWork.societes => GetRepository<Galvalia.Model.societe, int>(x => x.societeid);
        /// <summary>
        /// The document types from here to detcdevis are grouped as headers first and detail types
        /// after, but order in this class has no effect; each property stands alone.
        /// </summary>
        IRepository<Galvalia.Model.cdevis, long> IdepartmentContextUnitOfWork.cdeviss => GetRepository<Galvalia.Model.cdevis, long>(x => x.cdevisid);
        IRepository<Galvalia.Model.cbl, long> IdepartmentContextUnitOfWork.cbls => GetRepository<Galvalia.Model.cbl, long>(x => x.cblid);
        IRepository<Galvalia.Model.cfacture, long> IdepartmentContextUnitOfWork.cfactures => GetRepository<Galvalia.Model.cfacture, long>(x => x.cfactureid);
        IRepository<Galvalia.Model.detcfacture, long> IdepartmentContextUnitOfWork.detcfactures => GetRepository<Galvalia.Model.detcfacture, long>(x => x.detcfactureid);
        IRepository<Galvalia.Model.detcbl, long> IdepartmentContextUnitOfWork.detcbls => GetRepository<Galvalia.Model.detcbl, long>(x => x.detcblid);
        IRepository<Galvalia.Model.detcdevis, long> IdepartmentContextUnitOfWork.detcdeviss => GetRepository<Galvalia.Model.detcdevis, long>(x => x.detcdevisid);
        /// <summary>
        /// Each supplier and client grouping type from here to clientcategorie2 uses an int key
        /// named after its own type.
        /// </summary>
        IRepository<Galvalia.Model.fournisseurfamille, int> IdepartmentContextUnitOfWork.fournisseurfamilles => GetRepository<Galvalia.Model.fournisseurfamille, int>(x => x.fournisseurfamilleid);
        IRepository<Galvalia.Model.fournisseurcategorie, int> IdepartmentContextUnitOfWork.fournisseurcategories => GetRepository<Galvalia.Model.fournisseurcategorie, int>(x => x.fournisseurcategorieid);
        IRepository<Galvalia.Model.fournisseurcategorie2, int> IdepartmentContextUnitOfWork.fournisseurcategorie2s => GetRepository<Galvalia.Model.fournisseurcategorie2, int>(x => x.fournisseurcategorie2id);
        IRepository<Galvalia.Model.clientfamille, int> IdepartmentContextUnitOfWork.clientfamilles => GetRepository<Galvalia.Model.clientfamille, int>(x => x.clientfamilleid);
        IRepository<Galvalia.Model.clientcategorie, int> IdepartmentContextUnitOfWork.clientcategories => GetRepository<Galvalia.Model.clientcategorie, int>(x => x.clientcategorieid);
        IRepository<Galvalia.Model.clientcategorie2, int> IdepartmentContextUnitOfWork.clientcategorie2s => GetRepository<Galvalia.Model.clientcategorie2, int>(x => x.clientcategorie2id);
        IRepository<Galvalia.Model.reportlist, int> IdepartmentContextUnitOfWork.reportlists => GetRepository<Galvalia.Model.reportlist, int>(x => x.reportlistid);
        IRepository<Galvalia.Model.reportlistconfig, int> IdepartmentContextUnitOfWork.reportlistconfigs => GetRepository<Galvalia.Model.reportlistconfig, int>(x => x.reportlistconfigid);
        IRepository<Galvalia.Model.report, int> IdepartmentContextUnitOfWork.reports => GetRepository<Galvalia.Model.report, int>(x => x.reportid);
        /// <summary>
        /// The model class is named reportConfig with a capital C while the interface member is
        /// reportconfigs and the key is reportconfigid; all three spellings must match their
        /// declarations exactly for this line to compile.
        /// </summary>
        IRepository<Galvalia.Model.reportConfig, int> IdepartmentContextUnitOfWork.reportconfigs => GetRepository<Galvalia.Model.reportConfig, int>(x => x.reportconfigid);
        IRepository<Galvalia.Model.cticket, long> IdepartmentContextUnitOfWork.ctickets => GetRepository<Galvalia.Model.cticket, long>(x => x.cticketid);
        IRepository<Galvalia.Model.detcticket, long> IdepartmentContextUnitOfWork.detctickets => GetRepository<Galvalia.Model.detcticket, long>(x => x.detcticketid);
        /// <summary>
        /// The supplier-side documents from here on mirror the client-side ones above, each with a
        /// long key; detfc is keyed by detfcid and follows the same pattern as the others.
        /// </summary>
        IRepository<Galvalia.Model.fdevis, long> IdepartmentContextUnitOfWork.fdeviss => GetRepository<Galvalia.Model.fdevis, long>(x => x.fdevisid);
        IRepository<Galvalia.Model.detfc, long> IdepartmentContextUnitOfWork.detfcs => GetRepository<Galvalia.Model.detfc, long>(x => x.detfcid);
        IRepository<Galvalia.Model.fbl, long> IdepartmentContextUnitOfWork.fbls => GetRepository<Galvalia.Model.fbl, long>(x => x.fblid);
        IRepository<Galvalia.Model.ffacture, long> IdepartmentContextUnitOfWork.ffactures => GetRepository<Galvalia.Model.ffacture, long>(x => x.ffactureid);
        IRepository<Galvalia.Model.detffacture, long> IdepartmentContextUnitOfWork.detffactures => GetRepository<Galvalia.Model.detffacture, long>(x => x.detffactureid);
        IRepository<Galvalia.Model.detfbl, long> IdepartmentContextUnitOfWork.detfbls => GetRepository<Galvalia.Model.detfbl, long>(x => x.detfblid);
        IRepository<Galvalia.Model.detfdevis, long> IdepartmentContextUnitOfWork.detfdeviss => GetRepository<Galvalia.Model.detfdevis, long>(x => x.detfdevisid);
        /// <summary>
        /// bonsortie and bonentree, with their detail types, close the list; each is a long-keyed
        /// repository like the other document types.
        /// </summary>
        IRepository<Galvalia.Model.bonsortie, long> IdepartmentContextUnitOfWork.bonsorties => GetRepository<Galvalia.Model.bonsortie, long>(x => x.bonsortieid);
        IRepository<Galvalia.Model.detbonsortie, long> IdepartmentContextUnitOfWork.detbonsorties => GetRepository<Galvalia.Model.detbonsortie, long>(x => x.detbonsortieid);
        IRepository<Galvalia.Model.bonentree, long> IdepartmentContextUnitOfWork.bonentrees => GetRepository<Galvalia.Model.bonentree, long>(x => x.bonentreeid);
        IRepository<Galvalia.Model.detbonentree, long> IdepartmentContextUnitOfWork.detbonentrees => GetRepository<Galvalia.Model.detbonentree, long>(x => x.detbonentreeid);
    }
}
