/*
 * Code-behind for a WPF user control whose layout and bindings come from its XAML. The constructor
 * builds that visual tree, and the class supplies handler methods the markup can attach to grid
 * row validation, new rows, invalid rows, key presses and focus changes. Further handlers cover a
 * lookup editor's loading and popup opening, and a Windows Forms host's child changes.
 */
using System;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using DevExpress.Mvvm;
using System.Dynamic;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Application = System.Windows.Application;
using DevExpress.Xpf.Editors;
using DevExpress.Mvvm.Native;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour masterreportCollectionView.xaml
    /// </summary>
    public partial class masterreportCollectionView : UserControl
    {
        public masterreportCollectionView()
        {

            try
            {
                // InitializeComponent parses the XAML and assigns the named elements; any
                // exception it throws is caught and dropped, so the constructor still returns
                // normally.
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {

        }

        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {

        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }
    }
}
