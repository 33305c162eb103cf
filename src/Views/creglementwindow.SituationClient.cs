/*
 * Handles the client-situation part of a window: client grid selection, client photo editors,
 * expiry-date columns and a reminder summary. Selecting a client reapplies the client filter and
 * moves the details tabs to the entry tagged for that client. The photo handlers share the
 * photosclients array, the imageChange and isclear flags and the flowselected list of layout
 * panels. The reminder button runs three grid filters, turns each result into a NotificationItem
 * and shows the collected list on tab 3.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Net.Mail;
using System.Windows.Forms;
using System.Linq;
using MimeKit;
using MimeKit.Text;
using Dapper;
using MailKit.Net.Smtp;
using DevExpress.Xpf.Core;
using DevExpress.Data.TreeList;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementwindow.xaml
    /// </summary>
    public partial class creglementwindow : Window, INotifyPropertyChanged
    {
    
        public creglementwindow()
        {
            InitializeComponent();


        }

        


        /// <summary>
        /// Checking and unchecking the box both rerun the same filter, so the grid follows the box
        /// in both directions.
        /// </summary>
        private void cbclientsortclassement_Checked(object sender, RoutedEventArgs e) => SetFilterSituationClient();
        private void cbclientsortclassement_Unchecked(object sender, RoutedEventArgs e) => SetFilterSituationClient();

        private void grdclients_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {

            // While openwindows is true, selection changes are ignored, so the details tabs do not
            // move.
            if (openwindows == false)
            {
                SetFilterClient();

                // The tab index is read before the reset on the next line. Index 1 gives the
                // prefix "-1" and any other index gives "1", so client 42 maps to tag "-1-42" or
                // "1-42".
                string detailsid = (tbclientdetails.SelectedIndex==1? "-1" :"1")+"-"+((dynamic)grdclients.GetFocusedRowCellValue("jClientID")).ToString();
                this.tbclientdetails.SelectedIndex = 0;
                // FirstOrDefault yields null when no TabItem carries the tag; items with a null
                // Tag are skipped before the string cast.
                this.tbclientdetails.SelectedItem = tbclientdetails.Items.Cast<TabItem>().FirstOrDefault(x => x.Tag != null && (string)x.Tag == detailsid);
               
            }
        }




        private void photosclients_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clears the highlight on the first three photo editors, so at most one editor shows
            // the orange border afterwards.
            for (int i = 0; i < 3; i++)
            {
                photosclients[i].BorderBrush = System.Windows.Media.Brushes.Transparent;
                photosclients[i].BorderThickness = new Thickness(0);
            }

            ((DevExpress.Xpf.Editors.ImageEdit)sender).BorderThickness = new Thickness(1);
            ((DevExpress.Xpf.Editors.ImageEdit)sender).BorderBrush = System.Windows.Media.Brushes.Orange;
            if (!((DevExpress.Xpf.Editors.ImageEdit)sender).IsFocused) ((DevExpress.Xpf.Editors.ImageEdit)sender).Focus();
        }

        private void btphotoclientselect_Click(object sender, RoutedEventArgs e)
        {
            // The editor button's Tag must hold a boxed int, because the unboxing cast fails on a
            // string; it indexes photosclients.
            int photoindex = (int)((DevExpress.Xpf.Editors.EditorButton)sender).Tag;
            var selected_photo = photosclients[photoindex];

            
            // The flag is raised before the image is picked, so it stays set even if no image is
            // chosen.
            imageChange = true;       

            ImageSelectAndView(selected_photo);
        }



        private void clearclientselected(object sender, RoutedEventArgs e)
        {
            var selected_photo = photosclients[(int)((DevExpress.Xpf.Editors.EditorButton)sender).Tag];
            // Clearing sets both isclear and imageChange, while selecting an image sets only
            // imageChange.
            isclear = true;
            selected_photo.EditValue = null;
            imageChange = true;
        }

        public xelement cliententity { get; set; } = new xelement();

        private void btclientswaperecto(object sender, RoutedEventArgs e)
        {
            int imgidxrecto = 0;
            int imgidxverso = 0;

            ImageSource imgrecto = null;             
            ImageSource imgverso = null;


            DevExpress.Xpf.LayoutControl.FlowLayoutControl tempflow;
            // Acts only when exactly four panels are selected. It swaps panels 1 and 2 in the
            // list, then swaps the two images inside each untagged panel.
            if (this.flowselected.Count == 4)
            {
                tempflow = this.flowselected[1];
                this.flowselected[1] = this.flowselected[2];
                this.flowselected[2] = tempflow;
                for (int i = 0; i < this.flowselected.Count; i++)
                {
                    if (this.flowselected[i].Tag == null)
                    {
                        // Only panels holding exactly two image editors are swapped; any other
                        // count is left as is.
                        IEnumerable<FrameworkElement> childrens = Morph.FindVisualChildrenByType<DevExpress.Xpf.Editors.ImageEdit>(this.flowselected[i]);
                        if (childrens.Count() == 2)
                        { 
                            // Tags are read with Convert.ToInt32 because they may not be ints yet.
                            // The names are crossed: imgverso takes the first editor's image and
                            // imgrecto the second's, so the two assignments below exchange them.
                            imgidxrecto = Convert.ToInt32(childrens.ElementAt(0).Tag);
                            imgverso = (ImageSource)((DevExpress.Xpf.Editors.ImageEdit)childrens.ElementAt(0)).EditValue;
                            imgidxverso = Convert.ToInt32(childrens.ElementAt(1).Tag);
                            imgrecto = (ImageSource)((DevExpress.Xpf.Editors.ImageEdit)childrens.ElementAt(1)).EditValue;
                            ((DevExpress.Xpf.Editors.ImageEdit)childrens.ElementAt(0)).EditValue = imgrecto;
                            ((DevExpress.Xpf.Editors.ImageEdit)childrens.ElementAt(1)).EditValue = imgverso;
                            childrens.ElementAt(1).Tag = imgidxrecto;
                            childrens.ElementAt(0).Tag = imgidxverso;
                            // Each editor's new image and index are passed with the panel's
                            // position i.
                            flowselectedTobasestream(i, (ImageSource)((DevExpress.Xpf.Editors.ImageEdit)childrens.ElementAt(0)).EditValue, (int)childrens.ElementAt(0).Tag);
                            flowselectedTobasestream(i, (ImageSource)((DevExpress.Xpf.Editors.ImageEdit)childrens.ElementAt(1)).EditValue, (int)childrens.ElementAt(1).Tag);
                        }
                    }                
                }          
            }
        }

        private void grdclients_CustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            // All three columns follow one rule: a date before today shows the text "dépasser la
            // date". Otherwise e.Value is left as supplied, and a date equal to today is not
            // flagged.
            if (e.Column.Name == "datepasseport")
            {
                if (Convert.ToDateTime(e.Row.Datepassport) < DateTime.Today) e.Value = "dépasser la date";
            }
            if (e.Column.Name == "datecipasseport")
            {
                if (Convert.ToDateTime(e.Row.Datecip) < DateTime.Today) e.Value = "dépasser la date";

            }
            if (e.Column.Name == "datecasierasseport")
            {
                if (Convert.ToDateTime(e.Row.Datecasier) < DateTime.Today) e.Value = "dépasser la date";
            }
        }

        private void Btnotifrelance_Click(object sender, RoutedEventArgs e)
        {

            // The grid is detached and notifs replaced before the rebuild, so the grid never shows
            // a half-built list.
            this.grdrappel.ItemsSource = null;
            notifs = null;
            notifs = new System.Collections.ObjectModel.ObservableCollection<NotificationItem>();

            // The cast to bool throws if the checkbox is in the indeterminate (null) state.
            if ((bool)this.cbpasseport.IsChecked)
            {

                NotificationItem notif = new NotificationItem
                {
                    Name = $"{this.lbpasseport.Content}",
                    Description = $"{this.lbpasseport.Content}",
                    Image = this.grprelancepasseport.State,
                    Idx = 0,
                    Status = "+" + "0",
                    LastDate = null,
                    NbRow = 0,
                    NbSended = 0
                };
             
                // The filter must run before the row counts are read, since both counts come from
                // the filtered grid.
                SetFilterRelancePasseport();

                notif.NbRow = this.grdrelancepasseport.VisibleRowCount;
                // The warning test uses FilteredRowCount, but the status uses VisibleRowCount. For
                // example, 5 visible rows gives Status "+5", while no matching rows leaves "+0"
                // and sets the Information icon.
                if (((DevExpress.Data.DataController)this.grdrelancepasseport.DataController).FilteredRowCount != 0)
                {
                    
                    this.grprelancepasseport.State = DevExpress.Utils.ToolTipIconType.Warning;
                    notif.Image = this.grprelancepasseport.State;
                    notif.Status = "+" + notif.NbRow;
                }
                else
                {
                    this.grprelancepasseport.State = DevExpress.Utils.ToolTipIconType.Information;
                    notif.Image = this.grprelancepasseport.State;
                }


                notifs.Add(notif);
            }

            if ((bool)this.cbcasier.IsChecked)
            {

                NotificationItem notif = new NotificationItem
                {
                    Name = $"{this.lbcasier.Content}",
                    Description = $"{this.lbcasier.Content}",
                    Image = this.grprelancecasier.State,
                    Idx = 0,
                    Status = "+" + "0",
                    LastDate = null,
                    NbRow = 0,
                    NbSended = 0
                };

                SetFilterRelanceCasier();
                notif.NbRow = this.grdrelancecasier.VisibleRowCount;
                // The test is written the other way round from the other two blocks, but the
                // result is the same: zero rows gives Information, otherwise Warning with "+N".
                if (((DevExpress.Data.DataController)this.grdrelancecasier.DataController).FilteredRowCount == 0)
                {

                    this.grprelancecasier.State = DevExpress.Utils.ToolTipIconType.Information;
                    notif.Image = this.grprelancecasier.State;
                }
                else
                {
                    this.grprelancecasier.State = DevExpress.Utils.ToolTipIconType.Warning;
                    notif.Image = this.grprelancecasier.State;
                    notif.Status = "+" + notif.NbRow;
                }

                notifs.Add(notif);
            }

            if ((bool)this.cbcip.IsChecked)
            {
                NotificationItem notif = new NotificationItem
                {
                    Name = $"{this.lbcip.Content}",
                    Description = $"{this.lbcip.Content}",
                    Image = this.grprelancecip.State,
                    Idx = 0,
                    Status = "+" + "0",
                    LastDate = null,
                    NbRow = 0,
                    NbSended = 0
                };


                SetFilterRelanceCip();
                notif.NbRow = this.grdrelancecip.VisibleRowCount;
                if (((DevExpress.Data.DataController)this.grdrelancecip.DataController).FilteredRowCount != 0)
                {
                    this.grprelancecip.State = DevExpress.Utils.ToolTipIconType.Warning;
                    notif.Image = this.grprelancecip.State;
                    notif.Status = "+" + notif.NbRow;
                }
                else
                {
                    this.grprelancecip.State = DevExpress.Utils.ToolTipIconType.Information;
                    notif.Image = this.grprelancecip.State;
                }

                notifs.Add(notif);
            }

            // The client-situation filter for client is reapplied after the three reminder filters
            // and before the list is bound.
            SetFilterClientSituation(client);
            this.grdrappel.ItemsSource = notifs;
            
            this.tbmain.SelectedIndex = 3;
        }
    }
}
