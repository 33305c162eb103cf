/*
 * Builds a supplier account statement and lets the user open, pay and print from it. A supplier
 * comes in through the constructor, the code box or the search dialog, and remplir_releve then
 * rebuilds everything on a fresh departmentContext. It loads invoices, credit notes, untransferred
 * delivery and return notes and payments, turns them into detreleveclient rows, sorts them by date
 * and then by insertion order, and writes a running balance into each row. combomode picks which
 * document families are counted, both in the rows and in the opening balance from
 * calculsoldedepart. Every child window it opens subscribes Document_Closed, so closing one
 * rebuilds the statement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading.Channels;
using Microsoft.Win32;
using DevExpress.Xpf.Grid;
using System.Windows.Controls.Primitives;
using DevExpress.Mvvm.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    public partial class relevefournisseurwindowView : Window, INotifyPropertyChanged
    {
        Model.departmentContext _context;
        /// <summary>
        /// The getter creates a context on first use. remplir_releve replaces it with a new one on
        /// each rebuild, so its queries start with an empty change tracker instead of reusing
        /// entities loaded by earlier rebuilds. Edit, MyPrint and the code lookup then use that
        /// same context.
        /// </summary>
        protected Model.departmentContext mycontext { get { return _context == null ? _context = new Model.departmentContext() : _context; } set { _context = value; RaisePropertyChanged("mycontext"); } }
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The My... auto-properties and Mytitle do not notify on their own, so any code that
        /// changes them must call this with the property name afterwards, as remplir_releve does
        /// once its totals are ready.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        Model.fournisseur selectedfournisseur;
        /// <summary>
        /// The supplier argument is optional. Without one the window opens empty and waits for a
        /// search or a code. Any exception while initialising is caught here, so the window is
        /// still returned to the caller.
        /// </summary>
        public relevefournisseurwindowView(Model.fournisseur cltinit=null)
        {
            try
            {
                InitializeComponent();
                // XAML bindings and [Command] methods resolve against this window, so DataContext
                // must be set before the first supplier is assigned.
                DataContext = this;
                if (cltinit != null)
                {
                    // Assigning through the property fills Mysolde and Myecheance before the
                    // statement is built.
                    Selectedfournisseur = cltinit;
                    remplir_releve(Selectedfournisseur);
 

                }
                

            }
            catch (Exception ex)
            {
                

            }
        }

 



        /// <summary>
        /// Opens the payment entry window for the current supplier. When it closes, Document_Closed
        /// refreshes the statement so the new payment appears.
        /// </summary>
        [Command]
        public void Regler()
        {

            try
            {
                // Without a supplier there is no id to give the payment window, so nothing opens.
                if (Selectedfournisseur == null)
                    return;
                if (Selectedfournisseur == null)
                    return;
                // A null payment opens the window for a new entry. Edit passes an existing
                // freglement to open one for editing.
                Views.freglementwindow fr = new Views.freglementwindow(null);
                fr.Title = "Nouveau Reglement Fournisseur";
                // The handler is attached before the modal ShowDialog call, so the statement is
                // rebuilt as soon as the dialog returns.
                fr.Closed += Document_Closed;
                // The new payment is bound to the current supplier through its id.
                fr.Myfournisseurid = Selectedfournisseur.fournisseurid;
                fr.ShowDialog();
            }
            catch (Exception ex)
            {
                
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the supplier picker modally and passes this window to it. The statement is rebuilt
        /// in Fournisseurshow_Closed, not here.
        /// </summary>
        [Command]
        public void Search()
        {

            try
            {
                Views.fournisseurshowView dt = new Views.fournisseurshowView(this);
                dt.Closed += Fournisseurshow_Closed;
                dt.ShowDialog();
            }
            catch (Exception ex)
            {
                
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs when the picker closes. It rebuilds for whatever Selectedfournisseur holds at that
        /// point and does nothing when none is set. Errors are ignored.
        /// </summary>
        private void Fournisseurshow_Closed(object? sender, EventArgs e)
        {
            try
            {

               
   

                if (Selectedfournisseur != null)
                {
                    remplir_releve(Selectedfournisseur);
                }


            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// This close handler is shared by the payment window and every document editor opened from
        /// Edit. It rebuilds with the current supplier, dates and combomode, so edits made in those
        /// windows show up at once.
        /// </summary>
        private void Document_Closed(object? sender, EventArgs e)
        {
            try
            {

                remplir_releve(Selectedfournisseur);
            }
            catch (Exception ex)
            {

            }
        }
 
        /// <summary>
        /// Rebuilds with the current supplier, dates and combomode. Use it after changing the
        /// period or the mode, because changing them does not trigger a rebuild.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
 
                remplir_releve(Selectedfournisseur);


            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Assigning the same reference returns early and refreshes nothing. A new supplier copies
        /// its stored solde and echeance, and null resets both to 0. The setter never rebuilds the
        /// statement, so every caller follows it with remplir_releve.
        /// </summary>
        public Model.fournisseur Selectedfournisseur
        {
            get
            {
                return selectedfournisseur;
            }
            set
            {
                if (selectedfournisseur == value)
                    return;
                selectedfournisseur = value;
                if (selectedfournisseur != null)
                {
                    Mysolde = selectedfournisseur.solde;
                    Myecheance = selectedfournisseur.echeance;
                }
                else
                {
                    Mysolde = 0;
                    Myecheance = 0;

                    RaisePropertyChanged("Myecheance");

                }


                RaisePropertyChanged("Mysolde");
                RaisePropertyChanged("Selectedfournisseur");

            }
        }

        /// <summary>
        /// Optional period bounds; null leaves that side open. remplir_releve may move datedebut
        /// while it works, but restores the value the user entered before it returns.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        public virtual string Mytitle { get; set; }
        /// <summary>
        /// Mysoldefinal holds the running balance after the last sorted row. Mysolde and Myecheance
        /// come from the supplier record instead, not from the statement.
        /// </summary>
        public virtual decimal Mysoldedepart { get; set; }
        public virtual decimal Mysoldefinal { get; set; }


        /// <summary>
        /// These totals are summed from the source document lists, not from the grid rows.
        /// </summary>
        public virtual decimal Mytotalfacture { get; set; }
        public virtual decimal Mytotalbl { get; set; }
        public virtual decimal Mytotalreglement { get; set; }
        public virtual decimal Mytotalavoir { get; set; }
        public decimal Mytotalsolde { get; set; }
        public decimal Mytotalecheance { get; set; }
        public decimal Myecheance { get; set; }
        public decimal Mysolde { get; set; }



        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        ObservableCollection<Model.detreleveclient> _detreleves;
        /// <summary>
        /// The grid binds to this list. remplir_releve writes the backing field directly several
        /// times, including once after sorting, and raises Detreleves a single time after the
        /// balances are filled in.
        /// </summary>
        public ObservableCollection<Model.detreleveclient> Detreleves
        {
            get {
                try
                {
                    return _detreleves;
                }
                catch (Exception ex)
                {


                }
                return null;
            }
            set { _detreleves = value;
                RaisePropertyChanged("Detreleves");
            }
        }

     


       

        /// <summary>
        /// Returns null when no id is given and "" when no typefacture matches or the query throws.
        /// Otherwise it returns the label in parentheses, so a libelle of Service becomes
        /// "(Service)".
        /// </summary>
        private string getTypeFacture(int? typeid)
        {
            string txttype = "";
            if (!typeid.HasValue)
                return null;
            try
            {
                var cc = mycontext.typefactures.Where(x => x.typefactureid == typeid).FirstOrDefault();
                if (cc != null)
                {
                    txttype = "(" + cc.libelle + ")";
                }

            }
            catch (Exception ex)
            {

            }
            return txttype;
        }

        /// <summary>
        /// Builds the text listing the documents a payment settles, which is appended to the
        /// payment row's designation. Each entry has the form "  &gt; F 123  1 234.500", and
        /// entries are separated by " \r\n". The det argument is reloaded from freglementdets in
        /// each branch that needs detail lines, so the value passed in is replaced. If a query
        /// throws, the text built so far is returned. A typeid that matches no case gives "".
        /// </summary>
        private string getdofreglement(Model.freglement creg, List<Model.freglementdet> det)
        {
            string ret = "";
            try
            {
                // A nonzero documentid points at a single document. Otherwise the freglementdets
                // lines for this payment list every settled document, and a line with no document
                // is shown as "Acompte sur Solde".
                switch (creg.typeid)
                {
                    case 0:
                        // Under this case, a single-document payment shows the invoice number
                        // without an amount. Detail lines with typeid 0 look in ffactures and
                        // those with typeid 5 look in favoirs.
                        if (creg.documentid != 0)
                        {
                            var ff = mycontext.ffactures.Where(x => x.ffactureid == creg.documentid).FirstOrDefault();
                            if (ff != null)
                                ret = "  > F " + ff.ffacturenumero;
                        }
                        else

                        {
                            det = mycontext.freglementdets.AsNoTracking().Where(x => x.freglementid == creg.freglementid).ToList();
                            foreach (var cd in det)
                            {
                                // The separator is added whenever earlier text exists, before the
                                // lookup runs. A line whose document is not found can therefore
                                // still leave a separator behind.
                                if (ret != "")
                                    ret += " \r\n";
                                if (cd.documentid > 0)
                                {
                                    if (cd.typeid == 0)
                                    {
                                        var ff = mycontext.ffactures.Where(x => x.ffactureid == cd.documentid).FirstOrDefault();
                                        if (ff != null)
                                            ret += "  > F " + ff.ffacturenumero+"  "+cd.montant.ToString("# ##0.000");
                                    }
                                    else
                                 if (cd.typeid == 5)
                                    {
                                        var ff = mycontext.favoirs.Where(x => x.favoirid == cd.documentid).FirstOrDefault();
                                        if (ff != null)
                                            ret += "  > AV " + ff.favoirnumero + "  " + cd.montant.ToString("# ##0.000");
                                    }
                                }
                                else
                                {
                                    ret += "  > Acompte sur Solde  "+cd.montant.ToString("# ##0.000");
                                }
                            }
                        }
                        break;
                    case 2:
                        // Under this case, a single-document payment shows the BL number with the
                        // payment's montantnet. Detail lines with typeid 2 look in fbls and those
                        // with typeid 6 look in fbrs.
                        if (creg.documentid != 0)
                        {
                            var ff = mycontext.fbls.AsNoTracking().Where(x => x.fblid == creg.documentid).FirstOrDefault();
                            if (ff != null)
                                ret = "  > BL " + ff.fblnumero+"  "+creg.montantnet.ToString("# ##0.000");
                        }
                        else
                        {
                            det = mycontext.freglementdets.AsNoTracking().Where(x => x.freglementid == creg.freglementid).ToList();
                                foreach (var cd in det)
                            {
                                if (ret != "")
                                    ret += " \r\n";
                                if (cd.documentid > 0)
                                {
                                    if (cd.typeid == 2)
                                    {
                                        var ff = mycontext.fbls.AsNoTracking().Where(x => x.fblid == cd.documentid).FirstOrDefault();
                                        if (ff != null)
                                            ret += "  > BL " + ff.fblnumero + "  " + cd.montant.ToString("# ##0.000");
                                    }
                                    else
                                 if (cd.typeid == 6)
                                    {
                                        var ff = mycontext.fbrs.AsNoTracking().Where(x => x.fbrid == cd.documentid).FirstOrDefault();
                                        if (ff != null)
                                            ret += "  > BR " + ff.fbrnumero + "  " + cd.montant.ToString("# ##0.000");
                                    }
                                }
                                else
                                {
                                    ret += "  > Acompte sur Solde  " + cd.montant.ToString("# ##0.000");
                                }
                            }

                        }


                        break;
                    case 3:
                        // Under this case the same pattern applies to fcommandes, labelled BC.
                        // Only detail lines with typeid 3 are resolved; other document types add
                        // just the separator.
                        if (creg.documentid != 0)
                        {
                            var ff = mycontext.fcommandes.AsNoTracking().Where(x => x.fcommandeid == creg.documentid).FirstOrDefault();
                            if (ff != null)
                                ret = "  > BC " + ff.fcommandenumero + "  " + creg.montantnet.ToString("# ##0.000");


                        }
                        else
                        {
                            det = mycontext.freglementdets.AsNoTracking().Where(x => x.freglementid == creg.freglementid).ToList();
                            foreach (var cd in det)
                            {
                                if (ret != "")
                                    ret += " \r\n";
                                if (cd.documentid > 0)
                                {
                                    if (cd.typeid == 3)
                                    {
                                        var ff = mycontext.fcommandes.AsNoTracking().Where(x => x.fcommandeid == cd.documentid).FirstOrDefault();
                                        if (ff != null)
                                            ret += "  > BC " + ff.fcommandenumero + "  " + cd.montant.ToString("# ##0.000");
                                    } 
                                }
                                else
                                {
                                    ret += "  > Acompte sur Solde  " + cd.montant.ToString("# ##0.000");
                                }
                            }

                        }

                        break;

                    // Only detail lines that carry a document id are listed here, from favoirs.
                    // There is no "Acompte sur Solde" line in this case.
                    case 99:
                        det = mycontext.freglementdets.Where(x => x.freglementid == creg.freglementid).ToList();
                        foreach (var cd in det)
                        {
                            if (ret != "")
                                ret += " \r\n";
                            if (cd.documentid > 0)
                            {
                                var ff = mycontext.favoirs.AsNoTracking().Where(x => x.favoirid == cd.documentid).FirstOrDefault();
                                if (ff != null)
                                    ret += "  > AV " + ff.favoirnumero + "  " + cd.montant.ToString("# ##0.000");
                            }
                        }
                        break;

                    // Same as the previous case, but the documents are looked up in fbrs and
                    // labelled BR.
                    case 98:
                        det = mycontext.freglementdets.Where(x => x.freglementid == creg.freglementid).ToList();
                        foreach (var cd in det)
                        {
                            if (ret != "")
                                ret += " \r\n";
                            if (cd.documentid > 0)
                            {
                                var ff = mycontext.fbrs.AsNoTracking().Where(x => x.fbrid == cd.documentid).FirstOrDefault();
                                if (ff != null)
                                    ret += "  > BR " + ff.fbrnumero + "  " + cd.montant.ToString("# ##0.000");
                            }
                        }
                        break;

                }


            }
            catch (Exception ex)
            {
            }

            return ret;
        }
        /// <summary>
        /// Computes the supplier balance carried into the statement: invoices minus credit notes,
        /// plus untransferred delivery notes minus untransferred return notes, minus payments whose
        /// status is not 4, all dated strictly before fincalcul. It reads combomode so the
        /// documents counted match the ones listed. It returns 0 when modeperiodereleve is 1, and
        /// passes any query error on to the caller.
        /// </summary>
        private decimal calculsoldedepart(Int64 cltid, DateTime fincalcul, decimal soldeinitial = 0, DateTime? datesoldeinitial = null)
        {

            Boolean optiontotal = false;
            Boolean optionbl = false;

            // Index 0 counts invoices, credit notes, delivery and return notes. Index 1 counts
            // invoices and credit notes only, and index 2 counts delivery and return notes only.
            // Index 3 or higher counts payments only. Index -1 (no selection) behaves like 1.
            // remplir_releve uses the same mapping.
            optiontotal = (combomode.SelectedIndex <= 1);
            optionbl = (combomode.SelectedIndex == 0 || combomode.SelectedIndex == 2);

            Decimal Totalsoldefin = 0;
            Decimal Totalfac = 0;
            Decimal Totalfavoir = 0;
            Decimal Totalbl = 0;
            Decimal Totalbr = 0;
            decimal Totalreglement = 0;
            try
            {
                // This early return is inside the try, so in period mode 1 the opening balance is
                // always 0 and no query runs.
                if (mydbinit.modeperiodereleve == 1)
                    return 0;
                // The initial balance counts only when it is dated strictly before the start day.
                // Example: soldeinitial 500 dated day 10 with fincalcul on day 20 starts the sum
                // at 500; dated day 20, it is left out.
                if (datesoldeinitial != null && soldeinitial != 0)
                {
                    if (datesoldeinitial.Value.Date < fincalcul.Date)
                    {
                        Totalsoldefin = soldeinitial;
                    }
                }

                // Invoices and credit notes are skipped when mydbinit.cfacturefictif is set, even
                // if combomode includes them.
                if (optiontotal && !mydbinit.cfacturefictif)
                {
                    // The strict "<" leaves documents dated on fincalcul to the listed rows, so no
                    // document is counted both in the opening balance and as a row.
                    Totalfac = mycontext.ffactures.AsNoTracking().Where(x => x.fournisseurid == cltid && x.ffacturedate.Date < fincalcul).Sum(x => x.totalttc);
                    Totalfavoir = mycontext.favoirs.AsNoTracking().Where(x => x.fournisseurid == cltid && x.favoirdate.Date < fincalcul).Sum(x => x.totalttc);
                    Totalsoldefin += Totalfac - Totalfavoir;
                }

                if (optionbl)
                {
                    Totalbl = mycontext.fbls.AsNoTracking().Where(x => x.fournisseurid == cltid && x.transfere == false && x.fbldate.Date < fincalcul).Sum(x => x.totalttc);
                    Totalbr = mycontext.fbrs.AsNoTracking().Where(x => x.fournisseurid == cltid && x.transfere == false && x.fbrdate.Date < fincalcul).Sum(x => x.totalttc);
                    Totalsoldefin += Totalbl - Totalbr;
                }
                // Payments with status 4 are not subtracted. Example: invoices 1000, credit notes
                // 200, BL 300, BR 50 and payments 600 give 1000 − 200 + 300 − 50 − 600 = 450.
                Totalreglement = mycontext.freglements.AsNoTracking().Where(x => x.fournisseurid == cltid && x.statusreglementid != 4 && x.date.Date < fincalcul).Sum(x => x.montant);
                Totalsoldefin -= Totalreglement;

            }
            catch (Exception ex)
            {
                // Rethrown so remplir_releve's catch shows the message and leaves the statement
                // unbuilt.
                throw;
            }
            return Totalsoldefin;
        }
        private ObservableCollection<Model.detreleveclient> remplir_releve(Model.fournisseur myfournisseur)
        {
            // The branches below may move datedebut forward to the initial-balance date so the
            // queries filter from there. The user's value is kept here and put back just before
            // returning, even after a caught error.
            var datedebutsaisie = datedebut;
            try
            {
                Boolean optiontotal = false;
                Boolean optionbl = false;

         
              

                optiontotal = (combomode.SelectedIndex <= 1);
                optionbl = (combomode.SelectedIndex == 0 || combomode.SelectedIndex == 2);

                // A new context per rebuild means the queries read the current database state,
                // including changes saved by child windows that have since closed.
                mycontext = new Model.departmentContext();
                _detreleves = new ObservableCollection<Model.detreleveclient>();
                // Without a supplier only the list and the title are reset before returning.
                if (myfournisseur == null)
                {
                    Mytitle = "Relevé fournisseur : ";
                    return _detreleves;
                }
                else
                {
                    Mytitle = "Relevé fournisseur : " + myfournisseur.nom;
                    RaisePropertyChanged("Mytitle");

                }
                // Now is only a fallback date for the opening row. Without a start date, it is
                // replaced below by the earliest row date.
                DateTime datedepart = DateTime.Now;
                Decimal Totalsoldedepart = 0;


    
                // When an initial balance exists and falls on or after the start date, the
                // statement starts at that balance's date and earlier documents are hidden.
                // Example: start on day 10 and 500 dated day 15 give an opening of 500 on day 15.
                // When the initial balance is earlier, the opening balance is computed up to the
                // start date. When there is no start date, the statement starts at the initial
                // balance. With no initial balance, the opening is computed only if a start date
                // is set and otherwise stays 0.
                if (myfournisseur.soldeinitial!=0)
                {
                    if (this.datedebut != null && myfournisseur.datesoldeinitial.Date >= this.datedebut)
                    {
                        datedepart = myfournisseur.datesoldeinitial;
                        Totalsoldedepart = myfournisseur.soldeinitial;
                        // This changes the filter used by every query below for this rebuild only.
                        this.datedebut = datedepart.Date;
                    }
                    else
                    {
                        if (datedebut!=null)
                        {
                            datedepart = datedebut.Value;
                            Totalsoldedepart = calculsoldedepart(myfournisseur.fournisseurid, datedepart, myfournisseur.soldeinitial, myfournisseur.datesoldeinitial.Date);
                        }
                        else
                        {
                            
                                datedepart = myfournisseur.datesoldeinitial.Date;
                                Totalsoldedepart = myfournisseur.soldeinitial;
                                this.datedebut = datedepart;

                        }
                    }

                }
                else
                {
                    if (datedebut != null)
                    {
                        datedepart = datedebut.Value;

                        Totalsoldedepart = calculsoldedepart(myfournisseur.fournisseurid, datedepart);
                    }

                }
                // Period mode 1 always starts from zero. Only mode 0 adds an opening row, so in
                // any other mode the running balance starts at 0.
                if (mydbinit.modeperiodereleve == 1)
                    Totalsoldedepart = 0;
                // Both lists start empty, so the loops and the later sums still work when
                // combomode leaves invoices out.
                List<Model.ffacture> myfacs = new List<Model.ffacture>();
                List<Model.favoir> myfas = new List<Model.favoir>();
                if (optiontotal)
                {
                    // A null datedebut or datefin turns that side of the filter into true. Both
                    // bounds compare the date part and are inclusive, and rows are ordered by
                    // date, then by number.
                    myfacs = mycontext.ffactures.Where(x => x.fournisseurid == myfournisseur.fournisseurid && (datedebut != null ? x.ffacturedate.Date >= datedebut : true) && (datefin != null ? x.ffacturedate.Date <= datefin : true)).OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero).ToList();
                    myfas = mycontext.favoirs.Where(x => x.fournisseurid == myfournisseur.fournisseurid && (datedebut != null ? x.favoirdate.Date >= datedebut : true) && (datefin != null ? x.favoirdate.Date <= datefin : true)).OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero).ToList();
                }
                // Delivery and return notes stay null when not selected. Their queries are
                // deferred, so they run when enumerated in the loops below and again when
                // Mytotalbl is summed.
                IEnumerable<Model.fbl>? mybls = null;
                IEnumerable<Model.fbr>? mybrs = null;
                if (optionbl)
                {
                    mybls = mycontext.fbls.Where(x => x.fournisseurid == myfournisseur.fournisseurid && x.transfere == false && (datedebut != null ? x.fbldate.Date >= datedebut : true) && (datefin != null ? x.fbldate.Date <= datefin : true)).OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero);
                    mybrs = mycontext.fbrs.Where(x => x.fournisseurid == myfournisseur.fournisseurid && x.transfere == false && (datedebut != null ? x.fbrdate.Date >= datedebut : true) && (datefin != null ? x.fbrdate.Date <= datefin : true)).OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero);

                }

                // Payments of every status are listed, ordered by date and then by id. Status 4 is
                // handled in the row itself.
                var myrs = Model.freglement.GetfichesuivedetInfo(mycontext.freglements.Where(x => x.fournisseurid == myfournisseur.fournisseurid && (datedebut != null ? x.date.Date >= datedebut : true) && (datefin != null ? x.date.Date <= datefin : true)).OrderBy(x => x.date).ThenBy(x => x.freglementid));

                List<Model.freglementdet> dets = null;



                // priorite 0 marks the opening row. Every later row takes the next number, so rows
                // on the same date keep this order: invoices, credit notes, BL, BR, each payment
                // followed by its withholding row, and the final row.
                int priorite = 0;
                int detail = 0;
                int nbpr = 0;

                Decimal Totalsolde = 0;
                // The cut-off is the earlier of today and datefin. Rows dated after it are added
                // with isvisible false, and the final-balance row is dated on it.
                DateTime datefinvalide = DateTime.Now.Date;
                if (datefin != null)
                {
                    if (datefinvalide > datefin.Value)
                        datefinvalide = datefin.Value;
                }

                if (mydbinit.modeperiodereleve == 0)
                {
                    // The opening balance goes in as a debit, so the running sum starts from it. A
                    // negative opening balance shows as a negative debit.
                    _detreleves.Add(new Model.detreleveclient
                    {
                        priorite = priorite,
                        detid = 0,
                        docid = "",
                        dateoperation = datedepart,
                        designation = "Solde de départ",
                        typelibelle = "soldedepart",
                        mode = "",
                        etat = "",
                        debit = Totalsoldedepart,
                        credit = 0,
                        solde = Totalsoldedepart,
                        echeance = datedepart,

                    });

                }
                foreach (var cf in myfacs)
                {
                    priorite += 1;
                    // docid prefers numerointerne. Every row's solde is a placeholder of 0 here;
                    // the real value is written after sorting. etat rounds netapayer to three
                    // decimals first, so 0.0004 counts as "Réglée".
                    _detreleves.Add(new Model.detreleveclient
                    {
                        priorite = priorite,
                        detid = cf.ffactureid,
                        docid = (!String.IsNullOrEmpty(cf.numerointerne) ? cf.numerointerne : cf.ffacturenumero.ToString()),
                        dateoperation = cf.ffacturedate.Date,
                        designation = "Facture" ,
                        mode = "Facture",
                        typelibelle = "Facture",
                        etat = decimal.Round(cf.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                        debit = cf.totalttc,
                        credit = 0,
                        solde = Totalsolde,
                        echeance = cf.ffacturedate.Date,
                        isvisible = cf.ffacturedate.Date <= datefinvalide ? true : false,

                    });
                }


                foreach (var cf in myfas)
                {
                    priorite += 1;
                    // Credit notes reduce the balance, so their total goes in credit.
                    _detreleves.Add(new Model.detreleveclient
                    {
                        priorite = priorite,
                        detid = cf.favoirid,
                        docid = (!String.IsNullOrEmpty(cf.numerointerne) ? cf.numerointerne : cf.favoirnumero.ToString()),
                        dateoperation = cf.favoirdate.Date,
                        designation = "Avoir" ,
                        mode = "Avoir",
                        typelibelle = "Avoir",
                        etat = decimal.Round(cf.netapayer, 3) > 0 ? "Non réglé" : "Réglé",
                        debit = 0,
                        credit = cf.totalttc,
                        solde = Totalsolde,
                        echeance = cf.favoirdate.Date,
                        isvisible = cf.favoirdate.Date <= datefinvalide ? true : false,


                    });
                }


                if (mybls != null)
                {
                    foreach (var cf in mybls)
                    {
                        priorite += 1;
                        // Untransferred delivery notes raise the balance like invoices do.
                        _detreleves.Add(new Model.detreleveclient
                        {
                            priorite = priorite,
                            detid = cf.fblid,
                            docid = (!String.IsNullOrEmpty(cf.numerointerne) ? cf.numerointerne : cf.fblnumero.ToString()),
                            dateoperation = cf.fbldate.Date,
                            designation = "BL",
                            mode = "BL",
                            typelibelle = "BL",
                            etat = decimal.Round(cf.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                            debit = cf.totalttc,
                            credit = 0,
                            solde = Totalsolde,
                            echeance = cf.fbldate.Date,
                            isvisible = cf.fbldate.Date <= datefinvalide ? true : false,

                        });
                    }

                    foreach (var cf in mybrs)
                    {
                        priorite += 1;
                        // Return notes reduce the balance, like credit notes.
                        _detreleves.Add(new Model.detreleveclient
                        {
                            priorite = priorite,
                            detid = cf.fbrid,
                            docid = (!String.IsNullOrEmpty(cf.numerointerne) ? cf.numerointerne : cf.fbrnumero.ToString()),
                            dateoperation = cf.fbrdate.Date,
                            designation = "BR",
                            mode = "BR",
                            typelibelle = "BR",
                            etat = decimal.Round(cf.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                            credit = cf.totalttc,
                            debit = 0,
                            solde = Totalsolde,
                            echeance = cf.fbrdate.Date,
                            isvisible = cf.fbrdate.Date <= datefinvalide ? true : false,


                        });
                    }
                }

                foreach (var crs in myrs)
                {
                    // The document list returned here is placed on its own line under the payment
                    // label.
                    var txtdocument = getdofreglement(crs, dets);

                    if (txtdocument != null && txtdocument != "")
                        txtdocument = " \r\n" + txtdocument;

                    priorite += 1;
                    _detreleves.Add(new Model.detreleveclient
                    {
                        priorite = priorite,
                        detid = crs.freglementid,
                        docid = (crs.freglementid).ToString(),
                        dateoperation = crs.date.Date,
                        designation = "Reglement " + crs.modereglement.libelle + " " + crs.numero + txtdocument,
                        mode = crs.modereglement.libelle,
                        typelibelle = "Reglement",
                        etat = (crs.statusreglementid != 4) ? (crs.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        debit = (crs.statusreglementid == 4) ? crs.montantnet : 0,
                        credit = crs.montantnet > 0 ? crs.montantnet : crs.montant,
                        solde = Totalsolde,
                        echeance = crs.echeance.Date,
                        isvisible = crs.date.Date <= datefinvalide ? true : false,


                    });
                    nbpr++;

                    nbpr++;

                    detail++;

                    // A withholding amount gets its own row right after the payment. It is
                    // credited, and also debited for status 4.
                    if (crs.montantrs > 0)
                    {

                        priorite += 1;
                        _detreleves.Add(new Model.detreleveclient
                        {
                            priorite = priorite,
                            detid = crs.freglementid,
                            docid = "",
                            dateoperation = crs.date.Date,
                            designation = "Retenue à la source N° " + crs.freglementid.ToString(),
                            mode = "RS",
                            typelibelle = "RS",
                            etat = "Retenue",
                            debit = (crs.statusreglementid == 4) ? crs.montantrs : 0,
                            credit = crs.montantrs,
                            solde = Totalsolde,
                            echeance = crs.date.Date,
                            isvisible = crs.date.Date <= datefinvalide ? true : false,


                        });
                        nbpr++;

                    }

                }

                // lig is the earliest row of all. dd is the opening row, the only one with
                // priorite 0 because every other row increments the counter first.
                var lig = _detreleves.OrderBy(x => x.dateoperation).FirstOrDefault();
                var dd = _detreleves.Where(x => x.priorite == 0).FirstOrDefault();
                if (dd != null)
                {
                    dd.debit = Totalsoldedepart;
                    // Without a start date, the opening row moves to the earliest row date, so it
                    // still sorts first. If nothing is earlier, it keeps its own date.
                    if (datedebut == null)
                    {
                        dd.dateoperation = lig.dateoperation;
                        dd.echeance = lig.dateoperation;
                    }
                }

                priorite += 1;
                // The final row carries no amount, so it does not change the running sum. After
                // the loop below, it holds the closing balance and the totals of the other rows.
                _detreleves.Add(new Model.detreleveclient
                {
                    priorite = priorite,
                    detid = 0,
                    docid = "",
                    dateoperation = datefinvalide,
                    designation = "Solde Final",
                    mode = "",
                    etat = "",
                    typelibelle = "soldefinal",
                    debit = 0,
                    credit = 0,
                    solde = 0,
                    echeance = datefinvalide,

                });
                nbpr++; detail++;

                // Rows are sorted by date part and then by priorite, so the ties described above
                // keep insertion order.
                _detreleves = new ObservableCollection<Model.detreleveclient>(_detreleves.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite));


                Decimal Totalgobal = 0;


                Totalgobal = 0;

                // Example: an opening debit of 450, an invoice of 1000 and a payment of 600 give
                // running balances 450, 1450 and 850. The final row then shows debit 1450, credit
                // 600 and balance 850. Rows dated after the cut-off sort after the final row, so
                // its balance leaves them out, but its debit and credit totals and Mysoldefinal
                // include them.
                foreach (var dr in _detreleves)
                {

                    Totalgobal += dr.debit - dr.credit;
                    dr.solde = Totalgobal;
                    if (dr.typelibelle == "soldefinal")
                    {
                        dr.debit = _detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.debit);
                        dr.credit = _detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.credit);

                    }
                }
                RaisePropertyChanged("Detreleves");
 

                // Mytotalreglement sums montant, while the payment rows credit montantnet when it
                // is positive, so the two can differ.
                Mytotalfacture = myfacs.Sum(x => x.totalttc);
                if (mybls != null)
                    Mytotalbl = mybls.Sum(x => x.totalttc);
                else
                    Mytotalbl = 0;
                Mytotalreglement = myrs.Sum(x => x.montant);
                Mytotalavoir = myfas.Sum(x => x.totalttc);
                Mysoldefinal = Totalgobal;
                Myecheance = Selectedfournisseur.echeance;
                RaisePropertyChanged("Mytotalfacture");
                RaisePropertyChanged("Mytotalbl");
                RaisePropertyChanged("Mytotalreglement");
                RaisePropertyChanged("Mysoldefinal");
                RaisePropertyChanged("Myecheance");

                // The supplier is reloaded so the window title shows the solde currently stored in
                // the database, which can differ from the computed statement balance.
                var myf = mycontext.fournisseurs.AsNoTracking().Where(vv => vv.fournisseurid == myfournisseur.fournisseurid).FirstOrDefault();
                if (myf != null)
                {
                    this.Title = "Relevé Fournisseur     " + myf.nom + "       Solde Actuel = " + myf.solde.ToString("# ##0.000");
                }

            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
            // This runs even after a caught error, so the start date the user typed survives the
            // rebuild.
            datedebut = datedebutsaisie;
            return _detreleves;
        }







        [Command]
        public void MyPrint(Object obj)
        {
            try
            {
                if (this.Selectedfournisseur == null)
                    return;
                string txt = "";
                // Builds the period text, with dashes for a missing bound. For example, a start
                // date alone gives " DU : <start> AU : -------------------". Dates use the current
                // culture's short date format.
                if (this.datedebut != null || this.datefin != null)
                {
                    if (this.datedebut != null)
                        txt = txt + " DU : " + this.datedebut.Value.ToShortDateString();
                    else
                        txt = txt + " DU : " + "-------------------";


                    if (this.datefin != null)
                        txt = txt + " AU : " + this.datefin.Value.ToShortDateString();
                    else
                        txt = txt + " AU : " + "-------------------";


                }
                // obj is converted to an int. null and "4" both print. "2" skips printing, and
                // text that is not a number throws into the catch.
                int ialias = 0;


                if (obj != null)
                    ialias = Convert.ToInt32(obj);


                if (ialias != 2)
                {
                    // The supplier is reloaded by id for the print header. The rows are passed
                    // without the final-balance row, and the closing balance is passed separately
                    // as Mysoldefinal.
                    ObservableCollection<Model.fournisseur> myfournisseur = new ObservableCollection<Model.fournisseur>(Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs.AsNoTracking()).Where(x => x.fournisseurid == this.Selectedfournisseur.fournisseurid));
                    mycalcul.Printrelevefrs(new ObservableCollection<Model.detreleveclient>(Detreleves.Where(x => x.typelibelle != "soldefinal")), myfournisseur, txt,Mysoldefinal);
                }



            }
            catch (Exception ex)
            {


            }
        }

        private void btsearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception ex)
            { 
            }
        }

        private void txtcode_DefaultButtonClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Enter moves focus to the next control and is marked handled, so it acts like Tab across
        /// the form. Ctrl+P prints and Ctrl+F opens the supplier search.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {


                if (e.Key == Key.Enter)
                {

                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(request);
                    }

                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (Keyboard.IsKeyDown(Key.P))
                    {
                        MyPrint(null);
                    }
                     
                   else if (Keyboard.IsKeyDown(Key.F))
                    {
                        Search();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void buttonnew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Regler();
            }
            catch (Exception ex)
            {

            }
        }

        private void txtcode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter looks up the typed code for an exact match. An unknown or empty code
                // leaves the current statement as it is.
                if (e.Key == Key.Enter)
                {

                        if (!String.IsNullOrEmpty(txtcode.Text))
                        {
                        var myf = mycontext.fournisseurs.AsNoTracking().Where(vv => vv.fournisseurcode == txtcode.Text).FirstOrDefault();
                        if (myf!=null)
                        {
                            // Set through the property so the supplier's balance and due figures
                            // update before the rebuild.
                            Selectedfournisseur=myf;
                            remplir_releve(Selectedfournisseur);
                        }
 

                    }
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                { 

                    // Every Ctrl combination in the code box is marked handled before checking for
                    // F, so it stops bubbling to parent handlers.
                    e.Handled = true;
                    if (Keyboard.IsKeyDown(Key.F))
                    {
                        Search();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint(null);
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes "4", which MyPrint treats like a plain print.
                MyPrint("4");
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With "2", MyPrint builds the period text and then prints nothing.
                MyPrint("2");
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }
        [Command]
        public void Edit()
        {
            try
            {
                // Acts on the grid's current row. Without a current row nothing opens.
                var projectionEntity = gridControl0.CurrentItem as Model.detreleveclient;
                if (projectionEntity == null) return;

                var mycode = mycontext.modereglements.Select(x => x.libelle).Distinct().ToList();

                if (projectionEntity != null)
                {


                    // Each editor gets its own unit of work keyed by the row's detid, so its
                    // changes are saved separately from this window's context.
                    DevExpress.Mvvm.ViewModel.ViewModelInitInfo initInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Individual,
                        PrimaryKey = projectionEntity.detid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                    };
                    string sourceInfo = null;

                    // The row's typelibelle selects the editor. Rows typed soldedepart, soldefinal
                    // or RS match no case, so nothing opens for them.
                    switch (projectionEntity.typelibelle)
                    {
                        case "Facture":

                            sourceInfo = $"ffacture {projectionEntity.detid}";
                            var myff = ViewModels.ffactureViewModel.Create(null, initInfo, sourceInfo);
                            myff.ParentViewModel = this;

                            var wn = new Window();
                            // mydbinit.saisiegridrow chooses between the windowed and the plain
                            // invoice view. BL uses the same choice below.
                            if (mydbinit.saisiegridrow)
                            {
                                wn.Content = new Views.ffacturewindowView(myff) { DataContext = myff };
                            }
                            else
                                wn.Content = new Views.ffactureView() { DataContext = myff };
                            wn.WindowState = WindowState.Maximized;
                            wn.Title = string.Format("Facture Achat {0}", projectionEntity.docid);
                            wn.Closed += Document_Closed;
                            wn.ShowDialog();
                            break;

                        case "BL":
                            sourceInfo = $"fbl {projectionEntity.detid}";
                            var mybl = ViewModels.fblViewModel.Create(null, initInfo, sourceInfo);
                            mybl.ParentViewModel = this;
                            var wnbl = new Window();
                            if (mydbinit.saisiegridrow)
                            {
                                wnbl.Content = new Views.fblwindowView(mybl) { DataContext = mybl };

                            }
                            else
                                wnbl.Content = new Views.fblView() { DataContext = mybl };
                            wnbl.WindowState = WindowState.Maximized;
                            wnbl.Title = string.Format("Bon reception {0}", projectionEntity.docid);
                            wnbl.Closed += Document_Closed;
                            wnbl.ShowDialog();
                            break;


                        case "Commande":

                            sourceInfo = $"fcommand {projectionEntity.detid}";
                            var mybfc = ViewModels.fcommandeViewModel.Create(null, initInfo, sourceInfo);
                            mybfc.ParentViewModel = this;
                            var wnbfc = new Window();
                            wnbfc.Content = new Views.fcommandeView() { DataContext = mybfc };
                            wnbfc.WindowState = WindowState.Maximized;
                            wnbfc.Title = string.Format("Commande Achat {0}", projectionEntity.docid);
                            wnbfc.Closed += Document_Closed;
                            wnbfc.ShowDialog();
                            break;

                        case "Avoir":

                            sourceInfo = $"favoir {projectionEntity.detid}";
                            var mybfc1 = ViewModels.favoirViewModel.Create(null, initInfo, sourceInfo);
                            mybfc1.ParentViewModel = this;
                            var wnbfc1 = new Window();
                            wnbfc1.Content = new Views.favoirView() { DataContext = mybfc1 };
                            wnbfc1.WindowState = WindowState.Maximized;
                            wnbfc1.Title = string.Format("Avoir Achat {0}", projectionEntity.docid);
                            wnbfc1.Closed += Document_Closed;
                            wnbfc1.ShowDialog();
                            break;

                        case "BR":

                            sourceInfo = $"fbr {projectionEntity.detid}";
                            var mybfc2 = ViewModels.fbrViewModel.Create(null, initInfo, sourceInfo);
                            mybfc2.ParentViewModel = this;
                            var wnbfc2 = new Window();
                            wnbfc2.Content = new Views.fbrView() { DataContext = mybfc2 };
                            wnbfc2.WindowState = WindowState.Maximized;
                            wnbfc2.Title = string.Format("BR Client {0}", projectionEntity.docid);
                            wnbfc2.Closed += Document_Closed;
                            wnbfc2.ShowDialog();
                            break;

                        case "Reglement":
                            // The payment is reloaded by id. If it no longer exists, nothing opens
                            // and the statement is not rebuilt.
                            var opt = mycontext.freglements.AsNoTracking().Where(x => x.freglementid == projectionEntity.detid).FirstOrDefault();
                            if (opt == null)
                                return;

                            Views.freglementwindow fr = new Views.freglementwindow(opt);
                            fr.Title = string.Format("Reglement Fournisseur {0}", projectionEntity.detid);
                            fr.Closed += Document_Closed;
                            fr.ShowDialog();
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
  
            }
        }

        /// <summary>
        /// Double-clicking anywhere on the grid opens the editor for the current row.
        /// </summary>
        private void gridControl0_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Edit();
            }
            catch(Exception ex)
            {
                
            }
        }
    }
}
