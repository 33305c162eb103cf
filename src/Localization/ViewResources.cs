/*
 * Gives fixed message texts as static properties: each getter returns a constant string, so
 * nothing is read from resources and nothing varies with the current culture.
 */
namespace Galvalia.Localization
{
    /// <summary>
    /// Texts of the confirmation messages shown by the views and view models.
    /// </summary>
    public static class ViewResources
    {
        public static string Confirmation { get { return "Confirmation"; } }
        public static string Confirmation_Caption { get { return "Confirmation"; } }
        public static string Confirmation_Delete_row { get { return "Voulez-vous supprimer cette ligne ?"; } }
        public static string Confirmation_Delete_column { get { return "Voulez-vous supprimer cette colonne ?"; } }
        public static string Confirmation_Save { get { return "Voulez-vous enregistrer les modifications ?"; } }
        /// <summary>
        /// Returns an edit-confirmation question like the others, even though its name reads as a
        /// command.
        /// </summary>
        public static string Command_Edit { get { return "Voulez-vous modifier cette ligne ?"; } }
    }
}
