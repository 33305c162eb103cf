/*
 * Saves imported rows into the database when the save button is clicked, using one of two paths
 * chosen by modelimport. In the Model2 path it reads a text file split on ';' and turns each line
 * into a dynamic object. Property names for that object come from the grid's column list, the
 * selected template's details and datacolumnetranges. It then builds entities of the table named
 * in txttablename, sets aside empty or already stored ones, and saves the rest one by one while a
 * progress dialog counts rows. Products also get cost, HT, TTC and margin derived from duties,
 * discount and VAT, and outside "Import" mode they are matched and updated instead of inserted. In
 * the Model1 path it checks the template, calls etranger_import and excelindata, and hands the
 * rows to one remplir_ method per table.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Windows;
using Syncfusion.XlsIO;
using Microsoft.Win32;
using System.IO;
using MailKit;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour importxlsView.xaml
    /// </summary>
    public partial class importxlsView : Window
    {

        /// <summary>
        /// Runs the whole import for the chosen path. Every entity is saved with its own
        /// SaveChanges call and nothing is rolled back, so rows stored before any failure stay in
        /// the database while the error paths show a message and return.
        /// </summary>
        private void btsaveimport_Click(object sender, RoutedEventArgs e)
        {

            // This outer try catches everything the Model1 path throws and anything the Model2
            // catch lets through, and shows only the exception message.
            try
            {
                // Model2 reads the file at filepath as text. The first line holds the column
                // titles and each later line holds one record, with ';' between fields.
                if (modelimport == "Model2")
                {
                    try
                    {
                        // context serves the template lookups, the code queries and, for products,
                        // the inserts and updates. The other tables are saved through a fresh
                        // context1 created for each row.
                        using (var context = new departmentContext())
                        {
                            // Each of the four checks below runs before the file is opened, and a
                            // failing check shows its message and returns. txtcheminxls and the
                            // filepath field are checked separately, so both must be set.
                            if (txtcheminxls.EditValue == null)
                            {
                                DXMessageBox.Show("fichier non selectionné");
                                return;
                            }

                            // tablename is a field, so the value set here stays visible to the
                            // rest of the window. It is compared literally with names such as
                            // "client". A name that matches no branch below still reads the file
                            // and shows the summary, but saves nothing.
                            tablename = txttablename.DisplayText;
                            if (tablename == "")
                            {
                                DXMessageBox.Show("table non selectionné");
                                return;
                            }

                            if (filepath == "")
                            {
                                DXMessageBox.Show("fichier non selectionné");
                                return;
                            }

                            // The chosen template name is the libelle that selects the
                            // dettemplateimports rows, and those rows map file titles to target
                            // names.
                            if (Templatename.EditValue == null)
                            {
                                DXMessageBox.Show("selectionner template non selectionné");
                                return;
                            }



                            // indexrow is 0 only during the first pass of the loop below, which
                            // reads nothing. From the second pass on it is 5, and each pass reads
                            // one data line.
                            int indexrow = 0;
                            int indexcol = -1;
                            Console.WriteLine(Dataaffectationitem);
                            // Text is decoded with Encoding.Default, so titles only match template
                            // names when the file uses that encoding.
                            var reader = new StreamReader(File.OpenRead(filepath), Encoding.Default);

                            // rows collects one ExpandoObject per data line. Each table branch
                            // below later walks it as an IDictionary of property name to value.
                            var rows = new List<dynamic>();
                            // The header line gives the titles. An empty file makes ReadLine
                            // return null, so Split throws and the catch below shows the message.
                            // Titles are compared ignoring case but are not trimmed, so a title
                            // with a trailing space matches no column.
                            var titles = reader.ReadLine().Split(';');
                            // Trace for a header and three data lines: the header is already read,
                            // pass one only sets indexrow, and passes two to four read the three
                            // lines. A file holding only the header ends the loop at once and
                            // leaves rows empty.
                            while (!reader.EndOfStream)
                            {
                                if (indexrow > 0)
                                {
                                    // The split honours no quoting, so a field that contains ';'
                                    // moves every later field one position to the right.
                                    var line = reader.ReadLine();
                                    var values = line.Split(';');
                                    indexcol = indexcol + 1;
                                    Console.WriteLine(line);
                                    Console.WriteLine(values);
                                    // A new ExpandoObject per line keeps properties from carrying
                                    // over from one line to the next.
                                    dynamic item = new ExpandoObject();
                                    Gettabcol(tablename.ToString());
                                    int index = 0;


                                    // dt is the grid's list of datacolumn rows. Only titles whose
                                    // sourcecolumn is listed there are imported, and the same list
                                    // supplies each column's defaultvalue.
                                    var dt = (List<datacolumn>)gridControl.ItemsSource;
                                    // Walks the header titles in file order. index is the position
                                    // in the split line that the current title reads from. It
                                    // advances once for every title, whether or not the grid or
                                    // the template has an entry for it.
                                    foreach (var val in titles)
                                    {  var colcode= (List<datacolumn>)gridControl.ItemsSource;
                                        // A title with no grid entry is skipped, but index still
                                        // advances for it, which keeps index aligned with field
                                        // positions in values.
                                        if (dt.Find(x => x.sourcecolumn.ToLower() == val.ToLower()) != null)
                                        {
                                            // The template details are queried for every mapped
                                            // title of every line. The template row whose
                                            // sourcename equals the title, ignoring case, decides
                                            // the target name.
                                            var checkd=context.dettemplateimports.Where(x => x.libelle == Templatename.EditValue.ToString()).ToList();
                                            var exist = checkd.Find(x=>x.sourcename.ToLower()==val.ToLower());
                                            if (exist != null)
                                            {
                                                // A detail without ciblename leaves the field out of
                                                // item, so the entity property keeps its default
                                                // value.
                                                if (exist.ciblename != null)
                                                {
                                                    // When ciblename matches a captionname in
                                                    // datacolumnetranges, the property is named after
                                                    // that entry's colname. That same colname is what
                                                    // the table branches look up to decide whether the
                                                    // value must go through itemexisteinDB.
                                                    var s = datacolumnetranges.Find(x => x.captionname.ToLower() == exist.ciblename.ToLower());

                                                    if (s != null)
                                                    {
                                                        // An empty field takes the defaultvalue of the grid
                                                        // row for this title. values[index] must exist: a
                                                        // line with fewer fields than the position of a
                                                        // mapped title throws, and the outer catch ends the
                                                        // import before any row is saved.
                                                        if (values[index] == null || values[index] == "")
                                                        {
                                                            AddProperty(item, s.colname, colcode.Find(x => x.sourcecolumn.ToLower() == val.ToLower()).defaultvalue);
                                                        }
                                                        else
                                                        {
                                                            // A non-empty field is stored as the raw string read
                                                            // from the file and later reaches setmyvalue as that
                                                            // string.
                                                            AddProperty(item, s.colname, values[index]);
                                                        }
                                                    }
                                                    else if (exist.ciblename != null && exist.ciblename != "")
                                                    {
                                                        // With no datacolumnetranges entry for the caption,
                                                        // ciblename itself becomes the property name and
                                                        // later reaches setmyvalue unchanged.
                                                        if (values[index] == null || values[index] == "")
                                                        {
                                                            AddProperty(item, exist.ciblename, colcode.Find(x => x.sourcecolumn.ToLower() == val.ToLower()).defaultvalue);
                                                        }
                                                        else
                                                        {
                                                            AddProperty(item, exist.ciblename, values[index]);
                                                        }

                                                    }

                                                }
                                            }


                                        }
                                        // index grows once per title. For titles A;B;C, B always
                                        // reads values[1], whether or not A was mapped.
                                        index++;

                                    }

                                    // Every data line adds an item, even when no title mapped and
                                    // the item has no properties. Such an item still goes through
                                    // the table branch as an entity holding default values.
                                    rows.Add(item);

                                }
                                // Setting indexrow after the first pass is what lets later passes
                                // read a line. The value only has to be above zero.
                                indexrow = 5;
                            }
                            // The reader is closed before any entity is built, so the file is not
                            // held open while rows are saved.
                            reader.Close();
                            var titles1 = new List<string>();
                            // Counters for the summary. cnt counts saved rows, or updated products
                            // outside Import mode. cntexist counts rows already stored and cnvide
                            // counts rows missing a required value. For tables other than produit,
                            // cnti rises together with cntexist or cnvide; for products outside
                            // Import mode it counts products added.
                            int cnt = 0;
                            int cnti = 0;
                            int cntexist = 0;
                            int cnvide = 0;
                            int j = 0;
                            // The row count from mycalcul becomes a double for the progress
                            // dialog. j is raised once per row before UpdateProgress and reports
                            // progress against that count.
                            var nbr = mycalcul.Count(rows);
                            double nba = double.Parse(nbr.ToString());
                            // pb is a field so that the catch below can close it. It is created
                            // only after the whole file has been read.
                            pb = new ProgressDialog();
                            pb.SetProgressProprity(1, nba, false);
                            pb.Show();
                            // model decides, for products only, between inserting ("Import") and
                            // updating matched products (any other value), and it also picks the
                            // summary message. EditValue must be set, or ToString throws and the
                            // outer catch ends the import.
                            string model = MAJ.EditValue.ToString();
                            // Clients: each row becomes a client, receives the next code in the
                            // 41100 series, and is saved unless nom is empty or the client is
                            // already stored.
                            if (tablename == "client")
                            {

                                foreach (var p in rows)
                                {
                                    // The entity is held as dynamic so that setmyvalue can take
                                    // property names read from the file at run time. It is
                                    // converted back to client below.
                                    dynamic clt = new client();
                                    j = j + 1;
                                    pb.UpdateProgress(j);
                                    foreach (var property in p as IDictionary<string, object>)
                                    {
                                        // Null fields are skipped, so the entity keeps its default
                                        // value for them.
                                        if (property.Value != null && property.Value != "")
                                        {

                                            Gettabcol("client").Find(x => x.libelle.ToLower() == property.Key.ToLower());
                                            // A datacolumnetranges entry with a tablename marks a
                                            // column whose file value is replaced by what
                                            // itemexisteinDB returns for that table, column and
                                            // value. Columns without an entry, or whose entry has
                                            // no tablename, are stored as read.
                                            var xx = datacolumnetranges.Find(x => x.colname.ToLower() == property.Key.ToLower());
                                            if (xx != null)
                                            {
                                                if (xx.tablename != null && xx.tablename != "")
                                                {
                                                    // For such a column the client gets exc, not the raw
                                                    // text from the file.
                                                    var exc = itemexisteinDB(xx.tablename, xx.colname, property.Value);

                                                    setmyvalue(clt, property.Key, exc);


                                                }
                                                else
                                                {
                                                    setmyvalue(clt, property.Key, property.Value);

                                                }

                                            }
                                            else
                                            {
                                                setmyvalue(clt, property.Key, property.Value);
                                            }
                                        }
                                    }
                                    try
                                    {
                                        // The conversion from dynamic to client succeeds because
                                        // the object was created as a client.
                                        client clttemp1 = clt;


                                        // The code is computed from the database for every row
                                        // through context, after the previous row was saved
                                        // through context1, so each client sees the code just
                                        // used. Ordering is by string, which gives the numeric
                                        // maximum only while every code in the series has the same
                                        // length.
                                        var maxclnt = context.clients.Where(x => x.clientcode.StartsWith("41100")).OrderByDescending(x => x.clientcode).ToList();

                                        string nextcode = "0";
                                        if (maxclnt.Count == 0)
                                        {
                                            // An empty series starts at 41100001.
                                            nextcode = "41100001";
                                        }
                                        else
                                        {
                                            // Otherwise the code is the highest one plus one, so
                                            // 41100057 gives 41100058. A code that is not a number
                                            // makes Convert.ToInt64 throw, and the catch below
                                            // reports it.
                                            nextcode = (Convert.ToInt64(maxclnt.FirstOrDefault().clientcode.ToString()) + 1).ToString();
                                        }
                                        clttemp1.clientcode = nextcode;

                                        // A fresh context for each row holds only this client. If
                                        // SaveChanges fails, the catch stops the import, but
                                        // earlier clients stay saved.
                                        using (var context1 = new departmentContext())
                                        {


                                            // A client needs a non-empty nom. A row without one is
                                            // counted in cnvide and cnti and not saved, and the
                                            // code computed above is dropped with it.
                                            if (clttemp1.nom != null && clttemp1.nom != "")
                                            {
                                                if (clttemp1.mf != null || clttemp1.mf != "")
                                                {
                                                    if (clttemp1.clientcode != null && clttemp1.clientcode != "")
                                                    {
                                                        // A client counts as a duplicate when name and mf
                                                        // both match.
                                                        if (context1.clients.Where(x => x.nom == clttemp1.nom && x.mf == clttemp1.mf).AsQueryable().FirstOrDefault() == null)
                                                        {

                                                            // cnt counts only clients that were actually saved.
                                                            cnt = cnt + 1;
                                                            context1.clients.Add(clttemp1);
                                                            context1.SaveChanges();

                                                        }
                                                        else
                                                        {
                                                            // A duplicate raises both cntexist and cnti, so in
                                                            // the import summary cnti includes every existing
                                                            // and every empty client.
                                                            cntexist = cntexist + 1;
                                                            cnti = cnti + 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        cnvide = cnvide + 1;
                                                        cnti = cnti + 1;
                                                    }
                                                }
                                                else
                                                {
                                                    cnvide = cnvide + 1;
                                                    cnti = cnti + 1;
                                                }
                                            }
                                            else
                                            {
                                                cnvide = cnvide + 1;
                                                cnti = cnti + 1;
                                            }


                                        }


                                    }
                                    catch (Exception ex)
                                    {

                                        // Any failure stops the import here. The inner exception
                                        // text, if there is one, is shown with id, the dialog
                                        // closes and the window stays open, while rows already
                                        // saved are kept.
                                        DXMessageBox.Show(ex.InnerException?.ToString() + "client id = " + id);
                                        pb.Close();
                                        return;

                                    }


                                }
                            }
                            else if (tablename == "couleur")
                            {

                                // Colours take the row properties as they are, with no
                                // itemexisteinDB lookup and no generated code.
                                foreach (var p in rows)
                                {
                                    dynamic o1 = new couleur();
                                    j = j + 1;
                                    pb.UpdateProgress(j);
                                    foreach (var property in p as IDictionary<string, object>)
                                    {
                                        if (property.Value != null && property.Value != "")
                                        {
                                            Gettabcol("couleur").Find(x => x.libelle.ToLower() == property.Key.ToLower());
                                            setmyvalue(o1, property.Key, property.Value);
                                        }
                                    }
                                    try
                                    {


                                        couleur clttemp1 = o1;



                                        using (var context1 = new departmentContext())
                                        {


                                            // couleurlibelle is the only required value and also
                                            // the duplicate key. A colour whose libelle is already
                                            // stored is counted in cntexist and cnti.
                                            if (clttemp1.couleurlibelle != null && clttemp1.couleurlibelle != "")
                                            {
                                                if (context1.couleurs.Where(x => x.couleurlibelle == clttemp1.couleurlibelle).AsQueryable().FirstOrDefault() == null)
                                                {

                                                    cnt = cnt + 1;
                                                    context1.couleurs.Add(clttemp1);
                                                    context1.SaveChanges();

                                                }
                                                else
                                                {
                                                    cntexist = cntexist + 1;
                                                    cnti = cnti + 1;
                                                }
                                            }
                                            else
                                            {
                                                cnvide = cnvide + 1;
                                                cnti = cnti + 1;
                                            }


                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        // Same behaviour as for clients: the import stops on the
                                        // first failing colour and shows its inner exception text.
                                        DXMessageBox.Show(ex.InnerException?.ToString() + "couleur id = " + id);
                                        pb.Close();
                                        return;

                                    }
                                }
                            }
                            else if (tablename == "taille")
                            {

                                // Sizes follow the colour steps exactly, keyed on taillelibelle.
                                foreach (var p in rows)
                                {
                                    dynamic o1 = new taille();
                                    j = j + 1;
                                    pb.UpdateProgress(j);
                                    foreach (var property in p as IDictionary<string, object>)
                                    {
                                        if (property.Value != null && property.Value != "")
                                        {
                                            Gettabcol("taille").Find(x => x.libelle.ToLower() == property.Key.ToLower());
                                            setmyvalue(o1, property.Key, property.Value);
                                        }
                                    }
                                    try
                                    {


                                        taille clttemp1 = o1;



                                        using (var context1 = new departmentContext())
                                        {


                                            // taillelibelle must be non-empty and not yet stored.
                                            // Otherwise the row is counted as empty or existing,
                                            // and in cnti.
                                            if (clttemp1.taillelibelle != null && clttemp1.taillelibelle != "")
                                            {
                                                if (context1.tailles.Where(x => x.taillelibelle == clttemp1.taillelibelle).AsQueryable().FirstOrDefault() == null)
                                                {

                                                    cnt = cnt + 1;
                                                    context1.tailles.Add(clttemp1);
                                                    context1.SaveChanges();

                                                }
                                                else
                                                {
                                                    cntexist = cntexist + 1;
                                                    cnti = cnti + 1;
                                                }
                                            }
                                            else
                                            {
                                                cnvide = cnvide + 1;
                                                cnti = cnti + 1;
                                            }


                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        DXMessageBox.Show(ex.InnerException?.ToString() + "taille id = " + id);
                                        pb.Close();
                                        return;

                                    }
                                }
                            }
                            else if (tablename == "fournisseur")
                            {

                                // Suppliers follow the client steps using the 40100 series:
                                // resolved columns, a generated code, a required nom and the check
                                // on nom and mf.
                                foreach (var p in rows)
                                {
                                    j = j + 1;
                                    pb.UpdateProgress(j);
                                    var list = p as IDictionary<string, object>;
                                    dynamic frs = new fournisseur();
                                    foreach (var property in list)
                                    {
                                        if (property.Value != null && property.Value != "")
                                        {
                                            Gettabcol("fournisseur").Find(x => x.libelle.ToLower() == property.Key.ToLower());
                                            var xx = datacolumnetranges.Find(x => x.colname.ToLower() == property.Key.ToLower());
                                            if (xx != null)
                                            {
                                                if (xx.tablename != null && xx.tablename != "")
                                                {
                                                    // As for clients, exc from itemexisteinDB replaces
                                                    // the file value for a column whose entry names a
                                                    // table.
                                                    var exc = itemexisteinDB(xx.tablename, xx.colname, property.Value);

                                                    setmyvalue(frs, property.Key, exc);


                                                }
                                                else
                                                {
                                                    setmyvalue(frs, property.Key, property.Value);

                                                }

                                            }
                                            else
                                            {
                                                setmyvalue(frs, property.Key, property.Value);
                                            }
                                        }
                                    }
                                    try
                                    {
                                        fournisseur frstemp1 = frs;


                                        // Same rule as for clients: codes are ordered as strings
                                        // within the 40100 series, 40100001 is used when the
                                        // series is empty, and otherwise the highest code plus
                                        // one.
                                        var maxfrs = context.fournisseurs.Where(x => x.fournisseurcode.StartsWith("40100")).OrderByDescending(x => x.fournisseurcode).ToList();
                                        string nextcode = "0";
                                        if (maxfrs.Count == 0)
                                        {
                                            nextcode = "40100001";
                                        }
                                        else
                                        {
                                            nextcode = (Convert.ToInt64(maxfrs.FirstOrDefault().fournisseurcode.ToString()) + 1).ToString();
                                        }
                                        frstemp1.fournisseurcode = nextcode;
                                        using (var context1 = new departmentContext())
                                        {

                                            // A supplier without a nom is counted as empty and in
                                            // cnti, and is not saved.
                                            if (frstemp1.nom != null && frstemp1.nom != "")
                                            {
                                                if (frstemp1.mf != null || frstemp1.mf != "")
                                                {
                                                    if (frstemp1.fournisseurcode != null && frstemp1.fournisseurcode != "")
                                                    {
                                                        // A supplier is a duplicate when name and mf both
                                                        // match.
                                                        if (context1.fournisseurs.Where(x => x.nom == frstemp1.nom && x.mf == frstemp1.mf).AsQueryable().FirstOrDefault() == null)
                                                        {
                                                            cnt = cnt + 1;
                                                            context1.fournisseurs.Add(frstemp1);
                                                            context1.SaveChanges();
                                                        }
                                                        else
                                                        {
                                                            cntexist = cntexist + 1;
                                                            cnti = cnti + 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        cnvide = cnvide + 1;
                                                        cnti = cnti + 1;
                                                    }

                                                }
                                                else
                                                {
                                                    cnvide = cnvide + 1;
                                                    cnti = cnti + 1;
                                                }
                                            }
                                            else
                                            {
                                                cnvide = cnvide + 1;
                                                cnti = cnti + 1;
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        // The import stops on the first failing supplier, showing
                                        // the inner exception text with id.
                                        DXMessageBox.Show(ex.InnerException?.ToString() + "fournisseur id = " + id);
                                        pb.Close();
                                        return;

                                    }
                                }
                            }
                            else if (tablename == "famille")
                            {

                                // Families resolve their columns like clients but get no generated
                                // code.
                                foreach (var p in rows)
                                {
                                    dynamic o1 = new famille();
                                    j = j + 1;
                                    pb.UpdateProgress(j);
                                    foreach (var property in p as IDictionary<string, object>)
                                    {
                                        if (property.Value != null && property.Value != "")
                                        {
                                            Gettabcol("famille").Find(x => x.libelle.ToLower() == property.Key.ToLower());
                                            var xx = datacolumnetranges.Find(x => x.colname.ToLower() == property.Key.ToLower());
                                            if (xx != null)
                                            {
                                                if (xx.tablename != null && xx.tablename != "")
                                                {
                                                    var exc = itemexisteinDB(xx.tablename, xx.colname, property.Value);

                                                    setmyvalue(o1, property.Key, exc);


                                                }
                                                else
                                                {
                                                    setmyvalue(o1, property.Key, property.Value);

                                                }

                                            }
                                            else
                                            {
                                                setmyvalue(o1, property.Key, property.Value);
                                            }
                                        }
                                    }
                                    try
                                    {
                                        famille frs = o1;
                                        using (var context1 = new departmentContext())
                                        {

                                            if (frs.description != null || frs.description != "")
                                            {
                                                // famillelibelle and libellecourt must both be
                                                // non-empty. A missing one counts the row in cnvide
                                                // and cnti.
                                                if (frs.famillelibelle != null && frs.famillelibelle != "")
                                                {
                                                    if (frs.libellecourt != null && frs.libellecourt != "")
                                                    {
                                                        // A family is a duplicate only when description,
                                                        // famillelibelle and libellecourt all match, so two
                                                        // families differing only in description are both
                                                        // saved.
                                                        if (context1.familles.Where(x => x.description == frs.description && x.famillelibelle == frs.famillelibelle && x.libellecourt == frs.libellecourt).AsQueryable().FirstOrDefault() == null)
                                                        {
                                                            cnt = cnt + 1;
                                                            context1.familles.Add(frs);
                                                            context1.SaveChanges();
                                                        }
                                                        else
                                                        {
                                                            cntexist = cntexist + 1;
                                                            cnti = cnti + 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        cnvide = cnvide + 1;
                                                        cnti = cnti + 1;
                                                    }

                                                }
                                                else
                                                {
                                                    cnvide = cnvide + 1;
                                                    cnti = cnti + 1;
                                                }
                                            }
                                            else
                                            {
                                                cnvide = cnvide + 1;
                                                cnti = cnti + 1;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        // The family catch shows ex.Message, not the inner
                                        // exception text as the other tables do.
                                        DXMessageBox.Show(ex.Message + "famille id = " + id);
                                        pb.Close();
                                        return;
                                    }
                                }
                            }
                            else if (tablename == "sousfamille")
                            {

                                // Subfamilies follow the family steps, with sousfamillelibelle in
                                // place of famillelibelle.
                                foreach (var p in rows)
                                {
                                    dynamic o1 = new sousfamille();
                                    j = j + 1;
                                    pb.UpdateProgress(j);
                                    foreach (var property in p as IDictionary<string, object>)
                                    {
                                        if (property.Value != null && property.Value != "")
                                        {
                                            Gettabcol("sousfamille").Find(x => x.libelle.ToLower() == property.Key.ToLower());
                                            var xx = datacolumnetranges.Find(x => x.colname.ToLower() == property.Key.ToLower());
                                            if (xx != null)
                                            {
                                                if (xx.tablename != null && xx.tablename != "")
                                                {
                                                    var exc = itemexisteinDB(xx.tablename, xx.colname, property.Value);

                                                    setmyvalue(o1, property.Key, exc);


                                                }
                                                else
                                                {
                                                    setmyvalue(o1, property.Key, property.Value);

                                                }

                                            }
                                            else
                                            {
                                                setmyvalue(o1, property.Key, property.Value);
                                            }
                                        }
                                    }
                                    try
                                    {
                                        sousfamille frs = o1;
                                        using (var context1 = new departmentContext())
                                        {

                                            if (frs.description != null || frs.description != "")
                                            {
                                                // sousfamillelibelle and libellecourt are both
                                                // required. A missing one counts the row as empty
                                                // and in cnti.
                                                if (frs.sousfamillelibelle != null && frs.sousfamillelibelle != "")
                                                {
                                                    if (frs.libellecourt != null && frs.libellecourt != "")
                                                    {
                                                        // The duplicate key is description,
                                                        // sousfamillelibelle and libellecourt together.
                                                        if (context1.sousfamilles.Where(x => x.description == frs.description && x.sousfamillelibelle == frs.sousfamillelibelle && x.libellecourt == frs.libellecourt).AsQueryable().FirstOrDefault() == null)
                                                        {
                                                            cnt = cnt + 1;
                                                            context1.sousfamilles.Add(frs);
                                                            context1.SaveChanges();
                                                        }
                                                        else
                                                        {
                                                            cntexist = cntexist + 1;
                                                            cnti = cnti + 1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        cnvide = cnvide + 1;
                                                        cnti = cnti + 1;
                                                    }


                                                }
                                                else
                                                {
                                                    cnvide = cnvide + 1;
                                                    cnti = cnti + 1;
                                                }
                                            }
                                            else
                                            {
                                                cnvide = cnvide + 1;
                                                cnti = cnti + 1;
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                        // The import stops on the first failing subfamily and
                                        // shows the inner exception text.
                                        DXMessageBox.Show(ex.InnerException?.ToString() + "sous famille id = " + id);
                                        pb.Close();
                                        return;
                                    }
                                }
                            }
                            else if (tablename == "produit")
                            {
                                var dict = new Dictionary<string, string>();

                                var titles2 = new List<string>();
                                foreach (var p in rows)
                                {
                                    // Products: after the entity is filled, the branch matches a
                                    // tax family, derives cost, prices and margin, and then
                                    // inserts or updates according to model.
                                    dynamic o1 = new produit();
                                    j = j + 1;
                                    pb.UpdateProgress(j);
                                    var list = p as IDictionary<string, object>;
                                    // set collects the key and value of each tvaachat or tvavente
                                    // field stored as read, two items per field.
                                    var set = new List<object>();
                                    foreach (var property in list)
                                    {
                                        if (property.Value != null && property.Value != "")
                                        {
                                            Gettabcol("produit").Find(x => x.libelle.ToLower() == property.Key.ToLower());
                                            var xx = datacolumnetranges.Find(x => x.colname.ToLower() == property.Key.ToLower());
                                            if (xx != null)
                                            {
                                                if (xx.tablename != null && xx.tablename != "")
                                                {
                                                    // A column whose entry names a table receives what
                                                    // itemexisteinDB returns, as for the other tables.
                                                    var exc = itemexisteinDB(xx.tablename, xx.colname, property.Value);

                                                    setmyvalue(o1, property.Key, exc);


                                                }
                                                else
                                                {

                                                    // Only VAT fields stored as read are noted. A VAT
                                                    // column resolved through itemexisteinDB, or one
                                                    // with no datacolumnetranges entry, is not copied
                                                    // across.
                                                    if (property.Key.ToLower() == "tvaachat" || property.Key.ToLower() == "tvavente")
                                                    {
                                                        set.Add(property.Key);
                                                        set.Add(property.Value);
                                                    }

                                                    setmyvalue(o1, property.Key, property.Value);

                                                }

                                            }
                                            else
                                            {
                                                setmyvalue(o1, property.Key, property.Value);
                                            }
                                        }
                                    }
                                    // Exactly two items mean only one of the two VAT rates was
                                    // given, and its value is copied to the other. A file with
                                    // tvaachat 19 and no tvavente gets tvavente 19. With both
                                    // rates given, set holds four items and nothing is copied.
                                    if (set.Count == 2)
                                    {
                                        if (set[0].ToString().ToLower() == "tvaachat")
                                        {
                                            setmyvalue(o1, "tvavente", set[1]);
                                        }
                                        else
                                        {
                                            setmyvalue(o1, "tvaachat", set[1]);
                                        }
                                    }


                                    produit produittemp1 = o1;

                                    // Each rate and discount is read as a decimal.
                                    // Convert.ToDecimal turns a null value into 0, so an unset
                                    // rate counts as zero in the formulas below.
                                    var tvaachat = Convert.ToDecimal(produittemp1.tvaachat);
                                    var tvavente = Convert.ToDecimal(produittemp1.tvavente);
                                    var dcachat = Convert.ToDecimal(produittemp1.dcachat);
                                    var fodecachat = Convert.ToDecimal(produittemp1.fodecachat);
                                    var remiseachat = Convert.ToDecimal(produittemp1.remise_achat);
                                    var remisevente = Convert.ToDecimal(produittemp1.remise_vente);
                                    var dcvente = Convert.ToDecimal(produittemp1.dcvente);
                                    var fodecvente = Convert.ToDecimal(produittemp1.fodecvente);

                                    // A tax family matches only when all six rates are equal;
                                    // discounts play no part. On a match, its id is written to the
                                    // product.
                                    var taxte = context.taxefamilles.Where(x => x.tvaachat == tvaachat && x.tvavente == tvavente && x.dcachat == Convert.ToDecimal(dcachat) && x.fodecachat == Convert.ToDecimal(fodecachat) && x.dcvente == Convert.ToDecimal(dcvente) && x.fodecvente == Convert.ToDecimal(fodecvente)).FirstOrDefault();

                                    if (taxte != null)
                                    {
                                        // The matched family's id replaces any taxefamilleid given
                                        // in the file.
                                        var taxtid = taxte.taxefamilleid;
                                        setmyvalue(o1, "taxefamilleid", taxtid);
                                    }
                                    else
                                    {
                                        // Without a match, the taxefamilleid from the file wins if
                                        // it names a stored family. Its six rates replace the
                                        // rates read from the file, so the prices below use the
                                        // family's rates.
                                        var taxte1 = context.taxefamilles.Where(x => x.taxefamilleid == produittemp1.taxefamilleid).FirstOrDefault();
                                        if (taxte1 != null)
                                        {
                                            tvaachat = Convert.ToDecimal(taxte1.tvaachat);
                                            tvavente = Convert.ToDecimal(taxte1.tvavente);
                                            dcachat = Convert.ToDecimal(taxte1.dcachat);
                                            fodecachat = Convert.ToDecimal(taxte1.fodecachat);
                                            dcvente = Convert.ToDecimal(taxte1.dcvente);
                                            fodecvente = Convert.ToDecimal(taxte1.fodecvente);
                                        }
                                    }

                                    var puAchatttc = produittemp1.ttc_achat;
                                    var puVentettc = produittemp1.ttc_vente;

                                    var puAchatht = produittemp1.ht_achat;
                                    var puVenteht = produittemp1.ht_vente;

                                    // HT and TTC are converted to decimals for the formulas.
                                    // puAchatttc and puVentettc above only decide which side of
                                    // each price was given.
                                    var ttcac = Convert.ToDecimal(produittemp1.ttc_achat);
                                    var ttcvt = Convert.ToDecimal(produittemp1.ttc_vente);

                                    var htac = Convert.ToDecimal(produittemp1.ht_achat);
                                    var htvt = Convert.ToDecimal(produittemp1.ht_vente);

                                    var price = decimal.Zero;

                                    // A zero purchase TTC means the price was given HT. Trace with
                                    // HT 100, dc 1, fodec 1, discount 10 and VAT 19: cost = 100 ×
                                    // 1.02 × 0.9 = 91.8, and TTC = 91.8 × 1.19 = 109.242.
                                    if (puAchatttc == decimal.Zero)
                                    {
                                        price = htac * (1 + (dcachat + fodecachat) / 100) * (1 - remiseachat / 100);
                                        ttcac = htac * (1 + (dcachat + fodecachat) / 100) * (1 - remiseachat / 100) * (1 + tvaachat / 100);

                                    }
                                    else
                                    {
                                        // A non-zero TTC is kept as given, and HT is found by
                                        // dividing out duties, discount and VAT; 109.242 with the
                                        // same rates gives back 100 and then the cost 91.8. A
                                        // discount of 100 makes the divisor zero, and the outer
                                        // catch reports the error.
                                        htac = ttcac / ((1 + (dcachat + fodecachat) / 100) * (1 - remiseachat / 100) * (1 + tvaachat / 100));
                                        price = htac * (1 + (dcachat + fodecachat) / 100) * (1 - remiseachat / 100);
                                    }

                                    // The sale side mirrors the purchase side. A zero sale TTC is
                                    // computed from sale HT, duties, sale discount and sale VAT,
                                    // and this side yields no separate cost value.
                                    if (puVentettc == decimal.Zero)
                                    {
                                        ttcvt = htvt * (1 + (dcvente + fodecvente) / 100) * (1 - remisevente / 100) * (1 + tvavente / 100);

                                    }
                                    else
                                    {
                                        // A non-zero sale TTC gives HT by dividing out the
                                        // duties, the sale discount and the sale VAT.
                                        htvt = ttcvt / ((1 + (dcvente + fodecvente) / 100) * (1 - remisevente / 100) * (1 + tvavente / 100));
                                    }

                                    var marge = decimal.Zero;
                                    // A cost of zero or less gives a margin of 0 instead of
                                    // dividing by that cost.
                                    if (price > decimal.Zero)
                                    {
                                        // The margin compares sale HT with cost, in percent: sale
                                        // HT 120 against cost 91.8 gives (120 − 91.8) / 91.8 × 100
                                        // ≈ 30.72.
                                        marge = ((htvt - price) / price) * 100;
                                    }
                                    else
                                    {
                                        marge = decimal.Zero;
                                    }

                                    // All derived and resolved values are written back, so a
                                    // stored product carries the tax family's rates whenever that
                                    // family was used.
                                    produittemp1.prix_revient = price;
                                    produittemp1.ttc_achat = ttcac;
                                    produittemp1.ht_achat = htac;
                                    produittemp1.ttc_vente = ttcvt;
                                    produittemp1.ht_vente = htvt;
                                    produittemp1.pmarge = marge;
                                    produittemp1.dcachat = dcachat;
                                    produittemp1.dcvente = dcvente;
                                    produittemp1.fodecachat = fodecachat;
                                    produittemp1.fodecvente = fodecvente;
                                    produittemp1.remise_achat = remiseachat;
                                    produittemp1.remise_vente = remisevente;
                                    produittemp1.tvaachat = tvaachat;
                                    produittemp1.tvavente = tvavente;
                                    // Only Import mode replaces the product code, with the next
                                    // one in the 10000 series. In update mode the code from the
                                    // file is kept, so the Produitcode match below can use it.
                                    if (model == "Import")
                                    {
                                        var maxprd = context.produits.Where(x => x.produitcode.StartsWith("10000")).OrderByDescending(x => x.produitcode).ToList();
                                        string nextcode = "0";
                                        if (maxprd.Count == 0)
                                        {
                                            nextcode = "10000001";
                                        }
                                        else
                                        {
                                            nextcode = (Convert.ToInt64(maxprd.FirstOrDefault().produitcode.ToString()) + 1).ToString();
                                        }
                                        // The new code is set before the empty and duplicate
                                        // checks, and it is simply dropped when the row is not
                                        // saved.
                                        produittemp1.produitcode = nextcode;
                                    }


                                    if (model == "Import")
                                    {
                                        try
                                        {
                                            // An empty produitlibelle counts the row as empty, and
                                            // continue skips the duplicate check and the save for
                                            // this row.
                                            if (produittemp1.produitlibelle == "")
                                            {

                                                cnvide = cnvide + 1;
                                                continue;

                                            }

                                            // The product duplicate key is produitlibelle,
                                            // barcode2 and reference together. A duplicate raises
                                            // only cntexist, not cnti.
                                            if (context.produits.Where(x => x.produitlibelle == produittemp1.produitlibelle && x.barcode2 == produittemp1.barcode2 && x.reference == produittemp1.reference).AsQueryable().FirstOrDefault() == null)
                                            {
                                                context.produits.Add(produittemp1);
                                                // Products are added through the outer context with
                                                // one SaveChanges each, so a failure on one product
                                                // leaves earlier products stored.
                                                context.SaveChanges();
                                                cnt = cnt + 1;
                                            }
                                            else
                                            {
                                                cntexist = cntexist + 1;
                                            }

                                            dict.Clear();


                                        }
                                        catch (Exception ex)
                                        {

                                            // The import stops on the first failing product and
                                            // shows the inner exception text.
                                            DXMessageBox.Show(ex.InnerException.ToString());
                                            pb.Close();
                                            return;

                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            produit prd = null;

                                            // In update mode, txtchamp picks the field used to
                                            // find the stored product. Any value other than the
                                            // three listed leaves prd null, so every row is then
                                            // inserted as new.
                                            if (txtchamp.EditValue.ToString() == "Reference")
                                            {
                                                prd = context.produits.AsQueryable().FirstOrDefault(x => x.reference == produittemp1.reference);
                                            }
                                            else if (txtchamp.EditValue.ToString() == "Produitcode")
                                            {
                                                prd = context.produits.AsQueryable().FirstOrDefault(x => x.produitcode == produittemp1.produitcode);
                                            }
                                            else if (txtchamp.EditValue.ToString() == "Codeabare")
                                            {
                                                prd = context.produits.AsQueryable().FirstOrDefault(x => x.barcode2 == produittemp1.barcode2);
                                            }




                                            if (prd != null)
                                            {
                                                // A matched product always gets the new cost, margin
                                                // and both discounts. The HT and TTC pairs are
                                                // copied only for the side chosen in
                                                // txtchampmodifier, while pmarge comes from the
                                                // newly derived cost and sale HT.
                                                prd.prix_revient = produittemp1.prix_revient;
                                                if (txtchampmodifier.EditValue.ToString() == "Prix Achat" || txtchampmodifier.EditValue.ToString() == "Prix Achat et Vente")
                                                {
                                                    prd.ttc_achat = produittemp1.ttc_achat;
                                                    prd.ht_achat = produittemp1.ht_achat;

                                                }
                                                if (txtchampmodifier.EditValue.ToString() == "Prix Vente" || txtchampmodifier.EditValue.ToString() == "Prix Achat et Vente")
                                                {
                                                    prd.ttc_vente = produittemp1.ttc_vente;
                                                    prd.ht_vente = produittemp1.ht_vente;

                                                }
                                                prd.pmarge = produittemp1.pmarge;
                                                prd.remise_achat = produittemp1.remise_achat;
                                                prd.remise_vente = produittemp1.remise_vente;

                                                // The stored product's tax rates and taxefamilleid
                                                // are left as they were.
                                                context.produits.Update(prd);
                                                context.SaveChanges();
                                                // cnt counts products updated, which the update
                                                // summary reports as modified.
                                                cnt++;
                                            }
                                            else
                                            {
                                                // An unmatched product is inserted with a fresh code
                                                // from the 10000 series.
                                                var maxprd = context.produits.Where(x => x.produitcode.StartsWith("10000")).OrderByDescending(x => x.produitcode).ToList();
                                                string nextcode = "0";
                                                if (maxprd.Count == 0)
                                                {
                                                    nextcode = "10000001";
                                                }
                                                else
                                                {
                                                    nextcode = (Convert.ToInt64(maxprd.FirstOrDefault().produitcode.ToString()) + 1).ToString();
                                                }
                                                produittemp1.produitcode = nextcode;


                                                context.produits.Add(produittemp1);
                                                context.SaveChanges();
                                                // cnti counts products inserted in update mode,
                                                // which the update summary reports as added.
                                                cnti++;
                                            }

                                            dict.Clear();
                                        }
                                        catch (Exception ex)
                                        {

                                            DXMessageBox.Show(ex.InnerException.ToString());
                                            pb.Close();
                                            return;

                                        }

                                    }
                                }
                            }

                            // The Import summary lists all four counters. Update mode reports cnt
                            // as modified and cnti as added.
                            if (model == "Import")
                            {
                                DXMessageBox.Show("import data avec success  nombre de record ajouter est " + cnt + " nombre de record annulée est " + cnti + "nombre de ligne existe " + cntexist + " nombre de ligne vide " + cnvide);
                            }
                            else
                            {
                                DXMessageBox.Show(" nombre de record modifier est " + cnt + " nombre de record ajouter est " + cnti);
                            }

                            // The dialog and the window are closed only after a full run; the
                            // error paths above return and keep the window open.
                            pb.Close();
                            Close();
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors outside the per-row catches end up here, such as a missing file,
                        // a bad line or a failing price formula. pb is checked because the failure
                        // may come before the dialog is created.
                        DXMessageBox.Show(ex.Message);
                        if (pb != null)
                        {
                            pb.Close();
                        }

                    }
                }



                // Model1 uses the tablename field as set elsewhere, since this method assigns it
                // only in the Model2 branch. It also handles rayon and saison, which Model2 has no
                // branch for.
                if (modelimport == "Model1")
                {
                    // When verif_template returns false, the import stops before any data is read.
                    if (verif_template(tablename) == false)  return ;
                    etranger_import();


                    var data = new List<object>();

                    // excelindata supplies the rows that are handed to the remplir_ method for the
                    // table. A table name not listed below reads the data and does nothing more.
                    data = excelindata();




                    if (tablename == "produit")
                    {
                        remplir_produit(data);
                    }
                    else if (tablename == "client")
                    {
                        remplir_client(data);
                    }
                    else if (tablename == "fournisseur")
                    {
                        remplir_fournisseur(data);
                    }
                    else if (tablename == "famille")
                    {
                        remplir_famille(data);
                    }
                    else if (tablename == "sousfamille")
                    {
                        remplir_sousfamille(data);
                    }
                    else if (tablename == "couleur")
                    {
                        remplir_couleur(data);
                    }
                    else if (tablename == "taille")
                    {
                        remplir_taille(data);
                    }
                    else if (tablename == "rayon")
                    {
                        remplir_rayon(data);
                    }
                    else if (tablename == "saison")
                    {
                        remplir_saison(data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in the Model1 path end here and show only the exception message; the
                // window stays open.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
