/*
 * Window for creating or editing a group of bonconvention rows that share one marchenumero and one
 * client. The constructor picks create mode when the number is 0 and edit mode otherwise, then
 * fills Listedets through remplirgriddet. Adding rows opens its own context and transaction,
 * numbers the new group and its bons, then sets Marchenumero and reloads the grid. Deleting and
 * printing work on the grid selection. The window is its own DataContext and raises
 * PropertyChanged so that bindings follow Marchenumero, Myclientid, Listedets and the client
 * lookup list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid.LookUp;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid;
using Galvalia;
using Microsoft.EntityFrameworkCore;
using Window = System.Windows.Window;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for bonconventionView.xaml
    /// </summary>
    public partial class bonconventionView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Lazily created context used for the lookup and grid reads; the add and delete handlers
        /// open their own short-lived contexts instead.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                // Creates the context on first read and returns that same instance afterwards,
                // until another one is assigned through the setter.
                return this._context ?? (this._context = new departmentContext());
            }
            set
            {
                this._context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private long myclientid;

        /// <summary>
        /// Client whose rows are shown: remplirgriddet filters on it together with Marchenumero,
        /// and btaddrowClick refuses to add rows while it is zero or less.
        /// </summary>
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid != value)
                {
                    myclientid = value;
                    this.RaisePropertyChanged("Myclientid");
                }
            }
        }

        private int _Marchenumero;

        /// <summary>
        /// Zero stands for a new group that has not been saved yet; any other value selects an
        /// existing group and puts the window in edit mode.
        /// </summary>
        public int Marchenumero
        {
            get { return _Marchenumero; }
            set
            {
                if (_Marchenumero != value)
                {
                    _Marchenumero = value;
                    this.RaisePropertyChanged("Marchenumero");
                }
            }
        }
        public bonconventionView(int marchenumero = 0,long cltid=0)
        {
            try
            {
                this.InitializeComponent();
                // Makes the window its own binding source, so the markup binds to the properties
                // declared in this class.
                this.DataContext = this;
                Marchenumero = marchenumero;
                // The setter raises only on a change, and the field already starts at 0, so this
                // explicit notification refreshes bindings even when 0 is passed.
                this.RaisePropertyChanged("Marchenumero");
                Myclientid = cltid;
                // In edit mode the add button and the client lookup are disabled, so the group and
                // its client cannot be changed from this window.
                if (Marchenumero == 0)
                {
                    Title = "Création nouveau marché convention";
                   
                }
                else
                {
                    Title = "Modification marché convention";
                    btaddrow.IsEnabled = false;
                    lookclient.IsEnabled = false;
                }
                txtgratuite.Text = mydbinit.libellegratuite;
                remplirgriddet();

            }
            catch (Exception e)
            { }
        }
        private List<client> _LookUpclients;

        public List<client> LookUpclients
        {
            get
            {
                try
                {
                    // Loaded once on first read, untracked, keeping clients whose bloque and
                    // isventecomptoir flags are both false; if the query throws, null is returned
                    // and the next read tries again.
                    if (_LookUpclients == null)
                        _LookUpclients = mycontext.clients.AsNoTracking().Where(x=>x.bloque==false && x.isventecomptoir==false).ToList();
                }
                catch (Exception e)
                { }
                return _LookUpclients;
            }
            set
            {
                if (_LookUpclients != value)
                {
                    _LookUpclients = value;
                    this.RaisePropertyChanged("LookUpclients");
                }
            }
        }

        private ObservableCollection<bonconvention> _Listedets;

        public ObservableCollection<bonconvention> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets != value)
                {
                    _Listedets = value;
                    this.RaisePropertyChanged("Listedets");
                }
            }
        }
        public bonconvention MycurrentItem { get; set; }
        /// <summary>
        /// Replaces Listedets instead of editing it, so the setter's notification rebinds the grid.
        /// A new group gets an empty list; an existing one is read untracked for the current
        /// Marchenumero and Myclientid and passed through bonconvention.GetInfo.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                if (Marchenumero == 0)
                {
                    Listedets = new ObservableCollection<bonconvention>();
                }
                else
                {
                    Listedets = new ObservableCollection<bonconvention>((bonconvention.GetInfo(mycontext.bonconventions.AsNoTracking().Where(x => x.marchenumero == Marchenumero && x.clientid == Myclientid))));

                }
            }
            catch (Exception e1)
            {
            }
        }

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
        }
       
        private void TableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
        }

       
        /// <summary>
        /// Enter moves focus to the next grid cell and is marked handled so it is not processed
        /// further; if the sender is not a TableView, the cast throws and the exception is
        /// discarded.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TableView view = (TableView)sender;
                    view.MoveNextCell();
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception e1)
            {
            }
        }
       
        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
       
        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {
            
        }


        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            
        }
        private void btadd_Click(object sender, RoutedEventArgs e)
        {


        }
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected there is nothing to delete.
                if (griddet.SelectedItems == null || griddet.SelectedItems.Count <= 0) return;
                List<bonconvention> Litaddrowbons = ((System.Collections.ObjectModel.ObservableCollection<object>)griddet.SelectedItems).Select(x => x as bonconvention).ToList();
                // Only rows with montantconsomme zero or less contribute IDs, so a selected bon
                // that has already been consumed stays in the database.
                List<long> IDs = new ObservableCollection<bonconvention>(Litaddrowbons).Where(x => x.montantconsomme <= 0).Select(x => x.bonconventionid).ToList();

                // Uses a fresh context, independent of mycontext; if no IDs were collected, the
                // query matches nothing and nothing is removed.
                using (departmentContext dbx = new departmentContext())
                {
                    try
                    {
                        var cmdd = dbx.bonconventions.Where(x => IDs.Contains(x.bonconventionid));
                        if (cmdd != null)
                        {
                            dbx.bonconventions.RemoveRange(cmdd);
                            dbx.SaveChanges();
                        }
                    }
                    catch
                    { }
                }
                // Reloads from the database so the grid shows what remains after the delete.
                remplirgriddet();
            }
            catch (Exception e1)
            { }

        }
        private void Viewfam_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
        }

        private decimal _Myremise;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public decimal Myremise
        {
            get { return _Myremise; }
            set { _Myremise = value;RaisePropertyChanged("Myremise"); }
        }
        private void btaddrowClick(object sender, RoutedEventArgs e)
        {

            try
            {
                // All validation runs before any database work; each failure shows a message and
                // returns with nothing written.
                if (Myclientid<=0)
                {
                   DXMessageBox.Show("Client non valide");
                    return;
                }
                // Index 1 forces a zero amount with a remise of 100 and skips the amount and count
                // checks; the other types need a positive amount or remise and a positive count.
                if (combotype.SelectedIndex == 1)
                {
                    txtmontant.Value = 0;
                    txtremise.Value = 100;
                }
                else
                {
                    if (txtmontant.Value <= 0 && txtremise.Value <= 0)
                    {
                         DXMessageBox.Show("Montant ou remise non Valide");
                        return;
                    }
                    if (txtnombre.Value <= 0)
                    {
                        DXMessageBox.Show("Nombre non Valide");
                        return;
                    }
                }
                if (mydate.Text == "")
                {
                    DXMessageBox.Show("Date Validité Vide");
                    return;
                }
                long newmarchenbro = 1;
                int newmarchenumero = 0;
                int anneemacrhe = System.DateTime.Now.Year;
                using (departmentContext dbx = new departmentContext())
                {
                    try
                    {
                        // For a new group, the next marchenumero is the highest one among rows
                        // created in the current year plus one, so 25003 gives 25004. When the
                        // year has no rows yet, it is the year's last two digits followed by 001,
                        // so digits 25 give 25001.
                        if (Marchenumero == 0)
                        {
                            var readliste = dbx.bonconventions.Where(x => x.datecreation.Year == anneemacrhe).OrderByDescending(x => x.marchenumero).FirstOrDefault();
                            if (readliste != null)
                            {
                                newmarchenumero = readliste.marchenumero+1;
                            }
                            else
                            {
                                newmarchenumero = int.Parse(anneemacrhe.ToString().Substring(2, 2) + "001");
                            }
                        }
                        // Bon numbers are the group number with 001 appended and then counted up,
                        // so group 25004 with a count of 3 gets 25004001, 25004002 and 25004003.
                        newmarchenbro = int.Parse(newmarchenumero+"001");
                        // The inserted bons are saved in one transaction, so a failure during
                        // SaveChanges rolls back the whole batch instead of leaving part of a
                        // group.
                        dbx.Database.BeginTransaction();
                        // Adds one row for each unit of txtnombre. Each row starts with reste
                        // equal to montant and stores the combo index as modeconventionid.
                        for (int i = (int)txtnombre.Value; i > 0; i--)
                        {
                            dbx.bonconventions.Add(new bonconvention()
                            {

                                marchenumero = newmarchenumero,
                                bonconventionnumero = newmarchenbro,
                                clientid = Myclientid,
                                datevalidite = mydate.DateTime,
                                montant = txtmontant.Value,
                                reste= txtmontant.Value,
                                remise = txtremise.Value,
                                modeconventionid= combotype.SelectedIndex,
                                libellegratuite = txtgratuite.Text
                            });
                            newmarchenbro = newmarchenbro + 1;
                        }
                        dbx.SaveChanges();
                        dbx.Database.CommitTransaction();
                        // Marchenumero is updated and the add button disabled only after the
                        // commit succeeds, which leaves the window in the same state as edit mode.
                        Marchenumero = newmarchenumero;
                        btaddrow.IsEnabled = false;
                    }
                    catch (Exception ex11)
                    {
                        dbx.Database.RollbackTransaction();
                    }
                    // Runs whether or not the save succeeded; after a success, the reload finds
                    // the new rows through the updated Marchenumero and Myclientid.
                    RaisePropertyChanged("Marchenumero");
                    remplirgriddet();
                }
            }
            catch (Exception e1)
            { }

        }

       
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
 
                // Prints the selected rows when there are any, and otherwise the rows currently
                // visible in the grid; both go to mycalcul.PrintMybonconventionliste.
                if (griddet.SelectedItems != null && griddet.SelectedItems.Count > 0)
                {
                    List<bonconvention> Litbons = ((System.Collections.ObjectModel.ObservableCollection<object>)griddet.SelectedItems).Select(x => x as bonconvention).ToList();
                    mycalcul.PrintMybonconventionliste(new ObservableCollection<bonconvention>(Litbons));
                }
                else
                {
                    List<bonconvention> Litbons = ((System.Collections.ObjectModel.ObservableCollection<object>)griddet.VisibleItems).Select(x => x as bonconvention).ToList();
                    mycalcul.PrintMybonconventionliste(new ObservableCollection<bonconvention>(Litbons));
                }
            }
            catch (Exception e1)
            { }

        }

        private void chkgratuit_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 1 is the type that btaddrowClick saves with a zero amount and a remise of
                // 100. The amount, remise and gratuite labels are hidden for it and shown for
                // every other index.
                lbmontant.Visibility = combotype.SelectedIndex == 1 ? Visibility.Hidden : Visibility.Visible;
                lbremise.Visibility = combotype.SelectedIndex == 1 ? Visibility.Hidden : Visibility.Visible;
                lbgratuite.Visibility = combotype.SelectedIndex == 1 ? Visibility.Hidden : Visibility.Visible;
            }
            catch (Exception e1)
            { }

        }
    }
}
