/*
 * Code-behind for a view that lists logged actions; selecting one fills gridControldetail with a
 * field-by-field table of old and new values built from the action's JSON. Mode "D" parses only
 * originaldata and shows each property as an old value. Mode "I" parses only newdata and shows
 * each property as a new value. Any other mode compares newdata with originaldata and lists only
 * the properties whose string values differ.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class journaltransactionView : UserControl
    {
        /// <summary>
        /// One row of the detail table, holding a property name with its old and new values as
        /// strings; an empty string marks the side that does not apply.
        /// </summary>
        public class newolditem
        {
            public string key { get; set; }
            public string olddata { get; set; }
            public string newdata { get; set; }
        }
        public journaltransactionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exp) { DXMessageBox.Show(exp.Message); }
        }

        private void gridControl_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            // A cleared selection leaves the detail grid as it was.
            if (e.NewItem!=null)
            {
                Console.WriteLine(e.NewItem);
                Model.loggedaction mm=e.NewItem as Model.loggedaction;
                // Selected items that are not loggedaction are ignored.
                if (mm != null)
                {
                    List<newolditem> d = new List<newolditem>();
                    if (mm.modeaction == "D")
                    {

                        JObject jsonString = JObject.Parse(mm.originaldata);
                        List<string> properties = jsonString.Properties().Select(p => p.Name).ToList();
                        foreach (string pr in properties)
                            d.Add(new newolditem() { key = pr, olddata = jsonString[pr].Value<string>(), newdata = "" });
                        gridControldetail.ItemsSource= d;
                            Console.WriteLine(d);
                    }
                    else if(mm.modeaction == "I")
                    {
                        JObject jsonString = JObject.Parse(mm.newdata);
                        List<string> properties = jsonString.Properties().Select(p => p.Name).ToList();
                        foreach (string pr in properties)
                            d.Add(new newolditem() { key = pr, olddata = "", newdata = jsonString[pr].Value<string>() });
                        gridControldetail.ItemsSource = d;
                        Console.WriteLine(d);
                    }
                    else
                    {
                        // Only properties of the new JSON are walked, so a field present only in
                        // the old JSON is not listed. For example, old {"prix":"10","nom":"A"} and
                        // new {"prix":"12","nom":"A"} give a single row: prix, 10, 12.
                        JObject jsonString = JObject.Parse(mm.newdata);
                        JObject jsonStringold = JObject.Parse(mm.originaldata);
                        List<string> properties = jsonString.Properties().Select(p => p.Name).ToList();
                        foreach (string pr in properties)
                        {
                            // A field missing from the old JSON makes the indexer return null, and
                            // it is then shown with an empty old value.
                            if (jsonString[pr].Value<string>() != jsonStringold[pr]?.Value<string>())
                                d.Add(new newolditem() { key = pr, olddata = jsonStringold[pr]?.Value<string>(), newdata = jsonString[pr].Value<string>() });
                        }
                        gridControldetail.ItemsSource = d;
                        Console.WriteLine(d);
                    }

                }
            }
        }
    }
}
