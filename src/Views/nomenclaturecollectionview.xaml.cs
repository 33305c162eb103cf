/*
 * Code-behind for a docked view that builds its XAML content and exposes an Id, a Title and a
 * fixed dock state. Its two grid event handlers are empty, so cell appearance and display text
 * stay as the grid sets them.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.ViewModels;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.XlsIO;
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.Native;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour nomenclatureCollectionView.xaml
    /// </summary>
    public partial class nomenclatureCollectionView : UserControl
    {
        public nomenclatureCollectionView()
        {
            try
            {
                // Any error while loading the XAML is discarded, so the control can appear empty
                // with no message.
                InitializeComponent();
            }
            catch (Exception)
            {
            }

        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
        }

        private void gridControl_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
        }

        /// <summary>
        /// Plain settable values with no logic, held for whatever host places this view.
        /// </summary>
        public string Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Always returns Document, whatever the control's actual placement.
        /// </summary>
        public DockState State
        {
            get { return DockState.Document; }
        }
    }
}
