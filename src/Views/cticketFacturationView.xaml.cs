/*
 * Code-behind for a ticket invoicing grid. Pressing Enter moves to the next cell instead of the
 * key's usual behaviour. Changing the grid selection calls AfficherDetails on the
 * cfacturationticketViewModel held as DataContext. Exceptions from these handlers are swallowed.
 */
using Dapper;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Data.Utils;
using System.Data.Common;
using System.Diagnostics.Contracts;
using System.ServiceProcess;
using System.Security.Policy;

namespace Galvalia.Views;

/// <summary>
/// Logique d'interaction pour cticketFacturationView.xaml
/// </summary>
public partial class cticketFacturationView : UserControl
{
    public cticketFacturationView()
    {
        try
        {
            // A failure while loading the XAML is discarded, leaving the control without content.
            InitializeComponent();
        }
        catch (Exception ex)
        {
        }

    }

    private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
    {

    }

    private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
    {

    }

    private void TableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
    {

    }

    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter is marked handled after moving, so the grid does not process the key again.
            if (e.Key == Key.Enter)
            {
                (sender as TableView).MoveNextCell();

                e.Handled = true;
            }

            // Runs the control's own preview key logic for every key, Enter included.
            base.OnPreviewKeyDown(e);
        }
        catch (Exception ex)
        {
        }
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

    private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
    private void gridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
    {

    }
    private void gridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
    {
        try
        {
            var items = gridControl.SelectedItems;
            var x = (DataContext as Galvalia.ViewModels.cfacturationticketViewModel);
            // If DataContext is another type, x is null and the exception from this call is
            // swallowed, so no details are shown.
            x.AfficherDetails();
        }
        catch (Exception ex)
        {
        }
    }
}
