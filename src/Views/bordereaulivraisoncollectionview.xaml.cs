/*
 * Code-behind for a user control that loads its markup and handles two print buttons. Each button
 * hands the Print method of the bound collection view model a different string argument, "0" or
 * "1".
 */
namespace Galvalia.Views;

using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.ViewModels;

public partial class bordereauLivraisonCollectionView : UserControl
{
    public bordereauLivraisonCollectionView()
    {
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {

        }
    }

    private void btprint2_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // A click does nothing unless the DataContext is the collection view model.
            if (this.DataContext is not bordereauLivraisonCollectionViewModel myeditview)
                return;
            myeditview.Print("0");
        }
        catch (Exception ex)
        {

        }
    }

    private void btprint3_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (this.DataContext is not bordereauLivraisonCollectionViewModel myeditview)
                return;
            // This mirrors the other print handler and differs only in passing "1".
            myeditview.Print("1");
        }
        catch (Exception ex)
        {

        }
    }
}
