/*
 * Holds seven decimal amounts as plain settable properties, all zero until assigned. There is no
 * change notification and no check that the amounts agree, so whoever fills it owns any arithmetic
 * between them.
 */
using System;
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
    public class ClotureObjectSource
    {
        public Decimal recettebrut { get; set; }
        public Decimal recettenette { get; set; }
        public Decimal recettephysique { get; set; }
        public Decimal ecard { get; set; }
        public Decimal acomptenv { get; set; }
        public Decimal acompteav { get; set; }
        public Decimal credit { get; set; }
    }
}
