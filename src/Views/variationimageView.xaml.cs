using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Images of one variation (web colour) of the product shown by produitimageView: the colour is
    /// the view's Selectedprodvariation, the list its variationgallery, and the focused image
    /// becomes the view's Selectedvprouitimage (SetSelectedUrl).
    /// </summary>
    public partial class variationimageView : Window
    {
        produitimageView parentview;

        public variationimageView(produitimageView _parentview)
        {
            try
            {
                InitializeComponent();
                parentview = _parentview;
                DataContext = parentview;
                if (parentview == null)
                    return;
                Title = parentview.Selectedprodvariation?.couleurlibelle;
                parentview.remplirvriationsgallery();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void gridvariation_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            parentview?.SetSelectedUrl(gridvariation.CurrentItem as produitimage);
        }
    }
}
