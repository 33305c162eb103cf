/*
 * Code-behind for a client editing control that connects tab changes, buttons and links to the
 * clientViewModel held in DataContext. It also opens related windows for conventions, categories,
 * history and addresses, and fills latitude and longitude from a geocoding request or a map
 * picker. The constructor stores an optional prospect. UserControl_Loaded passes that prospect to
 * the view model and only then sets isloadeed, which TabControl_SelectionChanged checks before it
 * forwards the tab index to EditOrder. MyDataContext is read lazily from DataContext by the first
 * handler that needs it.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Controls;
using System.Windows;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour clientView.xaml
    /// </summary>
    public partial class clientView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Cached view model. It stays null while DataContext is not a clientViewModel, so each
        /// user of it repeats the cast on later calls.
        /// </summary>
        clientViewModel MyDataContext;
        /// <summary>
        /// Key appended to every geocoding URL and handed to CarteInteractiveWindow, so both use
        /// the same value.
        /// </summary>
        private readonly string _apiKey = "TON_API_KEY";
        private Model.prospect prospect;
        /// <summary>
        /// Set at the end of UserControl_Loaded. Until then, tab changes are ignored, so selections
        /// raised while the control is being built never reach EditOrder.
        /// </summary>
        private bool isloadeed;
        /// <summary>
        /// A modeid above zero hides the three new and save buttons. Zero or a negative value keeps
        /// them visible.
        /// </summary>
        public clientView(int modeid = 0, Model.prospect prospect=null)
        {
            try
            {
                InitializeComponent();
                // When this flag is set, the client code box becomes editable. Otherwise its
                // IsReadOnly stays as declared in the XAML.
                if (mydbinit.codeclientaleatoire)
                {
                    txtcode.IsReadOnly = false;
                }
                tabControl.SelectionChanged += TabControl_SelectionChanged;
                if (modeid > 0)
                {
                    btsavenew.Visibility = Visibility.Hidden;
                    buttonnew.Visibility = Visibility.Hidden;
                    btsaveclose.Visibility = Visibility.Hidden;
                }
                this.prospect = prospect;
                // The family and sub-family tariff field shows only when mydbinit.modemultitarif
                // equals 2. For any other value it is collapsed and takes no layout space.
                txttariffamillesousfamille.Visibility = (mydbinit.modemultitarif == 2 ? Visibility.Visible : Visibility.Collapsed);
               }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// After loading, sets Loadedcommande and calls EditOrder with the new tab index. An index
        /// of -1 (no tab selected) is ignored.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                if (tabControl.SelectedIndex < 0)
                {
                    return;
                }
                if (!isloadeed)
                {
                    return;
                }
                if(MyDataContext == null)
                {
                     MyDataContext = this.DataContext as clientViewModel
                    ;
                }
                 if (MyDataContext != null)
                {
                    MyDataContext.Loadedcommande = true;
                    MyDataContext.EditOrder(tabControl.SelectedIndex);
                }
            }
            catch (Exception ex)
            {

            }
        }

        public string Title { get; set; }

        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Closes the lookup popup when a value not in the list is entered. The event arguments are
        /// left untouched.
        /// </summary>
        private void LookUpEdit_ProcessNewValue(DependencyObject sender, ProcessNewValueEventArgs e)
        {
            ((DevExpress.Xpf.Grid.LookUp.LookUpEdit)sender).ClosePopup();
        }

        private void DXTabControl_SelectionChanged_1(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_2(object sender, TabControlSelectionChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.KeyboardManager.LaunchOnScreenKeyboard();
            }
            catch (Exception ex)
            {

            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the convention dialog modally for the current client's clientid. Nothing opens
        /// while IsNew() is true.
        /// </summary>
        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                var u = this.DataContext as clientViewModel;
                if (u != null && !u.IsNew())
                {
                    var w = new bonconventionView(0, u.Entity.clientid);
                    try
                    {
                        // The first open MetroWindow becomes the owner, so the dialog stays above
                        // it. If none is found, the dialog opens without an owner.
                        var owner = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (owner != null)
                        {
                            w.Owner = owner;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    w.ShowDialog();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes only when this control is a Window's direct content. Hosted in any other
                // container, the click does nothing.
                if(this.Parent is  Window)
                {
                     Window o = (this.Parent as Window);
                    if (o != null)
                    {
                        o.Close();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Hands the constructor's prospect to the view model through setechantillon once
        /// DataContext is available. isloadeed is set afterwards, even when there is no prospect or
        /// no view model.
        /// </summary>
        private  void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (prospect != null)
                {
                    var t = this.DataContext as clientViewModel;
                    if (t != null)
                    {
                        t.setechantillon(prospect);
                    }
                }
                isloadeed = true;
            }
            catch (Exception ex)
            {

            }
        }

        private void btnewcategorie_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The category window opens only when a clientViewModel is bound.
                if (!(this.DataContext is clientViewModel))
                {
                    return;
                }
                var c = new clientcategorieView();
                Window y = new Window();
                y.Content = c;
                y.Title = "Categories Client";
                y.Closed += Wpp_Closed;
                mydbinit.Showwindow(y);
            }
            catch (Exception ex)
            {

            }
        }

        private void Wpp_Closed(object sender, EventArgs e)
        {
            try
            {
                var u = this.DataContext as clientViewModel;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Sends the address text to the Google Geocoding service and, when the status is OK,
        /// writes the first result's coordinates into the two boxes. Any other status leaves them
        /// unchanged.
        /// </summary>
        private async void getlocalistation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string adresse = txtadresselocalisation.Text ?? "";
                // The address is escaped so that spaces and commas survive in the query, e.g. "12
                // rue X" becomes "12%20rue%20X".
                string url = $"https://maps.googleapis.com/maps/api/geocode/json?address={Uri.EscapeDataString(adresse)}&key={_apiKey}";

                using (HttpClient client = new HttpClient())
                {
                    string response = await client.GetStringAsync(url);
                    JsonElement json = JsonDocument.Parse(response).RootElement;

                    if (json.GetProperty("status").GetString() == "OK")
                    {
                        JsonElement result = json.GetProperty("results")[0];
                        JsonElement location = result.GetProperty("geometry").GetProperty("location");

                        // ToString on a JSON number returns its raw text, so the coordinate is
                        // copied exactly as the service wrote it, with a dot as the decimal
                        // separator.
                        txtLatitude.Text = location.GetProperty("lat").ToString();
                        txtLongitude.Text = location.GetProperty("lng").ToString();

                        // Deuxième effet : récupérer ville/pays
                        foreach (var c in result.GetProperty("address_components").EnumerateArray())
                        {
                            // types is a JSON array. Its text form is searched by substring, so a
                            // component matches if any of its types contains the word.
                            string type = c.GetProperty("types").ToString();
                            if (type.Contains("locality"))
                            {
                                string ville = c.GetProperty("long_name").GetString();
                            }
                            if (type.Contains("country"))
                            {
                                string pays = c.GetProperty("long_name").GetString();
                            }
                        }
                    }
                    else
                    {
                     
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void BtnEditLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Lire latitude/longitude si présentes
                double.TryParse(txtLatitude.Text, out double lat);
                // As with the latitude, text that does not parse in the current culture (blank, or
                // another decimal separator) leaves 0, and the map opens at 0 for that axis.
                double.TryParse(txtLongitude.Text, out double lng);

                var dlg = new CarteInteractiveWindow(lat, lng, _apiKey);

                if (dlg.ShowDialog() == true)
                {
                    // F6 keeps six decimals, e.g. 36.8064948 becomes "36.806495", formatted in the
                    // current culture.
                    txtLatitude.Text = dlg.Latitude.ToString("F6");
                    txtLongitude.Text = dlg.Longitude.ToString("F6");
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void BtnOpenInBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string url = "https://www.google.com/maps?q=" + Uri.EscapeDataString(txtadresselocalisation.Text ?? "");
                // UseShellExecute lets the shell open the URL in the default browser instead of
                // starting it as a program.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {

            }
        }

        private void tabControl_SelectionChanged_1(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // When the tab at index 5 is selected, a new AdresseClientWindow for the stored
                // client is created in frameadresse each time. A new client gets nothing.
                if (tabControl.SelectedIndex==5)
                {
                    var u = this.DataContext as clientViewModel;
                    if (u != null && !u.IsNew())
                    {
                        frameadresse.Content= new AdresseClientWindow(u.Entity.clientid);
                    }
                }
            }
            catch (Exception ex)
            {
                     
            }
        }

        /// <summary>
        /// Opens a maximized history window for the current client, titled with the client's name
        /// and current balance.
        /// </summary>
        private void btnHistorique_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as clientViewModel;
                }
                if ((MyDataContext == null) || (MyDataContext.Entity == null))
                {
                    DXMessageBox.Show("Aucun client selectionné");
                    return;
                }
                // A new client returns silently, without the message shown above.
                if (MyDataContext.IsNew())
                {
                    return;
                }
                // In "# ##0.000" the space is a literal character, e.g. 1234.5 gives "1 234.500"
                // where the culture's decimal separator is a dot.
                var u = new ResumeClientWindow(MyDataContext.Entity?.clientid ?? 0,string.Format("{0}   /// (Solde Actuel={1})", MyDataContext.Entity?.nom ?? "(client)", MyDataContext?.Entity.solde.ToString("# ##0.000") ?? "0")); 
                Window y = new Window();
                y.Content = u;
                y.WindowState = WindowState.Maximized;
                y.Title = "Historique Client"; 
                mydbinit.Showwindow(y);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
