using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Galvalia.Views
{
    public partial class importxlsView : Window
    {
        /// <summary>
        /// Saves the distinct values read for a lookup column (etranger_import) in the table
        /// tablename: each value that has no record with that label yet gets one, so the rows
        /// imported next find its id.
        /// </summary>
        private void save_list_etr(string tablename, string colname, List<string> listdata)
        {
            foreach (var val in listdata)
            {
                itemexisteinDB(tablename, colname, val);
            }
        }

        // "Model1" imports of the tables other than produit: each spreadsheet row (excelindata)
        // becomes one record, as the "Model2" path of btsaveimport_Click builds them.

        private void remplir_client(List<object> data)
        {
            initlistclient();
            remplir_table<client>(data, "client", c => c.clients, c => string.IsNullOrEmpty(c.nom),
                (c, x) => c.clients.Any(y => y.nom == x.nom && y.mf == x.mf),
                (c, x) =>
                {
                    // The next 41100 code, as in the Model2 import: 41100001 when there is none.
                    var max = c.clients.Where(y => y.clientcode.StartsWith("41100")).OrderByDescending(y => y.clientcode).FirstOrDefault();
                    x.clientcode = max == null ? "41100001" : (Convert.ToInt64(max.clientcode) + 1).ToString();
                });
        }

        private void remplir_fournisseur(List<object> data)
        {
            initlistfournisseur();
            remplir_table<fournisseur>(data, "fournisseur", c => c.fournisseurs, f => string.IsNullOrEmpty(f.nom),
                (c, x) => c.fournisseurs.Any(y => y.nom == x.nom && y.mf == x.mf),
                (c, x) =>
                {
                    // The next 40100 code, as in the Model2 import: 40100001 when there is none.
                    var max = c.fournisseurs.Where(y => y.fournisseurcode.StartsWith("40100")).OrderByDescending(y => y.fournisseurcode).FirstOrDefault();
                    x.fournisseurcode = max == null ? "40100001" : (Convert.ToInt64(max.fournisseurcode) + 1).ToString();
                });
        }

        private void remplir_famille(List<object> data)
        {
            initlistProduit();
            remplir_table<famille>(data, "famille", c => c.familles, f => string.IsNullOrEmpty(f.famillelibelle),
                (c, x) => c.familles.Any(y => y.description == x.description && y.famillelibelle == x.famillelibelle && y.libellecourt == x.libellecourt));
        }

        private void remplir_sousfamille(List<object> data)
        {
            initlistProduit();
            remplir_table<sousfamille>(data, "sousfamille", c => c.sousfamilles, f => string.IsNullOrEmpty(f.sousfamillelibelle),
                (c, x) => c.sousfamilles.Any(y => y.description == x.description && y.sousfamillelibelle == x.sousfamillelibelle && y.libellecourt == x.libellecourt));
        }

        private void remplir_couleur(List<object> data)
        {
            remplir_table<couleur>(data, "couleur", c => c.couleurs, x => string.IsNullOrEmpty(x.couleurlibelle),
                (c, x) => c.couleurs.Any(y => y.couleurlibelle == x.couleurlibelle));
        }

        private void remplir_taille(List<object> data)
        {
            remplir_table<taille>(data, "taille", c => c.tailles, x => string.IsNullOrEmpty(x.taillelibelle),
                (c, x) => c.tailles.Any(y => y.taillelibelle == x.taillelibelle));
        }

        /// <summary>Departments (rayon) are the category table (categorylibelle, see verif_template).</summary>
        private void remplir_rayon(List<object> data)
        {
            remplir_table<category>(data, "category", c => c.categories, x => string.IsNullOrEmpty(x.categorylibelle),
                (c, x) => c.categories.Any(y => y.categorylibelle == x.categorylibelle));
        }

        /// <summary>Seasons (saison) are the category4 table (category4libelle, see verif_template).</summary>
        private void remplir_saison(List<object> data)
        {
            remplir_table<category4>(data, "category4", c => c.categories4, x => string.IsNullOrEmpty(x.category4libelle),
                (c, x) => c.categories4.Any(y => y.category4libelle == x.category4libelle));
        }

        /// <summary>
        /// Builds one T per row: empty cells are skipped, a lookup column (datacolumnetranges with
        /// a tablename) takes the id of its label (get_id_etrange, skipped when not found), any
        /// other column takes the cell value. A row whose label is empty or that already exists is
        /// counted and skipped; the others are completed (code) and saved one by one. A value of the
        /// wrong format stops the import with the source column's name. The summary is shown at
        /// the end and the window closes.
        /// </summary>
        private void remplir_table<T>(List<object> datacolumns2, string table, Func<departmentContext, DbSet<T>> dbset,
            Func<T, bool> isvide, Func<departmentContext, T, bool> existe, Action<departmentContext, T> completer = null) where T : class, new()
        {
            int nbajout = 0, nbannule = 0, nbexiste = 0, nbvide = 0, nbrecord = 0;
            try
            {
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, double.Parse(mycalcul.Count(datacolumns2).ToString()), false);
                pb.Show();
                foreach (var item in datacolumns2)
                {
                    nbrecord++;
                    pb.UpdateProgress(nbrecord);
                    T entity = new T();
                    foreach (var property in (IDictionary<string, object>)item)
                    {
                        if (property.Value == null || property.Value is DBNull || property.Value.ToString() == "")
                        {
                            continue;
                        }
                        object value = property.Value;
                        var c2 = datacolumnetranges.Find(x => x.colname.ToLower() == property.Key.ToLower());
                        if (c2 != null && !string.IsNullOrEmpty(c2.tablename))
                        {
                            var iditem = get_id_etrange(c2.tablename, property.Value.ToString());
                            if (iditem <= 0) { continue; }
                            value = iditem;
                        }
                        if (!setmyvalue(entity, property.Key, value))
                        {
                            var nomprop = ((List<datacolumn>)gridControl.ItemsSource).Find(x => x.ciblecolumn.ToLower() == property.Key.ToLower())?.sourcecolumn;
                            DXMessageBox.Show("veuillez verifier format colonne ", nomprop);
                            pb.Close();
                            return;
                        }
                    }
                    if (isvide(entity))
                    {
                        nbvide++;
                        nbannule++;
                        continue;
                    }
                    using (var context = new departmentContext())
                    {
                        completer?.Invoke(context, entity);
                        if (existe(context, entity))
                        {
                            nbexiste++;
                            nbannule++;
                            continue;
                        }
                        dbset(context).Add(entity);
                        context.SaveChanges();
                        nbajout++;
                    }
                }
                pb.Close();
                DXMessageBox.Show("import data avec success  nombre de record ajouter est " + nbajout
                    + " nombre de record annulée est " + nbannule + "nombre de ligne existe " + nbexiste
                    + " nombre de ligne vide " + nbvide);
                this.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show((ex.InnerException ?? ex).Message + " " + table + " ligne " + nbrecord);
                pb?.Close();
            }
        }
    }
}
