/*
 * Code-behind for a DevExpress grid of freglement rows. On load it builds a status menu from the
 * statusreglements table. Choosing a status writes it to the selected or current rows in one
 * transaction, copies the change onto those row objects in memory, then refreshes. Other handlers
 * compute a document-number column on demand, pass print, edit and filter actions to the
 * freglementCollectionViewModel found in DataContext, and export the grid. Most handlers discard
 * exceptions in an empty catch, so a failure leaves the screen unchanged; Status_ItemClick is the
 * one place that shows an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Mvvm;
using DevExpress.Utils;
using System.Management;
using Dapper;

namespace Galvalia.Views
{
    public partial class freglementCollectionView : UserControl
    {
        /// <summary>
        /// An exception from InitializeComponent is swallowed, so a XAML load failure leaves a
        /// control whose named elements may be null; later handlers then fall into their own catch
        /// blocks.
        /// </summary>
        public freglementCollectionView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Takes the value produced by conditional formatting as the final cell appearance value
        /// and marks the event handled, so that value is used instead of the default appearance.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }

        /// <summary>
        /// Converts a colour string from the couleur column, such as a hex code or a named colour,
        /// into a brush. Any conversion failure returns null, so the menu item keeps its default
        /// background.
        /// </summary>
        private System.Windows.Media.SolidColorBrush getcolor(string libcolor)
        {
            try
            {
                BrushConverter converter = new BrushConverter();
                return (System.Windows.Media.SolidColorBrush)converter.ConvertFrom(libcolor);
            }
            catch (Exception)
            {
            }

            return null;
        }
        /// <summary>
        /// Builds the status submenu from the statusreglements table, ordered by id. Each item's
        /// Tag holds its statusreglementid, which Status_ItemClick reads back.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list is kept in a field so that Status_ItemClick can attach the matching
                // statusreglement object to edited rows without another query.
                this.liststatus = mydbinit.mycontext.statusreglements.AsNoTracking().OrderBy(x => x.statusreglementid).ToList();

                foreach (statusreglement item in this.liststatus)
                {
                    BarButtonItem btstatus = new BarButtonItem { Content = item.libelle, Tag = item.statusreglementid, Background = getcolor(item.couleur) };
                    btstatus.ItemClick += Status_ItemClick;

                    this.brStatus.Items.Add(btstatus);
                }
            }
            catch (Exception)
            {
            }
        }

        private List<statusreglement> liststatus = new List<statusreglement>();

        /// <summary>
        /// Applies the status whose id is held in the clicked item's Tag. The steps run in a fixed
        /// order: collect the ids, update the database inside a transaction, copy the change onto
        /// the in-memory row objects, then refresh. The in-memory step runs only after the commit,
        /// so a failed update leaves the rows as they were and the error message is shown.
        /// </summary>
        private void Status_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                object s = e.Item.Tag;

                if (s != null)
                {
                    // Tag was set from statusreglementid, so its text parses back to the same int.
                    // A non-numeric Tag throws into the outer catch and is ignored.
                    int currentstatusid = int.Parse(s.ToString());

                        try
                        {

                            List<long> ids = new List<long>();

                            // With any row selected, every selected payment is updated.
                            // Otherwise only the current row is updated.
                            if (this.gridControl.SelectedItems != null && this.gridControl.SelectedItems.Count > 0)
                            {
                            ids = this.gridControl.SelectedItems.Cast<freglement>().ToList().Select(x => x).Select(x => x.freglementid).ToList();
                        }
                            else if (this.gridControl.CurrentItem != null)
                            {
                                ids.Add(((this.gridControl.CurrentItem as freglement).freglementid));
                            }


                            // The writes go through a new context rather than the shared
                            // mydbinit.mycontext, so the transaction belongs only to this block
                            // and is disposed with it.
                            using (departmentContext mycontext = new departmentContext())
                            {

                                try
                                {
                                    mycontext.Database.BeginTransaction();

                                    // Each id gets its own UPDATE, and ExecuteSqlRaw turns {0} and
                                    // {1} into parameters. If no row is selected and there is no
                                    // current row, ids is empty and an empty transaction is
                                    // committed.
                                    foreach (long el in ids)
                                    {
                                        mycontext.Database.ExecuteSqlRaw("update freglements set statusreglementid={0} where freglementid={1}", currentstatusid, el);
                                    }
                                    mycontext.Database.CommitTransaction();

                                }
                                catch (Exception)
                                {
                                    // Rolling back before rethrowing undoes the updates already
                                    // run for earlier ids, so either every row changes or none
                                    // does. The rethrow reaches the catch that shows the message.
                                    mycontext.Database.RollbackTransaction();
                                    throw;
                                }
                            }


                            // Selection is tested with the same rule used to build ids, so the
                            // objects changed here are the rows that were updated. currentstatus
                            // is null if the id is not in liststatus.
                            if (this.gridControl.SelectedItems != null && this.gridControl.SelectedItems.Count > 0)
                            {
                                statusreglement currentstatus = this.liststatus.Where(x => x.statusreglementid == currentstatusid).FirstOrDefault();

                                foreach (var xx in this.gridControl.SelectedItems)
                                {
                                    (xx as freglement).statusreglementid = currentstatusid;
                                    (xx as freglement).statusreglement = currentstatus;
                                }                            
                                
                            }
                            else
                            {
                                if (this.gridControl.CurrentItem != null)
                                {
                                    statusreglement currentstatus = this.liststatus.Where(x => x.statusreglementid == currentstatusid).FirstOrDefault();
                                    
                                    (this.gridControl.CurrentItem as freglement).statusreglementid = currentstatusid;
                                    (this.gridControl.CurrentItem as freglement).statusreglement = currentstatus;
                                }
                            }

                            // When DataContext is the expected view model, its Refresh is used.
                            // Otherwise the grid only re-reads the row objects that were just
                            // changed.
                            freglementCollectionViewModel viewModel = this.DataContext as freglementCollectionViewModel;
                            if (viewModel != null)
                            {
                                viewModel.Refresh();
                            }
                            else
                            {
                                this.gridControl.RefreshData();
                            }

                        }
                        catch (Exception ex)
                        {
                            DXMessageBox.Show(ex.Message);
                        }

            }

            }
            catch (Exception)
            {
            }
        }


        private void TableView_CustomRowAppearance(object sender, CustomRowAppearanceEventArgs e)
		{
		}
		

		
		/// <summary>
		/// Returns the text for the documentnumero column. A positive myid names one document, read
		/// from ffactures, fbls or fcommandes when typeid is 0, 2 or 3. Otherwise the document ids
		/// come from the freglementdets rows of freglementid, and their numbers are joined with
		/// spaces; for example, two matching fbls rows numbered 12 and 15 give "12 15". Any other
		/// typeid, and any exception, yield the empty string.
		/// </summary>
		string Getdocnumero(long  myid,int typeid,long freglementid)
		{
			string ss="";
			try
			{
			if (myid>0)
            {
				switch (typeid)
				{
					case 0:
						return mydbinit.mycontext.ffactures.AsNoTracking().Where(x=>x.ffactureid==myid).FirstOrDefault().ffacturenumero.ToString();
					case 2:
						return mydbinit.mycontext.fbls.AsNoTracking().Where(x=>x.fblid==myid).FirstOrDefault().fblnumero.ToString();
					case 3:
						return mydbinit.mycontext.fcommandes.AsNoTracking().Where(x=>x.fcommandeid==myid).FirstOrDefault().fcommandenumero.ToString();
				}
				
			}
			else
			{
				// Detail rows with a documentid of 0 or less are skipped, so a freglementid with
				// no linked documents gives the empty string.
				List<long> distid = mydbinit.mycontext.freglementdets.Where(x=>x.freglementid==freglementid && x.documentid>0).Select(v => v.documentid).ToList();
				
				switch (typeid)
				{
					case 0:
						foreach (ffacture s in mydbinit.mycontext.ffactures.AsNoTracking().Where(x=>distid.Contains(x.ffactureid)))
						{
							// The separator goes only before the second and later numbers, so the
							// result has no leading or trailing space.
							if (ss!="")
							{
								ss+=" ";
							}
							ss+=s.ffacturenumero.ToString();
						}
						return ss;
					case 2:
						foreach (fbl s in mydbinit.mycontext.fbls.AsNoTracking().Where(x=>distid.Contains(x.fblid)))
						{
							if (ss!="")
							{
								ss+=" ";
							}
							ss+=s.fblnumero.ToString();
						}
						return ss;
					case 3:
						foreach (fcommande s in mydbinit.mycontext.fcommandes.AsNoTracking().Where(x=>distid.Contains(x.fcommandeid)))
						{
							if (ss!="")
							{
								ss+=" ";
							}
							ss+=s.fcommandenumero.ToString();
						}
						return ss;
				}

			}
			}
			catch (Exception)
			{
			}

			return ss;
		}
		
		/// <summary>
		/// Runs whenever the grid asks for a cell's text, so each displayed documentnumero cell
		/// costs one or more database queries through Getdocnumero. It does nothing unless
		/// mydbinit.showdocnumero is set.
		/// </summary>
		private void gridControl_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
		{
			try
			{
			if (!mydbinit.showdocnumero) return;
			if (!e.Column.FieldName.Equals("documentnumero")) return;
		    // The casts unbox the cell values and need exactly long, int and long. A null or
		    // differently typed value throws, the catch returns, and the cell keeps its default
		    // text.
		    e.DisplayText = Getdocnumero((long) this.gridControl.GetCellValue(e.RowHandle, "documentid") ,(int) this.gridControl.GetCellValue(e.RowHandle, "typeid") ,(long) this.gridControl.GetCellValue(e.RowHandle, "freglementid"));
			}
			catch (Exception)
			{
				return;
			}
		}

       

        /// <summary>
        /// The three print buttons differ only in the string passed to Print: "0", "1" or "2".
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                freglementCollectionViewModel viewModel = this.DataContext as freglementCollectionViewModel;
                if (viewModel == null) return;
                viewModel.Print("0");
            }
            catch (Exception)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                freglementCollectionViewModel viewModel = this.DataContext as freglementCollectionViewModel;
                if (viewModel == null) return;
                viewModel.Print("1");
            }
            catch (Exception)
            {
            }
        }
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                freglementCollectionViewModel viewModel = this.DataContext as freglementCollectionViewModel;
                if (viewModel == null) return;
                viewModel.Print("2");
            }
            catch (Exception)
            {
            }
        }
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result from the rights check ends the handler with no message; otherwise
                // the grid is exported as a spreadsheet.
                if(!mydbinit.verifdroitbyname("exportreglementfrs"))
                {
                    return;
                }
                mydbinit.exportgridtoxls(this.gridControl, "reglements frs");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Dispatches on the clicked item's Tag. For "0", "1" and "2", the ids list only decides
        /// whether an editcreglementView opens in the mode given by the tag, and that window
        /// receives this control rather than the ids. For "3", the current row opens through the
        /// view model's Edit. Any other tag does nothing.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                object s = e.Item.Tag;

                if (s == null) return;

                List<long> ids = new List<long>();

                // Uses the same rule as Status_ItemClick: the selected rows take priority, and the
                // current row is used only when nothing is selected.
                if (this.gridControl.SelectedItems != null && this.gridControl.SelectedItems.Count > 0)
                {
                    ids = this.gridControl.SelectedItems.Cast<freglement>().ToList().Select(x => x).Select(x => x.freglementid).ToList();
                }
                else if (this.gridControl.CurrentItem != null)
                {
                    ids.Add((this.gridControl.CurrentItem as freglement).freglementid);
                }

                switch (s.ToString())
                {
                    case "0":
                        
                        if (ids != null && ids.Count > 0)
                        {
                            mydbinit.Showwindow(new editcreglementView(null, 0, this));
                        }
                         
                        break;
                    case "1":

                        if (ids != null && ids.Count > 0)
                        {
                            mydbinit.Showwindow(new editcreglementView(null, 1, this));
                        }
                        
                        break;
                    case "2":
                        if (ids != null && ids.Count > 0)
                        {
                            mydbinit.Showwindow(new editcreglementView(null, 2, this));
                        }
                        
                        break;

                    case "3":
                        freglementCollectionViewModel viewModel = this.DataContext as freglementCollectionViewModel;
                        if (viewModel == null) return;
                        freglement change = this.gridControl.CurrentItem as freglement;
                        if (change != null)
                        {
                            viewModel.Edit(change);
                        }
                        break;
                }


                
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Both combo-box handlers pass both selections, so closing either popup reapplies the
        /// filter from the current state of the two combos together.
        /// </summary>
        private void MyComboBox2_PopupClosed(object sender, ClosePopupEventArgs e)
        {
            try
            {
                var ss = this.MyComboBox2.SelectedItems;

                freglementCollectionViewModel viewModel = this.DataContext as freglementCollectionViewModel;
                if (viewModel == null) return;
                viewModel.filterfreglement(this.MyComboBox2.SelectedItems, this.MyComboBox3.SelectedItems);
            }
            catch (Exception)
            {
            }
        }

        private void MyComboBox3_PopupClosed(object sender, ClosePopupEventArgs e)
        {
            try
            {
                var ss = this.MyComboBox3.SelectedItems;

                freglementCollectionViewModel viewModel = this.DataContext as freglementCollectionViewModel;
                if (viewModel == null) return;
                viewModel.filterfreglement(this.MyComboBox2.SelectedItems, this.MyComboBox3.SelectedItems);
            }
            catch (Exception)
            {
            }
        }
    }
}
