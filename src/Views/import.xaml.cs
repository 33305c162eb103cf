/*
 * Window that lets the user pick a text, Excel or CSV file of product identifiers and quantities
 * and matches each data row against the product catalog. regular_Click opens the file, reads only
 * its header row into the column pickers and, when the file has exactly two columns, preselects
 * them and runs bafficher_Click at once; otherwise the user chooses the columns first.
 * bafficher_Click reloads a catalog snapshot, splits the data rows into matched journalproduit
 * entries (Mydataimport) and unmatched ones (Mydataerrone), and binds both grids. bvalider_Click
 * closes with a true DialogResult only when at least one row matched. The constructor's typeid
 * sets the title, the target label (quantity or remise) and whether a TTC price column is read.
 */
using DevExpress.Spreadsheet;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour import.xaml
    /// </summary>
    public partial class import : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; stays null until the getter first runs.
        /// </summary>
        departmentContext _context;
        public departmentContext mycontext
        {
            // Creates one departmentContext on first access and reuses it for every later catalog
            // query in this window, unless the setter replaces it.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property name; does nothing when no handler is
        /// attached.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Header columns of the loaded file offered as the identifier column; each entry's index
        /// is the zero-based column position used to read that value from every data row.
        /// </summary>
        ObservableCollection<sourceimport> _sourceimport;
        public ObservableCollection<sourceimport> Mysourceimport { get { return _sourceimport; } set { _sourceimport = value; RaisePropertyChanged("Mysourceimport"); } }
        /// <summary>
        /// Catalog fields the identifier can be matched against (name) with their display captions;
        /// filled in the constructor and bound to lookidentification.
        /// </summary>
        ObservableCollection<sourceimport> _colsimport;
        public ObservableCollection<sourceimport> Mycolsimport { get { return _colsimport; } set { _colsimport = value; RaisePropertyChanged("Mycolsimport"); } }
        /// <summary>
        /// The setters of this property and Selectechampsimport raise PropertyChanged only when a
        /// different object reference is assigned; assigning the same instance again does nothing.
        /// </summary>
        object _selectedidentification;
        public object Selectedidentification
        {
            get { return _selectedidentification; }
            set
            {
                if (_selectedidentification != value)
                {
                    _selectedidentification = value;
                    RaisePropertyChanged("Selectedidentification");
                }
            }
        }
        List<object> _selectechampsimport;
        public List<object> Selectechampsimport
        {
            get { return _selectechampsimport; }
            set
            {
                if (_selectechampsimport != value)
                {
                    _selectechampsimport = value;
                    RaisePropertyChanged("Selectechampsimport");
                }
            }
        }
        /// <summary>
        /// Spreadsheet document loaded by regular_Click for non-text files; bafficher_Click reads
        /// its first worksheet, so for those formats regular_Click has to run first.
        /// </summary>
        IWorkbook workbook;
        /// <summary>
        /// Import kind passed to the constructor; compared against 9, 10, 33, 15 and 16 to choose
        /// the title, the pickers, the price reading and whether achat or vente prices are copied.
        /// </summary>
        int typeid { set; get; }
        /// <summary>
        /// Rows whose identifier matched a catalog product; bafficher_Click replaces this
        /// collection on each run, and it stays in the field after the window closes.
        /// </summary>
        public ObservableCollection<journalproduit> Mydataimport = new ObservableCollection<journalproduit>();
        public ObservableCollection<journalproduit> Mydataerrone = new ObservableCollection<journalproduit>();
        /// <summary>
        /// Catalog rows as anonymous objects, rebuilt on each bafficher_Click run; their members
        /// are read through dynamic, so the projected names must match those used in the matching
        /// and copy code.
        /// </summary>
        List<object> lookupproduits = new List<object>();
        /// <summary>
        /// Spreadsheet control that is not placed in the window; it is used only to obtain an
        /// IWorkbook to load files into.
        /// </summary>
        DevExpress.Xpf.Spreadsheet.SpreadsheetControl spreadsheetControl1 = new DevExpress.Xpf.Spreadsheet.SpreadsheetControl();
        /// <summary>
        /// Shared dialog: bafficher_Click rereads FileName from it, so the file it parses is the
        /// one last chosen in regular_Click.
        /// </summary>
        System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
        /// <summary>
        /// Columns offered for the quantity and, for typeid 33 with modeprixsolde 1, for the TTC
        /// price; index is the zero-based column position.
        /// </summary>
        ObservableCollection<sourceimport> colqtesource = new ObservableCollection<sourceimport>();
        /// <summary>
        /// Builds the identification choices and the target pickers for the given import kind.
        /// barcode2 and produitcode are offered in every case and barcode2 is preselected; with
        /// Istaillecouleur and a typeid other than 33 matching can also use produit2id or
        /// produit2code, otherwise produitid or reference. Any exception is rethrown to the code
        /// creating the window.
        /// </summary>
        public import(int _typeid)
        {
            try
            {
                InitializeComponent();
                typeid = _typeid;
                Mycolsimport = new ObservableCollection<sourceimport>();
                Mycolsimport.Add(new sourceimport { name = "barcode2", caption = "Code à barre" });
                Mycolsimport.Add(new sourceimport { name = "produitcode", caption = "Code" });
                // Example: Istaillecouleur true with typeid 33 still gets produitid and reference,
                // because the produit2 options are excluded for that kind.
                if (mydbinit.Istaillecouleur && _typeid != 33)
                {
                    Mycolsimport.Add(new sourceimport { name = "produit2id", caption = "Produit2id" });
                    Mycolsimport.Add(new sourceimport { name = "produit2code", caption = "Produit2Code" });
                }
                else
                {
                    Mycolsimport.Add(new sourceimport { name = "produitid", caption = "Produitid" });
                    Mycolsimport.Add(new sourceimport { name = "reference", caption = "Référence" });
                }
                lookidentification.ItemsSource = Mycolsimport;
                lookidentification.ValueMember = "name";
                lookidentification.DisplayMember = "caption";
                lookidentification.EditValue = "barcode2";
                // Only typeids 9, 10 and 33 get a specific title; any other value keeps the
                // existing one.
                if (typeid == 9)
                {
                    Title = "Import des données Bon de transfert";
                }
                else if (typeid == 10)
                    Title = "Import des données Demande transfert";
                else if (typeid == 33)
                    Title = "Import des données Solde et Promo";
                ObservableCollection<sourceimport> colidentifiant = new ObservableCollection<sourceimport>();
                ObservableCollection<sourceimport> colidentifiantprix = new ObservableCollection<sourceimport>();
                // Both price labels are shown only for typeid 33 with modeprixsolde equal to 1;
                // bafficher_Click tests lbprix.Visibility to decide whether to look up the price
                // column, so these two settings also gate price reading.
                lbprix.Visibility = typeid==33 && mydbinit.modeprixsolde==1 ? Visibility.Visible : Visibility.Collapsed;
                lblprixdest.Visibility = typeid==33 && mydbinit.modeprixsolde==1 ? Visibility.Visible : Visibility.Collapsed;
                // comboBox0 names the target of the second file column: remise for typeid 33, qte
                // for every other kind. The TTC target picker is filled only when modeprixsolde is
                // also 1.
                if (_typeid == 33)
                {
                    colidentifiant.Add(new sourceimport { name = "remise", caption = "Remise" });
                    comboBox0.ItemsSource = colidentifiant;
                    comboBox0.ValueMember = "name";
                    comboBox0.DisplayMember = "caption";
                    comboBox0.EditValue = "remise";
                    if (mydbinit.modeprixsolde==1) 
                    {
                        colidentifiantprix.Add(new sourceimport { name = "ttc", caption = "Prixttc" });
                        comboBoxprix0.ItemsSource = colidentifiantprix;
                        comboBoxprix0.ValueMember = "name";
                        comboBoxprix0.DisplayMember = "caption";
                        comboBoxprix0.EditValue = "ttc";
                    }
                }
                else
                {
                    colidentifiant.Add(new sourceimport { name = "qte", caption = "Quantité" });
                    comboBox0.ItemsSource = colidentifiant;
                    comboBox0.ValueMember = "name";
                    comboBox0.DisplayMember = "caption";
                    comboBox0.EditValue = "qte";
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Cancels the import with DialogResult false. Any exception from these calls, such as the
        /// one WPF raises when DialogResult is set on a window not opened with ShowDialog, is
        /// ignored.
        /// </summary>
        private void bclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Parses every data row of the chosen file into matched and unmatched journalproduit rows.
        /// It needs regular_Click to have run (that fills Mysourceimport, colqtesource, workbook
        /// and the dialog's FileName) and both the identifier and quantity columns to be chosen. A
        /// row whose quantity is not a decimal stops the whole run with a message, and the grids
        /// then stay bound to their previous collections.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // qte and prixttc are reused for every row; prixttc is written only when a price
                // is parsed, so without a price column it stays 0 and the catalog TTC is kept.
                decimal qte = 0;
                decimal prixttc = 0;
                // The extension picks the branch below: an extension containing txt is read as
                // semicolon-separated text, any other is read from workbook.
                string ext = Path.GetExtension(openFileDialog.FileName);
                // Loads an untracked snapshot of the whole catalog view on every run, so catalog
                // changes made since the last run are seen. The Istaillecouleur view adds
                // produit2id, produit2code, taillelibelle and couleurlibelle, which the
                // journalproduit copy reads only when Istaillecouleur is set.
                if (mydbinit.Istaillecouleur)
                {
                    this.lookupproduits = this.mycontext.produitctviews.AsNoTracking().Select<produitctview, object>(x => new
                    {
                        produitid = x.produitid,
                        produit2id = x.produit2id,
                        produitcode = x.produitcode,
                        produit2code = x.produit2code,
                        barcode2 = x.barcode2,
                        reference = x.reference,
                        produitlibelle = x.produitlibelle,
                        taillelibelle = x.taillelibelle,
                        couleurlibelle = x.couleurlibelle,
                        ht_vente = x.ht_vente,
                        ttc_vente = x.ttc_vente,
                        ht_achat = x.ht_achat,
                        ttc_achat = x.ttc_achat,
                        dcvente = x.dcvente,
                        fodecvente = x.fodecvente,
                        tvavente = x.tvavente,
                        dcachat = x.dcachat,
                        fodecachat = x.fodecachat,
                        tvaachat = x.tvaachat,
                        remise_achat = x.remise_achat,
                        taxefamilleid = x.taxefamilleid,

                    }).ToList();
                }
                else
                {
                    this.lookupproduits = this.mycontext.produitsviews.AsNoTracking().Select<produitsview, object>(x => new
                    {
                        produitid = x.produitid,
                        produitcode = x.produitcode,
                        barcode2 = x.barcode2,
                        reference = x.reference,
                        produitlibelle = x.produitlibelle,
                        ht_vente = x.ht_vente,
                        ttc_vente = x.ttc_vente,
                        ht_achat = x.ht_achat,
                        ttc_achat = x.ttc_achat,
                        dcvente = x.dcvente,
                        fodecvente = x.fodecvente,
                        tvavente = x.tvavente,
                        dcachat = x.dcachat,
                        fodecachat = x.fodecachat,
                        tvaachat = x.tvaachat,
                        remise_achat = x.remise_achat,
                        taxefamilleid = x.taxefamilleid,
                    }).ToList();
                }
                // New collections on each run, so rows from an earlier file or column choice are
                // not carried over.
                Mydataimport = new ObservableCollection<journalproduit>();
                Mydataerrone = new ObservableCollection<journalproduit>();

                // Both the identifier column and the quantity column must be chosen before any row
                // is read.
                if (lookcolonne.EditValue == null)
                {
                    Pretty.PrettyMessageBox.Show("Alert", "Vérifiez les colonnes de fichier");
                    return;
                }
                if (comboBox2.EditValue == null)
                {
                    Pretty.PrettyMessageBox.Show("Alert", "Vérifiez les colonnes de fichier");
                    return;
                }

                object colidentif = lookcolonne.EditValue;
                object colqte = comboBox2.EditValue;
                // Chosen column names are turned back into zero-based positions; with duplicate
                // header names FirstOrDefault takes the first column carrying that name.
                var idxidentif = Mysourceimport.Where(x => x.name == colidentif.ToString()).FirstOrDefault().index;
                var idxqteidentif = colqtesource.Where(x => x.name == colqte.ToString()).FirstOrDefault().index;
                // Stays -1 unless the price labels are visible (typeid 33 with modeprixsolde 1);
                // only then is comboBoxprix read.
                int idxprixttc = -1;
                if (lbprix.Visibility==Visibility.Visible) 
                {
                    object colprixttc = comboBoxprix.EditValue; 
                    idxprixttc = colqtesource.Where(x=>x.name== colprixttc.ToString()).FirstOrDefault().index;
                }
                // Catalog field to match against, such as barcode2 or reference, as selected in
                // lookidentification.
                object mycol = lookidentification.EditValue;

                // These values are overwritten for each matched row before being copied into its
                // journalproduit.
                decimal taxe1 = 0;
                decimal taxe2 = 0;
                decimal tva = 0;
                decimal ht = 0;
                decimal ttc = 0;
                if (ext.Contains("txt"))
                {
                    using (System.IO.StreamReader file = new System.IO.StreamReader(openFileDialog.FileName))
                    {
                        // z tells whether the header line has been passed: the first line is
                        // skipped and every later line is treated as a data row.
                        int z = 0;
                        // Lecture d'une ligne ( Jusqu'à la fin du fichier )
                        while (file.Peek() >= 0)
                        {
                            string lignecontenu = file.ReadLine();
                            if (z == 0)
                            {
                                z = 1;
                            }
                            else
                            {

                                string[] values = lignecontenu.Split(';');

                                if (values.Length > 0)
                                {
                                    string[] lesvals = values;
                                    // A quantity that does not parse as decimal under the current
                                    // culture stops the import: matched rows are cleared and no
                                    // grid is rebound.
                                    if (!decimal.TryParse(lesvals[idxqteidentif].ToString(), out qte))
                                    {
                                        Mydataimport.Clear();
                                        Pretty.PrettyMessageBox.Show("Alert", "Le colonne  " + comboBox2.EditValue.ToString() + "  doit être décimal");
                                        return;
                                    }

                                    // For typeid 33 with modeprixsolde 1 the price column is
                                    // required in text files: a non-decimal value aborts the run
                                    // the same way as a bad quantity.
                                    if (typeid == 33  && mydbinit.modeprixsolde==1)
                                    {
                                        if (!decimal.TryParse(lesvals[idxprixttc].ToString(), out prixttc))
                                        {
                                            Mydataimport.Clear();
                                            Pretty.PrettyMessageBox.Show("Alert", "Le colonne  " + comboBoxprix.EditValue.ToString() + "  doit être décimal");
                                            return;
                                        }
                                    }
                                    string identifval = lesvals[idxidentif].ToString();
                                    // Takes the first catalog row whose selected field equals the
                                    // identifier text. produitid and produit2id compare as
                                    // numbers, so the text goes through long.Parse inside the
                                    // predicate and a non-numeric identifier throws, ending the
                                    // run in the catch below; barcode2, produit2code and
                                    // produitcode compare as exact strings; any other choice
                                    // compares reference. Example: produitcode with identifier A12
                                    // matches only a row whose produitcode is exactly A12.
                                    dynamic prd = lookupproduits.Where(x => (mycol.ToString() == "produitid" ? ((dynamic)x).produitid == long.Parse(identifval) :
                                                                  mycol.ToString() == "produit2id" ? ((dynamic)x).produit2id == long.Parse(identifval) :
                                                                  mycol.ToString() == "barcode2" ? ((dynamic)x).barcode2 == identifval :
                                                                  mycol.ToString() == "produit2code" ? ((dynamic)x).produit2code == identifval :
                                                                  mycol.ToString() == "produitcode" ? ((dynamic)x).produitcode == identifval :
                                                                  ((dynamic)x).reference == identifval)).FirstOrDefault();
                                    if (prd != null)
                                    {
                                        // typeids 15 and 16 copy the achat fields (dcachat,
                                        // fodecachat, tvaachat, ht_achat, ttc_achat); every other
                                        // kind copies the vente fields.
                                        if (typeid == 15 || typeid == 16)//demande achat 
                                        {
                                            taxe1 = prd.dcachat;
                                            taxe2 = prd.fodecachat;
                                            tva = prd.tvaachat;
                                            ht = prd.ht_achat;
                                            ttc = prd.ttc_achat;
                                        }
                                        else
                                        {
                                            taxe1 = prd.dcvente;
                                            taxe2 = prd.fodecvente;
                                            tva = prd.tvavente;
                                            ht = prd.ht_vente;
                                            ttc = prd.ttc_vente;
                                        }
                                        // A positive price from the file replaces only ttc; ht and
                                        // the tax fields keep the catalog values. Example: catalog
                                        // ttc 12.000 and file price 9.500 give ttc 9.500 with the
                                        // catalog ht unchanged.
                                        if (typeid == 33 && prixttc>0)
                                        {
                                            ttc = prixttc;
                                        }
                                        // produit2id, Couleur and Taille are filled only in
                                        // Istaillecouleur mode, where the snapshot carries those
                                        // members; otherwise they are null.
                                        journalproduit j = new journalproduit()
                                        {
                                            produitid = prd.produitid,
                                            produitcode = prd.produitcode,
                                            reference = prd.reference,
                                            produit2id = mydbinit.Istaillecouleur ? prd.produit2id : null,
                                            Couleur = mydbinit.Istaillecouleur ? prd.couleurlibelle : null,
                                            Taille = mydbinit.Istaillecouleur ? prd.taillelibelle : null,
                                            produitlibelle = prd.produitlibelle,
                                            qte = Convert.ToDecimal(qte),
                                            taxe1 = taxe1,
                                            taxe2 = taxe2,
                                            tva = tva,
                                            ht = ht,
                                            ttc = ttc,
                                            taxefamilleid = prd.taxefamilleid
                                        };
                                        Mydataimport.Add(j);
                                    }
                                    else
                                    {
                                        // An unmatched row keeps its identifier text in
                                        // produitcode, whichever field was used for matching,
                                        // together with its quantity, so the error grid can list
                                        // it.
                                        journalproduit a = new journalproduit()
                                        {
                                            produitcode = identifval.ToString(),
                                            qte = Convert.ToDecimal(qte),
                                        };
                                        Mydataerrone.Add(a);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reads the first worksheet only. Cell indices are relative to its used range,
                    // the same range regular_Click took the header names and their index values
                    // from.
                    CellRange usedRange = this.workbook.Worksheets[0].GetUsedRange();
                    // Row 0 of the used range is the header, so data starts at 1; a used range of
                    // 5 rows gives data rows 1 to 4.
                    for (int r = 1; r < usedRange.RowCount; r++)
                    {
                        // Rows with no value in the identifier cell are skipped; every other row
                        // must have a decimal quantity.
                        if (usedRange[r, idxidentif].Value != null)
                        {
                            // A non-decimal quantity aborts the spreadsheet import the same way as
                            // in the text branch.
                            if (!decimal.TryParse(usedRange[r, idxqteidentif].Value.ToString(), out qte))
                            {
                                Mydataimport.Clear();
                                Pretty.PrettyMessageBox.Show("Alert", "Le colonne  " + comboBox2.EditValue.ToString() + "  doit être décimal");
                                return;
                            }
                            string identifval = usedRange[r, idxidentif].Value.ToString();
                            // Same first-match lookup as in the text branch, with the same
                            // long.Parse for produitid and produit2id.
                            dynamic prd = lookupproduits.Where(x => (mycol.ToString() == "produitid" ? ((dynamic)x).produitid == long.Parse(identifval) :
                                          mycol.ToString() == "produit2id" ? ((dynamic)x).produit2id == long.Parse(identifval) :
                                          mycol.ToString() == "barcode2" ? ((dynamic)x).barcode2 == identifval :
                                          mycol.ToString() == "produit2code" ? ((dynamic)x).produit2code == identifval :
                                          mycol.ToString() == "produitcode" ? ((dynamic)x).produitcode == identifval:
                                          ((dynamic)x).reference == identifval)).FirstOrDefault();
                            if (prd != null)
                            {
                                if (typeid == 15 || typeid == 16)//demande achat 
                                {
                                    taxe1 = prd.dcachat;
                                    taxe2 = prd.fodecachat;
                                    tva = prd.tvaachat;
                                    ht = prd.ht_achat;
                                    ttc = prd.ttc_achat;
                                }
                                else
                                {
                                    taxe1 = prd.dcvente;
                                    taxe2 = prd.fodecvente;
                                    tva = prd.tvavente;
                                    ht = prd.ht_vente;
                                    ttc = prd.ttc_vente;
                                }
                                // Unlike the text branch, a missing or non-decimal price in a
                                // spreadsheet row does not abort: that row keeps the catalog TTC.
                                // The price cell is read only for typeid 33 with modeprixsolde 1.
                                if (typeid == 33 && mydbinit.modeprixsolde == 1 && decimal.TryParse(usedRange[r, idxprixttc].Value?.ToString(), out prixttc) && prixttc > 0)
                                {
                                    ttc = prixttc;
                                }
                                journalproduit j = new journalproduit()
                                {
                                    produitid = prd.produitid,
                                    produitcode = prd.produitcode,
                                    reference = prd.reference,
                                    produit2id = mydbinit.Istaillecouleur ? prd.produit2id : null,
                                    Couleur = mydbinit.Istaillecouleur ? prd.couleurlibelle : null,
                                    Taille = mydbinit.Istaillecouleur ? prd.taillelibelle : null,
                                    produitlibelle = prd.produitlibelle,
                                    qte = Convert.ToDecimal(qte),
                                    taxe1 = taxe1,
                                    taxe2 = taxe2,
                                    tva = tva,
                                    ht = ht,
                                    ttc = ttc,
                                    taxefamilleid = prd.taxefamilleid
                                };
                                Mydataimport.Add(j);
                            }
                            else
                            {
                                // Unmatched spreadsheet rows are recorded like unmatched text
                                // rows, identifier text in produitcode.
                                journalproduit a = new journalproduit()
                                {
                                    produitcode = identifval.ToString(),
                                    qte = Convert.ToDecimal(qte),
                                };
                                Mydataerrone.Add(a);
                            }
                        }
                    }
                }
                // Grids are rebound only after every row was read without aborting. The error
                // grid's first two columns are remapped to produitcode and qte and titled with the
                // chosen file column names, matching what the Mydataerrone rows carry.
                griddeterrone.ItemsSource = Mydataerrone;
               
                griddeterrone.Columns[0].FieldName = "produitcode";
                griddeterrone.Columns[0].Header = lookcolonne.EditValue.ToString();
                griddeterrone.Columns[1].FieldName = "qte";
                griddeterrone.Columns[1].Header = comboBox2.EditValue.ToString();
                griddet.ItemsSource = Mydataimport;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a non-numeric identifier under produitid matching or
                // a file that cannot be opened, is shown with the exception.
                Pretty.PrettyMessageBox.Show("Problème d'affichage ", ex.Message, ex);
            }
        }

        /// <summary>
        /// Lets the user choose the import file and reads only its header row to fill the
        /// identifier and quantity pickers. A file with exactly two columns is taken as identifier
        /// then quantity: both pickers are preselected and bafficher_Click runs at once. Any other
        /// column count lists every header in both pickers and waits for the user's choice.
        /// </summary>
        private void regular_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // FilterIndex is 1-based, so the dialog opens on the text filter.
                openFileDialog.Filter = "Fichier text (.txt)|*.txt|Fichier Excel (*.xlsx)|*.xlsx|Fichier Csv (*.csv)|*.csv";
                openFileDialog.FilterIndex = 1;
                openFileDialog.Title = "Choisir un fichier";
                bool columnok = false;
                var result = openFileDialog.ShowDialog();
                // The quantity choices are cleared before the dialog result is checked, so
                // cancelling empties them too, while Mysourceimport keeps the previous file's
                // headers.
                colqtesource = new ObservableCollection<sourceimport>();
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    editorimport.Text = string.Empty;
                }
                else
                {
                    editorimport.Text = openFileDialog.FileName;
                    string ext = Path.GetExtension(openFileDialog.FileName);
                    if (ext.Contains("txt"))
                    {
                        bool istrue = false;
                        using (System.IO.StreamReader file = new System.IO.StreamReader(openFileDialog.FileName))
                        {
                            // Stops after the first line, which is taken as the header row; the
                            // data lines are read later by bafficher_Click.
                            while (file.Peek() >= 0 && istrue == false)
                            {
                                string lignecontenu = file.ReadLine();
                                string[] values = lignecontenu.Split(';');
                                if (values.Length > 0)
                                {
                                    string[] lesvals = values;

                                    // With exactly two fields the first can only be the identifier
                                    // and the second only the quantity, so each picker gets a
                                    // single entry.
                                    if (values.Length == 2)
                                    {
                                        columnok = true;
                                        Mysourceimport = new ObservableCollection<sourceimport>();
                                        Mysourceimport.Add(new sourceimport() { name = lesvals[0].ToString(), caption = lesvals[0].ToString(), index = 0 });
                                        colqtesource.Add(new sourceimport() { name = lesvals[1].ToString(), caption = lesvals[1].ToString(), index = 1 });
                                    }
                                    else
                                    {
                                        // columnok false leaves both pickers without a selection,
                                        // so no row is parsed until the user chooses columns and
                                        // runs bafficher_Click.
                                        columnok = false;
                                        Mysourceimport = new ObservableCollection<sourceimport>();
                                        for (int i = 0; i < lesvals.Length; i++)
                                        {
                                            Mysourceimport.Add(new sourceimport() { name = lesvals[i].ToString(), caption = lesvals[i].ToString(), index = i });
                                            colqtesource.Add(new sourceimport() { name = lesvals[i].ToString(), caption = lesvals[i].ToString(), index = i });
                                        }
                                    }
                                    // Setting istrue ends the loop after this header line.
                                    istrue = true;
                                }
                            }
                        }

                    }
                    else
                    //Excel
                    {
                        Mycolsimport = new ObservableCollection<sourceimport>();

                        // The file is loaded into the control to get its IWorkbook, then loaded
                        // again from a stream in the format chosen by extension: xlsx as Xlsx,
                        // anything else as Csv.
                        spreadsheetControl1.LoadDocument(editorimport.Text);
                        this.workbook = spreadsheetControl1.Document;
                        using FileStream inputStream = new FileStream(editorimport.Text, FileMode.Open);
                        if (ext.Contains("xlsx"))
                        {
                            this.workbook.LoadDocument(inputStream, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                        }
                        else
                        {
                            this.workbook.LoadDocument(inputStream, DevExpress.Spreadsheet.DocumentFormat.Csv);
                        }

                        // Header names come from row 0 of the first worksheet's used range, read
                        // as text.
                        CellRange usedRange = this.workbook.Worksheets[0].GetUsedRange();
                        if (usedRange.ColumnCount > 0)
                        {
                            // Two used columns are handled like a two-field text header:
                            // identifier first, quantity second.
                            if (usedRange.ColumnCount == 2)
                            {
                                columnok = true;
                                Mysourceimport = new ObservableCollection<sourceimport>();
                                Mysourceimport.Add(new sourceimport() { name = usedRange[0, 0].Value.TextValue, caption = usedRange[0, 0].Value.TextValue, index = 0 });
                                colqtesource.Add(new sourceimport() { name = usedRange[0, 1].Value.TextValue, caption = usedRange[0, 1].Value.TextValue, index = 1 });
                            }
                            else
                            {
                                columnok = false;
                                Mysourceimport = new ObservableCollection<sourceimport>();
                                for (int i = 0; i < usedRange.ColumnCount; i++)
                                {
                                    Mysourceimport.Add(new sourceimport() { name = usedRange[0, i].Value.TextValue, caption = usedRange[0, i].Value.TextValue, index = i });
                                    colqtesource.Add(new sourceimport() { name = usedRange[0, i].Value.TextValue, caption = usedRange[0, i].Value.TextValue, index = i });
                                }
                            }
                        }

                    }
                }

                // Bound even after a cancelled dialog, in which case the identifier picker lists
                // the previous file's headers.
                lookcolonne.ItemsSource = Mysourceimport;
                lookcolonne.ValueMember = "name";
                lookcolonne.DisplayMember = "caption";
                // Preselecting the first entry gives bafficher_Click below a chosen identifier
                // column to resolve.
                if (columnok == true)
                    lookcolonne.SelectedItem = Mysourceimport.FirstOrDefault();
                comboBox2.ItemsSource = colqtesource;
                comboBox2.ValueMember = "name";
                comboBox2.DisplayMember = "caption";
                if (columnok == true)
                    comboBox2.SelectedItem = colqtesource.FirstOrDefault();
                // The price picker shares colqtesource with the quantity picker, so any listed
                // file column can be chosen as the TTC price; it is not preselected here.
                if (typeid == 33 && mydbinit.modeprixsolde==1) 
                {
                    comboBoxprix.ItemsSource = colqtesource;
                    comboBoxprix.ValueMember = "name";
                    comboBoxprix.DisplayMember = "caption";
                }
                RaisePropertyChanged("Mysourceimport");
                // Only the two-column layout is parsed automatically; other layouts wait for the
                // user's column choice.
                if (columnok == true)
                {
                    bafficher_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Pretty.PrettyMessageBox.Show("Problème  chargement de fichier ", ex.Message, ex);
            }
        }

        /// <summary>
        /// Confirms the import: DialogResult is true only when at least one row matched, so a file
        /// whose rows all failed to match closes as if cancelled; the matched rows stay in
        /// Mydataimport. Any exception here is ignored.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                if (Mydataimport.Count > 0)
                {
                    DialogResult = true;
                }
                else
                {
                    DialogResult = false;
                }
                Close();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
