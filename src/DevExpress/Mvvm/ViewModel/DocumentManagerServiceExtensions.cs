using System;
using System.Windows;

namespace DevExpress.Mvvm.ViewModel
{
    /// <summary>
    /// Opens the detail document of an entity: the view is named after the entity (e.g. clientView),
    /// its view model gets the key (or the new-entity initializer) as parameter, and a document
    /// already open for the same entity is shown again instead of a second one.
    /// </summary>
    public static class EntityDocumentManagerServiceExtensions
    {
        public static IDocument ShowExistingEntityDocument<TEntity, TPrimaryKey>(this IDocumentManagerService documentManagerService, object parentViewModel, TPrimaryKey primaryKey, string documentType = null)
        {
            if (documentManagerService == null)
                return null;
            var id = GetDocumentId<TEntity>(primaryKey);
            var document = documentManagerService.FindDocumentById(id);
            if (document == null)
            {
                document = documentManagerService.CreateDocument(documentType ?? GetDocumentType<TEntity>(), primaryKey, parentViewModel);
                document.Id = id;
            }
            document.Show();
            return document;
        }

        public static IDocument ShowNewEntityDocument<TEntity>(this IDocumentManagerService documentManagerService, object parentViewModel, Action<TEntity> newEntityInitializer = null, string documentType = null)
        {
            if (documentManagerService == null)
                return null;
            var document = documentManagerService.CreateDocument(documentType ?? GetDocumentType<TEntity>(), newEntityInitializer, parentViewModel);
            document.Show();
            return document;
        }

        /// <summary>The document id of an entity, e.g. "client 12" (the program's own tab ids read the same).</summary>
        public static string GetDocumentId<TEntity>(object primaryKey)
        {
            return string.Format("{0} {1}", typeof(TEntity).Name, primaryKey);
        }

        public static string GetDocumentType<TEntity>()
        {
            return typeof(TEntity).Name + "View";
        }
    }

    /// <summary>
    /// Shows a message through the view model's IMessageBoxService, or a WPF message box when the view
    /// registered none.
    /// </summary>
    internal static class ViewModelMessages
    {
        public static MessageResult Show(IMessageBoxService service, string message, string caption, MessageButton button, MessageIcon icon)
        {
            if (service != null)
                return service.ShowMessage(message, caption, button, icon);
            return ShowWpfMessageBox(message, caption, button, icon);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static MessageResult ShowWpfMessageBox(string message, string caption, MessageButton button, MessageIcon icon)
        {
            var result = MessageBox.Show(message, caption,
                (MessageBoxButton)Enum.Parse(typeof(MessageBoxButton), button.ToString()),
                (MessageBoxImage)Enum.Parse(typeof(MessageBoxImage), icon.ToString()));
            return (MessageResult)Enum.Parse(typeof(MessageResult), result.ToString());
        }
    }
}
