/*
 * Edits the technical sheet (fichetechniqueessai) that belongs to one nomenclatureessai, together
 * with its component rows (fichetechniqueessaidet). The window sets itself as DataContext so its
 * public properties are available to the XAML. The constructor loads the sheet with a no-tracking
 * query; if there is none, saveinit(false) inserts one with component rows copied from the
 * nomenclature's detail rows, and the controls are then filled from that new sheet. Most reads use
 * the shared, lazily created mycontext, and every write opens its own short-lived
 * departmentContext. Component grid edits and the add and delete buttons write to the database at
 * once, while header fields and the stability and analysis grids are stored only by saveall, which
 * the save, print and email buttons call first. The reset button rebuilds the header and all
 * component rows from the nomenclature through saveinit(true).
 */
using Galvalia.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.CodeView;

namespace Galvalia.Views
{

    public partial class fichetechniqueessaiView : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {

        #region Variables
        /// <summary>
        /// Shared context, created on first use by mycontext and used for reads; most of those
        /// reads are AsNoTracking, so repeated queries return current database rows instead of
        /// cached entities.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Backing list for Listedets. It is null until first loaded and is replaced as a whole by
        /// remplir_det; grid cell edits change fields of its items in place.
        /// </summary>
        private List<fichetechniqueessaidet> _Listedets;
        #endregion

        #region Events parameters

