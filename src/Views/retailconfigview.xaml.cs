/*
 * Loads, shows and saves settings in a window that pages through numbered sections. Page 0 holds
 * settings for mydbinit.mycaisse.caisseid, taken from mydbinit.defaultcaisseconfigs. Pages 1 and
 * up hold settings from mydbinit.defaultretailconfigs, filtered by pageid. alllist fills four
 * bound collections from the in-memory defaults, sorted by value type. valider writes every item
 * of the current page to the database in one transaction and copies the values back into those
 * defaults. The next, previous and section-button handlers call valider first and move only while
 * err stays false; pagination, page, vis and err are the state they share.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brushes = System.Windows.Media.Brushes;
using ColorConverter = System.Windows.Media.ColorConverter;
using System.Windows.Interop;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for retailconfigview.xaml
    /// </summary>
    public partial class retailconfigView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Public backing fields for the bound lists; assigning them directly skips the change
        /// notification that the matching properties raise.
        /// </summary>
        public ObservableCollection<TodoItem> _lsttext;
        public ObservableCollection<TodoItem> _lstbool;
        public ObservableCollection<TodoItem> _lstspinEdit;
        public ObservableCollection<TodoItem> _lstspineditdecimal;
        public ObservableCollection<TodoItem> _lstcombo;
        /// <summary>
        /// Visible at start and whenever the navigation handlers land on page 1, Hidden on other
        /// pages they reach; it is an auto-property, so every change is followed by an explicit
        /// OnPropertyChanged("vis").
        /// </summary>
        public System.Windows.Visibility vis { get; set; }
        /// <summary>
        /// Set true by the save methods when their transaction rolls back; each navigation handler
        /// reads it after calling valider to decide whether to move, then resets it to false.
        /// </summary>
        public bool err { get; set; }

        /// <summary>
        /// Cache behind mycontext; the save methods open their own departmentContext per call
        /// rather than using this one.
        /// </summary>
        Model.departmentContext _context;
        public retailconfigView()
        {
            try
            {
                InitializeComponent();
                // Binding to the window itself lets the XAML resolve lsttext, page, vis and the
                // other properties of this class.
                this.DataContext = this;
                // The window opens on page 0, yet vis starts Visible; the navigation handlers set
                // it again on each move.
                vis = Visibility.Visible;
                OnPropertyChanged("vis");
                // Every section button starts on the light brush with black text; Caissenav is not
                // recolored here.
                Général.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                Général.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#000000");
                Cloture.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                Cloture.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#000000");
                Fidelité.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                Fidelité.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#000000");
                Balance.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                Balance.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#000000");
                Impression.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                Impression.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#000000");
                // The lists must exist before alllist runs, because it calls Clear on each one;
                // assigning through the properties also notifies the bindings.
                lsttext = new ObservableCollection<TodoItem>();
                lstspinEdit = new ObservableCollection<TodoItem>();
                lstbool = new ObservableCollection<TodoItem>();
                lstspineditdecimal = new ObservableCollection<TodoItem>();
                lstcombo = new ObservableCollection<TodoItem>();
                // pagination is still 0 at this point, so the window opens on the caisse section.
                alllist(pagination);
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Each list property raises PropertyChanged when a new collection is assigned, so bound
        /// controls switch to it; items added later are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<TodoItem> lsttext
        {
            get
            {
                return _lsttext;
            }
            set
            {
                _lsttext = value;
                OnPropertyChanged("lsttext");
            }
        }
        public ObservableCollection<TodoItem> lstbool
        {
            get
            {
                return _lstbool;
            }
            set
            {
                _lstbool = value;
                OnPropertyChanged("lstbool");
            }
        }
        public ObservableCollection<TodoItem> lstspinEdit
        {
            get
            {
                return _lstspinEdit;
            }
            set
            {
                _lstspinEdit = value;
                OnPropertyChanged("lstspinEdit");
            }
        }
        public ObservableCollection<TodoItem> lstspineditdecimal
        {
            get
            {
                return _lstspineditdecimal;
            }
            set
            {
                _lstspineditdecimal = value;
                OnPropertyChanged("lstspineditdecimal");
            }
        }
        public ObservableCollection<TodoItem> lstcombo
        {
            get
            {
                return _lstcombo;
            }
            set
            {
                _lstcombo = value;
                OnPropertyChanged("lstcombo");
            }
        }
        /// <summary>
        /// Title of the current section, set by alllist from pagination; the save methods also
        /// store it as pagelibelle on rows they insert.
        /// </summary>
        public string page { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call here passes an explicit name, so CallerMemberName applies only when the
        /// argument is left out. pagination on this line is the current section index: 0 for caisse
        /// settings, positive values for the pageid of the shared settings.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name)); public int pagination { get; set; }
        /// <summary>
        /// Removes the menu entry with id "Back config" from the shared default menu; any exception
        /// is ignored.
        /// </summary>
        private void fermer(object sender, RoutedEventArgs e)
        {
            try
            {
                Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("Back config");
            }
            catch (Exception) {  }
        }
        /// <summary>
        /// Creates a departmentContext on first read and returns the same instance afterwards; the
        /// setter replaces it and raises a change notice.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new Model.departmentContext());
            }
            set
            {
                _context = value;
                OnPropertyChanged("mycontext");
            }
        }
        private void alllist(int pagination)
        {
            try
            {
                lsttext.Clear();
                lstspinEdit.Clear();
                lstbool.Clear();
                lstspineditdecimal.Clear();
                lstcombo.Clear();
                // dynamic lets one loop read either source; members such as typevalueid are bound
                // at runtime, so a row without one throws a RuntimeBinderException that the catch
                // below shows.
                dynamic alldatas;
                if (pagination == 0)
                {
                    // Page 0 takes every cached caisse row, with no pageid filter.
                    alldatas = Enumerable.ToList(Enumerable.OrderBy(mydbinit.defaultcaisseconfigs, x => x.ordreaffichage));
                    page = "Caisse";
                    OnPropertyChanged("page");
                }
                else
                {
                    // Example: pagination 3 keeps only rows whose pageid is 3, in ordreaffichage
                    // order.
                    alldatas = Enumerable.ToList(Enumerable.OrderBy(Enumerable.Where(mydbinit.defaultretailconfigs, x => x.pageid == pagination), x => x.ordreaffichage));
                }
                // Values outside 0 to 5 match no case, so page keeps the title it had before.
                switch (pagination)
                {
                    case 0:
                        page = "Caisse"; break;
                    case 1:
                        page = "Général"; break;
                    case 2:
                        page = "Impression"; break;
                    case 3:
                        page = "Cloture"; break;
                    case 4:
                        page = "Balance"; break;
                    case 5:
                        page = "Fidelité"; break;
                }
                OnPropertyChanged("page");
                foreach (var data in alldatas)
                {
                    if (data.typevalueid == 0)
                    {
                        TodoItem text = new TodoItem();
                        text.libelle = data.libelle;
                        text.Title = data.caption;
                        text.value = data.value;
                        text.tool = data.libelletooltip;
                        text.ordreaffichage = data.ordreaffichage;
                        text.pageid = data.pageid;
                        lsttext.Add(text);
                    }
                    if (data.typevalueid == 1)
                    {
                        TodoItem spinedit = new TodoItem();

                        spinedit.libelle = data.libelle;
                        spinedit.Title = data.caption;
                        spinedit.value = data.value;
                        spinedit.tool = data.libelletooltip;
                        spinedit.ordreaffichage = data.ordreaffichage;
                        spinedit.pageid = data.pageid;
                        lstspinEdit.Add(spinedit);
                    }
                    if (data.typevalueid == 2)
                    {
                        TodoItem boolean = new TodoItem();

                        boolean.libelle = data.libelle;
                        boolean.Title = data.caption;
                        boolean.value = data.value;
                        boolean.tool = data.libelletooltip;
                        boolean.ordreaffichage = data.ordreaffichage;
                        boolean.pageid = data.pageid;
                        lstbool.Add(boolean);
                    }
                    if (data.typevalueid == 3)
                    {
                        TodoItem spineditdecimal = new TodoItem();

                        spineditdecimal.libelle = data.libelle;
                        spineditdecimal.Title = data.caption;
                        spineditdecimal.value = data.value;
                        spineditdecimal.tool = data.libelletooltip;
                        spineditdecimal.ordreaffichage = data.ordreaffichage;
                        spineditdecimal.pageid = data.pageid;
                        lstspineditdecimal.Add(spineditdecimal);
                    }
                }
                // A section with no items is Hidden, which keeps its layout space; a section with
                // items is made Visible.
                if (lsttext.Count > 0)
                    lsttext1.Visibility = Visibility.Visible;
                else
                    lsttext1.Visibility = Visibility.Hidden;
                OnPropertyChanged("lsttext");
                if (lstspinEdit.Count > 0)
                    lstspinedit1.Visibility = Visibility.Visible;
                else
                    lstspinedit1.Visibility = Visibility.Hidden;
                OnPropertyChanged("lstspinEdit");
                if (lstbool.Count > 0)
                    lstbool1.Visibility = Visibility.Visible;
                else
                    lstbool1.Visibility = Visibility.Hidden;
                OnPropertyChanged("lstbool");
                if (lstspineditdecimal.Count > 0)
                    lstspineditdecimal1.Visibility = Visibility.Visible;
                else
                    lstspineditdecimal1.Visibility = Visibility.Hidden;
                OnPropertyChanged("lstspineditdecimal");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Saves the current section, then moves on one page unless pagination already equals the
        /// highest pageid in defaultretailconfigs. Example: with pageids 1 to 5, pagination 0 goes
        /// to 1, and 5 stays at 5. vis is set Hidden on every move, including the step from 0 to 1.
        /// </summary>
        private void suivant(object sender, RoutedEventArgs e)
        {
            try
            {
                valider(null, null);
                if (!err)
                {
                    var alldatas = Enumerable.ToList(mydbinit.defaultretailconfigs);
                    // With no shared rows there is no maximum, so the page stays where it is.
                    if (alldatas.Count > 0)
                    {
                        var max = Enumerable.Max(alldatas, x => x.pageid);
                        if (pagination == max)
                            return;
                        pagination = pagination + 1;
                        vis = Visibility.Hidden;
                        OnPropertyChanged("vis");
                        alllist(pagination);
                    }
                }
                // err is cleared so that a failed save does not block the next attempt.
                err = false;
            }
            catch (Exception exp)
            {
                DXMessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Moves back one section but never below 1; on page 0 or 1 it returns before saving
        /// anything.
        /// </summary>
        private void precedent(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pagination <= 1)
                    return;
                // The save runs before pagination changes, because valider writes rows under the
                // current pagination and page.
                valider(null, null);
                if (!err)
                {
                    pagination = pagination - 1;
                    // Page 1 is the only page where this handler turns vis back to Visible.
                    if (pagination == 1)
                    {
                        vis = Visibility.Visible;
                        OnPropertyChanged("vis");
                    }
                    alllist(pagination);
                }
                err = false;
            }
            catch (Exception exp)
            {
                DXMessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Writes every item of the caisse section to caisseconfigs for mydbinit.mycaisse.caisseid
        /// inside one transaction. SaveChanges runs after each step, but nothing is permanent until
        /// Commit, and a failure in the loop rolls back every write for the section.
        /// </summary>
        private void validerconfigcaisse()
        {
            try
            {

                try
                {
                    var alllsttext = lsttext.ToList();
                    var alllstspinedit = lstspinEdit.ToList();
                    var alllstboolean = lstbool.ToList();
                    var alllstdecimal = lstspineditdecimal.ToList();
                    var alllstcombo = lstcombo.ToList();
                    // Items are merged in a fixed order and written in that order: text, spinEdit,
                    // bool, decimal, combo.
                    var alllst = new List<TodoItem>();
                    alllst.AddRange(alllsttext);
                    alllst.AddRange(alllstspinedit);
                    alllst.AddRange(alllstboolean);
                    alllst.AddRange(alllstdecimal);
                    alllst.AddRange(alllstcombo);
                    using (var con = new Model.departmentContext())
                    {
                        using (var transaction = con.Database.BeginTransaction())
                        {
                            try
                            {
                                foreach (var item in alllst)
                                {
                                    // Items are matched by caisseid and libelle. The query runs
                                    // against the database for each item, inside the same
                                    // transaction, so rows saved for earlier items are visible to
                                    // it.
                                    var lstconfig = Enumerable.ToList(Queryable.Where(con.caisseconfigs, x => x.caisseid == mydbinit.mycaisse.caisseid && x.libelle == item.libelle));
                                    if (Enumerable.Any(lstconfig))
                                    {
                                        // Several matches are deleted and replaced by one new row.
                                        // Its caption and ordreaffichage come from the item rather
                                        // than the deleted rows, and pageid and pagelibelle come
                                        // from pagination and page.
                                        if (lstconfig.Count > 1)
                                        {
                                            con.RemoveRange(lstconfig);
                                            con.SaveChanges();
                                            con.caisseconfigs.Add(new Model.caisseconfig
                                            {
                                                caisseid = mydbinit.mycaisse.caisseid,
                                                libelle = item.libelle,
                                                caption = item.Title,
                                                pageid = pagination,
                                                ordreaffichage = item.ordreaffichage,
                                                value = item.value,
                                                pagelibelle = page
                                            });
                                            con.SaveChanges();
                                        }
                                        else
                                        {
                                            // Exactly one match: only value is copied onto the
                                            // tracked row, and marking it Modified sends every
                                            // column in the update.
                                            var mylibelle = Enumerable.FirstOrDefault(lstconfig);
                                            mylibelle.value = item.value;
                                            con.caisseconfigs.Attach(mylibelle);
                                            con.Entry(mylibelle).State = EntityState.Modified;
                                            con.SaveChanges();
                                        }
                                    }
                                    else
                                    {
                                        // No match: a new row is inserted with the same fields as
                                        // in the duplicate case.
                                        con.caisseconfigs.Add(new Model.caisseconfig
                                        {
                                            caisseid = mydbinit.mycaisse.caisseid,
                                            libelle = item.libelle,
                                            caption = item.Title,
                                            pageid = pagination,
                                            ordreaffichage = item.ordreaffichage,
                                            value = item.value,
                                            pagelibelle = page
                                        });
                                        con.SaveChanges();
                                    }
                                    // The cached default is updated as each item is saved, before
                                    // Commit, so alllist shows the new value without rereading the
                                    // database; a later rollback does not undo these in-memory
                                    // changes.
                                    if (Enumerable.FirstOrDefault(Enumerable.Where(mydbinit.defaultcaisseconfigs, x => x.libelle == item.libelle)) != null)
                                    {
                                        Enumerable.FirstOrDefault(Enumerable.Where(mydbinit.defaultcaisseconfigs, x => x.libelle == item.libelle)).value = item.value;
                                    }
                                }
                                con.SaveChanges();
                                transaction.Commit();
                            }
                            catch (Exception exc)
                            {
                                // Rollback discards every write for this section, and err tells
                                // the calling handler not to navigate.
                                transaction.Rollback();
                                err = true;
                                DXMessageBox.Show(exc.Message);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Failures outside the inner try, such as starting the transaction, show a
                    // message but leave err false.
                    DXMessageBox.Show(exp.Message);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Saves the current section. Page 0 is handed to validerconfigcaisse. Any other page
        /// writes to retailconfigs, matched by pageid and libelle with no caisse filter, using the
        /// same replace, update or insert rules. The navigation code calls it with null arguments,
        /// since neither argument is read.
        /// </summary>
        private void valider(object sender, RoutedEventArgs e)
        {
            try
            {
                // err is reset first so that it reflects only this save.
                err = false;
                if (pagination == 0)
                {
                    validerconfigcaisse();
                    return;
                }
                var alllsttext = lsttext.ToList();
                var alllstspinedit = lstspinEdit.ToList();
                var alllstboolean = lstbool.ToList();
                var alllstdecimal = lstspineditdecimal.ToList();
                var alllstcombo = lstcombo.ToList();
                var alllst = new List<TodoItem>();
                alllst.AddRange(alllsttext);
                alllst.AddRange(alllstspinedit);
                alllst.AddRange(alllstboolean);
                alllst.AddRange(alllstdecimal);
                alllst.AddRange(alllstcombo);
                using (var con = new Model.departmentContext())
                {
                    using (var transaction = con.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (var item in alllst)
                            {
                                // The key is the current pagination plus libelle, so a libelle
                                // appearing on two pages gives two separate rows.
                                var lstconfig = Enumerable.ToList(Queryable.Where(con.retailconfigs, x => x.pageid == pagination && x.libelle == item.libelle));
                                if (Enumerable.Any(lstconfig))
                                {
                                    if (lstconfig.Count > 1)
                                    {
                                        // Duplicate rows for this page and libelle are deleted and
                                        // replaced by a single row built from the item.
                                        con.RemoveRange(lstconfig);
                                        con.SaveChanges();
                                        con.retailconfigs.Add(new Model.retailconfig
                                        {
                                            libelle = item.libelle,
                                            caption = item.Title,
                                            pageid = pagination,
                                            ordreaffichage = item.ordreaffichage,
                                            value = item.value,
                                            pagelibelle = page
                                        });
                                        con.SaveChanges();
                                    }
                                    else
                                    {
                                        // A single match gets only its value changed; caption,
                                        // order and page title stay as stored.
                                        var mylibelle = Enumerable.FirstOrDefault(lstconfig);
                                        mylibelle.value = item.value;
                                        con.retailconfigs.Attach(mylibelle);
                                        con.Entry(mylibelle).State = EntityState.Modified;
                                        con.SaveChanges();
                                    }
                                }
                                else
                                {
                                    con.retailconfigs.Add(new Model.retailconfig
                                    {
                                        libelle = item.libelle,
                                        caption = item.Title,
                                        pageid = pagination,
                                        ordreaffichage = item.ordreaffichage,
                                        value = item.value,
                                        pagelibelle = page
                                    });
                                    con.SaveChanges();
                                }
                                // Keeps the cached defaults in step with the database, so
                                // reloading this page with alllist shows the saved value.
                                if (Enumerable.FirstOrDefault(Enumerable.Where(mydbinit.defaultretailconfigs, x => x.libelle == item.libelle)) != null)
                                {
                                    Enumerable.FirstOrDefault(Enumerable.Where(mydbinit.defaultretailconfigs, x => x.libelle == item.libelle)).value = item.value;
                                }
                            }
                            con.SaveChanges();
                            transaction.Commit();
                        }
                        catch (Exception exc)
                        {
                            // On rollback nothing from this page is kept in the database, and err
                            // makes the caller stay on the current page.
                            transaction.Rollback();
                            err = true;
                            DXMessageBox.Show(exc.Message);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // As in the caisse path, errors raised outside the inner try leave err false.
                DXMessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Jumps straight to the section whose number is in action.PageName; for example, "3" loads
        /// pageid 3. Unlike the buttons, it does not save first and does not change vis. It returns
        /// true whether or not the load succeeds; a non-numeric name throws FormatException, which
        /// is shown in a message box.
        /// </summary>
        private object ReceiveMessage(Model.GoToPageMessage action)
        {
            try
            {
                var pg = (int)Convert.ToInt64(action.PageName);
                pagination = pg;
                alllist(pg);
                return true;
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
            return true;
        }

        /// <summary>
        /// Handles the section buttons. The clicked button's Content picks the section, that button
        /// gets the dark brush and the others the light one, the section being left is saved, and
        /// only then is the new section loaded.
        /// </summary>
        private void NavButton_Click_1(object sender, EventArgs e)
        {
            try
            {
                // This local page hides the page property inside the method, so the assignments
                // below set only the section number text; the page title is updated later by
                // alllist.
                var page = ((DevExpress.Xpf.Navigation.NavButton)sender).Content;
                if (page.Equals("Caisse"))
                {
                    Caissenav.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#1F4788");
                    Général.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Cloture.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Fidelité.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    page = "0";
                }
                else if (page.Equals("Général"))
                {
                    Général.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#1F4788");
                    Caissenav.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Cloture.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Fidelité.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    page = "1";
                }
                else if (page.Equals("Impression"))
                {
                    Impression.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#1F4788");
                    Caissenav.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Général.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Fidelité.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Cloture.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    page = "2";
                }
                else if (page.Equals("Cloture"))
                {
                    Cloture.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#1F4788");
                    Caissenav.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Général.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Fidelité.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    page = "3";
                }
                else if (page.Equals("Balance"))
                {
                    Balance.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#1F4788");
                    Caissenav.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Général.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Fidelité.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Cloture.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    page = "4";
                }
                else if (page.Equals("Fidelité"))
                {
                    Fidelité.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#1F4788");
                    Caissenav.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Général.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    Cloture.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#89C4F4");
                    page = "5";
                }
                // Content that matches no label reaches Convert.ToInt64 unchanged; non-numeric
                // text throws here, before anything is saved, and the catch shows the message.
                var pg = (int)Convert.ToInt64(page);
                // valider still sees the old pagination and page, so the edits are stored under
                // the section being left.
                valider(null, null);
                // A failed save keeps the current section loaded and clears err for the next
                // click.
                if (err)
                {
                    err = false;
                    return;
                }

                pagination = pg;
                // vis is Visible only for page 1 and Hidden for every other section chosen here.
                if (pagination == 1)
                {
                    vis = Visibility.Visible;
                    OnPropertyChanged("vis");
                }
                else
                {
                    vis = Visibility.Hidden;
                    OnPropertyChanged("vis");
                }
                // Reloading also sets the page title and the visibility of each list for the new
                // section.
                alllist(pg);
            }
            catch (Exception exp)
            {
                DXMessageBox.Show(exp.Message);
            }
        }
    }
}
