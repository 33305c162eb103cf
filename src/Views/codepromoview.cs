/*
 * Window that uses the codepromoViewModel passed to its constructor as its DataContext, so its
 * controls bind to that view model rather than to this class. It keeps a lazily created
 * departmentContext and a Mypromoid, which nothing in this class reads or sets. Pressing Enter
 * moves focus to the next element, and Button_Click closes the window.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Utils;
using Syncfusion.Windows.Tools.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using FastReport;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Galvalia.Model;

namespace Galvalia.Views;

public partial class codepromoView : Window, INotifyPropertyChanged
{
    private departmentContext _context;

    /// <summary>
    /// Created on first read and kept for the life of the window.
    /// </summary>
    protected departmentContext mycontext
    {
        get { return _context ?? (_context = new departmentContext()); }
        set
        {
            _context = value;
            OnPropertyChanged("mycontext");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public int Mypromoid { get; set; }

    /// <summary>
    /// Exceptions from InitializeComponent or from setting DataContext are caught and discarded, so
    /// the window can open only partly built.
    /// </summary>
    public codepromoView(codepromoViewModel ctt)
    {
        try
        {
            InitializeComponent();
            DataContext = ctt;
        }
        catch (Exception ce)
        {
        }
    }

    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter moves focus to the next element and is marked handled so other handlers on the
            // route ignore it.
            if (e.Key == Key.Enter)
            {
                var focusedControl = Keyboard.FocusedElement as UIElement;
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                if (focusedControl != null)
                {
                    focusedControl.MoveFocus(request);
                }

                e.Handled = true;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
    }

    private void Button_Click_2(object sender, RoutedEventArgs e)
    {
    }

    private void Button_Click_3(object sender, RoutedEventArgs e)
    {
    }

    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
