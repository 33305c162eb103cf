/*
 * Flat row with two ids, a label, a count and three decimals. ecart is stored, not computed:
 * totalcalcule 100 and totalcompte 95 leave ecart at 0 until something assigns it.
 */
using System.Windows;
using System.Windows.Controls;
using Galvalia;


using DevExpress.Data.Filtering;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.Views;
using DevExpress.Mvvm.UI;
using Galvalia.ViewModels;

using System.Dynamic;
using System.CodeDom;
using DevExpress.Mvvm.POCO;

namespace Galvalia
{
    public class recepttejournee
    {
        public int id { get; set; }
        public long id2 { get; set; }
        public string libelle { get; set; }
        public int nbr { get; set; }
        public decimal totalcalcule { get; set; }
        public decimal totalcompte { get; set; }
        public decimal ecart { get; set; }
    }
}
