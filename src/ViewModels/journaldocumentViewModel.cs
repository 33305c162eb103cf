namespace Galvalia.ViewModels
{
    /// <summary>
    /// View model of the document journal screen (journaldocumentView): the documents of a type
    /// over a period, their lines and the "journaldocument" print are those of clonageViewModel,
    /// which the screen's handlers also address (onSelectionChanged on the lines grid).
    /// </summary>
    public class journaldocumentViewModel : clonageViewModel
    {
    }
}
