/*
 * A lookup window lists clients by descending balance (solde) and hands the chosen one back to the
 * releveclientwindowView that opened it. The window is its own DataContext, so bindings reach
 * LookUpclients and SelectedClient directly. A double-click, the add-row button, or Enter on a
 * selected row writes SelectedClient into the caller's Selectedclient and then closes the window.
 * The client list is read once, without change tracking, from a departmentContext created on first
 * use.
 */
#nullable disable

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views;

public partial class clientshowView : Window, INotifyPropertyChanged
{
    private departmentContext _context;
    private releveclientwindowView Windowreleve;
    private System.Collections.ObjectModel.ObservableCollection<client> _LookUpclients;

    /// <summary>
    /// The size comes from the caller: a 1000×600 caller gives a 950×480 lookup window. Any
    /// exception during construction is swallowed, and the steps after it are skipped.
    /// </summary>
    public clientshowView(releveclientwindowView wdclt = null)
    {
        try
        {
            InitializeComponent();
            DataContext = this;
            Windowreleve = wdclt;
            Width = wdclt.Width * 0.95;
            Height = wdclt.Height * 0.8;
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public client SelectedClient { get; set; }

    protected departmentContext mycontext
    {
        // The context is created on the first read and reused after that, so every query from this
        // window shares one context.
        get => _context ?? (_context = new departmentContext());
        set
        {
            _context = value;
            RaisePropertyChanged("mycontext");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public System.Collections.ObjectModel.ObservableCollection<client> LookUpclients
    {
        // The list is built on the first read and cached in _LookUpclients, and later reads return
        // the same collection until the setter replaces it. If the query throws, the getter
        // returns null and the cache stays empty, so the next read tries again.
        get
        {
            try
            {
                if (_LookUpclients == null)
                    _LookUpclients = new System.Collections.ObjectModel.ObservableCollection<client>(
                        Galvalia.Model.client.GetclientInfo(mycontext.clients.AsNoTracking(), false).OrderByDescending(x => x.solde));
                return _LookUpclients;
            }
            catch (Exception)
            {
            }

            return null;
        }
        set
        {
            _LookUpclients = value;
            RaisePropertyChanged("LookUpclients");
        }
    }

    public void remplirgriddet()
    {
    }

    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter moves to the next grid cell and is marked handled. The sender must be a
            // DevExpress TableView, or the cast throws and the exception is swallowed.
            if (e.Key == Key.Enter)
            {
                ((DevExpress.Xpf.Grid.TableView)sender).MoveNextCell();
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }
        catch (Exception)
        {
        }
    }


    private void btfiltrer_Click(object sender, RoutedEventArgs e)
    {
    }

    private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // A double-click passes on SelectedClient even when no row is selected, then closes.
            if (Windowreleve != null) Windowreleve.Selectedclient = SelectedClient;
            Close();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void btaddrowClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (Windowreleve != null) Windowreleve.Selectedclient = SelectedClient;
            Close();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void gridclt_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            base.OnPreviewKeyDown(e);
        }
        catch (Exception)
        {
        }
    }

    private void Viewclt_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter commits only when a row is selected; with no selection the window stays open
            // and the key goes on to normal handling.
            if (e.Key == Key.Enter && SelectedClient != null)
            {
                if (Windowreleve != null) Windowreleve.Selectedclient = SelectedClient;
                Close();
            }

            base.OnPreviewKeyDown(e);
        }
        catch (Exception)
        {
        }
    }

    private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // This is the same check as Viewclt_KeyDown on the tunnelling preview event, so it
            // runs before the grid's own handling of Enter.
            if (e.Key == Key.Enter && SelectedClient != null)
            {
                if (Windowreleve != null) Windowreleve.Selectedclient = SelectedClient;
                Close();
            }

            base.OnPreviewKeyDown(e);
        }
        catch (Exception)
        {
        }
    }
}
