/*
 * Sets up the detail grid when the control loads. loadusercontrol takes the document id, date and
 * client from Entity according to Mytypeid, sets Isedit, applies the column configuration, hooks
 * the grid and description events, then fills the grid. loadcolumns reads the first master view
 * for libclassename and uses its rows, ordered by ordree, to set visibility, captions, widths and
 * order of the unfixed columns. It hides purchase and margin columns when the user lacks the
 * "showinfoachat" right. Exceptions in each step are caught and ignored.
 */
#pragma warning disable CS8602, CS8618
using DevExpress.Data;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetachat.xaml
    /// </summary>
    public partial class framedetachat : UserControl, INotifyPropertyChanged
    {

        private void loadcolumns()
        {
            try
            {
                var listviews = mydbinit.GetListMasterview(libclassename, mycontext);
                // With no configured view the columns keep their designed settings.
                if (listviews is null || !listviews.Any())
                {
                    return;
                }

                // Only the first returned view is used.
                int MyViewid = listviews.FirstOrDefault().masterviewid;

                // The query is not materialised, so it runs again on each use below, including
                // once per column in the first loop.
                IOrderedQueryable<masterviewdet> mydet = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);

                // ss starts at the value mycalcul.Count gives for the left-fixed columns, so
                // configured columns are placed after them; if that value is 2, the first
                // configured column gets visible index 2.
                int ss = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == DevExpress.Xpf.Grid.FixedStyle.Left));
                bool hideachat = !mydbinit.verifdroitbyname("showinfoachat");
                foreach (var col in griddet.Columns)
                {

                    if (hideachat)
                    {
                        // This is a substring match, so any field name containing "achat" or
                        // "marge" is hidden, and continue skips the configuration so the column
                        // stays hidden.
                        if (col.FieldName.Contains("achat") || col.FieldName.Contains("marge"))
                        {
                            col.Visible = false;
                            continue;
                        }
                    }

                    // Columns fixed left or right keep their designed settings.
                    if (col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Left && col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Right)
                    {
                        var configcolonne = mydet.FirstOrDefault(x => x.libelle == col.FieldName);
                        if (configcolonne != null)
                        {
                            col.Visible = configcolonne.visible;
                            col.Header = configcolonne.caption;
                            col.MinWidth = configcolonne.minlargeur;
                        }
                    }
                }

                // Visible configuration rows, in ordree order, get consecutive visible indexes;
                // columns with no matching row keep their earlier index.
                foreach (var cc in mydet.Where(x => x.visible).OrderBy(x => x.ordree))
                {
                    var col = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == DevExpress.Xpf.Grid.FixedStyle.None).FirstOrDefault();

                    if (col != null)
                    {
                        col.Header = cc.caption;
                        col.VisibleIndex = ss;
                        col.ActualVisibleIndex = ss;
                        col.MinWidth = cc.minlargeur;
                        col.TabStop = cc.isfocusable;
                        col.ReadOnly = cc.isreadonly;

                        // ss advances only when a matching column exists, so configured fields
                        // absent from the grid leave no gap in the order.
                        ss++;
                    }
                }
                griddet.RefreshData();

            }
            catch (Exception)
            {

            }
        }

        private void loadusercontrol()
        {
            try
            {
                // Only types 7 and 8 set the document id, date and client; any other value leaves
                // them unchanged.
                switch (Mytypeid)
                {
                    
                    case 7:
                        Mydocumentid = Entity.bonsortieid;
                        Mydocumentdate = Entity.bonsortiedate;

                        if (Entity.clientid != null)
                        {
                            Myclientid = Entity.clientid;
                            Selectedclient = MyDataContext.Selectedclient;
                        }

                        break;

                    case 8:
                        //Achat 
                        Mydocumentid = Entity.bonentreeid;
                        Mydocumentdate = Entity.bonentreedate;

                        if (Entity.clientid != null)
                        {
                            Myclientid = Entity.clientid;
                            Selectedclient = MyDataContext.Selectedclient;
                        }

                        break;

                    
                }

                // griddet_Loaded checks this flag before moving focus to the new row.
                Isedit = true;
                loadcolumns();
                griddet.LayoutUpdated += Griddet_LayoutUpdated;
                txtdescription.EditValueChanged += txtdescription_EditValueChanged;
               
                brupcolor.IsVisible = mydbinit.Istaillecouleur ? true : false;

                remplirgriddet();



                
            }
            catch (Exception)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadusercontrol();
            }
            catch (Exception)
            {


            }
            finally
            {
                // Runs even if loading throws, so focus still moves to the new row.
                focucednewrow();
            }
        }
        bool Isedit { get; set; }
        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {
            
            try
            {
                initrow0();

            }
            catch (Exception)
            {

            }
            finally
            {
                // Focus moves to the new row only after loadusercontrol has set the flag.
                if (Isedit)
                {
                    focucednewrow();
                }
                
            }
        }
    }
}
