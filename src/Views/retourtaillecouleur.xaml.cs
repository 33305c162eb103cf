/*
 * Relabels the generated columns of two Syncfusion grids so that size columns show readable names.
 * After griddynamique has loaded, every column of both grids is checked. The colour columns
 * (couleurid, couleur, couleurcode) are frozen. A column whose MappingName parses as an integer is
 * centred, and if that integer matches a tailleid in the supplied query, its header becomes that
 * taille's taillelibelle. In griddynamique2, size columns also get a minimum width of 60.
 */
using Galvalia.ViewModels;
using Galvalia.Model;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour retourtaillecouleur.xaml
    /// </summary>
    public partial class retourtaillecouleur : UserControl
    {
        /// <summary>
        /// Query used to map a numeric column name back to a taille; each header lookup enumerates
        /// it again.
        /// </summary>
        IQueryable<taille> LookUptailles;
        public retourtaillecouleur( IQueryable<taille> _LookUptailles)
        {
            try
            {
                InitializeComponent();
                LookUptailles = _LookUptailles;
                // Only griddynamique's Loaded event triggers the relabelling, so griddynamique2
                // must already have its columns when that event fires.
                griddynamique.Loaded += Griddynamique_Loaded;
            }
            catch (System.Exception dd) { DXMessageBox.Show(dd.Message); }


        }
        public string Title { get; set; }
        private void Griddynamique_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var column in griddynamique.Columns)
                {
                    int tailleidcolonne = 0;
                    if (column.MappingName != "couleurid" && column.MappingName != "couleur" && column.MappingName != "couleurcode")
                    {
                        try
                        {
                            // A non-numeric name throws and is swallowed, leaving tailleidcolonne at 0 so the
                            // column keeps its header and alignment.
                            tailleidcolonne = Convert.ToInt32(column.MappingName);
                            column.TextAlignment = TextAlignment.Center;
                        }
                        catch (Exception) { }
                        // A column named "0" or a negative number is centred but keeps its header,
                        // because only ids above zero are looked up. Example: column "12" takes
                        // the taillelibelle of tailleid 12, or keeps "12" if no taille has that
                        // id.
                        if (tailleidcolonne > 0)
                        {
                            var item = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                            if (item != null)
                                column.HeaderText = item.taillelibelle;
                        }
                    }
                    else
                    {

                        // The three colour columns skip the numeric parsing and are frozen as they
                        // are.
                        column.Freeze();

                    }
                }

                foreach (var column in griddynamique2.Columns)
                {
                    int tailleidcolonne = 0;
                    if (column.MappingName != "couleurid" && column.MappingName != "couleur" && column.MappingName != "couleurcode")
                    {
                        try
                        {
                            tailleidcolonne = Convert.ToInt32(column.MappingName);
                            column.TextAlignment = TextAlignment.Center;
                            // Only the second grid's size columns get the 60-unit minimum width.
                            // It is set after the parse succeeds, so non-numeric columns keep
                            // their own width.
                            column.MinimumWidth = 60;
                        }
                        catch (Exception) { }
                        if (tailleidcolonne > 0)
                        {
                            var item = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                            if (item != null)
                                column.HeaderText = item.taillelibelle;
                        }
                    }
                    else
                    {

                        column.Freeze();

                    }
                }
            }
            catch (Exception) { }
        }
    }
}
