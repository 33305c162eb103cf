/*
 * Shows a product's variants as a Syncfusion grid, with one row per colour used by the product's
 * produit2 records and one column per size id holding a quantity that starts at 0. On load,
 * remplir_declinaisons reads Myproduitid and queries the lazily created departmentContext. It
 * builds ExpandoObject rows and binds them to griddynamique, then relabels the numeric size
 * columns using LookUptailles. Griddynamique_Loaded repeats that header pass and relies on
 * LookUptailles having been set first. btnAffect_Click resets every size cell to 0.
 */
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Galvalia.Model;
using System.Dynamic;
using Microsoft.EntityFrameworkCore;
using System.IO.Ports;
using System.Windows.Threading;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using Microsoft.Win32;
using System.IO.Compression;
using MahApps.Metro.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.VisualBasic;
using System.Security.Cryptography;

namespace Galvalia.Views 
{
    /// <summary>
    /// Logique d'interaction pour tailleCouleurDecliaison.xaml
    /// </summary>
    public partial class tailleCouleurDecliaison : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Rows bound to griddynamique; replaced by a new collection on each fill.
        /// </summary>
        ObservableCollection<object> mydata = new ObservableCollection<object>();
        /// <summary>
        /// Size table used to turn a column's size id into its label; assigned in
        /// remplir_declinaisons.
        /// </summary>
        public IQueryable<taille> LookUptailles;
        private departmentContext _context = null;


        public tailleCouleurDecliaison()
        {
            
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Creates the context on first use and reuses it for every later query of this control;
        /// the setter lets a caller supply another one.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; }
        }


