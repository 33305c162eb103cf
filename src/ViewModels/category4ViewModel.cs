/*
 * Lets the user view, add, edit and delete category4 rows through Entity Framework Core's
 * departmentContext, and shows them in a grid bound to Listedets. All rows are loaded untracked
 * into Listedets. Setting MyCurrentItem copies the chosen row into the editable properties
 * (Mylibelle, Mylibellecourt, Mydescription, isbloque), and setting it to null puts the form in
 * new-entry mode. Savecategory4 and Deletecategory4 write through short-lived contexts, reload the
 * list, then return the form to new-entry mode. When the parent is a ProduitViewModel, saving also
 * reports the category id back to it. Save and delete show exceptions in a message box, while most
 * other members catch and ignore them.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Syncfusion.UI.Xaml.Grid;
using Q = System.Windows.MessageBox;
using System;
using Galvalia.Model;

namespace Galvalia.ViewModels;

public class category4ViewModel : ViewModelBase
{

    #region ctor
    bool _isBusy = true;
    public category4ViewModel()
    {
        try
        {
            // Setting null runs the reset branch of the MyCurrentItem setter: ISNEW becomes true,
            // the fields are empty and Selectedcategory4 is a fresh category4. The backing field
            // is already null, so no MyCurrentItem change is raised here.
            remplir_griddet();
            MyCurrentItem = null;
        }
        catch (Exception ex)
        {
            return;
        }
    }
    protected override void OnParameterChanged(object parameter)
    {
        base.OnParameterChanged(parameter);
    }
    public category4ViewModel(int id)
    {
        try
        {
            remplir_griddet();
            // With an id greater than 0 and no matching row, elem is null, which also gives
            // new-entry mode. With id 0 or less the setter never runs, so ISNEW stays false and
            // Selectedcategory4 stays null, and Savecategory4 returns early until Newcategory4 is
            // called.
            if (id > 0)
            {
                var elem = Listedets.Where(x => x.category4id == id).FirstOrDefault();
                MyCurrentItem = elem;
            }

        }
        catch (Exception ex)
        {
            return;
        }
    }

    protected departmentContext? _context;
    protected departmentContext? mycontext
    {
        // Creates the shared context on first read and stores it, so later reads reuse it. It
        // serves the list load and the usage check before delete, while writes use their own
        // contexts.
        get => _context = _context ?? new departmentContext();
        set
        {
            _context = value;
            RaisePropertyChanged(nameof(mycontext));
        }
    }
    #endregion

    dynamic? _Myparent;
    public dynamic Myparent
    {
        get
        {
            if (_Myparent == null)
            {
                // Takes the parent from the DevExpress ISupportParentViewModel link on first
                // access and caches it.
                _Myparent = ((ISupportParentViewModel)this).ParentViewModel;
            }
            return _Myparent;
        }
        set
        {
            if (value == _Myparent) return;
            _Myparent = value; RaisePropertyChanged(nameof(Myparent));
        }
    }

    ObservableCollection<category4> _Listecategories4 = new ObservableCollection<category4>();
    void Inpc_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
    }

    #region "propriétés POCO" 

    public string? Mylibelle { get; set; }
    public string? Mylibellecourt { get; set; }
    public string? Mydescription { get; set; }
    public bool isbloque { get; set; }
    category4? mySelectedcategory4;
    public category4? Selectedcategory4
    {
        get => mySelectedcategory4;
        set
        {
            if (mySelectedcategory4 != value)
            {

                mySelectedcategory4 = value;
                RaisePropertyChanged(nameof(Selectedcategory4));
            }
        }
    }
    category4? myCurrentItem;
    public category4 MyCurrentItem
    {
        get => myCurrentItem;
        set
        {
            // For example, going from row A to null first clears the fields here, and then the
            // block below stores null and raises MyCurrentItem. If the current item is already
            // null, only this block runs.
            if (value == null)
            {
                ISNEW = true;
                Selectedcategory4 = new category4();
                Mylibelle = ""; Mydescription = "";
                Mylibellecourt = "";
                isbloque = false;
                Tilecategory4 = "Nouveau categorie";
                RaisePropertyChanged(nameof(Tilecategory4));
                RaisePropertyChanged(nameof(Mylibelle));
                RaisePropertyChanged(nameof(Mylibellecourt));
                RaisePropertyChanged(nameof(Mydescription));
                RaisePropertyChanged(nameof(isbloque));
            }
            if (myCurrentItem != value)
            {
                myCurrentItem = value;
                RaisePropertyChanged(nameof(MyCurrentItem));
                if (myCurrentItem != null)
                {
                    try
                    {
                        // The values are copied, so editing Mylibelle leaves the row unchanged
                        // until Savecategory4 writes them back. A label of "Acier" gives the title
                        // "Détail categorie  Acier", with two spaces.
                        ISNEW = false;
                        Selectedcategory4 = MyCurrentItem;
                        Mylibelle = MyCurrentItem.category4libelle;
                        Mydescription = myCurrentItem.description;
                        Mylibellecourt = MyCurrentItem.libellecourt;
                        isbloque = MyCurrentItem.bloque;
                        Tilecategory4 = "Détail categorie  " + Mylibelle;
                        RaisePropertyChanged(nameof(Tilecategory4));
                        RaisePropertyChanged(nameof(Mylibellecourt));
                        RaisePropertyChanged(nameof(Mylibelle));
                        RaisePropertyChanged(nameof(Mydescription));
                        RaisePropertyChanged(nameof(isbloque));
                    }
                    catch (Exception ex)
                    {
                        return;
                    }
                }
            }
        }
    }
    public virtual string? TileEdit { get; set; }

    public virtual string? Tilecategory4 { get; set; }
    public virtual bool ISNEW { get; set; }
    #endregion

    #region METHODS

    [Command]
    public void Newcategory4(object obj)
    {
        try
        {
            MyCurrentItem = null;
            ISNEW = true;
            // Raised explicitly because assigning null when the item is already null raises no
            // MyCurrentItem change.
            RaisePropertyChanged(nameof(MyCurrentItem));
        }
        catch (Exception ex)
        {
            return;
        }
    }
    [Command]
    public void Deletecategory4(object obj)
    {
        try
        {
            if (MyCurrentItem == null) return;
            if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            // Deletion is refused when any produit still has this category4id. The check reads
            // through the shared context.
            var result = mycontext.produits.Where(x => x.category4id == MyCurrentItem.category4id).FirstOrDefault();
            if (result != null)
            {
                DXMessageBox.Show("Suppression Impossible Ligne utilisée"); return;
            }
            // Removes the row through a separate context that is disposed afterward, then reloads
            // the list from the shared context.
            using (departmentContext _context2 = new departmentContext())
            {
                var elem = _context2.categories4.Where(x => x.category4id == MyCurrentItem.category4id).FirstOrDefault();
                if (elem != null)
                {
                    _context2.categories4.Remove(elem);
                    _context2.SaveChanges();
                }

            }
            remplir_griddet();
            MyCurrentItem = null;
        }
        catch (Exception ex)
        {
           Q.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    [Command]
    public void Savecategory4(object obj)
    {
        try
        {
            if (Selectedcategory4 == null) return;
            // Label and short label are required, and a save attempt without them returns without
            // any message.
            if (string.IsNullOrEmpty(Mylibelle) || string.IsNullOrEmpty(Mylibellecourt)) return;
            using (departmentContext _context2 = new departmentContext())
            {
                if (ISNEW)
                {

                    // The new entity gets no id here, so it is found again by its label after the
                    // reload.
                    _context2.categories4.Add(new category4() { category4libelle = Mylibelle, description = Mydescription, libellecourt = Mylibellecourt, bloque = this.isbloque });
                    _context2.SaveChanges();
                }
                else
                {
                    Selectedcategory4.category4libelle = Mylibelle;
                    Selectedcategory4.description = Mydescription;
                    Selectedcategory4.libellecourt = Mylibellecourt;
                    Selectedcategory4.bloque = this.isbloque;
                    // Rows come from an AsNoTracking query, so the new context must attach the
                    // instance and mark it Modified, which updates all of its columns.
                    // Selectedcategory4 is the same object as the grid row, so the row shows the
                    // edits even before the reload.
                    _context2.categories4.Attach(Selectedcategory4);
                    _context2.Entry(Selectedcategory4).State = EntityState.Modified;
                    _context2.SaveChanges();
                }
            }
            // Read before the reload: the grid then makes its first row current, which sets ISNEW and Mylibelle from it.
            bool isnew = ISNEW; string? libelle = Mylibelle;
            remplir_griddet();
            if (Myparent is ProduitViewModel)
            {
                int result = 0;
                if (isnew)
                {
                    // Takes the first reloaded row with the same label. With duplicate labels this
                    // is the first one, and with none the result stays 0. Edits also send 0.
                    var elem = Listedets.Where(x => x.category4libelle == libelle).FirstOrDefault();

                    if (elem != null) result = elem.category4id;
                }
                // Called on the dynamic parent with the key "category4" and the id.
                Myparent.MyPropertyChanged("category4", result);
            }
            // Puts the form back in new-entry mode after every successful save.
            Newcategory4(null);
        }
        catch (Exception ex)
        {
            Q.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    #region print commands
    [Command]
    public void Getgridprint(object obj)
    {
        try
        {
            // A parameter that is not an SfDataGrid stores null.
            if (obj != null) mygrid = (obj as SfDataGrid);
        }
        catch (Exception ex)
        {
        }
    }
    #endregion

    void remplir_griddet()
    {
        try { 
            // Replaces the whole collection rather than clearing it, so the Listedets notification
            // is needed for bindings to pick up the new instance. If the query throws, the
            // previous list stays.
            _Listecategories4 = new ObservableCollection<category4>(mycontext.categories4.AsNoTracking());
            RaisePropertyChanged(nameof(Listedets));
        }
        catch (Exception ex)
        {
        }
    }
    #endregion
    [Command]
    public void Refresch()
    {
        try
        {
            // A fresh shared context drops anything the old one had cached before the list is
            // reloaded.
            mycontext = new departmentContext();
            remplir_griddet();
        }
        catch (Exception ex)
        {
        }
    }


    public ObservableCollection<category4> Listedets
    {
        get
        {
            try { return _Listecategories4; }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            _Listecategories4 = value;
            RaisePropertyChanged("Listedets");
        }
    }
    [Command]
    public void MyClose(object obj)
    {
        try
        {
            // Closing removes the "category4View" entry from the shared default menu.
            DevAVDbViewModel.DefaultMenu.RemoveByid("category4View");
        }
        catch (Exception ex)
        {
            return;
        }
    }

    /// <summary>
    /// Raises IsBusy only when the value actually changes, and it starts as true.
    /// </summary>
    public bool IsBusy { get => _isBusy; set { if (value == _isBusy) return; _isBusy = value; RaisePropertyChanged("IsBusy"); } }

    public virtual List<string> Listprint { get; set; }
    Syncfusion.UI.Xaml.Grid.SfDataGrid? mygrid;

}
