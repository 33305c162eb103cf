/*
 * Hosts a DevExpress grid lookup editor inside WPF and exposes its settings as dependency
 * properties that XAML can bind. The constructor reads the static flag mydbinit.lookup_with_search
 * once. It builds a SearchLookUpEdit into autoSearchLookUpEdit1 when the flag is set, or a
 * GridLookUpEdit into autoSearchLookUpEdit when it is not. Each property callback reads the same
 * flag again to pick which field to touch, then copies the new value onto that editor's
 * Properties, size or popup. EditValue is synchronized both ways: WPF writes are pushed into the
 * editor, and the editor's EditValueChanged event writes back into the dependency property.
 * Setting TableName replaces the popup grid's columns with a preset list of fields, captions and
 * number formats.
 */
#pragma warning disable

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Utils;
using System.Windows.Forms.Integration;

namespace Galvalia
{
    /// <summary>
    /// The editor is created once in the constructor and assigned as Child; the MyWidth and
    /// MyHeight callbacks then keep host and editor sizes equal.
    /// </summary>
    public class AutoSearchLookUp : WindowsFormsHost
    {
        /// <summary>
        /// Holds any object, and the popup opens only when its text form parses as a boolean true.
        /// True or "True" opens it, while "1", "yes" or the default empty string do nothing.
        /// Setting false does not close the popup, and writing the same value again raises no
        /// callback, so it must change before another true can reopen it.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty =
DependencyProperty.Register("IsPopupOpen", typeof(object), typeof(AutoSearchLookUp), new UIPropertyMetadata("", IsPopupOpenPropertyCallback));
        private static void IsPopupOpenPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (mydbinit.lookup_with_search)
            {
                if (s != null && s.autoSearchLookUpEdit1 != null && IsTrue(s.GetValue(e.Property)))
                {
                    s.autoSearchLookUpEdit1.ShowPopup();
                }
            }
            else
            {
                if (s != null && s.autoSearchLookUpEdit != null && IsTrue(s.GetValue(e.Property)))
                {
                    s.autoSearchLookUpEdit.ShowPopup();
                }
            }
        }
        /// <summary>
        /// Convert.ToString turns null into an empty string, so null and any text that
        /// bool.TryParse rejects both give false.
        /// </summary>
        private static bool IsTrue(object value)
        {
            bool result;
            return bool.TryParse(Convert.ToString(value), out result) && result;
        }
        public object IsPopupOpen
        {
            get { return GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        /// <summary>
        /// The value goes through Convert.ToInt32, so 600 or "600" gives a 600-pixel-wide popup
        /// form. Text that is not a number makes the conversion throw inside the callback.
        /// </summary>
        public static readonly DependencyProperty PopupWidthProperty =
DependencyProperty.Register("PopupWidth", typeof(object), typeof(AutoSearchLookUp), new UIPropertyMetadata("", PopupWidthPropertyCallback));
        private static void PopupWidthPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (mydbinit.lookup_with_search)
            {
                if (s != null && s.autoSearchLookUpEdit1 != null)
                {
                    s.autoSearchLookUpEdit1.Properties.PopupFormWidth = Convert.ToInt32(s.GetValue(e.Property));
                }
            }
            else
            {
                if (s != null && s.autoSearchLookUpEdit != null)
                {
                    s.autoSearchLookUpEdit.Properties.PopupFormWidth = Convert.ToInt32(s.GetValue(e.Property));
                }
            }
        }

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }
        public object DisplayMember
        {
            // The property is typed object, but the dependency property is registered as string,
            // so WPF's type check rejects a non-string value on set.
            get { return GetValue(DisplayMemberProperty) as string; }
            set { SetValue(DisplayMemberProperty, value); }
        }
        public object EditValue
        {
            get
            {
                // Reads straight from whichever editor the flag selects, not from
                // EditValueProperty.
                if (mydbinit.lookup_with_search)
                {
                    return (object)autoSearchLookUpEdit1.EditValue;
                }
                else
                {
                    return (object)autoSearchLookUpEdit.EditValue;
                }
            }
            set
            {
                // The dependency property is written first. If that changes it, EditValueChanged
                // runs and calls this setter again with the same value. That nested SetValue
                // raises nothing, because WPF skips callbacks for an unchanged value, so the round
                // trip ends there.
                SetValue(EditValueProperty, value);
                if (mydbinit.lookup_with_search)
                {
                    autoSearchLookUpEdit1.EditValue = value;
                }
                else
                {
                    autoSearchLookUpEdit.EditValue = value;
                }
            }
        }
        public string ValueMember
        {
            get { return GetValue(ValueMemberProperty) as string; }
            set { SetValue(ValueMemberProperty, value); }
        }
        public object MyWidth
        {
            get { return GetValue(MyWidthProperty); }
            set { SetValue(MyWidthProperty, value); }
        }
        public object MyHeight
        {
            get { return GetValue(MyHeightProperty); }
            set { SetValue(MyHeightProperty, value); }
        }
        public string TableName
        {
            get { return GetValue(TableNameProperty) as string; }
            set { SetValue(TableNameProperty, value); }
        }
        public object PopupWidth
        {
            get { return GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }
        /// <summary>
        /// Holds the SearchLookUpEdit, typed through its base class, when lookup_with_search is
        /// set; it stays null otherwise.
        /// </summary>
        public DevExpress.XtraEditors.GridLookUpEditBase autoSearchLookUpEdit1;
        /// <summary>
        /// Holds the GridLookUpEdit when lookup_with_search is off; it stays null otherwise.
        /// </summary>
        public DevExpress.XtraEditors.GridLookUpEdit autoSearchLookUpEdit;
        public DevExpress.XtraEditors.GridLookUpEdit mylook;

