/*
 * Hosts a form for creating or editing one userdroit record and the per-type rights attached to
 * it. The constructor loads the entity's fields into bindable properties, whose setters write each
 * change straight back into the entity and flag it as changed. Rights are split into two lists by
 * module and shown in two grids; a validated cell edit in either grid is saved at once through
 * savedroit as a userdroitdet row. The save button inserts or updates the header record with a
 * fresh database context. The cancel button closes the host window or removes the view from the
 * menu, then refreshes the parent collection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Collections.Generic;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Windows.Threading;
using System.Linq;
using Galvalia.ViewModels;
using DevExpress.Xpf.Core;
using Galvalia.Model;

namespace Galvalia.Views.users
{
    /// <summary>
    /// Logique d'interaction pour userdroitView.xaml
    /// </summary>
    public partial class userdroitView : UserControl, INotifyPropertyChanged
    {
        private departmentContext _context;

        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings only when a handler is attached; the view is its own DataContext, so
        /// every name passed here must match a bound property.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }

        }
        /// <summary>
        /// Backing field for IsNew, which marks a record that has not yet been inserted.
        /// </summary>
        private bool _IsNew;
        public bool IsNew
        {
            get { return _IsNew; }
            set
            {
                if (_IsNew != value)
                {
                    _IsNew = value;
                    RaisePropertyChanged("IsNew");
                }
                // Runs on every set, even when IsNew did not change, so Isedit always stays the
                // inverse of IsNew.
                Isedit = !value;
            }
        }
        private bool _Isedit;
        public bool Isedit
        {
            get { return _Isedit; }
            set
            {
                if (_Isedit != value)
                {
                    _Isedit = value;
                }
                // Raised on every set, even when the value is unchanged.
                RaisePropertyChanged("Isedit");
            }
        }
        /// <summary>
        /// Document key passed to RemoveByid when the view is closed outside a Window.
        /// </summary>
        public string Mydocid { get; set; }
        private userdroitCollectionViewModel Parentcollection { get; set; }

        /// <summary>
        /// The record being edited; every My* setter writes into it.
        /// </summary>
        private userdroit Entity { get; set; }
        /// <summary>
        /// A null entity means create mode: a blank userdroit is made and the rights lists stay
        /// empty until the first save.
        /// </summary>
        public userdroitView(userdroit _entity = null, string _docid = "userdroitView", userdroitCollectionViewModel _parentcollection = null)
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                Mydocid = _docid;
                Parentcollection = _parentcollection;
                if (_entity == null)
                {
                    IsNew = true;
                    Entity = new userdroit();
                }
                else
                {
                    IsNew = false;
                    Entity = _entity;
                }
                // initdata must run before remplir_det is read by the grids, and after Entity is
                // assigned, because its setters write back into Entity.
                initdata();
                remplir_det();

                // The label can be edited only when the view was opened from a collection, and the
                // close button is shown only then.
                txtlibelle.IsEnabled = Parentcollection != null;
                btclose.Visibility = Parentcollection == null ? Visibility.Hidden : Visibility.Visible;
                // initdata's int and bool setters always set IsEntitychanged to true, so the flag
                // is reset here. An existing record starts unchanged; a new one starts changed so
                // it can be saved.
                IsEntitychanged = IsNew;

            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Both lists are reset first so the grids never show another record's rights. A new record
        /// returns with empty lists, since it has no stored id to look up. Otherwise rows with
        /// moduleid 2 go to Listedet2s and all others to Listedets. For example, rows with moduleid
        /// 1, 2 and 3 put 1 and 3 in the first list and 2 in the second.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                Listedets = new List<typedroit>();
                Listedet2s = new List<typedroit>();

                if (IsNew)
                    return;

                var lst = mydbinit.chargerdroitbyid(Entity);
                Listedets = lst.Where(x => x.moduleid != 2).ToList();
                Listedet2s = lst.Where(x => x.moduleid == 2).ToList();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Raises a change only when a different list instance is assigned, so replacing the list
        /// refreshes the grid but editing items in place does not.
        /// </summary>
        public List<typedroit> Listedets
        {
            get
            {
                return _Listedets;
            }
            set
            {
                if (_Listedets != value)
                {
                    _Listedets = value;
                    RaisePropertyChanged("Listedets");
                }
            }
        }

        public List<typedroit> Listedet2s
        {
            get
            {
                return _Listedet2s;
            }
            set
            {
                if (_Listedet2s != value)
                {
                    _Listedet2s = value;
                    RaisePropertyChanged("Listedet2s");
                }
            }
        }
        private List<typedroit> _Listedets;
        private List<typedroit> _Listedet2s;
        /// <summary>
        /// Copies the entity's fields into the bound properties so the form shows the current
        /// values; any exception leaves the remaining fields at their defaults.
        /// </summary>
        private void initdata()
        {
            try
            {
                Mylibelle = Entity.libelle;
                Mydescription = Entity.description;
                Mynotbackoffice = Entity.notbackoffice;
                Mynotcaisse = Entity.notcaisse;
                Mymodeblid = Entity.modeblid;
                Mymodecommandeid = Entity.modecommandeid;
                Mymodedevisid = Entity.modedevisid;
                Mymodefactureid = Entity.modefactureid;
                Mymodereglementid = Entity.modereglementid;
                Myreculventeid = Entity.reculventeid;
                Myreculachatid = Entity.reculachatid;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Tracks unsaved edits; set by every field setter and cleared after a successful save.
        /// </summary>
        private bool _IsEntitychanged;
        public bool IsEntitychanged
        {
            get { return _IsEntitychanged; }
            set
            {
                if (_IsEntitychanged != value)
                {
                    _IsEntitychanged = value;
                    RaisePropertyChanged("IsEntitychanged");
                }
            }
        }

        /// <summary>
        /// String setters act only on a real change, so setting the same text neither writes to
        /// Entity nor marks the record changed.
        /// </summary>
        private string _Mydescription;
        public string Mydescription
        {
            get { return _Mydescription; }
            set
            {
                if (_Mydescription != value)
                {
                    _Mydescription = value;
                    RaisePropertyChanged("Mydescription");
                    // Writing through at once keeps Entity in step with the form, so the create
                    // path can add Entity itself without copying fields.
                    Entity.description = Mydescription;
                    IsEntitychanged = true;
                }
            }
        }
        private string _Mylibelle;
        public string Mylibelle
        {
            get { return _Mylibelle; }
            set
            {
                if (_Mylibelle != value)
                {
                    _Mylibelle = value;
                    RaisePropertyChanged("Mylibelle");
                    Entity.libelle = Mylibelle;
                    IsEntitychanged = true;
                }
            }
        }
        /// <summary>
        /// Unlike the string properties, this and the following int and bool setters notify, write
        /// to Entity and set IsEntitychanged on every assignment, even with an equal value.
        /// </summary>
        private int _Myreculventeid;
        public int Myreculventeid
        {
            get { return _Myreculventeid; }
            set
            {
                if (_Myreculventeid != value)
                {
                    _Myreculventeid = value;
                }
                RaisePropertyChanged("Myreculventeid");
                Entity.reculventeid = Myreculventeid;
                IsEntitychanged = true;
            }
        }
        private int _Myreculachatid;
        public int Myreculachatid
        {
            get { return _Myreculachatid; }
            set
            {
                if (_Myreculachatid != value)
                {
                    _Myreculachatid = value;
                }
                RaisePropertyChanged("Myreculachatid");
                Entity.reculachatid = Myreculachatid;
                IsEntitychanged = true;
            }
        }
        private int _Mymodecommandeid;
        public int Mymodecommandeid
        {
            get { return _Mymodecommandeid; }
            set
            {
                if (_Mymodecommandeid != value)
                {
                    _Mymodecommandeid = value;
                }
                RaisePropertyChanged("Mymodecommandeid");
                Entity.modecommandeid = Mymodecommandeid;
                IsEntitychanged = true;
            }
        }

        private int _Mymodedevisid;
        public int Mymodedevisid
        {
            get { return _Mymodedevisid; }
            set
            {
                if (_Mymodedevisid != value)
                {
                    _Mymodedevisid = value;
                }
                RaisePropertyChanged("Mymodedevisid");
                Entity.modedevisid = Mymodedevisid;
                IsEntitychanged = true;
            }
        }

        private int _Mymodefactureid;
        public int Mymodefactureid
        {
            get { return _Mymodefactureid; }
            set
            {
                if (_Mymodefactureid != value)
                {
                    _Mymodefactureid = value;
                }
                RaisePropertyChanged("Mymodefactureid");
                Entity.modefactureid = Mymodefactureid;
                IsEntitychanged = true;
            }
        }

        private int _Mymodeblid;
        public int Mymodeblid
        {
            get { return _Mymodeblid; }
            set
            {
                if (_Mymodeblid != value)
                {
                    _Mymodeblid = value;
                }
                RaisePropertyChanged("Mymodeblid");
                Entity.modeblid = Mymodeblid;

                IsEntitychanged = true;
            }
        }
        private int _Mymodereglementid;
        public int Mymodereglementid
        {
            get { return _Mymodereglementid; }
            set
            {
                if (_Mymodereglementid != value)
                {
                    _Mymodereglementid = value;
                }
                RaisePropertyChanged("Mymodereglementid");
                Entity.modereglementid = Mymodereglementid;

                IsEntitychanged = true;
            }
        }
        private bool _Mynotbackoffice;
        public bool Mynotbackoffice
        {
            get { return _Mynotbackoffice; }
            set
            {
                if (_Mynotbackoffice != value)
                {
                    _Mynotbackoffice = value;
                }
                RaisePropertyChanged("Mynotbackoffice");
                Entity.notbackoffice = Mynotbackoffice;
                IsEntitychanged = true;
            }
        }
        private bool _Mynotcaisse;
        public bool Mynotcaisse
        {
            get { return _Mynotcaisse; }
            set
            {
                if (_Mynotcaisse != value)
                {
                    _Mynotcaisse = value;
                }
                RaisePropertyChanged("Mynotcaisse");
                Entity.notcaisse = Mynotcaisse;
                IsEntitychanged = true;
            }
        }
        /// <summary>
        /// Create path: the label must be non-empty and unused, then Entity is inserted and the
        /// view switches to edit mode, with the rights lists loaded. Edit path: the stored row is
        /// reloaded and overwritten from the form. Any exception is shown in a message box.
        /// </summary>
        private void Enregistrerentet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new context is used for each save, so it does not depend on any state kept
                // from earlier loads.
                var db = new departmentContext();


                if (IsNew)
                {
                    if (string.IsNullOrEmpty(Mylibelle))
                    {
                        DXMessageBox.Show("Libelle Vide");
                        return;
                    }
                    // An exact match on libelle counts as a duplicate, so a label that differs
                    // only in case or spacing is not caught here.
                    var existe = db.userdroits.Where(x => x.libelle == Mylibelle).FirstOrDefault();
                    if (existe != null)
                    {
                        DXMessageBox.Show("Libelle Existe déja");
                        return;
                    }
                    db.userdroits.Add(Entity);
                    db.SaveChanges();
                    // Clearing IsNew also sets Isedit, and remplir_det now loads the rights for
                    // the inserted record.
                    IsNew = false;
                    remplir_det();

                }
                else
                {

                    // The record is reloaded by id so its tracked copy in this context is the one
                    // that gets updated.
                    var existe = db.userdroits.Where(x => x.userdroitid == Entity.userdroitid).FirstOrDefault();
                    if (existe != null)
                    {
                        // The duplicate check uses the editor's current text, excluding this
                        // record's own id; if another record has that label, the save stops
                        // without a message.
                        if (txtlibelle.EditValue == null) return;
                        existe.libelle = txtlibelle.EditValue.ToString();
                        var existant = db.userdroits.Where(x => x.libelle == existe.libelle && x.userdroitid != Entity.userdroitid).FirstOrDefault();
                        if (existant != null) return;
                        // The fields are then overwritten from the bound properties, so the label
                        // check above does not change what is stored.
                        existe.libelle = Mylibelle;
                        existe.description = Mydescription;
                        existe.modedevisid = Mymodedevisid;
                        existe.modecommandeid = Mymodecommandeid;
                        existe.modeblid = Mymodeblid;
                        existe.modefactureid = Mymodefactureid;
                        existe.modereglementid = Mymodereglementid;
                        existe.reculventeid = Myreculventeid;
                        existe.reculachatid = Myreculachatid;
                        existe.notbackoffice = Mynotbackoffice;
                        existe.notcaisse = Mynotcaisse;
                        db.userdroits.Update(existe);
                        db.SaveChanges();
                    }
                }

                // After a completed insert or update IsNew is false, so the changed flag is
                // cleared. The early returns skip this line and leave the flag as it was.
                IsEntitychanged = IsNew;


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        private void Window_Closed(object sender, EventArgs e)
        {
        }



        private void gridsave_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
        private void CellValueChanging(object sender, CellValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only users with userid 1 or below get past the first check. For others the handler
        /// returns without setting IsValid and without saving. Label cells are never validated or
        /// saved.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (mydbinit.CurrentUser.userid > 1) return;
                if (e.Column.FieldName== "libelle") return;
                bool cIsvalid = false;
                try
                {



                    // The grid row is the typedroit item itself, so setting bloque or badge here
                    // also changes the list item the grid shows.
                    var rr = (typedroit)e.Row;
                    if (e.Column.FieldName == "bloque")
                    {

                        if (e.CellValue != null)
                        {

                            // Validity depends on whether the cell text parses as a boolean. For
                            // example, a CellValue of true gives "True", which parses, so IsValid
                            // is true and e.Value is converted and stored on the row.
                            cIsvalid = bool.TryParse(e.CellValue.ToString(), out _);
                            e.IsValid = cIsvalid;
                            var newValue = Convert.ToBoolean(e.Value);
                            rr.bloque = newValue;
                        }
                        else e.IsValid = false;

                    }
                    else if (e.Column.FieldName == "badge")
                    {

                        if (e.CellValue != null)
                        {

                            cIsvalid = bool.TryParse(e.CellValue.ToString(), out _);
                            e.IsValid = cIsvalid;
                            var newValue = Convert.ToBoolean(e.Value);
                            rr.badge = newValue;
                        }
                        else e.IsValid = false;

                    }
                    // For columns other than bloque and badge, IsValid keeps its incoming value,
                    // so the row is saved unchanged when that value is true.
                    if (e.IsValid)
                        savedroit(rr);



                }
                catch (Exception)
                {
                    // An invalid cast or a save failure rethrown by savedroit lands here and marks
                    // the cell invalid.
                    cIsvalid = false;
                    e.IsValid = cIsvalid;
                }
            }
            catch (Exception )
            {
            }

        }

        /// <summary>
        /// Saves one right for the current record, keyed on the pair of userdroitid and
        /// typedroitid. If a detail row exists, it is updated; otherwise a new one is added. Entity
        /// must already have an id, which only holds after the first save. Errors are shown and
        /// then rethrown to the validation handler.
        /// </summary>
        private void savedroit(typedroit rr)
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {
                        var ex = db.userdroitdets.Where(x => x.userdroitid == Entity.userdroitid && x.typedroitid == rr.typedroitid).FirstOrDefault();
                        if (ex != null)
                        {
                            ex.bloque = rr.bloque;
                            ex.badge = rr.badge;
                            db.userdroitdets.Attach(ex);
                            // Marking the row Modified makes SaveChanges write all of its columns.
                            db.Entry(ex).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        }
                        else
                        {
                            db.userdroitdets.Add(new userdroitdet()
                            {
                                userdroitid = Entity.userdroitid,
                                typedroitid = rr.typedroitid,
                                bloque = rr.bloque,
                                badge = rr.badge
                            });
                        }
                        db.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);
                        throw;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
                var usercurrent = mydbinit.CurrentUser.userid;
            }
           
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Same checks and save as TableView_ValidateCell, for the second grid; both grids write to
        /// the same userdroitdets table through savedroit.
        /// </summary>
        private void TableViewcaisse_ValidateCell(object sender, GridCellValidationEventArgs e)
        {

            try
            {
                if (mydbinit.CurrentUser.userid > 1) return;
                if (e.Column.FieldName == "libelle") return;
                bool cIsvalid = false;
                try
                {



                    var rr = (typedroit)e.Row;
                    if (e.Column.FieldName == "bloque")
                    {

                        if (e.CellValue != null)
                        {

                            cIsvalid = bool.TryParse(e.CellValue.ToString(), out _);
                            e.IsValid = cIsvalid;
                            var newValue = Convert.ToBoolean(e.Value);
                            rr.bloque = newValue;
                        }
                        else e.IsValid = false;

                    }
                    else if (e.Column.FieldName == "badge")
                    {

                        if (e.CellValue != null)
                        {

                            cIsvalid = bool.TryParse(e.CellValue.ToString(), out _);
                            e.IsValid = cIsvalid;
                            var newValue = Convert.ToBoolean(e.Value);
                            rr.badge = newValue;
                        }
                        else e.IsValid = false;

                    }
                    if (e.IsValid)
                        savedroit(rr);



                }
                catch (Exception )
                {
                    cIsvalid = false;
                    e.IsValid = cIsvalid;
                }
            }
            catch (Exception)
            {
            }
        }

        private void TableViewcaisse_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            try
            {
                var usercurrent = mydbinit.CurrentUser.userid;
            }
           
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// When the view sits directly in a Window, that window is closed. Otherwise the view is
        /// removed from the menu by Mydocid. In both cases the parent collection, if any, is
        /// refreshed so it shows saved changes.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (Parent is Window)
                {

                    var w = Parent as Window;
                    w.Close();
                }
                else DevAVDbViewModel.DefaultMenu.RemoveByid(Mydocid);
                if (Parentcollection != null)
                    Parentcollection.Refresh();
            }
           
            catch (Exception )
            {
            }
        }

    }
}
