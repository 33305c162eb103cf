/*
 * Loads the layout of a user control in its constructor through InitializeComponent and adds no
 * other behaviour; any exception thrown while loading is caught and ignored.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Threading;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitequivalentView.xaml
    /// </summary>
    public partial class produitequivalentView : UserControl
    {
        
        public produitequivalentView()
        {
            try
            {

                this.InitializeComponent();
                
                
            }
            catch (Exception ex)
            {

            }
        }

        
    }
}
