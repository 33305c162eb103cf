/*
 * Shows a grid with one column per size next to colour columns. Column setup waits for the grid's
 * Loaded event. The constructor only stores the size lookup and subscribes the handler. In the
 * handler, each column whose mapping name parses as a positive size id is centred, given a minimum
 * width, and titled with that size's label, and the colour columns get Freeze called.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Printing;
using Syncfusion.Windows.Shared;
using Syncfusion.XlsIO;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    public partial class tailleCouleurDecliaisonStk : UserControl
    {
        /// <summary>
        /// Queried once per size column in the Loaded handler to turn a numeric mapping name into a
        /// header label.
        /// </summary>
        IQueryable<taille> LookUptailles;
        public tailleCouleurDecliaisonStk(IQueryable<taille> _LookUptailles, ObservableCollection<object> mydata)
        {
            try
            {
           
                InitializeComponent();
                LookUptailles = _LookUptailles;
                // Header setup runs when the grid has loaded, not in the constructor.
                griddynamique.Loaded += Griddynamique_Loaded;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Griddynamique_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                int nbrcolumn = griddynamique.Columns.Count;
                foreach (GridColumn col in griddynamique.Columns)
                {
                    int tailleidcolonne=0;
                    // Columns mapped to couleurid, couleur or couleurcode skip all size handling
                    // and are frozen instead.
                    if (col.MappingName != "couleurid" && col.MappingName != "couleur" && col.MappingName != "couleurcode")
                    {
                        try
                        {
                            // Mapping names that are not numeric make Convert.ToInt32 throw, which
                            // skips centring and the minimum width and leaves tailleidcolonne at 0.
                            tailleidcolonne = Convert.ToInt32(col.MappingName);
                            col.TextAlignment = TextAlignment.Center;
                            col.MinimumWidth = 80;
                        }
                        catch (Exception ex) { }
                        // Zero means the parse failed or the id was zero. Example: mapping name
                        // "12" looks up tailleid 12 and, if found, shows its taillelibelle. If no
                        // size has that id, the existing header stays.
                        if (tailleidcolonne > 0)
                        {
                            var tailleview = LookUptailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();

                            if (tailleview!=null)
                                col.HeaderText = tailleview.taillelibelle;
                        }
                    }
                    else col.Freeze();
                }

            }
            catch (Exception ex)
            {
                
            }
        }

        private void griddynamique_CurrentCellValueChanged(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellEndEditEventArgs e)
        {
           
        }
    }
}
