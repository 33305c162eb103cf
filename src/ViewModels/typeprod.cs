/*
 * Holds a product type as an id and a label, the same kind of typeprodid value that the
 * nomenclature list filters on when it selects type 1.
 */
using System.Windows;

using System.Windows.Controls;

using System.Data.Common;


using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;


using Galvalia.Common;
using Galvalia.Model;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;

namespace Galvalia.ViewModels
{
    public class typeprod
    {
        public int typeprodid { get; set; }
        public string libelle { get; set; }
    }
}
