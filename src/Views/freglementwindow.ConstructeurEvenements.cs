/*
 * Drives a WPF window that lists payment records in a DevExpress grid and edits them, with its
 * event handlers defined here. The constructor takes an optional freglement and derives add or
 * edit mode from its id. Window_Loaded then sets the date, calls initrow0 and, in edit mode,
 * remplirgriddet. Moving the grid's current row reloads the matching freglement, plus its fretenue
 * when montantrs is positive, then toggles the assignment group and buttons and calls
 * rempliraffectation. Keyboard handlers move focus across cells and controls, and the combo
 * editors bind their lookup lists when their popups open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Editors;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Net.Mail;

namespace Galvalia.Views
{
    public partial class freglementwindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Seeded from mydbinit.ISchequier when the window instance is created.
        /// </summary>
        private bool _ischequier = mydbinit.ISchequier;
        private ObservableCollection<cheque> _detcheques = new ObservableCollection<cheque>();
        private bool _showinfocheque = true;
      
        public List<modereglement> ComboBoxValueList { get; set; }
        /// <summary>
        /// Payment for the grid's current row. It is set by the constructor, then replaced or
        /// cleared in griddet_CurrentItemChanged.
        /// </summary>
        private freglement Myentity { get; set; } = null;
        /// <summary>
        /// Retenue record tied to Myentity. It is loaded only when Myentity.montantrs is above zero
        /// and is null otherwise.
        /// </summary>
        private fretenue Myrsentity { get; set; } = null;
        /// <summary>
        /// True until Window_Loaded completes, then false.
        /// </summary>
        private bool isfirstloaded = true;
        public freglementwindow(freglement _Myentity)
        {
            try
            {
                this.InitializeComponent();
                this.DataContext = this;
                this.Myentity = _Myentity;
                // With an entity, the id, multiple id and type come from it. With null, only the
                // type is set, falling back to mydbinit.doccreglementid.
                if (this.Myentity!=null)
                {
                    Myid = Myentity.freglementid;
                    this.Mymultipleid = this.Myentity.multipleid;
                    this.Mytype0id= this.Myentity.typeid;
                    
                }
                else
                {
                    this.Mytype0id= mydbinit.doccreglementid;
                    this.RaisePropertyChanged("Mytype0id");
                }
                // Both flags come from Myid, not from whether an entity was passed. An entity with
                // freglementid 0 still opens in add mode, id 12 opens in edit mode, and a negative
                // id leaves both flags false.
                this.Isadd = (this.Myid == 0L);
                this.RaisePropertyChanged("Isadd");
                this.Isedit = (this.Myid > 0L);
                this.RaisePropertyChanged("Isedit");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes a starter row into the grid row at handle -2147483647. Mode, status, bank and due
        /// date come from a freshly constructed freglement, and the supplier comes from
        /// Myfournisseurid.
        /// </summary>
        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int rowHandle = -2147483647;
                GridColumn gridColumn1 = griddet.Columns[0];
                griddet.CurrentColumn = gridColumn1;
                freglement item = new freglement();
                object obj = gridview.GetCellElementByRowHandleAndColumn(rowHandle, gridColumn1);
                griddet.SetCellValue(rowHandle, "id", null);
                griddet.SetCellValue(rowHandle, "modeid", item.modereglementid);
                griddet.SetCellValue(rowHandle, "statusid", item.statusreglementid);
                griddet.SetCellValue(rowHandle, "banqueid", item.agencebid);
                griddet.SetCellValue(rowHandle, "echeance", item.echeance);
                griddet.SetCellValue(rowHandle, "fournisseurid", Myfournisseurid);
                // The amount is fixed at 500, whatever the other values are.
                griddet.SetCellValue(rowHandle, "montant", 500M);
                // Focus returns to the first column so editing starts there.
                griddet.CurrentColumn = griddet.Columns[0];
                griddet.CurrentColumn.Focus();
            }
            catch (Exception ex)
            {
            }
        }
      

        private void buttonbuscar_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void buttonbuscar_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Replaces the grid's default key handling. Tab and Shift+Tab, Enter, Right and Left step
        /// one cell forward or back; every other key passes through untouched.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                GridControl gridControl = (GridControl)sender;
                ColumnBase startColumn;
                int direction = 0;
                switch (e.Key)
                {
                    case Key.Tab:
                        direction = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1;
                        break;
                    case Key.Enter:
                        direction = 1;
                        // Enter on the actionadd column adds a row through btaddrowClick instead
                        // of moving, and returns before e.Handled is set.
                        if (griddet.CurrentColumn != null && griddet.CurrentColumn.FieldName == "actionadd")
                        {
                            btaddrowClick(sender, e);
                            return;
                        }
                        break;
                    case Key.Right:
                        direction = 1;
                        break;
                    case Key.Left:
                        direction = -1;
                        break;
                    default:
                        {
                            return;
                        }
                }
                if (direction == 0)
                    return;
                // Keeps stepping until it reaches a column whose TabStop is true. If a move leaves
                // the current column unchanged, for example at the grid's edge, the loop stops
                // instead of spinning.
                do
                {
                    startColumn = griddet.CurrentColumn;
                    if (direction == 1)
                        gridControl.View.MoveNextCell();
                    else
                        gridControl.View.MovePrevCell();
                }
                while (!gridControl.CurrentColumn.TabStop && startColumn != gridControl.CurrentColumn);
                // Marking the key handled keeps the grid from applying its own navigation for the
                // same key.
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
        {
        }

        private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
        }

        private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {
        }
        private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            try
            {
                // The invalid-row event is marked handled with ExceptionMode.NoAction, so the grid
                // takes no action of its own for it.
                e.Handled = true;
                e.ExceptionMode = ExceptionMode.NoAction;
            }
            catch (Exception ex)
            {
            }
        }
        private void gridview_ShownEditor(object sender, EditorEventArgs e)
        {
        }

        private void gridview_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
        }

        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
        }

        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            try
            {
                // IsValid is set before anything else, so a null row, or a row whose cast to
                // rreglement throws and is caught, still counts as valid.
                e.IsValid = true;
                if (e.Row == null)
                    return;
                e.Handled = false;

                int type0id = this.Mytype0id;
                rreglement row = (rreglement)e.Row;
            }
            catch (Exception ex)
            {
            }
        }
        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            try
            {
                // Defaults are applied only to the row at handle -2147483647, and only while an
                // editor is active; any other call returns without changes.
                if (e.RowHandle != -2147483647 || griddet.View.ActiveEditor == null)
                    return;

                try
                {
                    // Sélectionner la nouvelle ligne
                    int newRowHandle = -2147483647;

                    // Définir manuellement les valeurs par défaut
                    griddet.SetCellValue(newRowHandle, "echeance", DateTime.Now);
                    // Mysoldeclt is copied into montant only in add mode with Myid 0; otherwise
                    // montant is not set here.
                    if (this.Isadd && this.Myid == 0L)
                        griddet.SetCellValue(newRowHandle, "montant", this.Mysoldeclt);
                    griddet.SetCellValue(newRowHandle, "raison", this.Myraison0);

                    // Mettre le focus sur le montant
                    griddet.CurrentColumn = griddet.Columns["montant"];

                    griddet.CurrentColumn.Focus();
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                var truc = lookfournisseur.SelectedItem;
            }
            catch (Exception ex)
            {
            }
        }

        private void PART_Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          
        }

        private void combomode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Enter anywhere in the window moves keyboard focus to the next element in tab order
        /// instead of its default action.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Passer au composant suivant
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    // With no focused UIElement nothing moves, but the key is still marked
                    // handled.
                    UIElement element = Keyboard.FocusedElement as UIElement;
                    if (element != null)
                    {
                        element.MoveFocus(request);
                    }

                    // Empêcher DevExpress de gérer la navigation
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Add mode focuses the supplier lookup and stamps the current date. Edit mode
                // copies supplier, date and currency from Myentity and fills the grid with
                // remplirgriddet before initrow0, then focuses the grid.
                if (this.Isadd)
                {
                    this.lookfournisseur.Focus();
                    this.Mydate = DateTime.Now;
                    this.RaisePropertyChanged("Mydate");
                    this.initrow0();
                }
                else
                {
                    // Edit mode relies on Myentity from the constructor. A null entity throws
                    // here, and the catch ends loading.
                    this.Myfournisseurid = Myentity.fournisseurid;
                    this.Mydate = Myentity.date;
                    this.RaisePropertyChanged("Mydate");
                    this.Mydeviseid = Myentity.deviseid;
                    this.remplirgriddet();
                    this.initrow0();
                    this.griddet.Focus();
                }
                // Reached only when loading completes without an exception, because a throw jumps
                // to the catch and leaves the flag true.
                isfirstloaded = false;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The item source and its value and display members are assigned each time the popup
        /// opens, so the list reflects Lookupmode at that moment.
        /// </summary>
        private void combomode_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {
                ComboBoxEdit combo = sender as ComboBoxEdit;
                combo.ItemsSource = Lookupmode;
                combo.ValueMember = "modereglementid";
                combo.DisplayMember = "libelle";

                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same pattern as combomode_PopupOpening, using Lookupagences keyed on agencebid.
        /// </summary>
        private void combobanque_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {
                ComboBoxEdit combo = sender as ComboBoxEdit;
                combo.ItemsSource = Lookupagences;
                combo.ValueMember = "agencebid";
                combo.DisplayMember = "libelle";

                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same pattern, using Typereglements keyed on typeid.
        /// </summary>
        private void combotype_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {
                ComboBoxEdit combo = sender as ComboBoxEdit;
                combo.ItemsSource = this.Typereglements;
                combo.ValueMember = "typeid";
                combo.DisplayMember = "libelle";
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same pattern, using Lookupstatus keyed on statusreglementid.
        /// </summary>
        private void combostatus_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {
                ComboBoxEdit combo = sender as ComboBoxEdit;
                combo.ItemsSource = Lookupstatus;
                combo.ValueMember = "statusreglementid";
                combo.DisplayMember = "libelle";
                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void PART_Editor_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
           
     
        }

        private void combobanque_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        private void combostatus_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
           

     
        }

        private void combotype_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
           
        }

        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                // A null current item, or a row whose id is null, clears the selection. An item
                // that is not an rreglement makes the as-cast yield null, and reading id throws
                // into the catch.
                this.Myreglementid = (this.griddet.CurrentItem != null) ? (this.griddet.CurrentItem as rreglement).id : new long?();
                if (!this.Myreglementid.HasValue)
                {
                    this.Myentity = null;
                    this.Myrsentity = null;
                    this.grpaffect.Visibility = Visibility.Hidden;
                    this.btadd.Visibility = Visibility.Hidden;
                    this.btdelete.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Reloads the payment with AsNoTracking, so the context does not track the
                    // returned instance. If no row matches, FirstOrDefault gives null and the next
                    // line throws into the catch.
                    this.Myentity = EntityFrameworkQueryableExtensions.AsNoTracking<freglement>(mycontext.freglements).Where<freglement>((Expression<Func<freglement, bool>>)(x => x.freglementid == this.Myreglementid)).FirstOrDefault<freglement>();
                    // A typeid of 99 becomes 5, and any other value passes through unchanged; for
                    // example, 3 stays 3.
                    this.Mytypeid = this.Myentity.typeid == 99 ? 5 : (this.Myentity.typeid == 99 ? 6 : this.Myentity.typeid);
                    // A retenue record is looked up only when montantrs is above zero; otherwise
                    // any earlier one is dropped.
                    if (this.Myentity.montantrs > 0.0M)
                    {
                        this.Myrsentity = EntityFrameworkQueryableExtensions.AsNoTracking<fretenue>(mycontext.fretenues).Where<fretenue>((Expression<Func<fretenue, bool>>)(x => x.freglementid == this.Myreglementid)).FirstOrDefault<fretenue>();
                    }
                    else
                    {
                        this.Myrsentity = null;
                    }
                    this.grpaffect.Visibility = Visibility.Visible;
                    this.btadd.Visibility = Visibility.Visible;
                    this.btdelete.Visibility = Visibility.Visible;
                }
                // Called in both branches, so the assignment area is refreshed even after the
                // selection is cleared.
                rempliraffectation();
            }
            catch (Exception ex)
            {
            }
        }

        private void combomode_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        private void combostatus0_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
           
        }

        private void combomode0_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        private void combobanque0_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        private void combotype0_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }
    }
}
