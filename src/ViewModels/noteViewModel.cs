/*
 * Lists, creates, edits and deletes the note records attached to one document, identified by a
 * type id and a document id passed in as a parameter dictionary. OnParameterChanged reads those
 * ids, loads the matching notes without change tracking into Listenotes and resets the form to a
 * blank new note. Selecting a row through MyCurrentItem copies its fields into Mylibelle,
 * Mydescription and Mydate for editing. Savenote and Deletenote each open a short-lived
 * departmentContext, write the change, reload the list and return to the blank state, while the
 * long-lived mycontext is used only for reading and is replaced by Refresch.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.XlsIO;
using DevExpress.Mvvm;
using Galvalia.Model;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using MimeKit;
using MailKit.Net.Smtp;
using DevExpress.Mvvm.UI;
using Galvalia.Common;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using Galvalia.Localization;
namespace Galvalia.ViewModels
{
    public class noteViewModel : ViewModelBase
    {

        Model.departmentContext _context;
        bool _isBusy = true;

        /// <summary>
        /// The service is resolved from the view's attached services on each access, so MyClose has
        /// an effect only when one is registered and a document is active.
        /// </summary>
        protected DevExpress.Mvvm.IDocumentManagerService DocumentManagerService { get { return this.GetService<DevExpress.Mvvm.IDocumentManagerService>(); } }
        protected Model.departmentContext mycontext { get { return _context ?? (_context = new Model.departmentContext()); } set { _context = value; this.RaisePropertyChanged(x => x.mycontext); } }
        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }

            set
            {
                // Assigning the current value raises no notification.
                if (value == this._isBusy)
                {
                    return;
                }

                this._isBusy = value;
                this.RaisePropertyChanged(x => x.IsBusy);
            }
        }

        public virtual List<string> Listprint { get; set; }

        ObservableCollection<note> _Listenotes = new ObservableCollection<note>();
        /// <summary>
        /// At construction Mytypeid and Mydocumentid are still 0, so this first load lists only
        /// notes whose typeid and documentid are both 0; the real list comes after
        /// OnParameterChanged.
        /// </summary>
        public noteViewModel()
        {
            try
            {
                remplir_griddet();
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            try
            {
                base.OnParameterChanged(parameter);
                if (parameter != null)
                {
                    // Only a Dictionary<string, object> is handled; any other parameter type is
                    // ignored and the list keeps its current contents.
                    if (parameter is Dictionary<string, object>)
                    {
                        foreach (var item in parameter as Dictionary<string, object>)
                        {
                            if (item.Key == "typeid")
                            {
                                // The unboxing casts need exact types: typeid must be a boxed int
                                // and documentid a boxed long, while clientid and fournisseurid
                                // may be long or null. A value of another type throws
                                // InvalidCastException, which is rethrown, and keys not listed
                                // here are skipped.
                                this.Mytypeid = (int)item.Value;
                            }
                            if (item.Key == "documentid")
                            {
                                this.Mydocumentid = (long)item.Value;
                            }
                            if ((item.Key == "clientid"))
                            {
                                this.Myclientid =(long?) item.Value;
                            }
                            if ((item.Key == "fournisseurid"))
                            {
                                this.Myfournisseurid = (long?)item.Value;
                            }
                        }
                        // The list is reloaded only after every key has been read, so the filter
                        // uses the new ids whatever order the dictionary lists them in.
                        _Listenotes = new ObservableCollection<note>(mycontext.notes.AsNoTracking().Where(x=>x.typeid==Mytypeid&&x.documentid==Mydocumentid));
                        this.RaisePropertyChanged(x => x.Listenotes);
                        this.Newnote(null);

                    }


                }
            }
            catch (Exception ex) { throw; }
            
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }
        public int Mytypeid { get; set; }
        public long? Myclientid { get; set; }
        public long? Myfournisseurid { get; set; }
        public long Mydocumentid { get; set; }
        public string Mylibelle { get; set; }
        public string Mydescription { get; set; }
        public DateTime Mydate { get; set; }

        note mySelectednote;
        public note Selectednote

        {
            get { return mySelectednote; }
            set
            {
                if (mySelectednote == value)
                    return;

                mySelectednote = value;
                this.RaisePropertyChanged(x => x.Selectednote);
            }
        }
        note myCurrentItem;
        public note MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                // A null value first puts the form into new-note mode with an empty note, blank
                // text and the current time; if the item was already null, the method then returns
                // without raising MyCurrentItem.
                if (value == null)
                {
                    this.ISNEW = true;
                    this.Selectednote = new note();
                    this.Mylibelle = "";
                    this.Mydescription = "";
                    Tilenote = "Nouveau Note";
                    Mydate = DateTime.Now;
                    this.RaisePropertyChanged(x => x.Mydate);
                    this.RaisePropertyChanged(x => x.Mylibelle);
                    this.RaisePropertyChanged(x => x.Mydescription);
                }

                if (myCurrentItem == value)
                    return;

                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
               
                 // Selectednote becomes the same instance as the selected row, and its values are
                 // copied into the form fields that the editors bind to.
                 if (myCurrentItem != null)
                {
                    try
                    {
                        this.ISNEW = false;
                        this.Selectednote = MyCurrentItem;
                        Mylibelle = MyCurrentItem.libelle;
                        Mydescription = myCurrentItem.description;
                        this.Tilenote = "Détail Note " + this.Mylibelle;
                        Mydate = MyCurrentItem.date;
                        this.RaisePropertyChanged(x => x.Mydate);
                        this.RaisePropertyChanged(x => x.Mylibelle);
                        this.RaisePropertyChanged(x => x.Mydescription);

                    }
                    catch (Exception ex)
                    {
                        
                    }
                    
                }

            }
        }
        public virtual string TileEdit { get; set; }
        public virtual string Tilenote { get; set; }
        public virtual bool ISNEW { get; set; }
        [Command]
        public void Newnote(object obj)
        {
            try {
                MyCurrentItem = null;
                ISNEW = true;
                // This is raised explicitly because the setter returns early when the item is
                // already null.
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex) { }
          
        }
        
        [Command]
        public void Deletenote(object obj)
        {
            try {
               
                if (myCurrentItem == null)
                    return;



                // Anything other than Yes leaves the note in place.
                if (DXMessageBox.Show(ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

               
               // A separate, disposed context looks the note up again by noteid, because the list
               // rows were loaded without tracking.
               using(Model.departmentContext mycontext1 =new  Model.departmentContext ())
                {
                    var mydelete = mycontext1.notes.Where(x=>x.noteid==myCurrentItem.noteid).FirstOrDefault();

                    // If the row no longer exists, nothing is removed, but the list is still
                    // reloaded and the form reset.
                    if (mydelete!= null)
                    {
                        mycontext1.notes.Remove(mydelete);
                        mycontext1.SaveChanges();
                    }

                }
               

                remplir_griddet();
                MyCurrentItem = null;

            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        [Command]
        public void Savenote(object obj)
        {
            try {
                // Saving needs a selected note and a non-empty libelle; otherwise it returns
                // without any message.
                if (Selectednote == null || String.IsNullOrEmpty(Mylibelle) || Mydate == null)
                    return;

                using (Model.departmentContext mycontext1 = new Model.departmentContext())
                {
                    if (ISNEW)
                    {
                        
                        // A new note takes the client, supplier, type and document ids from the
                        // parameters, so it appears in this same filtered list after the reload.
                        mycontext1.notes.Add(new note() { clientid=Myclientid, fournisseurid=Myfournisseurid, typeid=Mytypeid, libelle = this.Mylibelle, description = this.Mydescription, date = this.Mydate, documentid=Mydocumentid});
                        mycontext1.SaveChanges();
                    }
                    else
                    {
                        
                            Selectednote.libelle = this.Mylibelle;
                            Selectednote.description = this.Mydescription;
                            Selectednote.date = this.Mydate;

                            // The edited instance came from an untracked query, so it is attached
                            // to the fresh context and marked Modified, which makes the update
                            // write all of its columns.
                            mycontext1.notes.Attach(Selectednote);
                            mycontext1.Entry(Selectednote).State = EntityState.Modified;
                            mycontext1.SaveChanges();

                        
                    }
                }
                 // The reload and reset happen only when the save did not throw; on error the
                 // message is shown and the form keeps the user's input.
                 remplir_griddet();
                this.Newnote(null);
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }
           
        }

        


        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygrid = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;

                }
            }
            catch (Exception ex)
            {
            }
        }
        private Syncfusion.UI.Xaml.Grid.SfDataGrid mygrid;
        private void remplir_griddet()
        {
            try
            {

                // For example, with typeid 3 and documentid 42 only notes matching both values are
                // listed; each reload creates new detached objects, so the previous selection no
                // longer matches by reference.
                _Listenotes = new ObservableCollection<note>(mycontext.notes.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid));
                this.RaisePropertyChanged(x => x.Listenotes);

            }
            catch (Exception ex)
            {
            }
        }
       
       
        [Command]
        public void Refresch()
        {
            try
            {
                // Replacing the context drops anything it had cached, and its setter raises a
                // notification before the list is reloaded.
                mycontext = new Model.departmentContext();
                remplir_griddet();

            }
            catch (Exception ex) {   }
        }

        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // DestroyOnClose is set before closing so that the document is destroyed rather
                // than kept, and the true argument forces the close.
                DocumentManagerService.ActiveDocument.DestroyOnClose = true;
                DocumentManagerService.ActiveDocument.Close(true);
            }
            catch (Exception ex) { }
        }
        public ObservableCollection<note> Listenotes { get { 
                try {
                    return _Listenotes;
                }
                catch (Exception ex) {  }
                return null;
            }
            set
            {
                this._Listenotes = value;
                this.RaisePropertyChanged(x => x.Listenotes);
            }
        }

       
    }

}
