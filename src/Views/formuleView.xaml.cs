/*
 * Hosts the formuleView control, whose constructor only loads its XAML and ignores any failure.
 * Alongside it are three plain classes of string properties with no behaviour of their own; each
 * describes a column through names, a caption, a type, a default value or a table relation.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour formuleView.xaml
    /// </summary>
    public partial class formuleView : UserControl
    {
        public formuleView()
        {
            try
            {
                InitializeComponent();


            }
            catch (Exception)
            { }
        }
      
    }
    public class colsproperty : Object
    {   public string libelle { get; set; }
        public string coltype { get; set; } 
        
     }
    public class datacolumn : Object
    {
        public string sourcecolumn { get; set; }
        public string ciblecolumn { get; set; }
        public string caption { get; set; }
        public string defaultvalue { get; set; }
    }
    public class datacolumnetrange : Object
    {
        public string colname { get; set; }
        public string captionname { get; set; }
        public string tablename { get; set; }
        public string relationcol { get; set; }
        
    }
}
