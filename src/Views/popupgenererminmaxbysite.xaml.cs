/*
 * Modal WPF dialog for generating from one site into a list of others. The constructor titles the
 * window after the source site's libelle and lists the target sites in mylistview. The two buttons
 * close it with DialogResult true or false, so it must be opened with ShowDialog; setting
 * DialogResult otherwise throws.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;

namespace Galvalia.Views
{
    public partial class popupgenererminmaxbysite : Window
    {
        public popupgenererminmaxbysite(site sitefrom, List<site> sitestogenerer)
        {
            try
            {
                InitializeComponent();
                // A null sitefrom throws here, and the catch discards it, leaving the title
                // unchanged and the list unfilled.
                this.Title = "Générer à partir du site  " + sitefrom.libelle;
                mylistview.ItemsSource = sitestogenerer;
            }
            catch (System.Exception ev)
            { }
        }

        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            // This makes ShowDialog return true.
            this.DialogResult = true;
            this.Close();
        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }

}
