/*
 * codepromoCollectionView builds its XAML content in the constructor and reports any failure to do
 * so in a message box instead of throwing.
 */
#nullable disable
using System;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Helpers;
using ViewModelBase = DevExpress.Mvvm.ViewModelBase;

namespace Galvalia.Views;

public partial class codepromoCollectionView
{
    public codepromoCollectionView()
    {
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
}
