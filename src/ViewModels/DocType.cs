namespace Galvalia.ViewModels
{
    /// <summary>
    /// Document kinds of detailffactureViewModel.Mytypeid, with the numbers its line loading
    /// (remplir_griddet) gives them: each kind keeps its lines in its own table.
    /// </summary>
    public enum DocType
    {
        BON_SORTIE = 7,              // detbonsortie
        BON_ENTREE = 8,              // detbonentree
        DEVIS = 12,                  // detfdevis
        FACTURE_CLIENT = 13,         // detfc (order lines)
        BON_LIVRAISON_CLIENT = 15,   // detfbl
        FACTURE_AU_CLIENT = 16,      // detffacture
        BON_RETOUR_FOURNISSEUR = 17, // detfbr
        AVOIR = 18                   // detfavoir
    }
}
