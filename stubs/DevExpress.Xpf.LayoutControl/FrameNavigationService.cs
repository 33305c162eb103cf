// Stand-in for DevExpress WPF WindowsUI navigation (not served by any registry here): the navigation service
// the views declare on a NavigationFrame. Navigate finds the view by its type name, gives its view model the
// parent view model and the parameter, and shows it in the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.WindowsUI.Navigation
{
    public class FrameNavigationService : ServiceBase, INavigationService
    {
        public static readonly DependencyProperty FrameProperty = DependencyProperty.Register(nameof(Frame), typeof(NavigationFrame), typeof(FrameNavigationService));

        /// <summary>The frame that shows the views (the frame the service is attached to when not set).</summary>
        public NavigationFrame Frame { get => (NavigationFrame)GetValue(FrameProperty) ?? AssociatedObject as NavigationFrame; set => SetValue(FrameProperty, value); }

        public bool CanGoBack => Frame?.CanGoBack ?? false;
        public object Current => (Frame?.Content as FrameworkElement)?.DataContext ?? Frame?.Content;

        public void GoBack() => Frame?.GoBack();

        public void Navigate(string viewType, object viewModel, object param, object parentViewModel, bool saveToJournal)
        {
            var frame = Frame;
            if (frame == null) throw new InvalidOperationException("FrameNavigationService has no Frame.");
            object view = CreateView(viewType);
            if (view is FrameworkElement element)
            {
                if (viewModel != null) element.DataContext = viewModel;
                else viewModel = element.DataContext;
            }
            else if (view == null)
                view = viewModel;
            if (parentViewModel != null && viewModel is ISupportParentViewModel child && !ReferenceEquals(viewModel, parentViewModel))
                child.ParentViewModel = parentViewModel;
            if (param != null && viewModel is ISupportParameter withParameter)
                withParameter.Parameter = param;
            frame.Navigate(view, param, saveToJournal);
        }

        static object CreateView(string viewType)
        {
            if (string.IsNullOrEmpty(viewType)) return null;
            var type = FindType(viewType) ?? throw new InvalidOperationException(string.Format("View '{0}' not found.", viewType));
            return Activator.CreateInstance(type);
        }

        static Type FindType(string name)
        {
            var assemblies = new List<Assembly>();
            if (Assembly.GetEntryAssembly() != null) assemblies.Add(Assembly.GetEntryAssembly());
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !assemblies.Contains(a)));
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var match = types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name && !t.IsAbstract);
                if (match != null) return match;
            }
            return null;
        }
    }
}
