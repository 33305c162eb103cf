/*
 * Runs a WPF analysis screen that serves as its own binding source. The constructor sets
 * DataContext to the control itself, puts today's period into datedebut and datefin, and raises
 * change notices so bound editors read them. Two fixed lists of indicateurstat entries are built
 * on first read and ordered by priorite. Selection properties hold the user's choices and raise
 * PropertyChanged only when a different value or list is assigned. A departmentContext is created
 * on first use through mycontext and is disposed when the close button removes this view's menu
 * entry, while grid events set cell appearance and drop the grid's items on unload.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Galvalia.Views
{
  public partial class analyseurgeneralView : UserControl, INotifyPropertyChanged
  {

    /// <summary>
    /// Created on first read of mycontext, so every reader gets the same instance until the setter
    /// replaces it.
    /// </summary>
    private Model.departmentContext _context;

    public Model.departmentContext mycontext
    {
      get
      {
        return _context ?? (_context = new Model.departmentContext());
      }
      set
      {
        _context = value;
        RaisePropertyChanged("mycontext");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Names are plain strings, so each must match its property's name exactly or bound controls
    /// will not refresh.
    /// </summary>
    private void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();

    public analyseurgeneralView()
    {
      try
      {
        this.InitializeComponent();
        // Bindings in the XAML resolve against this control, so its public properties are the
        // binding sources.
        this.DataContext = this;
        datedebut = DateTime.Now.Date;
        // The period ends today at 23:59:00: midnight plus 23 hours plus 59 minutes, so 00:00
        // becomes 23:59:00, and the last seconds of the day fall after it.
        datefin = DateTime.Now.Date.AddHours(23.00).AddMinutes(59.00);
        // The date editors read the period before it was set here: they are told it changed.
        RaisePropertyChanged("datedebut"); RaisePropertyChanged("datefin");

        // Bound controls read indicateurs in response, and its getter builds the list on that
        // first read.
        RaisePropertyChanged("indicateurs");

        // Selects the combo box's first entry once the view is initialised.
        this.comboindicateur.SelectedIndex = 0;
      }
      catch (Exception)
      {
        
      }
    }

    private ObservableCollection<indicateurstat> _indicateur2s;
    public ObservableCollection<indicateurstat> indicateur2s
    {
      get
      {
        try
        {
          // Built only once; assigning null through the setter makes the next read rebuild this
          // default list.
          if (_indicateur2s == null)
          {
            _indicateur2s = new ObservableCollection<indicateurstat>()
            {
              new Galvalia.Views.indicateurstat()
              {
                // Entry 0 has an empty label and priority 0, so it sorts ahead of every labelled
                // entry.
                id = 0,
                libelle = "",
                priorite = 0
              },
                          new Galvalia.Views.indicateurstat()
                          {
                            id = 1,
                            libelle = "Site",
                            priorite = 1
                          },
              new Galvalia.Views.indicateurstat()
              {
                id = 2,
                libelle = "Fournisseur",
                priorite = 2
              },
                                        new Galvalia.Views.indicateurstat()
                                        {
                                            id = 3,
                                            libelle = "Rayon",
                                            priorite = 3
                                        },
                                        new Galvalia.Views.indicateurstat()
                                        {
                                          id = 4,
                                          libelle = "Saison",
                                          priorite = 4
                                        },
                                        new Galvalia.Views.indicateurstat()
                                        {
                                          id = 5,
                                          libelle = "Sous Famille",
                                          priorite = 5
                                        },
                                        new Galvalia.Views.indicateurstat()
                                        {
                                          id = 6,
                                          libelle = "Famille",
                                          priorite = 6
                                        },
                                        new Galvalia.Views.indicateurstat()
                                        {
                                            id = 7,
                                            libelle = "Journee",
                                            priorite = 7
                                        },
                                        new Galvalia.Views.indicateurstat()
                                        {
                                            id = 8,
                                            libelle = "Mois",
                                            priorite = 8
                                        }
            };

            // Sorting is by priorite; the entries are already written in ascending priority, so
            // the order stays as listed, but an added entry is placed by its priorite, not by
            // where it is written.
            _indicateur2s = new ObservableCollection<indicateurstat>(_indicateur2s.OrderBy(x => x.priorite));
          }
          return _indicateur2s;
        }
        catch (Exception)
        {
          
        }
        // Reached only when building the list throws; bindings then receive null.
        return null;
      }
      set
      {
        _indicateur2s = value;
        RaisePropertyChanged("indicateur2s");
      }
    }

    private ObservableCollection<indicateurstat> _indicateurs;
    public ObservableCollection<indicateurstat> indicateurs
    {
      get
      {

        try
        {
          if (_indicateurs == null)
          {
            _indicateurs = new ObservableCollection<indicateurstat>()
            {
              new Galvalia.Views.indicateurstat()
              {
                // Ids here differ from indicateur2s for the same labels (Site is 4 here and 1
                // there), so an id has to be read against the list it came from.
                id = 1,
                libelle = "Produit",
                priorite = 2
              },
              new Galvalia.Views.indicateurstat()
              {
                id = 11,
                libelle = "Fournisseur",
                priorite = 3
              },
              
              new Galvalia.Views.indicateurstat()
              {
                id = 4,
                libelle = "Site",
                priorite = 7
              },
              new Galvalia.Views.indicateurstat()
              {
                id = 7,
                libelle = "Rayon",
                priorite = 8
              },
              new Galvalia.Views.indicateurstat()
              {
                id = 8,
                libelle = "Saison",
                priorite = 9
              },
              new Galvalia.Views.indicateurstat()
              {
                id = 9,
                libelle = "Sous Famille",
                priorite = 10
              },
              new Galvalia.Views.indicateurstat()
              {
                id = 10,
                libelle = "Famille",
                priorite = 11
              },
              new Galvalia.Views.indicateurstat()
              {
                id = 13,
                libelle = "Journee",
                priorite = 13
              },
              new Galvalia.Views.indicateurstat()
              {
                id = 14,
                libelle = "Semaine",
                priorite = 14
              },
              new Galvalia.Views.indicateurstat()
              {
                id = 15,
                libelle = "Mois",
                priorite = 15
              }
            };

            // Priorities run 2, 3, 7 to 11 and 13 to 15, already ascending, so sorting keeps the
            // written order.
            _indicateurs = new ObservableCollection<indicateurstat>(_indicateurs.OrderBy(x => x.priorite));
          }
          return _indicateurs;
        }
        catch (Exception)
        {
          
        }
        return null;
      }
      set
      {
        _indicateurs = value;
        RaisePropertyChanged("indicateurs");
      }
    }

    private void MyPrint(object obj)
    {
      
    }

    private void Rr_Closed(object sender, EventArgs e)
    {
      
    }

    private void WindowsFormsHost_ChildChanged(object sender, ChildChangedEventArgs e)
    {

    }

    private System.Nullable<long> _Myfournisseurid;

    public virtual System.Nullable<long> Myfournisseurid
    {
      get
      {
        return _Myfournisseurid;
      }
      set
      {
        // Lifted comparison on long?: null equals null, so assigning null twice raises no notice,
        // and a number replacing null does raise one.
        if ((_Myfournisseurid == value))
        {
          return;
        }
        _Myfournisseurid = value;
        RaisePropertyChanged("Myfournisseurid");
      }
    }

    private fournisseur _SelectedFournisseur;
    public fournisseur SelectedFournisseur
    {

      get
      {
        return this._SelectedFournisseur;
      }
      set
      {
        // Uses the == of fournisseur, which is reference equality unless that type defines its own
        // operator.
        if ((this._SelectedFournisseur == value))
        {
          return;
        }
        this._SelectedFournisseur = value;
        RaisePropertyChanged("SelectedFournisseur");
      }
    }

    List<object> selectedsaisons;
    public List<object> Selectedsaisons
    {
      get { return this.selectedsaisons; }
      set 
      { 
        // Compares list references only: adding or removing items in the same list raises no
        // notice, so a new list must be assigned for bindings to refresh.
        if(this.selectedsaisons != value)
        {
          this.selectedsaisons = value;
          this.RaisePropertyChanged("Selectedsaisons");
        }
      }
    }

    List<object> selectedrayon;
    public List<object> Selectedrayons
    {
      get { return this.selectedrayon; }
      set
      {
        // Same reference check as Selectedsaisons: changes inside the current list go unnoticed.
        if (this.selectedrayon != value)
        {
          this.selectedrayon = value;
          this.RaisePropertyChanged("Selectedrayons");
        }
      }
    }

    List<object> selectedfamilles;
    public List<object> Selectedfamilles
    {
      get { return this.selectedfamilles; }
      set
      {
        // Same reference check as Selectedsaisons.
        if (this.selectedfamilles != value)
        {
          this.selectedfamilles = value;
          this.RaisePropertyChanged("Selectedfamilles");
        }
      }
    }

    List<object> selectedsousfamilles;
    public List<object> Selectedsousfamilles
    {
      get { return this.selectedsousfamilles; }
      set
      {
        // Same reference check as Selectedsaisons.
        if (this.selectedsousfamilles != value)
        {
          this.selectedsousfamilles = value;
          this.RaisePropertyChanged("Selectedsousfamilles");
        }
      }
    }

    /// <summary>
    /// Auto-property with no notification: a value set from code reaches bound editors only if
    /// RaisePropertyChanged("datedebut") follows, as in the constructor.
    /// </summary>
    public virtual System.Nullable<System.DateTime> datedebut
    {
      get;
      set;
    }

    /// <summary>
    /// Like datedebut, setting this from code needs RaisePropertyChanged("datefin") afterwards for
    /// bound editors to show it.
    /// </summary>
    public virtual System.Nullable<System.DateTime> datefin
    {
      get;
      set;
    }

    ProgressDialog pb = null;

    private ObservableCollection<synthesevente> _Listedet2s;

    private ObservableCollection<synthesevente> _Listedet3s;

    private ObservableCollection<synthesevente> _Listedets;

    private ObservableCollection<sousfamille> _sousfamilles;

    private ObservableCollection<famille> _familles;

    private ObservableCollection<category4> _saisons;

    private ObservableCollection<category> _rayons;

    List<object> selectedsites;

    private ObservableCollection<site> _sites;

    private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
    {
      
    }

    private ObservableCollection<Column> _Columns;

    decimal totvente = 0;
    decimal totcout = 0;
    decimal totmarge = 0;

    private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
    {
      try
      {
        // Takes the value computed by the grid's conditional formatting as this cell's result, and
        // Handled tells the grid to use that result.
        e.Result = e.ConditionalValue;
        e.Handled = true;
      }
      catch(Exception)
      {
        throw;
      }
    }

    int sumErorrs2 = 0, sumTests2 = 0;

    private void gridControl_Unloaded(object sender, RoutedEventArgs e)
    {
      try
      {
        ((GridControl)sender).ItemsSource = null;
        // The sender's items are cleared first; after this the gridControl field is null, so later
        // code in this class must check it before use.
        gridControl = null;
      }
      catch (Exception)
      {
      }
    }

    private void btclose_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Removes this view's entry, keyed by the view's name, from the default menu first; if
        // that call throws, the Dispose below is skipped.
        DevAVDbViewModel.DefaultMenu.RemoveByid("analyseurgeneralView");
        // If mycontext was never read before, its getter creates a context here, and that context
        // is disposed at once.
        mycontext.Dispose();
      }
      catch (Exception)
      {
      }
    }
  }
}
