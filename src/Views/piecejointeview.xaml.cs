/*
 * Code-behind for a WPF user control. Its constructor loads the XAML content, then stores a fixed
 * local image path string in the AvatarUri property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for piecejointeView.xaml
    /// </summary>
    public partial class piecejointeView : UserControl
    {
        public piecejointeView()
        {
            try
            {
                InitializeComponent();
                // The verbatim string keeps its backslashes literally instead of reading them as
                // escape sequences.
                string filename = @"C:\Users\utilisateur\OneDrive\Images\Captures d’écran\2022-03-18 (1).png";
                // If InitializeComponent throws, the catch discards the exception before this
                // runs, so AvatarUri stays null.
                this.AvatarUri = filename;
            }
            catch (System.Exception ev)
            { }
        }

        /// <summary>
        /// Chemin vers l'avatar.
        /// </summary>
        public object AvatarUri
        {
            // AvatarUri is an auto-property typed as object with no change notification, so any
            // value can be stored and readers only see what it holds when they read it.
            get;
            set;
        }
        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }
        
        
        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
           

        }

        private void CarnetGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
           
          
        }

    }
}