        /// <summary>
        /// This single grid view becomes the PopupView of whichever editor is built, so TableName
        /// later edits its columns.
        /// </summary>
        DevExpress.XtraGrid.Views.Grid.GridView gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
        public AutoSearchLookUp()
        {
            // Configures the popup grid before it is attached. The find panel is always shown and
            // the auto filter row is on. The group and filter panels and the filter editor are
            // hidden. Rows are 35 pixels high with bold Arial fonts.
            gridView1.OptionsCustomization.CustomizationFormSearchBoxVisible = true;
            gridView1.OptionsFind.AlwaysVisible = true;
            gridView1.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.OptionsView.ShowAutoFilterRow = true;
            gridView1.OptionsView.ShowIndicator = false;
            gridView1.OptionsFind.AllowFindPanel = true;
            gridView1.Appearance.Row.Font = new Font("Arial", 10, System.Drawing.FontStyle.Bold);
            gridView1.Appearance.Row.Options.UseTextOptions = true;
            gridView1.Appearance.HeaderPanel.Font = new Font("Arial", 12, System.Drawing.FontStyle.Bold);
            gridView1.Appearance.HeaderPanel.Options.UseFont = true;
            gridView1.OptionsFind.FindMode = FindMode.Default; 
            gridView1.OptionsView.ColumnHeaderAutoHeight = DefaultBoolean.False;
            gridView1.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.RowHeight = 35;
            gridView1.OptionsFilter.AllowFilterEditor = false;
            this.KeyDown += AutoSearchLookUp_KeyDown;

            // The branch chosen here decides which editor field is non-null. Every callback reads
            // the flag again, so it reaches the field created here only while the flag still holds
            // the same value.
            if (!mydbinit.lookup_with_search)
            {
                mylook = autoSearchLookUpEdit;
                autoSearchLookUpEdit = new DevExpress.XtraEditors.GridLookUpEdit();
                this.Child = autoSearchLookUpEdit;
                // The host copies the editor's default size, so it starts as large as its child
                // until MyWidth or MyHeight changes it.
                this.Width = autoSearchLookUpEdit.Width;
                this.Height = autoSearchLookUpEdit.Height;
                autoSearchLookUpEdit.Name = "autoSearchLookUpEdit";
                autoSearchLookUpEdit.Properties.PopupView = gridView1;
                autoSearchLookUpEdit.Properties.SearchMode = GridLookUpSearchMode.OnlyInPopup;
                autoSearchLookUpEdit.Properties.Appearance.Font = new Font("Tahoma", 12);
                autoSearchLookUpEdit.Properties.AppearanceDisabled.BackColor = Color.White;
                autoSearchLookUpEdit.Properties.AppearanceDisabled.Font = new Font("Tahoma", 12);
                autoSearchLookUpEdit.Properties.AppearanceDisabled.ForeColor = Color.Black;
                autoSearchLookUpEdit.Properties.AppearanceDisabled.Options.UseBackColor = true;
                autoSearchLookUpEdit.Properties.AppearanceDisabled.Options.UseFont = true;
                autoSearchLookUpEdit.Properties.AppearanceDisabled.Options.UseForeColor = true;
                autoSearchLookUpEdit.Properties.AppearanceDropDown.Font = new Font("Tahoma", 15, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, (System.Byte)(0));
                autoSearchLookUpEdit.Properties.AppearanceFocused.BackColor = Color.FromArgb(135, 206, 235);
                // Lets the selection be cleared to null, which the X button relies on.
                autoSearchLookUpEdit.Properties.AllowNullInput = DefaultBoolean.True;
                autoSearchLookUpEdit.Properties.NullText = null;

                autoSearchLookUpEdit.Properties.AutoHeight = false;
                // Narrows the built-in dropdown button to 20 pixels before the clear button is
                // appended after it.
                autoSearchLookUpEdit.Properties.Buttons[0].Width = 20;
                // Adds a 35-pixel Combo-kind button captioned X with tag "1". The shared click
                // handler tests that tag to tell it apart from the dropdown button.
                autoSearchLookUpEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo, "X", 35, true, true, false, (DevExpress.XtraEditors.Controls.EditorButtonImageOptions)null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), (DevExpress.Utils.AppearanceObject)null, (DevExpress.Utils.AppearanceObject)null, (DevExpress.Utils.AppearanceObject)null, (DevExpress.Utils.AppearanceObject)null, "", "1", (DevExpress.Utils.SuperToolTip)null, DevExpress.Utils.ToolTipAnchor.Default)});
            
                autoSearchLookUpEdit.Properties.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(autoSearchLookUpEdit_ButtonClick);
                autoSearchLookUpEdit.Properties.ShowFooter = true;
                autoSearchLookUpEdit.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.Office2003;
                    // Both branches give the popup form a starting size of 500 by 500; PopupWidth
                    // can later override the width.
                    autoSearchLookUpEdit.Properties.PopupFormSize = new System.Drawing.Size(500, 500);
            }
            else
            {
                // Same setup as the other branch, except that the search mode and the disabled,
                // dropdown and focused appearances are not set here.
                autoSearchLookUpEdit1 = new DevExpress.XtraEditors.SearchLookUpEdit();
                this.Child = autoSearchLookUpEdit1;
                this.Width = autoSearchLookUpEdit1.Width;
                this.Height = autoSearchLookUpEdit1.Height;
                autoSearchLookUpEdit1.Name = "autoSearchLookUpEdit";
                autoSearchLookUpEdit1.Properties.PopupView = gridView1;
                autoSearchLookUpEdit1.Properties.Appearance.Font = new Font("Tahoma", 12);
                autoSearchLookUpEdit1.Properties.AllowNullInput = DefaultBoolean.True;
                autoSearchLookUpEdit1.Properties.NullText = null;
                autoSearchLookUpEdit1.Properties.AutoHeight = false;
                autoSearchLookUpEdit1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo, "X", 35, true, true, false, (DevExpress.XtraEditors.Controls.EditorButtonImageOptions)null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), (DevExpress.Utils.AppearanceObject)null, (DevExpress.Utils.AppearanceObject)null, (DevExpress.Utils.AppearanceObject)null, (DevExpress.Utils.AppearanceObject)null, "", "1", (DevExpress.Utils.SuperToolTip)null, DevExpress.Utils.ToolTipAnchor.Default)});
           
                autoSearchLookUpEdit1.Properties.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(autoSearchLookUpEdit_ButtonClick);
                autoSearchLookUpEdit1.Properties.ShowFooter = true;
                autoSearchLookUpEdit1.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.Office2003;
                autoSearchLookUpEdit1.Properties.PopupFormSize = new System.Drawing.Size(500, 500);
                // Runs after AddRange, but index 0 is still the original dropdown button, because
                // AddRange appends.
                autoSearchLookUpEdit1.Properties.Buttons[0].Width = 20;
            }
            // Must run after the editor exists, since it subscribes to that editor's
            // EditValueChanged event.
            InitTextProperty();
        } 


        /// <summary>
        /// Both editors share this handler, and only the button tagged "1" acts. It nulls the
        /// editor first and then the EditValue property. The editor change already reaches
        /// EditValueProperty through InitTextProperty's handler, so the second assignment normally
        /// finds the value unchanged.
        /// </summary>
        private void autoSearchLookUpEdit_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            try
            {
                if (e.Button.Tag != null && e.Button.Tag.ToString() == "1")
                {
                    if (mydbinit.lookup_with_search)
                    {
                        autoSearchLookUpEdit1.EditValue = null;
                    }
                    else
                    {
                        autoSearchLookUpEdit.EditValue = null;
                    }
                    EditValue = null;
                }
            }
            catch (Exception ex)
            { 
                
            }
        }

        private void AutoSearchLookUpEdit_Enter(object sender, EventArgs e)
        {
           
        }

        private void AutoSearchLookUp_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
          
        }

        /// <summary>
        /// Wires the editor-to-WPF direction of EditValue: each editor change is written into
        /// EditValueProperty, so bindings see the user's pick. That write fires EditValueChanged,
        /// which sets the editor to the value it already holds.
        /// </summary>
        void InitTextProperty()
        {
            try
            {
                if (mydbinit.lookup_with_search)
                {
                    this.autoSearchLookUpEdit1.EditValueChanged += (sender, e) =>
                    {

                        this.SetValue(AutoSearchLookUp.EditValueProperty, this.autoSearchLookUpEdit1.EditValue);
                    };
                }
                else
                {
                    this.autoSearchLookUpEdit.EditValueChanged += (sender, e) =>
                     {

                         this.SetValue(AutoSearchLookUp.EditValueProperty, this.autoSearchLookUpEdit.EditValue);
                     };
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The default is an empty string and the callback runs only on a change, so the editor
        /// gets no data source until one is set; the value is then handed over as is.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
DependencyProperty.Register("DataSource", typeof(object), typeof(AutoSearchLookUp), new UIPropertyMetadata("", DataSourcePropertyCallback));
        private static void DataSourcePropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (mydbinit.lookup_with_search)
            {
                if (s != null && s.autoSearchLookUpEdit1 != null)
                {
                    s.autoSearchLookUpEdit1.Properties.DataSource = s.GetValue(e.Property);
                }
            }
            else
            {
                if (s != null && s.autoSearchLookUpEdit != null)
                {
                    s.autoSearchLookUpEdit.Properties.DataSource = s.GetValue(e.Property);
                }
            }
        }


        /// <summary>
        /// The default "" is never pushed to the editor, because the callback runs only on later
        /// changes and the EditValue getter reads the editor, not this property.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty =
DependencyProperty.Register("EditValue", typeof(object), typeof(AutoSearchLookUp), new UIPropertyMetadata("", EditValueChanged));
        /// <summary>
        /// Forwards through the CLR setter, which writes the editor; the SetValue inside that
        /// setter raises nothing, since the value already matches.
        /// </summary>
        private static void EditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (mydbinit.lookup_with_search)
            {
                if (s != null && s.autoSearchLookUpEdit1 != null)
                {
                    s.EditValue = s.GetValue(e.Property);
                }
            }
            else
            {
                if (s != null && s.autoSearchLookUpEdit != null)
                {
                    s.EditValue = s.GetValue(e.Property);
                }
            }
        }


        /// <summary>
        /// Names the data source field shown in the edit box. Because it is registered as string,
        /// the as-string cast in the callback yields null only when null itself is set.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberProperty =
DependencyProperty.Register("DisplayMember", typeof(string), typeof(AutoSearchLookUp), new UIPropertyMetadata("", DisplayMemberPropertyCallback));
        private static void DisplayMemberPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (mydbinit.lookup_with_search)
            {
                if (s != null && s.autoSearchLookUpEdit1 != null)
                {
                    s.autoSearchLookUpEdit1.Properties.DisplayMember = s.GetValue(e.Property) as string;
                }
            }
            else
            {
                if (s != null && s.autoSearchLookUpEdit != null)
                {
                    s.autoSearchLookUpEdit.Properties.DisplayMember = s.GetValue(e.Property) as string;
                }
            }
        }

        /// <summary>
        /// Names the data source field whose value becomes the editor's EditValue when a row is
        /// picked.
        /// </summary>
        public static readonly DependencyProperty ValueMemberProperty =
