/*
 * Edits a single product record through a view model that is supplied from outside as DataContext,
 * and chooses which controls show at construction. A positive mode hides the buttons for creating,
 * duplicating and saving, and a rights check by name hides the purchase-information controls. An
 * optional sample passed to the constructor is held until Loaded and then handed to the view
 * model. The search box and its button share one lookup that matches the typed text against three
 * product codes; on a hit it switches the view model to that product and refreshes it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitmpView.xaml
    /// </summary>
    public partial class produitmpView : UserControl
    {
        private Model.echantillon echantillon;

        public produitmpView(int modeid = 0,Model.echantillon echantillon = null)
        {
            try
            {
                InitializeComponent();
                // Any positive modeid, such as 1, hides these four buttons; 0 (the default) or a
                // negative value leaves them visible.
                if (modeid > 0)
                {
                    buttonnew.Visibility = Visibility.Collapsed;
                    btdupliquer.Visibility = Visibility.Collapsed;
                    btsavenew.Visibility = Visibility.Collapsed;
                    btsaveclose.Visibility = Visibility.Collapsed;
                }
                this.echantillon = echantillon;
                // This is true when the user lacks the named right. The grid is then Collapsed,
                // freeing its space, while the two labels are Hidden and keep their layout slot.
                bool modecachevisible = !mydbinit.verifdroitbyname("showinfoachat");
                grachat.Visibility = modecachevisible ? Visibility.Collapsed : Visibility.Visible;
                lpamp.Visibility = modecachevisible ? Visibility.Hidden : Visibility.Visible;
                ldernierachat.Visibility = modecachevisible ? Visibility.Hidden : Visibility.Visible;
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
        }

        private void LookUpEdit_ProcessNewValue(DependencyObject sender, DevExpress.Xpf.Editors.ProcessNewValueEventArgs e)
        {
            (sender as DevExpress.Xpf.Grid.LookUp.LookUpEdit).ClosePopup();
        }

        private void DXTabControl_SelectionChanged_1(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_2(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window closes only when this control is directly its content. If the control
                // is nested inside another panel, Parent is not a Window and the click does
                // nothing.
                if (Parent is Window)
                {
                    Window win = Parent as Window;
                    win?.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves focus to the next element, like Tab, and marking the key handled
                // stops the focused editor from also processing it.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is done here rather than in the constructor, which never sets DataContext;
                // if DataContext is not a ProduitViewModel when Loaded fires, the sample is not
                // applied.
                if (echantillon != null)
                {
                    var model = DataContext as ViewModels.ProduitViewModel;
                    model?.setechantillon(echantillon);
                }
            }
            catch (Exception)
            {
            }
        }

        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                string refer = txtsearch.Text;
                ViewModels.ProduitViewModel context = DataContext as ViewModels.ProduitViewModel;
                if (string.IsNullOrEmpty(refer))
                {
                    return;
                }
                context ??= DataContext as ViewModels.ProduitViewModel;
                if (context == null)
                {
                    return;
                }
                // AsNoTracking reads the row without attaching it to the context, because only its
                // produitid is used. When several rows match on reference, barcode2 or
                // produitcode, FirstOrDefault takes whichever row the database returns first.
                Model.produit prd = context.mycontext.produits.AsNoTracking().
                    Where(x =>
                    x.reference == refer
                    || x.barcode2 == refer
                     || x.produitcode == refer).FirstOrDefault();

                if (prd != null)
                {
                    // If clearing the text raises this handler again, it returns at the
                    // empty-string check, so no second lookup runs.
                    txtsearch.Text = "";
                    context.Entity.produitid = prd.produitid;
                    context.myrefresh();
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModels.ProduitViewModel context = DataContext as ViewModels.ProduitViewModel;
                string refer = txtsearch.Text;
                if (string.IsNullOrEmpty(refer))
                {
                    return;
                }
                context ??= DataContext as ViewModels.ProduitViewModel;
                if (context == null)
                {
                    return;
                }
                // This runs the same lookup as the search box handler, on demand.
                Model.produit prd = context.mycontext.produits.AsNoTracking().
                    Where(x =>
                    x.reference == refer
                    || x.barcode2 == refer
                     || x.produitcode == refer).FirstOrDefault();

                if (prd != null)
                {
                    txtsearch.Text = "";
                    context.Entity.produitid = prd.produitid;
                    context.myrefresh();
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
