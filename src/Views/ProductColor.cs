using System.Collections.ObjectModel;
using DevExpress.Mvvm;

namespace Galvalia.Views
{
    /// <summary>
    /// One colour of the product in the Shopify image screen: its main image and its other images,
    /// uploaded in that order by ShopifyImageUploader.UploadAllImagesAsync.
    /// </summary>
    public class ProductColor : BindableBase
    {
        public string ColorName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public ImageItem MainImage
        {
            get { return GetValue<ImageItem>(); }
            set { SetValue(value); }
        }

        public ObservableCollection<ImageItem> Images { get; } = new ObservableCollection<ImageItem>();
    }

    /// <summary>An image file of a colour; IsSelected marks it for deletion, IsMain tags its alt text.</summary>
    public class ImageItem : BindableBase
    {
        public string Path
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool IsMain
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsSelected
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
    }
}
