/*
 * Code-behind for a document view that exposes an Id, a Title and a fixed dock state. Its grid and
 * lookup event handlers are attached but have empty bodies, so only component setup and key
 * forwarding run here.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views;

/// <summary>
/// Interaction logic for detailffactureView.xaml.
/// </summary>
public partial class detailffactureView
{
    public detailffactureView()
    {
        try { 

            InitializeComponent();

        }
        catch (Exception)
        {
        }
    }
    public string Id { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// State is computed rather than stored: every read returns DockState.Document, and there is no
    /// setter.
    /// </summary>
    public Syncfusion.Windows.Tools.Controls.DockState State => Syncfusion.Windows.Tools.Controls.DockState.Document;
    private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
    {
    }
    private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
    {
    }
    private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
    {
    }
    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Passes the preview key event on to this control's base OnPreviewKeyDown; any
            // exception it raises is caught and discarded.
            base.OnPreviewKeyDown(e);
        }
        catch (Exception)
        {
        }
    }
    private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }
    private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
    {
    }
    private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
    {
    }
}
