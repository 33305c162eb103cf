namespace Galvalia
{
    // Document type ids (the typeid / Mytypeid numbers) as the views compare them: sales documents
    // are 0 to 6, purchase documents 12 (quote), 13 (order), 15 (delivery note), 16 (invoice),
    // 17 (return) and 18 (credit note), as historiqueproduitViewModel and detailffactureViewModel
    // number them.

    /// <summary>Purchase document ids (historiqueproduitView).</summary>
    public enum TypedocAchat
    {
        Devis = 12,
        Commande = 13,
        Livraison = 15,
        Facture = 16,
        Retour = 17,
        Avoir = 18
    }

    /// <summary>Purchase movement ids of the product history lines (historiqueproduitView).</summary>
    public enum typemvt
    {
        devisachat = 12,
        bcachat = 13,
        blachat = 15,
        factureachat = 16,
        bratt = 17,
        bravachat = 18
    }

    /// <summary>Purchase document ids of the purchase line frame (framedetachat).</summary>
    public enum Documents_types
    {
        Facture = 16,
        AVOIR = 18
    }

    public static class Nornenix_Enums
    {
        /// <summary>Sales and purchase document ids (historiqueproduitView.getparams).</summary>
        public enum Xproenum
        {
            Devis = 0,
            Commande = 1,
            BonLiv = 2,
            Facture = 3,
            BonTicket = 4,
            Retour = 5,
            Avoir = 6,
            devisachat = 12,
            commandeachat = 13,
            Bonachat = 15,
            factureachat = 16,
            retourachat = 17,
            avoirachat = 18
        }
    }
}
