/*
 * Code-behind for a user control that builds its XAML-defined content and then sets the start-date
 * editor to the current day. Two event handlers are declared for the markup to reference.
 */
using DevExpress.Xpf.Grid.TreeList;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic.CompilerServices;
using System.Reflection.Metadata;
using FastReport;
using System.ComponentModel.DataAnnotations;
using System.Windows.Automation.Peers;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour journalticketCollectionView.xaml
    /// </summary>
    public partial class journalticketCollectionView : UserControl
    {
        public journalticketCollectionView()
        {
            // Any exception from InitializeComponent or the date assignment is caught and
            // discarded, so the constructor still returns.
            try
            {
                this.InitializeComponent();
               
                // Built only from year, month and day, so the time part is 00:00; at 15:42 the
                // editor shows today at midnight.
                mydatedebut.DateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
              
              

            }
            catch (Exception ex)
            {
              
            }
        }

        private void GroupColumnDescription_Expanded(object sender, RoutedEventArgs e)
        {

        }

      

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }
    }
}
