/*
 * Lets the user pick and arrange the columns of a grid layout stored in the masterviews and
 * masterviewdets tables. The constructor makes sure a layout exists for the class name. When the
 * layout has no column rows, it seeds them from the live DevExpress grid. It then adds hidden rows
 * for any Detailvente property not yet listed and fills two grids: visible columns in griddet and
 * hidden ones in griddet2. Button handlers reorder rows or move them between the grids, writing
 * each change with raw SQL through a short-lived context and then reloading from mycontext.
 * Closing the window writes back the visible rows, and the save button stores the grid-wide
 * options.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Services;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
  /// <summary>
  /// Logique d'interaction pour ChoixColonneWindow.xaml
  /// </summary>
  public partial class ChoixColonneWindow : Window
  {

    private string Classename { get; set; }
    private string Tablename { get; set; }
    /// <summary>
    /// Long-lived context used only for no-tracking reads; every write goes through a separate
    /// departmentContext, so reloads here see the committed rows.
    /// </summary>
    private Model.departmentContext mycontext { get; set; }

    /// <summary>
    /// Visible column rows bound to griddet in ordree order; the up and down buttons move items in
    /// this list and reorder() persists their positions.
    /// </summary>
    public ObservableCollection<Model.masterviewdet> Listedets { get; set; }
    public ObservableCollection<Model.masterviewdet> Listedet2s { get; set; }

    /// <summary>
    /// Id of the layout being edited; it stays 0 when no masterview is found, and every detail
    /// query then filters on 0.
    /// </summary>
    private int MyViewid { get; set; }
    private Model.masterview MymasterView { get; set; }
    public ChoixColonneWindow(string classname, string tablename, DevExpress.Xpf.Grid.GridControl griddata)
    {
      try
      {
        InitializeComponent();
        Height = SystemParameters.PrimaryScreenHeight * 0.75;
        Width = SystemParameters.PrimaryScreenWidth * 0.75;
        Classename = classname;
        Tablename = tablename;
        mycontext = new Model.departmentContext();
        try
        {
          // When no layout exists for the class and no masterviewclasse row carries the name, a
          // class row and a public "Standard" layout are inserted, and the list is queried again.
          var mylist = mydbinit.GetListMasterview(classname, mycontext);
          if (!mylist.Any())
          {
            var myclasse = mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == classname).FirstOrDefault();
            if (myclasse == null)
            {
              try
              {
                using (var newdb = new Model.departmentContext())
                {
                  try
                  {
                    // Both inserts commit together or are rolled back; a failure is swallowed, and
                    // the re-query below may then return nothing.
                    newdb.Database.BeginTransaction();
                    newdb.masterviewclasses.Add(new Model.masterviewclasse { libelle = classname, tablename = tablename, titre = classname, isvisible = true });
                    newdb.masterviews.Add(new Model.masterview { classename = classname, libelle = "Standard", tablename = tablename, standard = true, ispublic = true });
                    newdb.SaveChanges();
                    newdb.Database.CommitTransaction();
                  }
                  catch (Exception)
                  {
                    newdb.Database.RollbackTransaction();
                  }
                }

              }
              catch (Exception)
              {

              }

              mylist = mydbinit.GetListMasterview(classname, mycontext);
            }


          }

          // The first layout returned is the one edited, so the order GetListMasterview returns
          // decides which layout that is.
          var masterview = mylist.FirstOrDefault();
          this.MymasterView = masterview;
          if (masterview != null)
          {
            MyViewid = masterview.masterviewid;
          }

          IQueryable<Model.masterviewdet> listes = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == this.MyViewid);
          if (!listes.Any())
          {
            if (griddata != null)
            {
              // Columns are taken in on-screen order so that ordree reproduces the current layout;
              // for example, a grid showing Code, Libelle, Prix gives ordree 0, 1, 2.
              List<GridColumn> cols = griddata.Columns.OrderBy(x => x.ActualVisibleIndex).ToList();
              using (var newdb = new Model.departmentContext())
              {
                foreach (var item in cols)
                {
                  // sens records the side a fixed column is pinned to and stays empty for unfixed
                  // columns; isfixed is stored alongside it.
                  string sens = "";
                  var ss = item.Fixed;
                  if (item.Fixed == DevExpress.Xpf.Grid.FixedStyle.Left)
                  {
                    sens = "Left";
                  }
                  else if (item.Fixed == DevExpress.Xpf.Grid.FixedStyle.Right)
                  {
                    sens = "Right";
                  }

                  bool editable = item.AllowEditing.Value();
                  // The column width seeds minlargeur, largeur and maxlargeur alike; isreadonly is
                  // the inverse of editable and gerable the inverse of ReadOnly.
                  newdb.masterviewdets.Add(new Model.masterviewdet { masterviewid = this.MyViewid, libelle = item.FieldName, caption = item.Header?.ToString() ?? item.FieldName, minlargeur = Convert.ToInt32(item.Width.Value), ordree = item.ActualVisibleIndex, isreadonly = !editable, isfocusable = item.TabStop, visible = item.Visible, largeur = (int)item.Width.Value, maxlargeur = (int)item.Width.Value, fontsize = 12, isgras = false, isfixed = item.Fixed != DevExpress.Xpf.Grid.FixedStyle.None, fixedalignement = sens, gerable = !item.ReadOnly });
                }

                newdb.SaveChanges();
              }
              // enregistrement
            }

          }

          // Queried again so that rows seeded just above are included.
          listes = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == this.MyViewid);
          // Each Detailvente property without a row of the same libelle is appended as a hidden,
          // read-only column 100 wide, after the highest existing order. Example: with ordree up
          // to 7, two new properties get 8 and 9.
          Type type = Type.GetType("Galvalia.ViewModels.Detailvente");
          var sourceprop = type.GetProperties();
          // Max over an empty set throws; the outer catch then absorbs it and the grids stay
          // unfilled.
          int ordre = listes.Max(x => x.ordree);
          ordre++;

          using (var newdb = new Model.departmentContext())
          {
 
            foreach (var item in sourceprop)
            {
              string name = item.Name;
              // Each lookup runs its own query against the database, one per property.
              var triedest = listes.Where(x => x.libelle == name).FirstOrDefault();
              if (triedest == null)
              {
                newdb.masterviewdets.Add(new Model.masterviewdet { masterviewid = this.MyViewid, libelle = name, caption = name, minlargeur = 100, ordree = ordre, isreadonly = true, isfocusable = false, visible = false, largeur = 100, maxlargeur = 100, fontsize = 12, isgras = false, gerable = true });
                ordre++;
              }
            }
            newdb.SaveChanges();
          }
          remplirgriddet();
          remplirgriddet2();

          if (MymasterView != null)
          {
            // The ids here are the values stored in filtermulticolumnposition. The save button
            // writes back the lookup's SelectedIndex, so list order must match the ids 0 to 3.
            LSfilterpositions = new List<typefilterposition>();
            LSfilterpositions.Add(new typefilterposition() { typefilterpositionid = 0, libelle = "Centre" });
            LSfilterpositions.Add(new typefilterposition() { typefilterpositionid = 1, libelle = "Stretch" });
            LSfilterpositions.Add(new typefilterposition() { typefilterpositionid = 2, libelle = "Droite" });
            LSfilterpositions.Add(new typefilterposition() { typefilterpositionid = 3, libelle = "Gauche" });

            this.chkfiltremulti.IsChecked = MymasterView.allowfiltermulticolumn;
            // The check box means "show filter row", so it holds the inverse of hidefilterrow.
            this.chkfiltrerow.IsChecked = !MymasterView.hidefilterrow;
            this.chkcreteria.IsChecked = MymasterView.showcriteria;
            this.chkredimentionner.IsChecked = MymasterView.allowresizecolumn;
            this.chktrie.IsChecked = MymasterView.allowSorting;
            this.chktotal.IsChecked = MymasterView.showsummary;
            this.lookfiltre.EditValue = MymasterView.filtermulticolumnposition;
            this.chktrieascendant.IsChecked = MymasterView.trieascendant;
          }
        }
        catch (Exception)
        {

        }

      }
      catch (Exception)
      {

      }


    }

    public List<typefilterposition> LSfilterpositions { get; set; }
    public int Myfilterpositionid { get; set; }



    /// <summary>
    /// Rebuilds the visible list from the database rather than from memory, so the grid shows what
    /// was last committed; a new collection replaces ItemsSource each time.
    /// </summary>
    private void remplirgriddet()
    {
      try
      {
        Listedets = new ObservableCollection<Model.masterviewdet>(mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == this.MyViewid && x.visible == true).OrderBy(x => x.ordree));
        griddet.ItemsSource = this.Listedets;
      }
      catch (Exception)
      {

        throw;
      }
    }
    /// <summary>
    /// Same as remplirgriddet, for rows whose visible flag is false.
    /// </summary>
    private void remplirgriddet2()
    {
      try
      {
        Listedet2s = new ObservableCollection<Model.masterviewdet>(mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == this.MyViewid && x.visible == false).OrderBy(x => x.ordree));
        griddet2.ItemsSource = this.Listedet2s;
      }
      catch (Exception)
      {

        throw;
      }
    }

    private void mybuttoncancel_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Follow the current row of each grid through the CurrentItemChanged handlers; the move
    /// buttons act on these.
    /// </summary>
    public Model.masterviewdet MyCurrentItem { get; set; }
    public Model.masterviewdet MyCurrentItem2 { get; set; }


    /// <summary>
    /// Moves the current visible row up one place. Nothing happens when no row is current, when it
    /// is first, or when it is second, because target position 0 is refused. For example, index 3
    /// moves to 2, while index 1 stays.
    /// </summary>
    private void btup_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (MyCurrentItem == null)
        {
          return;
        }
        var index = this.Listedets.IndexOf(MyCurrentItem);
        if (index <= 0)
        {
          return;
        }
        int row = index - 1;
        if (row == 0)
        {
          return;
        }
        Listedets.Move(index, index - 1);
        // Renumbers and reloads the grid, after which focus and selection follow the row to its
        // new index.
        reorder();
        griddet.UnselectAll();
        griddet.View.FocusedRowHandle = row;
        griddet.SelectItem(row);
      }
      catch (Exception)
      {

      }


    }
    /// <summary>
    /// Writes each visible row's list position as its ordree, from 0 upward, in one transaction;
    /// after the third of four rows moves up, the rows get 0, 1, 2, 3 in their new order. On
    /// failure it rolls back, but the grid still reloads, so the display returns to the stored
    /// order.
    /// </summary>
    void reorder()
    {
      try
      {
        using (var newdb = new Model.departmentContext())
        {
          try
          {
            int i = 0;
            newdb.Database.BeginTransaction();
            foreach (var item in Listedets)
            {
              string sql1 = "update masterviewdets set ordree={0} where masterviewdetid={1}";
              newdb.Database.ExecuteSqlRaw(sql1, i, item.masterviewdetid);
              i++;
            }
            newdb.Database.CommitTransaction();
          }

          catch (Exception)
          {
            newdb.Database.RollbackTransaction();
          }
        }

        remplirgriddet();
      }
      catch (Exception)
      {

      }
    }
    /// <summary>
    /// Moves the current visible row down one place. It does nothing when no row is current, when
    /// the row's stored ordree is 0, or when the row is already last; for example, index 2 of five
    /// moves to 3.
    /// </summary>
    private void btdown_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (MyCurrentItem == null)
        {
          return;
        }
        if (MyCurrentItem.ordree == 0)
        {
          return;
        }
        int index = this.Listedets.IndexOf(MyCurrentItem);
        if (index < 0 || index >= Listedets.Count - 1)
        {
          return;
        }
        int row = index + 1;
        Listedets.Move(index, index + 1);
        reorder();
        griddet.UnselectAll();
        griddet.View.FocusedRowHandle = row;
        griddet.SelectItem(row);
      }
      catch (Exception)
      {

      }

    }

    /// <summary>
    /// Hides the current visible row by clearing its visible flag, then reloads both grids so the
    /// row moves from griddet to griddet2; its ordree is kept.
    /// </summary>
    private void btright_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (MyCurrentItem == null)
        {
          return;
        }
        using (var newdb = new Model.departmentContext())
        {
          try
          {
            newdb.Database.BeginTransaction();
            string sql1 = "update masterviewdets set visible='false' where masterviewdetid={0}";
            newdb.Database.ExecuteSqlRaw(sql1, MyCurrentItem.masterviewdetid);
            newdb.Database.CommitTransaction();
          }

          catch (Exception)
          {
            newdb.Database.RollbackTransaction();
          }
        }

        remplirgriddet();
        remplirgriddet2();
      }
      catch (Exception)
      {

      }
    }

    /// <summary>
    /// Shows the current hidden row again after the visible ones. Its ordree becomes mycalcul.Count
    /// of Listedets plus one, or 100 when Listedets is null. If that count is 5, the row gets 6; no
    /// renumbering follows until the next up or down move.
    /// </summary>
    private void btleft_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (MyCurrentItem2 == null)
        {
          return;
        }
        using (var newdb = new Model.departmentContext())
        {
          try
          {
            int max = 100;
            if (Listedets != null)
            {
              max = mycalcul.Count(Listedets) + 1;
            }

            newdb.Database.BeginTransaction();
            string sql1 = "update masterviewdets set visible='true',ordree={0} where masterviewdetid={1}";
            newdb.Database.ExecuteSqlRaw(sql1, max, MyCurrentItem2.masterviewdetid);
            newdb.Database.CommitTransaction();
          }

          catch (Exception)
          {
            newdb.Database.RollbackTransaction();
          }
        }
        remplirgriddet();
        remplirgriddet2();
      }
      catch (Exception)
      {

      }

    }

    private void btsave_Click(object sender, RoutedEventArgs e)
    {
    }

    private void griddet_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
    {

    }

    /// <summary>
    /// Keeps MyCurrentItem in step with griddet's current row; the as cast gives null for any other
    /// item type.
    /// </summary>
    private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {
      try
      {


        if (griddet.CurrentItem != null)
        {
          MyCurrentItem = griddet.CurrentItem as Model.masterviewdet;
        }
        else
        {
          this.MyCurrentItem = null;
        }
      }
      catch (Exception)
      {

      }
    }
    /// <summary>
    /// Writes the minimum width and both flags of a single row in one transaction, rolling back on
    /// failure.
    /// </summary>
    void validateroww(Model.masterviewdet rr)
    {
      try
      {
        using (var newdb = new Model.departmentContext())
        {
          try
          {
            newdb.Database.BeginTransaction();
            string sql1 = "update masterviewdets set minlargeur={0}, isfocusable={1},isreadonly={2} where masterviewdetid={3}";
            newdb.Database.ExecuteSqlRaw(sql1, rr.minlargeur, rr.isfocusable, rr.isreadonly, rr.masterviewdetid);
            newdb.Database.CommitTransaction();
          }

          catch (Exception)
          {
            newdb.Database.RollbackTransaction();
          }
        }
      }
      catch (Exception)
      {

      }
    }
    /// <summary>
    /// Accepts a minlargeur edit only when it parses to a positive integer, so "80" passes while
    /// "0" or "abc" is rejected. Edits to other columns are left as they are.
    /// </summary>
    private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
    {
      try
      {
        bool ok = false;
        Model.masterviewdet o = (Model.masterviewdet)e.Row;
        int valeur = 0;
        if (o != null && e.Column.FieldName == "minlargeur")
        {
          ok = int.TryParse(e.Value.ToString(), out valeur);
          e.IsValid = ok && valeur > 0;
        }
      }
      catch (Exception)
      {

      }
    }

    private void griddet2_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
    {

    }

    /// <summary>
    /// Keeps MyCurrentItem2 in step with griddet2's current row, which btleft acts on.
    /// </summary>
    private void griddet2_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {

      try
      {
        try
        {


          if (griddet2.CurrentItem != null)
          {
            MyCurrentItem2 = griddet2.CurrentItem as Model.masterviewdet;
          }
          else
          {
            this.MyCurrentItem2 = null;
          }
        }
        catch (Exception)
        {

        }
      }
      catch (Exception)
      {

      }
    }

    private void TableView2_ValidateCell(object sender, GridCellValidationEventArgs e)
    {

    }
    /// <summary>
    /// Refuses editors on the isfocusable and isreadonly cells of the rows named reference and
    /// produitid, so those rows keep their stored flags; their other cells stay editable.
    /// </summary>
    private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
    {
      try
      {
        if (TableView.FocusedRowHandle >= 0)
        {
          Model.masterviewdet rr = (Model.masterviewdet)this.TableView.Grid.GetRow(this.TableView.FocusedRowHandle);
          if (rr.libelle == "reference" || rr.libelle == "produitid")
          {
            if (e.Column.FieldName == "isfocusable" || e.Column.FieldName == "isreadonly")
            {
              e.Cancel = true;
            }
          }
        }
      }
      catch (Exception)
      {

      }
    }

    private void TableView_ShownEditor(object sender, EditorEventArgs e)
    {

    }

    /// <summary>
    /// Writes caption, ordree, minimum width and both flags of every visible row in griddet, each
    /// row in its own transaction so one failing row does not undo the others. A null caption is
    /// stored as an empty string. This runs on every close, including cancel and the close after
    /// saving.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      try
      {
        using (var newdb = new Model.departmentContext())
        {
          foreach (var item in this.griddet.VisibleItems)
          {
            Model.masterviewdet myrow = item as Model.masterviewdet;
            try
            {
              newdb.Database.BeginTransaction();
              string sql1 = "update masterviewdets set caption={0},ordree={1},minlargeur={2}, isfocusable={3},isreadonly={4} where masterviewdetid={5}";
              newdb.Database.ExecuteSqlRaw(sql1, myrow.caption ?? "", myrow.ordree, myrow.minlargeur, myrow.isfocusable, myrow.isreadonly, myrow.masterviewdetid);
              newdb.Database.CommitTransaction();
            }

            catch (Exception)
            {
              newdb.Database.RollbackTransaction();
            }
          }


        }
      }
      catch (Exception)
      {

      }

    }

    /// <summary>
    /// Copies the option controls into the stored masterview, then closes the window, which
    /// triggers the column write-back. If MymasterView is null, the lookup throws, the catch
    /// swallows it and the window stays open.
    /// </summary>
    private void buttonsave_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        using (var newdb = new Model.departmentContext())
        {
          var table = newdb.masterviews.Where(x => x.masterviewid == this.MymasterView.masterviewid).FirstOrDefault();
          if (table != null)
          {
            table.filtermulticolumnposition = this.lookfiltre.SelectedIndex;
            table.allowfiltermulticolumn = this.chkfiltremulti.IsChecked.Value;
            // hidefilterrow becomes true only when the box is explicitly unchecked.
            table.hidefilterrow = this.chkfiltrerow.IsChecked == false;
            table.showcriteria = this.chkcreteria.IsChecked.Value;
            table.allowresizecolumn = this.chkredimentionner.IsChecked.Value;
            table.allowSorting = this.chktrie.IsChecked.Value;
            table.showsummary = this.chktotal.IsChecked.Value;
            table.trieascendant = this.chktrieascendant.IsChecked.Value;
            // Marking the entity Modified makes SaveChanges update every column of the masterview
            // row, not only the ones changed here.
            newdb.masterviews.Attach(table);
            newdb.Entry(table).State = EntityState.Modified;
            newdb.SaveChanges();
          }

        }
        this.Close();
      }
      catch (Exception)
      {

      }
    }
  }
}
