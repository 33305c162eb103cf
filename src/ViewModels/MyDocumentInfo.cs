/*
 * Plain data row for one document with id, typedoc, numero, tiers, date, totalht, totalttc and an
 * isSelected flag; it raises no change notifications.
 */
using System;

namespace Galvalia.ViewModels
{
    public class MyDocumentInfo
    {
        public long id { get; set; }
        public string typedoc { get; set; }
        public long numero { get; set; }
        public string tiers { get; set; }
        public DateTime date { get; set; }
        public decimal totalht { get; set; }
        public decimal totalttc { get; set; }
        public bool isSelected { get; set; }

    }
}
