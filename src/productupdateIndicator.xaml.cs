/*
 * Window that shows a product total beside a count of products added, which callers refresh
 * through UpdateProgress.
 */
using System;
using System.Windows;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for productupdateIndicator.xaml
    /// </summary>
    public partial class productupdateIndicator : Window
    {
        /// <summary>
        /// The added count starts at "0", so a productcount of 25 first reads as 0 added out of 25.
        /// </summary>
        public productupdateIndicator(int productcount)
        {
            try
            {
                InitializeComponent();
                Mytotalproduct.Text = productcount.ToString();
                Mytotalproductadded.Text = "0";
            }
            catch (System.Exception)
            {


            }


        }
        /// <summary>
        /// Without a count, no totals are filled in and the header row is sized to its content.
        /// </summary>
        public productupdateIndicator()
        {
            try
            {
                InitializeComponent();
                myheader.Height = new GridLength(0, GridUnitType.Auto);
            }
            catch (System.Exception)
            {


            }


        }
        /// <summary>
        /// Only the added count changes; the total set when the window was built stays as it was.
        /// </summary>
        public void UpdateProgress(int productcountadded)
        {
            try
            {
                Mytotalproductadded.Text = productcountadded.ToString();
            }
            catch (System.Exception)
            {


            }


        }
        public void SetTempsResult(TimeSpan myresult)
        {
        }

      
    }
}
