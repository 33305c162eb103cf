/*
 * Code-behind for a detail entry view that steers keyboard focus to speed up line entry. Each time
 * the view becomes visible, focus goes to the add button. Return moves focus to the next element.
 * Right Ctrl adds a detail line through whichever view model is the DataContext, then opens the
 * product lookup. The isaddclick flag lets the lookup popup open during the add button click even
 * when the lookup is read-only, and focus handlers recolour both buttons to show which one has
 * focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using DevExpress.Xpf.Editors;

namespace Galvalia.Views;

/// <summary>
/// Interaction logic for detailfimportView.xaml.
/// </summary>
public partial class detailfimportView
{
    bool isload = false;
    bool isvente = false;
    private detailventeViewModel vvmodel;
    private detailffactureViewModel aamodel;
    public detailfimportView()
    {
        try { 
        InitializeComponent();
            IsVisibleChanged += DetailView_IsVisibleChanged;
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// True only while mybuttonadd_Click runs; the PopupOpening handler reads it to let the popup
    /// open despite IsReadOnly.
    /// </summary>
    private bool isaddclick;
    private void DetailView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            // NewValue holds the new IsVisible value. The focus call is queued at ContextIdle so
            // it runs after layout and rendering have settled, when the button can take focus.
            if ((bool)e.NewValue)
            {
                // This will execute each time it becomes visible - so also when user clicks on another tab and comes back later
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                                        new Action(() =>
                                        {
                                            mybuttonadd.Focus();
                                        }));

            }
        }
        catch (Exception) { }
    }

    private void Lookproduct_MouseDown(object sender, MouseButtonEventArgs e)
    {
    }
    private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
    {
    }
    private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
    {
    }
    private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
    {
    }
    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Return behaves like Tab: it requests traversal to the next focusable element and
            // marks the key handled, so the focused control does not also process it.
            if (e.Key == Key.Return)
            {
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                if (elementWithFocus != null)
                {
                    elementWithFocus.MoveFocus(request);
                }
                e.Handled = true;
            }
            if (e.Key == Key.RightCtrl)
            {
                if (DataContext == null)  { return; }
                // Only detailffactureViewModel and detailventeViewModel are handled. The new line
                // is added before focus moves to the product lookup and its popup opens.
                if (DataContext is detailffactureViewModel)
                    (DataContext as detailffactureViewModel).Adddetail();
                else
                    (DataContext as detailventeViewModel).Adddetail();
                lookproduct.Focus();
                lookproduct.IsPopupOpen = true;
            }
        }
        catch (Exception)
        {
        }
    }
    private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }
    private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
    {
    }
    private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
    {
        try
        {
            // While the add button is opening the popup, the popup always opens; otherwise opening
            // is cancelled exactly when the lookup is read-only.
            if (isaddclick) 
            { 
                e.Cancel = false; 
            }else { e.Cancel = ((DevExpress.Xpf.Grid.LookUp.LookUpEdit)sender).IsReadOnly; }
        }
        catch (Exception)
        {
        }
    }
    private void griddynamique_Loaded(object sender, RoutedEventArgs e)
    {
    }
    private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
    }
    private void UpDown_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
    {
    }

    private void Button_GotFocus(object sender, RoutedEventArgs e)
    {
        mybutton.Background = Brushes.LimeGreen;
    }

    private void Button_LostFocus(object sender, RoutedEventArgs e)
    {
        // Restores the button colour by parsing the hex string into a new SolidColorBrush each
        // time focus is lost.
        mybutton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#2d89ef");
    }

    private void mybutton_Click(object sender, RoutedEventArgs e)
    {
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            isload = true;
        }
        catch (Exception)
        {
        }
    }
    private void mybuttonadd_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            isaddclick = true;
            lookproduct.Focus();
            lookproduct.IsPopupOpen = true;
        }
        catch (Exception)
        {
            isaddclick = false;
        }
        finally
        {
            // The flag only covers popup openings raised while this method runs; finally clears it
            // on every path.
            isaddclick = false;

        }
    }
    private void griddet_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
    {
    }

    private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
    {
    }

    private void mybuttonadd_GotFocus(object sender, RoutedEventArgs e)
    {
        mybuttonadd.Background = Brushes.LimeGreen;
    }

    private void mybuttonadd_LostFocus(object sender, RoutedEventArgs e)
    {
        // DimGray is the add button's unfocused colour, while LimeGreen marks focus for both
        // buttons.
        mybuttonadd.Background = Brushes.DimGray;
    }

    private void mybutton_Click_1(object sender, RoutedEventArgs e)
    {
        try
        {
            lookproduct.Focus();
            // Focus always moves to the lookup, but its popup opens only when mydbinit.Showpopup
            // is true.
            if (mydbinit.Showpopup) lookproduct.IsPopupOpen = true;
        }
        catch (Exception)
        {
        }
    }

    private void mybutton_MouseDown(object sender, MouseButtonEventArgs e)
    {
    }
}
