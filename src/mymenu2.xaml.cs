/*
 * Builds the main menu control and routes menu clicks and dock panel events into a
 * DevAVDbViewModel. The constructor creates the view model from the documents group and the dock
 * layout manager, makes it the DataContext and, for a user who is not root, collapses each ribbon
 * group whose Myinitgroupe entry is inactive. Menu clicks find a backlink in Myinitlink by the
 * item's Header or Tag and pass it to MyNavigate. Close and load handlers use the static
 * DevAVDbViewModel.DefaultMenu to select, remove or open views by their Tag, and the tab-close
 * handlers call App.ClearMemoire.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.Win32;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
 
 

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour MyMenu.xaml
    /// </summary>
    public partial class MyMenu2 : UserControl, IDisposable
    {
        /// <summary>
        /// View model built in the constructor and also set as DataContext; the click handlers read
        /// it back through DataContext rather than through this field.
        /// </summary>
        DevAVDbViewModel devav;
        public MyMenu2()
        {
            try
            {
                InitializeComponent();
                
                // This must follow InitializeComponent, because DocumentsGroup and
                // dockLayoutManager1 are the named XAML elements that it creates and that the view
                // model receives.
                this.devav = new DevAVDbViewModel(this.DocumentsGroup, this.dockLayoutManager1);
                this.DataContext = this.devav;

               
                // Root users skip the per-group loop, so every group keeps its XAML visibility and
                // only the coil-stock group can be changed, in the else branch below.
                if (mydbinit.isroot == false)
                {
                    // Each entry pairs a libelle with isactif, and a libelle with no matching case
                    // is ignored. Once a group is collapsed, nothing in this loop makes it visible
                    // again, so a later active entry with the same libelle leaves it hidden, apart
                    // from the stockbobine branch.
                    foreach (var b in this.devav.Myinitgroupe)
                    {
                        switch (b.libelle)
                        {
                            case "navigation":
                                if (!b.isactif)
                                {
                                    this.navigationgroupe.Visibility = Visibility.Collapsed;
                                    this.navigationgroupe.Width = 0;
                                   
                                }
                                break;
                            case "fichier":
                                if (!b.isactif)
                                {
                                    this.fichiergroupe.Visibility = Visibility.Collapsed;
                                    this.fichiergroupe.Width = 0;
                                }
                                break;

                            case "general":
                                if (!b.isactif)
                                {
                                    this.generalgroupe.Visibility = Visibility.Collapsed;
                                    this.generalgroupe.Width = 0;
                                }
                                break;
                            case "initialisation":
                                if (!b.isactif)
                                {
                                    this.initialisationgroupe.Visibility = Visibility.Collapsed;
                                    this.initialisationgroupe.Width = 0;
                                }
                                break;
                            case "classification":
                                if (!b.isactif)
                                {
                                    this.classificationgroupe.Visibility = Visibility.Collapsed;
                                    this.classificationgroupe.Width = 0;
                                }
                                break;

                            case "soldepromo":
                                if (!b.isactif)
                                {
                                    this.promogroupe.Visibility = Visibility.Collapsed;
                                    this.promogroupe.Width = 0;
                                }
                                break;
                            case "vente":
                                if (!b.isactif)
                                {
                                    this.ventegroupe.Visibility = Visibility.Collapsed;
                                    this.ventegroupe.Width = 0;
                                }
                                break;
                            case "achat":
                                if (!b.isactif)
                                {
                                    this.achatgroupe.Visibility = Visibility.Collapsed;
                                    this.achatgroupe.Width = 0;
                                }
                                break;
                            case "finance":
                                if (!b.isactif)
                                {
                                    this.financegroupe.Visibility = Visibility.Collapsed;
                                    this.financegroupe.Width = 0;
                                }
                                break;
                            case "banque":
                                if (!b.isactif)
                                {
                                    this.banquegroupe.Visibility = Visibility.Collapsed;
                                    this.banquegroupe.Width = 0;
                                }
                                break;
                            case "production":
                                if (!b.isactif)
                                {
                                    // These four groups also hide their separator, so no divider
                                    // is left standing next to a group that has been removed.
                                    this.productiongroupe.Visibility=Visibility.Collapsed;
                                    this.productiongroupe.Width = 0;
                                    this.productionseparator.Visibility=Visibility.Collapsed;
                                    this.productionseparator.Width = 0;
                                }
                                break;
                            case "developpement":
                                if (!b.isactif)
                                {
                                    this.developpementgroupe.Visibility=Visibility.Collapsed;
                                    this.developpementgroupe.Width = 0;
                                    this.developpementseparator.Visibility=Visibility.Collapsed;
                                    this.developpementseparator.Width = 0;
                                 }
                                break;
                            case "chiffrage":
                                if (!b.isactif)
                                {
                                     this.chiffragegroupe.Visibility=Visibility.Collapsed;
                                    this.chiffragegroupe.Width = 0;
                                     this.chiffrageseparator.Visibility=Visibility.Collapsed;
                                    this.chiffrageseparator.Width = 0;
                                }
                                break;
                            case "stockbobine":
                                if (!b.isactif)
                                {
                                    this.stockbobinegroupe.Visibility=Visibility.Collapsed;
                                    this.stockbobinegroupe.Width = 0;
                                    this.stockbobineseparator.Visibility=Visibility.Collapsed;
                                    this.stockbobineseparator.Width = 0;
                                }
                                else if (mydbinit.isstockbybobine == true)
                                {
                                    this.stockbobinegroupe.Visibility = Visibility.Visible;
                                    this.stockbobineseparator.Visibility = Visibility.Visible;
                                }
                                break;
                            case "import":
                                if (!b.isactif)
                                {
                                    this.importgroupe.Visibility=Visibility.Collapsed;
                                    this.importgroupe.Width = 0;
                                 }
                                break;
                            case "journal":
                                if (!b.isactif) {
                                    // Journal, stock, statistique and web use Hidden rather than
                                    // Collapsed. Hidden still reserves the element's layout slot,
                                    // so setting Width to 0 is what removes the space here.
                                    this.journalgroupe.Visibility = Visibility.Hidden;
                                    this.journalgroupe.Width = 0;
                                }
                                break;
                            case "stock":
                                if (!b.isactif)
                                {
                                    this.stockgroupe.Visibility=Visibility.Hidden;
                                    this.stockgroupe.Width = 0;
                                }
                                break;
                            case "statistique":
                                if (!b.isactif)
                                {
                                    this.statistiquegroupe.Visibility=Visibility.Hidden;
                                    this.statistiquegroupe.Width = 0;
                                }
                                break;
                            case "web":
                                if (!b.isactif)
                                {
                                    this.webgroupe.Visibility = Visibility.Hidden;
                                    this.webgroupe.Width = 0;
                                }
                                break;

                        }
                    }
                }
                else if (mydbinit.isstockbybobine == true)
                {
                    // For root users this is the only change to group visibility: the coil-stock
                    // group and its separator appear when stock by coil is on.
                    this.stockbobinegroupe.Visibility = Visibility.Visible;
                    this.stockbobineseparator.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                // Any exception during construction, including one from InitializeComponent, is
                // shown in a message box, and the control keeps whatever state the code had
                // reached.
                DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Navigates by matching the clicked item's Header text against the libelle of each
        /// backlink. Any exception is swallowed, including the one raised when the sender is not a
        /// MenuItem or the DataContext is not the view model.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                DevAVDbViewModel myviewmodels = this.DataContext as DevAVDbViewModel;
                // FirstOrDefault gives null when no backlink has this libelle, and that null is
                // passed to MyNavigate unchanged. If several backlinks match, the first one in
                // Myinitlink wins.
                backlink mylink = myviewmodels.Myinitlink.Where(x => x.libelle == mi.Header.ToString()).FirstOrDefault();
                myviewmodels.MyNavigate(mylink);

            }
            catch (Exception)
            {

            }
        }

        private void CloseTabitem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Closing one tab only calls App.ClearMemoire, and any exception it throws is ignored.
        /// </summary>
        private void tcMdi_CloseButtonClick(object sender, CloseButtonEventArgs e)
        {
            try
            {

                App.ClearMemoire();


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closing all tabs takes the same path as closing a single tab.
        /// </summary>
        private void tcMdi_CloseAllTabs(object sender, CloseTabEventArgs e)
        {
            try
            {

                App.ClearMemoire();



            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Closing the other tabs also only calls App.ClearMemoire.
        /// </summary>
        private void tcMdi_CloseOtherTabs(object sender, CloseTabEventArgs e)
        {
            try
            {


                App.ClearMemoire();


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same lookup as OnMouseDown, but keyed on the item's Tag instead of its Header, and a
        /// wait cursor is shown while MyNavigate runs.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;

                try
                {if(mi.Tag.ToString() != "cblplanning")

                    {

                         // For the Tag "cblplanning" the cursor is neither set nor cleared here.
                         // The finally block repeats the same test, so it resets only an override
                         // that this handler made.
                         Mouse.OverrideCursor = Cursors.Wait;
                    }  
                    DevAVDbViewModel myviewmodels = this.DataContext as DevAVDbViewModel;
                    backlink mylink = myviewmodels.Myinitlink.Where(x => x.libelle == mi.Tag.ToString()).FirstOrDefault();
                    myviewmodels.MyNavigate(mylink);

                }
                finally
                {

                    // This runs even when navigation throws, so a failed navigation does not leave
                    // the wait cursor stuck. If Tag is null, this line throws again and the outer
                    // catch swallows it.
                    if (mi.Tag.ToString() != "cblplanning")
                        Mouse.OverrideCursor = null;

                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// In cash-register mode the header menu is emptied and the static DefaultMenu opens the
        /// "menuView" backlink. When no such link exists, nothing is opened.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mydbinit.iscaisse)
                {
                    this.headermenu.Items.Clear();
                    backlink mylink = DevAVDbViewModel.DefaultMenu.Myinitlink.Where(x => x.libelle == "menuView").FirstOrDefault();
                    if (mylink != null)
                    {
                        DevAVDbViewModel.DefaultMenu.MyNavigate(mylink);
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Uses the closed tab's Tag as an id for DefaultMenu.SelectByid, which is skipped when the
        /// Tag is null or empty. ClearMemoire runs in both cases. If the target is not a
        /// TabItemExt, the null reference is swallowed and ClearMemoire is skipped.
        /// </summary>
        private void tabControl_TabClosed(object sender, CloseTabEventArgs e)
        {
            try
            {
                var element = e.TargetTabItem as TabItemExt;
                if (element.Tag != null && element.Tag.ToString() != "")
                {
                     DevAVDbViewModel.DefaultMenu.SelectByid(element.Tag.ToString());
                     
                }
                App.ClearMemoire();
            }
            catch (Exception)
            {
            }
        }

        private void tabControl_SelectedItemChangedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var e1 = (e.NewSelectedItem as ContentControl).Content;
             }
            catch (Exception ex)
            {
            }
        }

        private void societegroupe_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Disposal only suppresses finalization. The view model and the panels are released by the
        /// close handlers, not here.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        private void tabControl_SelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Cancels closing for the panels tagged "accueilview" and "menuView", so the home view and
        /// the menu view stay open. If the item is not a LayoutPanel or has no Tag, the exception
        /// is swallowed and the close goes ahead.
        /// </summary>
        private void dockLayoutManager1_DockItemClosing(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            try
            {
                var item = e.Item as DevExpress.Xpf.Docking.LayoutPanel;
                string tag = item.Tag.ToString();
               
                
                  if (tag == "accueilview" || tag == "menuView" )
                {
                    e.Cancel = true;
                    return;
                }
               
            }
            catch (Exception ex)
            {

            }
            
        }
        /// <summary>
        /// Collects document panels depth-first into the caller's list, which is appended to and
        /// never cleared. A DocumentPanel is added and its children are not walked, a LayoutGroup's
        /// children are visited in order, and other item types add nothing. For example, a group
        /// holding [panel A, group [panel B]] yields A, then B.
        /// </summary>
        static void GetDocumentPanels(DevExpress.Xpf.Docking.BaseLayoutItem item, IList<DevExpress.Xpf.Docking.DocumentPanel> panels)
        {

            if (item is DevExpress.Xpf.Docking.DocumentPanel)
            {
                panels.Add((DevExpress.Xpf.Docking.DocumentPanel)item);
                return;
            }
            if (item is DevExpress.Xpf.Docking.LayoutGroup)
            {
                foreach (DevExpress.Xpf.Docking.BaseLayoutItem childItem in DevExpress.Xpf.Docking.LayoutItemsHelper.GetItems((DevExpress.Xpf.Docking.LayoutGroup)item))
                {
                    GetDocumentPanels(childItem, panels);
                }
            }
        }
        /// <summary>
        /// Clears DataContext and Content before RemovePanel so the removed panel no longer refers
        /// to the view or its view model. The view is then dropped from DefaultMenu by the panel's
        /// Tag.
        /// </summary>
        private void dockLayoutManager1_DockItemClosed(object sender, DevExpress.Xpf.Docking.Base.DockItemClosedEventArgs e)
        {
            try
            {
                DevExpress.Xpf.Docking.LayoutPanel b = e.Item as DevExpress.Xpf.Docking.LayoutPanel;
                if(b != null )
                {
                    // The Tag is read first, so a panel without a Tag throws before anything is
                    // cleared, and the exception is swallowed.
                    string tag = b.Tag.ToString();
                    b.DataContext = null;
                    b.Content = null;
                    dockLayoutManager1.DockController.RemovePanel(b);
                    DevAVDbViewModel.DefaultMenu.RemoveByid(tag);
                }
              
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Every docking drag is cancelled, so the user cannot move panels out of the layout that
        /// the code sets up.
        /// </summary>
        private void dockLayoutManager1_DockItemStartDocking(object sender, DevExpress.Xpf.Docking.Base.ItemCancelEventArgs e)
        {
            try
            {
                e.Cancel = true;
            }
            catch (Exception ex)
            {

            }
        }

        private void DocumentsGroup_SelectedItemChanged(object sender, DevExpress.Xpf.Docking.Base.SelectedItemChangedEventArgs e)
        {
            try
            {

                if (e.Item != null && e.Item.Tag != null)
                {
                    if (e.Item.Tag.ToString() == "planningprodView")
                    {

                    }
                }
                
            }
            catch (Exception)
            {
            }

        }
    }

}
