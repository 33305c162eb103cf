/*
 * Code-behind for a user control whose constructor only loads its XAML, adding no other behavior.
 */
using Galvalia.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views;
/// <summary>
/// Logique d'interaction pour bordereaulivraisonview.xaml
/// </summary>
public partial class bordereauLivraisonView : UserControl
{
    public bordereauLivraisonView()
    {
        InitializeComponent();
    }

}
