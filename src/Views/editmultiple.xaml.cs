/*
 * Holds the private state and date properties of a WPF window, declared as a partial class that
 * merges with its other declarations.
 */
using System;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editmultiple.xaml
    /// </summary>

    public partial class editmultiple : Window
    {     
        private bool isloaded;
        private bool Isachat;
        private bool Isadd;
        private int Mysiteid;
        private int Mysiterecepteurid;
        private int modeid;
        private object lasrrow;
        private bool currentcalc;

        #region propritees

        public DateTime Mydateinventaire { get; set; }
        public DateTime Mydocumentdate { get; set; }
        /// <summary>
        /// Without an access modifier this nullable date is private, unlike the two above.
        /// </summary>
        DateTime? Mydateouverture { get; set; }

        #endregion
    }
}
