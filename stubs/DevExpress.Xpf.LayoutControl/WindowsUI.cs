// Stand-in for DevExpress WPF WindowsUI navigation and navigation controls (not served by any registry here):
// a NavigationFrame that shows the content it navigates to, keeps a back journal and raises
// Navigating/Navigated; a tile navigation pane of plain buttons. No animation, theming or drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.WindowsUI.Navigation;

namespace DevExpress.Xpf.WindowsUI.Navigation
{
    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs(object content, object parameter) { Content = content; Parameter = parameter; }
        public object Content { get; private set; }
        public object Parameter { get; private set; }
        public bool Cancel { get; set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, object parameter) { Content = content; Parameter = parameter; }
        public object Content { get; private set; }
        public object Parameter { get; private set; }
    }

    public delegate void NavigatingEventHandler(object sender, NavigatingEventArgs e);
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
}

namespace DevExpress.Xpf.WindowsUI
{
    /// <summary>Shows the content it navigates to; keeps a journal for GoBack.</summary>
    public class NavigationFrame : ContentControl
    {
        readonly Stack<KeyValuePair<object, object>> back = new Stack<KeyValuePair<object, object>>();

        public object Parameter { get; private set; }
        public bool CanGoBack => back.Count > 0;

        public event NavigatingEventHandler Navigating;
        public event NavigatedEventHandler Navigated;

        /// <summary>Shows content (Navigating may cancel); the shown content goes to the back journal when saveToJournal.</summary>
        public bool Navigate(object content, object parameter = null, bool saveToJournal = true)
        {
            return Show(content, parameter, saveToJournal ? back : null);
        }

        public void GoBack()
        {
            if (!CanGoBack) return;
            var entry = back.Peek();
            if (Show(entry.Key, entry.Value, null)) back.Pop();
        }

        bool Show(object content, object parameter, Stack<KeyValuePair<object, object>> journal)
        {
            var navigating = new NavigatingEventArgs(content, parameter);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel) return false;
            if (journal != null && Content != null)
                journal.Push(new KeyValuePair<object, object>(Content, Parameter));
            Parameter = parameter;
            Content = content;
            Navigated?.Invoke(this, new NavigationEventArgs(content, parameter));
            return true;
        }
    }
}

namespace DevExpress.Xpf.Navigation
{
    /// <summary>A navigation button: a plain WPF Button.</summary>
    public class NavButton : Button
    {
    }

    /// <summary>A pane of navigation buttons shown in a row.</summary>
    [ContentProperty(nameof(NavButtons))]
    public class TileNavPane : ContentControl
    {
        readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

        public TileNavPane()
        {
            NavButtons.CollectionChanged += (s, e) =>
            {
                panel.Children.Clear();
                foreach (var button in NavButtons) panel.Children.Add(button);
            };
            Content = panel;
        }

        public ObservableCollection<NavButton> NavButtons { get; } = new ObservableCollection<NavButton>();
    }
}
