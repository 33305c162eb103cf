using System.Windows;
using System.Windows.Input;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Editors;
using System;

namespace Galvalia.Views;

public partial class infosclient : Window
{
    /// <summary>
    /// Selects the document table that btadd_Click updates: 0 cdeviss, 1 ccommandes, 2 cbls, 22
    /// cblts, 3 cfactures, 4 ctickets. Any other value saves nothing.
    /// </summary>
    private int Mytypeid { get; set; }
    /// <summary>
    /// Primary key of the row to update, matched against the id column of the table that Mytypeid
    /// selects.
    /// </summary>
    private long Mydocumentid { get; set; }
    private object MyDataContext;
    private Detailvente rr;
    bool isadd = true;
    public infosclient(object Entity,int _Mytypeid,long _Mydocumentid)
    {
        try
        {
            InitializeComponent();
            MyDataContext = Entity;
            Mytypeid = _Mytypeid;
            Mydocumentid = _Mydocumentid;

            // Entity is read late-bound and must expose an Entity member that carries these five
            // client fields. If any lookup fails, the empty catch stops filling at that field, the
            // remaining boxes stay blank, and no error is shown.
            txtraison.EditValue = ((dynamic)Entity).Entity.raison;
            txtadresse.EditValue = ((dynamic)Entity).Entity.adresseclient;
            txtmf.EditValue = ((dynamic)Entity).Entity.mfclient;
            txttel.EditValue = ((dynamic)Entity).Entity.telclient;
            txtemail.EditValue = ((dynamic)Entity).Entity.emailclient;
           
        }
        catch (System.Exception)
        {
        }
    }
    /// <summary>
    /// Closes without saving, the same as btn_Cancel_Click.
    /// </summary>
    private void btclose_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Close();
        }
        catch (System.Exception)
        {
        }
    }

    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter behaves like Tab, moving focus to the next element in tab order so the user
            // can step through the fields from the keyboard.
            if (e.Key == Key.Enter)
            {
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                // The focused element may not be a UIElement. In that case the cast yields null
                // and focus stays where it is, but the Enter key is still consumed.
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                }
                // Marking the key handled keeps the Enter press from being processed any further
                // after focus has moved.
                e.Handled = true;
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Writes the five text boxes back onto the stored client fields of one document row. A fresh
    /// context is opened per click. The row is fetched by id, changed, and saved in that context.
    /// If no row matches, nothing is written, but the window still closes.
    /// </summary>
    private void btadd_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            dynamic item;
            using (var db = new departmentContext())
            {
                switch (Mytypeid)
                {
                    case 3:
                        item = db.cfactures.Where(x => x.cfactureid == Mydocumentid).FirstOrDefault();
                        if (item != null)
                        {
                            item.raison = txtraison.Text;
                            item.mfclient = txtmf.Text; 
                            item.adresseclient = txtadresse.Text;
                            item.telclient = txttel.Text;
                            item.emailclient = txtemail.Text;
                            // The row is already tracked by this context. Forcing the state to
                            // Modified marks every property as changed, so SaveChanges writes all
                            // columns of the row, not only the five edited ones.
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                        break;
                    case 2:
                        item = db.cbls.Where(x => x.cblid == Mydocumentid).FirstOrDefault();
                        if (item != null)
                        {
                            item.raison = txtraison.Text;
                            item.mfclient = txtmf.Text;
                            item.adresseclient = txtadresse.Text;
                            item.telclient = txttel.Text;
                            item.emailclient = txtemail.Text;
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                        break;
                    case 22:
                        item = db.cblts.Where(x => x.cbltid == Mydocumentid).FirstOrDefault();
                        if (item != null)
                        {
                            item.raison = txtraison.Text;
                            item.mfclient = txtmf.Text;
                            item.adresseclient = txtadresse.Text;
                            item.telclient = txttel.Text;
                            item.emailclient = txtemail.Text;
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                        break;
                    case 1:
                        item = db.ccommandes.Where(x => x.ccommandeid == Mydocumentid).FirstOrDefault();
                        if (item != null)
                        {
                            item.raison = txtraison.Text;
                            item.mfclient = txtmf.Text;
                            item.adresseclient = txtadresse.Text;
                            item.telclient = txttel.Text;
                            item.emailclient = txtemail.Text;
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                        break;

                    case 0:
                        item = db.cdeviss.Where(x => x.cdevisid == Mydocumentid).FirstOrDefault();
                        if (item != null)
                        {
                            item.raison = txtraison.Text;
                            item.mfclient = txtmf.Text;
                            item.adresseclient = txtadresse.Text;
                            item.telclient = txttel.Text;
                            item.emailclient = txtemail.Text;
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                        break;

                    case 4:
                        item = db.ctickets.Where(x => x.cticketid == Mydocumentid).FirstOrDefault();
                        if (item != null)
                        {
                            item.raison = txtraison.Text;
                            item.mfclient = txtmf.Text;
                            item.adresseclient = txtadresse.Text;
                            item.telclient = txttel.Text;
                            item.emailclient = txtemail.Text;
                            db.Entry(item).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                        break;
                    // An unrecognised type id falls through without touching the database, and the
                    // window then closes as if the save had succeeded.
                    default:
                        break;
                }

            }
            // This line is reached only when no exception was thrown. A failed query or save
            // therefore leaves the window open with the entered values intact.
            Close();
        }
        catch (System.Exception ex)
        {
            // Only the exception message is shown. The user can correct the values and press the
            // button again.
            DXMessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Discards any edits, because nothing is written to the database before btadd_Click runs.
    /// </summary>
    private void btn_Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Puts the caret in the first field once the window is shown, so typing and the
        // Enter-to-next navigation start from the top.
        txtraison.Focus();
    }
}
