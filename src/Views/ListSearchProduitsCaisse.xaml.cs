/*
 * Shows a product search list over a grid split into left, center and right areas, and makes "full
 * width" columns take up whatever space the fixed columns leave in their area. The constructor
 * sets a ListProduitsViewModel as DataContext, loads the XAML and then hooks the grid's
 * SizeChanged event, so the column layout is worked out again each time the grid resizes. The
 * filter buttons send their Tag to the view model's ResetFilterC or ResetFilterT, and the clear
 * button empties the search text box.
 */
using DevExpress.Xpf.Core;
using DsxGridCtrl;
using Microsoft.Win32;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ListSearchProduitsCaisse.xaml
    /// </summary>
    public partial class ListSearchProduitsCaisse : UserControl
    {
        public ListSearchProduitsCaisse()
        {
            try
            {
                // The view model is created before InitializeComponent, so it is already the
                // DataContext when the XAML elements and their bindings are built.
                this.DataContext = new Galvalia.ViewModels.ListProduitsViewModel(false,true);
                InitializeComponent();
                var roles = DataContext;

                // The grid must exist before this subscription, so it has to come after
                // InitializeComponent.
                sfgrid.SizeChanged += PART_ListViewLeft_SizeChanged;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Runs in two passes: it first measures the fixed columns in each area, then shares each
        /// area's remaining width evenly among that area's full-width columns.
        /// </summary>
        private void PART_ListViewLeft_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double widthArea1 = 0;
                double widthArea2 = 0;
                double widthArea3 = 0;
                DsxColumn col;
                List<DsxColumn> mycalcul = new List<DsxColumn>();



                // Each column is cast to DsxColumn. A fixed column adds its ActualWidth to its
                // area's total, and a full-width column is set aside for the second pass.
                foreach (GridViewColumn cg in sfgrid.Columns)
                {
                    col = cg as DsxColumn;

                    if (col.IsFullWidth == false)
                    {
                        switch (col.ColumnArea)
                        {
                            case EArea.AreaLeft:
                                widthArea1 = widthArea1 + col.ActualWidth;
                                break;
                            case EArea.AreaCenter:
                                widthArea2 = widthArea2 + col.ActualWidth;
                                break;
                            case EArea.AreaRight:
                                widthArea3 = widthArea3 + col.ActualWidth;
                                break;
                        }
                    }
                    else
                    {
                        mycalcul.Add(col);
                    }
                }

                // The free space in an area is the width of that area's list view minus its fixed
                // columns. For example, a left list 500 wide with fixed columns of 120 and 80
                // leaves 300, so two full-width left columns get 150 each.
                double widthtotLeft = sfgrid.PART_ListViewLeft.ActualWidth - widthArea1;
                double widthtotCenter = sfgrid.PART_ListViewCenter.ActualWidth - widthArea2;
                double widthtotRight = sfgrid.PART_ListViewRight.ActualWidth - widthArea3;

                // This value is the whole grid width minus only the left fixed columns. It is used
                // as a first width that the area switch below overwrites.
                double widthtot = sfgrid.ActualWidth - widthArea1;

                foreach (DsxColumn col2 in mycalcul)
                {
                    // Columns are looked up by ColIndex, so each column's ColIndex must match its
                    // position in sfgrid.Columns. The divisor is never zero here, because each
                    // matching area count includes col2 itself.
                    sfgrid.Columns[col2.ColIndex].Width = widthtot / mycalcul.Count;
                    switch (col2.ColumnArea)
                    {
                        case EArea.AreaLeft:
                            // The count covers only full-width columns in the left area, so fixed
                            // left columns do not reduce each share.
                            sfgrid.Columns[col2.ColIndex].Width = widthtotLeft / mycalcul.Where(x => x.ColumnArea == EArea.AreaLeft).Count();
                            break;
                        case EArea.AreaCenter:
                            sfgrid.Columns[col2.ColIndex].Width = widthtotCenter / mycalcul.Where(x => x.ColumnArea == EArea.AreaCenter).Count();
                            break;
                        case EArea.AreaRight:
                            sfgrid.Columns[col2.ColIndex].Width = widthtotRight / mycalcul.Where(x => x.ColumnArea == EArea.AreaRight).Count();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Empties the search text box.
        /// </summary>
        private void PART_Clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PART_TextBox.Clear();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends the clicked button's Tag to ResetFilterC. If the DataContext is not a
        /// ListProduitsViewModel, the call throws and the exception's message is shown.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button but = (Button)sender;
                (this.DataContext as Galvalia.ViewModels.ListProduitsViewModel).ResetFilterC(but.Tag);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Works the same way as Button_Click, but calls ResetFilterT instead.
        /// </summary>
        private void Button_Click2(object sender, RoutedEventArgs e)
        {
            try
            {
                Button but = (Button)sender;
                (this.DataContext as Galvalia.ViewModels.ListProduitsViewModel).ResetFilterT(but.Tag);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
