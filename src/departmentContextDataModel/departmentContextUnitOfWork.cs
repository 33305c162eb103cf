/*
 * Exposes one typed repository per entity set of the departmentContext model through the
 * IdepartmentContextUnitOfWork interface, with the DevExpress DbUnitOfWork base class doing the
 * building. The constructor hands a context factory to the base, and each interface property
 * getter calls the base GetRepository with two lambdas: the first selects the entity set from the
 * context through Set<T>(), and the second names the property that serves as that set's primary
 * key. Every property is an explicit interface implementation, so callers reach the repositories
 * only through the interface. All repositories handed out by one instance are obtained from that
 * same base unit of work.
 */
using DevExpress.Mvvm.DataModel;
using System;
using System.Linq.Expressions;
using Galvalia.Model;
using DevExpress.Mvvm.DataModel.EFCore;

namespace Galvalia.departmentContextDataModel
{
    /// <summary>
    /// Apart from the constructor and the repository getters, all behaviour of this class comes
    /// from DbUnitOfWork&lt;departmentContext&gt;. To expose a further entity set, add a member to
    /// IdepartmentContextUnitOfWork and a matching getter here that uses the same Set&lt;T&gt;()
    /// and key-selector pattern.
    /// </summary>
    public class departmentContextUnitOfWork : DbUnitOfWork<departmentContext>, IdepartmentContextUnitOfWork
    {
        /// <summary>
        /// The factory goes straight to the base constructor and is neither stored nor invoked in
        /// this class, so creating a departmentContext from it is left entirely to the base.
        /// </summary>
        public departmentContextUnitOfWork(Func<departmentContext> contextFactory)
            : base(contextFactory)
        {
        }

