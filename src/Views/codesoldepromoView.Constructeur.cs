/*
 * Sets the control as its own data context, so bindings in its markup resolve against the
 * control's own members rather than an inherited context.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour codesoldepromoView.xaml
    /// </summary>
    public partial class codesoldepromoView : UserControl, INotifyPropertyChanged
    {

        #region Constructors
        public codesoldepromoView()
        {
            InitializeComponent();


            // Setting this after InitializeComponent replaces any data context the control would
            // inherit from its parent.
            base.DataContext = this;
        }
        #endregion

        #region Properties Dependency

        #endregion

        #region Commands

        #endregion


        #region Methods

        #endregion
    }
}
