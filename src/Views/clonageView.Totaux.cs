/*
 * Stores the clonageView window's totals: a line count and three decimal sums, each a public
 * property over a private field. The setters only assign their field and raise no PropertyChanged
 * event.
 */
using System.ComponentModel;
using System.Windows;

namespace Galvalia.Views;

public partial class clonageView : Window, INotifyPropertyChanged
{
    #region Add Code for Implement INotifyPropertyChanged Interface

    
    private int _lignetotal;
    public int lignetotal
    {
        get { return _lignetotal; }
        set { _lignetotal = value; }
       

    }
    private decimal _totalqte;
    /// <summary>
    /// Decimal keeps quantity and amount sums exact in base ten.
    /// </summary>
    public decimal totalqte
    {
        get { return _totalqte; }
        set { _totalqte = value; }


    }
    private decimal _totalht;
    public decimal totalht
    {
        get { return _totalht; }
        set { _totalht = value; }


    }
    private decimal _totalttc;
    public decimal totalttc
    {
        get { return _totalttc; }
        set { _totalttc = value; }


    }

    #endregion
}