DependencyProperty.Register("ValueMember", typeof(string), typeof(AutoSearchLookUp), new UIPropertyMetadata("", ValueMemberPropertyCallback));
        private static void ValueMemberPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (mydbinit.lookup_with_search)
            {
                if (s != null && s.autoSearchLookUpEdit1 != null)
                {
                    s.autoSearchLookUpEdit1.Properties.ValueMember = s.GetValue(e.Property) as string;
                }
            }
            else
            {
                if (s != null && s.autoSearchLookUpEdit != null)
                {
                    s.autoSearchLookUpEdit.Properties.ValueMember = s.GetValue(e.Property) as string;
                }
            }
        }


        /// <summary>
        /// Typed object, but it is parsed only when it holds a string. "40" sets editor and host to
        /// 40, while a boxed integer 40 fails the as-string cast and changes nothing.
        /// </summary>
        public static readonly DependencyProperty MyHeightProperty =
DependencyProperty.Register("MyHeight", typeof(object), typeof(AutoSearchLookUp), new UIPropertyMetadata("", MyHeightChangedPropertyCallback));
        private static void MyHeightChangedPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (s != null)
            {
                // Either field being non-null passes this check; the flag then picks which one is
                // sized.
                if (s.autoSearchLookUpEdit != null || s.autoSearchLookUpEdit1!=null)
                {
                    // The 30 is always overwritten by TryParse, and nothing is assigned when
                    // parsing fails.
                    int Height = 30;
                    if (Int32.TryParse(s.GetValue(e.Property) as string, out Height))
                    {
                        if (mydbinit.lookup_with_search)
                        {
                            s.autoSearchLookUpEdit1.Height = Height;
                            s.Height = Height;
                        }
                        else
                        {
                            s.autoSearchLookUpEdit.Height = Height;
                            s.Height = Height;
                        }
                    }

                }
            }

        }


        /// <summary>
        /// Works like MyHeight: only string values are parsed, so "300" sets editor and host to
        /// 300, while a non-string or non-numeric value leaves both widths unchanged.
        /// </summary>
        public static readonly DependencyProperty MyWidthProperty =