        /// <summary>
        /// Retourne les declinaisons du produit  
        /// </summary>
        public void remplir_declinaisons()
        {
            try
            {
                // With no product id, or with an id of 0 (the property's default), the grid is
                // left untouched.
                if (Myproduitid == null || Convert.ToInt64(Myproduitid) == 0) return;
                mydata = new ObservableCollection<object>();
                // Deferred query; it runs when Any, Select or the loops enumerate it.
                var companyproduit2s = mycontext.produit2s.Where(x => x.produitid == (Int64)(Myproduitid));
                var couleurs = mycontext.couleurs;
                this.LookUptailles = mycontext.tailles;

                IEnumerable<int> taillids = null;
                IQueryable<int> couleursids = null;
                Dictionary<int, string> dictionarycouleurs = null, lookuptaillecode = null;
                IDictionary<string, object> row = null;

                if (companyproduit2s != null && companyproduit2s.Any())
                {

                    // Distinct size ids, taken in ordree order, become the dynamic column keys.
                    taillids = companyproduit2s.OrderBy(p => p.ordree).Select(p => p.tailleid).Distinct();
                    couleursids = companyproduit2s.OrderBy(p => p.produit2id).Select(p => p.couleurid).Distinct();

                    // Both dictionaries are keyed by couleurid, one giving the label and one the
                    // colour code; a duplicate couleurid makes ToDictionary throw and ends the
                    // fill in the outer catch.
                    dictionarycouleurs = couleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    lookuptaillecode = couleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);

                    foreach (int couleurid in couleursids)
                    {
                        // Each row is an ExpandoObject, for example colour 3 with sizes 10 and 12
                        // gives {couleurid:3, couleur:label of 3, couleurcode:code of 3, "10":0,
                        // "12":0}.
                        row = new ExpandoObject();
                        row["couleurid"] = couleurid;
                        if (dictionarycouleurs.ContainsKey((int)row["couleurid"]))
                            row["couleur"] = dictionarycouleurs[(int)row["couleurid"]];
                        else
                            row["couleur"] = "inconnu";
                        // couleurcode is only set for known colours, so MyColorConverter gives no
                        // brush for unknown ones.
                        if (lookuptaillecode.ContainsKey((int)row["couleurid"]))
                            row["couleurcode"] = lookuptaillecode[(int)row["couleurid"]];
                        foreach (int i2 in taillids)
                        {
                            // Keys are size ids as strings, so each size column's MappingName
                            // parses back to the size id.
                            row[i2.ToString()] = 0;
                        }
                        mydata.Add(row as ExpandoObject);
                    }
                }
                griddynamique.ItemsSource = mydata;
                var ii = 0;
                foreach (GridColumn h in griddynamique.Columns)
                {
                    // Every column except the three colour columns is a size column.
                    if(h.MappingName != "couleurid" && h.MappingName != "couleur" && h.MappingName!= "couleurcode")
                    {
                        try
                        {
                            // A MappingName that is not a number throws here and is ignored.
                            ii = Convert.ToInt32(h.MappingName);
                            h.TextAlignment = TextAlignment.Center;
                            h.MinimumWidth = 60;
                        }
                        catch (Exception Ex) { }
                        if (ii > 0)
                        {
                            // This runs one database lookup per size column.
                            var q = LookUptailles.Where(p => p.tailleid.Equals(ii)).FirstOrDefault();
                            if (q == null)
                                continue;
                            // When the size id is not found the loop continues and the column
                            // keeps its numeric header.
                            h.HeaderText = q.taillelibelle;
                        }
                    }
                    else
                    {
                        h.Freeze();
                    }
                }
            }
            catch (Exception es) { }
        }

        /// <summary>
        /// ID DU PRODUIT
        /// </summary>
        public Object Myproduitid
        {
            // Returns 0 when GetValue throws, which remplir_declinaisons treats as no product.
            get
            {
                Object result = 0;
                try { result = GetValue(MyproduitidProperty); } catch (Exception) { }
                return result;
            }
            set
            {
                try { SetValue(MyproduitidProperty, value); } catch (Exception) { }
            }
        }
        
        /// <summary>
        /// Defaults to 0 so an unset id makes remplir_declinaisons return early.
        /// </summary>
        public static readonly DependencyProperty MyproduitidProperty =
               DependencyProperty.Register("Myproduitid", typeof(Object), typeof(tailleCouleurDecliaison), new PropertyMetadata(0));

        /// <summary>
        /// Repeats the header pass when the grid loads; i is reset for each column, so a
        /// non-numeric name leaves it at 0 and the header unchanged.
        /// </summary>
        private void Griddynamique_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var ColumnCount = griddynamique.Columns.Count();
                foreach (GridColumn a in griddynamique.Columns)
                {
                    // source is read but not used by this loop.
                    var source = griddynamique.ItemsSource;
                    int i = 0;
                    if (a.MappingName != "couleurid" && a.MappingName !="couleur" && a.MappingName !="couleurcode")
                    {
                        try
                        {
                            i = Convert.ToInt32(a.MappingName);
                            a.TextAlignment = TextAlignment.Center;
                            a.MinimumWidth = 60;
                        }
                        catch (Exception Ex) { }
                        if (i > 0)
                        {
                            var q = LookUptailles.Where(p => p.tailleid.Equals(i)).FirstOrDefault();
                            if (q == null)
                                continue;
                            a.HeaderText = q.taillelibelle;
                        }
                    }
                    else
                    {
                        a.Freeze();
                    }
                }
            }
            catch (Exception Ex)
            {
            }
        }

        
        /// <summary>
        /// Writes 0 into every size cell of every record in the grid view through the property
        /// accessor, leaving the colour columns alone; a failure on one cell is skipped.
        /// </summary>
        private void btnAffect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < griddynamique.View.Records.Count; i++)
                {
                    foreach (GridColumn s in griddynamique.Columns)
                    {
                        if (s.MappingName != "couleurid" && s.MappingName != "couleur" && s.MappingName != "couleurcode")
                        {
                            try
                            {
                                griddynamique.View.GetPropertyAccessProvider().SetValue(griddynamique.View.Records[i].Data, s.MappingName, 0);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch (Exception es) { DXMessageBox.Show(es.Message); }
        }

        private void griddynamique_CurrentCellValueChanged(object sender, CurrentCellEndEditEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the rows every time the control raises Loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                remplir_declinaisons();
            }
            catch(Exception es){ }
               }

        
    }
}
