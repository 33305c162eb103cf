// Stand-in for DevExpress WinForms look-up editors and their popup grid view (not served by any registry
// here): the program's WPF host (AutoSearchLookUp) builds one of them. The editor is a plain WinForms
// ComboBox bound to Properties.DataSource/DisplayMember/ValueMember whose EditValue is the selected value
// (EditValueChanged when it changes); the popup grid settings are kept, nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Down, Up, Left, Right, Plus, Redo, Undo, Combo, Close, OK, Delete, Search, Clear, Glyph }
    public enum BorderStyles { Default, Office2003 }
    public enum BestFitMode { None, BestFit }

    public class EditorButtonImageOptions
    {
    }

    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Combo) { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; Enabled = true; Visible = true; Width = -1; }
        /// <summary>
        /// In this stub imageOptions, the four appearances, superTip and toolTipAnchor are accepted
        /// but dropped, while DevExpress's EditorButton keeps them on its own properties.
        /// </summary>
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, EditorButtonImageOptions imageOptions,
            KeyShortcut shortcut, AppearanceObject appearance, AppearanceObject appearanceHovered, AppearanceObject appearancePressed, AppearanceObject appearanceDisabled,
            string toolTip, object tag, SuperToolTip superTip, ToolTipAnchor toolTipAnchor) : this(kind)
        {
            Caption = caption; Width = width; Enabled = enabled; Visible = visible; IsLeft = isLeft;
            Shortcut = shortcut; ToolTip = toolTip; Tag = tag;
        }
        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public bool IsLeft { get; set; }
        public KeyShortcut Shortcut { get; set; }
        public string ToolTip { get; set; }
        public object Tag { get; set; }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons) { foreach (var button in buttons) Add(button); }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    public enum GridLookUpSearchMode { OnlyInPopup }

    /// <summary>The settings of a grid look-up editor; a change of the data source or members rebinds the editor.</summary>
    public class RepositoryItemGridLookUpEditBase
    {
        object dataSource;
        string displayMember, valueMember;

        public RepositoryItemGridLookUpEditBase() { Buttons.Add(new EditorButton(ButtonPredefines.Combo)); }

        internal event EventHandler BindingChanged;

        public object DataSource { get => dataSource; set { dataSource = value; BindingChanged?.Invoke(this, EventArgs.Empty); } }
        public string DisplayMember { get => displayMember; set { displayMember = value; BindingChanged?.Invoke(this, EventArgs.Empty); } }
        public string ValueMember { get => valueMember; set { valueMember = value; BindingChanged?.Invoke(this, EventArgs.Empty); } }
        public GridView PopupView { get; set; } = new GridView();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDropDown { get; } = new AppearanceObject();
        public AppearanceObject AppearanceFocused { get; } = new AppearanceObject();
        public DefaultBoolean AllowNullInput { get; set; }
        /// <summary>
        /// NullText and AllowNullInput are only stored: the combo box shows an empty box when
        /// nothing is selected, whereas DevExpress shows NullText there.
        /// </summary>
        public string NullText { get; set; }
        public bool AutoHeight { get; set; } = true;
        public bool ShowFooter { get; set; }
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public BorderStyles ButtonsStyle { get; set; }
        public Size PopupFormSize { get; set; }
        public int PopupFormWidth { get; set; }
        public BestFitMode BestFitMode { get; set; }
        public GridLookUpSearchMode SearchMode { get; set; }

        /// <summary>
        /// This event is never raised here, because the buttons are kept but not shown on the combo
        /// box; in DevExpress it fires when an editor button is clicked.
        /// </summary>
        public event ButtonPressedEventHandler ButtonClick;

        /// <summary>Makes one popup column per public property of the data source's items.</summary>
        public void PopulateViewColumns()
        {
            PopupView.Columns.Clear();
            var first = (DataSource as IEnumerable)?.Cast<object>().FirstOrDefault(x => x != null);
            if (first == null) return;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(first))
                PopupView.Columns.AddField(property.Name);
        }
    }

    public class RepositoryItemGridLookUpEdit : RepositoryItemGridLookUpEditBase { }
    public class RepositoryItemSearchLookUpEdit : RepositoryItemGridLookUpEditBase { }
}

namespace DevExpress.XtraEditors
{
    public enum FindMode { Default, Always }

    /// <summary>A WinForms combo box bound to Properties.DataSource; EditValue is the selected value.</summary>
    public abstract class GridLookUpEditBase : System.Windows.Forms.ComboBox
    {
        protected GridLookUpEditBase(RepositoryItemGridLookUpEditBase properties)
        {
            DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            Properties = properties;
            properties.BindingChanged += (s, e) => Rebind();
            SelectedValueChanged += (s, e) => EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RepositoryItemGridLookUpEditBase Properties { get; private set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object EditValue
        {
            get => string.IsNullOrEmpty(ValueMember) ? SelectedItem : SelectedValue;
            set
            {
                if (value == null) SelectedIndex = -1;
                else if (string.IsNullOrEmpty(ValueMember)) SelectedItem = value;
                else SelectedValue = value;
            }
        }

        public event EventHandler EditValueChanged;

        /// <summary>
        /// This only drops down the combo box's plain list, while DevExpress opens the popup grid
        /// with PopupView's columns and settings.
        /// </summary>
        public void ShowPopup() => DroppedDown = true;

        void Rebind()
        {
            var items = Properties.DataSource as IList ?? (Properties.DataSource as IEnumerable)?.Cast<object>().ToList();
            DataSource = null;
            DisplayMember = Properties.DisplayMember ?? string.Empty;
            ValueMember = Properties.ValueMember ?? string.Empty;
            DataSource = items;
        }
    }

    public class GridLookUpEdit : GridLookUpEditBase
    {
        public GridLookUpEdit() : base(new RepositoryItemGridLookUpEdit()) { }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new RepositoryItemGridLookUpEdit Properties => (RepositoryItemGridLookUpEdit)base.Properties;
    }

    public class SearchLookUpEdit : GridLookUpEditBase
    {
        public SearchLookUpEdit() : base(new RepositoryItemSearchLookUpEdit()) { }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new RepositoryItemSearchLookUpEdit Properties => (RepositoryItemSearchLookUpEdit)base.Properties;
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode { Default, Never }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
    }

    public class GridColumn
    {
        public string FieldName { get; set; } = string.Empty;
        public string Caption { get; set; }
        public int VisibleIndex { get; set; }
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        public GridColumn AddField(string fieldName)
        {
            var column = new GridColumn { FieldName = fieldName, Caption = fieldName, VisibleIndex = Count };
            Add(column);
            return column;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, RowFocus }

    public class GridOptionsCustomization { public bool CustomizationFormSearchBoxVisible { get; set; } }
    public class GridOptionsFind
    {
        public bool AlwaysVisible { get; set; }
        public bool AllowFindPanel { get; set; } = true;
        public DevExpress.XtraEditors.FindMode FindMode { get; set; }
    }
    public class GridOptionsView
    {
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowAutoFilterRow { get; set; }
        public bool ShowIndicator { get; set; } = true;
        public DefaultBoolean ColumnHeaderAutoHeight { get; set; }
    }
    public class GridOptionsSelection { public bool EnableAppearanceFocusedCell { get; set; } = true; }
    public class GridOptionsFilter { public bool AllowFilterEditor { get; set; } = true; }
    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
    }

    /// <summary>The popup grid view's settings and columns.</summary>
    public class GridView
    {
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsFind OptionsFind { get; } = new GridOptionsFind();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public int RowHeight { get; set; } = -1;
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
    }
}
