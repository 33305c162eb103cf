namespace Galvalia.ViewModels
{
    /// <summary>
    /// Owner kind (typeid) of notes and attachments that belong to a third party rather than to
    /// a document; the client card uses 22, the supplier card the next number.
    /// </summary>
    public enum modepiececonstante
    {
        FOURNISSEUR = 23
    }
}
