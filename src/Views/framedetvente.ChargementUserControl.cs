/*
 * Loads an existing sales document into the detail screen. The switch picks the document's id and
 * date fields from Entity according to Mytypeid, then copies the client and mode ids and the
 * selected client and mode. After that, the control enters edit mode, builds the grid columns,
 * attaches the grid and description handlers, sets the colour band's visibility and fills the
 * detail grid.
 */
using System;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using System.Windows;
using DevExpress.Mvvm.Native;
using System.Data.Common;
using System.Windows.Controls;
using Galvalia.Model;
using Syncfusion.XlsIO;

namespace Galvalia.Views
{
    public partial class framedetvente: UserControl
    {
        //methodes
        void loadusercontrol()
        {
            // If any step throws, the steps after it are skipped and no error reaches the caller.
            try
            {
                // Each case reads a differently named id/date pair from Entity. A Mytypeid with no
                // case, such as 4, leaves all six fields at their previous values.
                switch (Mytypeid)
                {
                    case 1:
                        Mydocumentid = Entity.ccommandeid;
                        Mydocumentdate = Entity.ccommandedate;
                        Myclientid = Entity.clientid;
                        Mymodeid = Entity.modepieceid;
                        Selectedclient = MyDataContext.Selectedclient;
                        Selectedmode = MyDataContext.Selectedmode;
                        break;
                    case 2:
                        Mydocumentid = Entity.cblid;
                        Mydocumentdate = Entity.cbldate;
                        Myclientid = Entity.clientid;
                        Mymodeid = Entity.modepieceid;
                        Selectedclient = MyDataContext.Selectedclient;
                        Selectedmode = MyDataContext.Selectedmode;
                        break;
                    case 5:
                        Mydocumentid = Entity.cbrid;
                        Mydocumentdate = Entity.cbrdate;
                        Myclientid = Entity.clientid;
                        Mymodeid = Entity.modepieceid;
                        Selectedclient = MyDataContext.Selectedclient;
                        Selectedmode = MyDataContext.Selectedmode;
                        break;
                    case 3:
                        Mydocumentid = Entity.cfactureid;
                        Mydocumentdate = Entity.cfacturedate;
                        Myclientid = Entity.clientid;
                        Mymodeid = Entity.modepieceid;
                        Selectedclient = MyDataContext.Selectedclient;
                        Selectedmode = MyDataContext.Selectedmode;
                        break;
                    case 6:
                        Mydocumentid = Entity.cavoirid;
                        Mydocumentdate = Entity.cavoirdate;
                        Myclientid = Entity.clientid;
                        Mymodeid = Entity.modepieceid;
                        Selectedclient = MyDataContext.Selectedclient;
                        Selectedmode = MyDataContext.Selectedmode;
                        break;
                }
                Isedit = true;

                // Runs before remplirgriddet, so the columns exist before the rows are loaded.
                loadcolumns();

                // Each call to this method adds one more subscription to both events.
                griddet.LayoutUpdated += Griddet_LayoutUpdated;
                txtdescription.EditValueChanged += new EditValueChangedEventHandler(txtdescription_EditValueChanged);
                // Shows the band exactly when the Istaillecouleur flag is true.
                brupcolor.IsVisible = mydbinit.Istaillecouleur ? true : false;

                // Runs last, after both handlers are attached.
                remplirgriddet();
            }
            catch (Exception)
            {
            }
        }
   

    }
}
