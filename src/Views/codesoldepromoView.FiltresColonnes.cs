/*
 * Supplies the lookup lists and the current filter selections for a promotion price grid, builds
 * that grid's columns from stored view definitions, and opens a filter dialog. initcolumns runs
 * only while the grid has no columns. It finds the saved view for "codesoldepromoView", or creates
 * a default class and view record when none exists, then hands the view id to Affectcolumns.
 * Affectcolumns reads the view settings and its visible column rows, adds one typed GridColumn per
 * row, then applies summaries, sort order and a fixed first column. btnfiltre_Click seeds the
 * dialog from the selection properties and reloads the promo details only when the dialog returns
 * true. Each try block here has an empty catch, so failures leave the grid or lists as they were.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using DataObject = System.Windows.DataObject;
using DevExpress.Xpf.Editors.Settings;
using System.Windows.Media;
using static Galvalia.mydbinit;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors.Helpers;
#endregion

namespace Galvalia.Views;

/// <summary>
///     Interaction logic for codesoldepromoView.xaml
/// </summary>
public partial class codesoldepromoView : UserControl, INotifyPropertyChanged
{
    public ObservableCollection<produitsview> LookUpproduits
    {
        get
        {
            try
            {
                // Loaded once, on the first read, from an untracked query. If the query throws,
                // the field stays null, the getter returns null, and the next read tries the load
                // again.
                if (_LookUpproduits == null)
                    _LookUpproduits =
                        new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking());
            }
            catch (Exception ex)
            {
            }

            return _LookUpproduits;
        }
        set
        {
            // Replacing the list raises the notification so bound lookups pick up the new
            // collection; the lazy load in the getter raises none.
            _LookUpproduits = value;
            RaisePropertyChanged("LookUpproduits");
        }
    }

    public ObservableCollection<fournisseur> LookUpfournisseurs
    {
        get
        {
            try
            {
                // Loaded lazily, like the product list, but the rows come from
                // fournisseur.GetfournisseurInfo applied to the supplier set.
                if (_LookUpfournisseurs == null)
                    _LookUpfournisseurs =
                        new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
            }
            catch (Exception ex)
            {
            }

            return _LookUpfournisseurs;
        }
        set
        {
            _LookUpfournisseurs = value;
            RaisePropertyChanged("LookUpfournisseurs");
        }
    }

    public produitsview SelectedProduct
    {
        get => _SelectedProduct;
        set
        {
            // Reference comparison, so assigning the same object again raises no notification.
            if (_SelectedProduct == value)
                return;
            _SelectedProduct = value;
            RaisePropertyChanged("SelectedProduct");
        }
    }

    /// <summary>
    /// Nullable supplier id; btnfiltre_Click passes it to the dialog's supplier lookup as its edit
    /// value.
    /// </summary>
    public virtual long? Myfournisseurid
    {
        get => _Myfournisseurid;
        set
        {
            if (_Myfournisseurid == value)
                return;
            _Myfournisseurid = value;
            RaisePropertyChanged("Myfournisseurid");
        }
    }

    public fournisseur SelectedFournisseur
    {
        get => _SelectedFournisseur;
        set
        {
            if (_SelectedFournisseur == value)
                return;
            _SelectedFournisseur = value;
            RaisePropertyChanged("SelectedFournisseur");
        }
    }

    /// <summary>
    /// The selection lists are compared by reference. Adding or removing items in the existing list
    /// raises no notification; only assigning a different list does.
    /// </summary>
    public List<object> Selectedsaisons
    {
        get => selectedsaisons;
        set
        {
            if (selectedsaisons != value)
            {
                selectedsaisons = value;
                RaisePropertyChanged("Selectedsaisons");
            }
        }
    }

    public List<object> Selectedrayons
    {
        get => selectedrayon;
        set
        {
            if (selectedrayon != value)
            {
                selectedrayon = value;
                RaisePropertyChanged("Selectedrayons");
            }
        }
    }

    public List<object> Selectedfamilles
    {
        get => selectedfamilles;
        set
        {
            if (selectedfamilles != value)
            {
                selectedfamilles = value;
                RaisePropertyChanged("Selectedfamilles");
            }
        }
    }

    public List<object> Selectedsousfamilles
    {
        get => selectedsousfamilles;
        set
        {
            if (selectedsousfamilles != value)
            {
                selectedsousfamilles = value;
                RaisePropertyChanged("Selectedsousfamilles");
            }
        }
    }
  
    /// <summary>
    /// Builds the grid columns once. The guard on an empty column set keeps a second call from
    /// adding duplicate columns.
    /// </summary>
    private void initcolumns()
    {
        try
        {
            if (mygrid.Columns == null || !mygrid.Columns.Any())
            {
                var views = GetListMasterview("codesoldepromoView", mycontext);
                var viewid = 0;
                // When no view exists, a default class and view are created only if the class
                // record itself is also missing. If the class exists without any view, viewid
                // stays 0 and is passed as is.
                if (!views.Any())
                {
                    if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "codesoldepromoView")
                            .FirstOrDefault() == null)
                    {
                        try
                        {
                            // The new records are written through a separate departmentContext
                            // that is disposed right after saving. The re-read below goes through
                            // mycontext.
                            using (var context = new departmentContext())
                            {
                                context.masterviewclasses.Add(new masterviewclasse
                                {
                                    libelle = "codesoldepromoView",
                                    tablename = "vdetcodesoldepromo",
                                    titre = "Solde Promos",
                                    isvisible = true
                                });
                                context.masterviews.Add(new masterview
                                {
                                    classename = "codesoldepromoView",
                                    tablename = "vdetcodesoldepromo",
                                    libelle = "Standard",
                                    standard = true,
                                    ispublic = true
                                });
                                context.SaveChanges();
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        // If SaveChanges threw, this re-read can come back empty, and viewid then
                        // stays 0.
                        views = GetListMasterview("codesoldepromoView", mycontext);
                        if (views != null && views.Any())
                            viewid = views.FirstOrDefault().masterviewid;
                    }
                }
                else
                {
                    viewid = views.FirstOrDefault().masterviewid;
                }

                Affectcolumns(viewid, "codesoldepromoView");
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Affectcolumns resets this to a new empty collection and raises the notification; the grid
    /// columns themselves go straight into mygrid.Columns.
    /// </summary>
    public ObservableCollection<Column> Columns
    {
        get
        {
            try
            {
                return _Columns;
            }
            catch (Exception ex)
            {
            }

            return null;
        }
        set
        {
            _Columns = value;
            RaisePropertyChanged("Columns");
        }
    }

    /// <summary>
    /// Applies one stored view to the grid. It reads the view settings, then adds a column per
    /// visible definition row in ascending ordree, so that value decides the column order on
    /// screen.
    /// </summary>
    public void Affectcolumns(int viewid, string classename)
    {
        try
        {
            var mv = GetMasterview(classename, viewid, mycontext);
            if (mv != null)
            {
                mygrid.View.ShowSearchPanelMode = mv.allowfiltermulticolumn
                    ? ShowSearchPanelMode.Always
                    : ShowSearchPanelMode.Never;
                // Maps the stored position code to an alignment: 0 Center, 1 Stretch, 2 Right, and
                // any other value Left (for example, 5 gives Left).
                mygrid.View.SearchPanelHorizontalAlignment =
                    mv.filtermulticolumnposition == 0 ? HorizontalAlignment.Center :
                    mv.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch :
                    mv.filtermulticolumnposition == 2 ? HorizontalAlignment.Right :
                    HorizontalAlignment.Left;
                (mygrid.View as TableView).ShowAutoFilterRow = !mv.hidefilterrow;
                (this.mygrid.View as TableView).ShowTotalSummary = mv.showsummary;
                (this.mygrid.View as TableView).AllowResizing = mv.allowresizecolumn;
                var allowcritria = mv.showcriteria;
                // Only rows with visible == true become columns. The same filtered list also feeds
                // the summary items further down.
                var columns = mycontext.masterviewdets.AsNoTracking()
                    .Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();

                var mycolumns = new ObservableCollection<Column>();
                var realColumns = new List<Column>();
                Columns = new ObservableCollection<Column>();
                foreach (var c in columns)
                {
                    #region Colonnes
                    // Fixes a missing or negative minimum width at 100 on the in-memory row. The
                    // query is untracked, so the corrected value is not saved back.
                    if (c.minlargeur <= 0)
                        c.minlargeur = 100;
                    if (c.coltype == "System.Int64")
                    {
                        // Each MaxWidth falls back to the minimum when it is not larger, so
                        // MaxWidth is never below MinWidth. For example, minlargeur 120 with
                        // maxlargeur 80 gives MaxWidth 120.
                        mygrid.Columns.Add(new GridColumn
                        {
                            FieldName = c.libelle,
                            Header = c.caption,
                            AutoFilterCriteria = ClauseType.Equals,
                            ColumnFilterMode = ColumnFilterMode.DisplayText,
                            MinWidth = c.minlargeur > 0 ? c.minlargeur : 100,
                            MaxWidth = c.maxlargeur > c.minlargeur ? c.maxlargeur : c.minlargeur,
                            Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new TextEditSettings()
                            {
                                HorizontalContentAlignment = EditSettingsHorizontalAlignment.Default
                            },
                            AllowEditing = DefaultBoolean.False
                        });
                           

                    }
                    else if (c.coltype == "System.Decimal")
                    {
                        // Decimal columns use a spin editor with the spin buttons turned off and a
                        // default three-decimal format. Only fields starting with "remise" or
                        // "prixttc" are editable, plus "ancienprix" when mydbinit.modeprixsolde is
                        // 1. So "remise2" is editable, while "ancienprix" with modeprixsolde 0
                        // stays read-only.
                        mygrid.Columns.Add(new GridColumn
                        {
                            FieldName = c.libelle,
                            Header = c.caption,
                            AutoFilterCriteria = ClauseType.Equals,
                            ColumnFilterMode = ColumnFilterMode.Value,
                            MinWidth = c.minlargeur > 0 ? c.minlargeur : 100,
                            MaxWidth = c.maxlargeur > c.minlargeur ? c.maxlargeur : c.minlargeur,
                            Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new SpinEditSettings()
                            {
                                DisplayFormat = !string.IsNullOrEmpty(c.displayformat)
                                    ? c.displayformat : "{0:### ### ##0.000}",
                                AllowSpin = false,
                                ValidateOnEnterKeyPressed = true,
                                ValidateOnTextInput = false,
                                SelectAllOnMouseUp = true
                                
                            },
                            AllowEditing = ((c.libelle.StartsWith("remise") || c.libelle.StartsWith("prixttc") || (c.libelle == "ancienprix" && mydbinit.modeprixsolde == 1)) ? DefaultBoolean.True:DefaultBoolean.False )

                        });
                    }
                    else if (c.coltype == "System.Boolean")
                    {
                        // Two-state check editor in which a null value shows as unchecked.
                        mygrid.Columns.Add(new GridColumn
                        {
                            FieldName = c.libelle,
                            Header = c.caption,
                            AutoFilterCriteria = ClauseType.Equals,
                            MinWidth = c.minlargeur > 0 ? c.minlargeur : 100,
                            MaxWidth = c.maxlargeur > c.minlargeur ? c.maxlargeur : c.minlargeur,
                            Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new CheckEditSettings() {IsThreeState = false, NullValue = false},
                            AllowEditing = DefaultBoolean.False
                        });
                    }
                    else if (c.coltype == "System.DateTime")
                    {
                        // Dates are shown as day/month/year unless the row has its own display
                        // format.
                        mygrid.Columns.Add(new GridColumn
                        {
                            FieldName = c.libelle,
                            Header = c.caption,
                            ColumnFilterMode = ColumnFilterMode.DisplayText,
                            MinWidth = c.minlargeur > 0 ? c.minlargeur : 100,
                            MaxWidth = c.maxlargeur > c.minlargeur ? c.maxlargeur : c.minlargeur,
                            Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new DateEditSettings()
                            {
                                DisplayFormat = !string.IsNullOrEmpty(c.displayformat) ? c.displayformat : "dd/MM/yyyy"
                            },

                            AllowEditing = DefaultBoolean.False
                        });
                    }
                    else
                    {
                        // Every other column type is read-only text, and its auto-filter row
                        // matches values that begin with the typed text.
                        mygrid.Columns.Add(new GridColumn
                        {
                            FieldName = c.libelle,
                            Header = c.caption,
                            AutoFilterCriteria = ClauseType.BeginsWith,
                            ColumnFilterMode = ColumnFilterMode.DisplayText,
                            MinWidth = c.minlargeur > 0 ? c.minlargeur : 100,
                            MaxWidth = c.maxlargeur > c.minlargeur ? c.maxlargeur : c.minlargeur,
                            Width = new GridColumnWidth(100, GridColumnUnitType.Auto),
                            ShowCriteriaInAutoFilterRow = true,
                            AllowConditionalFormattingMenu = true,
                            EditSettings = new TextEditSettings()
                            {
                                MaxWidth = c.maxlargeur > c.minlargeur ? c.maxlargeur : c.minlargeur,
                                HorizontalContentAlignment = EditSettingsHorizontalAlignment.Default
                            },

                            AllowEditing = DefaultBoolean.False
                        });
                    }
}

                #endregion
                mygrid.RefreshData();
                
                // Adds one count item on the first visible column that is not a total column. Then
                // it adds one sum item for each column flagged istotal, formatted with three
                // decimals by default.
                if (mv.showsummary)
                {
                    var tcc = columns.FirstOrDefault(x => !x.istotal);
                    if (tcc != null)
                    {
                        mygrid.TotalSummary.Add(new GridSummaryItem()
                        {
                            SummaryType = DevExpress.Data.SummaryItemType.Count,
                            FieldName = tcc.libelle,
                            DisplayFormat = "{0}"
                        });
                    }

                    var tc = columns.Where(x => x.istotal);
                    foreach (var tct in tc)
                    {
                        mygrid.TotalSummary.Add(new GridSummaryItem()
                        {
                            SummaryType = DevExpress.Data.SummaryItemType.Sum,
                            FieldName = tct.libelle,
                            DisplayFormat = !string.IsNullOrEmpty(tct.displayformat)
                                ? tct.displayformat : "{0:### ### ##0.000}"
                        });
                    }
                }



                // Existing sorting is cleared only when the view has sort rows. The rows are
                // applied in ordree order, so the first row is the primary sort key. A tritype of
                // exactly "Ascending" sorts ascending; any other value sorts descending.
                if (mv.allowSorting)
                {
                    var tries = mv.masterviewtrie;
                    if (tries != null)
                    {
                        this.mygrid.ClearSorting();
                        foreach (var tr in tries.OrderBy(x => x.ordree))
                        {
                            var srt = new GridSortInfo(tr.libelle, tr.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                            mygrid.SortInfo.Add(srt);
                        }
                    }
                }



                // Pins the first column, which is the lowest ordree among the visible rows, to the
                // left edge so it stays in view during horizontal scrolling.
                if (mygrid.Columns.Count > 0)
                    (this.mygrid.Columns[0] as GridColumn).Fixed = FixedStyle.Left;
            }
        }
        catch (Exception ex)
        {
        }
    }


    /// <summary>
    /// Opens the filter dialog with this control as its DataContext, so any bindings inside the
    /// dialog resolve against these properties.
    /// </summary>
    private void btnfiltre_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var view = new synthesefilter() { DataContext = this };
            // The lists come from LookUpfournisseurs and the familles, sousfamilles, rayons and
            // saisons fields. The current supplier id and selection lists are passed in as the
            // starting edit values.
            view.lookfournisseur.ItemsSource = LookUpfournisseurs;
            view.Lookfamille.ItemsSource = familles;
            view.Looksousfamille.ItemsSource = sousfamilles;
            view.Lookrayon.ItemsSource = rayons;
            view.Looksaison.ItemsSource = saisons;
            view.lookfournisseur.EditValue = Myfournisseurid;
            view.Lookfamille.EditValue = Selectedfamilles;
            view.Looksousfamille.EditValue = Selectedsousfamilles;
            view.Lookrayon.EditValue = Selectedrayons;
            view.Looksaison.EditValue = Selectedsaisons;
            // ShowDialog returns a nullable bool. Only true reloads the promo details; false or
            // null (cancel or close) leaves the grid unchanged.
            var result = view.ShowDialog();
            if (result == true)
            {
                actualiserdetpromo();
            }
        }
        catch (Exception ex)
        {
        }
    }
}
