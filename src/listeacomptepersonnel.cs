/*
 * Flat result row pairing a label and family label with an employee code and name and a decimal
 * amount; it has no logic and raises no notifications.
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
    public class listeacomptepersonnel
    {
        public string libelle { get; set; }
        public string famillelibelle { get; set; }
        public string employeecode { get; set; }
        public string employeelibelle { get; set; }
        public decimal montant { get; set; }
    }
}
