namespace Galvalia.ViewModels
{
    /// <summary>
    /// Page of a third-party card that EditOrder opens (the client card numbers them the same:
    /// 1 detail, 3 notes, 4 attachments).
    /// </summary>
    public enum typepage
    {
        detail = 1,
        note = 3,
        piece = 4
    }
}
