/*
 * Window logic that prepares column-mapping metadata for loading rows into the entity types under
 * Galvalia.Model, and adds missing sub-families to the database. The constructor fills fixed
 * tables in a set order. Each table pairs an entity column with a caption and a source label and
 * marks it as required. It also builds a map from foreign-key columns to their related tables,
 * then makes the window its own DataContext so the XAML binds to these public lists. Reflection
 * helpers take a model class name and list either its scalar properties or its other properties.
 * itemexisteinDBsousfamille resolves a sub-family label to an id, creating the row when needed.
 * Two static fields, mycontext and pb, are shared by every instance of the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Management;
using Path = System.IO.Path;
using MahApps.Metro.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.Properties;
using System.Reflection;
using s = System.Windows.Forms;
using DevExpress.Mvvm.Native;
using static Galvalia.Views.importxlsView;
using System.Xml.Linq;
using Syncfusion.UI.Xaml.Grid;
using Microsoft.Win32;
using Microsoft.EntityFrameworkCore;
using MimeKit.Cryptography;
using System.Security.Policy;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour importxlsView.xaml
    /// </summary>
    public partial class importxlsView : Window
    {

        public List<datacolumn> Dataaffectation
        {
            // Returns a new List on every read, so callers can add or remove entries without
            // touching Dataaffectationitem; the datacolumn objects inside are the same instances,
            // not copies.
            get { return new List<datacolumn>(Dataaffectationitem); }
        }
        /// <summary>
        /// Static, so one departmentContext reference is shared by every instance of this window;
        /// itemexisteinDBsousfamille does not use it and opens its own context per call.
        /// </summary>
        public static departmentContext mycontext { get; set; }
        public ObservableCollection<datacolumn> datacolumns { get; set; }
        List<datacolumn> Dataaffectationitem = new List<datacolumn>();
        public List<string> fichieritem = new List<string>();
        /// <summary>
        /// Starts empty and is replaced in the constructor by the fixed column map, so it only
        /// stays empty if the constructor's try block fails before that assignment.
        /// </summary>
        public List<datacolumnetrange> datacolumnetranges { get; set; } = new List<datacolumnetrange>();
        /// <summary>
        /// Each listobligatoire list holds the cib names of its matching list table and is filled
        /// alongside it by remplirlisttable; every column added to a list table is also added here,
        /// e.g. listobligatoireproduit ends as produitlibelle, tvavente, ttc_vente.
        /// </summary>
        public List<string> listobligatoireproduit { get; set; } = new List<string>();
        public List<string> listobligatoireclt { get; set; } = new List<string>();
        public List<string> listobligatoirefrs { get; set; } = new List<string>();
        public List<string> listobligatoirefm { get; set; } = new List<string>();
        public List<string> listobligatoiresousfm { get; set; } = new List<string>();

        /// <summary>
        /// Column tables per entity kind: each inittable carries cib (the entity column name), cap
        /// (a display caption) and src (a source label); e.g. cib ttc_vente pairs with src
        /// prixvttc.
        /// </summary>
        public List<inittable> listproduit { get; set; } = new List<inittable>();
        public List<inittable> listclt { get; set; } = new List<inittable>();
        public List<inittable> listfrs { get; set; } = new List<inittable>();
        public List<inittable> listfm { get; set; } = new List<inittable>();
        public List<inittable> listsousfm { get; set; } = new List<inittable>();

        /// <summary>
        /// remplirlisttable adds no entries to listtaille or listcouleur, so both stay empty after
        /// construction.
        /// </summary>
        public List<inittable> listtaille { get; set; } = new List<inittable>();
        public List<inittable> listcouleur { get; set; } = new List<inittable>();

        /// <summary>
        /// Static, so one ProgressDialog slot is shared by every instance of this window.
        /// </summary>
        private static ProgressDialog pb;
        /// <summary>
        /// Entity lists, one for each related table named in datacolumnetranges (24 in both), all
        /// starting empty.
        /// </summary>
        public List<fournisseur> allfournisseur { get; set; } = new List<fournisseur>();
        public List<groupe> allgroupe { get; set; } = new List<groupe>();
        public List<site> allsite { get; set; } = new List<site>();
        public List<codepromo> allcodepromo { get; set; } = new List<codepromo>();
        public List<tarif> alltarif { get; set; } = new List<tarif>();
        public List<modecommission> allmodecommission { get; set; } = new List<modecommission>();

        public List<category3> allcategory3 { get; set; } = new List<category3>();
        public List<category4> allcategory4 { get; set; } = new List<category4>();
        public List<category2> allcategory2 { get; set; } = new List<category2>();
        public List<category> allcategory { get; set; } = new List<category>();
        public List<sousfamille> allsousfamille { get; set; } = new List<sousfamille>();
        public List<taxefamille> alltaxefamille { get; set; } = new List<taxefamille>();
        public List<unite> allunite { get; set; } = new List<unite>();
        public List<typeproduit> alltypeproduit { get; set; } = new List<typeproduit>();
        public List<famille> allfamille { get; set; } = new List<famille>();
        public List<fournisseurcategorie2> allfournisseurcategorie2 { get; set; } = new List<fournisseurcategorie2>();
        public List<fournisseurcategorie> allfournisseurcategorie { get; set; } = new List<fournisseurcategorie>();
        public List<fournisseurfamille> allfournisseurfamille { get; set; } = new List<fournisseurfamille>();
        public List<employee> allemployee { get; set; } = new List<employee>();
        public List<devise> alldevise { get; set; } = new List<devise>();
        public List<modepiece> allmodepiece { get; set; } = new List<modepiece>();
        public List<clientfamille> allclientfamille { get; set; } = new List<clientfamille>();
        public List<clientcategorie2> allclientcategorie2 { get; set; } = new List<clientcategorie2>();
        public List<clientcategorie> allclientcategorie { get; set; } = new List<clientcategorie>();
        public List<string> Allsource { get; set; } = new List<string>();


        public List<datacolumn> datafinal { get; set; } = new List<datacolumn>();

        List<string> list = new List<string>();
        public List<colsproperty> ciblecolnumnscombo = new List<colsproperty>();
        List<string> exeltype = new List<string>();
        public string id;
        /// <summary>
        /// The tabname argument is optional and defaults to null.
        /// </summary>
        public importxlsView(string tabname=null)
        {
            // All setup runs in one try block: on failure the exception message is shown in a
            // DXMessageBox and the window is still constructed, possibly with empty column tables
            // or an empty column map.
            try
            {
                // Must run first: the following lines use importmodel, cmbMode and MAJproduit,
                // which exist only after the XAML is loaded.
                InitializeComponent();
                importmodel.SelectedIndex = 0;
                // Appends without clearing, so it must run once per window; a second call would
                // duplicate every column entry and every required name.
                remplirlisttable();
                // XAML bindings then resolve against this window's own public properties, such as
                // the column tables and combo lists.
                DataContext = this;
                cmbMode.Visibility = Visibility.Hidden;
                MAJproduit.Visibility = Visibility.Hidden;
                // Only combolist and combosourcelist get empty lists here; comboliststandetra,
                // combotabletrange and combolistetrange are not assigned in the constructor and
                // stay null until set.
                combolist = new List<string>();
                combosourcelist = new List<string>();


                // Column map: entries with an empty tablename are plain columns with a caption,
                // e.g. ht_vente shown as PrixVHT; entries ending in id name a table and one of its
                // columns, e.g. fournisseurid with table fournisseur and column nom, or employeeid
                // with employee and name.
                datacolumnetranges = new List<datacolumnetrange>()
                {
                    new datacolumnetrange(){colname="tvaachat",tablename="",relationcol="",captionname="TVAAchat" },
                    new datacolumnetrange(){colname="adressefacturation",tablename="",relationcol="",captionname="adresse" },
                    new datacolumnetrange(){colname="tvavente",tablename="",relationcol="",captionname="TVAVente" },
                    new datacolumnetrange(){colname="ht_achat",tablename="",relationcol="",captionname="PrixAHT" },
                    new datacolumnetrange(){colname="ht_vente",tablename="",relationcol="",captionname="PrixVHT" },
                    new datacolumnetrange(){colname="ttc_achat",tablename="",relationcol="",captionname="PrixATTC" },
                    new datacolumnetrange(){colname="ttc_vente",tablename="",relationcol="",captionname="PrixVTTC" },
                    new datacolumnetrange(){colname="produitcode",tablename="",relationcol="",captionname="Produit code" },
                    new datacolumnetrange(){colname="reference",tablename="",relationcol="",captionname="Reference" },
                    new datacolumnetrange(){colname="produitlibelle",tablename="",relationcol="",captionname="Libelle" },
                    new datacolumnetrange(){colname="familleid",tablename="famille",relationcol="famillelibelle",captionname="Famille libelle" },
                    new datacolumnetrange(){colname="groupeid",tablename="groupe",relationcol="groupelibelle",captionname="Groupe libelle" },
                    new datacolumnetrange(){colname="fournisseurid",tablename="fournisseur",relationcol="nom",captionname="Fournisseur libelle" },
                    new datacolumnetrange(){colname="typeproduitid",tablename="typeproduit",relationcol="typeproduitlibelle",captionname="Type produit libelle" },
                    new datacolumnetrange(){colname="uniteid",tablename="unite",relationcol="unitestockage",captionname="Unite libelle" },
                    new datacolumnetrange(){colname="taxefamilleid",tablename="taxefamille",relationcol="taxefamillelibelle",captionname="Taxe famille libelle" },
                    new datacolumnetrange(){colname="sousfamilleid",tablename="sousfamille",relationcol="sousfamillelibelle",captionname="Sous famille libelle" },
                    new datacolumnetrange(){colname="categoryid",tablename="category",relationcol="categorylibelle",captionname="Category libelle" },
                    new datacolumnetrange(){colname="category2id",tablename="category2",relationcol="category2libelle",captionname="Category2 libelle" },
                    new datacolumnetrange(){colname="category3id",tablename="category3",relationcol="category3libelle",captionname="Category3 libelle" },
                    new datacolumnetrange(){colname="category4id",tablename="category4",relationcol="category4libelle",captionname="Category4 libelle" },
                    new datacolumnetrange(){colname="modecommissionid",tablename="modecommission",relationcol="libelle",captionname="Comission libelle" },
                    new datacolumnetrange(){colname="tarifid",tablename="tarif",relationcol="libelle",captionname="Tarif libelle" },
                    new datacolumnetrange(){colname="codepromoid",tablename="codepromo",relationcol="libelle",captionname="Promo libelle" },
                    new datacolumnetrange(){colname="siteid",tablename="site",relationcol="libelle",captionname="Site libelle" },
                    new datacolumnetrange(){colname="clientcategorieid",tablename="clientcategorie",relationcol="libelle",captionname="client categorie libelle" },
                    new datacolumnetrange(){colname="clientcategorie2id",tablename="clientcategorie2",relationcol="libelle",captionname="client categorie2 libelle" },
                    new datacolumnetrange(){colname="clientfamilleid",tablename="clientfamille",relationcol="libelle",captionname="client famille libelle" },
                    new datacolumnetrange(){colname="modepieceid",tablename="modepiece",relationcol="libelle",captionname="modepiece libelle" },
                    new datacolumnetrange(){colname="deviseid",tablename="devise",relationcol="libelle",captionname="devise libelle" },
                    new datacolumnetrange(){colname="employeeid",tablename="employee",relationcol="name",captionname="employee libelle" },
                    new datacolumnetrange(){colname="fournisseurfamilleid",tablename="fournisseurfamille",relationcol="fournisseurfamillelibelle",captionname="fournisseur famille libelle" },
                    new datacolumnetrange(){colname="fournisseurcategorieid",tablename="fournisseurcategorie",relationcol="libelle",captionname="fournisseur categorie libelle" },
                    new datacolumnetrange(){colname="fournisseurcategorie2id",tablename="fournisseurcategorie2",relationcol="libelle",captionname="fournisseur categorie2 libelle" },
                };



            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds the fixed column tables: produit gets three columns; clt and frs each get nom,
        /// tel and adressefacturation; fm gets description, famillelibelle and libellecourt; sousfm
        /// gets those three plus sousfamillelibelle, giving 16 entries in all. Each entry's cib is
        /// also recorded as required for its kind.
        /// </summary>
        public void remplirlisttable()
        {
            inittable it = new inittable();
            it.cib = "produitlibelle";
            it.cap = "produit libelle";
            it.src = "libelle";
            listproduit.Add(it);
            listobligatoireproduit.Add(it.cib);
            inittable it2 = new inittable();
            it2.cib = "tvavente";
            it2.cap = "TVA";
            it2.src = "TVA";
            listproduit.Add(it2);
            listobligatoireproduit.Add(it2.cib);
            inittable it3 = new inittable();
            it3.cib = "ttc_vente";
            it3.cap = "prix vente ttc";
            it3.src = "prixvttc";
            listproduit.Add(it3);
            listobligatoireproduit.Add(it3.cib);
            inittable it5 = new inittable();
            it5.cib = "nom";
            it5.cap = "nom";
            it5.src = "nom";
            listclt.Add(it5);
            listobligatoireclt.Add(it5.cib);
            inittable it6 = new inittable();
            it6.cib = "tel";
            it6.cap = "TEL";
            it6.src = "TEL";
            listclt.Add(it6);
            listobligatoireclt.Add(it6.cib);
            // it5 and it6 are reused as variables, but each entry gets a fresh inittable, so no
            // object is shared between two lists.
            it6 = new inittable();
            it6.cib = "adressefacturation";
            it6.cap = "adresse facturation";
            it6.src = "adresse";
            listclt.Add(it6);
            listobligatoireclt.Add(it6.cib);
            // frs repeats clt's three columns in new objects with equal values; editing an entry
            // in one list does not change the other.
            it5 = new inittable();
            it5.cib = "nom";
            it5.cap = "nom";
            it5.src = "nom";
            listfrs.Add(it5);
            listobligatoirefrs.Add(it5.cib);
            it6 = new inittable();
            it6.cib = "tel";
            it6.cap = "TEL";
            it6.src = "TEL";
            listfrs.Add(it6);
            listobligatoirefrs.Add(it6.cib);
            it6 = new inittable();
            it6.cib = "adressefacturation";
            it6.cap = "adresse facturation";
            it6.src = "adresse";
            listfrs.Add(it6);
            listobligatoirefrs.Add(it6.cib);

            // liste colonne famille
            it6 = new inittable();
            it6.cib = "description";
            it6.cap = "description";
            it6.src = "description";
            listfm.Add(it6);
            listobligatoirefm.Add(it6.cib);

            it6 = new inittable();
            it6.cib = "famillelibelle";
            it6.cap = "libelle";
            it6.src = "libelle";
            listfm.Add(it6);
            listobligatoirefm.Add(it6.cib);

            it6 = new inittable();
            it6.cib = "libellecourt";
            it6.cap = "libelle court";
            it6.src = "libelle court";
            listfm.Add(it6);
            listobligatoirefm.Add(it6.cib);
            // liste colonne sousfamille

            it6 = new inittable();
            // sousfm starts with the same three family columns as fm, as separate objects with
            // equal values.
            it6.cib = "description";
            it6.cap = "description";
            it6.src = "description";
            listsousfm.Add(it6);
            listobligatoiresousfm.Add(it6.cib);

            it6 = new inittable();
            it6.cib = "famillelibelle";
            it6.cap = "libelle";
            it6.src = "libelle";
            listsousfm.Add(it6);
            listobligatoiresousfm.Add(it6.cib);

            it6 = new inittable();
            it6.cib = "libellecourt";
            it6.cap = "libelle court";
            it6.src = "libelle court";
            listsousfm.Add(it6);
            listobligatoiresousfm.Add(it6.cib);

            // The only column sousfm has beyond fm, and the last name added to
            // listobligatoiresousfm.
            it6 = new inittable();
            it6.cib = "sousfamillelibelle";
            it6.cap = "sous famille libelle";
            it6.src = "sous famille libelle";
            listsousfm.Add(it6);
            listobligatoiresousfm.Add(it6.cib);
        }
        public List<string> combolist { get; set; }
        public List<string> combosourcelist { get; set; }
        public List<string> comboliststandetra { get; set; }

        public ObservableCollection<string> combotabletrange { get; set; }
        public ObservableCollection<string> combolistetrange { get; set; }
        public string Selectedcombolist { get; set; }
        public bool IsChecked { get; set; }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
        }
        /// <summary>
        /// Makes Enter behave like Tab in this window, moving focus to the next element in tab
        /// order.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Any exception while moving focus is swallowed, so a key press never shows an error.
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    // When no UIElement has keyboard focus, no move happens, but the Enter key is
                    // still marked handled.
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);
                    // Marking the event handled means later handlers on its route ignore this
                    // Enter press.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the scalar properties of the model type named by model as name and type-name
        /// pairs, in reflection order.
        /// </summary>
        public List<colsproperty> Gettabcol(string model)
        {

            List<colsproperty> listcol = new List<colsproperty>();
            /*
Boolean
Byte[]
DateTime
Decimal
Int32
Int64
Nullable`1
String
*/
            try
            {
                // Type.GetType with a name that is not assembly-qualified searches only the
                // calling assembly and the core library; when it returns null, GetProperties
                // throws, the message is shown and the empty list is returned.
                var prop = Type.GetType("Galvalia.Model." + model);
                foreach (PropertyInfo info in prop.GetProperties())
                {
                    colsproperty info2 = new colsproperty();
                    info2.libelle = info.Name;
                    // PropertyType.Name has no namespace and keeps the generic arity, so int? and
                    // decimal? both give Nullable`1 and a List<T> gives List`1.
                    info2.coltype = info.PropertyType.Name;


                    // Only these type names pass, so references to other model classes and
                    // collections are skipped; every nullable passes here, whatever its underlying
                    // type.
                    if ((info2.coltype == "Int64"
                        || info2.coltype == "String"
                        || info2.coltype == "Int64"
                        || info2.coltype == "Nullable`1"
                        || info2.coltype == "Int32"
                        || info2.coltype == "Decimal"
                        || info2.coltype == "Boolean"
                        || info2.coltype == "DateTime"
                        || info2.coltype == "Byte[]"))
                    {
                        var checkatos = info.GetCustomAttributes(true);
                        if (checkatos.Length == 0)
                        {
                            listcol.Add(info2);
                        }
                        // Both branches break, so only the first attribute returned decides: a
                        // property whose first attribute is anything other than Description or
                        // NotMapped is kept even if one of those follows.
                        foreach (var item in checkatos)
                        {
                            var atoname = item.GetType().Name;
                            // A Description or NotMapped first attribute keeps the property out of
                            // the result.
                            if (atoname == "DescriptionAttribute" || atoname == "NotMappedAttribute")
                            {
                                while (listcol.Contains(info2))
                                    listcol.Remove(info2);
                                break;
                            }
                            else
                            {
                                listcol.Add(info2);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            return listcol;
        }
        /// <summary>
        /// Same selection as Gettabcol, except that nullables are reported by their underlying type
        /// name and every attribute is examined, not only the first.
        /// </summary>
        public List<colsproperty> Gettabwithprop(string model)
        {

            List<colsproperty> listcol = new List<colsproperty>();
            /*
Boolean
Byte[]
DateTime
Decimal
Int32
Int64
Nullable`1
String
*/
            try
            {
                var prop = Type.GetType("Galvalia.Model." + model);
                foreach (PropertyInfo info in prop.GetProperties())
                {
                    colsproperty info2 = new colsproperty();
                    info2.libelle = info.Name;
                    info2.coltype = info.PropertyType.Name;
                    if (info2.coltype.Contains("Nullable"))
                    {
                        // For a nullable, FullName includes the type argument, e.g.
                        // System.Nullable`1[[System.Int32, ...]], so a substring test finds the
                        // underlying type: an int? property is reported as Int32.
                        info2.coltype = info.PropertyType.FullName;
                        if (info2.coltype.Contains("System.DateTime"))
                        {
                            info2.coltype = "DateTime";
                        }
                        else if (info2.coltype.Contains("System.Int32"))
                        {
                            info2.coltype = "Int32";
                        }
                        else if (info2.coltype.Contains("System.Int64"))
                        {
                            info2.coltype = "Int64";
                        }
                        else if (info2.coltype.Contains("System.String"))
                        {
                            info2.coltype = "String";
                        }
                        else if (info2.coltype.Contains("System.Boolean"))
                        {
                            info2.coltype = "Boolean";
                        }
                        else if (info2.coltype.Contains("System.Decimal"))
                        {
                            info2.coltype = "Decimal";
                        }
                        else
                        {
                            // Nullables of other underlying types, such as double? or Guid?,
                            // become erreur, which fails the filter below, so those properties are
                            // dropped.
                            info2.coltype = "erreur";
                        }
                    }

                    if ((info2.coltype == "Int64"
                        || info2.coltype == "String"
                        || info2.coltype == "Int64"
                        || info2.coltype == "Nullable`1"
                        || info2.coltype == "Int32"
                        || info2.coltype == "Decimal"
                        || info2.coltype == "Boolean"
                        || info2.coltype == "DateTime"
                        || info2.coltype == "Byte[]"))
                    {
                        var checkatos = info.GetCustomAttributes(true);
                        if (checkatos.Length == 0)
                        {
                            listcol.Add(info2);
                        }
                        // The else branch has no break: the property is added once for each
                        // attribute seen before any Description or NotMapped one, so a property
                        // with two other attributes appears twice. Reaching Description or
                        // NotMapped removes every copy added so far (the same info2 object) and
                        // stops the loop.
                        foreach (var item in checkatos)
                        {
                            var atoname = item.GetType().Name;
                            if (atoname == "DescriptionAttribute" || atoname == "NotMappedAttribute")
                            {
                                while (listcol.Contains(info2))
                                    listcol.Remove(info2);
                                break;
                            }
                            else
                            {
                                listcol.Add(info2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            return listcol;
        }
        /// <summary>
        /// Same selection and nullable handling as Gettabwithprop, but returns only the property
        /// names.
        /// </summary>
        public List<string> Getalltab(string model)
        {

            List<string> listcol = new List<string>();
            /*
Boolean
Byte[]
DateTime
Decimal
Int32
Int64
Nullable`1
String
*/
            try
            {
                var prop = Type.GetType("Galvalia.Model." + model);
                foreach (PropertyInfo info in prop.GetProperties())
                {
                    colsproperty info2 = new colsproperty();
                    info2.libelle = info.Name;
                    info2.coltype = info.PropertyType.Name;
                    if (info2.coltype.Contains("Nullable"))
                    {
                        info2.coltype = info.PropertyType.FullName;
                        if (info2.coltype.Contains("System.DateTime"))
                        {
                            info2.coltype = "DateTime";
                        }
                        else if (info2.coltype.Contains("System.Int32"))
                        {
                            info2.coltype = "Int32";
                        }
                        else if (info2.coltype.Contains("System.Int64"))
                        {
                            info2.coltype = "Int64";
                        }
                        else if (info2.coltype.Contains("System.String"))
                        {
                            info2.coltype = "String";
                        }
                        else if (info2.coltype.Contains("System.Boolean"))
                        {
                            info2.coltype = "Boolean";
                        }
                        else if (info2.coltype.Contains("System.Decimal"))
                        {
                            info2.coltype = "Decimal";
                        }
                        else
                        {
                            info2.coltype = "erreur";
                        }
                    }

                    if ((info2.coltype == "Int64"
                        || info2.coltype == "String"
                        || info2.coltype == "Int64"
                        || info2.coltype == "Nullable`1"
                        || info2.coltype == "Int32"
                        || info2.coltype == "Decimal"
                        || info2.coltype == "Boolean"
                        || info2.coltype == "DateTime"
                        || info2.coltype == "Byte[]"))
                    {
                        var checkatos = info.GetCustomAttributes(true);
                        if (checkatos.Length == 0)
                        {
                            listcol.Add(info2.libelle);
                        }
                        foreach (var item in checkatos)
                        {
                            var atoname = item.GetType().Name;
                            if (atoname == "DescriptionAttribute" || atoname == "NotMappedAttribute")
                            {
                                // Strings compare by value, so this removes every entry with this
                                // property name, not just those added in this iteration.
                                while (listcol.Contains(info2.libelle))
                                    listcol.Remove(info2.libelle);
                                break;
                            }
                            else
                            {
                                listcol.Add(info2.libelle);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            return listcol;
        }
        public string tablename { get; set; }
        public string typecolumnloc { get; set; }
        public string filepath { get; set; }
        public bool etr { get; set; }

        /// <summary>
        /// Inverse of the scalar filter: returns the names of properties whose type name is not in
        /// the list, such as references to other model classes or collections. Nullables count as
        /// scalar here because Nullable`1 is in the list, and attributes are not checked.
        /// </summary>
        public List<string> Gettabetrang(string model)
        {
            List<string> listcol = new List<string>();

            try
            {
                var prop = Type.GetType("Galvalia.Model." + model);
                // Throwing here lands in the empty catch, so an unknown model name gives an empty
                // list with no message, unlike the other helpers.
                if (prop == null)
                {
                    throw new Exception();
                }
                foreach (PropertyInfo info in prop.GetProperties())
                {
                    colsproperty info2 = new colsproperty();
                    info2.libelle = info.Name;
                    info2.coltype = info.PropertyType.Name;
                    if (!(info2.coltype == "Int64"
                        || info2.coltype == "String"
                        || info2.coltype == "Int64"
                        || info2.coltype == "Nullable`1"
                        || info2.coltype == "Int32"
                        || info2.coltype == "Decimal"
                        || info2.coltype == "Boolean"
                        || info2.coltype == "DateTime"
                        || info2.coltype == "Byte[]"))
                    {
                        listcol.Add(info2.libelle);
                    }
                }
            }
            catch (Exception)
            {}
            return listcol;
        }
        /// <summary>
        /// Returns the id of the sub-family whose label equals val, ignoring case, and creates it
        /// under the matching family when none exists. val must be non-null because its ToString is
        /// called. Each call opens and disposes its own departmentContext, so a created row is
        /// committed at once by SaveChanges.
        /// </summary>
        public long itemexisteinDBsousfamille(string tablename,string lib, object val,string fam1)
        {
            using (var context = new departmentContext())
            {
                // Only the label is matched, not the family: if several sub-families share a
                // label, the first row the query returns is used, whatever fam1 holds.
                var result = context.sousfamilles.Where(x =>x.sousfamillelibelle.ToLower() == val.ToString().ToLower()).FirstOrDefault();
                if (result!=null)
                {
                    return result.sousfamilleid;
                }
                else
                {
                    long id = 0;
                    // The parent family is found by its description, not its libelle, compared
                    // case-insensitively; fam1 must hold the family description text from the
                    // spreadsheet row. If no family matches, no sub-family is created and 0 is
                    // returned.
                    var resultfam = context.familles.Where(x => x.description.ToLower() == fam1.ToString().ToLower()).FirstOrDefault();
                    if (resultfam == null)
                        return id;
                    // The label, short label and description of the new sub-family all take the
                    // same text from val.
                    sousfamille s=new Galvalia.Model.sousfamille();
                    s.sousfamillelibelle = val.ToString();
                    s.familleid = resultfam.familleid;
                    s.libellecourt = val.ToString();
                    s.description = val.ToString();
                    var entry = context.sousfamilles.Add(s);
                    context.SaveChanges();
                    // Read after SaveChanges, so a store-generated key is already filled in on the
                    // tracked entity.
                    id = entry.Entity.sousfamilleid;
                    return id;
                }
            }
        }
    }

}
