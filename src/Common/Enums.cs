/*
 * Declares six enumerations of named integer values; they hold no logic, so callers rely only on
 * the names and numbers fixed here.
 */
namespace Galvalia.Common
{
    public enum EntityMessageType
    {
        Added = 0,
        Deleted = 1,
        Changed = 2
    }

    public enum EntityState
    {
        /// <summary>
        /// Values are distinct powers of two from 1 to 16, so OR-ing states gives a number no
        /// single member has, e.g. Added | Modified = 20.
        /// </summary>
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16
    }

    public enum Rubriques
    {
        Article = 0,
        Client = 1,
        Famille = 2,
        SousFamille = 3,
        Fournisseur = 4,
        Site = 5
    }

    public enum Typedocuments
    {
        Devis = 0,
        Commande = 1,
        Livraison = 2,
        /// <summary>
        /// Reception shares value 2 with Livraison, so a stored 2 cannot tell them apart.
        /// </summary>
        Reception = 2,
        Facture = 3,
        Ticket = 4,
        Retour = 5,
        Avoir = 6,
        Sortie = 7,
        Entree = 8,
        Transfert = 9,
        Inventaire = 10,
        Production = 11
    }

    public enum Typedocuments2
    {
        Devis = 0,
        CommandeVente = 1,
        Livraison = 2,
        FactureVente = 3,
        Ticket = 4,
        RetourVente = 5,
        AvoirVente = 6,
        DemandePrix = 7,
        CommandeAchat = 8,
        Reception = 9,
        FactureAchat = 10,
        RetourAchat = 11,
        AvoirAchat = 12,
        Sortie = 13,
        Entree = 14,
        Transfert = 15,
        Inventaire = 16,
        Production = 17
    }

    public enum Typereglement
    {
        Facture = 0,
        Ticket = 1,
        BL = 2,
        Commande = 3,
        Acomptesursolde = 4,
        Avoir = 5,
        Retour = 6,
        /// <summary>
        /// These members sit outside the 0 to 6 run, at 99, 98 and 77.
        /// </summary>
        RistourneAV = 99,
        RistourneBR = 98,
        Impayé = 77
    }

    public enum Valstocks
    {
        PAMP = 0,
        DernierPrix = 1,
        PRIXACHAT = 2
    }
}
