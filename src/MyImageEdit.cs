/*
 * An ImageEdit subclass that loads its picture through a file dialog and records the file's
 * location in the ImagePath dependency property, plus a minimal ICommand that wraps an Action.
 * LoadCore passes the image returned by LoadImage to the editor's edit strategy.
 */
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Galvalia
{
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private Action _executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            _executeMethod = executeMethod;
        }

        /// <summary>
        /// The command is always enabled and ignores its parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _executeMethod.Invoke();
        }
    }
    public class MyImageEdit : DevExpress.Xpf.Editors.ImageEdit
    {
        public static readonly DependencyProperty ImagePathProperty = DependencyProperty.Register(nameof(ImagePath), typeof(string), typeof(MyImageEdit), null);
        public string ImagePath
        {
            get { return (string)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }
        protected override void LoadCore()
        {
            // The method returns without opening the dialog when Image is null. When the dialog is
            // cancelled, LoadImage returns null and the current image stays as it is.
            if (Image == null)
                return;

            ImageSource source = LoadImage();
            if (source != null)
                EditStrategy.SetImage(source);
        }
        ImageSource LoadImage()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = EditorLocalizer.GetString(EditorStringId.ImageEdit_OpenFileFilter);

            if (dialog.ShowDialog().GetValueOrDefault())
                using (Stream fileStream = dialog.OpenFile())
                {
                    // ImagePath is set only when the dialog gives back a FileStream, so any other
                    // stream type leaves the previous path in place.
                    if (fileStream is FileStream)
                        ImagePath = ((FileStream)fileStream).Name;

                    // The bytes are copied into a MemoryStream so the image no longer depends on
                    // the file stream, which the using block closes on return.
                    MemoryStream dataStream = new MemoryStream(fileStream.GetDataFromStream());

                    return ImageHelper.CreateImageFromStream(dataStream);
                }

            return null;
        }
    }
}
