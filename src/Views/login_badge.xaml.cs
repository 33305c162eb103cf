/*
 * Badge check dialog. Digit buttons append to the Entry field and a minus button clears it.
 * Pressing OK or Enter, or touching the field, compares the entry with mydbinit.mybadge. A match
 * closes the dialog with DialogResult true, while an empty entry or the cancel button closes it
 * with false. A non-empty wrong entry leaves the dialog open.
 */
using DevExpress.Xpf.Core;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    public partial class login_badge : Window
    {

        public login_badge()
        {
            try
            {
                this.InitializeComponent();
                // Focus starts in the entry so typed or scanned input goes there without a click.
                Entry.Focus();
                       
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void vbarcode_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void Button7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button sd = (Button)sender;
                string mybutton = null;
                // Maps the button's name to its digit; a name not listed leaves mybutton null, and
                // appending null leaves the text unchanged.
                switch (sd.Name)
                {
                    case "Button0":
                        mybutton = "0";
                        break;
                    case "Button1":
                        mybutton = "1";
                        break;
                    case "Button2":
                        mybutton = "2";
                        break;
                    case "Button3":
                        mybutton = "3";
                        break;
                    case "Button4":
                        mybutton = "4";
                        break;
                    case "Button5":
                        mybutton = "5";
                        break;
                    case "Button6":
                        mybutton = "6";
                        break;
                    case "Button7":
                        mybutton = "7";
                        break;
                    case "Button8":
                        mybutton = "8";
                        break;
                    case "Button9":
                        mybutton = "9";
                        break;
                    default:
                        break;
                }
                Entry.Password += mybutton;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void ButtonMinus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the whole entry, not only the last digit.
                Entry.Password = null;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

         public void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exact, case-sensitive string comparison with the stored badge.
                if (mydbinit.mybadge == Entry.Password)
                {
                    DialogResult = true;
                    this.Close();
                }
                // An empty entry is treated as a cancel.
                if (String.IsNullOrEmpty(Entry.Password))
                {
                    DialogResult = false;
                    this.Close();
                }
            }
            catch (Exception ex)
            {


            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel always reports false, whatever has been typed.
                DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {


            }
        }

        private void Entry_TouchEnter(object sender, TouchEventArgs e)
        {
            try
            {
                // Runs the same check as OK whenever a touch enters the field, so an entry already
                // typed is checked without pressing OK.
                if (mydbinit.mybadge == Entry.Password)
                {
                    DialogResult = true;
                    this.Close();
                }
                if (String.IsNullOrEmpty(Entry.Password))
                {
                    DialogResult = false;
                    this.Close();
                }
            }
            catch (Exception ex)
            {


            }
        }

        private void Entry_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Both names refer to the same key value in WPF, so either test matches the main
                // Enter key.
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    if (mydbinit.mybadge == Entry.Password)
                    {
                        DialogResult = true;
                        this.Close();
                    }
                    if (String.IsNullOrEmpty(Entry.Password))
                    {
                        DialogResult = false;
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {


            }
        }

        private void Entry_KeyDown_1(object sender, KeyEventArgs e)
        {

        }
    }
}
