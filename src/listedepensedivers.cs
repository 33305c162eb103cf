/*
 * Flat result row of a label, a family label and a decimal amount, with no logic or change
 * notification.
 */
using System.Windows;
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;


using MailKit.Net.Smtp;

using MimeKit;


using DevExpress.Data.Filtering;
using Syncfusion.Windows.Shared;
using System.Windows.Media.Animation;

namespace Galvalia
{
    public class listedepensedivers
    {
        public string libelle { get; set; }
        public string famillelibelle { get; set; }
        public decimal montant { get; set; }
    }
}