DependencyProperty.Register("MyWidth", typeof(object), typeof(AutoSearchLookUp), new UIPropertyMetadata("", MyWidthPropertyCallback));
        private static void MyWidthPropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (mydbinit.lookup_with_search)
            {
                if (s != null && s.autoSearchLookUpEdit1 != null)
                {
                    // The starting width is overwritten by TryParse, and nothing is assigned when
                    // parsing fails.
                    int WidthVal = s.autoSearchLookUpEdit1.Width;
                    if (Int32.TryParse(s.GetValue(e.Property) as string, out WidthVal))
                    {
                        s.autoSearchLookUpEdit1.Width = WidthVal;
                        s.Width = WidthVal;
                    }
                }
            }
            else
            {

                if (s != null && s.autoSearchLookUpEdit != null)
                {
                    int WidthVal = s.autoSearchLookUpEdit.Width;
                    if (Int32.TryParse(s.GetValue(e.Property) as string, out WidthVal))
                    {
                        s.autoSearchLookUpEdit.Width = WidthVal;
                        s.Width = WidthVal;
                    }
                }
            }

        }

        /// <summary>
        /// Selects one of three hard-coded column presets. Any other name, including null, leaves
        /// area empty, so the existing columns stay untouched.
        /// </summary>
        public static readonly DependencyProperty TableNameProperty =
