/*
 * Prepares the sale-detail editor to enter a bonus line: with a current item selected, it fills
 * the description from the database settings, sets quantity to 1 and the discount to 100, then
 * opens the products panel. When bonus control is enabled, a positive existing discount blocks the
 * command. Any exception is shown in a message box instead of propagating.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI.ModuleInjection;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.ConditionalFormattingDialog;
using Galvalia.Model;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.CodeDom;
using System.IO.Ports;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Management;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
	{

        [Command]
        public void bonification(object obj)
        {
            try
            {


                // Without a selected item there is nothing to attach the bonus to, so the command
                // silently does nothing.
                if (MyCurrentItem == null)
                    return;
                // Both conditions are evaluated; with control enabled, a Myremise of 5 blocks the
                // bonus, while 0 lets it through.
                if (mydbinit.isbonificationcontrol == true & Myremise > 0)
                {

                    DXMessageBox.Show("Erreur ,Bonification non Valide");
                    return;

                }



                ISADD = true;


                Mydescription = mydbinit.bonusdescription;
                RaisePropertyChanged("Mydescription");


                Myqte = 1;
                RaisePropertyChanged("Myqte");
                // After this, a repeated click with bonus control enabled is rejected by the
                // earlier check, since 100 is above 0.
                Myremise = 100;
                RaisePropertyChanged("Myremise");

                // The panel is only set and notified when it is hidden, so an already open panel
                // is left untouched.
                if (ShowProductsPanel == false)
                {
                    ShowProductsPanel = true;
                    RaisePropertyChanged("ShowProductsPanel");
                }



            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }
    
    }



}
