/*
 * Embeds a dispatchingView created with argument 1 in the framedet element, and silently discards
 * any exception raised while loading or creating it.
 */
using Galvalia.ViewModels;
using System;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for alimentationstockView.xaml
    /// </summary>
    public partial class alimentationstockView : UserControl
    {
        public alimentationstockView()
        {
            try {
                InitializeComponent();
                framedet.Content = new dispatchingView(1);
            }
            catch (Exception ex) { }
        }
    }
}