DependencyProperty.Register("TableName", typeof(string), typeof(AutoSearchLookUp), new UIPropertyMetadata("", TableNamePropertyCallback));
        private static void TableNamePropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSearchLookUp s = d as AutoSearchLookUp;
            if (s != null)
            {
               if (s.autoSearchLookUpEdit != null || s.autoSearchLookUpEdit1 != null)
                {
                    // Each preset is stored under one int key with a field-to-"Caption,Type" map.
                    // The key is only used to read that single entry back out.
                    Dictionary<int, Dictionary<string, string>> area = new Dictionary<int, Dictionary<string, string>>();
                    switch (s.GetValue(e.Property) as string)
                    {
                        case "produit":
                            area.Add(800, new Dictionary<string, string>()
                            {
                                {"produitcode", "ProduitCode,string"},
                                {"produitlibelle", "Libelle,string"},
                                {"fournisseur.nom", "Fournisseur,string"},
                                {"reference", "Reference,string"},
                                {"ht_achat", "HT achat,System.Decimal"},
                                {"ttc_achat", "TTC achat,System.Decimal"},
                                {"ht_vente", "HT vente,System.Decimal"},
                                {"ttc_vente", "TTC vente,System.Decimal"},
                            });
                            break;
                        case "fournisseur":
                            area.Add(400, new Dictionary<string, string>()
                            {
                                {"fournisseurid", "fournisseurID,int"},
                                {"nom", "Nom,string"},
                            });
                            break;
                        case "client":
                            area.Add(400, new Dictionary<string, string>()
                            {
                                {"clientid", "ClientID,int"},
                                {"nom", "Nom,string"},
                            });
                            break;

                    }
                    // Reached only for a known table name, so area holds exactly one entry from
                    // here on.
                    if (area.Count > 0)
                    {
                        var keysCollection = area.Keys;
                        if (mydbinit.lookup_with_search)
                        {
                            // The editor's existing columns are removed first. The preset fields
                            // are then added with their captions and order.
                            s.autoSearchLookUpEdit1.Properties.PopupView.Columns.Clear();
                        }
                        else
                        {
                            s.autoSearchLookUpEdit.Properties.PopupView.Columns.Clear();

                        }
                        int i = 0;
                        Dictionary<string, string> keysValue = null;
                        // With exactly one entry, FirstOrDefault returns its key and the lookup
                        // always succeeds, so keysValue is non-null in the loop.
                        area.TryGetValue(Convert.ToInt32(keysCollection.FirstOrDefault()), out keysValue);
                        foreach (KeyValuePair<string, string> pair in keysValue)
                        {

                            // Every preset value holds one comma. "HT achat,System.Decimal" splits
                            // into the caption "HT achat" and the type "System.Decimal", so
                            // values[1] always exists.
                            string[] values = pair.Value.Split(',');
                            DevExpress.XtraGrid.Columns.GridColumn gridColumn = new DevExpress.XtraGrid.Columns.GridColumn();
                            if (mydbinit.lookup_with_search)
                            {
                                 // AddField binds the column to the data source field named by the
                                 // trimmed key, such as "fournisseur.nom".
                                 gridColumn = s.autoSearchLookUpEdit1.Properties.PopupView.Columns.AddField(pair.Key.Trim());
                            }
                            else
                            {
                                gridColumn = s.autoSearchLookUpEdit.Properties.PopupView.Columns.AddField(pair.Key.Trim());
                            }
                            // Columns get visible positions 0, 1, 2 and so on, in the order the
                            // preset dictionary enumerates its entries.
                            gridColumn.VisibleIndex = i;
                            gridColumn.Caption = values[0].Trim();
                            gridColumn.AppearanceHeader.Font = new Font("Arial", 9.0f, System.Drawing.FontStyle.Bold);
                            gridColumn.AppearanceHeader.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
                            gridColumn.AppearanceHeader.ForeColor = Color.Black;
                            // Per-column filtering is turned off for every preset column, matching
                            // the hidden filter editor in the constructor.
                            gridColumn.OptionsFilter.AllowFilter = false;
                            // Only decimal columns get a custom format. Fields whose name contains
                            // "qte" show up to three decimals without trailing zeros, so 2.5 shows
                            // as 2.5. The rest use n3, so 1234.5 shows with group separators and
                            // three decimals, such as 1,234.500 depending on culture. None of the
                            // current preset fields contains "qte", so they all get n3.
                            if (values[1].Trim() == "System.Decimal")
                            {
                                if (gridColumn.FieldName.ToLower().Contains("qte"))
                                {
                                    gridColumn.DisplayFormat.FormatString = "0.###";
                                }
                                else
                                {
                                   
                                        gridColumn.DisplayFormat.FormatString = "n3"; 
                                  
                                }

                                gridColumn.DisplayFormat.FormatType = FormatType.Custom;
                            }
                            i++;
                        }
                        // Asks the editor to best-fit the popup columns now that the preset
                        // columns are in place.
                        if (mydbinit.lookup_with_search)
                        {
                            s.autoSearchLookUpEdit1.Properties.BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFit;
                        }
                        else
                        {
                            s.autoSearchLookUpEdit.Properties.BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFit;
                        }
                    }
                }
            }
        }

    }
}
