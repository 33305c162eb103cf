/*
 * codesoldepromoCollectionView builds its XAML content and binds it to a view model made by
 * codesoldepromoCollectionViewModel.Create(null); any failure in either step is shown in a message
 * box.
 */
#nullable disable
using System;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Helpers;
using ViewModelBase = DevExpress.Mvvm.ViewModelBase;

namespace Galvalia.Views;

public partial class codesoldepromoCollectionView
{
    public codesoldepromoCollectionView()
    {
        try
        {
            InitializeComponent();
            DataContext=Galvalia.ViewModels. codesoldepromoCollectionViewModel.Create(null);
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
}
