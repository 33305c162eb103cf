/*
 * Code-behind for the grid of client payments (creglement), which prints, changes status, filters,
 * edits and exports. Most actions pick their target rows the same way: the selected rows, or the
 * current row when nothing is selected. Printing goes either through the view model's Print or
 * straight to mycalcul.ShowReport with rows reloaded from the database. UserControl_Loaded builds
 * a status menu from the web API or the database into liststatus, which Status_ItemClick later
 * reads to update rows in memory after calling the API. The two multi-select combos feed the view
 * model's filter together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.XlsIO;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using UserControl = System.Windows.Controls.UserControl;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.CodeView;
using Binding = System.Windows.Data.Binding;
using MessageBox = System.Windows.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;

namespace Galvalia.Views
{
    public partial class creglementCollectionView : UserControl
    {
        /// <summary>
        /// Yields null when DataContext is missing or is not a creglementCollectionViewModel.
        /// </summary>
        private Galvalia.ViewModels.creglementCollectionViewModel ViewModel => DataContext as Galvalia.ViewModels.creglementCollectionViewModel;

        /// <summary>
        /// A single client per view, used both to read the status list and to send status changes.
        /// </summary>
        private readonly ApiClient _apiClient = new ApiClient();
        /// <summary>
        /// Filled in UserControl_Loaded; Status_ItemClick looks the clicked status up here, so a
        /// status missing from this list leaves rows unchanged in memory.
        /// </summary>
        private List<Model.statusreglement> liststatus = new List<Model.statusreglement>();
        
        
        public creglementCollectionView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Asks the view model to print with code "0"; btprint2 and btprint3 do the same with "1"
        /// and "2". Without the expected view model the click does nothing.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dataContext = DataContext as Galvalia.ViewModels.creglementCollectionViewModel;
                if (dataContext == null)
                {
                    return;
                }

                dataContext.Print("0");
            }
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
            catch (Exception ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
            {
            }
            
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dataContext = DataContext as Galvalia.ViewModels.creglementCollectionViewModel;
                if (dataContext == null)
                {
                    return;
                }

                dataContext.Print("1");
            }
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
            catch (Exception ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
            {
            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dataContext = DataContext as Galvalia.ViewModels.creglementCollectionViewModel;
                if (dataContext == null)
                {
                    return;
                }

                dataContext.Print("2");
            }
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
            catch (Exception ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
            {
            }
        }

        /// <summary>
        /// Prints a receipt for the current grid row only. The row is read again by id from the
        /// database without change tracking, then passed through GetfichesuivedetInfo, so the
        /// report uses stored values rather than the grid object.
        /// </summary>
        private void btprint4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                {
                    // A CurrentItem that is not a creglement gives null here, and the exception
                    // that follows ends the handler in the catch.
                    var reglementid = (gridControl.CurrentItem as Model.creglement).creglementid;

                    var reglements = Model.creglement.GetfichesuivedetInfo(mydbinit.mycontext.creglements.AsNoTracking()
                            .Where(x =>x.creglementid==reglementid))
                        .ToList();
                    // Rounds the net amount to 3 decimals before turning it into words, e.g.
                    // 125.4567 becomes 125.457. If no row comes back, FirstOrDefault is null and
                    // the handler stops in the catch.
                    var myttc = Math.Round(reglements.FirstOrDefault().montantnet, 3);
                    var recrucreglementreport = new FastReport.Report();
                    var obj = new Model.MyMasterObjectSource();

                    // The report source holds exactly this one payment, and paramstring carries
                    // its amount in words.
                    obj.creglements = new ObservableCollection<Model.creglement>{ reglements.FirstOrDefault() };
                    obj.paramstring = ConvertisseurNombreEnLettre.NumberConverted(myttc);
                    // "recucreglement" is the report key for a single payment; the batch handler
                    // passes "recucreglementmultiple".
                    mycalcul.ShowReport(obj, "recucreglement");
                }
            }
            catch (Exception)
            {
            
            }
        }
        /// <summary>
        /// Prints one combined receipt for several payments: all selected rows, or the current row
        /// when none is selected.
        /// </summary>
        private void btprint5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<long> lsdata = new List<long>();  
                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count>0)
                {
                    // The selection takes precedence, so a multi-selection that leaves out the
                    // current row prints only the selected rows.
                    lsdata=gridControl.SelectedItems.Cast<Model.creglement>().Select(x=>x).Select(x=>x.creglementid).ToList();
                }
                else if (gridControl.CurrentItem != null)
                {
                    lsdata.Add((gridControl.CurrentItem as Model.creglement).creglementid);
                }

                // An empty id list yields no rows, so the total below cannot be computed and the
                // catch hides the failure; nothing is printed.
                var reglements = Model.creglement.GetfichesuivedetInfo(mydbinit.mycontext.creglements.AsNoTracking()
                        .Where(x => lsdata.Any(vv=>vv==x.creglementid)))
                    .ToList();
                // The amount in words comes from the total of the batch.
                var myttc = Math.Round(reglements.Select(x => x.montantnet).Aggregate((a, b) => a + b), 3);
                var recrucreglementreport = new FastReport.Report();
                var obj = new Model.MyMasterObjectSource();

                var datamultiple = new ObservableCollection<Model.creglement>();
                foreach (var c in reglements)
                {
                    // The in modifier makes the reference read-only but not the creglement object,
                    // so GetInfolettrage can still set fields on each row before it is added to
                    // the report source.
                    Model.creglement.GetInfolettrage(in c);
                }

                datamultiple.AddRange(reglements);
                obj.creglements = datamultiple;
                // The words describe the batch total, e.g. rows of 100.5 and 49.25 give 149.75.
                obj.paramstring = ConvertisseurNombreEnLettre.NumberConverted(myttc);
                mycalcul.ShowReport(obj, "recucreglementmultiple");

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds the status menu once the control is loaded. When mydbinit.UrlwebApi is set the
        /// statuses come from the web API, otherwise from the database. Because the method is async
        /// void, the catch is what keeps a failure from escaping; it writes to the console and
        /// leaves the menu as it was.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(mydbinit.UrlwebApi))
                {
                    liststatus = await _apiClient.GetStatusReglementAsync();
                }
                else
                {
                    liststatus = mydbinit.mycontext.statusreglements.AsNoTracking().ToList();
                }
                // Clearing first keeps a repeated Loaded event, which WPF raises again when the
                // control re-enters the visual tree, from duplicating entries.
                brStatus.Items.Clear();
                // Ordered by id so the menu order does not depend on the source. Tag holds the id
                // that Status_ItemClick parses back, and the colour string becomes the item
                // background through getcolor.
                foreach (var status in liststatus.OrderBy(x=>x.statusreglementid))
                {
                    var statusItem = new DevExpress.Xpf.Bars.BarButtonItem
                    {
                        Content = status.libelle,
                        Tag = status.statusreglementid,
                        Background = getcolor(status.couleur)
                    };
                    statusItem.ItemClick += Status_ItemClick;
                    brStatus.Items.Add(statusItem);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load statuses: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the clicked status to the target rows. It first sends all their ids to the API
        /// in one call, then updates the same row objects in memory so the grid shows the change
        /// without a reload. If the API call throws, the rows are left untouched.
        /// </summary>
        private async void Status_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                if (e.Item.Tag == null) return;
                
                // Tag holds the int id set in UserControl_Loaded, so ToString followed by
                // int.Parse gets it back, e.g. 4 -> "4" -> 4.
                int newStatusId = int.Parse(e.Item.Tag.ToString());
                var selectedItems = gridControl.SelectedItems?.Cast<Model.creglement>()?.ToList();
                if (selectedItems == null || !selectedItems.Any())
                {
                    if (gridControl.CurrentItem != null)
                    {
                        selectedItems = new List<Model.creglement> { gridControl.CurrentItem as Model.creglement };
                    }
                }
                
                // With neither a selection nor a current row there is nothing to update.
                if (selectedItems == null || !selectedItems.Any()) return;

                var ids = selectedItems.Select(c => c.creglementid).ToList();

                // Call API to update status
                await _apiClient.UpdateStatusAsync(ids, newStatusId);
                
                // Update local data (optional if we call API, but good for speed)
                var newStatus = liststatus.FirstOrDefault(s => s.statusreglementid == newStatusId);
                // Both the id and the navigation object are set, so columns bound to either of
                // them show the new status.
                if (newStatus != null)
                {
                    foreach (var item in selectedItems)
                    {
                        item.statusreglementid = newStatusId;
                        item.statusreglement = newStatus;
                    }
                }

                // RefreshData redraws the grid from the changed objects; the task from
                // RefreshDataSourceAsync is not awaited, so the handler returns before that
                // refresh ends.
                gridControl.RefreshData();
                gridControl.View.RefreshDataSourceAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to update status: " + ex.Message);
            }
        }
        /// <summary>
        /// Turns a status colour string into a brush; BrushConverter accepts named colours and hex
        /// forms such as "#FF0000". Empty or unparseable strings give Transparent rather than an
        /// exception, so one bad status never stops the menu from being built.
        /// </summary>
        private System.Windows.Media.SolidColorBrush getcolor(string libcolor)
        {
            if (string.IsNullOrEmpty(libcolor)) return System.Windows.Media.Brushes.Transparent;
            try
            {
                return (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom(libcolor);
            }
            catch
            {
                return System.Windows.Media.Brushes.Transparent;
            }
        }

        /// <summary>
        /// Applies the filter again with the current selections of both combos whenever this one
        /// closes, so the filter reflects both lists together.
        /// </summary>
        private void MyComboBox2_PopupClosed(object sender, DevExpress.Xpf.Editors.ClosePopupEventArgs e)
        {
            try
            {
                var statut = (ObservableCollection<object>)MyComboBox2.SelectedItems;
                var dataContext = DataContext as Galvalia.ViewModels.creglementCollectionViewModel;
                if (dataContext == null)
                {
                    return;
                }

                dataContext.filtercreglement(MyComboBox2.SelectedItems.ToList(), MyComboBox3.SelectedItems.ToList());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Handles toolbar actions by the item's Tag. "0" to "2" open editcreglementView in that
        /// mode once at least one row is targeted, "3" edits the current row through the view
        /// model, and "4" opens creglementimpayeView for the current row.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var option = e.Item.Tag;
                if (option == null)
                {
                    return;
                }
                // The ids follow the same rule as printing (selection, else current row). Here
                // they only decide whether options 0 to 2 may open, since editcreglementView is
                // given this view and not the ids.
                var ll = new List<long> { };
                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 0)
                {
                    ll = gridControl.SelectedItems.Cast<Model.creglement>().Select(x => x).Select(x => x.creglementid).ToList();
                }
                else if (gridControl.CurrentItem != null)
                {
                    ll.Add((gridControl.CurrentItem as Model.creglement).creglementid);
                }
                
                switch (option.ToString())
                {
                    case "0":
                    {
                            if (ll == null || ll.Count <= 0) break;
                        mydbinit.Showwindow(new editcreglementView(this, 0));
                        break;
                    }
                    case "1":
                    {
                            if (ll == null || ll.Count <= 0) break;
                        mydbinit.Showwindow(new editcreglementView(this,1));
                        break;
                    }
                    case "2":
                    {
                            if (ll == null || ll.Count <= 0) break;
                        mydbinit.Showwindow(new editcreglementView(this,2));
                        break;
                    }
                    case "3":
                    {
                        var dataContext = DataContext as Galvalia.ViewModels.creglementCollectionViewModel;
                        if (dataContext == null)
                        {
                            return;
                        }
                        var classAnnonceSelected =gridControl.CurrentItem as Galvalia.Model.creglement;
                        if (classAnnonceSelected == null)
                        {
                            break;
                        }

                        dataContext.Edit(classAnnonceSelected);
                            break;
                    }
                    case "4":
                    {
                        var selectedItem=gridControl.CurrentItem as Galvalia.Model.creglement;
                        if (selectedItem!=null)
                        {
                            // The row is read again from the database, and the action goes on only
                            // when its statusreglementid is 4; any other status, or a missing row,
                            // returns silently.
                            var reglement=mydbinit.mycontext.creglements.AsNoTracking().Where(x => x.creglementid == selectedItem.creglementid).FirstOrDefault();
                            if(reglement==null || reglement.statusreglementid!=4) return;

                            // The amount left to pay is net minus acompteimpaye, floored at zero:
                            // net 500 with 200 gives 300, and net 500 with 650 gives -150, shown
                            // as 0.
                            decimal monregler = reglement.montantnet - reglement.acompteimpaye;
                            if (monregler < 0) monregler = 0;
                            mydbinit.Showwindow(new creglementimpayeView(77, monregler, reglement.creglementid,reglement.clientid,reglement.montantnet,0,reglement));
                        }
                    }
                        break;
                }
            }
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
            catch (Exception ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
            {
            }
        }

        /// <summary>
        /// Does the same as MyComboBox2_PopupClosed: both lists are always passed, combo 2 first
        /// and combo 3 second, whichever popup closed.
        /// </summary>
        private void MyComboBox3_PopupClosed(object sender, DevExpress.Xpf.Editors.ClosePopupEventArgs e)
        {
            try
            {
                var statut = (ObservableCollection<object>)MyComboBox3.SelectedItems;
                var dataContext = DataContext as Galvalia.ViewModels.creglementCollectionViewModel;
                if (dataContext == null)
                {
                    return;
                }

                dataContext.filtercreglement(MyComboBox2.SelectedItems.ToList(), MyComboBox3.SelectedItems.ToList());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Exports the grid to a spreadsheet only when the current user holds the
        /// exportreglementclient right; otherwise the click does nothing here.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("exportreglementclient"))
                {
                    return;
                }
                // The grid control itself is passed along with a label, rather than the underlying
                // list of payments.
                mydbinit.exportgridtoxls(gridControl,"reglements client");
            }
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
            catch (Exception ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
            {
            }
        }

    }
}
