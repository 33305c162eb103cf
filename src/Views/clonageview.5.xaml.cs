using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.XlsIO.Implementation;
using Microsoft.EntityFrameworkCore;
using System.Data;
using Dapper;
using System.Security.Policy;
using System.Data.SqlClient;
using System.Data.Common;
using GridPrintLibrary;
using Syncfusion.Pdf.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using FastReport.Utils;
using ContainerControlLibrary;
using DevExpress.XtraRichEdit.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour clonageView.xaml
    /// </summary>
    public partial class clonageView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared shape for clients and suppliers, so one bound list can hold either kind depending
        /// on the combo choice.
        /// </summary>
        public class cltfrs
        {
            public long id { get; set; }
            public string nom { get; set; }
        }
       

        public bool Ischecked { get { return _Ischecked; } set { _Ischecked = value; } }

        private void ComboAV_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list is rebuilt, not appended, so switching between clients and suppliers
                // never mixes both kinds.
                lstfrsclt = new List<cltfrs>();
                // Index 1 loads suppliers; any other index loads clients, including -1 when
                // nothing is selected.
                if (ComboAV.SelectedIndex == 1)
                {
                    var frs = mycontext.fournisseurs.ToList();
                    lstfrsclt = frs.Select(dd => new cltfrs
                    {
                        id = dd.fournisseurid,
                        nom = dd.nom
                    }).ToList();

                }
                else
                {
                    var clts = mycontext.clients.ToList();
                    lstfrsclt = clts.Select(dd => new cltfrs
                    {
                        id = dd.clientid,
                        nom = dd.nom
                    }).ToList();
                }
                // A new list instance was assigned, so bindings to lstfrsclt only see it after
                // this notification.
                RaisePropertyChanged("lstfrsclt");

            }
            catch (Exception ex)
            {

            }

        }

        private void btaddrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                afficherdocument(0, 0);


            }
            catch (Exception ex)
            {

            }

        }


        private void griddoc_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
        }

        private void griddoc_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {

                // Details follow the selected document, so they are rebuilt on every selection
                // change.
                afficherdetails();

            }
            catch (Exception ex)
            {

            }

        }

        private void chckregroupe_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Toggling grouping changes how the same lines are shown, so the details are
                // rebuilt rather than just re-sorted.
                afficherdetails();
            }
            catch (Exception ex)
            {

            }
        }

        private void gridprod_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {
                // Totals depend on which product lines are selected, so they are recomputed on
                // every selection change.
                calculTotal();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