        /// <summary>
        /// A variable typed as departmentContextUnitOfWork does not show this property; it has to
        /// be read through an IdepartmentContextUnitOfWork reference. The getter calls
        /// GetRepository on every read, and whether that yields a new or a reused repository is up
        /// to the base class. The key type comes from the second lambda, so the long in
        /// IRepository&lt;bontransformation, long&gt; only compiles if bontransformationid has that
        /// type.
        /// </summary>
        IRepository<bontransformation, long> IdepartmentContextUnitOfWork.bontransformations { get { return GetRepository(x => x.Set<bontransformation>(), x => x.bontransformationid); } }
        IRepository<intervention, long> IdepartmentContextUnitOfWork.interventions { get { return GetRepository(x => x.Set<intervention>(), x => x.interventionid); } }
        /// <summary>
        /// Most getters follow one naming rule: the key property is the type name followed by id,
        /// as cticketbalance with cticketbalanceid here. The getters that break this rule are the
        /// ones to check first when a key lookup returns an unexpected row.
        /// </summary>
        IRepository<cticketbalance, long> IdepartmentContextUnitOfWork.cticketbalances { get { return GetRepository(x => x.Set<cticketbalance>(), x => x.cticketbalanceid); } }
        IRepository<prospect, long> IdepartmentContextUnitOfWork.prospects { get { return GetRepository(x => x.Set<prospect>(), x => x.prospectid); } }
        IRepository<projetdev, long> IdepartmentContextUnitOfWork.projetdevs { get { return GetRepository(x => x.Set<projetdev>(), x => x.projetdevid); } }
        IRepository<ficheprodchiffrage, long> IdepartmentContextUnitOfWork.ficheprodchiffrages { get { return GetRepository(x => x.Set<ficheprodchiffrage>(), x => x.ficheprodchiffrageid); } }
        IRepository<bonconvention, long> IdepartmentContextUnitOfWork.bonconventions { get { return GetRepository(x => x.Set<bonconvention>(), x => x.bonconventionid); } }
        /// <summary>
        /// This set is keyed by reassortid rather than by a property named after the type. A key
        /// lookup on this repository therefore matches on the reassortid value, and that property
        /// must identify a single row for such a lookup to return one entity.
        /// </summary>
        IRepository<vcollreassortsview, long> IdepartmentContextUnitOfWork.vcollreassortsviews { get { return GetRepository(x => x.Set<vcollreassortsview>(), x => x.reassortid); } }
        /// <summary>
        /// This repository takes an int key while its neighbours take long. Because C# has no
        /// implicit conversion from long to int, passing a long id to this repository's key-based
        /// members needs an explicit cast.
        /// </summary>
        IRepository<userdroit, int> IdepartmentContextUnitOfWork.userdroits { get { return GetRepository(x => x.Set<userdroit>(), x => x.userdroitid); } }
        IRepository<fretenue, long> IdepartmentContextUnitOfWork.fretenues { get { return GetRepository(x => x.Set<fretenue>(), x => x.fretenueid); } }
        IRepository<cretenue, long> IdepartmentContextUnitOfWork.cretenues { get { return GetRepository(x => x.Set<cretenue>(), x => x.cretenueid); } }
        IRepository<planningprod, long> IdepartmentContextUnitOfWork.planningprods { get { return GetRepository(x => x.Set<planningprod>(), x => x.planningprodid); } }
        IRepository<chiffrage, long> IdepartmentContextUnitOfWork.chiffrages { get { return GetRepository(x => x.Set<chiffrage>(), x => x.chiffrageid); } }
        IRepository<pcommande, long> IdepartmentContextUnitOfWork.pcommandes { get { return GetRepository(x => x.Set<pcommande>(), x => x.pcommandeid); } }
        IRepository<reclamationclt, long> IdepartmentContextUnitOfWork.reclamationclts { get { return GetRepository(x => x.Set<reclamationclt>(), x => x.reclamationcltid); } }
        /// <summary>
        /// codepromo and the codesoldepromo set below are both keyed by int. Callers holding their
        /// ids in long variables must narrow them before any lookup.
        /// </summary>
        IRepository<codepromo, int> IdepartmentContextUnitOfWork.codepromos { get { return GetRepository(x => x.Set<codepromo>(), x => x.codepromoid); } }
        IRepository<codesoldepromo, int> IdepartmentContextUnitOfWork.codesoldepromos { get { return GetRepository(x => x.Set<codesoldepromo>(), x => x.codesoldepromoid); } }
        IRepository<fpointage, long> IdepartmentContextUnitOfWork.fpointages { get { return GetRepository(x => x.Set<fpointage>(), x => x.fpointageid); } }
        IRepository<cpointage, long> IdepartmentContextUnitOfWork.cpointages { get { return GetRepository(x => x.Set<cpointage>(), x => x.cpointageid); } }
        /// <summary>
        /// bontransfert, demandetransfert and detbontransfert, with the view types below, form a
        /// group whose key names overlap. Each set still has its own repository and its own key
        /// selector.
        /// </summary>
        IRepository<bontransfert, long> IdepartmentContextUnitOfWork.bontransferts { get { return GetRepository(x => x.Set<bontransfert>(), x => x.bontransfertid); } }
        IRepository<demandetransfert, long> IdepartmentContextUnitOfWork.demandetransferts { get { return GetRepository(x => x.Set<demandetransfert>(), x => x.demandetransfertid); } }
        IRepository<detbontransfert, long> IdepartmentContextUnitOfWork.detbontransferts { get { return GetRepository(x => x.Set<detbontransfert>(), x => x.detbontransfertid); } }
        /// <summary>
        /// This set is keyed by bontransfertid, the same property name used as the key of
        /// bontransfert above. A row here and a bontransfert row can hold the same key value, yet
        /// they live in separate repositories, and a lookup on one never reaches the other.
        /// </summary>
        IRepository<vcollbontransfertsview, long> IdepartmentContextUnitOfWork.vcollbontransfertsviews { get { return GetRepository(x => x.Set<vcollbontransfertsview>(), x => x.bontransfertid); } }
        /// <summary>
        /// detbontransfertsview reuses detbontransfertid, and the two view getters below reuse
        /// demandetransfertid and detdemandetransfertid. So each of these sets is keyed by a
        /// property whose name matches another set's key, not by a name built from its own type.
        /// </summary>
        IRepository<detbontransfertsview, long> IdepartmentContextUnitOfWork.detbontransfertsviews { get { return GetRepository(x => x.Set<detbontransfertsview>(), x => x.detbontransfertid); } }
        IRepository<demandetransfertsview, long> IdepartmentContextUnitOfWork.demandetransfertsviews { get { return GetRepository(x => x.Set<demandetransfertsview>(), x => x.demandetransfertid); } }
        IRepository<detdemandetransfertsview, long> IdepartmentContextUnitOfWork.detdemandetransfertsviews { get { return GetRepository(x => x.Set<detdemandetransfertsview>(), x => x.detdemandetransfertid); } }
        IRepository<bordereaulivraison, long> IdepartmentContextUnitOfWork.bordereaulivraisons { get { return GetRepository(x => x.Set<bordereaulivraison>(), x => x.bordereaulivraisonid); } }
        IRepository<dossiertravail, long> IdepartmentContextUnitOfWork.dossiertravails { get { return GetRepository(x => x.Set<dossiertravail>(), x => x.dossiertravailid); } }
        IRepository<modelivraison, int> IdepartmentContextUnitOfWork.modelivraisons { get { return GetRepository(x => x.Set<modelivraison>(), x => x.modelivraisonid); } }
        /// <summary>
        /// site is keyed by int, like the lookup-style sets further down such as modelivraison,
        /// devise and the etat sets.
        /// </summary>
        IRepository<site, int> IdepartmentContextUnitOfWork.sites { get { return GetRepository(x => x.Set<site>(), x => x.siteid); } }
        IRepository<detcblt, long> IdepartmentContextUnitOfWork.detcblts { get { return GetRepository(x => x.Set<detcblt>(), x => x.detcbltid); } }
        IRepository<cblt, long> IdepartmentContextUnitOfWork.cblts { get { return GetRepository(x => x.Set<cblt>(), x => x.cbltid); } }
        IRepository<echantillon, long> IdepartmentContextUnitOfWork.echantillons { get { return GetRepository(x => x.Set<echantillon>(), x => x.echantillonid); } }
        /// <summary>
        /// This set takes a long key while its counterpart nomenclatureessai on the next line takes
        /// int. The same split holds for nomenclaturedet and nomenclature below, so ids from the
        /// two sets in each pair are not interchangeable in type.
        /// </summary>
        IRepository<nomenclatureessaidet, long> IdepartmentContextUnitOfWork.nomenclatureessaidets { get { return GetRepository(x => x.Set<nomenclatureessaidet>(), x => x.nomenclatureessaidetid); } }
        IRepository<nomenclatureessai, int> IdepartmentContextUnitOfWork.nomenclatureessais { get { return GetRepository(x => x.Set<nomenclatureessai>(), x => x.nomenclatureessaiid); } }
        IRepository<bordereau, long> IdepartmentContextUnitOfWork.bordereaus { get { return GetRepository(x => x.Set<bordereau>(), x => x.bordereauid); } }
        IRepository<alimentation, long> IdepartmentContextUnitOfWork.alimentations { get { return GetRepository(x => x.Set<alimentation>(), x => x.alimentationid); } }
        IRepository<inventaire, long> IdepartmentContextUnitOfWork.inventaires { get { return GetRepository(x => x.Set<inventaire>(), x => x.inventaireid); } }
        /// <summary>
        /// masterview, masterviewdet and masterviewclasse all use int keys. Unlike most pairs in
        /// this class, the det set here does not switch to long.
        /// </summary>
        IRepository<masterview, int> IdepartmentContextUnitOfWork.masterviews { get { return GetRepository(x => x.Set<masterview>(), x => x.masterviewid); } }
        IRepository<masterviewdet, int> IdepartmentContextUnitOfWork.masterviewdets { get { return GetRepository(x => x.Set<masterviewdet>(), x => x.masterviewdetid); } }
        IRepository<masterviewclasse, int> IdepartmentContextUnitOfWork.masterviewclasses { get { return GetRepository(x => x.Set<masterviewclasse>(), x => x.masterviewclasseid); } }
        IRepository<cheque, int> IdepartmentContextUnitOfWork.cheques { get { return GetRepository(x => x.Set<cheque>(), x => x.chequeid); } }
        IRepository<carnetcheque, int> IdepartmentContextUnitOfWork.carnetcheques { get { return GetRepository(x => x.Set<carnetcheque>(), x => x.carnetchequeid); } }
        IRepository<chargefixeprev, long> IdepartmentContextUnitOfWork.chargefixeprevs { get { return GetRepository(x => x.Set<chargefixeprev>(), x => x.chargefixeprevid); } }
        /// <summary>
        /// fbr and detfbr, cbr and detcbr, and the avoir sets that follow all come as a base set
        /// plus a det set, each pair keyed by long on both sides.
        /// </summary>
        IRepository<fbr, long> IdepartmentContextUnitOfWork.fbrs { get { return GetRepository(x => x.Set<fbr>(), x => x.fbrid); } }
        IRepository<detfbr, long> IdepartmentContextUnitOfWork.detfbrs { get { return GetRepository(x => x.Set<detfbr>(), x => x.detfbrid); } }
        IRepository<cbr, long> IdepartmentContextUnitOfWork.cbrs { get { return GetRepository(x => x.Set<cbr>(), x => x.cbrid); } }
        IRepository<detcbr, long> IdepartmentContextUnitOfWork.detcbrs { get { return GetRepository(x => x.Set<detcbr>(), x => x.detcbrid); } }
        IRepository<favoir, long> IdepartmentContextUnitOfWork.favoirs { get { return GetRepository(x => x.Set<favoir>(), x => x.favoirid); } }
        IRepository<detfavoir, long> IdepartmentContextUnitOfWork.detfavoirs { get { return GetRepository(x => x.Set<detfavoir>(), x => x.detfavoirid); } }
        IRepository<cavoir, long> IdepartmentContextUnitOfWork.cavoirs { get { return GetRepository(x => x.Set<cavoir>(), x => x.cavoirid); } }
        IRepository<detcavoir, long> IdepartmentContextUnitOfWork.detcavoirs { get { return GetRepository(x => x.Set<detcavoir>(), x => x.detcavoirid); } }
        IRepository<tarifclientdet, long> IdepartmentContextUnitOfWork.tarifclientdets { get { return GetRepository(x => x.Set<tarifclientdet>(), x => x.tarifclientdetid); } }
        IRepository<devise, int> IdepartmentContextUnitOfWork.devises { get { return GetRepository(x => x.Set<devise>(), x => x.deviseid); } }
        IRepository<depense, long> IdepartmentContextUnitOfWork.depenses { get { return GetRepository(x => x.Set<depense>(), x => x.depenseid); } }
        IRepository<phaseproduction, int> IdepartmentContextUnitOfWork.phaseproductions { get { return GetRepository(x => x.Set<phaseproduction>(), x => x.phaseproductionid); } }
        IRepository<modereglement, int> IdepartmentContextUnitOfWork.modereglements { get { return GetRepository(x => x.Set<modereglement>(), x => x.modereglementid); } }
        IRepository<statusreglement, int> IdepartmentContextUnitOfWork.statusreglements { get { return GetRepository(x => x.Set<statusreglement>(), x => x.statusreglementid); } }
        IRepository<agenceb, int> IdepartmentContextUnitOfWork.agencebs { get { return GetRepository(x => x.Set<agenceb>(), x => x.agencebid); } }
        IRepository<freglement, long> IdepartmentContextUnitOfWork.freglements { get { return GetRepository(x => x.Set<freglement>(), x => x.freglementid); } }
        IRepository<creglement, long> IdepartmentContextUnitOfWork.creglements { get { return GetRepository(x => x.Set<creglement>(), x => x.creglementid); } }
        IRepository<fcommande, long> IdepartmentContextUnitOfWork.fcommandes { get { return GetRepository(x => x.Set<fcommande>(), x => x.fcommandeid); } }
        IRepository<ffacture, long> IdepartmentContextUnitOfWork.ffactures { get { return GetRepository(x => x.Set<ffacture>(), x => x.ffactureid); } }
        IRepository<fbl, long> IdepartmentContextUnitOfWork.fbls { get { return GetRepository(x => x.Set<fbl>(), x => x.fblid); } }
        /// <summary>
        /// The property name is the type name with an s appended, which gives fdeviss. detfdeviss,
        /// etatdeviss, cdeviss and detcdeviss follow the same rule, so interface callers must spell
        /// them that way.
        /// </summary>
        IRepository<fdevis, long> IdepartmentContextUnitOfWork.fdeviss { get { return GetRepository(x => x.Set<fdevis>(), x => x.fdevisid); } }
        IRepository<cticket, long> IdepartmentContextUnitOfWork.ctickets { get { return GetRepository(x => x.Set<cticket>(), x => x.cticketid); } }
        IRepository<detcticket, long> IdepartmentContextUnitOfWork.detctickets { get { return GetRepository(x => x.Set<detcticket>(), x => x.detcticketid); } }
        IRepository<detfdevis, long> IdepartmentContextUnitOfWork.detfdeviss { get { return GetRepository(x => x.Set<detfdevis>(), x => x.detfdevisid); } }
        IRepository<detfc, long> IdepartmentContextUnitOfWork.detfcs { get { return GetRepository(x => x.Set<detfc>(), x => x.detfcid); } }
        IRepository<detfbl, long> IdepartmentContextUnitOfWork.detfbls { get { return GetRepository(x => x.Set<detfbl>(), x => x.detfblid); } }
        IRepository<detffacture, long> IdepartmentContextUnitOfWork.detffactures { get { return GetRepository(x => x.Set<detffacture>(), x => x.detffactureid); } }
        /// <summary>
        /// nomenclature is keyed by int, while nomenclaturedet on the next line is keyed by long.
        /// </summary>
        IRepository<nomenclature, int> IdepartmentContextUnitOfWork.nomenclatures { get { return GetRepository(x => x.Set<nomenclature>(), x => x.nomenclatureid); } }
        IRepository<nomenclaturedet, long> IdepartmentContextUnitOfWork.nomenclaturedets { get { return GetRepository(x => x.Set<nomenclaturedet>(), x => x.nomenclaturedetid); } }
        IRepository<modepiece, int> IdepartmentContextUnitOfWork.modepieces { get { return GetRepository(x => x.Set<modepiece>(), x => x.modepieceid); } }
        IRepository<etatcommande, int> IdepartmentContextUnitOfWork.etatcommandes { get { return GetRepository(x => x.Set<etatcommande>(), x => x.etatcommandeid); } }
        IRepository<etatbl, int> IdepartmentContextUnitOfWork.etatbls { get { return GetRepository(x => x.Set<etatbl>(), x => x.etatblid); } }
        IRepository<etatdevis, int> IdepartmentContextUnitOfWork.etatdeviss { get { return GetRepository(x => x.Set<etatdevis>(), x => x.etatdevisid); } }
        IRepository<etatfacture, int> IdepartmentContextUnitOfWork.etatfactures { get { return GetRepository(x => x.Set<etatfacture>(), x => x.etatfactureid); } }
        /// <summary>
        /// territory is the only set in this class with a string key, and TerritoryID is the only
        /// key property not in lower case. Territories and Regions are the only interface
        /// properties that start with a capital letter, so code written against the lower-case
        /// pattern will not find them.
        /// </summary>
        IRepository<territory, string> IdepartmentContextUnitOfWork.Territories { get { return GetRepository(x => x.Set<territory>(), x => x.TerritoryID); } }
        /// <summary>
        /// The property is Regions, but the key selector uses the lower-case regionid. The casing
        /// of the interface member tells nothing about the casing of the key.
        /// </summary>
        IRepository<region, int> IdepartmentContextUnitOfWork.Regions { get { return GetRepository(x => x.Set<region>(), x => x.regionid); } }
        IRepository<category, int> IdepartmentContextUnitOfWork.categories { get { return GetRepository(x => x.Set<category>(), x => x.categoryid); } }
        /// <summary>
        /// The numbered sets put the digit after the plural, as categories2, categories3 and
        /// categories4, while their types and keys put it before any suffix, as category2 with
        /// category2id.
        /// </summary>
        IRepository<category2, int> IdepartmentContextUnitOfWork.categories2 { get { return GetRepository(x => x.Set<category2>(), x => x.category2id); } }
        IRepository<category3, int> IdepartmentContextUnitOfWork.categories3 { get { return GetRepository(x => x.Set<category3>(), x => x.category3id); } }
        IRepository<category4, int> IdepartmentContextUnitOfWork.categories4 { get { return GetRepository(x => x.Set<category4>(), x => x.category4id); } }
        IRepository<groupe, int> IdepartmentContextUnitOfWork.groupes { get { return GetRepository(x => x.Set<groupe>(), x => x.groupeid); } }
        IRepository<famille, int> IdepartmentContextUnitOfWork.familles { get { return GetRepository(x => x.Set<famille>(), x => x.familleid); } }
        IRepository<sousfamille, int> IdepartmentContextUnitOfWork.sousfamilles { get { return GetRepository(x => x.Set<sousfamille>(), x => x.sousfamilleid); } }
        /// <summary>
        /// department shares its name with the context type departmentContext. It is still an
        /// ordinary entity set, reached and keyed like every other set here.
        /// </summary>
        IRepository<department, int> IdepartmentContextUnitOfWork.departments { get { return GetRepository(x => x.Set<department>(), x => x.departmentid); } }
        /// <summary>
        /// detcc, detcbl, detcfacture and detcdevis are each keyed by long. Their base sets
        /// ccommande, cbl, cfacture and cdevis appear further down, so the order of the getters
        /// does not pair them up.
        /// </summary>
        IRepository<detcc, long> IdepartmentContextUnitOfWork.detccs { get { return GetRepository(x => x.Set<detcc>(), x => x.detccid); } }
        IRepository<detcbl, long> IdepartmentContextUnitOfWork.detcbls { get { return GetRepository(x => x.Set<detcbl>(), x => x.detcblid); } }
        IRepository<detcfacture, long> IdepartmentContextUnitOfWork.detcfactures { get { return GetRepository(x => x.Set<detcfacture>(), x => x.detcfactureid); } }
        IRepository<detcdevis, long> IdepartmentContextUnitOfWork.detcdeviss { get { return GetRepository(x => x.Set<detcdevis>(), x => x.detcdevisid); } }
        IRepository<employee, int> IdepartmentContextUnitOfWork.employees { get { return GetRepository(x => x.Set<employee>(), x => x.employeeid); } }
        IRepository<stock, long> IdepartmentContextUnitOfWork.stocks { get { return GetRepository(x => x.Set<stock>(), x => x.stockid); } }
        IRepository<produit, long> IdepartmentContextUnitOfWork.produits { get { return GetRepository(x => x.Set<produit>(), x => x.produitid); } }
        /// <summary>
        /// produit2 has its own key, produit2id, and its own repository. A given value of that key
        /// and the same value of produitid identify rows in different sets.
        /// </summary>
        IRepository<produit2, long> IdepartmentContextUnitOfWork.produit2s { get { return GetRepository(x => x.Set<produit2>(), x => x.produit2id); } }
        IRepository<taxe, int> IdepartmentContextUnitOfWork.taxes { get { return GetRepository(x => x.Set<taxe>(), x => x.taxeid); } }
        IRepository<taxeconfig, int> IdepartmentContextUnitOfWork.taxeconfigs { get { return GetRepository(x => x.Set<taxeconfig>(), x => x.taxeconfigid); } }
        IRepository<taxefamille, int> IdepartmentContextUnitOfWork.taxefamilles { get { return GetRepository(x => x.Set<taxefamille>(), x => x.taxefamilleid); } }
        IRepository<unite, int> IdepartmentContextUnitOfWork.unites { get { return GetRepository(x => x.Set<unite>(), x => x.uniteid); } }
        IRepository<typeproduit, int> IdepartmentContextUnitOfWork.typeproduits { get { return GetRepository(x => x.Set<typeproduit>(), x => x.typeproduitid); } }
        /// <summary>
        /// gamme1, detgamme1, gamme2 and detgamme2 all use int keys, unlike most det sets in this
        /// class, which use long.
        /// </summary>
        IRepository<gamme1, int> IdepartmentContextUnitOfWork.gamme1s { get { return GetRepository(x => x.Set<gamme1>(), x => x.gamme1id); } }
        IRepository<detgamme1, int> IdepartmentContextUnitOfWork.detgamme1s { get { return GetRepository(x => x.Set<detgamme1>(), x => x.detgamme1id); } }
        IRepository<gamme2, int> IdepartmentContextUnitOfWork.gamme2s { get { return GetRepository(x => x.Set<gamme2>(), x => x.gamme2id); } }
        IRepository<detgamme2, int> IdepartmentContextUnitOfWork.detgamme2s { get { return GetRepository(x => x.Set<detgamme2>(), x => x.detgamme2id); } }
        IRepository<taille, int> IdepartmentContextUnitOfWork.tailles { get { return GetRepository(x => x.Set<taille>(), x => x.tailleid); } }
        IRepository<couleur, int> IdepartmentContextUnitOfWork.couleurs { get { return GetRepository(x => x.Set<couleur>(), x => x.couleurid); } }
        /// <summary>
        /// ccommande, cfacture, cbl, cdevis, client and fournisseur use long keys, while user and
        /// societe below use int, so the key type changes within this run of getters.
        /// </summary>
        IRepository<ccommande, long> IdepartmentContextUnitOfWork.ccommandes { get { return GetRepository(x => x.Set<ccommande>(), x => x.ccommandeid); } }
        IRepository<cfacture, long> IdepartmentContextUnitOfWork.cfactures { get { return GetRepository(x => x.Set<cfacture>(), x => x.cfactureid); } }
        IRepository<cbl, long> IdepartmentContextUnitOfWork.cbls { get { return GetRepository(x => x.Set<cbl>(), x => x.cblid); } }
        IRepository<cdevis, long> IdepartmentContextUnitOfWork.cdeviss { get { return GetRepository(x => x.Set<cdevis>(), x => x.cdevisid); } }
        IRepository<client, long> IdepartmentContextUnitOfWork.clients { get { return GetRepository(x => x.Set<client>(), x => x.clientid); } }
        IRepository<fournisseur, long> IdepartmentContextUnitOfWork.fournisseurs { get { return GetRepository(x => x.Set<fournisseur>(), x => x.fournisseurid); } }
        IRepository<user, int> IdepartmentContextUnitOfWork.users { get { return GetRepository(x => x.Set<user>(), x => x.userid); } }
        IRepository<societe, int> IdepartmentContextUnitOfWork.societes { get { return GetRepository(x => x.Set<societe>(), x => x.societeid); } }
        IRepository<fournisseurfamille, int> IdepartmentContextUnitOfWork.fournisseurfamilles { get { return GetRepository(x => x.Set<fournisseurfamille>(), x => x.fournisseurfamilleid); } }
        IRepository<fournisseurcategorie, int> IdepartmentContextUnitOfWork.fournisseurcategories { get { return GetRepository(x => x.Set<fournisseurcategorie>(), x => x.fournisseurcategorieid); } }
        /// <summary>
        /// Like the numbered category sets above, fournisseurcategorie2 and clientcategorie2 are
        /// separate sets with their own keys, not variants of fournisseurcategorie and
        /// clientcategorie.
        /// </summary>
        IRepository<fournisseurcategorie2, int> IdepartmentContextUnitOfWork.fournisseurcategorie2s { get { return GetRepository(x => x.Set<fournisseurcategorie2>(), x => x.fournisseurcategorie2id); } }
        IRepository<clientfamille, int> IdepartmentContextUnitOfWork.clientfamilles { get { return GetRepository(x => x.Set<clientfamille>(), x => x.clientfamilleid); } }
        IRepository<clientcategorie2, int> IdepartmentContextUnitOfWork.clientcategorie2s { get { return GetRepository(x => x.Set<clientcategorie2>(), x => x.clientcategorie2id); } }
        IRepository<clientcategorie, int> IdepartmentContextUnitOfWork.clientcategories { get { return GetRepository(x => x.Set<clientcategorie>(), x => x.clientcategorieid); } }
        IRepository<reportlist, int> IdepartmentContextUnitOfWork.reportlists { get { return GetRepository(x => x.Set<reportlist>(), x => x.reportlistid); } }
        IRepository<reportlistconfig, int> IdepartmentContextUnitOfWork.reportlistconfigs { get { return GetRepository(x => x.Set<reportlistconfig>(), x => x.reportlistconfigid); } }
        IRepository<report, int> IdepartmentContextUnitOfWork.reports { get { return GetRepository(x => x.Set<report>(), x => x.reportid); } }
        /// <summary>
        /// The entity type reportConfig has a capital C, while the interface property reportconfigs
        /// and the key reportconfigid are all lower case. Code that refers to the type must use its
        /// exact casing.
        /// </summary>
        IRepository<reportConfig, int> IdepartmentContextUnitOfWork.reportconfigs { get { return GetRepository(x => x.Set<reportConfig>(), x => x.reportconfigid); } }
        IRepository<fichesuiveuse, long> IdepartmentContextUnitOfWork.fichesuiveuses { get { return GetRepository(x => x.Set<fichesuiveuse>(), x => x.fichesuiveuseid); } }
        IRepository<fichesuiveusedet, long> IdepartmentContextUnitOfWork.fichesuiveusedets { get { return GetRepository(x => x.Set<fichesuiveusedet>(), x => x.fichesuiveusedetid); } }
        /// <summary>
        /// fichesuiveuseversion and fichesuiveuseversiondet are keyed by long, as are fichesuiveuse
        /// and fichesuiveusedet above. Each of the four has its own repository and key.
        /// </summary>
        IRepository<fichesuiveuseversion, long> IdepartmentContextUnitOfWork.fichesuiveuseversions { get { return GetRepository(x => x.Set<fichesuiveuseversion>(), x => x.fichesuiveuseversionid); } }
        IRepository<fichesuiveuseversiondet, long> IdepartmentContextUnitOfWork.fichesuiveuseversiondets { get { return GetRepository(x => x.Set<fichesuiveuseversiondet>(), x => x.fichesuiveuseversiondetid); } }
        /// <summary>
        /// defaultconfig is keyed by int.
        /// </summary>
        IRepository<defaultconfig, int> IdepartmentContextUnitOfWork.defaultconfigs { get { return GetRepository(x => x.Set<defaultconfig>(), x => x.defaultconfigid); } }
        /// <summary>
        /// bonsortie, detbonsortie, bonentree and detbonentree all use long keys and the
        /// type-plus-id key naming.
        /// </summary>
        IRepository<bonsortie, long> IdepartmentContextUnitOfWork.bonsorties { get { return GetRepository(x => x.Set<bonsortie>(), x => x.bonsortieid); } }
        IRepository<detbonsortie, long> IdepartmentContextUnitOfWork.detbonsorties { get { return GetRepository(x => x.Set<detbonsortie>(), x => x.detbonsortieid); } }
        IRepository<bonentree, long> IdepartmentContextUnitOfWork.bonentrees { get { return GetRepository(x => x.Set<bonentree>(), x => x.bonentreeid); } }
        IRepository<detbonentree, long> IdepartmentContextUnitOfWork.detbonentrees { get { return GetRepository(x => x.Set<detbonentree>(), x => x.detbonentreeid); } }
        IRepository<masterreport, int> IdepartmentContextUnitOfWork.masterreports { get { return GetRepository(x => x.Set<masterreport>(), x => x.masterreportid); } }
        /// <summary>
        /// The getters do not depend on one another, so their order has no effect. A new getter can
        /// go anywhere in the class, as long as it matches a member of IdepartmentContextUnitOfWork
        /// and its key lambda returns the declared key type.
        /// </summary>
        IRepository<reporttype, int> IdepartmentContextUnitOfWork.reporttypes { get { return GetRepository(x => x.Set<reporttype>(), x => x.reporttypeid); } }
    }
}
