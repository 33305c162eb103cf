/*
 * Pairs a checkbox's checked state with the ParentTestData row it belongs to, so both reach a
 * command as one object; it has no logic of its own.
 */
using Galvalia.Views;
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
    // Custom command parameter
    public class CheckBoxCommandParameter
    {
        public bool IsChecked { get; set; }
        public ParentTestData RowData { get; set; }
    }
}
