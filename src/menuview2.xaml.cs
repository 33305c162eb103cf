/*
 * A user control whose constructor builds its XAML and shows any failure in a message box. It also
 * holds three RotateTransform instances, two DispatcherTimer instances and a DateTime field.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using Galvalia.Models;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;


namespace Galvalia
{
    public partial class menuView2 : UserControl
    {
        private  DateTime datetime;
        public menuView2()
        {
            try
            {
                InitializeComponent();

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

       
        /// <summary>
        /// Each transform starts at angle 0.
        /// </summary>
        RotateTransform MinHandTr = new RotateTransform();
        RotateTransform HourHandTr = new RotateTransform();
        RotateTransform SecHandTr = new RotateTransform();
        DispatcherTimer dT = new DispatcherTimer();
        /// <summary>
        /// The field is internal, so other code in the assembly can configure it; a new
        /// DispatcherTimer stays stopped until Start is called or IsEnabled is set.
        /// </summary>
        internal DispatcherTimer timer = new DispatcherTimer();

     
    }
}
