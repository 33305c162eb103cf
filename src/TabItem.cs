namespace Galvalia
{
    /// <summary>
    /// One opened screen of the menu: the view shown in its document panel, the caption of its
    /// tab, its ID (the backlink libelle, also the panel's Tag) and the ID of the tab it was
    /// opened from, which gets the focus back when it closes.
    /// </summary>
    public class TabItem
    {
        public TabItem(object content, string caption, string id, string parentid = null)
        {
            Content = content;
            Caption = caption;
            ID = id;
            this.parentid = parentid;
        }

        public object Content { get; }
        public string Caption { get; }
        public string ID { get; }
        public string parentid { get; }
    }
}
