// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// the service interfaces the view models ask for, the service container that finds them
// (local container, then the parent view model's, then the default services) and their helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Mvvm {
    public enum ServiceSearchMode { PreferLocal, PreferParents }

    public interface ISupportServices {
        IServiceContainer ServiceContainer { get; }
    }
    public interface ISupportParentViewModel {
        object ParentViewModel { get; set; }
    }
    public interface ISupportParameter {
        object Parameter { get; set; }
    }

    public interface IServiceContainer {
        void Clear();
        void RegisterService(object service, bool yieldToParent = false);
        void RegisterService(string key, object service, bool yieldToParent = false);
        void UnregisterService(object service);
        T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
        T GetService<T>(string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
        object GetService(Type type, string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal);
    }

    public class ServiceContainer : IServiceContainer {
        sealed class Entry {
            public string Key;
            public object Service;
            public bool YieldToParent;
        }

        static IServiceContainer defaultContainer = new ServiceContainer(null);
        public static IServiceContainer Default {
            get { return defaultContainer; }
            set { defaultContainer = value ?? new ServiceContainer(null); }
        }

        readonly object owner;
        readonly List<Entry> entries = new List<Entry>();

        public ServiceContainer(object owner) {
            this.owner = owner;
        }

        public void Clear() {
            entries.Clear();
        }
        public void RegisterService(object service, bool yieldToParent = false) {
            RegisterService(null, service, yieldToParent);
        }
        public void RegisterService(string key, object service, bool yieldToParent = false) {
            if(service == null)
                throw new ArgumentNullException("service");
            if(string.IsNullOrEmpty(key))
                key = null;
            entries.RemoveAll(e => ReferenceEquals(e.Service, service) || (key != null && e.Key == key));
            entries.Add(new Entry { Key = key, Service = service, YieldToParent = yieldToParent });
        }
        public void UnregisterService(object service) {
            entries.RemoveAll(e => ReferenceEquals(e.Service, service));
        }
        public T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class {
            return (T)GetService(typeof(T), null, searchMode);
        }
        public T GetService<T>(string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class {
            return (T)GetService(typeof(T), key, searchMode);
        }
        public object GetService(Type type, string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) {
            object service = GetServiceCore(type, key, searchMode, new HashSet<object>());
            if(service == null && !ReferenceEquals(this, Default) && Default is ServiceContainer def)
                service = def.FindLocal(type, key, true);
            return service ?? DefaultServices.Get(type, key);
        }

        object GetServiceCore(Type type, string key, ServiceSearchMode searchMode, HashSet<object> visited) {
            if(owner != null && !visited.Add(owner))
                return null;
            if(searchMode == ServiceSearchMode.PreferParents)
                return GetFromParent(type, key, searchMode, visited) ?? FindLocal(type, key, true);
            object local = FindLocal(type, key, false);
            if(local != null)
                return local;
            return GetFromParent(type, key, searchMode, visited) ?? FindLocal(type, key, true);
        }
        object GetFromParent(Type type, string key, ServiceSearchMode searchMode, HashSet<object> visited) {
            object parent = (owner as ISupportParentViewModel)?.ParentViewModel;
            if(parent == null || ReferenceEquals(parent, owner))
                return null;
            ServiceContainer parentContainer = (parent as ISupportServices)?.ServiceContainer as ServiceContainer;
            if(parentContainer != null)
                return parentContainer.GetServiceCore(type, key, searchMode, visited);
            return (parent as ISupportServices)?.ServiceContainer?.GetService(type, key, searchMode);
        }
        // The latest registration wins; without a key, services registered without a key come first.
        internal object FindLocal(Type type, string key, bool includeYielding) {
            IEnumerable<Entry> candidates = entries.AsEnumerable().Reverse()
                .Where(e => type.IsInstanceOfType(e.Service) && (includeYielding || !e.YieldToParent));
            if(key != null)
                return candidates.FirstOrDefault(e => e.Key == key)?.Service;
            return (candidates.FirstOrDefault(e => e.Key == null) ?? candidates.FirstOrDefault())?.Service;
        }
    }

    // Services the program asks for that no view declares: a plain WPF implementation.
    static class DefaultServices {
        static IMessageBoxService messageBoxService;
        public static object Get(Type type, string key) {
            if(type == typeof(IMessageBoxService))
                return messageBoxService ?? (messageBoxService = WpfBridge.CreateMessageBoxService());
            return null;
        }
    }

    public static class ServiceContainerExtensions {
        public static T GetRequiredService<T>(this IServiceContainer serviceContainer, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class {
            return CheckService(serviceContainer.GetService<T>(searchMode), null);
        }
        public static T GetRequiredService<T>(this IServiceContainer serviceContainer, string key, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class {
            return CheckService(serviceContainer.GetService<T>(key, searchMode), key);
        }
        internal static T CheckService<T>(T service, string key) where T : class {
            if(service == null)
                throw new ServiceNotFoundException(typeof(T), key);
            return service;
        }
    }

    public class ServiceNotFoundException : InvalidOperationException {
        public ServiceNotFoundException(Type type, string key)
            : base(string.IsNullOrEmpty(key)
                ? string.Format("Service of type {0} is not found.", type.Name)
                : string.Format("Service of type {0} with the key '{1}' is not found.", type.Name, key)) { }
    }

    // Message box --------------------------------------------------------------------------
    public enum MessageButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
    public enum MessageResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum MessageIcon { None = 0, Error = 16, Hand = 16, Stop = 16, Question = 32, Exclamation = 48, Warning = 48, Information = 64 }

    public interface IMessageBoxService {
        MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult);
    }
    public static class MessageBoxServiceExtensions {
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult) {
            return service.Show(messageBoxText, caption, button, icon, defaultResult);
        }
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon) {
            return service.Show(messageBoxText, caption, button, icon, MessageResult.None);
        }
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button) {
            return service.Show(messageBoxText, caption, button, MessageIcon.None, MessageResult.None);
        }
        public static void ShowMessage(this IMessageBoxService service, string messageBoxText, string caption) {
            service.Show(messageBoxText, caption, MessageButton.OK, MessageIcon.None, MessageResult.None);
        }
        public static void ShowMessage(this IMessageBoxService service, string messageBoxText) {
            service.Show(messageBoxText, string.Empty, MessageButton.OK, MessageIcon.None, MessageResult.None);
        }
    }

    // Navigation ---------------------------------------------------------------------------
    public interface INavigationService {
        void Navigate(string viewType, object viewModel, object param, object parentViewModel, bool saveToJournal);
        void GoBack();
        /// <summary>
        /// Only backward navigation is declared in this stub, while DevExpress's INavigationService
        /// also has forward navigation (GoForward and CanGoForward).
        /// </summary>
        bool CanGoBack { get; }
        object Current { get; }
    }
    public static class NavigationServiceExtensions {
        public static void Navigate(this INavigationService service, string viewType, object param = null, object parentViewModel = null, bool saveToJournal = true) {
            service.Navigate(viewType, null, param, parentViewModel, saveToJournal);
        }
    }

    // Documents ----------------------------------------------------------------------------
    public interface IDocument {
        object Id { get; set; }
        object Title { get; set; }
        object Content { get; }
        bool DestroyOnClose { get; set; }
        void Show();
        void Hide();
        void Close(bool force = true);
    }
    public interface IDocumentOwner {
        void Close(IDocumentContent documentContent, bool force = true);
    }
    public interface IDocumentContent {
        IDocumentOwner DocumentOwner { get; set; }
        object Title { get; }
        void OnClose(System.ComponentModel.CancelEventArgs e);
        void OnDestroy();
    }
    /// <summary>
    /// This stub has no ActiveDocumentChanged event, which DevExpress's IDocumentManagerService
    /// raises when the active document changes.
    /// </summary>
    public interface IDocumentManagerService {
        IDocument CreateDocument(string documentType, object viewModel, object parameter, object parentViewModel);
        IDocument ActiveDocument { get; set; }
        IEnumerable<IDocument> Documents { get; }
    }
    public static class DocumentManagerServiceExtensions {
        public static IDocument CreateDocument(this IDocumentManagerService service, object viewModel) {
            return service.CreateDocument(null, viewModel, null, null);
        }
        public static IDocument CreateDocument(this IDocumentManagerService service, string documentType, object viewModel) {
            return service.CreateDocument(documentType, viewModel, null, null);
        }
        public static IDocument CreateDocument(this IDocumentManagerService service, string documentType, object parameter, object parentViewModel) {
            return service.CreateDocument(documentType, null, parameter, parentViewModel);
        }
        public static IDocument FindDocumentById(this IDocumentManagerService service, object id) {
            return service.Documents.FirstOrDefault(d => Equals(d.Id, id));
        }
    }

    // Splash screen / wait indicator: the program only declares service properties of this type.
    public interface ISplashScreenService {
    }
}
