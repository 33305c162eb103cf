/*
 * Holds a nullable start date and due date, set by the constructor and writable later; either may
 * be null, and nothing checks that the start comes before the due date.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System;

namespace Galvalia
{
    public class CustomFilterDateViewModel
    {
        public CustomFilterDateViewModel(DateTime? startDate, DateTime? dueDate)
        {
            StartDate = startDate;
            DueDate = dueDate;
        }

        public virtual Nullable<DateTime> StartDate { get; set; }

        public virtual Nullable<DateTime> DueDate { get; set; }
    }
}
