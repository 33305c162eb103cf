/*
 * A themed popup built around one detcticket item: the constructor builds the XAML, puts focus on
 * myspin and keeps the item in MyCurrentArticle for bindings or the caller. Any construction error
 * is shown in a message box.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for MyPopupQte.xaml
    /// </summary>
    public partial class MyPopupQte : ThemedWindow
    {
        public detcticket? MyCurrentArticle { get; set; }
        public MyPopupQte(detcticket MyCurrentItem)
        {
            try
            {
             
                InitializeComponent();
                myspin.Focus();
                // If InitializeComponent or Focus throws, this assignment is skipped and
                // MyCurrentArticle stays null.
                MyCurrentArticle = MyCurrentItem;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void SimpleButton_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void Bremart_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
