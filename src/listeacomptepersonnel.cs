using System.Windows;
using static DevExpress.Xpo.DB.MSSQLMessages;
using Syncfusion.SfSkinManager;
using Galvalia.Model;
using DevExpress.Xpo;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;


using MailKit.Net.Smtp;

using MimeKit;


using static Syncfusion.XlsIO.Parser.XlsToken;
using DevExpress.Data.Filtering;
using Syncfusion.PdfToImageConverter;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.Data.Browsing.Design;
using Syncfusion.Windows.Shared;
using System.Windows.Media.Animation;



namespace Galvalia
{
    /// <summary>
    /// Staff advance row: the label and family, plus the employee code and name, and the amount.
    /// </summary>
    public class listeacomptepersonnel
    {
        public string libelle { get; set; }
        public string famillelibelle { get; set; }
        public string employeecode { get; set; }
        public string employeelibelle { get; set; }
        public decimal montant { get; set; }
    }
}
