/*
 * Code-behind for the product editing screen. The constructor reads user rights and mydbinit
 * settings to show, hide or lock purchase, margin, discount and stock controls, and to hide the
 * creation and save buttons when a modeid is given. Most handlers first take the ProduitViewModel
 * from DataContext into Mydatacontext and then query its mycontext or open other views on its
 * Entity. The product search sets Entity.produitid and calls myrefresh, and closing the min/max
 * dialog refreshes the same view model. The web send builds one product record priced with the
 * active promotion's discount and posts it through ProduitService.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitView.xaml
    /// </summary>
    public partial class produitView : UserControl
    {
        public produitView(int modeid = 0)
        {
            
            try
            {
                InitializeComponent();
                // show is true when the "showinfoachat" right check fails, and in that case the
                // purchase block, margins, average price and last purchase are hidden.
                bool show = !mydbinit.verifdroitbyname("showinfoachat");
                grachat.Visibility= show ? Visibility.Hidden: Visibility.Visible;
                lbpmarge.Visibility = show ? Visibility.Hidden: Visibility.Visible;
                lbvmarge.Visibility = show ? Visibility.Hidden : Visibility.Visible;
                // The margin spinners also need multi-tariff on with modemultitarif 0, so both
                // conditions and the right must hold for them to appear.
                bool ismulti = mydbinit.ismultitarif && mydbinit.modemultitarif == 0;
                spinpmarge.Visibility = show || !ismulti ? Visibility.Hidden : Visibility.Visible;
                spinvmarge.Visibility = show || !ismulti ? Visibility.Hidden : Visibility.Visible;
                lpamp.Visibility= show ? Visibility.Hidden : Visibility.Visible;
                ldernierachat.Visibility = show ? Visibility.Hidden : Visibility.Visible;
               // When mydbinit.mpgroupebynomchimique is set, the family and subfamily lookups
               // become read-only.
               if(mydbinit.mpgroupebynomchimique)
                {
                    lookfamille.IsReadOnly=true;
                    looksousfamille.IsReadOnly=true;
                }
                // Stock quantity is never edited here, whatever the settings.
                txtqtestock.IsReadOnly=true;
                // A positive modeid hides the duplicate, save-new, new and save-close buttons,
                // leaving only actions on the current product.
                if(modeid>0)
                {
                    btdupliquer.Visibility= Visibility.Hidden;
                    btsavenew.Visibility= Visibility.Hidden;
                    buttonnew.Visibility = Visibility.Hidden;
                    btsaveclose.Visibility= Visibility.Hidden;
                }
                // These controls use Collapsed rather than Hidden, so they take no layout space
                // when off.
                grsoldeactuel.Visibility=mydbinit.issoldepromo?Visibility.Visible: Visibility.Collapsed;
                lbremise.Visibility = mydbinit.remiseinficheproduit?Visibility.Visible: Visibility.Collapsed;
                // The second discount and net price boxes need both the in-sheet discount setting
                // and multi-tariff mode 0.
                txtremise2.Visibility = mydbinit.ismultitarif && mydbinit.modemultitarif == 0 && mydbinit.remiseinficheproduit? Visibility.Visible : Visibility.Collapsed;
                lbttcnet.Visibility = mydbinit.remiseinficheproduit? Visibility.Visible : Visibility.Collapsed;
                txtttcnet2.Visibility = mydbinit.ismultitarif && mydbinit.modemultitarif == 0 && mydbinit.remiseinficheproduit?Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Filled lazily from DataContext by the handlers that use it. Once set it is reused and
        /// DataContext is not read again, so a later DataContext change does not reach those
        /// handlers.
        /// </summary>
        private ProduitViewModel Mydatacontext { get; set; }
        Brush brred = Brushes.Red;
        Brush brblack = Brushes.Black;

        private void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
          
        }

        /// <summary>
        /// When the lookup raises ProcessNewValue for typed text, the popup is closed.
        /// </summary>
        private void LookUpEdit_ProcessNewValue(DependencyObject sender, DevExpress.Xpf.Editors.ProcessNewValueEventArgs e)
        {
            ((DevExpress.Xpf.Grid.LookUp.LookUpEdit)sender).ClosePopup();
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

        /// <summary>
        /// The control closes its host only when it is the direct content of a Window. Inside any
        /// other container, Parent is not a Window and nothing happens.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(this.Parent is Window)
                {
                    Window win = this.Parent as Window;
                    if (win is not null) win.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Enter moves focus to the next element, like Tab. Marking it handled stops the key from
        /// reaching the focused editor or a default button.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request =new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus is not null) keyboardFocus.MoveFocus(request);
                    e.Handled = true;

                }
            }
            catch (Exception)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void myref_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // An empty reference is not checked and keeps its current colour.
                if(!string.IsNullOrEmpty(myref.Text))
                {
                     
                    if (Mydatacontext is null)
                    {
                        Mydatacontext = this.DataContext as ProduitViewModel;
                    }
                    if (Mydatacontext is null)
                    {
                        return;
                    }
                    // A new product has no id yet, so it is compared against every stored
                    // reference.
                    if (Mydatacontext.IsNew())
                    {
                        List<string> autrerefs = Mydatacontext.mycontext.produits.AsNoTracking().Select(x => x.reference).Distinct().ToList();
                        // Matches the text as typed, fully upper-cased or fully lower-cased. With
                        // "AbC" typed, a stored "AbC", "ABC" or "abc" turns it red, but a stored
                        // "aBc" does not.
                        if(autrerefs.Contains(myref.Text)|| autrerefs.Contains(myref.Text.ToUpper())|| autrerefs.Contains(myref.Text.ToLower()))
                        {
                            myref.Foreground = brred;
                        }
                        else
                        {
                            myref.Foreground = brblack;
                        }
                    }
                    else
                    {
                        // For a saved product, its own row is excluded by produitid, so its
                        // unchanged reference is not flagged as a duplicate of itself.
                        List<string> autrerefs = Mydatacontext.mycontext.produits.AsNoTracking().Where(x=>x.produitid!=Mydatacontext.Entity.produitid).Select(x => x.reference).Distinct().ToList();
                        if (autrerefs.Contains(myref.Text) || autrerefs.Contains(myref.Text.ToUpper()) || autrerefs.Contains(myref.Text.ToLower()))
                        {
                            myref.Foreground = brred;
                        }
                        else
                        {
                            myref.Foreground = brblack;
                        }
                    }
                    
                }
            }
            catch(Exception) 
            {

               
            }
        }

        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                string rftxt = txtsearch.Text;
                // Runs on every edit. Clearing the box after a match raises this event again with
                // empty text, which this guard skips.
                if(!string.IsNullOrEmpty(rftxt)) 
                {
                    if (Mydatacontext is null)
                    {
                        Mydatacontext = this.DataContext as ProduitViewModel;
                    }
                    if (Mydatacontext is null)
                    {
                        return;
                    }
                    // A hit on reference, barcode2 or produitcode selects the product, and when
                    // several rows match, the first one returned is taken.
                    var pd = Mydatacontext.mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt||x.barcode2==rftxt||x.produitcode==rftxt).FirstOrDefault();
                    if(pd is not null) 
                    {
                        txtsearch.Text = "";
                        // The found id is written onto the current entity before myrefresh, so the
                        // view model moves to the product that was found.
                        Mydatacontext.Entity.produitid= pd.produitid;
                        Mydatacontext.myrefresh();
                    } 
                }
            }
            catch(Exception)
            {

            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Mydatacontext is null)
                {
                    Mydatacontext = this.DataContext as ProduitViewModel;
                }
                if (Mydatacontext is null)
                {
                    return;
                }
                long mycodeid = 0;
                // The min/max dialog needs a stored produitid, so nothing opens for a product that
                // has not been saved.
                if (!Mydatacontext.IsNew())
                {
                    mycodeid = Mydatacontext.Entity.produitid;
                }
                else
                {
                    return;
                }
                var rr=new produitminmaxView(Mydatacontext, mycodeid);
                // Subscribing before the modal ShowDialog ensures Rr_Closed runs once the dialog
                // ends.
                rr.Closed += Rr_Closed;
                rr.ShowDialog();

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Rr_Closed(object? sender, EventArgs e)
        {
            try
            {
                // Reloads the view model after the dialog may have changed data, then rebuilds
                // taxes from the entity's taxefamilleid.
                Mydatacontext.myrefresh();
                Mydatacontext.Remplirtaxe(Mydatacontext.Entity.taxefamilleid);
            }
            catch (Exception)
            {

               
            }
        }

        /// <summary>
        /// Button form of the search in txtsearch_EditValueChanged, with the same three-field match
        /// and first-hit rule.
        /// </summary>
        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string rftxt = txtsearch.Text;
                if (!string.IsNullOrEmpty(rftxt))
                {
                    if (Mydatacontext is null)
                    {
                        Mydatacontext = this.DataContext as ProduitViewModel;
                    }
                    if (Mydatacontext is null)
                    {
                        return;
                    }
                    var pd = Mydatacontext.mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt || x.barcode2 == rftxt || x.produitcode == rftxt).FirstOrDefault();
                    if (pd is not null)
                    {
                        txtsearch.Text = "";
                        Mydatacontext.Entity.produitid = pd.produitid;
                        Mydatacontext.myrefresh();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void tabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 while no tab is selected, so it is not passed to EditOrder.
                if (tabControl.SelectedIndex < 0)
                {
                    return;
                }
                if (Mydatacontext is null)
                {
                    Mydatacontext = this.DataContext as ProduitViewModel;
                }
                if (Mydatacontext is not null)
                {
                    // EditOrder gets the tab index even for a new product; only the
                    // similar-products view below needs a saved one.
                    Mydatacontext.EditOrder(tabControl.SelectedIndex);
                }
                if (Mydatacontext is null || Mydatacontext.IsNew())
                {
                    return;
                }
                var mytablfound = tabControl.SelectedItem;
                if (mytablfound is not null && mytablfound is DevExpress.Xpf.Core.DXTabItem)
                {
                    var mytabledata = tabControl.SelectedItem as DevExpress.Xpf.Core.DXTabItem;
                    if(mytabledata is not null && mytabledata.Name== "tabsimilaire")
                    {
                        // A new codesimilaireView is built on each selection of the tab, so its
                        // content reflects the current Entity each time.
                        Framesimilaire.Content = new codesimilaireView(Mydatacontext.Entity);
                    } 
                }
            }
            catch (Exception)
            {

            }
        }

        private void btsaveremiseactuel_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void detachfrs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Mydatacontext is null)
                {
                    Mydatacontext = this.DataContext as ProduitViewModel;
                }
                if (Mydatacontext is null)
                {
                    return;
                }
                // Purchase information by supplier is only shown for a product that already
                // exists.
                if (Mydatacontext.IsNew())
                {
                    return;
                }
                mydbinit.Showwindow(new infoachatbyfrsView(Mydatacontext.Entity));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

      

        private void txtttcnet_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
         
           
        }
        /// <summary>
        /// Sends one product to the web shop with its promotional price. It shows a progress
        /// indicator, reads the active promotion, picks the discount of its current tier, builds a
        /// vproduitstockprix and passes it to UpdateProduitwebshopify. A produitid of zero or less
        /// returns before anything is shown.
        /// </summary>
        private async Task sendproductshopify(long produitid)
        {
            productupdateIndicator? myindicator=null;
            infoproduittoupdate myupdatemodel = new infoproduittoupdate();
            Services.ProduitService rr = new Services.ProduitService();

            try
            {

                // A separate departmentContext is opened here instead of the view model's context
                // and disposed when the send ends.
                using (departmentContext mycontext = new departmentContext())
                {
                    if (produitid <= 0)
                    {
                        return;
                    }
                    myindicator = new productupdateIndicator(100);
                    myindicator.Show();
                    // Single-item list so the promotion and category queries can filter with Any
                    // against it.
                    List<long> distproddid= new List<long>() { produitid };
                    decimal remisevente = 0;
                    // Among promotions flagged active whose datefin is today or later, the one
                    // ending last is used.
                    var codesoldepromo = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true && x.datefin >= DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();
                    List<detcodesoldepromo>? mylstdetloadpromo = null;
                    DateTime mystartpromo = DateTime.Now;

                    int Mycodepromoid = 0;
                    int choicepromo = 1;
                    if (codesoldepromo is not null)
                    {
                        Mycodepromoid = codesoldepromo.codesoldepromoid;
                        // Only the promotion detail rows for this product are loaded.
                        mylstdetloadpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && distproddid.Any(vv=>vv==x.produitid))).ToList();
                        // Tiers are tested from 5 down to 1, so the highest tier that is flagged
                        // active and whose start date has passed wins. With datedebut2 and
                        // datedebut3 both in the past and datedebut4 in the future, tier 3 is
                        // chosen. Without a promotion, or with no such tier, tier 1 is used.
                        choicepromo = codesoldepromo.Palieractif(mystartpromo);
                    }
                    // Category rows for the product, attached to the payload as lsproduit2s.
                    List<produitctview> listprodctegorie = mycontext.produitctviews.AsNoTracking().Where(x => distproddid.Any(vv => vv == x.produitid)).ToList();
                    try
                    {
                        var item = mycontext.produitsviews.AsNoTracking().Where(x => x.produitid == produitid).FirstOrDefault();

                        remisevente = 0;
                        decimal prix_remise = 0;
                        // Mycodepromoid stays 0 when no active promotion exists, so remisevente
                        // stays 0 and the full price is sent.
                        if (Mycodepromoid > 0)
                        {
                            var mydetfound = (mylstdetloadpromo.Where(x => x.produitid == produitid)).FirstOrDefault();
                            if (mydetfound is not null)
                            {
                                // The tier number selects one of the five discount columns of the
                                // detail row. Any other value leaves the discount at 0.
                                switch (choicepromo)
                                {
                                    case 1:
                                        remisevente = mydetfound.remise;
                                        break;
                                    case 2:
                                        remisevente = mydetfound.remise2;
                                        break;
                                    case 3:
                                        remisevente = mydetfound.remise3;
                                        break;
                                    case 4:
                                        remisevente = mydetfound.remise4;
                                        break;
                                    case 5:
                                        remisevente = mydetfound.remise5;
                                        break;
                                    default:
                                        break;

                                }
                            }
                        }
                        int requestCounter = 0;
                        // Discount is a percentage of the TTC price. For example, ttc_vente 200
                        // with remisevente 15 gives 200 × (1 − 0.15) = 170.
                        prix_remise = item.ttc_vente * (1 - (remisevente / 100));

                        requestCounter = 50;
                        // Each send waits two seconds first; the delay is awaited, so the screen
                        // stays responsive.
                        await Task.Delay(2000);
                        List<produitctview> ctl = listprodctegorie.Where(x => x.produitid == item.produitid).ToList();


                        // Sends both the full TTC price and the discounted price, with the applied
                        // percentage.
                        var myprodToadd = new vproduitstockprix()
                        {
                            produitid = item.produitid,
                            produitcode = item.produitcode,
                            reference = item.reference,
                            produitlibelle = item.produitlibelle,
                            categorylibelle = item.categorylibelle,
                            sousfamillelibelle = item.sousfamillelibelle,
                            prix_ttc = item.ttc_vente,
                            remise = remisevente,
                            prix_remise = prix_remise,
                            lsproduit2s = ctl

                        };
                        myupdatemodel.produittoupdate = myprodToadd;
                        var msg1 = await rr.UpdateProduitwebshopify(myupdatemodel);
                        if (requestCounter % 100 == 0)
                        {
                            Thread.Sleep(2000);
                        }

                    }
                    catch (Exception)
                    {
                        // On a failure while building or sending, the indicator is closed here.
                        myindicator.Close();
                    }
                }
                myindicator.Close();
            }
            catch(Exception)
            {
                // Outer catch closes the indicator for errors raised outside the inner block.
                myindicator.Close();
            }
           
        }
        /// <summary>
        /// async void, as event handlers must be. Any exception, including one from the awaited
        /// send, is caught here and swallowed.
        /// </summary>
        private async void btenvoiweb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                var vm = this.DataContext as ProduitViewModel;
                // Reads DataContext directly rather than through Mydatacontext. New products are
                // not sent.
                if (vm is null || vm.IsNew())
                {
                    return;
                }
                long produitid = vm.Entity.produitid;
                // A product with a positive webid is not sent again from this button.
                if (vm.Entity.webid>0)
                {
                    return;
                }
                // Only web API modes 3 and 4 send anything. In every other mode the view model is
                // still refreshed below.
                if (mydbinit.modewebApi == 3 || mydbinit.modewebApi==4)
                {
                    await sendproductshopify(produitid);
                }
                vm.myrefresh();
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Shows the image at the typed URL. Text that is not an absolute URI throws, the exception
        /// is caught, and the previous image stays. Empty text clears the image.
        /// </summary>
        private void txturlimage_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                try
                {
                    if(!string.IsNullOrEmpty(txturlimage.Text))
                    {
                        var imgUrl =$"{txturlimage.Text}";
                        txtimage.EditValue = new BitmapImage(new Uri(imgUrl, UriKind.Absolute));
                    }
                    else
                    {
                        txtimage.EditValue = null;
                    }

                }
                catch (Exception)
                {


                }
            }
            catch(Exception)
            {
            }
        }
    }
}
