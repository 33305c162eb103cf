/*
 * A view model for a popup that records either an expense or an "offre" amount on a balance line,
 * plus the editor window that hosts it in expense mode. Create wraps the constructor in a
 * DevExpress POCO proxy so the [Command] methods become bindable commands. The constructor loads
 * the expense families and, in expense mode, preselects family 1. Valider branches on isoffre:
 * offer mode writes Montant to the row of MyCurrentArticle with raw SQL, and expense mode inserts
 * a depense. Each branch uses its own short-lived context and closes the window once its checks
 * pass.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Galvalia.Views
{
    public class MyPopupdepenseViewModel : ViewModelBase
    {
        Window window;
        bool isoffre = false;
        public static MyPopupdepenseViewModel Create(Window winn = null, bool isoffre = false)
        {
            return ViewModelSource.Create(() => new MyPopupdepenseViewModel(winn, isoffre));
             
        }
        private departmentContext _context;
        /// <summary>
        /// Created lazily on first use and then reused by the family and employee reads for the
        /// life of the view model.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return this._context ?? (this._context = new departmentContext());
            }
        }
        public MyPopupdepenseViewModel(Window mywin,bool isoffre)
        {
           
            this.window = mywin;
            this.isoffre = isoffre;
            // The backing field is set directly, so the change notification is raised by hand on
            // the next line.
            _Listefamilles = new ObservableCollection<Model.familledepense>(this.mycontext.familledepenses.AsNoTracking());
            RaisePropertyChanged("Listefamilles");
            if (!isoffre)
            {
                // Going through the setter also recomputes Showemployee, which is false for family
                // 1.
                this.Myfamilledepenseid = 1;
                RaisePropertyChanged("Myfamilledepenseid");
            }

        }
       
        public detbalance MyCurrentArticle { get; set; }
        public decimal Montant { get; set; }
        public string? Mylibelle { get; set; }
        public string Mytitle { get; set; }
        public bool Showemployee { get; set; }
        int myfamilledepenseid;
        public int Myfamilledepenseid
        {
            get { return myfamilledepenseid; }
            set
            {
                // Skipping equal values keeps both notifications from firing when the same family
                // is picked again.
                if (myfamilledepenseid == value)
                    return;
                myfamilledepenseid = value;
                RaisePropertyChanged("Myfamilledepenseid");
                // Families 6 and 7 are the ones that need an employee, the same pair that Valider
                // checks: picking 6 gives true, picking 3 gives false.
                Showemployee = Myfamilledepenseid == 7 || Myfamilledepenseid == 6;
                RaisePropertyChanged("Showemployee");
            }
        }
        ObservableCollection<Galvalia.Model.familledepense> _Listefamilles;
        public ObservableCollection<Galvalia.Model.familledepense> Listefamilles
        {
            get
            {
                try
                {
                    // The list is rebuilt only after null was assigned through the setter; if the
                    // query throws, the getter returns null.
                    if (this._Listefamilles == null)
                    {
                        _Listefamilles = new ObservableCollection<Model.familledepense>(this.mycontext.familledepenses.AsNoTracking());
                    }
                    return this._Listefamilles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                this._Listefamilles = value;
                RaisePropertyChanged("Listefamilles");
            }
        }



        /// <summary>
        /// Does nothing when no window was passed in, and any exception from Close is swallowed.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                if (window != null)
                {
                    window.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        [Command]
        public void Annuler()
        {
            // Closes without saving anything.
            CloseWindow();
        }

        List<employee> _LookUpemployees;
        public List<employee> LookUpemployees
        {
            get
            {
                // The employees are queried again on every read, so a value given to the setter is
                // replaced the next time the list is read.
                _LookUpemployees = this.mycontext.employees.AsNoTracking().ToList();
                return this._LookUpemployees;
            }
            set
            {
                this._LookUpemployees = value;
                RaisePropertyChanged("LookUpemployees");
            }
        }

        [Command]
        public  void Printdepense(object obj)
        {
          
        }
        int? myemployeeid;
        public int? Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid == value)
                    return;
                myemployeeid = value;
                RaisePropertyChanged("Myemployeeid");
            }
        }
        [Command]
        public void Valider()
        {
            try
            {

                if (isoffre)
                {
                    // Zero or a negative amount does nothing and leaves the window open; the
                    // amount may not exceed totalnet, for example Montant 60 against a totalnet of
                    // 50 shows the message and returns.
                    if (Montant > 0 )
                    {
                        if (Montant > MyCurrentArticle.totalnet)
                        {
                            DXMessageBox.Show("Montant non valide");
                            return;
                        }
                        using (var mycontext = new departmentContext())
                        {
                            try
                            {
                                mycontext.Database.BeginTransaction();
                                // The {0} and {1} placeholders are sent to the database as
                                // parameters, not pasted into the SQL text.
                                mycontext.Database.ExecuteSqlRaw("update detbalances set offre={0} where detbalanceid={1}", Montant, MyCurrentArticle.detbalanceid);
                                mycontext.Database.CommitTransaction();
                            }
                            catch (Exception)
                            {
                                // The rollback does not rethrow, so control goes on to the window
                                // close below.
                                mycontext.Database.RollbackTransaction();
                            }

                        }
                        if (window != null)
                        {
                            window.Close();
                        }
                    }
                }
                else
                {
                    // For families 6 and 7 a missing employee stops the save; other families store
                    // a null employeeid.
                    if (Myfamilledepenseid == 7 || Myfamilledepenseid == 6)
                    {
                        if (this.Myemployeeid == null)
                        {
                            System.Windows.MessageBox.Show("Employee non valide");
                            return;
                        }
                    }
                    // An amount of zero or less, or no family (0), saves nothing and keeps the
                    // window open.
                    if (Montant > 0 && Myfamilledepenseid > 0)
                    {
                        using (var mycontext = new departmentContext())
                        {
                            // The expense is stamped with the current time and tied to the static
                            // current cash journal; if that journal is null, the access throws,
                            // the outer catch swallows it and the window stays open.
                            mycontext.depenses.Add(new depense()
                            {
                                montant = Montant,
                                familledepenseid = this.Myfamilledepenseid,
                                libelle = this.Mylibelle,
                                date = DateTime.Now,
                                journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid,
                                employeeid = this.Myemployeeid



                            });
                            mycontext.SaveChanges();
                        }
                        if (window != null)
                        {
                            window.Close();
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Interaction logic for MydepenseEditor.xaml
    /// </summary>
    public partial class MydepenseEditor : Window
    {
        public MydepenseEditor()
        {
            try { 
            // isoffre keeps its default of false here, so this editor always records an expense.
            MyPopupdepenseViewModel vm = MyPopupdepenseViewModel.Create(this);
            // The DataContext is set before InitializeComponent so the XAML bindings find the view
            // model as soon as they are created.
            this.DataContext = vm;
            InitializeComponent();
                myspin2.FocusedBorderBrush = Brushes.BlueViolet;
                // Selecting the text on focus lets a typed amount replace the current value.
                myspin2.TextSelectionOnFocus = true;
                myspin2.Focus();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
             
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling Valider, so nothing is saved.
            this.Close();
        }
    }
}
