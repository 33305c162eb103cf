/*
 * Code-behind for a user control hosting a DevExpress grid. The constructor shows any load error
 * in a message box instead of throwing. Cell validation rejects negative values in discount
 * columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Galvalia.ViewModels;

namespace Galvalia.Views;

public partial class promomanagerView : UserControl
{
    public promomanagerView()
    {
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
    
    private void Button_Click(object sender, RoutedEventArgs e)
    {
    }
    
    private void gridControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }
    
    private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
    {
    }
    
    private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
    {
        try
        {
            // This applies to every column whose field name starts with "remiseduau". A null value
            // converts to 0 and passes. A value that cannot convert throws, the empty catch
            // swallows it, and the cell stays valid.
            if (e.Column.FieldName.StartsWith("remiseduau"))
            {
                if (Convert.ToDecimal(e.Value) < 0)
                {
                    e.IsValid = false;
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.ErrorContent = "Remise non valide";
                    return;

                }

            }

        }
        catch (Exception)
        {
        }
    }
}
