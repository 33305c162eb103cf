/*
 * Code-behind for a collection view that only loads its XAML and exposes a settable Title string;
 * its grid's Unloaded handler does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views;

/// <summary>
/// Logique d'interaction pour cbrCollectionView.xaml
/// </summary>
public partial class cbrCollectionView : UserControl
{
    public cbrCollectionView()
    {
        try
        {
            InitializeComponent();
        }
        catch (Exception ex) { }
    }

    public string Title { get; set; }
    private void gridControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }
}
