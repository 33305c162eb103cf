/*
 * Maintains the typedroit table through a grid and the txtlibelle, txtabreviation, txtmessage and
 * txtcode editors, with every handler reading and saving through one departmentContext kept by the
 * view. The constructor fills the grid, and each add, edit or delete saves through that context
 * and then calls remplirgrid to reload the rows, newest first. Selecting a grid row copies its
 * fields into the editors, and modifiertype writes them back onto the selected entity. Rows typed
 * directly into the grid are saved in gridControl_CurrentItemChanged once the current item moves
 * off them, with the same three-digit code numbering and case-insensitive libelle check that
 * newtype uses.
 */
using Galvalia.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Drawing;
using Color = System.Windows.Media.Color;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Editors;
using DocumentFormat.OpenXml.Office2010.Excel;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using Syncfusion.Windows.Tools.Controls;
using SelectedItemChangedEventArgs = DevExpress.Xpf.Grid.SelectedItemChangedEventArgs;

namespace Galvalia.Views
{
  /// <summary>
  /// Logique d'interaction pour typedroitCollectionView.xaml
  /// </summary>
  public partial class typedroitCollectionView : UserControl
  {
    Galvalia.Model.departmentContext _context;

    /// <summary>
    /// Creates the context on first access and returns that same instance afterwards, so all
    /// handlers share one context for the life of the view.
    /// </summary>
    protected Galvalia.Model.departmentContext ctx
    {
      get
      {
        if (_context == null)
          _context = new Galvalia.Model.departmentContext();
        return _context;
      }
    }








    public typedroitCollectionView()
    {
      InitializeComponent();
      // Loads the rows right away; remplirgrid ignores query errors, so the view can open with an
      // empty grid.
      remplirgrid();

    }


    /// <summary>
    /// Adds a typedroit from the editors: it does nothing while txtlibelle has no value, derives
    /// the next code from the row with the highest typedroitid, and refuses a libelle that already
    /// exists, ignoring case.
    /// </summary>
    private void newtype(object sender, RoutedEventArgs e)
    {

      try
      {
        if (txtlibelle.EditValue == null) return;
        // Sorted by id descending so element 0 is the most recently inserted row, whose code is
        // the base for the next one.
        List<typedroit> listtype = ctx.typedroits.OrderByDescending(x=>x.typedroitid).ToList();
        string code = "";
        if (listtype.Count == 0)
        {
          code = "001";
        }
        else
        {
          // Parses the newest code as a number, adds one, then pads to three digits: "007" gives 8
          // and then "008", while "099" gives "100"; codes of four or more digits stay unpadded,
          // and a non-numeric code throws into the catch.
          code = (Convert.ToInt64(listtype[0].code) + 1).ToString();
          if (code.Length == 1)
          {
            code = "00" + code;
          }
          else
          {
            if (code.Length == 2)
            {
              code = "0" + code;
            }

          }
        }
        // Compares lowercased values, so "Admin" and "admin" count as the same libelle.
        if (ctx.typedroits.Where(x => x.libelle.ToLower() == txtlibelle.Text.ToLower()).FirstOrDefault() == null)
        {

          typedroit newtype = new typedroit();
          newtype.code = code;
          newtype.libelle = txtlibelle.Text;
          newtype.abreviation = txtabreviation.Text;
          newtype.message = txtmessage.Text;
          ctx.typedroits.Add(newtype);
          ctx.SaveChanges();
          // The editors are cleared only after a successful save, so a failed save leaves the
          // typed values in place.
          txtlibelle.EditValue = null;
          txtabreviation.EditValue = null;
          txtmessage.EditValue = null;
          remplirgrid();
        }

        else
        {

          DXMessageBox.Show("Libelle existe");
        }
      }
      catch (Exception ex)// pour gerer un saveChange
      {
        // Detaches every typedroit still in the Added state so the failed entity is not sent again
        // by the next SaveChanges on this shared context.
        ctx.ChangeTracker.Entries<typedroit>().Where(x => x.State == Microsoft.EntityFrameworkCore.EntityState.Added).ToList().ForEach(x => x.State = Microsoft.EntityFrameworkCore.EntityState.Detached);
        DXMessageBox.Show(ex.Message);
      }


    }



