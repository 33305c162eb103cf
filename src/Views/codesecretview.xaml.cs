/*
 * Shows an eight-character code derived from the current UTC date. The constructor and the
 * GenerateSecretCode handler both call GenerateAndDisplaySecret, which hashes the date with a
 * fixed salt and writes the result into SecretCodeTextBox. The value changes only when the UTC day
 * changes, so regenerating on the same day shows the same code.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using JetBrains.Annotations;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour codesecretview.xaml
    /// </summary>
    public partial class codesecretView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public codesecretView()
        {
            try
            {
                InitializeComponent();
                GenerateAndDisplaySecret();
            }
            catch (Exception ex)
            {

            }
        }

        private void GenerateAndDisplaySecret()
        {
            try
            {
                string secretCode = GenerateDailySecret("SALT_PLACEHOLDER");
                SecretCodeTextBox.Text = secretCode;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// SHA-256 gives 32 bytes and Base64 turns them into 44 characters, so taking the first 8
        /// never runs past the end.
        /// </summary>
        private string GenerateDailySecret(string salt)
        {
            try
            {
                // UTC and the fixed yyyy-MM-dd pattern make every machine build the same string
                // for the same day, whatever its time zone.
                string dateString = DateTime.UtcNow.ToString("yyyy-MM-dd") + salt;


                using (SHA256 sha256 = SHA256.Create())
                {
                    byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(dateString));
                    return Convert.ToBase64String(hashBytes).Substring(0, 8); // Extrait les 8 premiers caractères
                }
            }
            catch (Exception ex)
            {

            }
            // Reached only when hashing throws; the text box then shows an empty string.
            return "";
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            { this.Close(); }
            catch (Exception ex)
            { }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

       
        private void GenerateSecretCode(object sender, RoutedEventArgs e)
        {
            try
            {
                GenerateAndDisplaySecret();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
