/*
 * Code-behind for a grid user control that is also its own change-notification source. It creates
 * a departmentContext lazily on the first read of mycontext. It raises PropertyChanged when
 * mycontext or Listestks is assigned. Whenever the grid receives a new items source, all its
 * groups are set to expand. Errors from InitializeComponent are shown in a message box.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for nomenclaturedetView.xaml
    /// </summary>
    public partial class nomenclaturedetView : UserControl, INotifyPropertyChanged
    {
        private Model.departmentContext _context = null;
        private List<ViewModels.Detailvente> _Listestks;
        protected Model.departmentContext mycontext
        {
            // The ??= creates a context only while the field is null, so later reads return that
            // same instance until a new one is assigned.
            get { return _context ??= new Model.departmentContext(); }
            set
            {
                _context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        public nomenclaturedetView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void gridControl_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            // This runs on each items-source change, so groups built from newly loaded data open
            // expanded as well.
            gridControl.AutoExpandAllGroups = true;
        }

        public List<ViewModels.Detailvente> Listestks
        {
            get { return _Listestks; }
            set
            {
                if (_Listestks != value)
                {
                    _Listestks = value;
                    
                }
                // This is raised even when the same list is assigned again, so bindings re-read
                // it. Adding or removing items in place raises nothing.
                RaisePropertyChanged("Listestks");
            }
        }

        private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }
    }
}
