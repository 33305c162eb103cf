/*
 * Code-behind for a user control that runs its XAML initialization, discarding any exception it
 * raises, and exposes Id and Title plus a State fixed to DockState.Document.
 */
using System;
using System.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fournisseurCollectionView.xaml
    /// </summary>
    public partial class fournisseurCollectionView : UserControl
    {
        public fournisseurCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }


        public string Id { get; set; }
        public string Title { get; set; }
        public DockState State
        {
            // The getter-only value never changes, whatever Id or Title hold.
            get { return DockState.Document; }

        }

    }

}
