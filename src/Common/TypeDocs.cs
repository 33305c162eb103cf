/*
 * Describes a selectable document entry for binding. Unlike TypeDoc, it puts the Typedocuments2
 * member's ToString() name in Type, while libelle takes the caller's own text and docid takes the
 * given integer. Each property raises change notification through SetProperty.
 */
using DevExpress.Mvvm;


namespace Galvalia.Common
{
    public class TypeDocs : BindableBase
    {
        private int _value;

        private string _name;
        private string _type;
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                SetProperty(ref isSelected, value, nameof(IsSelected));
            }
        }
        public TypeDocs(int valss, Typedocuments2 alignment, string vlibelle)
        {
            docid = valss;
            Type = alignment.ToString();
            libelle = vlibelle;
        }
        /// <summary>
        /// Same as the three-argument constructor, plus an initial IsSelected. Otherwise the flag
        /// starts false.
        /// </summary>
        public TypeDocs(int valss, Typedocuments2 alignment, string vlibelle, bool chk)
        {
            docid = valss;
            Type = alignment.ToString();
            libelle = vlibelle;
            IsSelected = chk;
        }
        public int docid
        {
            get { return _value; }
            set { SetProperty(ref _value, value, nameof(docid)); }
        }
        public string Type
        {
            get { return _type; }
            set { SetProperty(ref _type, value, nameof(Type)); }
        }
        public string libelle
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(libelle)); }
        }
    }
}
