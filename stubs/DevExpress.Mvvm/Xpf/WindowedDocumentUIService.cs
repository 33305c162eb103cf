// Stand-in for DevExpress WPF (not served by any registry here): WindowedDocumentUIService, the
// document service the views declare as dx:WindowedDocumentUIService. Each document is a plain WPF
// Window showing the view named by documentType (found by type name), whose view model gets the
// parameter and parent view model; closing asks IDocumentContent.OnClose and calls OnDestroy.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]

namespace DevExpress.Xpf.Core {
    public class WindowedDocumentUIService : ServiceBase, IDocumentManagerService, IDocumentOwner {
        readonly List<WindowDocument> documents = new List<WindowDocument>();
        IDocument activeDocument;

        public IEnumerable<IDocument> Documents { get { return documents.ToArray(); } }

        public IDocument ActiveDocument {
            get { return activeDocument; }
            set {
                if(ReferenceEquals(activeDocument, value))
                    return;
                activeDocument = value;
                (value as WindowDocument)?.Activate();
            }
        }

        public IDocument CreateDocument(string documentType, object viewModel, object parameter, object parentViewModel) {
            object view = CreateView(documentType);
            if(view is FrameworkElement element) {
                if(viewModel != null)
                    element.DataContext = viewModel;
                else
                    viewModel = element.DataContext;
            } else if(view == null) {
                view = viewModel;
            }
            if(parameter != null && viewModel is ISupportParameter supportParameter)
                supportParameter.Parameter = parameter;
            if(parentViewModel != null && viewModel is ISupportParentViewModel supportParent && !ReferenceEquals(viewModel, parentViewModel))
                supportParent.ParentViewModel = parentViewModel;
            // Each document gets a plain WPF Window sized to its content, with no theme.
            // DevExpress shows documents in its own themed window class instead.
            Window window = view as Window ?? new Window {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            Window owner = AssociatedObject != null ? Window.GetWindow(AssociatedObject) : null;
            if(owner != null && !ReferenceEquals(owner, window))
                window.Owner = owner;
            var document = new WindowDocument(this, window, view, viewModel);
            if(viewModel is IDocumentContent content) {
                content.DocumentOwner = this;
                document.Title = content.Title;
            }
            documents.Add(document);
            return document;
        }

        static object CreateView(string documentType) {
            if(string.IsNullOrEmpty(documentType))
                return null;
            Type type = FindViewType(documentType);
            // A view name that is not found throws here. DevExpress's ViewLocator shows a fallback
            // view with a not-found message instead.
            if(type == null)
                throw new InvalidOperationException(string.Format("View '{0}' not found.", documentType));
            return Activator.CreateInstance(type);
        }
        static Type FindViewType(string name) {
            var assemblies = new List<Assembly>();
            if(Assembly.GetEntryAssembly() != null)
                assemblies.Add(Assembly.GetEntryAssembly());
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !assemblies.Contains(a)));
            foreach(Assembly assembly in assemblies) {
                Type[] types;
                try {
                    types = assembly.GetTypes();
                } catch(ReflectionTypeLoadException e) {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                Type match = types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name && !t.IsAbstract);
                if(match != null)
                    return match;
            }
            return null;
        }

        void IDocumentOwner.Close(IDocumentContent documentContent, bool force) {
            documents.FirstOrDefault(d => ReferenceEquals(d.ViewModel, documentContent))?.Close(force);
        }

        internal void OnActivated(WindowDocument document) {
            ActiveDocument = document;
        }
        internal void OnClosed(WindowDocument document) {
            documents.Remove(document);
            if(ReferenceEquals(activeDocument, document))
                ActiveDocument = null;
        }

        internal sealed class WindowDocument : IDocument {
            readonly WindowedDocumentUIService owner;
            readonly Window window;
            readonly object view;
            bool forceClose;
            object title;

            public WindowDocument(WindowedDocumentUIService owner, Window window, object view, object viewModel) {
                this.owner = owner;
                this.window = window;
                this.view = view;
                ViewModel = viewModel;
                DestroyOnClose = true;
                window.Activated += (s, e) => owner.OnActivated(this);
                window.Closing += OnClosing;
                window.Closed += OnClosed;
            }

            public object ViewModel { get; private set; }
            public object Id { get; set; }
            public object Content { get { return view; } }
            public bool DestroyOnClose { get; set; }
            public object Title {
                get { return title; }
                set {
                    title = value;
                    window.Title = value?.ToString() ?? string.Empty;
                }
            }

            public void Show() {
                window.Show();
                window.Activate();
            }
            public void Hide() {
                window.Hide();
            }
            public void Close(bool force = true) {
                forceClose = force;
                try {
                    window.Close();
                } finally {
                    forceClose = false;
                }
            }
            internal void Activate() {
                if(!window.IsVisible)
                    window.Show();
                window.Activate();
            }

            void OnClosing(object sender, CancelEventArgs e) {
                if(!forceClose && ViewModel is IDocumentContent content) {
                    content.OnClose(e);
                    if(e.Cancel)
                        return;
                }
                if(!DestroyOnClose) {
                    e.Cancel = true;
                    window.Hide();
                }
            }
            void OnClosed(object sender, EventArgs e) {
                owner.OnClosed(this);
                if(ViewModel is IDocumentContent content)
                    content.OnDestroy();
            }
        }
    }
}
