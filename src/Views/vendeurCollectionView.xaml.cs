/*
 * Shows grid rows for returned ticket details in a red style, and builds a user control from its
 * XAML markup. The selector checks each row's data: a detcticket with retour set gets the
 * application-wide "redrowStyle" resource, and every other row gets the base style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Dynamic;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Media.Animation;
using Galvalia.Model;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;






namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for vendeurCollectionView.xaml
    /// </summary>
    public partial class vendeurCollectionView : UserControl
    {
        
        
        public vendeurCollectionView()
        {
            try {
                 InitializeComponent();

            }
            catch(Exception ex) {
              
                
                // A load error is shown to the user instead of being thrown, so the control still
                // exists, possibly with incomplete content.
                DXMessageBox.Show(ex.Message);
                
            }
               

           

        }


        


    }

    public class SelectorRetour : StyleSelector
    {


        public override Style SelectStyle(object item, DependencyObject container)
        {
            if ((item as DataRowBase).RowData is detcticket)
            {

                if ((item as DataRowBase).RowData is detcticket det)
                {

                    if (det.retour == true)
                    {
                        // Returns null if "redrowStyle" is missing or is not a Style.
                        return Application.Current.Resources["redrowStyle"] as Style;
                    }


                }
            }


            // This fallback covers any row that is not a returned detcticket.
            return base.SelectStyle(item, container);
        }
    }









}
