/*
 * Initializes the markup, then gives the Syncfusion grid a SearchHelperExt bound to that grid. Any
 * exception during construction is swallowed.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Drawing.Printing;
using System.Linq.Expressions;
using Syncfusion.Windows.Shared;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour statusreglementView.xaml
    /// </summary>
    public partial class statusreglementView : UserControl
    {

        public statusreglementView()
        {

            try
            {
                InitializeComponent();
                // Must follow InitializeComponent, which creates prodprintGrid.
                prodprintGrid.SearchHelper = new SearchHelperExt(this.prodprintGrid);


            }
            catch (Exception ex)
            {

            }
        }


    
    }
}
