/*
 * Records a money return against the cbr passed in by saving it as a new depense row. The
 * constructor fills the bank-agency combo from agencebs, sets the date to now and proposes the
 * cbr's netapayer as the amount. bvalider_Click checks the amount, inserts the depense through its
 * own departmentContext and closes the window. Pressing Enter moves focus to the next field, so
 * the whole form can be filled from the keyboard.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour retourargent.xaml
    /// </summary>
    public partial class retourargent : Window
    {
        /// <summary>
        /// Source record: its netapayer caps the amount, and its cbrid and clientid are copied onto
        /// the saved depense.
        /// </summary>
        private cbr mycbr;
        public retourargent(cbr mycbr)
        {
            try
            {
                InitializeComponent();
                this.mycbr = mycbr;
                // Bindings in the XAML resolve against this window's public properties.
                DataContext = this;
                Selecteddepense = new depense();
                Montantnet = mycbr.netapayer;
                banques = mydbinit.mycontext.agencebs.ToList();
                mydate.DateTime = System.DateTime.Now;
                // The preselected agency comes from a freshly built depense, so it is whatever
                // agencebid that type starts with.
                Myagencebid = Selecteddepense.agencebid;
                mycombo.ItemsSource = banques;
                mycombo.SelectedValue = Myagencebid;
                mycombo.SelectedValuePath = "agencebid";
                mycombo.DisplayMemberPath = "libelle";
                var mybanque = banques.Where(x => x.agencebid == Myagencebid).FirstOrDefault();
                // If no agency matches, FirstOrDefault yields null and IndexOf returns -1, which
                // leaves the combo with no selection.
                mycombo.SelectedIndex = banques.IndexOf(mybanque);
            }
            catch (Exception)
            {
            }

        }
        public List<agenceb> banques { get; set; }
        public decimal Montantnet { get; set; }
        public virtual depense Selecteddepense { get; set; }
        public int Myagencebid { get; set; }
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only 0 < amount <= netapayer is accepted. With netapayer 500, an amount of 300
                // is saved, while 0, -5 or 600 show the warning and nothing is written.
                if (Montantnet <= 0 || Montantnet > mycbr.netapayer)
                {
                    DXMessageBox.Show("Attention ,Montant non valide");
                    return;
                }
                // mydepense is read only for its modereglementid, so the saved row gets that
                // type's initial payment mode; familledepenseid is always 10.
                depense mydepense = new depense();
                using (departmentContext context = new departmentContext())
                {
                    context.depenses.Add(new depense()
                    {
                        montant = Montantnet,
                        modereglementid = mydepense.modereglementid,
                        agencebid = Myagencebid,
                        familledepenseid = 10,
                        date = mydate.DateTime,
                        datecreation = System.DateTime.Now,
                        echeance = mydate.DateTime,
                        cbrid = mycbr.cbrid,
                        clientid = mycbr.clientid
                    });
                    context.SaveChanges();
                }
                Close();
            }
            catch (Exception ex)
            {
                // When saving fails, the window stays open and shows the exception text, so the
                // user can correct the entry and try again.
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                mymontant.Focus();
            }
            catch (Exception)
            {
            }

        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Enter acts like Tab: focus moves to the next element, and Handled stops the
                    // key from reaching the focused control.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    var mykeyboard = Keyboard.FocusedElement as System.Windows.UIElement;

                    if (mykeyboard != null)
                    {
                        mykeyboard.MoveFocus(tRequest);
                    }

                    e.Handled = true;

                }

            }
            catch (Exception)
            {

            }

        }
    }
}
