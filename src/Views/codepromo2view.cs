/*
 * Window that edits or creates one codepromo row: its label, type, discount, active flag, dates
 * and four ;-separated lists of selected familles, sousfamilles, groupes and sites. The
 * constructor fills the type combo with two fixed choices. When given a positive id, it reads that
 * row through the lazily created mycontext and splits each stored list into the matching Selected
 * list that the bindings show. The collection properties query mycontext again on every read to
 * supply the choices. bvalider_Click joins the four Selected lists back into strings and saves
 * through its own departmentContext, updating the row when Mypromoid is positive and inserting one
 * otherwise; the window closes once the save succeeds.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views;

public partial class codepromo2View : Window, INotifyPropertyChanged
{
    private departmentContext _context;

    /// <summary>
    /// Created on first read and then reused by the constructor's load and by every collection
    /// getter; the save in bvalider_Click does not use it.
    /// </summary>
    protected departmentContext mycontext
    {
        get { return _context ?? (_context = new departmentContext()); }
        set
        {
            _context = value;
            OnPropertyChanged("mycontext");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public int Mypromoid { get; set; }
    /// <summary>
    /// These lists hold the stored codes as objects, so the save writes whatever each element's
    /// ToString returns.
    /// </summary>
    List<object> selectedfamilles = new List<object>();
    List<object> selectedgroupes = new List<object>();
    List<object> selectedsousfamilles = new List<object>();
    private ObservableCollection<sousfamille> _sousfamilles = new ObservableCollection<sousfamille>();
    private ObservableCollection<famille> _familles = new ObservableCollection<famille>();
    private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();

    /// <summary>
    /// A codepromoid of zero or below opens an empty form that inserts a new row on save. Any
    /// exception in here is caught and discarded, so the window still opens with whatever was set
    /// before the failure.
    /// </summary>
    public codepromo2View(int codepromoid)
    {
        try
        {
            InitializeComponent();
            DataContext = this;
            Mypromoid = codepromoid;
            Listetypes = new List<typeprod>()
            {
                new typeprod { typeprodid = 0, libelle = "Unique" },
                new typeprod { typeprodid = 1, libelle = "Variable" }
            };
            // Zero selects the "Unique" entry until a loaded row sets another type.
            Mytypebid = 0;
            mycombo.ItemsSource = Listetypes;
            mycombo.SelectedValue = Mytypebid;
            mycombo.SelectedValuePath = "typeprodid";
            mycombo.DisplayMemberPath = "libelle";
            if (Mypromoid > 0)
            {
                // The sousfamilles getter runs its own query on every read, so this assignment
                // mostly raises the change notification.
                sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                // CallerMemberName supplies the constructor's own name here, not a property name.
                OnPropertyChanged();
                // FirstOrDefault gives null when no row has this id; the next line then throws,
                // and the outer catch leaves the form with its defaults.
                var c = mycontext.codepromos.AsNoTracking().Where(x => x.codepromoid == Mypromoid).FirstOrDefault();
                // Stored lists keep a trailing or doubled ';', so empty pieces are skipped; for
                // example "A;B;" yields "A" and "B".
                foreach (var item in c.collectf.Split(';').ToList())
                    if (string.IsNullOrEmpty(item) == false)
                        Selectedfamilles.Add(item);
                foreach (var item in c.collectsf.Split(';').ToList())
                    if (string.IsNullOrEmpty(item) == false)
                        Selectedsousfamilles.Add(Convert.ToInt32(item));
                foreach (var item in c.collectgr.Split(';').ToList())
                    if (string.IsNullOrEmpty(item) == false)
                        Selectedgroupes.Add(item);
                foreach (var item in c.collectsite.Split(';').ToList())
                    if (string.IsNullOrEmpty(item) == false)
                        Selectedsites.Add(item);
                // Type, label, discount and active flag are set only after the four lists load, so
                // any failure while parsing leaves them at their defaults. The stored dates are
                // read back into datedebut and datefin along with them.
                Mytypebid = c.typeid;
                mylib.Text = c.libelle;
                Myremise = c.remiseduau;
                promoactif = c.promoactif;
                datedebut = c.datedebut;
                datefin = c.datefin;
                // SelectedValue is set again now that SelectedValuePath is in place and the stored
                // type is known.
                mycombo.SelectedValue = Mytypebid;
                // The auto-properties below raise no notification themselves, so bindings only see
                // the loaded values through these explicit calls.
                OnPropertyChanged("Mytypebid");
                OnPropertyChanged("Myremise");
                OnPropertyChanged("promoactif");
                OnPropertyChanged("datedebut");
                OnPropertyChanged("datefin");
            }
        }
        catch (Exception ce)
        {
        }

    }

    /// <summary>
    /// With no argument, the caller's member name becomes the property name that is raised.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Plain auto-properties like this one raise no change notification; the constructor raises it
    /// by hand after loading.
    /// </summary>
    public virtual DateTime? datedebut { get; set; }

    public virtual DateTime? datefin { get; set; }

    List<object> selectedsites = new List<object>();

    /// <summary>
    /// The setter raises a notification only when a different list instance is assigned; adding
    /// items to the current list raises nothing.
    /// </summary>
    public List<object> Selectedsites
    {
        get { return selectedsites; }
        set
        {
            if (selectedsites != value)
            {
                selectedsites = value;
                OnPropertyChanged("Selectedsites");
            }
        }
    }

    ObservableCollection<site> _sites;

    public ObservableCollection<site> sites
    {
        get
        {
            try
            {
                // A new no-tracking query runs on each read, replacing whatever the setter stored;
                // on failure the getter returns null.
                _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking());
                return _sites;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            _sites = value;
            OnPropertyChanged("sites");
        }
    }

    public virtual long Myfournisseurid { get; set; }
    fournisseur _SelectedFournisseur;

    public fournisseur SelectedFournisseur
    {
        get { return _SelectedFournisseur; }
        set
        {
            // Assigning the same instance again returns early without notifying.
            if (_SelectedFournisseur == value)
                return;
            _SelectedFournisseur = value;
            OnPropertyChanged("SelectedFournisseur");
        }
    }

    /// <summary>
    /// Gets or sets the familles.
    /// </summary>
    /// <value>The familles.</value>
    public List<object> Selectedfamilles
    {
        get { return selectedfamilles; }
        set
        {
            if (selectedfamilles != value)
            {
                selectedfamilles = value;
                OnPropertyChanged("Selectedfamilles");
            }
        }
    }

    /// <summary>
    /// Gets or sets the groupes.
    /// </summary>
    /// <value>The groupes.</value>
    public List<object> Selectedgroupes
    {
        get { return selectedgroupes; }
        set
        {
            if (selectedgroupes != value)
            {
                selectedgroupes = value;
                OnPropertyChanged("Selectedgroupes");
            }
        }
    }

    /// <summary>
    /// Gets or sets the sousfamilles.
    /// </summary>
    /// <value>The sousfamilles.</value>
    public List<object> Selectedsousfamilles
    {
        get { return selectedsousfamilles; }
        set
        {
            if (selectedsousfamilles != value)
            {
                selectedsousfamilles = value;
                OnPropertyChanged("Selectedsousfamilles");
            }
        }
    }

    public ObservableCollection<sousfamille> sousfamilles
    {
        get
        {
            try
            {
                // Unlike sites, this query is tracked, so the entities stay attached to mycontext.
                _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                return _sousfamilles;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            _sousfamilles = value;
            OnPropertyChanged("sousfamilles");
        }
    }

    /// <summary>
    /// Gets or sets the familles.
    /// </summary>
    /// <value>The familles.</value>
    public ObservableCollection<famille> familles
    {
        get
        {
            try
            {
                _familles = new ObservableCollection<famille>(mycontext.familles);
                return _familles;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            _familles = value;
            OnPropertyChanged("familles");
        }
    }

    public ObservableCollection<groupe> groupes
    {
        get
        {
            try
            {
                _groupes = new ObservableCollection<groupe>(mycontext.groupes);
                return _groupes;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            _groupes = value;
            OnPropertyChanged("groupes");
        }
    }
    private ObservableCollection<groupe> _groupes;

    public ObservableCollection<fournisseur> LookUpfournisseurs
    {
        get
        {
            try
            {
                // Each read builds a new collection from fournisseur.GetfournisseurInfo; the
                // getter does not return _LookUpfournisseurs.
                return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            _LookUpfournisseurs = value;
            OnPropertyChanged("LookUpfournisseurs");
        }
    }

    public int Mytypebid { get; set; }
    public List<typeprod> Listetypes { get; set; }
    public decimal Myremise { get; set; }
    public int Myagencebid { get; set; }
    public bool promoactif { get; set; }

    /// <summary>
    /// Checks the label, turns the four selections into ;-joined strings, then updates or inserts
    /// the row. Any exception, including one passed on from the update, is shown in a message box
    /// and the window stays open.
    /// </summary>
    private void bvalider_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // An empty label stops here, before any database work.
            if (string.IsNullOrEmpty(mylib.Text))
            {
                DXMessageBox.Show("Attention ,Libelle Vide !!");
                return;
            }

            var lestf = new List<string>();
            var lessf = new List<string>();
            var lesgr = new List<string>();
            var lessite = new List<string>();

            // These default to "", so a null or empty selection is saved as an empty string, which
            // the constructor's split then skips.
            string zfsfamilles = "";
            string zffamilles = "";
            string zfgroupes = "";
            string zfsites = "";
            if (Selectedsousfamilles != null)
            {
                foreach (var v in Selectedsousfamilles)
                    lessf.Add(v.ToString());
                if (lessf.Count > 0)
                {
                    // Aggregate without a seed throws on an empty sequence, hence the Count check;
                    // for example [3, 7] becomes "3;7".
                    zfsfamilles = lessf.Aggregate((a, x) => a + ";" + x);
                }
            }

            if (Selectedfamilles != null)
            {
                foreach (var v in Selectedfamilles)
                    lestf.Add(v.ToString());
                if (lestf.Count > 0)
                {
                    zffamilles = lestf.Aggregate((a, x) => a + ";" + x);
                }
            }

            if (Selectedgroupes != null)
            {
                foreach (var v in Selectedgroupes)
                    lesgr.Add(v.ToString());
                if (lesgr.Count > 0)
                {
                    zfgroupes = lesgr.Aggregate((a, x) => a + ";" + x);
                }
            }

            if (Selectedsites != null)
            {
                foreach (var v in Selectedsites)
                    lessite.Add(v.ToString());
                if (lessite.Count > 0)
                {
                    zfsites = lessite.Aggregate((a, x) => a + ";" + x);
                }
            }

            // A separate context, disposed at the end of the block, so the save does not share
            // tracked entities with mycontext.
            using (var db = new departmentContext())
            {
                // A positive id means the row came from the database and is updated; otherwise a
                // new row is inserted.
                if (Mypromoid > 0)
                {
                    try
                    {
                        // The update runs in an explicit transaction and is rolled back on any
                        // failure. That failure is passed on to the outer catch, which shows the
                        // message and keeps the window open.
                        db.Database.BeginTransaction();
                        // If the row has since disappeared, elem is null, the next assignment
                        // throws and the catch rolls back.
                        var elem = db.codepromos.Where(x => x.codepromoid == Mypromoid).FirstOrDefault();
                        elem.promoactif = promoactif;
                        elem.typeid = Mytypebid;
                        elem.remiseduau = Myremise;
                        elem.libelle = mylib.Text;
                        elem.datedebut = datedebut;
                        elem.datefin = datefin;
                        elem.collectsf = zfsfamilles;
                        elem.collectf = zffamilles;
                        elem.collectgr = zfgroupes;
                        elem.collectsite = zfsites;
                        db.codepromos.Attach(elem);
                        // Marking the entry Modified makes EF write every column of the row, not
                        // only the ones whose values changed.
                        db.Entry(elem).State = EntityState.Modified;
                        db.SaveChanges();
                        db.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                        throw;
                    }
                }
                else
                {
                    // The insert saves without an explicit transaction; SaveChanges alone decides
                    // whether it succeeds.
                    db.codepromos.Add(new codepromo
                    {
                        promoactif = promoactif,
                        typeid = Mytypebid,
                        remiseduau = Myremise,
                        libelle = mylib.Text,
                        datedebut = datedebut,
                        datefin = datefin,
                        collectsf = zfsfamilles,
                        collectf = zffamilles,
                        collectgr = zfgroupes,
                        collectsite = zfsites
                    });
                    db.SaveChanges();
                }
            }

            // Reached only when saving did not throw out of the using block.
            Close();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Closes without saving anything.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Enter moves keyboard focus to the next element, giving form-style field navigation.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Enter)
            {
                var focusedControl = Keyboard.FocusedElement as UIElement;
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                if (focusedControl != null)
                {
                    focusedControl.MoveFocus(request);
                }

                // Marking the key handled stops other handlers along the route from acting on this
                // Enter.
                e.Handled = true;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
    }

    private void Button_Click_2(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Also closes without saving.
    /// </summary>
    private void Button_Click_3(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
    }
}
