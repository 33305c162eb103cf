/*
 * Lets a user pick an image file through the editor, shows it, and records it as a product's
 * gallery image. LoadCore calls LoadImage, which opens a file dialog, copies the chosen file into
 * memory and builds a bitmap for the editor. It also stores the file's path in ImagePath, which is
 * later used for the extension and for the upload. When the data context's selected image counts
 * as new, the file is uploaded as WordPress media and a produitimage row is saved in a
 * transaction, after which the gallery is refreshed.
 */
using DevExpress.Xpf.Editors;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core.Native;
using System.Threading.Tasks;
using Galvalia.Model;

namespace Galvalia.Views
{
    public class MyImageEdit : ImageEdit, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The handler is checked for null so raising a notification with no subscribers does
            // nothing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public MyImageEdit()
        {
            // Exceptions from enabling the editor buttons are swallowed, so construction still
            // succeeds.
            try
            {
                SetShowEditorButtons(true);

            }
            catch (Exception)
            {

            }            
        }

        /// <summary>
        /// Registered without metadata, so the default is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.Register("ImagePath", typeof(string), typeof(MyImageEdit), null);

        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        protected override async void LoadCore()
        {
            // Loading goes ahead only when the editor already holds an image.
            if (Image == null)
                return;

            var img = await LoadImage();

            // A null result, from a cancelled dialog or a missing Entity, leaves the current image
            // in place.
            if (img != null)
            {
                EditStrategy.SetImage(img);
            }
        }

        public static readonly DependencyProperty ProduitProperty =
            DependencyProperty.Register("Produit", typeof(produit), typeof(MyImageEdit), null);

        public produit Produit
        {
            get { return (produit)GetValue(ProduitProperty); }
            set { SetValue(ProduitProperty, value); }
        }
        public static readonly DependencyProperty CurrentproduitimageProperty =
                DependencyProperty.Register("Currentproduitimage", typeof(produitimage), typeof(MyImageEdit), null);

        
        public produitimage Currentproduitimage
        {
            get { return (produitimage)GetValue(CurrentproduitimageProperty); }
            set { SetValue(CurrentproduitimageProperty, value); }
        }
        private async Task<ImageSource> LoadImage()
        {
            Microsoft.Win32.OpenFileDialog dlg = new()
            {
                Filter = EditorLocalizer.GetString(EditorStringId.FilterExportPNG)
            };
            if (dlg.ShowDialog() == true)
            {
                using Stream stream = dlg.OpenFile();
                // The data context is expected to be a produitimageView.
                var myvm = DataContext as produitimageView;
                // ImagePath is set only for file streams, and the upload below reads the path from
                // it.
                if (stream is FileStream)
                {
                    ImagePath = dlg.FileName;
                    // A fresh selection sends the code into the upload branch below whenever its
                    // id is zero.
                    myvm.Selectedprouitimage = new();
                    RaisePropertyChanged("Selectedprouitimage");                    
                }
                // The bytes are copied into memory because the dialog stream is disposed when this
                // block ends.
                var mystream = new MemoryStream(StreamExtension.GetDataFromStream(stream));
                BitmapImage myhelper = ImageHelper.CreateImageFromStream(mystream);


                if (myvm.Entity == null) { return null; }
                if (myvm.Selectedprouitimage == null || myvm.Selectedprouitimage.produitimageid == 0)
                {
                    try
                    {
                        var myextension = System.IO.Path.GetExtension(ImagePath);
                        // Positions start at 1, as row validation requires: an empty gallery gives
                        // position 1, otherwise one more than mycalcul.Count of the gallery.
                        var myposition = mycalcul.Count(myvm.productsgallery) + 1;

                        // For example, reference "AB12", a gallery count of 2 and extension ".png"
                        // give position 3 and the name "AB12-3.png".
                        string destinationpathname = myvm.Entity.reference + "-" + myposition + myextension;

                        // A new client is built for each upload and authenticates with the stored
                        // JWT token.
                        var WordPressClient = new WordPressPCL.WordPressClient(mydbinit.wordpressapi, "wp/v2/");

                        var fluximage = File.OpenRead(ImagePath);
                        WordPressClient.AuthMethod = WordPressPCL.Models.AuthMethod.JWT;
                        WordPressClient.SetJWToken(mydbinit.tokenwordpress);

                        // The media is created before the database transaction starts, so a
                        // rollback below does not remove the upload.
                        var media = await WordPressClient.Media.Create(fluximage, destinationpathname);




                        using departmentContext mydb = new();                            
                            try
                            {
                                myvm.Selectedprouitimage = new();

                                mydb.Database.BeginTransaction();
                                myvm.Selectedprouitimage.produitid = myvm.Entity.produitid;
                                myvm.Selectedprouitimage.position = myposition;
                                // The stored name has no extension. With the example above it is
                                // "AB12-3".
                                myvm.Selectedprouitimage.imagename = myvm.Entity.reference + "-" + myvm.Selectedprouitimage.position;
                                myvm.Selectedprouitimage.webid = media.Id;
                                myvm.Selectedprouitimage.urlimage = media.SourceUrl;

                                mydb.produitimages.Add(myvm.Selectedprouitimage);
                                mydb.SaveChanges();
                                mydb.Database.CommitTransaction();

                                // The gallery is reloaded after the commit, so the next position
                                // count includes this row.
                                myvm.remplirproductsgallery();
                            }
                            catch (Exception ex)
                            {
                                // Any failure while saving rolls back the transaction, and the
                                // message is shown to the user.
                                mydb.Database.RollbackTransaction();
                                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures from reading the extension, opening the file and
                        // uploading it.
                        MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // The bitmap is returned even when the upload or the save failed, so the editor
                // still shows it.
                return myhelper;

            }
            return null;
        }

        /// <summary>
        /// Saving from the editor does nothing.
        /// </summary>
        protected override void SaveCore()
        {
        }

        static BitmapEncoder GetEncoderByFilterIndex(int index)
        {
            // Filter index 2 maps to BMP, 3 to JPEG and 4 to GIF. Every other index, including 0
            // and 1, falls back to PNG.
            switch (index)
            {
                case 2:
                    return new BmpBitmapEncoder();
                case 3:
                    return new JpegBitmapEncoder();
                case 4:
                    return new GifBitmapEncoder();
                default:
                    return new PngBitmapEncoder();
            }
        }
    }
}
