/*
 * A WPF dialog lets the user edit one receipt line's unit price, quantity and line total in three
 * spin editors, then writes them back to the database. The constructor fills the spins from the
 * passed line while bloquerchange is set. Afterwards, each ValueChanged or TextChanged handler
 * calls calculertot, which either rebuilds the total from quantity × unit price or rebuilds the
 * unit price from total ÷ quantity. The save button reloads the row by its id in a new
 * departmentContext, copies the spin values into it and closes the window. Two small view classes
 * turn a Brush colour back into a hex string for their raw records.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Galvalia.Model;
using System.Windows.Media;

namespace Galvalia.Views { 
public partial class MyPrixEditor2 : Window
    {

    /// <summary>
    /// Shared by every change handler: while true, they return without recomputing, so one
    /// programmatic assignment does not cascade into the other spins.
    /// </summary>
    private bool bloquerchange = false;
    public Model.cbl MyCurrentTicket { get; set; }
    public Model.detcbl MyCurrentArticle { get; set; }
    public List<Model.detcbl> Mydetctickets { get; set; }
    public string mytitle { get; set; }
     [Obsolete]
     public MyPrixEditor2(Model.detcbl MyCurrentItem, Model.cbl MyCurrentCtickt, List<Model.detcbl> mydetctickets)
    {
        try
        {
            InitializeComponent();
            DataContext = this;

            MyCurrentArticle = MyCurrentItem;
            MyCurrentTicket = MyCurrentCtickt;
            Mydetctickets = mydetctickets;
            mytitle = MyCurrentArticle.produit.produitlibelle;



            // Set before seeding the spins so their ValueChanged handlers do not recompute from
            // half-loaded values; both the ValueChanged and TextChanged paths check this flag.
            bloquerchange = true;

            myspin2.Focus();
            if (MyCurrentItem != null)
                myspin2.Value = Convert.ToDouble(MyCurrentItem.ttc);

            myspin1.Focus();
            if (MyCurrentItem != null)
                myspin1.Value = Convert.ToDouble(MyCurrentItem.qte);

            myspin3.Focus();
            if (MyCurrentItem != null)
                myspin3.Value = Convert.ToDouble(MyCurrentItem.totalttcnet);




            bloquerchange = false;
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
   
    /// <summary>
    /// MyCurrentArticle is never assigned here, so the null-conditional chain leaves mytitle null.
    /// </summary>
    public MyPrixEditor2()
    {
        try
        {

            InitializeComponent();
            DataContext = this;



            mytitle = MyCurrentArticle?.produit?.produitlibelle;


            bloquerchange = true;
            myspin2.Focus();
            bloquerchange = false;

        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    private void Button_Click(object sender, RoutedEventArgs e)
    {


        try
        {
            using(var db=new departmentContext())
            {
                // The row is fetched afresh in this context rather than saving the passed object.
                // If no row has that id, FirstOrDefault returns null, the assignments throw, the
                // catch shows the message and the window stays open.
                var eld = db.detcbls.Where(x => x.detcblid == MyCurrentArticle.detcblid).FirstOrDefault();

                // The unit price spin feeds both ttc and ht, and the total spin feeds all four
                // total fields, so tax-inclusive and tax-exclusive values are stored equal. Each
                // spin value is cast to decimal.
                eld.ttc = (decimal)myspin2.Value;
                eld.ht = (decimal)myspin2.Value;
                eld.qte = (decimal)myspin1.Value;
                eld.totalttc = (decimal)myspin3.Value;
                eld.totalttcnet = (decimal)myspin3.Value;
                eld.totalht = (decimal)myspin3.Value;
                eld.totalhtnet = (decimal)myspin3.Value;

                db.detcbls.Attach(eld);

                // The entity was loaded and tracked by this context, so SaveChanges persists the
                // fields changed above.
                db.SaveChanges();
            }
           


            // Reached only after a successful save; any exception skips the close.
            Close();


        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    private void Button_Click_2(object sender, RoutedEventArgs e)
    {
        try
        {
            // Failures to start the on-screen keyboard are swallowed silently.
            KeyboardManager.LaunchOnScreenKeyboard();
        }
        catch { }
    }

    /// <summary>
    /// valchange picks the direction: "qte" and "puttc" rebuild the total, while "totalttc"
    /// rebuilds the unit price. Any other string changes nothing but still toggles the flag.
    /// </summary>
    private void calculertot( string valchange)
    {

        try
        {

            bloquerchange = true; 

            if (valchange == "qte")
            {
                // Line total is quantity times unit price, e.g. 4 × 7.5 = 30. Setting myspin3
                // raises its ValueChanged, which returns early because the flag is set.
                myspin3.Value = myspin1.Value * myspin2.Value;
            }
            else if (valchange == "puttc")
            {

                myspin3.Value = myspin1.Value * myspin2.Value;


            }
            else if (valchange == "totalttc")
            {
                // Inverse of the product above, e.g. a total of 30 with quantity 4 gives a unit
                // price of 7.5.
                myspin2.Value = myspin3.Value / myspin1.Value;
            }

            bloquerchange = false;

        }
        catch
        {
            // The finally block still runs after this return, so the flag is cleared on every path
            // out.
            return;
        }
        finally
        {
            bloquerchange = false;
        }
    }
    
    /// <summary>
    /// Typing in the quantity box recomputes nothing; quantity changes only act through
    /// myspin1_ValueChanged.
    /// </summary>
    private void myspin1_TextChanged(object sender, TextChangedEventArgs e)
    {
        
    }

    /// <summary>
    /// Text edits to the price take the same path as myspin2_ValueChanged, so the total is rebuilt
    /// both when typing and when spinning.
    /// </summary>
    private void myspin2_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {

            if (bloquerchange)
                return;

            calculertot("puttc");
        }
        catch
        {
        }
    }

    private void myspin3_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            if (bloquerchange)
                return;
            calculertot("totalttc");
        }
        catch
        {
        }
    }

    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void myspin1_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            if (bloquerchange)
                return;
            calculertot("qte");
        }
        catch
        {
        }
    }

    private void myPopupRemise_KeyDown(object sender, KeyEventArgs e)
    {


    }

    /// <summary>
    /// Enter moves focus to the next control, like Tab. Marking the event handled stops any further
    /// processing of that Enter press.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {

            if (e.Key == Key.Enter)
            {

                var tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                if (Keyboard.FocusedElement is UIElement keyboardFocus)
                    keyboardFocus.MoveFocus(tRequest);
                e.Handled = true;
            }
        }
        catch
        {

        }
    }
    private void myspin2_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            // Skips the recompute while values are being seeded or recomputed; calculertot clears
            // the flag in its finally block, so the next edit still recomputes.
            if (bloquerchange)
                return;

            calculertot("puttc");
        }
        catch
        {
        }
    }


    /// <summary>
    /// Editing the line total back-computes the unit price from the current quantity.
    /// </summary>
    private void myspin3_ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {

        try
        {
            if (bloquerchange)
                return;

            calculertot("totalttc");
        }
        catch
        {

        }
    }
    }
    
    
    /// <summary>
    /// Display form of a task type that carries its colour as a Brush for binding.
    /// </summary>
    public class typetacheView{
        public int typetacheid { get; set; }
        public string libelle { get; set; }
        public string? groupe { get; set; }

        public Brush? couleur { get; set; }
        

        /// <summary>
        /// Only a SolidColorBrush yields a colour, written by WPF in "#AARRGGBB" form; a null or
        /// any other brush falls back to "#999999".
        /// </summary>
        public typetache ToRaw() => new typetache { typetacheid = typetacheid, libelle = libelle, groupe = groupe, couleur = (couleur as SolidColorBrush)?.Color.ToString() ?? "#999999" };
    }
    public class statustacheView {
        public int statustacheid { get; set; }
        public string libelle { get; set; }
        public Brush? brush { get; set; }

        /// <summary>
        /// Same Brush-to-hex conversion and fallback as typetacheView, without a group field.
        /// </summary>
        public statustache ToRaw() => new statustache { statustacheid = statustacheid, libelle = libelle, couleur = (brush as SolidColorBrush)?.Color.ToString() ?? "#999999" };
    }
}
