// Stand-in for DevExpress WPF editors (not served by any registry here): check, image, search and date-range editors,
// shown with a WPF CheckBox, Image and TextBox (EditorTemplates.cs); no theming.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DevExpress.Xpf.Editors
{
    [System.Windows.Markup.ContentProperty("Content")]
    public partial class CheckEdit : BaseEdit
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool?), typeof(CheckEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((CheckEdit)d).OnIsCheckedChanged((bool?)e.NewValue)));
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register(nameof(IsThreeState), typeof(bool), typeof(CheckEdit), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(CheckEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register(nameof(ContentTemplate), typeof(DataTemplate), typeof(CheckEdit), new FrameworkPropertyMetadata(null));
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(nameof(Checked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckEdit));
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent(nameof(Unchecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckEdit));

        public CheckEdit() { SetCurrentValue(EditValueProperty, false); }

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public bool IsThreeState { get => (bool)GetValue(IsThreeStateProperty); set => SetValue(IsThreeStateProperty, value); }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        public event RoutedEventHandler Checked { add => AddHandler(CheckedEvent, value); remove => RemoveHandler(CheckedEvent, value); }
        public event RoutedEventHandler Unchecked { add => AddHandler(UncheckedEvent, value); remove => RemoveHandler(UncheckedEvent, value); }

        void OnIsCheckedChanged(bool? value)
        {
            if (!IsUpdatingEditValue) SetEditValueFromEditor(value);
            // A null state raises no event here, whereas the DevExpress CheckEdit raises its
            // Indeterminate event when the state becomes null.
            if (value != null) RaiseEvent(new RoutedEventArgs(value == true ? CheckedEvent : UncheckedEvent, this));
        }

        protected override void OnEditValueApplied(object oldValue, object newValue)
        {
            base.OnEditValueApplied(oldValue, newValue);
            bool? value = newValue == null ? (bool?)null : newValue is bool b ? b : (newValue is string s ? (bool.TryParse(s, out var p) ? p : (bool?)null) : Convert.ToBoolean(newValue));
            SetCurrentValue(IsCheckedProperty, value);
        }
    }

    /// <summary>How an image editor puts a picked image into its value.</summary>
    public class ImageEditStrategy
    {
        readonly ImageEdit editor;
        public ImageEditStrategy(ImageEdit editor) { this.editor = editor; }
        public void SetImage(ImageSource source) => editor.SetImageFromEditor(source);
    }

    public partial class ImageEdit : BaseEdit
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(ImageSource), typeof(ImageEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ImageEdit)d).OnSourceChanged((ImageSource)e.NewValue)));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register(nameof(Stretch), typeof(Stretch), typeof(ImageEdit), new FrameworkPropertyMetadata(Stretch.Uniform));
        public static readonly DependencyProperty ShowMenuProperty = DependencyProperty.Register(nameof(ShowMenu), typeof(bool), typeof(ImageEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty ShowEditorButtonsProperty = DependencyProperty.Register("ShowEditorButtons", typeof(bool), typeof(ImageEdit), new FrameworkPropertyMetadata(false));

        public ImageEdit()
        {
            Image = new Image { Stretch = Stretch.Uniform };
            EditStrategy = new ImageEditStrategy(this);
        }

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Stretch Stretch { get => (Stretch)GetValue(StretchProperty); set => SetValue(StretchProperty, value); }
        public bool ShowMenu { get => (bool)GetValue(ShowMenuProperty); set => SetValue(ShowMenuProperty, value); }

        /// <summary>The image element that shows Source.</summary>
        protected Image Image { get; private set; }
        protected ImageEditStrategy EditStrategy { get; private set; }

        protected void SetShowEditorButtons(bool value) => SetValue(ShowEditorButtonsProperty, value);

        /// <summary>Opens a picture (the editor's Load command).</summary>
        public void Load() => LoadCore();
        public void Clear() { if (!IsReadOnly) SetEditValueFromEditor(null); }

        protected virtual void LoadCore()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = EditorLocalizer.GetString(EditorStringId.ImageEdit_OpenFileFilter) };
            if (dialog.ShowDialog() != true) return;
            using (var stream = dialog.OpenFile())
                EditStrategy.SetImage(DevExpress.Xpf.Core.Native.ImageHelper.CreateImageFromStream(new MemoryStream(DevExpress.Xpf.Core.Native.StreamExtension.GetDataFromStream(stream))));
        }

        /// <summary>Saves the picture to a file (the editor's Save command).</summary>
        public void Save() => SaveCore();

        protected virtual void SaveCore()
        {
            if (!(Source is BitmapSource bitmap)) return;
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = EditorLocalizer.GetString(EditorStringId.ImageEdit_SaveFileFilter) };
            if (dialog.ShowDialog() != true) return;
            BitmapEncoder encoder = dialog.FilterIndex == 2 ? new JpegBitmapEncoder() : dialog.FilterIndex == 3 ? (BitmapEncoder)new BmpBitmapEncoder() : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = dialog.OpenFile()) encoder.Save(stream);
        }

        internal void SetImageFromEditor(ImageSource source)
        {
            if (IsReadOnly) return;
            // The value keeps the kind it is bound to: bytes stay bytes.
            if (EditValue is byte[] || EditValue == null) SetEditValueFromEditor(ImageToBytes(source) ?? (object)source);
            else SetEditValueFromEditor(source);
        }

        static byte[] ImageToBytes(ImageSource source)
        {
            if (!(source is BitmapSource bitmap)) return null;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var ms = new MemoryStream()) { encoder.Save(ms); return ms.ToArray(); }
        }

        void OnSourceChanged(ImageSource source)
        {
            Image.Source = source;
            if (!IsUpdatingEditValue) SetEditValueFromEditor(source);
        }

        protected override void OnEditValueApplied(object oldValue, object newValue)
        {
            base.OnEditValueApplied(oldValue, newValue);
            SetCurrentValue(SourceProperty, ToImageSource(newValue));
        }

        static ImageSource ToImageSource(object value)
        {
            switch (value)
            {
                case ImageSource source: return source;
                case byte[] bytes when bytes.Length > 0:
                    try { return DevExpress.Xpf.Core.Native.ImageHelper.CreateImageFromStream(new MemoryStream(bytes)); }
                    catch (Exception) { return null; }
                case string path when !string.IsNullOrEmpty(path):
                    try { return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute)); } catch (Exception) { return null; }
                default: return null;
            }
        }
    }

    public partial class SearchControl : Control
    {
        /// <summary>
        /// This only stores the search text and the null text. It builds no filter and raises no
        /// search events, unlike the DevExpress SearchControl, which turns its text into filter
        /// criteria for the control it is attached to.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(SearchControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(nameof(NullText), typeof(string), typeof(SearchControl), new FrameworkPropertyMetadata(null));
        public string SearchText { get => (string)GetValue(SearchTextProperty); set => SetValue(SearchTextProperty, value); }
        public string NullText { get => (string)GetValue(NullTextProperty); set => SetValue(NullTextProperty, value); }
    }

    public class DateRangeControl : Control
    {
        public static readonly DependencyProperty StartProperty = DependencyProperty.Register(nameof(Start), typeof(DateTime?), typeof(DateRangeControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty EndProperty = DependencyProperty.Register(nameof(End), typeof(DateTime?), typeof(DateRangeControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public DateTime? Start { get => (DateTime?)GetValue(StartProperty); set => SetValue(StartProperty, value); }
        public DateTime? End { get => (DateTime?)GetValue(EndProperty); set => SetValue(EndProperty, value); }
    }
}

namespace DevExpress.Xpf.Editors
{
    public class CalculatorValueChangedEventArgs : RoutedEventArgs
    {
        public CalculatorValueChangedEventArgs(RoutedEvent routedEvent, decimal oldValue, decimal value) : base(routedEvent)
        {
            OldValue = oldValue;
            Value = value;
        }
        public decimal OldValue { get; private set; }
        public decimal Value { get; private set; }
    }

    public enum EditorStringId { ImageEdit_OpenFileFilter, ImageEdit_SaveFileFilter, FilterExportPNG }

    /// <summary>Texts of the editors (file dialog filters).</summary>
    public static class EditorLocalizer
    {
        /// <summary>
        /// Every id maps to a fixed English string here. The DevExpress localizer can instead
        /// return translated text, or text from a custom localizer that the application sets.
        /// </summary>
        public static string GetString(EditorStringId id)
        {
            switch (id)
            {
                case EditorStringId.FilterExportPNG: return "PNG (*.png)|*.png|All files (*.*)|*.*";
                case EditorStringId.ImageEdit_SaveFileFilter: return "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|BMP (*.bmp)|*.bmp";
                default: return "Image files (*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.ico;*.tif;*.tiff)|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.ico;*.tif;*.tiff|All files (*.*)|*.*";
            }
        }
    }
}