    /// <summary>
    /// Writes the editors onto the grid's selected entity and saves it. When the typed libelle
    /// already exists on any row, the selected one included, the libelle is left as it is and only
    /// code, abreviation and message change.
    /// </summary>
    private void modifiertype(object sender, RoutedEventArgs e)
    {
      try
      {
        typedroit? selecteditem = (typedroit)gridControl.SelectedItem;
        if (selecteditem == null) return;

        if (txtlibelle.EditValue == null)
        {


          return;
        }

        if (ctx.typedroits.Where(x => x.libelle.ToLower() == txtlibelle.Text.ToLower()).FirstOrDefault() == null)
        {
          if (txtcode.EditValue != null)
          {

            selecteditem.code = txtcode.EditValue.ToString();
            // If another row already uses this code, the method returns before saving anything.
            if (ctx.typedroits.Where(x => x.code == selecteditem.code && x.typedroitid != selecteditem.typedroitid).FirstOrDefault() != null) return;
          }
          selecteditem.libelle = txtlibelle.Text;
          selecteditem.abreviation = txtabreviation.Text;
          selecteditem.message = txtmessage.Text;
          // Update marks the whole entity as modified, so SaveChanges writes all of its columns.
          ctx.typedroits.Update(selecteditem);
          ctx.SaveChanges();
          remplirgrid();
          selecteditem = null;
         

          txtlibelle.EditValue = null;
          txtabreviation.EditValue = null;
          txtmessage.EditValue = null;
          txtcode.EditValue = null;
        }
        else
        {
          // The typed libelle is already in use, so this branch updates everything except libelle.
          if (txtcode.EditValue != null)
          {

            selecteditem.code = txtcode.EditValue.ToString();
            if (ctx.typedroits.Where(x => x.code == selecteditem.code && x.typedroitid != selecteditem.typedroitid).FirstOrDefault() != null) return;
          }
          selecteditem.abreviation = txtabreviation.Text;
          selecteditem.message = txtmessage.Text;
          ctx.typedroits.Update(selecteditem);
          ctx.SaveChanges();
          remplirgrid();
          selecteditem = null;


          txtlibelle.EditValue = null;
          txtabreviation.EditValue = null;
          txtmessage.EditValue = null;
          txtcode.EditValue = null;
        }
      }
      catch (Exception ex)// pour gerer un saveChange
      {

      }
    }

   
    /// <summary>
    /// Deletes after a Yes/No confirmation. The entity removed is the first one whose libelle
    /// matches the selected row's libelle ignoring case, found by a fresh query, not the selected
    /// object itself.
    /// </summary>
    private void deletetype(object sender, RoutedEventArgs e)
    {
      try
      {
        typedroit? selecteditem = (typedroit)gridControl.SelectedItem;
        if (selecteditem == null) return;


        if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
        {
          return;
        }
        // The type pattern also covers the case where no row matches: nothing is removed and the
        // editors stay filled.
        if (ctx.typedroits.Where(x => x.libelle.ToLower() == selecteditem.libelle.ToLower()).FirstOrDefault() is typedroit newtype)
        {

             
                ctx.typedroits.Remove(newtype);
                ctx.SaveChanges();
                remplirgrid();
          selecteditem = null;


          txtlibelle.EditValue = null;
          txtabreviation.EditValue = null;
          txtmessage.EditValue = null;
          txtcode.EditValue = null;


        }
      }
      catch (Exception ex)// pour gerer un saveChange
      {
       
      }
    }



    /// <summary>
    /// Reloads all typedroit rows, newest first, and replaces the grid's ItemsSource; on a query
    /// error the exception is ignored and the grid keeps its previous items.
    /// </summary>
    public void remplirgrid()
    {
      try
      {
        var donnees = ctx.typedroits.OrderByDescending(x=>x.typedroitid).ToList();
        gridControl.ItemsSource = donnees;
      }
      catch (Exception ex)
      {

      }
    }

    private void closetype(object sender, RoutedEventArgs e)
    {

      // Passes the id "typedroitCollectionView", the name of this view, to DefaultMenu.RemoveByid.
      Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("typedroitCollectionView");



    }

    /// <summary>
    /// Copies the newly selected row into the editors so modifiertype can edit it; the copy happens
    /// only when a previous selection existed too, so the first selection after loading leaves the
    /// editors unchanged.
    /// </summary>
    private void gridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
    {
      try
      {

        if (e.NewItem != null && e.OldItem != null)
        {
          typedroit modif = (typedroit)e.NewItem;
          txtlibelle.EditValue = modif.libelle;
          txtabreviation.EditValue = modif.abreviation;
          txtmessage.EditValue = modif.message;
          txtcode.EditValue = modif.code;
        }

      }
      catch (Exception ex)
      {
       
      }
    }

