namespace Galvalia.ViewModels
{
    /// <summary>
    /// Starting grouping of the purchase quote list (same numbers as the other document lists:
    /// 1 all, 0 by supplier, 2 user, 3 salesman, 4 month).
    /// </summary>
    public enum modeaffichedevis
    {
        Fournisseur = 0,
        tous = 1,
        user = 2,
        commercial = 3,
        mois = 4
    }
}
