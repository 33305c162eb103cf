/*
 * Lists, adds, edits and deletes the attachment rows (piecejointe) linked to one document of a
 * given type, and keeps an edit form and an image editor control in step with the selected row.
 * OnParameterChanged receives the type, document, client and supplier ids, loads the matching rows
 * into Detdocuments and puts the form into add mode. Setting MyCurrentItem copies a row into the
 * edit fields and the image editor, or clears them when set to null. Savedocument and
 * Deletedocument write through short-lived contexts and then reload the list through
 * remplir_griddet from the cached, untracked mycontext. GetEditimage must register the image
 * editor before a row with a urlpiece is selected or a save is run, because both read it.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.ViewModels
{
    public class piecejointeViewModel : ViewModelBase
    {

        /// <summary>
        /// Context shared by the listing queries only; writes open their own departmentContext, and
        /// Refresch swaps this one for a new instance.
        /// </summary>
        departmentContext _context;
        protected IDocumentManagerService DocumentManagerService => GetService<IDocumentManagerService>();
        protected departmentContext mycontext
        {
            // Created on first read, so the constructor's first query already has a context.
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged(nameof(mycontext)); }
        }

        /// <summary>
        /// Starts true; the setter raises a change notice only when the value actually differs.
        /// </summary>
        bool _isBusy = true;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        ObservableCollection<piecejointe> _Listepiecejointes = new ObservableCollection<piecejointe>();




        public virtual List<string> Listprint { get; set; }
        /// <summary>
        /// Runs before any parameter arrives, so remplir_griddet uses the default ids (type 0,
        /// document 0) and takes its plain match branch.
        /// </summary>
        public piecejointeViewModel()
        {

            try
            {

                remplir_griddet();

                TileEdit = "piecejointes";
                RaisePropertyChanged(nameof(TileEdit));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Image editor control handed in by GetEditimage; MyCurrentItem fills it and Savedocument
        /// reads its ImagePath.
        /// </summary>
        MyImageEdit Myeditimage;


        [Command]
        public void GetEditimage(object obj)
        {
            try
            {

                if (obj != null)
                {
                    // Only the first control is kept; if obj is not a MyImageEdit, the cast stores
                    // null and a later call can still set it.
                    if (Myeditimage == null)
                    {
                        Myeditimage = obj as MyImageEdit;
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null)
                {
                    if (parameter is Dictionary<string, object>)
                    {
                        // clientid
                        //fournisseurid
                        // documentid
                        // typeid
                          

                        foreach (var item in (parameter as Dictionary<string, object>))
                        {
                            // Each value is unboxed to its exact type: typeid must be a boxed int,
                            // and the three ids boxed longs (clientid may be null: a stock note
                            // without client). Any other boxed type throws
                            // InvalidCastException, which the catch below rethrows. A missing key
                            // leaves that property at its previous value.
                            if (item.Key == "typeid")
                            {
                                Mytypeid = (int)item.Value;
                            }
                            if (item.Key == "documentid")
                            {
                                Mydocumentid = (long)item.Value;
                            }
                            if (item.Key == "clientid")
                            {
                                Myclientid = (long?)item.Value;
                            }
                            if (item.Key == "fournisseurid")
                            {
                                Myfournisseurid = (long)item.Value;
                            }
                        }

                        // Same filter as remplir_griddet. Type 3 also takes type-500 rows of the
                        // same document; type 20 takes its own rows plus type-500 rows whose
                        // reglementid is the document id, because && binds tighter than ||.
                        // Example: type 20, document 7 yields rows (20, documentid 7) and (500,
                        // reglementid 7).
                        if (Mytypeid == 3)
                        {
                            _detdocuments = new ObservableCollection<piecejointe>(mycontext.piecejointes.AsNoTracking().Where(x => (x.typeid == Mytypeid || x.typeid==500) && x.documentid == Mydocumentid));
                        }
                        else if (Mytypeid == 20)
                        {
                            _detdocuments = new ObservableCollection<piecejointe>(mycontext.piecejointes.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid || x.typeid == 500 && x.reglementid==Mydocumentid));
                        }
                        else
                        {
                            _detdocuments = new ObservableCollection<piecejointe>(mycontext.piecejointes.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid));
                        }
                      
                        // The backing field was written directly, so the grid is told here.
                        RaisePropertyChanged(nameof(Detdocuments));
                        // Clears the form into add mode for the newly loaded document.
                        Newdocument(null);
                    }

                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// These ids filter the queries and are copied into each new row on save.
        /// </summary>
        public int Mytypeid { get; set; }
        public long? Myclientid { get; set; }
        public long? Myfournisseurid { get; set; }

        public long Mydocumentid { get; set; }



        public virtual piecejointe Selectedpiecejointe { get; set; }


        public virtual string TileEdit { get; set; }
        public virtual string Mylibelle { get; set; }

        public virtual string Mydesciption { get; set; }

        public virtual byte[] Myimage { get; set; }
        public virtual string Myurl { get; set; }




        public object AvatarUri { get; set; }
        /// <summary>
        /// True makes Savedocument insert a new row; false makes it update Selectedpiecejointe.
        /// </summary>
        public virtual bool ISADD { get; set; }

        piecejointe myCurrentItem;
        public piecejointe MyCurrentItem
        {
            get => myCurrentItem;
            set
            {
                // The reset runs before the equality check, so setting null clears the form even
                // when the current item is already null; Newdocument relies on this to reset
                // repeatedly.
                if (value == null)
                {
                    ISADD = true;
                    Selectedpiecejointe = new piecejointe();
                    this.RaisePropertyChanged(x => x.Selectedpiecejointe);
                    TileEdit = "Document: Nouveau";

                    Mylibelle = "";
                    Mydesciption = "";
                    Myimage = null;

                    if (Myeditimage != null)
                    {
                        Myeditimage.Source = null;
                    }
                   
                    Myurl = "";

                }

                // Reselecting the same row does nothing further.
                if (myCurrentItem == value) return;
                myCurrentItem = value;

                this.RaisePropertyChanged(x => x.MyCurrentItem);

                if (myCurrentItem != null)
                {

                    // The edit fields are copies; the row itself changes only when Savedocument
                    // writes them back.
                    Selectedpiecejointe = myCurrentItem;

                    Mylibelle = myCurrentItem.libelle;
                    Mydesciption = myCurrentItem.description;
                    Myimage = myCurrentItem.image;
                    ISADD = false;
                    if (!string.IsNullOrEmpty(myCurrentItem.urlpiece))
                    {

                        // Needs Myeditimage to be set; the displayed image is loaded from
                        // mydbinit.starturlimage joined with the row's urlpiece, which must form
                        // an absolute Uri.
                        Myeditimage.ImagePath = myCurrentItem.urlpiece;

                        AvatarUri = mydbinit.starturlimage + myCurrentItem.urlpiece;
                        if (AvatarUri != null)
                        {
                            if (!string.IsNullOrEmpty(AvatarUri.ToString()))
                            {
                                Myeditimage.Source = new BitmapImage(new Uri(AvatarUri.ToString()));
                            }
                        }

                    }

                    // Rows without a urlpiece keep whatever image the editor last showed, since
                    // only the null branch clears it.
                    TileEdit = "Détails document ";
                }



            }
        }


        System.Drawing.Image GetImage(string path)
        {
            System.Drawing.Image img = null;
            // Returns null for a path that does not exist rather than throwing.
            if (System.IO.File.Exists(path))
            {
                img = System.Drawing.Image.FromFile(path);
            }
            else
            {
                img = null;
            }

            return img;
        }

        [Command]
        public void Newdocument(object obj)
        {
            try
            {
                // Goes through the setter's null branch, which sets ISADD and blanks the fields;
                // the extra notice refreshes bindings even when the value was already null.
                MyCurrentItem = null;
                ISADD = true;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
            }
            catch (Exception ex)
            {
            }
        }

        [Command]
        public void Deletedocument(object obj)
        {


            try
            {
                // With no selection, no confirmation is shown.
                if (myCurrentItem == null)
                {
                    return;
                }

                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                using (departmentContext dbcontex = new departmentContext())
                {

                   
                    // Loads the row again by key in a fresh context because listed rows are
                    // untracked; if it is already gone, nothing is removed but the list is still
                    // reloaded.
                    var objdelete = dbcontex.piecejointes.Where(x => x.piecejointeid == myCurrentItem.piecejointeid).FirstOrDefault();

                    if (objdelete != null)
                    {
                        dbcontex.piecejointes.Remove(objdelete);
                        dbcontex.SaveChanges();
                    }


                }
                remplir_griddet();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
        [Command]
        public void Savedocument(object obj)
        {

            try
            {

                // A label is required, and an image is required either as bytes in Myimage or as a
                // path on the editor.
                if (Selectedpiecejointe == null || string.IsNullOrEmpty(Mylibelle))
                {
                    DXMessageBox.Show("Libelle Vide");
                    return;
                }
                // Reading the editor before it is registered throws, and the catch below shows
                // that message.
                var image = Myeditimage.ImagePath;
                if (Myimage == null && string.IsNullOrEmpty(image))
                {
                    DXMessageBox.Show("Image null");
                    return;
                }

                using (departmentContext db = new departmentContext())
                {

                    if (ISADD)
                    {
                        // Only ids, label, description and image bytes are stored on a new row.
                        db.piecejointes.Add(new piecejointe() { clientid = Myclientid, fournisseurid = Myfournisseurid, typeid = Mytypeid, libelle = Mylibelle, description = Mydesciption, image = Myimage, documentid = Mydocumentid });
                        db.SaveChanges();
                    }
                    else
                    {
                        // Selectedpiecejointe is the untracked row from the list, so the grid row
                        // shows the new values at once; Attach plus Modified then writes every
                        // column of it.
                        Selectedpiecejointe.libelle = Mylibelle;
                        Selectedpiecejointe.description = Mydesciption;
                        Selectedpiecejointe.image = Myimage;


                        db.piecejointes.Attach(Selectedpiecejointe);
                        db.Entry(Selectedpiecejointe).State = EntityState.Modified;
                        db.SaveChanges();
                    }
                }
                // Reload first, then return the form to add mode.
                remplir_griddet();
                Newdocument(null);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }


        [Command]
        public void Printdocument(object obj)
        {
            try
            {
                // With no row selected the call throws, and the empty catch drops it.
                mycalcul.PrintMyimage(Selectedpiecejointe.image, "etat_piecejointe");
            }
            catch (Exception ex)
            {
            }
        }

        ObservableCollection<piecejointe> _detdocuments;
        public ObservableCollection<piecejointe> Detdocuments
        {
            get
            {
                try
                {
                    return _detdocuments;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _detdocuments = value;
                this.RaisePropertyChanged(x => x.Detdocuments);
            }
        }





        SfDataGrid mygrid;
        [Command]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // A non-grid object stores null here.
                    mygrid = (obj as SfDataGrid);
                }


            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// Rebuilds Detdocuments from the cached context with AsNoTracking, so listed rows can
        /// later be attached by Savedocument in another context. On failure the previous list
        /// stays.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
                if (Mytypeid == 3)
                {
                    _detdocuments = new ObservableCollection<piecejointe>(mycontext.piecejointes.AsNoTracking().Where(x => (x.typeid == Mytypeid || x.typeid == 500) && x.documentid == Mydocumentid));
                }
                else if (Mytypeid == 20)
                {
                    _detdocuments = new ObservableCollection<piecejointe>(mycontext.piecejointes.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid || x.typeid == 500 && x.reglementid == Mydocumentid));
                }
                else
                {
                    _detdocuments = new ObservableCollection<piecejointe>(mycontext.piecejointes.AsNoTracking().Where(x => x.typeid == Mytypeid && x.documentid == Mydocumentid));
                }

                this.RaisePropertyChanged(x => x.Detdocuments);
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
                // Dropping the cached context makes the reload read from a new instance.
                mycontext = new departmentContext();
                remplir_griddet();
            }
            catch (Exception ex)
            {
            }
        }

        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // Marks the active document to be destroyed, then closes it through the DevExpress
                // document service.
                DocumentManagerService.ActiveDocument.DestroyOnClose = true;
                DocumentManagerService.ActiveDocument.Close(true);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Starts as an empty collection; the setter replaces it and notifies bindings.
        /// </summary>
        public ObservableCollection<piecejointe> Listepiecejointes
        {
            get
            {

                try
                {
                    return _Listepiecejointes;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Listepiecejointes = value;
                RaisePropertyChanged(nameof(Listepiecejointes));
            }
        }
    }
}