    /// <summary>
    /// Gives rows added in the grid empty strings instead of nulls; gridControl_CurrentItemChanged
    /// treats an empty libelle as a row to discard.
    /// </summary>
    private void view_AddingNewRow(object sender, System.ComponentModel.AddingNewEventArgs e)
    {
      e.NewObject = new typedroit
      {
        code = "",
        abreviation = "",
        libelle = "",
        message = ""
      };
    }

    private void view_InitNewRow(object sender, InitNewRowEventArgs e)
    {
      // Sets the new row's starting cell values by field name.
      gridControl.SetCellValue(e.RowHandle, "code", 1);
      gridControl.SetCellValue(e.RowHandle, "abreviation", 100);
      gridControl.SetCellValue(e.RowHandle, "libelle", 0);
      gridControl.SetCellValue(e.RowHandle, "message", "mlol");
    }

   

    private void gridControl_MouseUp(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Inserts a row typed into the grid once the current item moves off it to none. Only rows with
    /// typedroitid 0 are handled; an empty libelle, an existing libelle or a code already in use
    /// discards the row by reloading the grid, otherwise a new entity is built from it and saved.
    /// </summary>
    private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {
      
      try
      {
        if (e.NewItem != null) return;
        if (e.OldItem != null)
        {
          typedroit newtype = e.OldItem as typedroit;
          // A nonzero id means the row was loaded from the database, so it is not inserted again.
          if (newtype.typedroitid!=0) return ;
          try
          {
            List<typedroit> listtype;
            string code;
            if (newtype.libelle == "")
            {
              var listeregle4 = ctx.typedroits.OrderByDescending(x => x.typedroitid).ToList();
              // Resetting ItemsSource from the database drops the unsaved grid row.
              gridControl.ItemsSource = listeregle4;
              return;

            }
             listtype = ctx.typedroits.OrderByDescending(x => x.typedroitid).ToList();
             code = "";
            if (listtype.Count == 0)
            {
              code = "001";
            }
            else
            {
              // Same numbering as newtype: the code of the highest-id row plus one, padded to
              // three digits.
              code = (Convert.ToInt64(listtype[0].code) + 1).ToString();
              if (code.Length == 1)
              {
                code = "00" + code;
              }
              else
              {
                if (code.Length == 2)
                {
                  code = "0" + code;
                }

              }
            }
            if (ctx.typedroits.Where(x => x.libelle.ToLower() == newtype.libelle.ToLower()).FirstOrDefault() == null)
            {

              // A new entity is saved instead of the grid's row object, which is discarded by the
              // reload afterwards.
              typedroit newtype3 = new typedroit();
              // An empty or null code takes the generated one; a typed code is kept only when no
              // stored row already uses it.
              if (newtype.code == "" || newtype.code ==null)
              {
                newtype3.code = code;
              }
              else
              {
                newtype3.code = newtype.code;

                if (ctx.typedroits.Where(x => x.code == newtype.code).FirstOrDefault() != null)
                {
                  listtype = ctx.typedroits.OrderByDescending(x => x.typedroitid).ToList();
                  gridControl.ItemsSource = listtype;
                  return;
                }
              }
              newtype3.libelle = newtype.libelle;
              newtype3.abreviation = newtype.abreviation;
              newtype3.message = newtype.message;
              ctx.typedroits.Add(newtype3);
              ctx.SaveChanges();
              txtlibelle.EditValue = null;
              txtabreviation.EditValue = null;
              txtmessage.EditValue = null;
              remplirgrid();
            }

            else
            {

              DXMessageBox.Show("Libelle existe");
              listtype = ctx.typedroits.OrderByDescending(x => x.typedroitid).ToList();
              gridControl.ItemsSource = listtype;
                
                }


          }
          catch (Exception ex)// pour gerer un saveChange
          {

            // Same cleanup as newtype, then a reload so the grid shows only stored rows.
            ctx.ChangeTracker.Entries<typedroit>().Where(x => x.State == Microsoft.EntityFrameworkCore.EntityState.Added).ToList().ForEach(x => x.State = Microsoft.EntityFrameworkCore.EntityState.Detached);
            DXMessageBox.Show(ex.Message);
            var listeregle = ctx.typedroits.OrderByDescending(x => x.typedroitid).ToList();
            gridControl.ItemsSource = listeregle;
          }

        }

      }
      catch (Exception ex)// pour gerer un saveChange
      {
        
        // Other failures, such as OldItem not being a typedroit and so giving a null reference at
        // the id check, also end in a reload from the database.
        var listeregle = ctx.typedroits.OrderByDescending(x => x.typedroitid).ToList();
        gridControl.ItemsSource = listeregle;
           
           

      }
    }
  }
}
