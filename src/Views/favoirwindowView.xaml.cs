/*
 * Drives the line-entry screen of a document whose lines are Detailvente objects shown in the
 * griddet grid. All loading, saving and totals go through the favoirViewModel given to the
 * constructor. New lines are typed into Row0, an entry strip that initrow0 builds above the grid
 * from its visible columns and that CreateDynamiclayoutitems aligns under each column once the
 * grid has loaded. Product choice (lookup, reference, code or picker) and spin-edit changes
 * recompute Row0's prices through changevaluerow0, and addrow0 hands Row0 to addrowdet before
 * focucednewrow resets the strip. Existing lines are recomputed in gridview_ValidateCell and
 * committed in TableView_ValidateRow. Dialogs opened from buttons, menus and keys reload the
 * document in their Closed handlers.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using MahApps.Metro.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvalia.Views {
  public partial class favoirwindowView : UserControl {
    /// <summary>
    /// View model passed to the constructor; every data operation in this class goes through it,
    /// except F5 and F1, which cast base.DataContext instead.
    /// </summary>
    private favoirViewModel MyDataContext;
    /// <summary>
    /// Window opened by AddProduit or EditProduit; each call replaces the reference with a new
    /// window.
    /// </summary>
    Window wdd;
    /// <summary>
    /// Entry-strip items collected by initrow0, both those found in the panel and those it creates;
    /// affectrow0tospinedit walks this list to push Row0 values into the spin edits.
    /// </summary>
    private System.Collections.Generic.List<LayoutItem> layoutItems = new System.Collections.Generic.List<LayoutItem>();
    /// <summary>
    /// Only InitializeUI assigns this lookup, building it from the PopupContentTemplate resource.
    /// </summary>
    private DevExpress.Xpf.Grid.LookUp.LookUpEdit lookUpEdit;
    private DevExpress.Xpf.Grid.GridControl gridlook;
    /// <summary>
    /// Set once gridview reports IsLoaded; together with istextboxcreate it makes
    /// Griddet_LayoutUpdated lay out the entry strip a single time.
    /// </summary>
    private bool isgridloaded;
    private bool istextboxcreate;
    /// <summary>
    /// Progress dialog of the import in btfonction4_Click, held in a field so that both the catch
    /// and the finally block can close it.
    /// </summary>
    ProgressDialog pb;
    /// <summary>
    /// If InitializeComponent throws, the exception is swallowed and the assignment below is
    /// skipped, so MyDataContext stays null.
    /// </summary>
    public favoirwindowView(favoirViewModel MyDataContext) {
      try {
        InitializeComponent();
        this.MyDataContext = MyDataContext;
      } catch (Exception ex) {
      }
    }
    /// <summary>
    /// Commits an edited grid line. The commit goes ahead only while focus is on the "action"
    /// column or inside an in-place editor; otherwise pending edits are discarded and the entry
    /// strip is reset. A line is valid when qte &gt; 0, and only a valid line is passed to
    /// editrowdet.
    /// </summary>
    private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e) {
      var action = 0;
      Detailvente curr = null;
      try {
        try {
          var focusElement = Keyboard.FocusedElement;
          bool isValidateAllowed = false;
          var Focucedc = ((GridViewBase)gridview).FocusedColumn;
          // && binds tighter than ||, so this reads as (focused column is "action") or (focused
          // element's type name is InplaceBaseEdit).
          if (Focucedc != null && Focucedc.FieldName == "action" || focusElement != null && focusElement.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit") {
            isValidateAllowed = true;
          }
          // Both the view's row edit and the row changes are cancelled, so the values the user
          // typed are thrown away instead of being validated.
          if (!isValidateAllowed) {
            ((DataViewBase)gridview).CancelRowEdit();
            gridview.CancelRowChanges();
            focucednewrow();
            return;
          }
        } catch (Exception ex) {
        }

        // Without a row object the method returns with e.IsValid untouched.
        if (e.Row == null)
          return;
        curr = (Detailvente)e.Row;
        if (curr != null) {
          // A quantity of zero or less marks the row invalid; gridview_InvalidRowException then
          // hides the grid's own error message.
          e.IsValid = curr.qte > 0;
          if (e.IsValid)
            action = 2;
        }

        if (action == 2) {
          MyDataContext.editrowdet(curr);
        }

      } catch (Exception e1) {
      } finally {
        // Runs only when the row passed validation, even if editrowdet threw, so the focus goes
        // back to the entry strip after every accepted commit.
        if (action == 2) {
          this.focucednewrow();
        }
      }
    }
    /// <summary>
    /// Accepts either a long product id or any object with a produitid member, resolved at run time
    /// through dynamic; an object without that member throws, and the exception is swallowed. The
    /// strip is reset first, so the product lands on a fresh Row0. When the view model ends up with
    /// a product, the first SpinEdit that TreeHelper finds in dynamicInputPanel gets focus, ready
    /// for the quantity.
    /// </summary>
    public void setproduct(dynamic prodselected) {
      try {
        focucednewrow();
        if (prodselected is long) {
          MyDataContext.setproduitbycode(prodselected.ToString());
        } else {
          MyDataContext.setproduitbycode(prodselected.produitid.ToString());
        }
        if (MyDataContext.Myproduitid != null) {
          SpinEdit spinqte = MahApps.Metro.Controls.TreeHelper.FindChild<SpinEdit>(dynamicInputPanel, null);
          if (spinqte != null) {
            spinqte.Focus();
          }
        }

      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Opens the discount editor for the current grid line. It needs the "updatedocachat" right,
    /// and it refuses when the document has both acompte &gt; 0 and totalqte &gt; 0. A line without
    /// a product is ignored.
    /// </summary>
    private void EditRemise() {
      try {
        if (!mydbinit.verifdroitbyname("updatedocachat")) {
          DXMessageBox.Show("Modification non autorisé");
          return;
        }

        if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0) {
          DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
          return;
        }
        var Rcurr = griddet.CurrentItem;
        if (Rcurr != null) {
          Detailvente rr = (Detailvente)Rcurr; if (rr == null || !rr.produitid.HasValue)
            return;
          // Passed to the dialog as its isnewrow argument; true only when the focused handle
          // equals -2147483647.
          bool isnewrow = ((DataViewBase)gridview).FocusedRowHandle == -2147483647;
          editremiseView editremise = new editremiseView(MyDataContext.Entity, rr, MyDataContext, 13, isnewrow, 0);
          editremise.Closed += Editremise_Closed;
          mydbinit.Showwindow(editremise);
        }
        return;
      } catch (Exception e1) {
        DXMessageBox.Show(e1.Message);
      }
    }

    /// <summary>
    /// Only a dialog closed with DialogResult true reloads the document and its lines, then resets
    /// the entry strip; any other close leaves the screen as it is.
    /// </summary>
    private void Editremise_Closed(object sender, EventArgs e) {
      try {
        if ((sender as editremiseView).DialogResult == true) {
          MyDataContext.myrefresh();
          MyDataContext.remplirgriddet();
          this.focucednewrow();
        }
      } catch (Exception e1) {
      }
    }

    /// <summary>
    /// Opens a blank product form (produitView mode 1) in a maximized window, with this view set as
    /// the form's parent view model. The message string gets the current long date appended.
    /// Wdd_Closed reloads the product list so that a newly created product can be picked.
    /// </summary>
    private void AddProduit() {
      try {
        var initInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo {
          UnitOfWorkFactory = null,
          IsSharedTreeRoot = false
        };
        string message = "produitViewNew" + DateTime.Now.ToLongDateString();
        ProduitViewModel myVM1 = ProduitViewModel.Create(null, initInfo, message, null, 1, false);
        myVM1.ParentViewModel = this;

        wdd = new Window();
        wdd.DataContext = myVM1;
        wdd.Content = new produitView(1) {
          DataContext = myVM1
        };
        wdd.WindowState = WindowState.Maximized;
        wdd.Title = string.Format("Nouveau Produit");
        wdd.Closed += Wdd_Closed;
        mydbinit.Showwindow(wdd);
      } catch (Exception e) {
      }
    }

    /// <summary>
    /// Reloads the product list on every close of a product window, whether or not anything was
    /// saved.
    /// </summary>
    private void Wdd_Closed(object sender, EventArgs e) {
      try {
        MyDataContext.remplirproduit();
      } catch (Exception ex) {

      }
    }


    /// <summary>
    /// Opens an existing product in produitView mode 2. The product is selected by PrimaryKey in
    /// the init info, and the window title carries the product's label.
    /// </summary>
    private void EditProduit(long produitid, string libelle) {
      try {
        var initInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo {
          PrimaryKey = produitid,
          UnitOfWorkFactory = null,
          IsSharedTreeRoot = false
        };
        string message = string.Format("Produit {0}", produitid);
        ProduitViewModel.Create(null, initInfo, message, null, 1, false).ParentViewModel = this;
        ProduitViewModel produitvm = ProduitViewModel.Create(null, initInfo, message, null, 1, false);
        produitvm.ParentViewModel = this;

        wdd = new Window();
        wdd.DataContext = produitvm;
        wdd.Content = new produitView(2) {
          DataContext = produitvm
        };
        wdd.WindowState = WindowState.Maximized;
        wdd.Title = string.Format("Produit {0}", libelle);
        wdd.Closed += Wdd_Closed;
        mydbinit.Showwindow(wdd);
      } catch (Exception e) {

      }
    }
    /// <summary>
    /// Resets the entry row, then opens the product picker for the document's site; the pick is
    /// applied in Produitshow_Closed.
    /// </summary>
    private void Search() {
      try {
        focucednewrow();
        // The picker receives this view and the document's site id; the chosen product comes back
        // through SelectedProduct when the picker closes.
        produitshowView myview = new produitshowView(this, 1, this.MyDataContext.Mysiteid);

        myview.Closed += Produitshow_Closed;
        mydbinit.Showwindow(myview);
      } catch (Exception e) {
        DXMessageBox.Show(e.Message);
      }
    }

    /// <summary>
    /// Applies the picked product only when the picker closed with DialogResult true. setproduct
    /// accepts either a long id or an object with produitid.
    /// </summary>
    private void Produitshow_Closed(object sender, EventArgs e) {
      try {

        var produitshow = sender as produitshowView;
        if (produitshow.DialogResult == true) {
          setproduct(produitshow.SelectedProduct);
        }

      } catch (Exception e1) {
      }
    }

    /// <summary>
    /// Enter is turned into a move to the next focusable element and is always marked handled, so
    /// pressing Enter walks through the entry-strip fields instead of reaching the focused control.
    /// </summary>
    private void view_PreviewKeyDown(object sender, KeyEventArgs e) {

      try {
        if (e.Key == Key.Enter) {
          TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
          UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
          if (keyboardFocus != null) {
            keyboardFocus.MoveFocus(request);
          }
          e.Handled = true;
          return;
        }
        // Only a Ctrl combination with an action is consumed here. Ctrl+P, Ctrl+F and Ctrl+R act
        // only on a document in edit mode.
        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
          if (MyDataContext.Isedit) {
            if (Keyboard.IsKeyDown(Key.P)) {
              e.Handled = true;
              MyDataContext.MyPrint("etat_bl");
            } else if (Keyboard.IsKeyDown(Key.F)) {
              e.Handled = true;
              Search();
            } else if (Keyboard.IsKeyDown(Key.R)) {
              e.Handled = true;
              EditRemise();
            }
          }
          // Any Ctrl combination ends here, whether or not it was consumed, so Ctrl+F2 or Ctrl+F5
          // never reach the function-key branches below.
          return;
        }

        // F2 and F8 act only in edit mode, and only while the key is still physically down. F5
        // saves and F1 creates a "favoir" document even outside edit mode. Escape resets the entry
        // strip.
        if (e.Key == Key.F2) {
          if (MyDataContext.Isedit) {
            e.Handled = true;
            if (Keyboard.IsKeyDown(Key.F2)) {
              Search();
            }
          }
        } else if (e.Key == Key.F8) {
          if (MyDataContext.Isedit) {
            e.Handled = true;
            if (Keyboard.IsKeyDown(Key.F8)) {
              EditRemise();
            }
          }
        } else if (e.Key == Key.F5) {
          // If base.DataContext is set but is not a favoirViewModel, the as cast yields null, and
          // the call throws into the catch below.
          if (base.DataContext == null)
            return;
          (base.DataContext as favoirViewModel).Save();
        } else if (e.Key == Key.F1) {
          if (base.DataContext == null)
            return;
          (base.DataContext as favoirViewModel).CreateDocument("favoir");
        } else if (e.Key == Key.Escape) {
          focucednewrow();
        }
      } catch (Exception ex) {
      }
    }
    private void lookUpEditDatabase_Loaded(object sender, System.Windows.RoutedEventArgs e) {
    }
    /// <summary>
    /// Column layout is applied first, so later focus and strip code sees the configured columns. A
    /// document not in edit mode focuses the supplier lookup; in edit mode the focus goes to the
    /// entry strip. The LayoutUpdated and description handlers are attached here rather than in the
    /// constructor.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      try {
        loadcolumns();
        if (!MyDataContext.Isedit) {
          lookfournisseur.Focus();
        } else {
          focucednewrow();
        }
        if (mydbinit.modestock > 0) {
          // When stock mode is on, stkd gets the libelle of the type with the lowest typestockid
          // and stkn the one with the highest; with a single type both labels show the same text.
          var alltype = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);
          if (alltype.Any()) {
            stkd.Content = alltype.FirstOrDefault().libelle;
            stkn.Content = alltype.LastOrDefault().libelle;
          }
        }
        griddet.LayoutUpdated += Griddet_LayoutUpdated;
        txtdescription.EditValueChanged += Txtdescription_EditValueChanged;
        // The color/size bar is shown only when Istaillecouleur is set.
        brupcolor.IsVisible = mydbinit.Istaillecouleur ? true : false;
      } catch (Exception e1) {
      }

    }
    /// <summary>
    /// F4 in the description box opens the description editor for Row0, not for a grid line.
    /// </summary>
    private void txtdescription_KeyDown(object sender, KeyEventArgs e) {
      try {
        if (Keyboard.IsKeyDown(Key.F4)) {
          e.Handled = true;
          this.editdescription(true);
        }
      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Has two targets. With isrow0 false and a current grid line, the dialog edits that line (id
    /// from Curr.id), and the result is written both to the grid cells, when the description
    /// columns exist, and to the object. With isrow0 true it edits Row0 with id 0 and mirrors the
    /// text into txtdescription. With isrow0 false and no current line nothing happens.
    /// </summary>
    private void editdescription(bool isrow0 = false) {
      try {
        if (!isrow0 && griddet.CurrentItem != null) {
          var Rcurr = griddet.CurrentItem;
          Detailvente Curr = (Detailvente)Rcurr;

          var win = new EditdescriptionView(Curr, 18, MyDataContext.Entity.favoirid, Curr.id.Value);
          // The first MetroWindow among the application's windows becomes the owner; Topmost is
          // set only when one is found.
          var owner = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
          if (owner != null) {
            win.Owner = owner;
            win.Topmost = true;
          }
          var win1 = win.ShowDialog();
          if (win1 == true) {
            var myGridcolumndescri = griddet.Columns.Where(x => x.FieldName == "description").FirstOrDefault();
            if (myGridcolumndescri != null)
              griddet.SetCellValue(((DataViewBase)gridview).FocusedRowHandle, myGridcolumndescri, win.txtdescription.Text);
            var myGridcolumndescritech = griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").FirstOrDefault();
            if (myGridcolumndescritech != null)
              griddet.SetCellValue(((DataViewBase)gridview).FocusedRowHandle, myGridcolumndescritech, win.txtdescriptiontechnique.Text);
            Curr.description = win.txtdescription.Text;
            Curr.descriptiontechnique = win.txtdescriptiontechnique.Text;
            // The current item and focused handle are captured before focucednewrow moves focus to
            // the entry strip, so they can be restored afterwards and the edited line stays
            // selected.
            var currentSelectedItem = griddet.CurrentItem;
            int MyFocusedRowHandle = ((DataViewBase)gridview).FocusedRowHandle;
            ((DataControlBase)griddet).RefreshRow(MyFocusedRowHandle);
            this.focucednewrow();
            ((DataViewBase)gridview).FocusedRowHandle = MyFocusedRowHandle;
                        griddet.CurrentItem = currentSelectedItem;
          }
        } else if (isrow0) {
          // Id 0 stands for the unsaved entry line.
          var win = new EditdescriptionView(Row0, 18, MyDataContext.Entity.favoirid, 0);
          var owner = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
          if (owner != null) {
            win.Owner = owner;
            win.Topmost = true;
          }
          var win1 = win.ShowDialog();
          if (win1 == true) {
            Row0.description = win.txtdescription.Text;
            Row0.descriptiontechnique = win.txtdescriptiontechnique.Text;
            this.txtdescription.Text = win.txtdescription.Text;
          }
        }
      } catch (Exception e) {
      }
    }
    private void txtdescription_Button_Click(object sender, RoutedEventArgs e) {
      try {
        editdescription(true);
      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Keeps Row0.description equal to the box; a null value is stored as "". focucednewrow clears
    /// the box after creating a new Row0, which also runs this handler on the fresh row.
    /// </summary>
    private void Txtdescription_EditValueChanged(object sender, EditValueChangedEventArgs e) {
      try {
        if (e.NewValue != null) {
          Row0.description = e.NewValue.ToString();
        } else {
          Row0.description = "";
        }
      } catch (Exception e1) {
      }
    }
    private void Button_Click(object sender, RoutedEventArgs e) {
    }
    /// <summary>
    /// Derives the net figures from the gross ones with three cascaded percentage discounts.
    /// Example: totalht 100, remise 10, remise2 5, remise3 0 gives 100 × 0.90 × 0.95 × 1 = 85.5 for
    /// totalhtnet. totalttc is rebuilt as prixttc × qte, except when the edited column is totalttc
    /// itself, so a typed total is kept. Detailvente is passed with in but is mutated through its
    /// members.
    /// </summary>
    private void calculprix(in Detailvente rr, string colname, decimal colvalue) {
      try {
        rr.totalhtnet = (rr.totalht) * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
        rr.totalttc = colname != "totalttc" ? rr.prixttc * rr.qte : rr.totalttc;
        rr.totalttcnet = rr.totalttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
        rr.prixttcnet = rr.prixttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Recomputes a grid line while a cell is being validated. Each case parses the new value, sets
    /// e.IsValid, writes the value into the row, derives the dependent fields and, in most cases,
    /// finishes with calculprix. When the text does not parse, e.IsValid is already false when
    /// Convert.ToDecimal throws; the outer catch then stops the update and leaves the row's other
    /// fields unchanged.
    /// </summary>
    private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e) {
      try {

        bool rst = false;
        Detailvente rr = (Detailvente)e.Row;
        decimal curvalue = 0;
        decimal dec = 0;
        switch (e.Column.FieldName) {
          case "qte":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            // Quantity must parse and be strictly positive.
            e.IsValid = rst && dec > 0;
            curvalue = Convert.ToDecimal(e.Value);
            rr.qte = curvalue;
            // A new quantity changes totalht; the price per unit stays fixed.
            rr.totalht = rr.qte * rr.prixht;
            calculprix(rr, e.Column.FieldName, curvalue);
            break;
          case "prixht":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst;
            curvalue = Convert.ToDecimal(e.Value);
            rr.prixht = curvalue;
            rr.totalht = rr.qte * rr.prixht;
            // TTC price from HT: prixht × (1 + (dc + fodec)/100) × (1 + tva/100). Example: prixht
            // 100, dc 0, fodec 1, tva 19 gives 100 × 1.01 × 1.19 = 120.19.
            rr.prixttc = rr.prixht * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100));
            calculprix(rr, e.Column.FieldName, curvalue);
            break;
          case "remise":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            // Discounts are percentages and must lie within 0..100, inclusive at both ends.
            e.IsValid = rst && dec >= 0 && dec <= 100;
            curvalue = Convert.ToDecimal(e.Value); rr.remise = curvalue; calculprix(rr, e.Column.FieldName, curvalue);
            break;
          case "remise2":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst && dec >= 0 && dec <= 100;
            curvalue = Convert.ToDecimal(e.Value); rr.remise2 = curvalue; calculprix(rr, e.Column.FieldName, curvalue);
            break;
          case "remise3":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst && dec >= 0 && dec <= 100;
            curvalue = Convert.ToDecimal(e.Value); rr.remise3 = curvalue; calculprix(rr, e.Column.FieldName, curvalue);
            break;
          case "totalht":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst;
            curvalue = Convert.ToDecimal(e.Value);
            rr.totalht = curvalue;
            // The unit price is derived from the typed total; with qte 0 the division throws, and
            // the catch leaves the rest of the row as it was.
            rr.prixht = rr.totalht / rr.qte;
            rr.prixttc = rr.prixht * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100));
            calculprix(rr, e.Column.FieldName, curvalue);

            break;
          case "prixttc":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst;
            curvalue = Convert.ToDecimal(e.Value);
            // The typed TTC price is turned into a line total, and HT values are then derived by
            // dividing out the same tax factor used for prixht → prixttc.
            rr.prixttc = curvalue;
            rr.totalttc = (curvalue * rr.qte);
            rr.prixttc = rr.totalttc / rr.qte;
            rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100)));
            rr.prixht = rr.totalht / rr.qte;
            calculprix(rr, e.Column.FieldName, curvalue);

            break;
          case "totalttc":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst;
            curvalue = Convert.ToDecimal(e.Value);

            // A typed TTC total sets the TTC unit price and then the HT total and unit price by
            // dividing out the tax factor.
            rr.totalttc = curvalue;
            rr.prixttc = rr.totalttc / rr.qte;
            rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100)));
            rr.prixht = rr.totalht / rr.qte;
            calculprix(rr, e.Column.FieldName, curvalue);

            break;
          case "totalttcnet":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst;
            curvalue = Convert.ToDecimal(e.Value);
            // A typed net TTC total is turned back into a single discount. If net exceeds gross,
            // gross is raised to net and every discount is cleared. If gross is 0, gross is set to
            // net. Otherwise remise = (1 − net/gross) × 100, and remise2 and remise3 are cleared.
            rr.totalttcnet = curvalue;
            rr.prixttcnet = rr.totalttcnet / rr.qte;
            rr.totalhtnet = rr.totalttcnet / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100)));

            if (rr.totalttc < rr.totalttcnet) {
              rr.totalttc = rr.totalttcnet;
              rr.prixttc = rr.totalttcnet / rr.qte;
              rr.remise = 0;
              rr.remise2 = 0;
              rr.remise3 = 0;
              rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100)));
              rr.prixht = rr.totalht / rr.qte;
            } else if (rr.totalttc == 0) {
              rr.remise = 0;
              rr.totalttc = rr.totalttcnet;
              rr.prixttc = rr.totalttcnet / rr.qte;
              rr.remise = 0;
              rr.remise2 = 0;
              rr.remise3 = 0;
              rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100)));
              rr.prixht = rr.totalht / rr.qte;
            } else {
              // Example: totalttc 200, totalttcnet 150 gives remise (1 − 0.75) × 100 = 25.
              // calculprix is not called here, so the net fields keep the values derived just
              // above.
              rr.remise = (1 - (rr.totalttcnet / rr.totalttc)) * 100;
              rr.remise2 = 0;
              rr.remise3 = 0;
            }
            break;
          case "prixttcnet":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst;
            curvalue = Convert.ToDecimal(e.Value);
            // Same three-way rule as totalttcnet, starting from the net unit price × qte.
            rr.prixttcnet = curvalue;
            rr.totalttcnet = curvalue * rr.qte;
            rr.totalhtnet = rr.totalttcnet / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100)));

            if (rr.totalttc < rr.totalttcnet) {
              rr.totalttc = rr.totalttcnet;
              rr.prixttc = rr.totalttcnet / rr.qte;
              rr.remise = 0;
              rr.remise2 = 0;
              rr.remise3 = 0;
              rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100)));
              rr.prixht = rr.totalht / rr.qte;
            } else if (rr.totalttc == 0) {
              rr.remise = 0;
              rr.totalttc = rr.totalttcnet;
              rr.prixttc = +rr.totalttcnet / rr.qte;
              rr.remise = 0;
              rr.remise2 = 0;
              rr.remise3 = 0;
              rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100)));
              rr.prixht = rr.totalht / rr.qte;
            } else {
              rr.remise = (1 - (rr.totalttcnet / rr.totalttc)) * 100;
              rr.remise2 = 0;
              rr.remise3 = 0;
            }

            break;
          case "totalhtnet":
            rst = decimal.TryParse(e.Value.ToString(), out dec);
            e.IsValid = rst;
            curvalue = Convert.ToDecimal(e.Value);

            // Same rule on the HT side: net TTC is built from net HT, and the discount is measured
            // against totalht. Example: totalht 80, totalhtnet 60 gives remise 25.
            rr.totalhtnet = curvalue;
            rr.totalttcnet = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + (rr.tva / 100));
            rr.prixttcnet = rr.totalttcnet / rr.qte;

            if (rr.totalht < rr.totalhtnet) {
              rr.totalttc = rr.totalttcnet;
              rr.prixttc = rr.totalttcnet / rr.qte;
              rr.remise = 0;
              rr.remise2 = 0;
              rr.remise3 = 0;
              rr.totalht = rr.totalhtnet;
              rr.prixht = rr.totalht / rr.qte;
            } else if (rr.totalht == 0) {
              rr.totalht = rr.totalhtnet;
              rr.prixht = rr.totalht / rr.qte;
              rr.totalttc = rr.totalttcnet;
              rr.prixttc = rr.totalttcnet / rr.qte;
              rr.remise = 0;
              rr.remise2 = 0;
              rr.remise3 = 0;
            } else {
              rr.remise = (1 - (rr.totalhtnet / rr.totalht)) * 100;
              rr.remise2 = 0;
              rr.remise3 = 0;
            }

            break;
        } } catch (Exception e1) { }
    }

    private void PART_code_EditValueChanged(object sender, EditValueChangedEventArgs e) {
    }
    private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e) {
    }
    private long? produitid { get; set; }
    /// <summary>
    /// The unsaved line being typed in the entry strip. focucednewrow and
    /// lookproduct_EditValueChanged replace it; changevaluerow0 recomputes it; addrow0 hands it to
    /// addrowdet.
    /// </summary>
    Detailvente Row0 { get; set; }
    /// <summary>
    /// Each product change starts a new Row0, so quantities or prices typed before the change are
    /// lost. A numeric value is looked up as a product id; anything else is passed as null, which
    /// lets getproduitbyid fill Row0 without a product. The reference and code boxes and the spin
    /// edits are then refreshed from Row0.
    /// </summary>
    private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e) {
      try {
        Row0 = new Detailvente();

        if (e.NewValue != null) {
          if (long.TryParse(e.NewValue.ToString(), out long inputnumber)) {
            MyDataContext.getproduitbyid(inputnumber, Row0);

          } else {
            MyDataContext.getproduitbyid(null, Row0);
          }
        } else {
          MyDataContext.getproduitbyid(null, Row0);
        }
        if (Row0 != null) {
          this.txtreference.EditValue = Row0.reference;
          this.txtcode.EditValue = Row0.code;
        } else {
          this.txtreference.EditValue = "";
          this.txtcode.EditValue = "";
        }
        affectrow0tospinedit();

      } catch (Exception er) {
      }
    }

    private void Button_Click_1(object sender, RoutedEventArgs e) {
    }
    /// <summary>
    /// Deletes the current grid line, also from the context menu, where e is null. The
    /// "deletedocachat" right is checked only once a line is current. A line whose qte equals
    /// qtetrans is refused. In color/size mode, if another line has the same product, the user may
    /// also delete that parent, whose product id is then passed instead of 0.
    /// </summary>
    private void btdelete_Click(object sender, RoutedEventArgs e) {
      try {
        var Rcurr = griddet.CurrentItem;
        if (Rcurr != null) {
          Detailvente row = (Detailvente)Rcurr;
          if (!mydbinit.verifdroitbyname("deletedocachat")) {
            DXMessageBox.Show("Suppression non autorisé");
            return;
          }
          if (row.qte == row.qtetrans) {
            DXMessageBox.Show("Suppression impossible ,bl facturé");
            return;
          }
          if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
            return;

          if (mydbinit.Istaillecouleur) {
            bool restp = false;
            var firstRow = MyDataContext.Listedets.Where(x => x.produitid == row.produitid && x.id != row.id).FirstOrDefault();
            if (firstRow != null) {
              if (DXMessageBox.Show(Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo,  MessageBoxImage.Question) == MessageBoxResult.Yes) {
                restp = true;
              }
            }
            if (restp) {
              MyDataContext.deleterowdet(row.id.Value, firstRow.produitid.Value);
            } else {
              MyDataContext.deleterowdet(row.id.Value, 0);
            }

          } else {
            MyDataContext.deleterowdet(row.id.Value, 0);
          }


        }
      } catch (Exception e1) {
      }
    }

    /// <summary>
    /// Moves the current line one place up and renumbers the order through Rorder(2). The focused
    /// row handle is used as the index into Listedets, so this expects the grid to show the lines
    /// in collection order. A handle of 0 (the top line) or below returns.
    /// </summary>
    private void btuprow_Click(object sender, RoutedEventArgs e) {
      try {
        if (griddet.CurrentItem == null)
          return;
        var Rcurr = griddet.CurrentItem;
        int currorder = ((DataViewBase)gridview).FocusedRowHandle;
        if (currorder <= 0) {
          return;
        }

        int newFocuscedrow = currorder - 1;
        MyDataContext.Listedets.Move(currorder, currorder - 1);
        MyDataContext.Rorder(2);

        griddet.UnselectAll();
        griddet.View.FocusedRowHandle = newFocuscedrow;
        griddet.SelectItem(newFocuscedrow);
      } catch (Exception e1) {
      }

    }
    /// <summary>
    /// Mirror of btuprow_Click. Handles below 0, and the last visible row (VisibleRowCount − 1),
    /// are rejected so that Move stays within the collection.
    /// </summary>
    private void btdownrow_Click(object sender, RoutedEventArgs e) {
      try {
        if (griddet.CurrentItem == null)
          return;
        var Rcurr = griddet.CurrentItem;

        int currorder = ((DataViewBase)gridview).FocusedRowHandle;
        if (currorder < 0 || currorder >= ((DataControlBase)griddet).VisibleRowCount - 1) {
          return;
        }
        int newFocuscedrow = currorder + 1;

        MyDataContext.Listedets.Move(currorder, currorder + 1);
        MyDataContext.Rorder(2);
        griddet.UnselectAll();
        griddet.View.FocusedRowHandle = newFocuscedrow;
        griddet.SelectItem(newFocuscedrow);
      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Hides the grid's own error for rows rejected in TableView_ValidateRow; no message is shown.
    /// </summary>
    private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e) {
      try {
        e.Handled = true;
        e.ExceptionMode = ExceptionMode.NoAction;
      } catch (Exception e1) {
      }

    }
    /// <summary>
    /// Blocks editing of grid lines when the detail display mode is 1, when the user lacks
    /// "updatedocachat", or when the user's notupdatedocregle flag is set and the document has
    /// acompte &gt; 0 and totalqte &gt; 0. Any one of the checks is enough to cancel. Unlike the
    /// other handlers, exceptions here are rethrown.
    /// </summary>
    private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e) {
      try {
        if (mydbinit.modeaffichedetdocument == 1)
          e.Cancel = true;
        if (!mydbinit.verifdroitbyname("updatedocachat")) {
          e.Cancel = true;
        }
        if (mydbinit.CurrentUserdroit.notupdatedocregle) {
          if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0) {
            e.Cancel = true;
          }
        }
      } catch (Exception) {
        throw;
      }
    }
    private void gridview_InitNewRow(object sender, InitNewRowEventArgs e) {
    }
    private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e) {
    }

    /// <summary>
    /// Product of the last line added by addrow0; focucednewrow reloads it when Showlastprod is
    /// set.
    /// </summary>
    private long? Ancienprodid { get; set; }
    /// <summary>
    /// Resets the entry strip and is called after nearly every action: a new Row0 with qte 1,
    /// prixht 0 and an empty description, and no selected product. With Showlastprod the last added
    /// product is reloaded and the product lookup gets focus. Otherwise the focus goes to the
    /// reference box if visible, else the code box if visible, else the lookup.
    /// </summary>
    private void focucednewrow() {
      try {
        Row0 = new Detailvente();
        Row0.produitid = null;
        Row0.qte = 1;
        Row0.prixht = 0;
        Row0.description = "";
        this.txtdescription.EditValue = "";
        MyDataContext.Myproduitid = null;
        if (mydbinit.Showlastprod) {
          MyDataContext.Myproduitid = Ancienprodid;
          if (Ancienprodid != null) {
            MyDataContext.setproduitbycode(Ancienprodid.ToString());
          }
          this.lookproduct.Focus();
        } else if (this.lb_reference.Visibility == System.Windows.Visibility.Visible) {
          this.txtreference.Focus();
        } else if (this.lb_code.Visibility == System.Windows.Visibility.Visible) {
          this.txtcode.Focus();
        } else {
          lookproduct.Focus();
        }
      } catch (Exception e) {
      }
    }
    /// <summary>
    /// Keys inside the grid. F2 searches even outside edit mode, F4 edits the current line's
    /// description, F8 opens the discount editor in edit mode, and every Ctrl combination is
    /// swallowed, with Ctrl+F searching. After those branches the switch below may still move the
    /// current cell.
    /// </summary>
    private void griddet_PreviewKeyDown(object sender, KeyEventArgs e) {
      try {
        GridControl detailedit = (GridControl)sender;
        if (detailedit == null)
          return;
        if (e.Key == Key.F2) {
          e.Handled = true;
          Search();
        } else if (e.Key == Key.F4) {
          e.Handled = true;
          this.editdescription();
        } else if (e.Key == Key.F8) {
          if (MyDataContext.Isedit) {
            e.Handled = true;
            if (Keyboard.IsKeyDown(Key.F8)) {
              EditRemise();
            }
          }
        } else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
          e.Handled = true;
          if (Keyboard.IsKeyDown(Key.F)) {
            Search();
          }
        }


        // Tab and Shift+Tab, Enter, Right and Left move one cell forward or back; Escape resets
        // the entry strip; other keys end here.
        int delta = 0;
        switch (e.Key) {
          case Key.Tab:
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
              delta = -1;
            } else
              delta = 1;
            break;
          case Key.Enter:
            delta = 1;
            break;
          case Key.Right:
            delta = 1;
            break;
          case Key.Left:
            delta = -1;
            break;
          case Key.Escape:
            this.focucednewrow();
            return;
        }
        if (delta == 0)
          return;
        GridColumn oldColumn;
        // Keeps moving while the reached column has TabStop false. The loop stops when a move
        // leaves the column unchanged, which happens at the edge of the grid, so it cannot spin
        // forever.
        do {
          oldColumn = detailedit.CurrentColumn;
          if (delta == 1) {
            detailedit.View.MoveNextCell();
          } else
            detailedit.View.MovePrevCell();
        } while (!detailedit.CurrentColumn.TabStop && (oldColumn != detailedit.CurrentColumn));
        e.Handled = true;
      } catch (Exception e1) { }
    }
    /// <summary>
    /// Only resets the entry strip; no save call is made here.
    /// </summary>
    private void buttonsave_Click(object sender, RoutedEventArgs e) {
      try {
          this.focucednewrow();
      } catch (Exception ex) {
      }
    }
    /// <summary>
    /// After any grid row edit ends, committed or cancelled, the focus goes back to a fresh entry
    /// line.
    /// </summary>
    private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e) {
      try {
        this.focucednewrow();
      } catch (Exception e1) {
      }
    }
    private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e) {

    }
    /// <summary>
    /// Opens the column chooser for this view and the Detailvente entity; when it closes,
    /// loadcolumns applies the new layout.
    /// </summary>
    private void btconfig_Click(object sender, RoutedEventArgs e) {
      try {
        var mycfg = new ChoixColonneWindow("favoirwindowView", "Detailvente", this.griddet);
        mycfg.Closed += Choixcolonne_Closed;
        mydbinit.Showwindow(mycfg);
      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Applies the first saved master view registered under this class's name. Left- and
    /// right-fixed columns are never touched. Other columns first take visible, caption and min
    /// width from the entry whose libelle equals their FieldName; columns without an entry keep
    /// their XAML settings. The visible entries are then placed in ordree order right after the
    /// left-fixed columns, and they also receive TabStop and ReadOnly. Each lookup against
    /// mydetailview runs its own database query.
    /// </summary>
    private void loadcolumns() {
      try {
        var MyViewList = mydbinit.GetListMasterview(this.GetType().Name, MyDataContext.mycontext);
        if (MyViewList == null || !MyViewList.Any()) {
          return;
        }
        var MyViewlibelle = MyViewList.FirstOrDefault().masterviewid;
        var mydetailview = MyDataContext.mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewlibelle).OrderBy(x => x.ordree);
        // Starting index for the placed columns. Example: with two left-fixed columns, visible
        // entries A (ordree 1) and B (ordree 2) get visible indexes 2 and 3.
        int columnIndex = mycalcul.Count(this.griddet.Columns.Where(x => x.Fixed == FixedStyle.Left));
        foreach (var col in this.griddet.Columns) {
          if (col.Fixed == FixedStyle.Left || col.Fixed == FixedStyle.Right)
            continue;
          var configcolonne = mydetailview.Where(x => x.libelle == col.FieldName).FirstOrDefault();
          if (configcolonne != null) {
            col.Visible = configcolonne.visible;
            col.Header = configcolonne.caption;
            col.MinWidth = configcolonne.minlargeur;
          }
        }

        foreach (var cc in mydetailview.Where(x => x.visible).OrderBy(x => x.ordree)) {
          var colsave = this.griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();
          if (colsave != null) {
            colsave.Header = cc.caption;
            colsave.VisibleIndex = columnIndex;
            colsave.ActualVisibleIndex = columnIndex;
            colsave.MinWidth = cc.minlargeur;
            colsave.TabStop = cc.isfocusable;
            colsave.ReadOnly = cc.isreadonly;
            columnIndex++;
          }
        }
        griddet.RefreshData();
      } catch (Exception e1) { }
    }
    private void Choixcolonne_Closed(object sender, EventArgs e) {
      try {
        loadcolumns();
      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Opens the view model's discount master dialog.
    /// </summary>
    private void txtremise_Click(object sender, RoutedEventArgs e) {
      try {
        MyDataContext.ShowMasterremise();
      } catch (Exception) {
      }
    }
    /// <summary>
    /// Shows the purchase history of the product selected in the entry strip; when none is
    /// selected, it uses the current grid line's product and clears txtjournal first.
    /// </summary>
    private void btshowjournal_Click(object sender, RoutedEventArgs e) {
      try {
        if (MyDataContext.Myproduitid.HasValue) {
          MyDataContext.ShowMyJournal(MyDataContext.Myproduitid);
        } else {
          if (griddet.CurrentItem != null) {
            txtjournal.Text = "";
            Detailvente currdet = griddet.CurrentItem as Detailvente;
            if (currdet == null)
              return;
            MyDataContext.ShowMyJournal(currdet.produitid);
          }
        }
      } catch (Exception e1) {

      }
    }
    /// <summary>
    /// Clones the document through the view model, with a null argument.
    /// </summary>
    private void btfonction1_Click(object sender, RoutedEventArgs e) {
      try {
        MyDataContext.Cloner(null);
      } catch (Exception) {
      }
    }
    private void btfonction2_Click(object sender, RoutedEventArgs e) {
      try {
        MyDataContext.SendEmail();
      } catch (Exception) {
      }
    }

    /// <summary>
    /// Prints with the "favoir_sansprix" report name.
    /// </summary>
    private void btprint1_Click(object sender, RoutedEventArgs e) {
      try {

        MyDataContext.MyPrint("favoir_sansprix");
      } catch (Exception e1) {
      }
    }

    private void btsearch_Click(object sender, RoutedEventArgs e) {
      try {
        Search();
      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Builds the entry strip from the grid's columns, then resets Row0 and the focus.
    /// </summary>
    private void griddet_Loaded(object sender, RoutedEventArgs e) {
      try {
        initrow0();
        focucednewrow();
      } catch (Exception e1) {

      }
    }
    /// <summary>
    /// Builds or reorders the entry strip from the visible columns in visible order, skipping
    /// "ordre" and any field starting with "action". An existing "lb_&lt;field&gt;" item is removed
    /// and re-added so that the panel order follows the columns. A missing one is created: a
    /// SpinEdit for decimal columns or columns with spin settings, otherwise a TextEdit. Each
    /// editor's width is bound to the column's ActualWidth and its text to "DataRow.&lt;field&gt;".
    /// Only spin edits get the recompute and key handlers.
    /// </summary>
    private void initrow0() {
      try {
        // Tab order of created editors starts at 4 and advances only for TabStop columns; the
        // others get -1. Example: qte (tab), prixht (no tab), remise (tab) get 4, -1 and 5, and
        // the add button gets 6.
        int mytabindex = 4;
        foreach (GridColumn col in griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")).OrderBy(x => x.VisibleIndex)) {
          string myname = "lb_" + col.FieldName;
          var myfind = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, myname);
          if (myfind != null) {
            layoutItems.Add(myfind);
            dynamicInputPanel.Children.Remove(myfind);
            dynamicInputPanel.Children.Add(myfind);
          } else {
            var layoutItem = new LayoutItem {
              LabelPosition = LayoutItemLabelPosition.Top,
              Label = col.Header.ToString() != "" ? col.Header : "   ",
              Tag = myname,
              Name = myname,
              FontWeight = System.Windows.FontWeights.DemiBold,
              HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
              LabelHorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            };

            var col_edit = col.EditSettings;
            if (col.FieldType.Name == "Decimal" || (col_edit != null && col_edit is SpinEditSettings)) {
              var textBox = new SpinEdit() {
                IsReadOnly = col.AllowEditing == DevExpress.Utils.DefaultBoolean.True ? false : true,
                DisplayFormatString = col.ActualEditSettings.DisplayFormat,
                AllowSpin = false,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Tag = col.FieldName,
                Name = "spin_" + col.FieldName,
                ValidateOnEnterKeyPressed = true,
                ValidateOnTextInput = false,
                SelectAllOnGotFocus = true,
                SelectAllOnMouseUp = true,
              };
              textBox.EditValueChanged += Spinedit_EditValueChanged;
              textBox.PreviewKeyDown += Spinedit_KeyDown;

              textBox.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = col });

              var MyBinding = new Binding("DataRow." + col.FieldName);
              textBox.SetBinding(TextEdit.TextProperty, MyBinding);
              layoutItem.Content = textBox;
              textBox.TabIndex = col.TabStop ? mytabindex : -1;
            } else {
              var textBox = new TextEdit() {
                IsReadOnly = col.AllowEditing == DevExpress.Utils.DefaultBoolean.True ? false : true,
                Tag = col.FieldName,
                Name = "text_" + col.FieldName,
              };
              textBox.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = col });

              var MyBinding = new Binding("DataRow." + col.FieldName);
              textBox.SetBinding(TextEdit.TextProperty, MyBinding);
              layoutItem.Content = textBox;
              textBox.TabIndex = col.TabStop ? mytabindex : -1;
            }
            layoutItems.Add(layoutItem);
            dynamicInputPanel.Children.Add(layoutItem);
            if (col.TabStop)
              mytabindex++;
          }
        }
        // The add button is moved from lgjournal to the end of the strip and takes the next tab
        // index.
        btaddrow0.TabIndex = mytabindex;
        this.lgjournal.Children.Remove(btaddrow0);
        dynamicInputPanel.Children.Add(btaddrow0);
      } catch (Exception e1) {

      }
    }
    /// <summary>
    /// True while code is writing values into the spin edits, so Spinedit_EditValueChanged ignores
    /// those changes instead of recomputing Row0 again.
    /// </summary>
    bool currentcalcrow0 = false;
    /// <summary>
    /// Routes a user change in a strip spin edit to changevaluerow0, keyed by the editor's Tag (its
    /// field name). A null or empty value is ignored. A value that fails to parse reaches
    /// changevaluerow0 as 0, because TryParse sets its out value to 0.
    /// </summary>
    private void Spinedit_EditValueChanged(object sender, EditValueChangedEventArgs e) {
      try {
        if (currentcalcrow0)
          return;
        SpinEdit spinEdit = (SpinEdit)sender;
        if (spinEdit == null) {
          return;
        }
        object _fieldname = spinEdit.Tag;
        if (_fieldname != null) {
          _fieldname = _fieldname.ToString();
        }
        decimal mytextvalue = 0;
        if (e.NewValue != null && e.NewValue.ToString() != "") {
          bool rst = decimal.TryParse(e.NewValue.ToString(), out mytextvalue) && mytextvalue > 0;
          changevaluerow0(_fieldname.ToString(), mytextvalue);
        }

      } catch (Exception e1) {

      }

    }
    /// <summary>
    /// LayoutUpdated fires many times; the two flags make the strip layout run once, on the first
    /// update after gridview has loaded. Later column width changes do not move the strip again.
    /// </summary>
    private void Griddet_LayoutUpdated(object sender, EventArgs e) {
      try {
        if (gridview.IsLoaded) {
          isgridloaded = true;
        }
        if (isgridloaded && !istextboxcreate) {
          CreateDynamiclayoutitems();
          istextboxcreate = true;
          if (MyDataContext.Isedit)
            focucednewrow();
        }
      } catch (Exception e1) {
      }
    }

    /// <summary>
    /// Places the strip items above their columns. Items of hidden columns are collapsed. Visible
    /// columns, except "ordre", are laid out left to right from x = 50, each item 1 unit narrower
    /// than its column. Example: widths 120 and 80 give lefts 50 and 170, and the next starts at
    /// 250. The "action" column positions the add button. A visible column without a strip item
    /// adds no width.
    /// </summary>
    private void CreateDynamiclayoutitems() {
      try {
        double xpos = 50;
        foreach (GridColumn col in griddet.Columns.Where(x => !x.Visible)) {
          string myname = "lb_" + col.FieldName;
          var myfind = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, myname);
          if (myfind != null) {
            myfind.Visibility = System.Windows.Visibility.Collapsed;
          }
        }
        foreach (GridColumn col in griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre").OrderBy(x => x.VisibleIndex)) {
          if (col.FieldName == "action") {
            var widthaddbutton = col.ActualWidth;
            btaddrow0.Width = widthaddbutton;
            Canvas.SetLeft(btaddrow0, xpos);
            xpos = xpos + col.ActualWidth;
            continue;
          }
          string myname = "lb_" + col.FieldName;
          var myfind = TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, myname);
          if (myfind != null) {
            var mywidth = col.ActualWidth;
            myfind.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            myfind.Width = mywidth - 1;
            myfind.MinWidth = mywidth - 1;
            Canvas.SetLeft(myfind, xpos);
            xpos = xpos + col.ActualWidth;
          }
        }
      } catch (Exception e1) {
      }
    }

    /// <summary>
    /// Builds a lookup from the PopupContentTemplate resource; FindResource throws when the key is
    /// missing, and that exception is swallowed.
    /// </summary>
    private void InitializeUI() {
      try {
        var contentTemplate = (ControlTemplate)this.FindResource("PopupContentTemplate");
        lookUpEdit = new DevExpress.Xpf.Grid.LookUp.LookUpEdit {
          Width = 200,
          Name = "lookUpEdit",
          IsTextEditable = true,
          PopupContentTemplate = contentTemplate,
          PopupMinWidth = 500,
        };
        var settings = new DevExpress.Xpf.Grid.LookUp.SearchLookUpEditStyleSettings();
        lookUpEdit.StyleSettings = settings;
      } catch (Exception e1) {
      }

    }

    private void InitializeData() {

    }
    public ObservableCollection<MyDataObject> DataCollection { get; set; }
    /// <summary>
    /// Puts one TextEdit per visible column, except "ordre", into the panel, positioned the same
    /// way as CreateDynamiclayoutitems, with width bound to the column and text to
    /// "DataRow.&lt;field&gt;".
    /// </summary>
    private void CreateDynamicInputControls() {
      try {
        double xpos = 50;
        foreach (GridColumn col in griddet.Columns.Where(x => x.Visible)) {
          if (col.FieldName == "ordre")
            continue;

          var textBox = new TextEdit();
          textBox.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = col });

          var MyBinding = new Binding("DataRow." + col.FieldName);
          textBox.SetBinding(TextEdit.TextProperty, MyBinding);
          Canvas.SetLeft(textBox, xpos);
          xpos = xpos + col.ActualWidth;
          dynamicInputPanel.Children.Add(textBox);
        }
      } catch (Exception e1) {

      }
    }

    /// <summary>
    /// Opens the complement form for this document with code 6; Cmpp_Closed reloads the document.
    /// </summary>
    private void linkcomplement_Click(object sender, RoutedEventArgs e) {
      try {
        var complement = new fcomplement(MyDataContext, 6, MyDataContext.Entity.favoirid);
        complement.Closed += Cmpp_Closed;
        mydbinit.Showwindow(complement);
      } catch (Exception e1) {
      }
    }

    /// <summary>
    /// Shared by the complement, payment and note dialogs; reloads the document on every close,
    /// whatever the dialog result.
    /// </summary>
    private void Cmpp_Closed(object sender, EventArgs e) {
      try {
        MyDataContext.myrefresh();
      } catch (Exception ex) {
      }

    }

    /// <summary>
    /// Payment entry works only in edit mode. It passes the amount due, document id, supplier and
    /// TTC total to freglementfact.
    /// </summary>
    private void linkreglement_Click(object sender, RoutedEventArgs e) {
      try {
        if (!MyDataContext.Isedit)
          return;
        var reglement = new freglementfact(2, MyDataContext.Entity.netapayer, MyDataContext.Entity.favoirid, MyDataContext.Entity.fournisseurid, MyDataContext.Entity.totalttc, 0);
        reglement.Closed += Cmpp_Closed;
        mydbinit.Showwindow(reglement);
      } catch (Exception ex) { }
    }

    private void linkbc_Click(object sender, RoutedEventArgs e) {
    }

    private void linkpiecejoint_Click(object sender, RoutedEventArgs e) {
    }

    private void linkjournal_Click(object sender, RoutedEventArgs e) {
    }
    /// <summary>
    /// Opens the purchase history for one product. A null product or a produitid of 0 or below is
    /// ignored. The clientid argument is sent under the "fournisseurid" key.
    /// </summary>
    public void ShowMyJournal(produitsview prod, long docid, long clientid, int typeid) {
      try {
        if (prod == null || prod.produitid<=0)
          return;
        historiqueproduitView f = new historiqueproduitView(null);
        Dictionary<string, object> parametre = new Dictionary<string, object>();
        parametre.Add("documentid", docid);
        parametre.Add("typeid", typeid);
        parametre.Add("Mytitle", "Historique Achat : " + prod.produitlibelle);
        parametre.Add("prodid", prod.produitid);
        parametre.Add("fournisseurid", clientid);
        f.getparams(parametre);
        mydbinit.Showwindow(f);
      } catch (Exception e) {
      }

    }

    /// <summary>
    /// Context-menu dispatch on the item's Tag, "0" to "6"; an item without a tag, or with any
    /// other value, does nothing. The current line's product is looked up in LookUpproduits
    /// beforehand, and any failure there just leaves prod null, which makes tags "2" and "3"
    /// return. Tag "4" calls the delete handler with null event args.
    /// </summary>
    private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e) {
      try {
        var mytag = e.Item.Tag;
        if (mytag == null) {
          return;
        }
        long prodid = 0;
        produitsview prod = null;
        try {
          Detailvente currd = griddet.CurrentItem as Detailvente;
          if (currd != null) {
            if (currd.produitid != null) {
              prodid = currd.produitid.Value;
              prod = this.MyDataContext.LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
            }
          }
        } catch (Exception ex) {
        }

        switch (mytag.ToString()) {
          case "0":
            this.editdescription();
            break;
          case "1":
            this.AddProduit();
            break;
          case "2":
            if (prod == null)
              return;
            this.EditProduit(prod.produitid, prod.produitlibelle);
            break;
          case "3":
            if (prod == null)
              return;
            this.ShowMyJournal(prod, MyDataContext.Entity.favoirid, MyDataContext.Entity.fournisseurid,15);

            break;
          case "4":
            this.btdelete_Click(sender, null);
            break;
          case "5":
            EditRemise();
            break;
          case "6":
            editdetcolor();
            break;
        }
      } catch (Exception ex) {

      }
    }

    /// <summary>
    /// In color/size mode, and not on the new-item row, opens the multi-line editor on every line
    /// sharing the current line's product and color. A line without a product makes produitid.Value
    /// throw into the catch. Me_Closed reloads the lines afterwards.
    /// </summary>
    private void editdetcolor() {
      try {
        if (mydbinit.Istaillecouleur && !this.isnewrow()) {
          var Rcurr = griddet.CurrentItem;
          if (Rcurr != null) {
            Detailvente rowdet = (Detailvente)Rcurr;
            var mylinelist = MyDataContext.Listedets.Where(x => x.produitid == rowdet.produitid && x.couleurlibelle == rowdet.couleurlibelle).ToList();

            var myprod = this.MyDataContext.LookUpproduits.Where(x => x.produitid == rowdet.produitid).FirstOrDefault();
            editmultiple ccview = new editmultiple(MyDataContext.Entity.favoirdate, 18, rowdet.produitid.Value,
              MyDataContext.Entity.favoirid, true, true, MyDataContext.Entity.siteid, null, 0, myprod, true, new ObservableCollection<object>(mylinelist));
            ccview.Closed += Me_Closed;

            ccview.iseditcolor = true;
            mydbinit.Showwindow(ccview);
          }
        }
      } catch (Exception ex) {
      }
    }


    private string Mylastdate { get; set; }
    private decimal Mylastventeht { get; set; }
    /// <summary>
    /// Finds the latest purchase of a product from one supplier, among delivery lines (typeid 15)
    /// and invoice lines (typeid 16). It stores the date as dd/MM/yyyy and the net HT unit price.
    /// Both values are cleared first, so a product id of 0, no match or an exception leaves "" and
    /// 0.
    /// </summary>
    private void showjournal(long prodid, long Myclientid) {
      try {
        Mylastdate = "";
        Mylastventeht = 0;
        if (prodid == 0)
          return;
        var myjournalbl = mydbinit.mycontext.detfbls.AsNoTracking().Where(x => x.produitid == prodid).Join(mydbinit.mycontext.fbls.AsNoTracking().Where(x => x.fournisseurid == Myclientid), l1 => l1.fblid, l3 => l3.fblid,
        (l1, l3) => new journalproduit {
          docid = l1.detfblid, qte = l1.qte, qtetrans = l1.qtetrans, transfere = l1.qte == l1.qtetrans, totalht = l1.totalht, ht = l1.ht, ttc = l1.ttc, remise = l1.remise, totalhtnet = l1.totalhtnet, totalttc = l1.totalttcnet, tva = l1.vtva,
          date = l3.fbldate, totalttcnet = l1.totalttcnet, typeid = 15, doclibelle = "BL", doctype = "Achat"
        }).OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();

        var myjournalf = mydbinit.mycontext.detffactures.AsNoTracking().Where(x => x.produitid == prodid).Join(mydbinit.mycontext.ffactures.AsNoTracking().Where(x => x.fournisseurid == Myclientid), l1 => l1.ffactureid, l3 => l3.ffactureid,
        (l1, l3) => new journalproduit {
          docid = l1.detffactureid, qte = l1.qte, qtetrans = l1.qtetrans, transfere = l1.qte == l1.qtetrans, totalht = l1.totalht, ht = l1.ht, ttc = l1.ttc, remise = l1.remise, totalhtnet = l1.totalhtnet, totalttc = l1.totalttcnet, tva = l1.vtva,
          date = l3.ffacturedate, totalttcnet = l1.totalttcnet, typeid = 16, doclibelle = "FACTURE", doctype = "Achat"
        }).OrderByDescending(x => x.date.Date).FirstOrDefault();

        List<journalproduit> myjournal = new List<journalproduit>();
        if (myjournalbl != null) {
          myjournal.Add(myjournalbl);
        }
        if (myjournalf != null) {
          myjournal.Add(myjournalf);
        }
        // The more recent of the two candidates wins; on the same day, the larger docid wins.
        var mycurr = myjournal.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();
        if (mycurr != null) {
          Mylastdate = mycurr.date.ToString("dd/MM/yyyy");
          // Example: totalhtnet 90 for qte 3 gives 30. With qte 0 the division throws, and the
          // cleared values stay.
          Mylastventeht = mycurr.totalhtnet / mycurr.qte;
        }
      } catch (Exception ex) {
      }

    }

    private void settxtjournal(bool isadd) {
      try {
      } catch (Exception ex) {
      }
    }
    private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e) {
      try {
        settxtjournal(false);
      } catch (Exception) {
      }
    }
    /// <summary>
    /// New grid rows start with qte 1, so they pass the qte &gt; 0 check in TableView_ValidateRow.
    /// </summary>
    private void gridview_AddingNewRow(object sender, System.ComponentModel.AddingNewEventArgs e) {
      try {
        e.NewObject = new Detailvente {
          qte = 1,
        };
      } catch (Exception) {
      }
    }

    private void btaddrowClick(object sender, RoutedEventArgs e) {
    }

    private void btaddrow_KeyDown(object sender, KeyEventArgs e) {
      try {
        if (e.Key == Key.Enter) {
          this.btaddrowClick(sender, e);
        }
      } catch (Exception e1) {
      }
    }
    /// <summary>
    /// Drops any pending grid edit, reloads the lines from the view model and resets the entry
    /// strip.
    /// </summary>
    private void btcancelClick(object sender, RoutedEventArgs e) {
      try {
        gridview.CancelRowEdit();
        gridview.CancelRowChanges();
        MyDataContext.remplirgriddet();
        focucednewrow();
      } catch (Exception e1) {
      }
    }

    /// <summary>
    /// Sends the grid's visible lines, in display order, to the barcode printer, titled with the
    /// document number. If VisibleItems is not an ObservableCollection&lt;object&gt;, the as cast
    /// yields null and Select throws into the message box.
    /// </summary>
    private void btprint3_Click(object sender, RoutedEventArgs e) {
      try {
        string mytitre = "";
        List<Detailvente> lisrtdetailventes = (griddet.VisibleItems as ObservableCollection<object>).Select(x => x as Detailvente).ToList();
        mytitre = "Impression Code à Barre Avoir Achat N° " + MyDataContext.Entity.favoirnumero.ToString();
        mydbinit.Showwindow(new barcodeprintctView(lisrtdetailventes, mytitre, 18, false, null, null, false, 0));
      } catch (Exception ex) {
        MessageBox.Show(ex.Message);
      }
    }

    /// <summary>
    /// Creates a "bontransfert" document from this one through the view model.
    /// </summary>
    private void btfonction3_Click(object sender, RoutedEventArgs e) {
      try {
        MyDataContext.CreateDocument("bontransfert");
      } catch (Exception) {
      }
    }
    /// <summary>
    /// True only when the focused handle is the grid's new-item row; any exception yields false.
    /// </summary>
    private bool isnewrow() {
      try {
        return ((DataViewBase)gridview).FocusedRowHandle == GridControl.NewItemRowHandle;
      } catch (Exception ex) {
      }
      return false;
    }

    /// <summary>
    /// A double click on a saved line in color/size mode opens the multi-line editor for that
    /// product without preselected lines. Double clicks on the new-item row are ignored.
    /// </summary>
    private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      try {
        if (((DataViewBase)gridview).FocusedRowHandle == GridControl.NewItemRowHandle)
          return;


        if (mydbinit.Istaillecouleur && !this.isnewrow()) {
          var Rcurr = griddet.CurrentItem;
          if (Rcurr != null) {
            Detailvente rowdet = (Detailvente)Rcurr;
              var myprod = this.MyDataContext.LookUpproduits.Where(x => x.produitid == rowdet.produitid).FirstOrDefault();
              editmultiple ccview = new editmultiple(MyDataContext.Entity.favoirdate, 18, rowdet.produitid.Value,
                MyDataContext.Entity.favoirid, true, true, MyDataContext.Entity.siteid, null, 0, myprod, false, null);
              ccview.Closed += Me_Closed;

              mydbinit.Showwindow(ccview);
          }
        }
      } catch (Exception ex) {
      }
    }

    /// <summary>
    /// Reloads the document and its lines after the multi-line editor closes.
    /// </summary>
    private void Me_Closed(object sender, EventArgs e) {
      try {
        MyDataContext.myrefresh();
        MyDataContext.remplirgriddet();
      } catch (Exception ex) {
      }
    }

    /// <summary>
    /// Imports lines into a saved document only, since a new document returns at once. Each
    /// imported row becomes a detfavoir whose ordre continues after the last line's ordre. The rows
    /// are written through a separate departmentContext inside one transaction; an error rolls
    /// everything back and is shown. The grid is then reloaded, and the progress dialog is closed
    /// in the finally block.
    /// </summary>
    private void btfonction4_Click(object sender, RoutedEventArgs e) {
      try {
        if (MyDataContext.IsNew())
          return;
        import importview = new import(18);
        var isok = importview.ShowDialog();
        if (isok == true) {
          var mylastdet = MyDataContext.Listedets.LastOrDefault();
          int indexorder = 0;
          if (mylastdet != null) {
            indexorder = mylastdet.ordre;
          }
          using (var mycontext2 = new departmentContext()) {
            try {
              pb = new ProgressDialog();
              // The progress maximum is the row count + 10; it starts at 10 and advances by 1 per
              // row.
              pb.SetProgressProprity(1, mycalcul.Count(importview.Mydataimport) + 10, false);
              pb.Show();
              pb.UpdateProgress(10);
              mycontext2.Database.BeginTransaction();
              foreach (var mydet in importview.Mydataimport) {
                decimal qte = mydet.qte;
                indexorder = indexorder + 1;
                // Example: ht 10, qte 2, remise 10, taxe1 1, taxe2 0, tva 19 gives a net base of
                // 18, vtaxe1 0.18, vtva 18 × 1.01 × 0.19 = 3.4542 and a TTC total of 18 × 1.01 ×
                // 1.19 = 21.6342.
                decimal vtaxe1 = mydet.ht * qte * (1 - (mydet.remise / 100)) * ((mydet.taxe1) / 100);
                decimal vtaxe2 = mydet.ht * qte * (1 - (mydet.remise / 100)) * ((mydet.taxe2) / 100);
                decimal vtva = mydet.ht * qte * (1 - (mydet.remise / 100)) * (1 + ((mydet.taxe1 + mydet.taxe2) / 100)) * (mydet.tva / 100);
                decimal totalht = mydet.ht * qte;
                decimal totalhtnet = (mydet.ht * qte) * (1 - (mydet.remise / 100));
                decimal totalttc = (mydet.ht * qte) * (1 - (mydet.remise / 100)) * (1 + ((mydet.taxe1 + mydet.taxe2) / 100)) * (1 + (mydet.tva / 100));
                mycontext2.detfavoirs.Add(new detfavoir {
                  favoirid = MyDataContext.Entity.favoirid,
                  produitid = mydet.produitid,
                  produit2id = mydet.produit2id,
                  date = DateTime.Now,
                  qte = qte,
                  siteid = MyDataContext.Entity.siteid,
                  ordre = indexorder,
                  taxefamilleid = mydet.taxefamilleid,
                  ht = mydet.ht,
                  ttc = mydet.ttc,
                  totalht = totalht,
                  totalhtnet = totalhtnet,
                  totalttc = mydet.ttc * qte,
                  totalttcnet = totalttc,
                  remise = 0,
                  tva = mydet.tva,
                  vtva = vtva,
                  taxe1 = mydet.taxe1,
                  vtaxe1 = vtaxe1,
                  taxe2 = mydet.taxe2,
                  vtaxe2 = vtaxe2,
                  taxe3 = 0,
                  vtaxe3 = 0,
                  taxe4 = 0,
                  vtaxe4 = 0,
                });
                pb.UpdateProgress(1);
              }
              mycontext2.SaveChanges(); mycontext2.Database.CommitTransaction();
            } catch (Exception e1) {
              mycontext2.Database.RollbackTransaction();
              Pretty.PrettyMessageBox.Show("Problème d'import ", e1.Message, e1);
            }
          }
          // Runs even when the import was rolled back.
          MyDataContext.remplirgriddet();
        }
      } catch (Exception ex) {
        if (pb != null)
          pb.Close();
        Pretty.PrettyMessageBox.Show("Problème d'import ", ex.Message, ex);
      } finally {
        if (pb != null)
          pb.Close();
      }
    }

    /// <summary>
    /// Opens the document's notes with code 18; Cmpp_Closed reloads the document.
    /// </summary>
    private void linknote_Click(object sender, RoutedEventArgs e) {
      try {
        var notedoc = new notedocView(this.MyDataContext, 18, MyDataContext.Entity.favoirid);
        notedoc.Closed += Cmpp_Closed;
        mydbinit.Showwindow(notedoc);
      } catch (Exception ex) {
      }
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
    }
    private void griddet_SizeChanged(object sender, SizeChangedEventArgs e) {
    }
    /// <summary>
    /// Adds the entry line. The product is taken from the view model's Myproduitid, not from Row0.
    /// The line needs a product and a positive quantity, and also a positive price when
    /// notacceptprixachat0 is set. The finally block resets the strip on every outcome, so after a
    /// validation message the typed values are cleared.
    /// </summary>
    private void addrow0() {
      try {
        if (Row0 != null) {
          Row0.produitid = MyDataContext.Myproduitid;
          if (Row0.produitid == null) {
            DXMessageBox.Show("Veuillez selectionner article");
            return;
          }
          if (Row0.qte <= 0) {
            DXMessageBox.Show("Qte non Valide");
            return;
          }
          if (Row0.prixht <= 0 && mydbinit.notacceptprixachat0) {
            DXMessageBox.Show("Erreur ,Prix 0");
            return;
          }
          MyDataContext.addrowdet(Row0);
          Ancienprodid = Row0.produitid;
        }

      } catch (Exception ex) {
      } finally {
        focucednewrow();
      }
    }
    /// <summary>
    /// In a strip spin edit, Down arrow adds the line and F2 opens the product search.
    /// </summary>
    private void Spinedit_KeyDown(object sender, KeyEventArgs e) {
      try {
        if (e.Key == Key.Down) {
          e.Handled = true;
          addrow0();
        } else if (e.Key == Key.F2) {
          e.Handled = true;
          this.Search();
        }
      } catch (Exception e1) {

      }

    }
    private void btaddrow0Click(object sender, RoutedEventArgs e) {
      try {
        addrow0();
      } catch (Exception e1) {
      }
    }

    private void btaddrow0_KeyDown(object sender, KeyEventArgs e) {
    }

    private void btsearch_KeyDown(object sender, KeyEventArgs e) {
    }
    /// <summary>
    /// A non-empty reference looks up the product; an empty or null one clears the selected
    /// product.
    /// </summary>
    private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e) {
      try {
        if (e.NewValue != null) {
          string inputreference = e.NewValue.ToString();
          if (!string.IsNullOrEmpty(inputreference)) {

            MyDataContext.setproduitbycode(inputreference);
          } else {
            MyDataContext.Myproduitid = null;
          }
        } else {
          MyDataContext.Myproduitid = null;
        }
      } catch (Exception ex) {
      }
    }
    /// <summary>
    /// Applies the same recalculation rules as gridview_ValidateCell to Row0 for one edited field,
    /// then pushes every Row0 value back into the spin edits. currentcalcrow0 is raised for the
    /// whole run, so those writes do not call back in. Example for prixttc: qte 2, prixttc 119, dc
    /// 0, fodec 0, tva 19 gives totalttc 238, totalht 200 and prixht 100.
    /// </summary>
    private void changevaluerow0(string FieldName, decimal FieldValue) {
      try {
        if (Row0 == null)
          return;
        currentcalcrow0 = true;

        decimal curvalue = FieldValue;
        switch (FieldName) {
          case "qte":
            Row0.qte = curvalue;
            Row0.totalht = Row0.qte * Row0.prixht;
            calculprix(Row0, FieldName, curvalue);
            break;
          case "prixht":
            Row0.prixht = curvalue;
            Row0.totalht = Row0.qte * Row0.prixht;
            Row0.prixttc = Row0.prixht * (1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100));
            calculprix(Row0, FieldName, curvalue);
            break;
          case "remise":
            Row0.remise = curvalue;
            calculprix(Row0, FieldName, curvalue);
            break;
          case "remise2":
            Row0.remise2 = curvalue;
            calculprix(Row0, FieldName, curvalue);
            break;
          case "remise3":
            Row0.remise3 = curvalue;
            calculprix(Row0, FieldName, curvalue);
            break;
          case "totalht":
            Row0.totalht = curvalue;
            Row0.prixht = Row0.totalht / Row0.qte;
            Row0.prixttc = Row0.prixht * (1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100));
            calculprix(Row0, FieldName, curvalue);
            break;
          case "prixttc":
            Row0.prixttc = curvalue;
            Row0.totalttc = (curvalue * Row0.qte);
            Row0.prixttc = Row0.totalttc / Row0.qte;
            Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100)));
            Row0.prixht = Row0.totalht / Row0.qte;
            calculprix(Row0, FieldName, curvalue);
            break;
          case "totalttc":
            Row0.totalttc = curvalue;
            Row0.prixttc = Row0.totalttc / Row0.qte;
            Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100)));
            Row0.prixht = Row0.totalht / Row0.qte;
            calculprix(Row0, FieldName, curvalue);
            break;
          case "prixttcnet":
            Row0.prixttcnet = curvalue;
            Row0.totalttcnet = curvalue * Row0.qte;
            Row0.totalhtnet = Row0.totalttcnet / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100)));

            if (Row0.totalttc < Row0.totalttcnet) {
              Row0.totalttc = Row0.totalttcnet;
              Row0.prixttc = Row0.totalttcnet / Row0.qte;
              Row0.remise = 0;
              Row0.remise2 = 0;
              Row0.remise3 = 0;
              Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100)));
              Row0.prixht = Row0.totalht / Row0.qte;
            } else if (Row0.totalttc == 0) {
              Row0.remise = 0;
              Row0.totalttc = Row0.totalttcnet;
              Row0.prixttc = +Row0.totalttcnet / Row0.qte;
              Row0.remise = 0;
              Row0.remise2 = 0;
              Row0.remise3 = 0;
              Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100)));
              Row0.prixht = Row0.totalht / Row0.qte;
            } else {
              Row0.remise = (1 - (Row0.totalttcnet / Row0.totalttc)) * 100;
              Row0.remise2 = 0;
              Row0.remise3 = 0;
            }

            break;
          case "totalttcnet":
            Row0.totalttcnet = curvalue;
            Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
            Row0.totalhtnet = Row0.totalttcnet / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100)));

            if (Row0.totalttc < Row0.totalttcnet) {
              Row0.totalttc = Row0.totalttcnet;
              Row0.prixttc = Row0.totalttcnet / Row0.qte;
              Row0.remise = 0;
              Row0.remise2 = 0;
              Row0.remise3 = 0;
              Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100)));
              Row0.prixht = Row0.totalht / Row0.qte;
            } else if (Row0.totalttc == 0) {
              Row0.remise = 0;
              Row0.totalttc = Row0.totalttcnet;
              Row0.prixttc = Row0.totalttcnet / Row0.qte;
              Row0.remise = 0;
              Row0.remise2 = 0;
              Row0.remise3 = 0;

              Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100)));
              Row0.prixht = Row0.totalht / Row0.qte;
            } else {
              Row0.remise = (1 - (Row0.totalttcnet / Row0.totalttc)) * 100;
              Row0.remise2 = 0;
              Row0.remise3 = 0;
            }
            break;

          case "totalhtnet":
            Row0.totalhtnet = curvalue;
            Row0.totalttcnet = Row0.totalhtnet * (1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + (Row0.tva / 100));
            Row0.prixttcnet = Row0.totalttcnet / Row0.qte;

            if (Row0.totalht < Row0.totalhtnet) {
              Row0.totalttc = Row0.totalttcnet;
              Row0.prixttc = Row0.totalttcnet / Row0.qte;
              Row0.remise = 0;
              Row0.remise2 = 0;
              Row0.remise3 = 0;
              Row0.totalht = Row0.totalhtnet;
              Row0.prixht = Row0.totalht / Row0.qte;
            } else if (Row0.totalht == 0) {
              Row0.totalht = Row0.totalhtnet;
              Row0.prixht = Row0.totalht / Row0.qte;
              Row0.totalttc = Row0.totalttcnet;
              Row0.prixttc = Row0.totalttcnet / Row0.qte;
              Row0.remise = 0;
              Row0.remise2 = 0;
              Row0.remise3 = 0;
            } else {
              Row0.remise = (1 - (Row0.totalhtnet / Row0.totalht)) * 100;
              Row0.remise2 = 0;
              Row0.remise3 = 0;
            }
            break;
        }
        affectrow0tospinedit();
      } catch (Exception e1) {
      } finally {
        currentcalcrow0 = false;
      }
    }
    /// <summary>
    /// Copies Row0 into every strip SpinEdit whose item Tag is "lb_&lt;field&gt;" and whose own Tag
    /// is that field, reading each value through Row0.GetValue. The guard flag is cleared at the
    /// end even after an exception, since the catch does not return.
    /// </summary>
    private void affectrow0tospinedit() {
      try {
        currentcalcrow0 = true;
        foreach (var cc in layoutItems) {
          if (cc.Tag != null && cc.Tag.ToString().StartsWith("lb_")) {
            var name = cc.Tag.ToString().Replace("lb_", "");
            var spinedit = cc.Content as SpinEdit;
            if (spinedit != null) {
              if (spinedit.Tag.ToString() == name) {
                spinedit.EditValue = Row0.GetValue(name);
              }
            }
          }
        }
      } catch (Exception ex) {
      }
      currentcalcrow0 = false;
    }
    /// <summary>
    /// Transfers the document to a "bl" document through the view model.
    /// </summary>
    private void bttransfert1_Click(object sender, RoutedEventArgs e) {
      try {
        MyDataContext.Transfert("bl");
      } catch (Exception e1) {
      }
    }

    /// <summary>
    /// Transfers the document to a "facture" document through the view model.
    /// </summary>
    private void bttransfert2_Click(object sender, RoutedEventArgs e) {
      try {
        MyDataContext.Transfert("facture");
      } catch (Exception ex) {
      }
    }
  }
}
