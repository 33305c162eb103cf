/*
 * Drives a WPF screen for editing stored configuration values through an Entity Framework Core
 * context. The constructor seeds three section entries and fills the grid for group 0. Choosing a
 * section sets MygroupID and reloads the grid, which splits each defaultconfig row of that group
 * into one Myconfig entry per named parameter. Setting MyCurrentItem copies that entry into
 * myMasterconfig and sets the Is* flags from its type. Save then writes the value back through a
 * fresh context inside a transaction and reloads the grid. The smaller classes are the notifying
 * row and edit models and a generic ICommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The view model's state is the lazily created context, MygroupID, myitems, myMasterconfig and
    /// the Is* flags. Together they link section choice, grid contents, the edit buffer and Save.
    /// </summary>
    public class defaultconfigViewModel : DevExpress.Mvvm.ViewModelBase
    {
        #region inner Declaration

        /// <summary>
        /// Created on first use by mycontext and kept for the life of the view model. Entities it
        /// returns therefore stay tracked between calls.
        /// </summary>
        Galvalia.Model.departmentContext _context;
        /// <summary>
        /// For each of the four known types, remplirgridconfig sets exactly one of Islist, Isint,
        /// Isstring, Isbool and Islong to true and the rest to false. Save reads these flags to
        /// choose which column to copy.
        /// </summary>
        bool _isstring, _isbool, _isint, _islong, _isdecimal, _islist;
        Galvalia.Common.RelayCommand _commandTicketClick;
       
        protected Galvalia.Model.departmentContext mycontext
        {
            // The first read builds the context and later reads return that same instance.
            // LookupConfig, LookupMyReports and the lookup in Save all share it.
            get
            {
                if (_context == null)
                    _context = new Galvalia.Model.departmentContext();
                return _context;
            }
        }

        #endregion inner Declaration
        /// <summary>
        /// Like every flag setter here, it raises PropertyChanged on each assignment, even when the
        /// value is unchanged.
        /// </summary>
        public bool Isbool
        {
            get { return _isbool; }
            set
            {
                if (_isbool != value)
                {
                    _isbool = value;
                }
                this.RaisePropertyChanged("Isbool");
            }
        }

        public bool Isstring
        {
            get { return _isstring; }
            set
            {
                if (_isstring != value)
                {
                    _isstring = value;
                }
                this.RaisePropertyChanged("Isstring");
            }
        }

        public bool Islist
        {
            get { return _islist; }
            set
            {
                if (_islist != value)
                {
                    _islist = value;
                }
                this.RaisePropertyChanged("Islist");
            }
        }

        public bool Isint
        {
            get { return _isint; }
            set
            {
                if (_isint != value)
                {
                    _isint = value;
                }
                this.RaisePropertyChanged("Isint");
            }
        }

        public bool Islong
        {
            get { return _islong; }
            set
            {
                if (_islong != value)
                {
                    _islong = value;
                }
                this.RaisePropertyChanged("Islong");
            }
        }

        public bool Isdecimal
        {
            get { return _isdecimal; }
            set
            {
                if (_isdecimal != value)
                {
                    _isdecimal = value;
                }
                this.RaisePropertyChanged("Isdecimal");
            }
        }

        /// <summary>
        /// Each read wraps MySectionConfig in a new ListCollectionView. Each reader therefore gets
        /// its own current position and sort settings.
        /// </summary>
        public System.Windows.Data.ListCollectionView Viewconfiggroup 
        { 
            get 
            {
                return new System.Windows.Data.ListCollectionView(MySectionConfig);
            } 
        }
        
        
        /// <summary>
        /// Public field filled by the constructor. The ID values 0, 1 and 100 are group numbers;
        /// group 1 is the one remplirgridconfig treats specially for string values.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<defaultsectionconfig> MySectionConfig = new System.Collections.ObjectModel.ObservableCollection<defaultsectionconfig>();
       

        /// <summary>
        /// Holds the grid rows. remplirgrid clears and refills it, and Viewconfig exposes it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Myconfig> myitems
        =new System.Collections.ObjectModel.ObservableCollection<Myconfig>();
              
        public defaultconfigViewModel()
        {
            // The sections are seeded before the grid is loaded, while MygroupID is still 0, so
            // the first grid shows group 0 rows. Any failure, including the first database access,
            // is shown in a message box instead of escaping the constructor.
            try
            {
                //'0 Initialisation
                //'1 Reports
                //'100 Conditions de Vente
               

                MySectionConfig.Clear();
                MySectionConfig.Add(new defaultsectionconfig { ID = 0, Libelle = "Initialisation" });
                MySectionConfig.Add(new defaultsectionconfig { ID = 1, Libelle = "Reports" });
                MySectionConfig.Add(new defaultsectionconfig { ID = 100, Libelle = "Conditions Vente" });
                RaisePropertyChanged("MySectionConfig");
              
                remplirgrid();  
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
      
       
        /// <summary>
        /// Each read builds a new view over myitems. Selection state held by one view is not shared
        /// with views from later reads.
        /// </summary>
        public System.Windows.Data.ListCollectionView Viewconfig
        {
            get
            {
                return new System.Windows.Data.ListCollectionView(myitems);
            }
        }

        /// <summary>
        /// Matched against defaultconfig.typeid. It starts at 0 and is changed only by
        /// SelectedSection.
        /// </summary>
        public int MygroupID { get; set; }
        
        public IQueryable<Galvalia.Model.defaultconfig> LookupConfig
        {
            get
            {
                // Deferred query: it runs against the shared context each time it is enumerated,
                // using the value MygroupID has at that moment.
                return (from x in mycontext.defaultconfigs where x.typeid == MygroupID select (x));
            }
        }
        /// <summary>
        /// Rebuilds myitems from LookupConfig. Each row yields one entry per non-empty parameter
        /// name, in the order string, int, long, bool, and all of them carry the row's
        /// defaultconfigid. Example: a row with id 7 whose paramstringname and paramboolname are
        /// set gives two entries with ID 7, with TypeName "string" and "bool". A row with no names
        /// gives none.
        /// </summary>
        public void remplirgrid()
        {
            try
            {
                // Clearing first stops entries from a previously selected group from mixing with
                // the new one.
                myitems.Clear();
                foreach (Galvalia.Model.defaultconfig tuple in LookupConfig)
                {
                    if (!string.IsNullOrEmpty(tuple.paramstringname))
                    {
                        // Name and Texte both take the parameter name. Valeur holds the value
                        // boxed as object and is read back by the casts in remplirgridconfig.
                        myitems.Add(new Myconfig
                        {
                            ID = tuple.defaultconfigid,
                            Name = tuple.paramstringname,
                            Texte = tuple.paramstringname,
                            TypeName = "string",
                            Valeur = tuple.paramstringvalue

                        });
                    }
                    if (!string.IsNullOrEmpty(tuple.paramintname))
                    {
                        myitems.Add(new Myconfig
                        {
                            ID = tuple.defaultconfigid,
                            Name = tuple.paramintname,
                            Texte = tuple.paramintname,
                            TypeName = "int",
                            Valeur = tuple.paramintvalue

                        });
                    }
                    if (!string.IsNullOrEmpty(tuple.paramlongname))
                    {
                        myitems.Add(new Myconfig
                        {
                            ID = tuple.defaultconfigid,
                            Name = tuple.paramlongname,
                            Texte = tuple.paramlongname,
                            TypeName = "long",
                            Valeur = tuple.paramlongvalue

                        });
                    }
                    if (!string.IsNullOrEmpty(tuple.paramboolname))
                    {
                        myitems.Add(new Myconfig
                        {
                            ID = tuple.defaultconfigid,
                            Name = tuple.paramboolname,
                            Texte = tuple.paramboolname,
                            TypeName = "bool",
                            Valeur = tuple.paramboolvalue

                        });
                    }                   
                }


            }
            catch (Exception ex)
            {
                // An exception stops the loop, so myitems may hold only the entries added before
                // the failure.
                DXMessageBox.Show(ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        MasterDefaultConfig _myMasterconfig;
        /// <summary>
        /// Edit buffer for the selected entry. Each remplirgridconfig call replaces it with a new
        /// instance, and Save reads it.
        /// </summary>
        public MasterDefaultConfig myMasterconfig
        {
            get { return _myMasterconfig; }
            set

            {
                _myMasterconfig = value;
                this.RaisePropertyChanged("myMasterconfig");
                
            }
        }
        /// <summary>
        /// Builds a fresh MasterDefaultConfig from a grid entry and sets the Is* flags from its
        /// TypeName. If TypeName matches none of the four cases, the flags keep their previous
        /// values and myMasterconfig remains an empty new instance.
        /// </summary>
        public void remplirgridconfig(Myconfig myitem)
        {
            try
            {
                myMasterconfig = new MasterDefaultConfig();
              
                switch (myitem.TypeName)
                {
                    case "string":

                        //'1 Reports
                        //'100 Conditions de Vente
                        //- For reportsConfig
                        if (this.MygroupID == 1)
                        {
                            this.Islist = true;
                            this.Isint = false;
                            this.Isstring = false;
                            this.Isbool = false;
                            this.Islong = false;
                            this.Isdecimal = false;
                        }
                        else
                        {
                            this.Islist = false;
                            this.Isint = false;
                            this.Isstring = true;
                            this.Isbool = false;
                            this.Islong = false;
                            this.Isdecimal = false;
                        }
                        myMasterconfig.ID = myitem.ID;
                        myMasterconfig.Name = myitem.Name;
                        myMasterconfig.Texte = myitem.Texte;
                        myMasterconfig.TypeName = myitem.TypeName;
                        // A null Valeur makes ToString throw. The catch below reports it, and
                        // myMasterconfig keeps only the ID, name, text and type already copied.
                        myMasterconfig.paramstringvalue = myitem.Valeur.ToString();
                        break;
                    case "int":
                        this.Islist = false;
                        this.Isint = true;
                        this.Isstring = false;
                        this.Isbool = false;
                        this.Islong = false;
                        this.Isdecimal = false;
                        myMasterconfig.ID = myitem.ID;
                        myMasterconfig.Name = myitem.Name;
                        myMasterconfig.Texte = myitem.Texte;
                        myMasterconfig.TypeName = myitem.TypeName;
                        // Unboxing cast: Valeur must hold exactly an int. A value boxed as another
                        // numeric type throws InvalidCastException, which the catch below reports.
                        myMasterconfig.paramintvalue = (int)myitem.Valeur;
                        break;
                    case "bool":
                        this.Islist = false;
                        this.Isint = false;
                        this.Isstring = false;
                        this.Isbool = true;
                        this.Islong = false;
                        this.Isdecimal = false;
                        myMasterconfig.ID = myitem.ID;
                        myMasterconfig.Name = myitem.Name;
                        myMasterconfig.Texte = myitem.Texte;
                        myMasterconfig.TypeName = myitem.TypeName;
                        // Same unboxing rule: only a boxed bool passes this cast.
                        myMasterconfig.paramboolvalue = (bool)myitem.Valeur;
                        break;
                    case "long":
                        this.Islist = false;
                        this.Isint = false;
                        this.Isstring = false;
                        this.Isbool = false;
                        this.Islong = true;
                        this.Isdecimal = false;
                        myMasterconfig.ID = myitem.ID;
                        myMasterconfig.Name = myitem.Name;
                        myMasterconfig.Texte = myitem.Texte;
                        myMasterconfig.TypeName = myitem.TypeName;
                        // Only a boxed long passes this cast; a boxed int here would throw.
                        myMasterconfig.paramlongvalue = (long)myitem.Valeur;
                        break;
                }

                // Notifies again after the whole switch, so bindings pick up the final flags and
                // the new myMasterconfig instance together.
                this.RaisePropertyChanged("Islist");
                this.RaisePropertyChanged("Isint");
                this.RaisePropertyChanged("Isstring");
                this.RaisePropertyChanged("Isbool");
                this.RaisePropertyChanged("Islong");
                this.RaisePropertyChanged("myMasterconfig");
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public List<string> LookupMyReports
        {
            get
            {
                // Runs a new query on every read and returns the libelle of each masterreports row
                // whose reporttypeid is 1.
                return (from x in mycontext.masterreports where x.reporttypeid==1 select x.libelle).ToList();
            }
        }

        #region Command
        public ICommand SelectedSectionCommand
        {
            get
            {
                // Each read creates a new command object. The command parameter must be a Button.
                return new Syncfusion.Windows.Shared.DelegateCommand<System.Windows.Controls.Button>(SelectedSection, FuncToEvaluate);
            }
        }
        private bool FuncToEvaluate(object context)
        {
            // Always returns true, so both commands here are always enabled.
            return true;
        }

        /// <summary>
        /// Takes the group number from the button's Tag. The Tag must be a boxed int, otherwise the
        /// cast throws and the error is shown. A null button does nothing.
        /// </summary>
        public void SelectedSection(System.Windows.Controls.Button selecteditem)
        {
            try
            {
                if (selecteditem != null)
                {
                    MygroupID = (int)selecteditem.Tag;
                    // The notification comes before the refill. The query itself reads MygroupID
                    // only when remplirgrid enumerates it.
                    RaisePropertyChanged("LookupConfig");
                    remplirgrid();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Set to "configuration:" followed by the selected entry's Texte. For example, Texte "Tva"
        /// gives "configuration:Tva".
        /// </summary>
        public virtual string TileEdit { get; set; }
        Myconfig myCurrentItem;
        public Myconfig MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // Acts only when a different reference is assigned. A non-null entry rebuilds the
                // edit buffer and flags. Null, which Save assigns, only clears the selection and
                // leaves myMasterconfig and the flags as they were.
                if (myCurrentItem != value)
                {
                    myCurrentItem = value;
                    RaisePropertyChanged("MyCurrentItem");
                    if (myCurrentItem != null)
                    {
                        remplirgridconfig(myCurrentItem);
                        TileEdit =  "configuration:" + myCurrentItem.Texte;
                    }
                }
            }
        }
       
        #endregion Command

        #region Pattern
        public ICommand SaveCommand
        {
            get
            {
                // Each read creates a new command, and it passes its parameter to Save unchanged.
                return new Syncfusion.Windows.Shared.DelegateCommand<object>(Save, FuncToEvaluate);
            }
        }
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyClose()
        {
            try
            {

                // Removes the menu entry with id "defaultConfigView" from
                // DevAVDbViewModel.DefaultMenu. Any exception is ignored.
                DevAVDbViewModel.DefaultMenu.RemoveByid("defaultConfigView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing until an entry has been selected. Otherwise it finds the stored row by
        /// myMasterconfig.ID in the shared context and copies only the field chosen by the Is*
        /// flags. It then attaches that row to a new context, marks it Modified and saves inside a
        /// transaction.
        /// </summary>
        public void Save(object obj)
        {
            try
            {
                if (myMasterconfig != null)
                {


                    // The lookup uses the long-lived context, so myedited also stays tracked
                    // there.
                    Galvalia.Model.defaultconfig? myedited = (from x in mycontext.defaultconfigs where x.defaultconfigid == myMasterconfig.ID select (x)).FirstOrDefault();
                    using Galvalia.Model.departmentContext ctx = new Galvalia.Model.departmentContext();
                    try
                    {
                        ctx.Database.BeginTransaction();

                        // The flags, not myMasterconfig.TypeName, decide which column is written.
                        // Isstring and Islist both map to paramstringvalue.
                        if (Isint)
                        {
                            myedited.paramintvalue = myMasterconfig.paramintvalue;
                        }
                        if (Isstring || Islist)
                        {
                            myedited.paramstringvalue = myMasterconfig.paramstringvalue;
                        }
                        if (Isbool)
                        {
                            myedited.paramboolvalue = myMasterconfig.paramboolvalue;
                        }
                        if (Islong)
                        {
                            myedited.paramlongvalue = myMasterconfig.paramlongvalue;
                        }



                        ctx.defaultconfigs.Attach(myedited);
                        // Marking the whole entity Modified makes SaveChanges update every mapped
                        // column of the row, not only the one copied above.
                        ctx.Entry(myedited).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                       
                        ctx.SaveChanges();
                        // Commits only after SaveChanges returns. An exception from either call
                        // goes to the rollback below.
                        ctx.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        // A failed save is rolled back and its message shown. The grid is still
                        // reloaded and the selection cleared afterwards, so the reloaded grid
                        // shows the values that were actually saved.
                        ctx.Database.RollbackTransaction();
                        if (myedited != null)
                            mycontext.Entry(myedited).Reload();
                        DXMessageBox.Show(ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // Runs after both success and failure. Because setting MyCurrentItem to null
                    // does not rebuild the buffer, myMasterconfig still holds the last edited
                    // values.
                    remplirgrid();
                    this.MyCurrentItem = null;

                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
           
        }
        
        #endregion
    }

    /// <summary>
    /// Section entry with a numeric ID and a label. Each setter notifies on every assignment.
    /// </summary>
    public class defaultsectionconfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string fieldName)
        {
            // Returns early when no handler is subscribed.
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        #region Champs
        string _libelle;
        int _id;
        public int ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                }
                this.RaisePropertyChanged("ID");
            }
        }

        public string Libelle
        {
            get { return _libelle; }
            set
            {
                if (_libelle != value)
                {
                    _libelle = value;
                }
                this.RaisePropertyChanged("Libelle");
            }
        }
        #endregion
    }

    /// <summary>
    /// One grid row: parameter id, name, display text, type name and the value boxed in Valeur.
    /// </summary>
    public class Myconfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        #region Champs
        string _libelle, _texte, _type;
        int _id;
        object _valeur;
        string _stringvaleur;
        bool _boolvaleur;
        decimal _decimalvaleur;
        long _longvaleur;

        /// <summary>
        /// Grid entries from the same database row share this ID, so it does not identify a single
        /// entry on its own.
        /// </summary>
        public int ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                }
                this.RaisePropertyChanged("ID");
            }
        }
        public string Name
        {
            get { return _libelle; }
            set
            {
                if (_libelle != value)
                {
                    _libelle = value;
                }
                this.RaisePropertyChanged("libelle");
            }
        }

        public string Texte
        {
            get { return _texte; }
            set
            {
                if (_texte != value)
                {
                    _texte = value;


                }
                this.RaisePropertyChanged("Texte");
            }
        }
      

        /// <summary>
        /// Holds one of "string", "int", "long" or "bool" when built by remplirgrid.
        /// remplirgridconfig switches on it.
        /// </summary>
        public string TypeName
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                }
                this.RaisePropertyChanged("TypeName");
            }
        }

        public object Valeur
        {
            get { return _valeur; }
            set
            {
                // This compares the boxed objects by reference. An equal value in a new box is
                // therefore still stored.
                if (_valeur != value)
                {
                    _valeur = value;
                }
                this.RaisePropertyChanged("Valeur");
            }
        }


        #endregion
    }

    /// <summary>
    /// Edit buffer with one typed value property per parameter type. remplirgridconfig fills only
    /// the one matching TypeName and leaves the others at their defaults.
    /// </summary>
    public class MasterDefaultConfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }
        #region Champs
        string _libelle, _texte, _type;
        int _id;
        int _intvaleur;
        string _myricket;
        string _stringvaleur;
        bool _boolvaleur;
        decimal _decimalvaleur;
        long _longvaleur;

        bool _isstring, _isbool, _isint, _islong, _isdecimal, _islist;

        public int ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                }
                this.RaisePropertyChanged("ID");
            }
        }
        public string Name
        {
            get { return _libelle; }
            set
            {
                if (_libelle != value)
                {
                    _libelle = value;
                }
                this.RaisePropertyChanged("Name");
            }
        }

        public string Texte
        {
            get { return _texte; }
            set
            {
                if (_texte != value)
                {
                    _texte = value;


                }
                this.RaisePropertyChanged("Texte");
            }
        }
       

        public string TypeName
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                }
                this.RaisePropertyChanged("TypeName");
            }
        }

        /// <summary>
        /// Save reads it when Isint is set.
        /// </summary>
        public int paramintvalue
        {
            get { return _intvaleur; }
            set
            {
                if (_intvaleur != value)
                {
                    _intvaleur = value;
                }
                this.RaisePropertyChanged("paramintvalue");
            }
        }
        /// <summary>
        /// Save reads it when Isstring or Islist is set.
        /// </summary>
        public string paramstringvalue
        {
            get { return _stringvaleur; }
            set
            {
                if (_stringvaleur != value)
                {
                    _stringvaleur = value;
                }
                this.RaisePropertyChanged("paramstringvalue");
            }
        }
        /// <summary>
        /// Save reads it when Isbool is set.
        /// </summary>
        public bool paramboolvalue
        {
            get { return _boolvaleur; }
            set
            {
                if (_boolvaleur != value)
                {
                    _boolvaleur = value;
                }
                this.RaisePropertyChanged("paramboolvalue");
            }
        }
        public decimal paramdecimalvalue
        {
            get { return _decimalvaleur; }
            set
            {
                if (_decimalvaleur != value)
                {
                    _decimalvaleur = value;
                }
                this.RaisePropertyChanged("paramdecimalvalue");
            }
        }
        /// <summary>
        /// Save reads it when Islong is set.
        /// </summary>
        public long paramlongvalue
        {
            get { return _longvaleur; }
            set
            {
                if (_longvaleur != value)
                {
                    _longvaleur = value;
                }
                this.RaisePropertyChanged("paramlongvalue ");
            }
        }
        #endregion
    }

    /// <summary>
    /// Generic ICommand that wraps an action and an optional predicate. Both receive the command
    /// parameter cast to T.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        #region Fields

        readonly Action<T> _execute = null;
        readonly Predicate<T> _canExecute = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Tous
        /// </summary>
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Vérifier
        /// </summary>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // Only execute is required. A null canExecute makes the command always executable.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // The cast throws InvalidCastException for a parameter of another type. A null
            // parameter throws when T is a value type.
            return _canExecute == null ? true : _canExecute((T)parameter);
        }

        //
        // Résumé :
        //     Se produit quand changent les valeurs qui affectent si la commande doit s'exécuter.
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Forwarding to CommandManager.RequerySuggested lets WPF ask CanExecute again when
                // it detects input changes, without the command raising the event itself.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
        //
        // Résumé :
        //     Définit la méthode à appeler quand cette commande est appelée.
        public void Execute(object parameter)
        {
            // Same cast rule as CanExecute; any exception from the action reaches the caller.
            _execute((T)parameter);
        }

        #endregion
    }
}
