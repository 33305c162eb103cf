/*
 * Lets a user pick a year and quarter, fill a grid of invoice rows from a spreadsheet (Importer)
 * or from the database (Consulter), and write those rows to a fixed-width ASCII text file
 * (Exporter). Selectedannee and Selectedtrimestre drive all three: they set the month window used
 * for filtering and appear in the export file name and in every record. Data is the shared row
 * collection. Importer and Consulter replace it and Exporter reads it, so one of them must run
 * first or Exporter returns without writing. mycontext is a lazily created database context that
 * MyClose disposes.
 */
namespace Galvalia.Views
{
  using DevExpress.Mvvm.DataAnnotations;
  using DevExpress.Mvvm.POCO;
  using DevExpress.Mvvm;
  using FastReport;
  using FastReport.Export.Pdf;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Windows.Controls;
  using System.Windows;
  using Microsoft.EntityFrameworkCore.ChangeTracking;
  using System.Windows.Forms;
  using Galvalia.ViewModels;
  using System.Windows.Shapes;
  using Microsoft.Win32;
  using System.Windows.Threading;
  using Microsoft.EntityFrameworkCore;
  using System.Linq.Expressions;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Data;
  public class exportcfactureViewModel : ViewModelBase
  {
    Galvalia.Model.departmentContext _context;
    /// <summary>
    /// The context is created on the first read and cached in _context, so every later lookup in
    /// this view model shares one instance until MyClose disposes it.
    /// </summary>
    protected Galvalia.Model.departmentContext mycontext { get { return (_context != null)? _context : (_context = new Galvalia.Model.departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
    public virtual DateTime? datedebut { get; set; }
    public virtual DateTime? datefin { get; set; }
    public virtual long Myclientid { get; set; }
    int _selectedannee;
    /// <summary>
    /// The setter ignores assignments of the current value, so change notification fires only on a
    /// real change.
    /// </summary>
    public int Selectedannee
    { get { return _selectedannee; } set { if (_selectedannee == value) { return; } _selectedannee = value; RaisePropertyChanged("Selectedannee"); } }
    int _selectedtrimestre;
    public int Selectedtrimestre
    { get { return _selectedtrimestre; } set { if (_selectedtrimestre == value) { return; } _selectedtrimestre = value; RaisePropertyChanged("Selectedtrimestre"); } }
    Galvalia.Model.client _SelectedClient;

    public Galvalia.Model.client SelectedClient
    { get { return _SelectedClient; } set { if (_SelectedClient == value) { return; } _SelectedClient = value;  RaisePropertyChanged("SelectedClient"); } }
    static ProgressDialog pb = null;
   


    /// <summary>
    /// Mytotligne, Mytotht, Mytotttc and the br variants are plain auto-properties and raise no
    /// change notification.
    /// </summary>
    public decimal Myvalmin { get; set; }
    public decimal Myvalmax { get; set; }
    public decimal Mytotligne { get; set; } 
    public decimal Mytotht { get; set; } 
    public decimal Mytotttc { get; set; }
    public decimal Mytotlignebr { get; set; } 
    public decimal Mytothtbr { get; set; } 
    public decimal Mytotttcbr { get; set; } 
    List<int> _listeannees = new List<int>();
    public List<int> Listeannees
    {
      get { return _listeannees; }
      set
      {
        if (value == _listeannees) { return; }
        _listeannees = value;
        RaisePropertyChanged("Listeannees");

      }
    }
    List<int> _listetrims = new List<int>();
    public List<int> Listetrims
    {
      get { return _listetrims; }
      set
      {
        if (value == _listetrims) { return; }
        _listetrims = value;
        RaisePropertyChanged("Listetrims");

      }
    }
    /// <summary>
    /// Fills the year list with the current year and the five years before it, which gives six
    /// entries. The quarter list is 1 through 4.
    /// </summary>
    public exportcfactureViewModel()
    {
      int maxannee = DateTime.Now.Year;
      Listeannees = new List<int>();
      for (int i = maxannee - 5; i <= maxannee; i++)
      { Listeannees.Add(i); }
      RaisePropertyChanged("Listeannees");
      Listetrims = new List<int>();
      Listetrims.Add(1);
      Listetrims.Add(2);
      Listetrims.Add(3);
      Listetrims.Add(4);
      Selectedannee = maxannee;
      // Quarter 0 matches no case in the month switches of Importer and Consulter, so until the
      // user picks a quarter, those methods filter on months 1 to 3.
      Selectedtrimestre = 0;

      RaisePropertyChanged("Selectedannee");
      RaisePropertyChanged("Selectedtrimestre");

    }

    List<string> exeltype = new List<string>();
    /// <summary>
    /// Reads the first worksheet of a user-chosen spreadsheet and rebuilds Data from the rows that
    /// fall in the selected year and quarter and match an existing invoice in the database. Any
    /// conversion or database error stops the whole import and is shown in a message box.
    /// </summary>
    [Command]
    public void Importer(object obj)
    {
      try
      {
        // Maps the quarter to an inclusive month window. For example, quarter 3 gives months 7 to
        // 9, and a value outside 1 to 4 keeps the window at 1 to 3.
        int mois1 = 1; int mois2 = 3;
        switch (Selectedtrimestre) {
          
          case 1:  mois1 = 1; mois2 = 3; break;
          case 2: mois1 = 4; mois2 = 6; break;
          case 3: mois1 = 7; mois2 = 9; break;
          case 4: mois1 = 10; mois2 = 12; break;
          default: break;
        }
      
        exeltype.Add(".xls");
        exeltype.Add(".xlsx");
        exeltype.Add(".csv");
        Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
        if ((bool)fileDialog.ShowDialog())
        {
          string FileName = fileDialog.FileName;
          string ext = System.IO.Path.GetExtension(FileName);
          string name = System.IO.Path.GetFileName(FileName);


          // The extension is checked in both upper and lower case against the list, so ".XLSX" and
          // ".xlsx" are both accepted.
          if (exeltype.Contains(ext.ToUpper().ToString()) || exeltype.Contains(ext.ToLower().ToString()))
          {
            using (Syncfusion.XlsIO.ExcelEngine excelEngine = new Syncfusion.XlsIO.ExcelEngine())
            {
              Syncfusion.XlsIO.IApplication application = excelEngine.Excel;
              application.DefaultVersion = Syncfusion.XlsIO.ExcelVersion.Excel2016;
              Syncfusion.XlsIO.IWorkbook workbook = application.Workbooks.Open(FileName, Syncfusion.XlsIO.ExcelOpenType.Automatic);
              Syncfusion.XlsIO.IWorksheet worksheet = workbook.Worksheets[0];
              // The first used row becomes the column names, so row indexing below starts at the
              // first data row. Columns are read by position: 0 invoice number, 1 invoice date, 2
              // name, 3 amount before tax, 4 fodec, 5 order number, 7 exemption number, 8
              // exemption date and 10 tax.
              DataTable customersTable = worksheet.ExportDataTable(worksheet.UsedRange, Syncfusion.XlsIO.ExcelExportDataTableOptions.ColumnNames);

                string factnum = null;
                // Data is replaced before the loop, so rows from an earlier import or consultation
                // are dropped even if no row qualifies.
                Data = new ObservableCollection<ParentTestData>();
                foreach (DataRow customersrow in customersTable.Rows)
                {

                  if (ext.ToLower().ToString() == ".csv")
                  {

                    string[] numfsc = customersrow[0].ToString().Split(';');
                    continue;
                  }

                  factnum = customersrow[0].ToString();
                  // Rows with an empty first cell are skipped. For other rows, an unparsable date
                  // or amount throws and ends the import through the outer catch.
                  if (!string.IsNullOrEmpty(factnum))
                  {
                    DateTime dtf = Convert.ToDateTime(customersrow[1].ToString());
                    DateTime dtfxo = Convert.ToDateTime(customersrow[8].ToString());
                    // Keeps only invoices dated inside the selected year and month window. For
                    // example, with quarter 2, a date in month 7 is skipped.
                    if (!(dtf.Year == Selectedannee && (dtf.Month >= mois1 && dtf.Month <= mois2)))
                    { continue; }

                    // The spreadsheet number must match an invoice of type 1 in the database. A
                    // missing invoice or client shows a message and skips only that row.
                    Galvalia.Model.cfacture facturetrouvee = mycontext.cfactures.Where(x => x.cfacturenumero == Convert.ToInt64(factnum) && x.typefactureid==1).FirstOrDefault();
                    if (facturetrouvee==null)
                    {
                      DXMessageBox.Show("Facture n'existe pas "+factnum);
                      continue; }
                    Galvalia.Model.client cl = mycontext.clients.Where(x => x.clientid == facturetrouvee.clientid).FirstOrDefault();
                    if (cl==null)
                    {
                      DXMessageBox.Show("client n'existe pas "+factnum);
                      continue; }

                    string _clientcode = cl.clientid.ToString();
                    string _raison = customersrow[2].ToString();
                    decimal _fodec = Convert.ToDecimal(customersrow[4].ToString());
                    decimal _totalht = Convert.ToDecimal(customersrow[3].ToString());
                    string numexo = customersrow[7].ToString();
                    string cmdnum = customersrow[5].ToString();
                    string _clientmf = cl.mf;
                    decimal totaltva = Convert.ToDecimal(customersrow[10].ToString());
                    // The net amount is taken as equal to the spreadsheet's amount before tax.
                    decimal Mytotalhtnet = _totalht;
                    decimal MytotalTva = totaltva;

                    Data.Add(new ParentTestData() { numerofacture = factnum, date = dtf, clientcode = _clientcode, raison = _raison, clientadresse=cl.adressefacturation, clientmf = _clientmf, totalht = _totalht, totalhtnet = Mytotalhtnet, totalfodec = _fodec, totaltva = MytotalTva, dateexo=dtfxo, numeroexo=numexo, numerocommande=cmdnum});
                  }
                }
            }
          }
        }
        RaisePropertyChanged("Data");
      }
      catch (Exception er)
      {
        DXMessageBox.Show(er.Message);
      }


    }
    public virtual DateTime? Mydatelivraison { get; set; }
    [Command]
    public void Exporter(object args)
    {
      try
      {

        ObservableCollection<Galvalia.Model.cfacture> factures = new ObservableCollection<Galvalia.Model.cfacture>();

          // With no rows loaded, nothing is created or written.
          if (Data == null || !Data.Any()) { return; }



        // The name combines the quarter and the last two digits of the year. For example, quarter
        // 2 with a year ending in 24 gives FAC_02_24.txt in the EXPORTSUSPENSION folder under the
        // application directory.
        string fsource = @"EXPORTSUSPENSION\" + "FAC_0" + Selectedtrimestre.ToString() + "_" + Selectedannee.ToString().Substring(2, 2) + ".txt";

        string pfile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fsource);
        string psource = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"EXPORTSUSPENSION");
        System.IO.Directory.CreateDirectory(psource);

       
        // FileMode.Create overwrites an existing file of the same name. ASCII encoding writes any
        // non-ASCII character as a question mark.
        using (System.IO.FileStream fileStream = new System.IO.FileStream(pfile, System.IO.FileMode.Create))
        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileStream, System.Text.Encoding.ASCII))
        {

          string text = "";
          string txt = "";
        

          text = "EF";

          // The company tax id must have at least three space-separated parts, and the second part
          // must have at least three characters, or an exception reaches the catch. For example,
          // "123 A/B 4" yields "0000123", "A", "B" and "004".
          string[] splitinput = mydbinit.mysociete.mf.Split(' ');
          string fino = splitinput[0].ToString().PadLeft(7,'0');
          text += fino;
          string fitype = splitinput[1].ToString().Substring(0, 1);
          text += fitype;
          string ficat = splitinput[1].ToString().Substring(2, 1);
          text += ficat;
          string fimatcle = splitinput[2].ToString().PadLeft(3, '0');
          text += fimatcle;

          text += Selectedannee.ToString(); 
          txt = ""; 
          text += "T" + Selectedtrimestre.ToString();
            txt= mydbinit.mysociete.raison.ToString();
            // Name, activity and city are each forced to exactly 40 characters by right-padding
            // with spaces or truncating.
            if (txt.Length < 40)
            { txt = txt.PadRight(40, ' '); }
          if (txt.Length > 40)
            { txt = txt.Substring(0, 40); }

          text += txt;
          
            txt = string.IsNullOrEmpty(mydbinit.mysociete.activite) ?  "" : mydbinit.mysociete.activite.ToString();
            if (txt.Length < 40)
            { txt = txt.PadRight(40, ' '); }
            if (txt.Length > 40)
            { txt = txt.Substring(0, 40); }

            text += txt;
            txt = string.IsNullOrEmpty(mydbinit.mysociete.ville) ? "" : mydbinit.mysociete.ville.ToString();
            if (txt.Length < 40)
            { txt = txt.PadRight(40, ' '); }
            if (txt.Length > 40)
            { txt = txt.Substring(0, 40); }

            text += txt;
            // The second address line is forced to 72 characters. Unlike the fields above, it has
            // no empty check.
            txt = mydbinit.mysociete.adresse2;
            if (txt.Length > 72)
            { txt = txt.Substring(0, 72); }
            if (txt.Length < 72)
            { txt = txt.PadRight(72, ' '); }

            text += txt;
            // The email is appended at its own length with no padding, so every field after it
            // shifts by that length.
            text += mydbinit.mysociete.email;
            txt = mydbinit.mysociete.codepostal.ToString();
            if (txt.Length > 4)
            { txt = txt.Substring(0, 4); }
            // A postal code shorter than four characters is right-padded with zeros, so "12"
            // becomes "1200".
            if (txt.Length < 4)
            { txt = txt.PadRight(4, '0'); }


            text += txt;
            txt = "";
            txt = txt.PadRight(111, ' ');
            text += txt;
            writer.WriteLine(text);
            int prdnlignes = text.Length;
            // The pattern accepts one to seven digits, then three word characters, then three
            // digits, with no other characters.
            string matriculepat = @"^(\d{1,7})(\w{3})(\d{3})$";

            bool ajout = true;
            StringBuilder strbuilder = new StringBuilder();
          int jj = 0;
          decimal totalhtt = decimal.Zero, fodecc = decimal.Zero, dcc = decimal.Zero, tvaa = decimal.Zero;
          int prdncpt = 0;
          // prdncpt numbers the detail records from 1 in date order. The same count goes into the
          // trailer.
          foreach (ParentTestData fac in Data.OrderBy(x=>x.date.Date))
            {
            prdncpt++;
            // A new builder is made for each row, and it receives the same fields as text. Only
            // text is written to the file.
            strbuilder = new StringBuilder(); 
            // The client tax id with spaces removed must match the pattern. Otherwise a message is
            // shown and the method returns, and the lines already written stay in the file.
            if (!Regex.IsMatch(fac.clientmf.Replace(" ", ""), matriculepat, RegexOptions.IgnoreCase)) { DXMessageBox.Show("vérifiez matricule fiscal du client" + fac.raison); return; }
            text = "";
            strbuilder.Append("DF");
            text += "DF";
            strbuilder.Append(fino);
            text += fino;

            text += fitype;
            strbuilder.Append(fitype);
            text += ficat;
            strbuilder.Append(ficat);
            text += fimatcle;
            strbuilder.Append(fimatcle);
            text += Selectedannee.ToString(); ;
            strbuilder.Append(Selectedannee.ToString()); ;
            text += "T" + Selectedtrimestre.ToString();
            strbuilder.Append("T" + Selectedtrimestre.ToString());
            jj = prdncpt;
            text += jj.ToString("000000");
            strbuilder.Append(jj.ToString("000000"));

            txt = fac.numerofacture;
            
            if (txt.Length > 20)
            { txt = txt.Substring(0, 20); }
            if (txt.Length < 20)
            { txt = txt.PadRight(20, ' '); }

            text += txt;
            strbuilder.Append(txt);
            DateTime dtf = Convert.ToDateTime(fac.date);
            text += dtf.Day.ToString("00");
            strbuilder.Append(dtf.Day.ToString("00"));
            text += dtf.Month.ToString("00");
            strbuilder.Append(dtf.Month.ToString("00"));
            text += dtf.Year.ToString("0000");
            strbuilder.Append(dtf.Year.ToString("0000"));

            // A constant "1" is written in this position for every detail record.
            text += "1";//piece unique
            strbuilder.Append("1");
            string cltmf = fac.clientmf.Trim().Replace(" ", "");
            // The client tax id is written without spaces and left-padded with zeros to 13
            // characters.
            cltmf = cltmf.PadLeft(13, '0');

            text += cltmf;
            strbuilder.Append(cltmf);
            // Line breaks are removed from the name and the address so that each record stays on
            // one line.
            txt = fac.raison.Replace("\r\n", "");
            if (txt.Length > 40)
            { txt = txt.Substring(0, 40); }
            if (txt.Length < 40)
            { txt = txt.PadRight(40, ' '); }

            text += txt;
            strbuilder.Append(txt);

            //adresse client
            txt = string.IsNullOrEmpty(fac.clientadresse) ? "" : fac.clientadresse.ToString().Replace("\r\n", "");
            if (txt.Length < 120)
            { txt = txt.PadRight(120, ' '); }
            if (txt.Length > 120)
            { txt = txt.Substring(0, 120); }

            text += txt;
            strbuilder.Append(txt);
            txt = fac.numeroexo;
            if (txt.Length > 20)
            { txt = txt.Substring(0, 20); }
            if (txt.Length < 20)
            { txt = txt.PadRight(20, ' '); }

            text += txt;
            strbuilder.Append(txt);
            dtf = Convert.ToDateTime(fac.dateexo);
            text += dtf.Day.ToString("00");
            strbuilder.Append(dtf.Day.ToString("00"));
            text += dtf.Month.ToString("00");
            strbuilder.Append(dtf.Month.ToString("00"));
            // The exemption year is written with plain ToString, so four digits are assumed rather
            // than enforced.
            text += dtf.Year.ToString();
            strbuilder.Append(dtf.Year.ToString());
            #region total
            txt = Convert.ToDecimal(fac.totalhtnet).ToString("000000000000.000").Replace(".", "");
            text += txt;
            strbuilder.Append(txt);
            // Each amount is preceded by a five-digit rate field, written as "00000" when the
            // amount is zero. For fodec, "001.00" without its dot gives "00100", and the constant
            // 25 for dc gives "02500".
            if (fac.totalfodec!=decimal.Zero)
            { 
            txt = decimal.One.ToString("000.00").Replace(".", "");
            }
            else
            {
              txt = "00000";
            }
            text += txt;
            strbuilder.Append(txt);
            txt =fac.totalfodec.ToString("000000000000.000").Replace(".", "");
            text += txt;
            strbuilder.Append(txt);
            if (fac.totaldc != decimal.Zero)
            {
              txt = (25).ToString("000.00").Replace(".", "");
            }
            else
            {
              txt = "00000";
            }
            text += txt;
            strbuilder.Append(txt);
            txt = fac.totaldc.ToString("000000000000.000").Replace(".", "");
            text += txt;
            strbuilder.Append(txt);
            if (fac.totaltva==decimal.Zero)
            {
              // A zero tax amount is replaced by net plus fodec times 0.19, and the result is
              // stored back into the row. For example, 100 and 1 give 19.19, and the rate field
              // then becomes "01900".
              fac.totaltva= (fac.totalhtnet + fac.totalfodec)*(decimal).19;
            }
            if (fac.totaltva != decimal.Zero)
            {
              txt = (19).ToString("000.00").Replace(".", "");
            }
            else
            {
              txt = "00000";
            }
            text += txt;
            strbuilder.Append(txt);
            txt = fac.totaltva.ToString("000000000000.000").Replace(".", "");
            text += txt;
            strbuilder.Append(txt);
            #endregion


            // ajout is set to true above and never changed, so each row's amounts are added to the
            // running totals that the trailer writes.
            if (ajout == true)
            {
              totalhtt += Convert.ToDecimal(fac.totalhtnet);
              fodecc += Convert.ToDecimal(fac.totalfodec);
              dcc += Convert.ToDecimal(fac.totaldc);
              tvaa += Convert.ToDecimal(fac.totaltva);
            }
            else
            {
              totalhtt -= Convert.ToDecimal(fac.totalhtnet);
              fodecc -= Convert.ToDecimal(fac.totalfodec);
              dcc -= Convert.ToDecimal(fac.totaldc);
              tvaa -= Convert.ToDecimal(fac.totaltva);

            }
            writer.WriteLine(text);
          }


          //fin fichier
          text = "";
          // The trailer repeats the company id, year and quarter, then gives the detail count as
          // six digits, then 230 spaces, then the four totals, each separated by "00000".
          text += "TF";
          text += fino;
          text += fitype;
          text += ficat;
          text += fimatcle;
          text += Selectedannee.ToString(); ;
          text += "T" + Selectedtrimestre.ToString();

          text += prdncpt.ToString("000000");
          txt = "";
          txt = txt.PadRight(230, ' ');
          text += txt;
          txt = totalhtt.ToString("000000000000.000").Replace(".", "");
          text += txt;
          text += "00000";
          txt = fodecc.ToString("000000000000.000").Replace(".", "");
          text += txt;
          text += "00000";
          txt = dcc.ToString("000000000000.000").Replace(".", "");
          text += txt;
          text += "00000";
          txt = tvaa.ToString("000000000000.000").Replace(".", "");
          text += txt;
          writer.WriteLine(text);


        }
        // After writing, a file dialog opens on the export folder so the user can see the file.
        // The selection is not used.
        System.Windows.Forms.OpenFileDialog choofdlog = new System.Windows.Forms.OpenFileDialog();

        choofdlog.InitialDirectory = System.IO.Path.GetFullPath(psource);
        choofdlog.ShowDialog();

      }
      catch (Exception er) { DXMessageBox.Show(er.Message); };

      }
    [Command]
     public void MyClose(object obj)
    {
      try
      {
        
        Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("exportcfactureView");
        mycontext.Dispose();

      }
      catch (Exception er) { };
     }
    [Command]
    public void Consulter(object args)
    {
      try
      {
        int mois1 = 1; int mois2 = 3;
        switch (Selectedtrimestre)
        {

          case 1: mois1 = 1; mois2 = 3; break;
          case 2: mois1 = 4; mois2 = 6; break;
          case 3: mois1 = 7; mois2 = 9; break;
          case 4: mois1 = 10; mois2 = 12; break;
          default: break;
        }

            // Only the listed fields are set on each row, and the name comes from the related
            // client.
            Data = new ObservableCollection<ParentTestData>(Galvalia.Model.cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => x.cfacturedate.Year == Selectedannee && x.cfacturedate.Month >= mois1 && x.cfacturedate.Month <= mois2))
            .ToList()
            .Select(l1 => new ParentTestData() {
              id = l1.cfactureid,
              totalht = l1.totalbrutht,
              totalhtnet = l1.totalnetht,
              remise = l1.remise,
              totaltva = l1.totaltva,
              totalfodec = l1.totalfodec,
              totaldc = l1.totaldc,
              totalttc = l1.totalttc,
              date = l1.cfacturedate,
              raison = l1.client.nom,
              clientid = l1.clientid,
              clientcode=l1.client.clientcode
            }));
            RaisePropertyChanged("Data");
      }
      catch (Exception er) { DXMessageBox.Show(er.Message); }
    }
    ObservableCollection<Galvalia.Model.client> _LookUpclients = new ObservableCollection<Galvalia.Model.client>();
    public ObservableCollection<Galvalia.Model.client> LookUpclients
    {
      // Each read runs a new query through client.GetclientInfo and returns a new collection. On
      // an error it returns null rather than throwing.
      get
      {
        try
        {

          return new ObservableCollection<Galvalia.Model.client>(Galvalia.Model.client.GetclientInfo(mycontext.clients,false));
        }
        catch (Exception er)
        {

          return null;
        }
      }
     set
      {
        _LookUpclients = value;
        RaisePropertyChanged("LookUpclients");
      }
    }

    public ObservableCollection<ParentTestData> Data { get; set; }
    public ObservableCollection<ParentTestData> Databr { get; set; }
    public ObservableCollection<TestData> SelectedItems
    {
    get 
    { return _SelectedItems; 
    }
    set 
    {    
      _SelectedItems=value;
      RaisePropertyChanged("SelectedItems");
    }
  }
    public ObservableCollection<TestData> SelectedbrItems
    {
      get
      {
        return _SelectedbrItems;
      }
      set
      {
        _SelectedbrItems = value;
        RaisePropertyChanged("SelectedbrItems");
      }
    }

    ObservableCollection<TestData> _SelectedItems;
    ObservableCollection<TestData> _SelectedbrItems;
    bool selectAllItems;
    bool selectbrAllItems;
    public bool SelectAllItems
    {
      get
      {
        return selectAllItems;
      }
      set
      {
        // Also sets IsSelected on every row currently in Data, so the select-all box controls the
        // whole grid.
        selectAllItems = value;
        RaisePropertyChanged("SelectAllItems");
        // Before Data is set, there are no rows to update.
        foreach (var item in Data ?? Enumerable.Empty<ParentTestData>())
        {
          item.IsSelected = value;

        }
      }
    }
    public bool SelectbrAllItems
    {
      get
      {
        return selectbrAllItems;
      }
      set
      {
        // Does the same for Databr: every row takes the new IsSelected value.
        selectbrAllItems = value;
        RaisePropertyChanged("SelectbrAllItems");
        // Before Databr is set, there are no rows to update.
        foreach (var item in Databr ?? Enumerable.Empty<ParentTestData>())
        {
          item.IsSelected = value;

        }
      }
    }
    ObservableCollection<ParentTestData> _SelectedfactItems;
    public ObservableCollection<ParentTestData> SelectedfactItems
    {
      get
      {
        return _SelectedfactItems;
      }
      set
      {
        _SelectedfactItems = value;
        RaisePropertyChanged("SelectedfactItems");
      }
    }

  }
  public partial class exportcfactureView : System.Windows.Controls.UserControl
  {
  
    /// <summary>
    /// If InitializeComponent fails, the control still gets constructed, and the error is shown in
    /// a message box instead of being thrown.
    /// </summary>
    public exportcfactureView()
    {
      try
      {
        
       InitializeComponent();
      }
      catch (Exception er)
      {
        System.Windows.MessageBox.Show(er.Message);
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {

    }
  }
}