        /// <summary>
        /// Creates the shared context on the first get; assigning a context raises PropertyChanged
        /// for mycontext.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                this._context = value;
                RaisePropertyChanged("mycontext");
            }
        } 
        //RaisePropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a call on null.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        /// <summary>
        /// Choices for the stability result column. saveall compares grid values to these exact
        /// strings, and any value other than STABLE or NON STABLE is stored as STABILITE EN COURS.
        /// </summary>
        public ObservableCollection<string> combores { get; set; }
        /// <summary>
        /// Passed unchanged to the report as paramstring2 when printing.
        /// </summary>
        public string txtINCI { get; set; }
        /// <summary>
        /// Id of the nomenclature that owns the sheet, copied from Entity. saveall writes it back
        /// into the sheet, and imprimer uses it to find the sheet again.
        /// </summary>
        public int nomeclotureessaiid { get; set; }

        /// <summary>
        /// Project loaded through projetdev.GetprojetdevInfo. It supplies the client name and
        /// product description shown on the form, used in the sheet header by saveinit and passed
        /// to the report.
        /// </summary>
        private projetdev Myprojetdev { get; set; }
        /// <summary>
        /// The nomenclature given to the constructor. It is the source of the dates, code, client
        /// id, ph and detail rows used to build the sheet.
        /// </summary>
        private nomenclatureessai Entity { get; set; }
        /// <summary>
        /// Current sheet, held detached from any context. saveall attaches it to a fresh context
        /// and marks it Modified, so every mapped column is written from its in-memory values. It
        /// stays null until a sheet exists, and most actions check for that.
        /// </summary>
        private fichetechniqueessai Myfiche { get; set; }
        /// <summary>
        /// Constructs the window without InitializeComponent, DataContext or any data loading; the
        /// working form comes from the overload that takes a nomenclatureessai.
        /// </summary>
        public fichetechniqueessaiView()
        {
        }

        /// <summary>
        /// Loads the sheet for the given nomenclature and fills every control. An error at any step
        /// is shown in a message box, and the controls after that step stay unfilled.
        /// </summary>
        public fichetechniqueessaiView(nomenclatureessai nomenclatureessai)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                combores = new ObservableCollection<string>();

                this.Entity = nomenclatureessai;
                combores.Add("STABLE");
                combores.Add("NON STABLE");
                combores.Add("STABILITE EN COURS");
                // No-tracking read, so Myfiche comes back detached; saveall depends on that when
                // it attaches the sheet to its own context.
                Myfiche = mycontext.fichetechniqueessais.AsNoTracking()
                    .Where(x => x.nomenclatureessaiid == this.Entity.nomenclatureessaiid).FirstOrDefault();
            
                List<teststable> teststables = new List<teststable>();
                // The project is read with its projection helper; its client name is shown first
                // and may be replaced below by the nomenclature's own client.
                Myprojetdev = projetdev.GetprojetdevInfo(mycontext.projetdevs.AsNoTracking().Where(x => x.projetdevid == (long)this.Entity.projetdevid)).ToList().FirstOrDefault();
                txtclt.Text = Myprojetdev.libelleclient;
                txtNomProduit.EditValue = Myprojetdev.descriptionproduit;
                // .Date drops the time part of the operation date for display.
                DateDev.EditValue = this.Entity.dateoperation.Date;
                DateEnv.EditValue = this.Entity.dateenvoi;
                nomeclotureessaiid = this.Entity.nomenclatureessaiid;
                txtNumFormule.Text = this.Entity.nomenclatureessaicode;
                // These are two separate ifs, not if/else. saveinit(false) assigns Myfiche when it
                // inserts a new sheet, so the second block then runs on that sheet and fills the
                // controls from it. If the insert fails, Myfiche stays null and only the project
                // fields above are filled.
                if (Myfiche == null)
                {
                    // Printing stays off until a sheet exists; saveinit turns the button back on
                    // when it finishes.
                    btprint1.IsEnabled = false;
                    saveinit(false);
                }
                if (Myfiche != null)
                {
                    btprint1.IsEnabled = true;
                    txtNatureProduit.EditValue = Myfiche.natureproduit;
                    txtCouleurs.EditValue = Myfiche.couleurlibelle;
                    txtOdeurs.EditValue = Myfiche.odeurlibelle;
                    txtNumFormule.Text = nomenclatureessai.nomenclatureessaicode;
                    txtobservation.Text = Myfiche.observation;
                    txtComposition.Text = Myfiche.inciname;
                    // When the nomenclature names a client, that client's nom replaces the
                    // project's libelleclient in the client box.
                    if (nomenclatureessai.clientid != null)
                    {
                        var MyCLt = mycontext.clients.Where(x => x.clientid == nomenclatureessai.clientid).FirstOrDefault();

                        txtclt.Text = MyCLt.nom.ToString();
                    }
                    
                    // A null or empty stored result is shown as STABLE, the same default saveinit
                    // gives a new sheet.
                    string res1 = (!String.IsNullOrEmpty(Myfiche.resultat1)) ? Myfiche.resultat1 : "STABLE";
                    string res2 = (!String.IsNullOrEmpty(Myfiche.resultat2)) ? Myfiche.resultat2 : "STABLE";
                    string res3 = (!String.IsNullOrEmpty(Myfiche.resultat3)) ? Myfiche.resultat3 : "STABLE";
                    
                    // Row order matters: saveall reads index 0 as the centrifuge test, 1 as the
                    // oven test and 2 as ambient temperature.
                    teststables.Add(new teststable { Test = "CENTRIFUGEUSE", resultats = res1 });
                    teststables.Add(new teststable { Test = "ETUVE T°/45°C/ HUMIDITE :50%", resultats = res2 });
                    teststables.Add(new teststable { Test = "TEMPURATURE AMBIANTE", resultats = res3 });
                    gridControlstabilite.ItemsSource = teststables;

                    
                    // saveall reads these back by position, ph from index 0 and viscosity from
                    // index 1, so the order must stay as built here.
                    List<analyseph_ch> LISTE1 = new List<analyseph_ch>();
                    LISTE1.Add(new analyseph_ch { Analyseph1 = "ph", Analyseph2 = Myfiche.ph });
                    LISTE1.Add(new analyseph_ch { Analyseph1 = "Viscosité (RPM 50%,T21°C,SP 05)CP", Analyseph2 = Myfiche.viscosite });
                    
                    gridControlanalyse.ItemsSource = LISTE1;
                    
                    // Fills Listedets sorted by ordre; an empty result means the sheet has no
                    // component rows yet.
                    remplir_det();

                    // Fallback for an existing sheet that has no component rows: they are copied
                    // from the nomenclature's detail rows, as a reset does.
                    if (!Listedets.Any())
                    {
                        // A separate context is used here so all inserts can run in one
                        // transaction, independent of the shared read context.
                        using (var context = new departmentContext())
                        {
                            // j becomes ordre. Rows are numbered 1, 2, 3 and so on in descending
                            // pourcentage, so rows at 55, 30 and 15 get ordre 1, 2 and 3.
                            var j = 1;
                            // Sorted in memory after ToList, by the projected pourcentage values;
                            // the same sorted sequence is enumerated twice below.
                            var myliste = nomenclatureessaidet.GetfichesuivedetInfo(context.nomenclatureessaidets
                                .Where(x => x.nomenclatureessaiid == this.Entity.nomenclatureessaiid))
                                .ToList().OrderByDescending(x => x.pourcentage);
                            if (myliste != null)
                            {
                                if (myliste.Any())
                                {
                                    try
                                    {
                                        // All inserted rows commit together. On any error the
                                        // catch rolls them back without reporting it, and the list
                                        // is still reloaded afterwards, possibly empty.
                                        context.Database.BeginTransaction();
                                        string mylibelle = "";
                                        // Builds the composition text from each row's chemical
                                        // name, taken from its produit when it has one and
                                        // otherwise from its echantillon, joined with semicolons
                                        // and skipping empty names. For example, produit "A", then
                                        // an echantillon with an empty name, then produit "C"
                                        // gives "A;C".
                                        foreach (var itemprod in myliste)
                                        {
                                            if (itemprod.produit == null)
                                            {
                                                if (!string.IsNullOrEmpty(itemprod.echantillon.nomchimique))
                                                {

                                                    mylibelle = mylibelle == "" ? itemprod.echantillon.nomchimique :
                                                    mylibelle + ";" + itemprod.echantillon.nomchimique;

                                                }
                                            }
                                            else
                                            {
                                                if (!string.IsNullOrEmpty(itemprod.produit.nomchimique))
                                                {

                                                    mylibelle = mylibelle == "" ? itemprod.produit.nomchimique :
                                                    mylibelle + ";" + itemprod.produit.nomchimique;

                                                }
                                            }

                                        }
                                        // casnumero comes only from the row's echantillon; rows
                                        // without an echantillon get an empty string.
                                        foreach (var item in myliste)
                                        {
                                           
                                            context.fichetechniqueessaidets.Add(new fichetechniqueessaidet
                                            {
                                                fichetechniqueessaiid = this.Myfiche.fichetechniqueessaiid,
                                             
                                                libelleproduit = item.designation,
                                                libellefonction = item.libellefonction,
                                                nomchimique = item.nomchimique,
                                                pourcentage = item.pourcentage,
                                                casnumero = item.echantillon != null ? item.echantillon.casnumero : "",
                                                ordre = j
                                            });
                                            j++;
                                        }
                                        // SaveChanges inserts all new rows inside the open
                                        // transaction, and the commit that follows makes them
                                        // permanent.
                                        context.SaveChanges();
                                        context.Database.CommitTransaction();
                                        // The composition text is shown only after a successful
                                        // commit. It is not written to the sheet here; saveall
                                        // stores it later from this text box as inciname.
                                        txtComposition.Text = mylibelle;

                                    }
                                    catch (Exception)
                                    {
                                        context.Database.RollbackTransaction();
                                    }

                                    // Reloaded sorted by pourcentage descending instead of by
                                    // ordre. For rows just created the two orders match, because
                                    // ordre was assigned in that sequence.
                                    Listedets = context.fichetechniqueessaidets.AsNoTracking()
                                        .Where(x => x.fichetechniqueessaiid == this.Myfiche.fichetechniqueessaiid)
                                        .OrderByDescending(x => x.pourcentage)
                                        .ToList();

                                }

                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #region Properties
        /// <summary>
        /// Component rows of Myfiche. The getter loads them through remplir_det on the first read
        /// when a sheet exists and swallows any error, so it can still return null. The setter
        /// raises PropertyChanged only when a different list instance is assigned.
        /// </summary>
        public List<fichetechniqueessaidet> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null && this.Myfiche != null)
                    {
                        remplir_det();

                    }
                }
                catch (Exception)
                {


                }
                return _Listedets;
            }
            set
            {
                if (_Listedets != value)
                {
                    _Listedets = value;
                    RaisePropertyChanged("Listedets");
                }
            }
        }
        #endregion

        /// <summary>
        /// Replaces Listedets with the sheet's rows read fresh from the database and sorted by
        /// ordre, or with an empty list when there is no sheet. It runs after each add, delete and
        /// reset so the list matches what was saved; on an error the previous list stays in place.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                if (this.Myfiche != null)
                {
                    Listedets = mycontext.fichetechniqueessaidets.AsNoTracking()
                        .Where(x => x.fichetechniqueessaiid == this.Myfiche.fichetechniqueessaiid)
                       .OrderBy(x => x.ordre).ToList();
                }
                else
                {
                    Listedets = new List<fichetechniqueessaidet>();
                }
            }
            catch (Exception)
            {

            }
        }

        #region Actions
        /// <summary>
        /// Copies the header controls and both small grids into the detached Myfiche and writes the
        /// whole row through a fresh context. It requires the grids to hold the lists built by the
        /// constructor or saveinit: ph at index 0 and viscosity at 1, and the three stability tests
        /// at 0 to 2. Errors are shown in a message box and not rethrown, so callers carry on after
        /// a failed save.
        /// </summary>
        private void saveall()
        {

            try
            {
                using (var context = new departmentContext())
                {
                    if (this.Myfiche != null)
                    {
                        // DisplayText is used, so the stored values are the texts the editors
                        // show.
                        this.Myfiche.libelle = txtNomProduit.DisplayText.ToString();
                        this.Myfiche.natureproduit = txtNatureProduit.DisplayText.ToString();
                        this.Myfiche.datedeveloppement = DateDev.DateTime;
                        this.Myfiche.dateenvoi = DateEnv.DateTime;

                        List<analyseph_ch> mylist = (List<analyseph_ch>)gridControlanalyse.ItemsSource;
                        this.Myfiche.ph = mylist[0].Analyseph2;
                        this.Myfiche.viscosite = mylist[1].Analyseph2;
                        this.Myfiche.couleurlibelle = txtCouleurs.DisplayText.ToString();
                        this.Myfiche.odeurlibelle = txtOdeurs.DisplayText.ToString();

                        List<teststable> mylist2 = (List<teststable>)gridControlstabilite.ItemsSource;
                        // Each stability result maps to a flag and a stored string: STABLE gives
                        // true, NON STABLE gives false, and any other value, including STABILITE
                        // EN COURS or an empty cell, gives false with STABILITE EN COURS.
                        if (mylist2[0].resultats == "STABLE")
                        {
                            this.Myfiche.centrifugeuse = true;
                            this.Myfiche.resultat1 = "STABLE";
                        }
                        else if (mylist2[0].resultats == "NON STABLE")
                        {
                            this.Myfiche.centrifugeuse = false;
                            this.Myfiche.resultat1 = "NON STABLE";
                        }
                        else
                        {
                            this.Myfiche.centrifugeuse = false;
                            this.Myfiche.resultat1 = "STABILITE EN COURS";
                        }


                        // Same mapping for the oven test at index 1.
                        if (mylist2[1].resultats == "STABLE")
                        {
                            this.Myfiche.etuve = true;
                            this.Myfiche.resultat2 = "STABLE";
                        }
                        else if (mylist2[1].resultats == "NON STABLE")
                        {
                            this.Myfiche.etuve = false;
                            this.Myfiche.resultat2 = "NON STABLE";
                        }
                        else
                        {
                            this.Myfiche.etuve = false;
                            this.Myfiche.resultat2 = "STABILITE EN COURS";
                        }

                        // Same mapping for the ambient temperature test at index 2.
                        if (mylist2[2].resultats == "STABLE")
                        {
                            this.Myfiche.temperatureambiante = true;
                            this.Myfiche.resultat3 = "STABLE";
                        }
                        else if (mylist2[2].resultats == "NON STABLE")
                        {
                            this.Myfiche.temperatureambiante = false;
                            this.Myfiche.resultat3 = "NON STABLE";
                        }
                        else
                        {
                            this.Myfiche.temperatureambiante = false;
                            this.Myfiche.resultat3 = "STABILITE EN COURS";
                        }


                        this.Myfiche.nomenclatureessaiid = nomeclotureessaiid;
                        this.Myfiche.observation = txtobservation.Text;
                        // The composition text box becomes inciname, which stores a composition
                        // built by saveinit or the constructor fallback, along with any manual
                        // edits.
                        this.Myfiche.inciname = txtComposition.Text;

                     

                        // Attach plus Modified makes SaveChanges update every mapped column of the
                        // sheet from the values Myfiche holds now, including columns this method
                        // did not set.
                        context.fichetechniqueessais.Attach(Myfiche);
                        context.Entry(Myfiche).State = EntityState.Modified;
                        context.SaveChanges();

                    }
                }

                // Printing is enabled even when there was no sheet to save.
                btprint1.IsEnabled = true;
                

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        #endregion

        /// <summary>
        /// Print handler. It saves first so the report reads what is on screen, then collects the
        /// sheet, its component rows, the project, the company and several strings into a
        /// MyMasterObjectSource and passes it to mycalcul.ShowReport under the name
        /// fichetechniqueessai. Nothing is shown when no sheet is found for nomeclotureessaiid.
        /// </summary>
        private void imprimer(object sender, RoutedEventArgs e)
        {
            try
            {
                saveall();
                MyMasterObjectSource mod = new MyMasterObjectSource();
                ObservableCollection<fichetechniqueessai> objs = new ObservableCollection<fichetechniqueessai>();
                // Read through the shared context with AsNoTracking, so it returns the row saveall
                // just wrote through another context and not an older cached copy.
                var obj = fichetechniqueessai.GetfichetechniqueessaiInfo(mycontext.fichetechniqueessais.AsNoTracking()
                    .Where(x => x.nomenclatureessaiid == this.nomeclotureessaiid)).FirstOrDefault();
                if (obj != null)
                {
                    objs.Add(obj);
                    mod.fichetechniqueessais = objs;

                    ObservableCollection<fichetechniqueessaidet> dets = new ObservableCollection<fichetechniqueessaidet>();
                    // Component rows are sorted by their id here, not by ordre as in the grid.
                    var ListeArtchRangeDet = mycontext.fichetechniqueessaidets.AsNoTracking()
                        .Where(x => x.fichetechniqueessaiid == this.Myfiche.fichetechniqueessaiid)
                        .OrderBy(x => x.fichetechniqueessaidetid).ToList();
                    dets.AddRange(ListeArtchRangeDet);

                    // The project's client name goes in paramstring and the nomenclature code in
                    // paramstring3.
                    mod.paramstring = Myprojetdev.libelleclient;
                    mod.projetdevs = new ObservableCollection<projetdev> { Myprojetdev };
                    mod.fichetechniqueessaidets = dets;
                    mod.mysociete = mydbinit.mysociete;
                    mod.paramstring2 = txtINCI;
                    mod.paramstring3 = this.Entity.nomenclatureessaicode;
                    mycalcul.ShowReport(mod, "fichetechniqueessai");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Builds sheet data from the nomenclature in one transaction. With isreset true and an
        /// existing sheet, it deletes the sheet's component rows, refreshes the header's name,
        /// dates and composition, and recreates the rows numbered by descending pourcentage.
        /// Otherwise it inserts a new sheet with default values and creates its rows. Any error
        /// rolls back and is swallowed. After a reset the form is reloaded from the database, and
        /// in both cases Listedets is refreshed.
        /// </summary>
        private void saveinit(bool isreset = false)
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        // The delete, header update and re-insert run in one transaction, so a
                        // failure partway through leaves the previous rows in place.
                        context.Database.BeginTransaction();
                        if (isreset && this.Myfiche != null)
                        {
                            var ListArtchRangeDet = context.fichetechniqueessaidets
                                                .Where(x => x.fichetechniqueessaiid == this.Myfiche.fichetechniqueessaiid)
                                                .ToList();

                            if (ListArtchRangeDet != null)
                            {
                                // The deletion is saved before the new rows are added, still
                                // inside the open transaction.
                                context.fichetechniqueessaidets.RemoveRange(ListArtchRangeDet);
                                context.SaveChanges();

                                #region Detail Composant
                                // Same composition text as the constructor fallback: chemical
                                // names joined with semicolons, from the produit when present and
                                // otherwise from the echantillon.
                                var myliste = nomenclatureessaidet.GetfichesuivedetInfo(context.nomenclatureessaidets
                                .Where(x => x.nomenclatureessaiid == this.Entity.nomenclatureessaiid)).ToList().OrderByDescending(x => x.pourcentage);
                                if (myliste != null)
                                {
                                    string mylibelle = "";
                                    foreach (var itemprod in myliste)
                                    {
                                        if (itemprod.produit == null)
                                        {
                                            if (!string.IsNullOrEmpty(itemprod.echantillon.nomchimique))
                                            {

                                                mylibelle = mylibelle == "" ? itemprod.echantillon.nomchimique :
                                                mylibelle + ";" + itemprod.echantillon.nomchimique;

                                            }
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(itemprod.produit.nomchimique))
                                            {

                                                mylibelle = mylibelle == "" ? itemprod.produit.nomchimique :
                                                mylibelle + ";" + itemprod.produit.nomchimique;

                                            }
                                        }

                                    }
                                    // Tracked copy of the sheet. Only the name, the two dates and
                                    // the composition are refreshed, so ph, viscosity, colour,
                                    // smell, observation and stability results keep their stored
                                    // values.
                                    var myobj = context.fichetechniqueessais.FirstOrDefault(x => x.fichetechniqueessaiid == this.Myfiche.fichetechniqueessaiid);
                                    if (myobj != null)
                                    {
                                        myobj.libelle = this.Myprojetdev.descriptionproduit;
                                        myobj.dateenvoi = Entity.dateenvoi;
                                        myobj.datedeveloppement = Entity.dateoperation;
                                        myobj.inciname = mylibelle;
                                        context.fichetechniqueessais.Attach(myobj);
                                        context.Entry(myobj).State = EntityState.Modified;
                                        context.SaveChanges();
                                        // Myfiche now points at this tracked instance; after the
                                        // commit it is replaced by a fresh no-tracking read.
                                        this.Myfiche = myobj;
                                    }
                                    // Rows are numbered 1, 2, 3 and so on in descending
                                    // pourcentage, with casnumero taken from the echantillon when
                                    // there is one.
                                    var j = 1;
                                    foreach (var item in myliste)
                                    {
                                        context.fichetechniqueessaidets.Add(new fichetechniqueessaidet
                                        {
                                            fichetechniqueessaiid = this.Myfiche.fichetechniqueessaiid,
                                          
                                            libelleproduit = item.designation,
                                            libellefonction = item.libellefonction,
                                            nomchimique = item.nomchimique,
                                            pourcentage = item.pourcentage,
                                            casnumero = item.echantillon != null ? item.echantillon.casnumero : "",
                                            ordre = j
                                        });
                                        j++;
                                    }
                                   
                                  

                                    context.SaveChanges();
                                }
                                #endregion

                            }
                        }
                        else
                        {

                            #region Detail Composant
                            // Path for a new sheet, also taken when a reset is asked for but no
                            // sheet exists yet.
                            var myliste = nomenclatureessaidet.GetfichesuivedetInfo(context.nomenclatureessaidets
                               .Where(x => x.nomenclatureessaiid == this.Entity.nomenclatureessaiid)).ToList().OrderByDescending(x => x.pourcentage);
                            if (myliste != null)
                            {
                                string mylibelle = "";
                                foreach (var itemprod in myliste)
                                {
                                    if (itemprod.produit == null)
                                    {
                                        if (!string.IsNullOrEmpty(itemprod.echantillon.nomchimique))
                                        {

                                            mylibelle = mylibelle == "" ? itemprod.echantillon.nomchimique :
                                            mylibelle + ";" + itemprod.echantillon.nomchimique;

                                        }
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(itemprod.produit.nomchimique))
                                        {

                                            mylibelle = mylibelle == "" ? itemprod.produit.nomchimique :
                                            mylibelle + ";" + itemprod.produit.nomchimique;

                                        }
                                    }

                                }
                                // Defaults for a new sheet: all three stability tests STABLE with
                                // their flags true, ph copied from the nomenclature, and
                                // viscosity, colour and smell left empty.
                                var myobj = context.fichetechniqueessais.Add(new fichetechniqueessai
                                {
                                    libelle = this.Myprojetdev.descriptionproduit,
                                    datecreation = DateTime.Now,
                                    datedeveloppement = Entity.dateoperation,
                                    dateenvoi = Entity.dateenvoi,
                                    ph = Entity.ph,
                                    viscosite = "",
                                    couleurlibelle = "",
                                    odeurlibelle = "",
                                    centrifugeuse = true,
                                    resultat1 = "STABLE",
                                    etuve = true,
                                    resultat2 = "STABLE",
                                    temperatureambiante = true,
                                    resultat3 = "STABLE",
                                    nomenclatureessaiid = Entity.nomenclatureessaiid,
                                    inciname = mylibelle
                                });
                                // Saved first so the new sheet has its id before the rows that
                                // reference it are added.
                                context.SaveChanges();

                                if (myobj != null)
                                {
                                    // myobj is the entry returned by Add, and its Entity is the
                                    // inserted sheet, which becomes Myfiche.
                                    this.Myfiche = myobj.Entity;
                                    // Rows created on this path store nomenclatureessaidetid
                                    // instead of ordre and casnumero, unlike the reset and
                                    // constructor paths, which number the rows and copy casnumero.
                                    foreach (var item in myliste)
                                    {
                                        context.fichetechniqueessaidets.Add(new fichetechniqueessaidet
                                        {
                                            fichetechniqueessaiid = this.Myfiche.fichetechniqueessaiid,
                                            nomenclatureessaidetid = item.nomenclatureessaidetid,
                                            libelleproduit = item.designation,
                                            libellefonction = item.libellefonction,
                                            nomchimique = item.nomchimique,
                                            pourcentage = item.pourcentage
                                        });

                                    }


                                    context.SaveChanges();

                                }

                            }
                            #endregion
                        }

                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // Rollback undoes every change made since BeginTransaction, and the error
                        // is not reported.
                        context.Database.RollbackTransaction();
                    }

                }
                // Printing is enabled whether or not the transaction committed.
                btprint1.IsEnabled = true;
                // After a reset the sheet is read again detached, and the project fields, header
                // fields and both grids are rebuilt the same way as in the constructor, which
                // replaces any unsaved values on screen.
                if (isreset && this.Myfiche != null)
                {
                    this.Myfiche = mycontext.fichetechniqueessais.AsNoTracking()
                     .Where(x => x.nomenclatureessaiid == this.Entity.nomenclatureessaiid).FirstOrDefault();

                    List<teststable> teststables = new List<teststable>();
                    Myprojetdev = projetdev.GetprojetdevInfo(mycontext.projetdevs.AsNoTracking().Where(x => x.projetdevid == (long)this.Entity.projetdevid)).ToList().FirstOrDefault();
                    txtclt.Text = Myprojetdev.libelleclient;
                    txtNomProduit.EditValue = Myprojetdev.descriptionproduit;
                    DateDev.EditValue = this.Entity.dateoperation.Date;
                    DateEnv.EditValue = this.Entity.dateenvoi;
                    nomeclotureessaiid = this.Entity.nomenclatureessaiid;
                    txtNumFormule.Text = this.Entity.nomenclatureessaicode;
                    
                        btprint1.IsEnabled = true;
                        txtNatureProduit.EditValue = Myfiche.natureproduit;
                        txtCouleurs.EditValue = Myfiche.couleurlibelle;
                        txtOdeurs.EditValue = Myfiche.odeurlibelle;
                        txtNumFormule.Text = this.Entity.nomenclatureessaicode;
                        txtobservation.Text = Myfiche.observation;
                        txtComposition.Text = Myfiche.inciname;
                        if (this.Entity.clientid != null)
                        {
                            var MyCLt = mycontext.clients.Where(x => x.clientid == this.Entity.clientid).FirstOrDefault();

                            txtclt.Text = MyCLt.nom.ToString();
                        }

                    // Empty stored results are shown as STABLE, as in the constructor.
                    string res1 = (!String.IsNullOrEmpty(Myfiche.resultat1)) ? Myfiche.resultat1 : "STABLE";
                    string res2 = (!String.IsNullOrEmpty(Myfiche.resultat2)) ? Myfiche.resultat2 : "STABLE";
                    string res3 = (!String.IsNullOrEmpty(Myfiche.resultat3)) ? Myfiche.resultat3 : "STABLE";

                    teststables.Add(new teststable { Test = "CENTRIFUGEUSE", resultats = res1 });
                    teststables.Add(new teststable { Test = "ETUVE T°/45°C/ HUMIDITE :50%", resultats = res2 });
                    teststables.Add(new teststable { Test = "TEMPURATURE AMBIANTE", resultats = res3 });
                    // The stability rows keep the order centrifuge, oven, ambient temperature that
                    // saveall reads by index.
                    gridControlstabilite.ItemsSource = teststables;


                    List<analyseph_ch> LISTE1 = new List<analyseph_ch>();
                    LISTE1.Add(new analyseph_ch { Analyseph1 = "ph", Analyseph2 = Myfiche.ph });
                    LISTE1.Add(new analyseph_ch { Analyseph1 = "Viscosité (RPM 50%,T21°C,SP 05)CP", Analyseph2 = Myfiche.viscosite });

                    // ph at index 0 and viscosity at 1, matching saveall.
                    gridControlanalyse.ItemsSource = LISTE1;

                }
                
                
                // Refreshes Listedets on both paths; for a new sheet this loads the rows just
                // inserted.
                remplir_det();

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Save button: stores the form through saveall, then shows a confirmation and enables
        /// printing.
        /// </summary>
        private void enregistrer(object sender, RoutedEventArgs e)
        {
            try
            {
                saveall();
                DXMessageBox.Show("Enregistrement effectué");
                btprint1.IsEnabled = true;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        private List<produit> _LookUpproduits;
        /// <summary>
        /// Products offered for selection, limited to typeproduitid 1 or 5, loaded once through the
        /// shared context and then cached. On a load error the getter returns null and leaves the
        /// cache empty, so the next read tries again; the setter raises PropertyChanged.
        /// </summary>
        public List<produit> LookUpproduits
        {
            get
            {
                try
                {
                    if (_LookUpproduits == null)
                    {
                        _LookUpproduits = produit.GetProduitInfo3(mycontext.produits.AsNoTracking()
                         .Where(x => x.typeproduitid == 1 || x.typeproduitid == 5)).ToList();
                    }

                }
                catch (Exception)
                {

                    return null;
                }

                return _LookUpproduits;
            }
            set { _LookUpproduits = value; RaisePropertyChanged("LookUpproduits"); }
        }

        private List<echantillon> _LookUpechantillons;
        /// <summary>
        /// All echantillons, loaded once through the shared context and cached. A load error
        /// returns null and the next read retries.
        /// </summary>
        public List<echantillon> LookUpechantillons
        {
            get
            {
                try
                {
                    if (_LookUpechantillons == null)
                    {
                        _LookUpechantillons = echantillon.GetProduitInfo(mycontext.echantillons.AsNoTracking()).ToList();
                    }

                }
                catch (Exception)
                {

                    return null;
                }

                return _LookUpechantillons;
            }
            set { _LookUpechantillons = value; RaisePropertyChanged("LookUpechantillons"); }
        }
        private bool isvalide = false;

        private long? myEchantillonid;
        /// <summary>
        /// Id of the selected echantillon. Setting the same value does nothing. A new id raises
        /// PropertyChanged and looks up SelectedEchantillon in LookUpechantillons, and null clears
        /// it, so btadd_Click can read the chosen echantillon's details.
        /// </summary>
        public long? MyEchantillonid
        {
            get { return myEchantillonid; }
            set
            {
                if (myEchantillonid != value)
                {
                    myEchantillonid = value;
                }
                else
                {
                    return;
                }

                RaisePropertyChanged("MyEchantillonid");
                if (value != null)
                    SelectedEchantillon = this.LookUpechantillons.Where(x => x.echantillonid == (long)value).FirstOrDefault();
                else
                    SelectedEchantillon = null;
            }
        }

        private long? myProductid;
        /// <summary>
        /// Id of the selected product, handled like MyEchantillonid: a new id raises
        /// PropertyChanged and looks up SelectedProduct in LookUpproduits, and null clears it.
        /// </summary>
        public long? MyProductid
        {
            get { return myProductid; }
            set
            {
                if (myProductid != value)
                {
                    myProductid = value;
                }
                else
                {
                    return;
                }

                RaisePropertyChanged("MyProductid");
                if (value != null)
                    SelectedProduct = this.LookUpproduits.Where(x => x.produitid == (long)value).FirstOrDefault();
                else
                    SelectedProduct = null;
            }
        }
         
        /// <summary>
        /// Set only by the id setters above; btadd_Click reads the name, function and chemical name
        /// from whichever one matches the active mode.
        /// </summary>
        private produit SelectedProduct { get; set; }
        private echantillon SelectedEchantillon { get; set; }


        /// <summary>
        /// Adds one component row to the sheet. It checks the chosen component and its percentage
        /// against the current rows, inserts the row through a fresh context, then clears the
        /// inputs and reloads Listedets.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 0 or no selection (-1) means product mode, and any higher index means
                // echantillon mode; ComboBoxEdit_SelectedIndexChanged uses the same split to
                // choose which lookup to show.
                var istype = (combotype.SelectedIndex <= 0) ? true : false;
                if (istype == true)
                {
                    if (this.MyProductid == null)
                    {
                        DXMessageBox.Show("Attention", "Veuillez choisir Produit");
                        return;
                    }
                }
                else if (istype == false)
                {
                    if (this.MyEchantillonid == null)
                    {
                        DXMessageBox.Show("Attention", "Veuillez choisir Echantillon");
                        return;
                    }
                }

                decimal MyNum = txtpourcentage.Value;

                // Negative percentages are refused; zero is accepted.
                if (txtpourcentage.Value < 0)
                {
                    DXMessageBox.Show("Erreur", "Pourcentage non Valide");
                    return;
                }

                // The texts stay empty when the selected entity could not be found in its lookup
                // list.
                var libprod = "";
                var libfonct = "";
                var nomchimique = "";
                if (istype)
                {
                    if (MyProductid != null)
                    {
                        if (SelectedProduct != null)
                        {
                            libprod = SelectedProduct.produitlibelle;
                            libfonct = SelectedProduct.fonction;
                            nomchimique = SelectedProduct.nomchimique;
                        }


                    }
                }
                else
                {
                    if (MyEchantillonid != null)
                    {
                        if (SelectedEchantillon != null)
                        {
                            libprod = SelectedEchantillon.libelle;
                            libfonct = SelectedEchantillon.caracteristique;
                            nomchimique = SelectedEchantillon.nomchimique;
                        }
                    }
                }
                // The total may reach 100 but not exceed it: with existing rows at 40 and 35 (75),
                // adding 25 gives 100 and is accepted, while 26 gives 101 and is refused. The sum
                // uses the in-memory list as of the last reload.
                if (Listedets != null)
                {
                    var sommepourcentage = Listedets.Sum(x => x.pourcentage);
                    if ((sommepourcentage + MyNum) > 100)
                    {
                        DXMessageBox.Show("Pourcentage non valide");
                        return;

                    }
                    // The duplicate check compares libelleproduit exactly, case included, unlike
                    // the case-insensitive check in TableViewpourcentage_ValidateCell.
                    var itemex = Listedets.Where(x => x.libelleproduit == libprod).FirstOrDefault();
                    if (itemex != null)
                    {
                        DXMessageBox.Show("Composant Existe déja");
                        return;
                    }
                }
                // Listedets comes from remplir_det sorted by ordre, so the last row usually has
                // the highest ordre; rows numbered 1, 2 and 4 give the new row 5, and with no rows
                // it starts at 1. An ordre edited in the grid does not re-sort the list until the
                // next reload.
                fichetechniqueessaidet itemlast = Listedets.LastOrDefault();
                int order = 1;

                if (itemlast != null)
                {
                    order = itemlast.ordre + 1;
                }
                // The insert uses its own context, and the new row appears in the grid only
                // through the remplir_det reload below.
                using (var context = new departmentContext())
                {
                    context.fichetechniqueessaidets.Add(new fichetechniqueessaidet
                    {
                        fichetechniqueessaiid = this.Myfiche.fichetechniqueessaiid,
                        libelleproduit = libprod,
                        libellefonction = libfonct,
                        pourcentage = MyNum,
                        nomchimique = nomchimique,
                        ordre = order
                    }); ;
                    context.SaveChanges();
                }
                // Clearing the ids through their setters also clears SelectedProduct and
                // SelectedEchantillon.
                MyProductid = null;
                MyEchantillonid = null;
                txtpourcentage.Value = 0;
                remplir_det();


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Deletes the grid's current row after a Yes/No confirmation. The row is looked up by id
        /// in a fresh context, and a row already missing from the database is skipped without a
        /// message. The remaining rows keep their ordre values.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var MyCurrentItem = gridControlpourcentage.CurrentItem as fichetechniqueessaidet;
                if (MyCurrentItem == null) return;
                var mymsg = DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo);
                if (mymsg == MessageBoxResult.No) return;

                using (var context = new departmentContext())
                {
                    var ItemFinal = context.fichetechniqueessaidets
                             .Where(x => x.fichetechniqueessaidetid == MyCurrentItem.fichetechniqueessaidetid)
                             .FirstOrDefault();
                    if (ItemFinal != null)
                    {
                        context.fichetechniqueessaidets.Remove(ItemFinal);
                        context.SaveChanges();
                    }
                }

                remplir_det();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Checks each edited cell of the component grid and, when it is valid, writes that one
        /// field straight to the database in its own transaction, then copies it into the row
        /// object. The column's FieldName selects the rule: the product name must be non-empty and
        /// unique within the sheet, the percentage a decimal of at least 0 that keeps the sheet
        /// total at or below 100, ordre an integer above 0, and function, CAS number and chemical
        /// name any non-null text. Database errors are rolled back and not reported.
        /// </summary>
        private void TableViewpourcentage_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                var isnumeric = false;
                try
                {
                    var item = (fichetechniqueessaidet)e.Row;
                    if (e.Column.FieldName == "libelleproduit")
                    {

                        if (e.Value != null)
                        {
                            isnumeric = !string.IsNullOrEmpty(e.Value.ToString());
                            var reftext = e.Value.ToString();
                            if (isnumeric && e.Value.ToString().Length > 0)
                            {
                                // Case-insensitive comparison with the sheet's other rows in
                                // Listedets, leaving out the row being edited; renaming a row to
                                // "abc" is refused when another row holds "ABC".
                                var itemex = Listedets.Where(x => x.libelleproduit.ToLower() == reftext.ToLower()
                                            && x.fichetechniqueessaiid == this.Myfiche.fichetechniqueessaiid
                                            && x.fichetechniqueessaidetid != item.fichetechniqueessaidetid).FirstOrDefault();
                                if (itemex != null)
                                {
                                    e.ErrorContent = "Libelle existe déja";
                                    e.IsValid = false;
                                    DXMessageBox.Show("Libelle existe déja");
                                    return;
                                }
                            }

                            // A null value is refused in the else branch below; here an empty
                            // string is refused.
                            e.IsValid = isnumeric && e.Value.ToString().Length > 0;
                            if (!e.IsValid) return;
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    // The row is read again in this context, so only
                                    // libelleproduit changes and its other columns keep their
                                    // stored values.
                                    var myobj = context.fichetechniqueessaidets.Where(x => x.fichetechniqueessaidetid == item.fichetechniqueessaidetid).FirstOrDefault();
                                    if (myobj != null)
                                    {
                                        context.Database.BeginTransaction();
                                        myobj.libelleproduit = reftext;
                                        context.fichetechniqueessaidets.Attach(myobj);
                                        context.Entry(myobj).State = EntityState.Modified;
                                        context.SaveChanges();
                                        context.Database.CommitTransaction();
                                        // The row object is updated only after a successful
                                        // commit, so a failed write leaves it with its old value.
                                        item.libelleproduit = reftext;

                                    }

                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();


                                }

                            }


                        }
                        else
                        {
                            e.IsValid = false;

                        }
                    }
                    else if (e.Column.FieldName == "pourcentage")
                    {

                        if (e.Value != null)
                        {
                            decimal result;
                            // The value must parse as a decimal of at least 0; a negative value or
                            // text such as "abc" marks the cell invalid before any database
                            // access.
                            isnumeric = Decimal.TryParse(e.Value.ToString(), out result);
                            e.IsValid = isnumeric && result >= 0;
                            if (!e.IsValid) return;
                            var newpourcentage = Convert.ToDecimal(e.Value);
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    // The sum of the sheet's other rows read from the database,
                                    // plus the new value, must not exceed 100: with other rows at
                                    // 45 and 40, values up to 15 are accepted and 16 is refused.
                                    if ((context.fichetechniqueessaidets.Where(x => x.fichetechniqueessaiid ==
                                    this.Myfiche.fichetechniqueessaiid
                                    && x.fichetechniqueessaidetid != item.fichetechniqueessaidetid).ToList().Sum(x => x.pourcentage) + newpourcentage) > 100)
                                    {
                                        e.ErrorContent = "Pourcentage non valide";
                                        e.IsValid = false;
                                        DXMessageBox.Show("Pourcentage non valide");
                                        return;


                                    }
                                    var myobj = context.fichetechniqueessaidets.Where(x => x.fichetechniqueessaidetid == item.fichetechniqueessaidetid).FirstOrDefault();
                                    if (myobj != null)
                                    {
                                        context.Database.BeginTransaction();
                                        myobj.pourcentage = newpourcentage;
                                        context.fichetechniqueessaidets.Attach(myobj);
                                        context.Entry(myobj).State = EntityState.Modified;
                                        context.SaveChanges();
                                        context.Database.CommitTransaction();
                                        // The row object gets the new percentage only after the
                                        // commit succeeds.
                                        item.pourcentage = newpourcentage;

                                    }

                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();


                                }

                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                    }
                    else if (e.Column.FieldName == "ordre")
                    {

                        if (e.Value != null)
                        {
                            Int32 result;
                            isnumeric = Int32.TryParse(e.Value.ToString(), out result);
                            // Only positive integers are accepted. Duplicate ordre values are
                            // allowed, and other rows are not renumbered.
                            e.IsValid = isnumeric && result > 0;
                            if (!e.IsValid) return;
                            var neworder = Convert.ToInt32(e.Value);

                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    var myobj = context.fichetechniqueessaidets.Where(x => x.fichetechniqueessaidetid == item.fichetechniqueessaidetid).FirstOrDefault();
                                    if (myobj != null)
                                    {
                                        context.Database.BeginTransaction();
                                        // Only ordre is changed on the freshly read row, in its
                                        // own transaction.
                                        myobj.ordre = neworder;
                                        context.fichetechniqueessaidets.Attach(myobj);
                                        context.Entry(myobj).State = EntityState.Modified;
                                        context.SaveChanges();
                                        context.Database.CommitTransaction();
                                        item.ordre = neworder;

                                    }

                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();


                                }

                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                    }
                    else if (e.Column.FieldName == "libellefonction")
                    {

                        if (e.Value != null)
                        {

                            isnumeric = !string.IsNullOrEmpty(e.Value.ToString());
                            // Any non-null value is stored, and an empty string is stored as "".
                            var newText = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    var myobj = context.fichetechniqueessaidets.Where(x => x.fichetechniqueessaidetid == item.fichetechniqueessaidetid).FirstOrDefault();
                                    if (myobj != null)
                                    {
                                        context.Database.BeginTransaction();
                                        myobj.libellefonction = newText;
                                        context.fichetechniqueessaidets.Attach(myobj);
                                        context.Entry(myobj).State = EntityState.Modified;
                                        context.SaveChanges();
                                        context.Database.CommitTransaction();
                                        item.libellefonction = newText;

                                    }

                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();


                                }

                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                    }
                    else if (e.Column.FieldName == "casnumero")
                    {

                        if (e.Value != null)
                        {

                            isnumeric = !string.IsNullOrEmpty(e.Value.ToString());
                            // CAS number follows the same rule as the function text: any non-null
                            // value is written, empty as "".
                            var newText = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                   

                                    var myobj = context.fichetechniqueessaidets.Where(x => x.fichetechniqueessaidetid == item.fichetechniqueessaidetid).FirstOrDefault();
                                    if (myobj != null)
                                    {
                                        context.Database.BeginTransaction();
                                        myobj.casnumero = newText;
                                        context.fichetechniqueessaidets.Attach(myobj);
                                        context.Entry(myobj).State = EntityState.Modified;
                                        context.SaveChanges();
                                        context.Database.CommitTransaction();
                                        item.casnumero = newText;

                                    }

                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();


                                }

                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                    }
                    else if (e.Column.FieldName == "nomchimique")
                    {

                        if (e.Value != null)
                        {

                            isnumeric = !string.IsNullOrEmpty(e.Value.ToString());
                            // Chemical name follows the same rule: any non-null value is written,
                            // empty as "".
                            var newText = string.IsNullOrEmpty(e.Value.ToString()) ? "" : e.Value.ToString();
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    var myobj = context.fichetechniqueessaidets.Where(x => x.fichetechniqueessaidetid == item.fichetechniqueessaidetid).FirstOrDefault();
                                    if (myobj != null)
                                    {
                                        context.Database.BeginTransaction();
                                        myobj.nomchimique = newText;
                                        context.fichetechniqueessaidets.Attach(myobj);
                                        context.Entry(myobj).State = EntityState.Modified;
                                        context.SaveChanges();
                                        context.Database.CommitTransaction();
                                        item.nomchimique = newText;

                                    }

                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();


                                }

                            }
                        }
                        else
                        {
                            e.IsValid = false;

                        }
                    }



                }
                catch (Exception)
                {


                }
            }

            catch (Exception)
            {



            }
        }

        /// <summary>
        /// Shows the product lookup for index 0 or no selection and the echantillon lookup for any
        /// higher index, the same split btadd_Click uses to decide which id it requires.
        /// </summary>
        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var myval = (combotype.SelectedIndex > 0) ? 1 : 0;
                lblookprod.Visibility = (myval > 0) ? Visibility.Collapsed : Visibility.Visible;
                lblookechantillon.Visibility = (myval > 0) ? Visibility.Visible : Visibility.Collapsed;



            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Saves the form, then opens the email window for the current sheet through
        /// mydbinit.Showwindow; errors here are swallowed.
        /// </summary>
        private void btsendemail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               saveall();
                   
                mydbinit.Showwindow(new fichetechniqueemailView(this.Myfiche) { Title = "Envoi-Email Fiche Technique"});
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// After confirmation, rebuilds the sheet header and every component row from the
        /// nomenclature through saveinit(true), which discards rows added or edited by hand. ph,
        /// viscosity, colour, smell, observation and stability results keep their stored values,
        /// and the form is reloaded from the database.
        /// </summary>
        private void btreset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mymsg = DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour tous les données ?", MessageBoxButton.YesNo);
                if (mymsg == MessageBoxResult.No)
                    return;
                saveinit(true);
             
            }
            catch (Exception)
            {
                
            }
        }
    }

}
