/*
 * Holds one selectable entry with a name, a caption and an index. Each of the four setters goes
 * through BindableBase's SetProperty, which raises a change notification so bound UI updates.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Galvalia.Views;

namespace Galvalia.Views
{ 
    public class sourceimport : BindableBase
    {
        private string _name;
        private string _caption;
        private bool isSelected;
        private int _index;

        public bool IsSelected
        {
            get { return isSelected; }
            // SetProperty raises the notification only when the new value differs from the stored
            // one.
            set { SetProperty(ref isSelected, value, nameof(IsSelected)); }
        }

        public string name
        {
            get { return _name; }
            set
                {  SetProperty(ref _name, value, nameof(name)); }
        }
        public string caption
        {
            get { return _caption; }
            set
            { SetProperty(ref _caption, value, nameof(caption)); }
        }

        public int index
        {
            get { return _index; }
            set
            { SetProperty(ref _index, value, nameof(index)); }
        }
    }
}
