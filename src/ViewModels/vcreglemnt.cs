/*
 * Holds the document link and three numeric classifiers of a payment, all defaulting to 0, with no
 * notification.
 */
using DevExpress.Mvvm;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.ViewModels
{
    public class vcreglemnt
    {
        public long id { get; set; } = 0;
        public long documentid { get; set; } = 0;

        public int typeid { get; set; } = 0;
        public int modeid { get; set; } = 0;
        public int banqueid { get; set; } = 0;

    }
}
