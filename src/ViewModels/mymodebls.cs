namespace Galvalia.ViewModels
{
    /// <summary>
    /// Starting grouping of a document list, from the user's right modeblid (the numbers the
    /// other document lists test: 1 all, 0 by client, 2 user, 3 salesman, 4 month, 5 state).
    /// </summary>
    public enum mymodebls
    {
        Client = 0,
        Tous = 1,
        Utilisateur = 2,
        Commercial = 3,
        Moisannee = 4,
        Etat = 5
    }
}
