/*
 * Pairs a Typedocuments enum member with an integer id and a selection flag for binding. libelle
 * takes the member's ToString() name, docid takes the given integer, and SetProperty raises change
 * notification on each update.
 */
using DevExpress.Mvvm;

namespace Galvalia.Common
{
    public class TypeDoc : BindableBase
    {
        private int _value;

        private string _name;
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                SetProperty(ref isSelected, value, nameof(IsSelected));
            }
        }
        public TypeDoc(int valss, Typedocuments alignment)
        {
            docid = valss;
            libelle = alignment.ToString();
        }
        /// <summary>
        /// Same as the two-argument constructor, plus an initial IsSelected. Without chk the flag
        /// starts false.
        /// </summary>
        public TypeDoc(int valss, Typedocuments alignment, bool chk)
        {
            docid = valss;
            libelle = alignment.ToString();
            IsSelected = chk;
        }

        public int docid
        {
            get { return _value; }
            set { SetProperty(ref _value, value, nameof(docid)); }
        }

        public string libelle
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(libelle)); }
        }
    }
}
