/*
 * Dialog window for creating or editing one postecharge under a given centrecharge. The
 * constructor loads the types for the combo box and sets defaults of 1 for type, priority and
 * capacity; when an existing postecharge is passed, it copies that post's fields into the inputs.
 * The validate button writes the inputs back in a fresh context and then closes the window, either
 * updating the passed object or adding a new row under the centrecharge id. The other close
 * handlers discard the inputs, and Enter moves focus to the next field.
 */
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour postechargeView.xaml
    /// </summary>
    public partial class postechargeView : Window
    {
        /// <summary>
        /// A null mypost means create mode; otherwise the window edits that object. mygrp is
        /// dereferenced at once to read its id.
        /// </summary>
        public postechargeView(centrecharge mygrp, postecharge mypost)
        {
            try
            {
                InitializeComponent();
                this.mygrp = mygrp;
                mygroupeid = mygrp.centrechargeid;
                currentposte = mypost;
                DataContext = this;
                // The loaded list also serves below to find the index of the edited post's type.
                Listetypes = mydbinit.mycontext.typepostecharges.AsNoTracking().ToList();
                Mytypebid = 1;
                mycombo.ItemsSource = Listetypes;
                mycombo.SelectedValue = Mytypebid;
                mycombo.SelectedValuePath = "typepostechargeid";
                mycombo.DisplayMemberPath = "libelle";
                mypriorite.Value = 1;
                mycapacite.Value = 1;

                if (currentposte != null)
                {
                    mylib.Text = currentposte.libelle;
                    myabrege.Text = currentposte.abrege;
                    mypriorite.Value = currentposte.priorite;
                    mycapacite.Value = currentposte.capacite;
                    mydescription.Text = currentposte.description;
                    // The post's type is found in the loaded list and selected by its index; if
                    // its id is not in the list, the combo keeps the selection set above.
                    var rr = Listetypes.Where(x => x.typepostechargeid == currentposte.typepostechargeid).FirstOrDefault();
                    if (rr != null)
                    {
                        mycombo.SelectedIndex = Listetypes.IndexOf(rr);
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        public int Mytypebid { get; set; }
        public decimal Montantnet { get; set; }
        public int Myagencebid { get; set; }
        public List<typepostecharge> Listetypes { get; set; }
        private centrecharge mygrp;
        private postecharge currentposte;
        private int mygroupeid;
        private decimal montantnet;

        /// <summary>
        /// Abrege is checked before libelle, so with both empty only the abrege warning shows. On
        /// success the window closes; on any error the message is shown and the window stays open
        /// with its inputs.
        /// </summary>
        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(myabrege.Text))
                {
                    DXMessageBox.Show("Attention ,Abrege Vide !!");
                    return;
                }
                if (string.IsNullOrEmpty(mylib.Text))
                {
                    DXMessageBox.Show("Attention ,Libelle Vide !!");
                    return;
                }
                using (var db = new departmentContext())
                {
                    if (currentposte != null)
                    {
                        // The inputs are copied onto the caller's object before saving, so that
                        // object holds them even if SaveChanges then throws.
                        currentposte.abrege = myabrege.Text;
                        currentposte.libelle = mylib.Text;
                        currentposte.description = mydescription.Text;
                        currentposte.priorite = (int)mypriorite.Value;
                        currentposte.capacite = mycapacite.Value;
                        // With no type selected, the edited post keeps its current type.
                        if (mycombo.SelectedItem is typepostecharge selectedtype)
                        {
                            currentposte.typepostechargeid = selectedtype.typepostechargeid;
                        }
                        // The object comes from outside this context, so it is attached and marked
                        // Modified, which makes SaveChanges update every column.
                        db.postecharges.Attach(currentposte);
                        db.Entry(currentposte).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    }
                    else
                    {
                        // The type comes from the combo, or from Mytypebid (set to 1 in the
                        // constructor) when nothing is selected.
                        db.postecharges.Add(new postecharge { abrege = myabrege.Text, libelle = mylib.Text, typepostechargeid = mycombo.SelectedItem is typepostecharge newtype ? newtype.typepostechargeid : Mytypebid, priorite = (int)mypriorite.Value, capacite = mycapacite.Value, description = mydescription.Text, centrechargeid = mygroupeid });
                    }
                    db.SaveChanges();
                }
                Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }


        /// <summary>
        /// Closes without saving, as Button_Click_3 does.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                // Enter acts like Tab: focus moves to the next element, and the key is marked
                // handled so it goes no further.
                if (e.Key == Key.Enter)
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    var elementWithFocus = Keyboard.FocusedElement as UIElement;
                    elementWithFocus?.MoveFocus(tRequest);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

            }
        }



        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
