/*
 * Hosts the list view of cpointage records, building its content from XAML; an exception during
 * construction is caught and not shown to the user.
 */
using System;
using System.Windows;
using System.Windows.Controls;
 
 
using System.Printing; 
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cpointagecollectionview.xaml
    /// </summary>
    public partial class cpointageCollectionView : UserControl
    {
        //methode d'initialisation du formulaire
        public cpointageCollectionView()
        {
            try
            {
                InitializeComponent();
 

            }
            catch (Exception ex) { }
        }
    }

}
