/*
 * Edits the description of one line of a document, and for type codes 0 and 1 also its technical
 * description. The constructor takes the line's data, a type code, the document id and the line
 * id, fills the text boxes and uses the type code to decide whether lbdescriptiontechnique is
 * visible. Saving, from the add button or F5, runs validedescription: it picks the detail table
 * from the type code, loads the line by document id and line id in a fresh context, writes the
 * text back, saves and closes with DialogResult true. Cancel and Enter close with DialogResult
 * false and write nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using System.ComponentModel;
using DevExpress.Mvvm.Native;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour EditdescriptionView.xaml
    /// </summary>
    public partial class EditdescriptionView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs.
        /// </summary>
        departmentContext _context;
        protected departmentContext mycontext
        {
            // Creates the context on first read and returns that same instance on later reads;
            // validedescription does not use it and opens its own context for each save.
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();

                }

                return _context;

            }
            // Replacing the context notifies listeners under the property name mycontext.
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public int Mypromoid { get; set; }
        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed; with no subscribers the call
        /// does nothing.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Line data given to the constructor, read there to fill the window title and the text
        /// boxes.
        /// </summary>
        ViewModels.Detailvente Entity { get; set; }
        /// <summary>
        /// Type code for the kind of document; validedescription switches on it to choose the
        /// detail table, and values of 1 or less show and load the technical description.
        /// </summary>
        int Mytypeid { get; set; }
        /// <summary>
        /// Id of the document that owns the line; with Mydetid it locates the row to update.
        /// </summary>
        long Mydocumentid { get; set; }
        /// <summary>
        /// Id of the line itself; when it is 0 or less, saving writes nothing to the database but
        /// still closes the dialog with DialogResult true.
        /// </summary>
        long Mydetid { get; set; }
        /// <summary>
        /// All parameters after the entity default to 0, so a call with only the entity gets type 0
        /// and a line id of 0, which means nothing is saved.
        /// </summary>
        public EditdescriptionView(ViewModels.Detailvente _Entity, int _Mytypeid = 0,long _docid =0, long _detid = 0)
        {
            try
            {
                this.InitializeComponent();

                // An empty Detailvente replaces a null argument, so the reads of libelle,
                // description and descriptiontechnique below have an object to read from.
                this.Entity = _Entity ?? new ViewModels.Detailvente();
                Mytypeid = _Mytypeid;
                Mydocumentid = _docid;
                Mydetid = _detid;
                // The title names the line only when a positive line id was given; otherwise the
                // title set in XAML stays.
                if (Mydetid > 0)
                {
                    this.Title = "Infos Ligne   " + Entity.libelle;
                }
                // Example: type 3 collapses lbdescriptiontechnique, while type 0 or 1 leaves it
                // visible. The load just below uses the matching test, so the technical text is
                // filled exactly when it is shown.
                lbdescriptiontechnique.Visibility= Mytypeid > 1 ? Visibility.Collapsed : Visibility.Visible;
                this.txtdescription.Text = Entity.description;
                if (Mytypeid <= 1)
                {
                    this.txtdescriptiontechnique.Text = Entity.descriptiontechnique;
                }
            }

            catch (Exception ex)
            {

            }
        }
        long? Ancienprodid { get; set; }
        produit Ancienproduit { get; set; }
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                validedescription();
            }
            catch (Exception ex)
            {

                
            }
        }

        /// <summary>
        /// Writes the edited text back to the database and closes the dialog. Any exception,
        /// whether from the query, SaveChanges or closing, is caught here and shown in a message
        /// box, and the window then stays open without a DialogResult.
        /// </summary>
        void validedescription()
        {
            try
            {

                if(Mydetid>0)
                {
                    // Declared dynamic so that one variable can hold rows from the different
                    // detail tables; the description assignments are resolved at run time against
                    // whatever type each query returns.
                    dynamic currentdetail;
                    // A new context is opened for each save and disposed when the block ends, so
                    // nothing tracked here outlives the call.
                    using (var context = new departmentContext())
                    {
                        // Only the listed codes save anything. Any other code, such as 7 or 14,
                        // matches no case and falls through to the close with DialogResult true.
                        switch (Mytypeid)
                        {
                            case 0:

                                currentdetail = context.detcdeviss.Where(x => x.cdevisid == Mydocumentid && x.detcdevisid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    // Customer quotes and orders (0, 1) store the technical
                                    // description as well; supplier ones (12, 13) have no such
                                    // column, so their hidden box is not written.
                                    currentdetail.descriptiontechnique = txtdescriptiontechnique.Text;
                                    // Marking the row Modified makes SaveChanges write all of its
                                    // columns, not only the ones changed here.
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            // Type 1 looks lines up in detccs by ccommandeid and detccid and, like
                            // type 0, writes both description fields.
                            case 1:
                                currentdetail = context.detccs.Where(x => x.ccommandeid == Mydocumentid && x.detccid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    currentdetail.descriptiontechnique = txtdescriptiontechnique.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 2:
                                currentdetail = context.detcbls.Where(x => x.cblid == Mydocumentid && x.detcblid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 3:
                                currentdetail = context.detcfactures.Where(x => x.cfactureid == Mydocumentid && x.detcfactureid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 4:
                                currentdetail = context.detctickets.Where(x => x.cticketid == Mydocumentid && x.detcticketid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 5:
                                currentdetail = context.detcbrs.Where(x => x.cbrid == Mydocumentid && x.detcbrid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }
                                break;
                            case 6:
                                currentdetail = context.detcavoirs.Where(x => x.cavoirid == Mydocumentid && x.detcavoirid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            // The cases from 12 to 22 follow the same pattern on other detail
                            // tables, each keyed by its own document id and line id columns.
                            case 12:
                                currentdetail = context.detfdeviss.Where(x => x.fdevisid == Mydocumentid && x.detfdevisid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 13:
                                currentdetail = context.detfcs.Where(x => x.fcommandeid == Mydocumentid && x.detfcid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 15:
                                currentdetail = context.detfbls.Where(x => x.fblid == Mydocumentid && x.detfblid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 16:
                                currentdetail = context.detffactures.Where(x => x.ffactureid == Mydocumentid && x.detffactureid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 17:
                                currentdetail = context.detfbrs.Where(x => x.fbrid == Mydocumentid && x.detfbrid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }
                                break;
                            case 18:

                                currentdetail = context.detfavoirs.Where(x => x.favoirid == Mydocumentid && x.detfavoirid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                            case 22:
                                currentdetail = context.detcblts.Where(x => x.cbltid == Mydocumentid && x.detcbltid == Mydetid).FirstOrDefault();
                                if (currentdetail != null)
                                {
                                    currentdetail.description = txtdescription.Text;
                                    context.Entry(currentdetail).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    context.SaveChanges();
                                }

                                break;
                        }



                    }

                }
                

                // Reached after a successful save, or when there was nothing to save. Setting
                // DialogResult works only on a window opened with ShowDialog; otherwise WPF
                // throws, and the catch below shows that message.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // Shows only the exception message, so the user can edit and try again while the
                // dialog stays open.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes without touching the database; the caller sees DialogResult false.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Keyboard shortcuts: Tab moves focus, F5 saves and Enter cancels. Each handled key is
        /// marked Handled so that no other control also acts on it.
        /// </summary>
        void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    // Moves focus to the next element in tab order itself, instead of letting the
                    // focused control handle Tab.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);

                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                  

                    e.Handled = true;

                    // F5 uses the same save path as the add button, including its error message
                    // and close.
                    validedescription();

                }
                else if (e.Key == Key.Enter)
                {

                    e.Handled = true;

                    // Enter closes with DialogResult false and saves nothing, the same result as
                    // Cancel.
                    DialogResult = false;

                    this.Close();


                }

            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Puts the cursor in the description box as soon as the window loads, so typing goes there
        /// without a click.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtdescription.Focus();
               
            }
            catch (Exception ex)
            {

            }
        }


    }
}
