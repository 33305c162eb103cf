/*
 * Shows a Google Maps page in a WebView2 control with a draggable marker at the given coordinates,
 * and lets the user confirm a new position. The constructor stores the coordinates and key and
 * runs LoadMap once the window has loaded. LoadMap builds the page, writes it to a temp file and
 * navigates to it. On validation, the click handler calls the page's getPosition function, parses
 * the returned "lat,lng" text, stores the values behind Latitude and Longitude, and closes with
 * DialogResult true.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia
{
    public partial class CarteInteractiveWindow : Window
    {
        /// <summary>
        /// Hold the start position until validation overwrites them; callers read the confirmed
        /// values through Latitude and Longitude after the dialog returns true.
        /// </summary>
        private double _latitude;
        private double _longitude;
        private string _apiKey;

        public double Latitude => _latitude;
        public double Longitude => _longitude;

        public CarteInteractiveWindow(double lat, double lng, string apiKey)
        {
            InitializeComponent();
            _latitude = lat;
            _longitude = lng;
            _apiKey = apiKey;
            Loaded += async (s, e) => await LoadMap();
        }

        private async Task LoadMap()
        {
            // Coordinates are formatted with the invariant culture so the JS literal gets a dot
            // separator, for example 36.8 and not 36,8, which would split the object literal;
            // doubled braces are literal braces in the interpolated string.
            string html = $@"
<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8'>
    <title>Modifier la position</title>
    <style>html, body, #map {{ height: 100%; margin: 0; padding: 0; }}</style>
    <script src='https://maps.googleapis.com/maps/api/js?key={_apiKey}'></script>
    <script>
        var marker;
        function initMap() {{
            var coord = {{ lat: {_latitude.ToString(CultureInfo.InvariantCulture)}, lng: {_longitude.ToString(CultureInfo.InvariantCulture)} }};
            var map = new google.maps.Map(document.getElementById('map'), {{
                zoom: 15,
                center: coord
            }});
            marker = new google.maps.Marker({{
                position: coord,
                map: map,
                draggable: true
            }});
        }}

        function getPosition() {{
            return marker.getPosition().lat() + ',' + marker.getPosition().lng();
        }}
    </script>
</head>
<body onload='initMap()'>
    <div id='map'></div>
</body>
</html>";

            // The GUID gives each window its own file, so two open maps never share a page.
            string path = Path.Combine(Path.GetTempPath(), $"map_edit_{Guid.NewGuid()}.html");
            File.WriteAllText(path, html);
            // Awaited so the WebView2 core is initialized before the navigation below.
            await webViewCarte.EnsureCoreWebView2Async();
            webViewCarte.Source = new Uri(path);
        }

        private async void BtnValider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ExecuteScriptAsync returns JSON, so the string comes back quoted, for example
                // "\"36.8,10.1\""; the quotes are trimmed before splitting on the comma.
                var result = await webViewCarte.ExecuteScriptAsync("getPosition()");
                var parts = result.Trim('"').Split(',');
                // Both parts must parse with the dot separator JS produces before anything is
                // stored; if the text holds no comma, parts[1] throws and the catch below reports
                // it.
                if (double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng))
                {
                    _latitude = lat;
                    _longitude = lng;
                    DialogResult = true;
                    Close();
                }
                else
                {
                    MessageBox.Show("Coordonnées invalides.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur JS : " + ex.Message);
            }
        }
    }
}
