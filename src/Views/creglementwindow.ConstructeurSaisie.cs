/*
 * A WPF window for entering and editing payments (creglement records). Its data context is the
 * window itself. The constructor records whether a payment was passed in, and from that it derives
 * the add or edit mode. Window_Loaded then fills the header fields and prepares the detail grid
 * griddet, whose rows are rreglement items. Keyboard handlers move focus across cells and fields.
 * Each combo box gets its lookup list when its popup opens. Changing the current grid row reloads
 * that row's payment and any linked cretenue from mycontext without tracking, shows or hides the
 * allocation area, and then calls rempliraffectation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;

using Galvalia.Services;
using Galvalia.Common;
using Galvalia.ViewModels;
using System.Windows.Interactivity;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementwindow.xaml
    /// </summary>
    public partial class creglementwindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as the payment given to the constructor, which may be null. Window_Loaded reads
        /// it in edit mode, and griddet_CurrentItemChanged later replaces it with the record of the
        /// selected row.
        /// </summary>
        private creglement Myentity { get; set; }
        /// <summary>
        /// The cretenue linked to the selected payment. It is loaded only when that payment's
        /// montantrs is above zero and is null otherwise.
        /// </summary>
        private cretenue Myrsentity { get; set; }

        private bool _showinfocheque = true;
        /// <summary>
        /// Cleared at the end of a successful Window_Loaded, so it stays true if loading stops
        /// early on an exception.
        /// </summary>
        private bool isfirstloaded = true;

        /// <summary>
        /// Only sets identifiers and mode flags here. Field values and grid contents are filled
        /// later in Window_Loaded, once the controls exist.
        /// </summary>
        public creglementwindow(creglement _Myentity)
        {
            try
            {
                InitializeComponent();

                DataContext = this;

                Myentity = _Myentity;

                if (Myentity != null)
                {
                    // Keeps the identifiers of an existing payment so that the mode test below
                    // treats the window as an edit.
                    Myid = Myentity.creglementid;
                    Mymultipleid = Myentity.multipleid;
                    Mytype0id = Myentity.typeid;

                }
                else
                {
                    // Without a payment, Myid is not assigned here, so the mode flags below depend
                    // on whatever value Myid already holds.
                    Mytype0id = mydbinit.doccreglementid;
                    RaisePropertyChanged("Mytype0id");

                }

                // An id of 0 means add and a positive id means edit. A negative id would leave
                // both flags false.
                Isadd = (Myid == 0);
                RaisePropertyChanged("Isadd");

                Isedit = (Myid > 0);
                RaisePropertyChanged("Isedit");


            }
            catch (Exception ex)
            {


            }
        }

        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                int rowhandle = GridControl.NewItemRowHandle;
                GridColumn column = griddet.Columns[0];

                griddet.CurrentColumn = column;

                // A fresh creglement supplies the default values for mode, status, bank and due
                // date, so the new row gets whatever that class initialises them to.
                creglement myrow = new creglement();

                var rowElement = gridview.GetCellElementByRowHandleAndColumn(rowhandle, column);
                // Every value is written to the grid's new-item row handle, which fills the
                // pending new row rather than an existing one.
                griddet.SetCellValue(rowhandle, "id", null);
                griddet.SetCellValue(rowhandle, "modeid", myrow.modereglementid);
                griddet.SetCellValue(rowhandle, "statusid", myrow.statusreglementid);
                griddet.SetCellValue(rowhandle, "banqueid", myrow.agencebid);
                griddet.SetCellValue(rowhandle, "echeance", myrow.echeance);
                griddet.SetCellValue(rowhandle, "clientid", Myclientid);
                griddet.SetCellValue(rowhandle, "montant", 500m);


                // Returns focus to the first column so that typing continues at the start of the
                // row just filled.
                griddet.CurrentColumn = griddet.Columns[0];

                griddet.CurrentColumn.Focus();

            }
            catch (Exception ex)
            {
                return;
            }
        }

        private void buttonbuscar_GotFocus(object sender, RoutedEventArgs e)
        {

            try
            {

            }
            catch (Exception ex)
            {
                return;
            }
        }

        private void buttonbuscar_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                return;
            }
        }



        public List<modereglement> ComboBoxValueList { get; set; }



        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
            }
            catch
            {

            }

        }

        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                // The grid raising the event, used below for its view's cell navigation.
                var myrow = (GridControl)sender;
                int offset = 0;

                switch (e.Key)
                {
                    case Key.Tab:
                        {
                            // Shift+Tab moves back one cell, and plain Tab moves forward.
                            offset = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : +1;
                        }
                        break;
                    case Key.Enter:
                        {
                            offset = +1;
                            // Enter on the action column adds a row and returns at once. The event
                            // is left unhandled, so no cell move happens.
                            if (griddet.CurrentColumn != null && griddet.CurrentColumn.FieldName == "actionadd")
                            {
                                btaddrowClick(sender, e);
                                return;
                            }
                        }
                        break;
                    case Key.Right:
                        {
                            offset = +1;
                        }
                        break;
                    case Key.Left:
                        {
                            offset = -1;
                        }
                        break;
                    case Key.Escape:
                        // Escape is left to the grid's own handling.
                        return;
                    default:
                        break;
                }
                if (offset == 0)
                    return;
                ColumnBase initialColumn;
                // Keeps moving while the reached column has TabStop off. It stops when the current
                // column no longer changes, which happens at the grid's edge. Example: pressing
                // Tab on column A, where B has TabStop off and C has it on, moves to B and then to
                // C.
                do
                {
                    initialColumn = myrow.CurrentColumn;
                    if (offset == +1)
                        myrow.View.MoveNextCell();
                    else
                        myrow.View.MovePrevCell();
                }
                while (!myrow.CurrentColumn.TabStop && initialColumn != myrow.CurrentColumn);
                // Marking the key handled stops the grid from also applying its default move for
                // the same key.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                return;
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
                // Suppresses the grid's default reaction to an invalid row, so no error is
                // displayed.
                e.Handled = true;
                e.ExceptionMode = ExceptionMode.NoAction;
            }

            catch
            {
                return;
            }
        }

        private void gridview_ShownEditor(object sender, EditorEventArgs e)
        {

        }



        private void gridview_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
                {

                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {

            try
            {
                {

                }

            }
            catch (Exception ex)
            {

            }
        }


        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
            try
            {
                // Rows are accepted by default, and no condition in this handler sets IsValid to
                // false. The cast below throws for any row that is not an rreglement, and the
                // catch absorbs it.
                e.IsValid = true;

                if (e.Row == null) return;

                e.Handled = false;

                var myitem = Mytype0id;

                var myrow = (rreglement)e.Row;
            }
            catch (Exception ex)
            { }
        }

        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            try
            {
                // Runs only for the grid's new-item row while an editor is active.
                if (e.RowHandle == GridControl.NewItemRowHandle && griddet.View.ActiveEditor != null)
                {

                    try
                    {

                        int rowhandle = GridControl.NewItemRowHandle;

                        // A new row's due date starts at the current time.
                        griddet.SetCellValue(rowhandle, "echeance", DateTime.Now);
                        // The client balance is used as the default amount only when adding a
                        // payment that has no id yet. When editing, the amount stays empty.
                        if (Isadd && Myid == 0)
                            griddet.SetCellValue(rowhandle, "montant", Mysoldeclt);

                        griddet.SetCellValue(rowhandle, "raison", Myraison0);

                        // Focus jumps to the amount column so the user can adjust the prefilled
                        // value first.
                        griddet.CurrentColumn = griddet.Columns["montant"];

                        griddet.CurrentColumn.Focus();
                    }

                    catch (Exception ex)
                    {
                    }

                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        private void lookclient_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {

                var item = lookclient.SelectedItem;

            }

            catch (Exception ex)
            {
                return;
            }

        }


        private void PART_Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

            }
            catch
            {
                return;
            }
        }

        private void combomode_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
             try
            {
                if (e.Key == Key.Enter)
                {
                    // Enter acts like Tab at window level, moving focus to the next element in tab
                    // order.
                    TraversalRequest focusNext = new(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement focusedElement)
                    {
                        focusedElement.MoveFocus(focusNext);
                    }

                    e.Handled = true;

                }
            }
            catch (Exception ex)
            { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // In add mode the header starts at today's date and focus goes to client
                // selection. In edit mode the header is copied from Myentity, which must be
                // non-null here, and the grid is filled before initrow0 runs.
                if (Isadd)
                {
                    lookclient.Focus();

                    Mydate = DateTime.Now;
                    RaisePropertyChanged("Mydate");

                    initrow0();
                }

                else
                {

                    Myclientid = Myentity.clientid;

                    Mydate = Myentity.date;
                    RaisePropertyChanged("Mydate");

                    Myemployeeid = Myentity.employeeid;
                    Mydeviseid = Myentity.deviseid;
                      
                   // Fills the grid before initrow0, so the initial row is prepared against the
                   // loaded rows.
                   remplirgriddet();
                   initrow0();

                    griddet.Focus();
                }
                isfirstloaded = false;



            }
            catch (Exception ex)
            { }
        }

        private void combomode_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {

                ComboBoxEdit myitem = (ComboBoxEdit)sender;


                // The source and its value and display members are assigned each time the popup
                // opens, so the list reflects Lookupmode at that moment.
                myitem.ItemsSource = Lookupmode;
                myitem.ValueMember = nameof(modereglement.modereglementid);
                myitem.DisplayMember = nameof(modereglement.libelle);

                e.Handled = true;

            }
            catch (Exception ex)
            { }
        }



        private void combobanque_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {

                ComboBoxEdit myitem = (ComboBoxEdit)sender;


                myitem.ItemsSource = Lookupagences;
                // Binds by the property names agencebid and libelle of the items in Lookupagences.
                myitem.ValueMember = "agencebid";
                myitem.DisplayMember = "libelle";

                e.Handled = true;
            }
            catch (Exception ex)
            { }
        }

        private void combotype_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {

                ComboBoxEdit myitem = (ComboBoxEdit)sender;


                // The value member is typeid, the same field that Mytypeid is mapped from when a
                // grid row is selected.
                myitem.ItemsSource = Typereglements;
                myitem.ValueMember = nameof(TypereglementObject.typeid);
                myitem.DisplayMember = nameof(TypereglementObject.libelle);

                e.Handled = true;
            }
            catch (Exception ex)
            { }
        }

        private void combostatus_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            try
            {

                ComboBoxEdit myitem = (ComboBoxEdit)sender;


                myitem.ItemsSource = Lookupstatus;
                myitem.ValueMember = nameof(statusreglement.statusreglementid);
                myitem.DisplayMember = nameof(statusreglement.libelle);

                e.Handled = true;
            }
            catch (Exception ex)
            { }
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
                if (griddet.CurrentItem != null)
                {
                    // Uses the id of the current rreglement row. A row of another type makes the
                    // cast yield null and throws here.
                    Myreglementid = (griddet.CurrentItem as rreglement).id;

                }
                else
                    Myreglementid = null;

                // With no selected payment, the linked entities are cleared and the allocation
                // group and its add and delete buttons are hidden.
                if (Myreglementid == null)
                {
                    Myentity = null;
                    Myrsentity = null;

                    grpaffect.Visibility = Visibility.Hidden;
                    btadd.Visibility= Visibility.Hidden;
                    btdelete.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Reads a fresh, untracked copy of the selected payment, so edits made through
                    // the grid do not affect it. If no record matches, the next line throws and
                    // the remaining steps, rempliraffectation included, do not run.
                    Myentity = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Myreglementid).FirstOrDefault();

                    // typeid 99 maps to 5, typeid 98 maps to 6, and any other value is kept as it
                    // is. For example, a payment of type 99 shows as type 5.
                    Mytypeid = (Myentity.typeid == 99) ? 5 : (Myentity.typeid == 98) ? 6 : Myentity.typeid;

                    // A linked cretenue is looked up only when a withholding amount montantrs is
                    // recorded.
                    if(Myentity.montantrs > 0)
                    {
                        Myrsentity = mycontext.cretenues.AsNoTracking().Where(x => x.creglementid == Myreglementid).FirstOrDefault();
                    }
                    else
                    {
                        Myrsentity = null;
                    }
                   

                    grpaffect.Visibility = Visibility.Visible;
                    btadd.Visibility = Visibility.Visible;
                    btdelete.Visibility = Visibility.Visible;
                }

                // Runs in both branches, so the allocation view always follows the current row,
                // including when that row is cleared.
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
