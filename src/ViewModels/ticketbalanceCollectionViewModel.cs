/*
 * Imports scale tickets from text files in a configured folder into the database. It shows the
 * tickets not yet tied to a sales ticket as rows of up to four cards, lets the user filter them by
 * date or by number, and hands them to the shared cash-register view model. chargerticket does the
 * import, then rebuilds both the flat list LookUPcticketbalances and the grouped rows
 * MyLookUpcticketbalances, and keeps the full grouped set in OriginalLookUpcticketbalances for the
 * date filters. A row or card selection fills SelectedCticketBalance, which deleteticket and
 * Valider act on. Valider, AffecterAll and BarcodeKeyDown delegate the sale work to
 * caisseViewModel.DefaultCaisse, copy back its line count, quantity and total, and call
 * chargerticket again to reload from the database; the view must first hand over the barcode
 * TextBox, because all three use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using Galvalia.departmentContextDataModel;
using Galvalia.Common;
using Galvalia.Model;
using System.Windows;
using Galvalia.Views;
using System.Windows.Controls;
using Galvalia.Views.Caisse;
using System.Globalization;
using Syncfusion.Data;
using System.Windows.Forms.Integration;
using Microsoft.EntityFrameworkCore;
using DataTable = System.Data.DataTable;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The base collection view model is given cticketbalances as its entity set and
    /// cticketbalance.Getcticketbalance as its query projection. The constructor narrows its filter
    /// to tickets with no cticketid.
    /// </summary>
    public class ticketbalanceCollectionViewModel : CollectionViewModel<cticketbalance, long, IdepartmentContextUnitOfWork>
    {

        /// <summary>
        /// Context created on first use and kept for this view model's lifetime. It serves the
        /// read-only duplicate checks, product lookups and reloads, while each imported file is
        /// written through its own short-lived context and deletes go through mydbinit.mycontext.
        /// </summary>
        Model.departmentContext _context;
        /// <summary>
        /// StartDate and DueDate keep the last range chosen in the custom date dialog, so reopening
        /// the dialog starts from the previous choice.
        /// </summary>
        DateTime? StartDate;
        DateTime? DueDate;
        /// <summary>
        /// Datedebut and Datefin hold the range of the active date filter. FilterDate resets both
        /// to null on every call, and the Today case sets only Datedebut.
        /// </summary>
        DateTime? Datedebut;
        DateTime? Datefin;
        /// <summary>
        /// The ?? assignment creates the context only while _context is null, so every later read
        /// returns the same instance.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Model.departmentContext()); }
        }
        /// <summary>
        /// Creation goes through ViewModelSource so the DevExpress POCO proxy is generated, which
        /// is what exposes the [Command] methods as bindable commands. A null factory falls back to
        /// the default unit-of-work factory in the constructor.
        /// </summary>
        public static ticketbalanceCollectionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new ticketbalanceCollectionViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// FilterExpression is set before chargerticket, so the base.Refresh inside it already
        /// applies the filter. The ticket number and the client are read from DefaultCaisse
        /// afterwards. If any step throws, the error is shown in a message box and construction
        /// still completes with whatever was set up to that point.
        /// </summary>
        protected ticketbalanceCollectionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(
            unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(),
            x => x.cticketbalances, query => cticketbalance.Getcticketbalance(query))
        {
            try
            {
                // Keeps only scale tickets that have not been attached to a sales ticket.
                FilterExpression = m => m.cticketid == null;
                chargerticket();
                // Throws when DefaultCaisse has no current ticket; the catch below then reports
                // it, and the client is not copied.
                Numeroticket = caisseViewModel.DefaultCaisse.CurrentCtickt.cticketnumero.ToString();
                Selectedclient = caisseViewModel.DefaultCaisse.Selectedclient;
                // Numeroticket is a plain auto-property with no notification of its own, so the
                // change is raised by hand for bindings.
                this.RaisePropertyChanged(x => x.Numeroticket);
                this.RaisePropertyChanged(x => x.Selectedclient);

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Steps back one day at a time until the weekday equals the culture's first day of the
        /// week, so at most six steps are taken. With Monday as the first day, a Thursday steps
        /// back three days to Monday. The time of day is dropped through .Date.
        /// </summary>
        public static DateTime GetFirstDayOfWeek(DateTime dayInWeek, CultureInfo cultureInfo)
        {
            DayOfWeek firstDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDayInWeek = dayInWeek.Date;
            while (firstDayInWeek.DayOfWeek != firstDay)
                firstDayInWeek = firstDayInWeek.AddDays(-1);
            return firstDayInWeek;
        }
        /// <summary>
        /// obj is the command parameter text: all, Today, ThisWeek, ThisMonth, ThisYear or Custom,
        /// and any other text clears FilterExpression. The named cases rebuild
        /// MyLookUpcticketbalances from OriginalLookUpcticketbalances, so date filters never stack
        /// on each other, and they recompute MyNbrCard and Mytotalttc from the flat list
        /// LookUPcticketbalances. A null obj throws on ToString and is reported through the catch.
        /// </summary>
        [Command()]
        public void FilterDate(object obj)
        {
            try
            {
                // The culture is used only to find the first day of the week.
                CultureInfo ci = CultureInfo.CurrentCulture;
                // Cleared first, so a cancelled Custom dialog or an unknown keyword leaves no
                // range recorded.
                Datedebut = null;
                Datefin = null;

                switch (obj.ToString())
                {
                    case "all":
                        {
                            // A row is kept or dropped as a whole, judged by its first non-null
                            // card among cticketbalance1 to cticketbalance3; cticketbalance4 is
                            // never tested. Rows built by chargerticket always have
                            // cticketbalance1 set, so in practice only the first card decides.
                            MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(OriginalLookUpcticketbalances.Where(x =>
                            {
                                if (x.cticketbalance1 == null)
                                {
                                    if (x.cticketbalance2 == null)
                                    {
                                        return x.cticketbalance3.cticketid == null;
                                    }
                                    else
                                    {
                                        return x.cticketbalance2.cticketid == null;
                                    }
                                }
                                else
                                {
                                    return x.cticketbalance1.cticketid == null;
                                }
                            }));

                            this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
                            // Count and total come from the flat list, so they cover every
                            // unlinked ticket, independent of how the rows were grouped. On an
                            // empty list both are zero.
                            MyNbrCard = LookUPcticketbalances.Where(x => x.cticketid == null).Count();
                            Mytotalttc = LookUPcticketbalances.Where(x => x.cticketid == null).Select(x => x.totalttc).Sum();
                        }
                        break;

                    case "Today":
                        {
                            // Same row rule as above, with the card's calendar date required to
                            // equal today's date; the time of day is ignored on both sides.
                            MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(OriginalLookUpcticketbalances.Where(x =>
                            {
                                if (x.cticketbalance1 == null)
                                {
                                    if (x.cticketbalance2 == null)
                                    {
                                        return (x.cticketbalance3.cticketid == null && x.cticketbalance3.cticketbalancedate.Date == DateTime.Now.Date);
                                    }
                                    else
                                    {
                                        return (x.cticketbalance2.cticketid == null && x.cticketbalance2.cticketbalancedate.Date == DateTime.Now.Date);
                                    }
                                }
                                else
                                {
                                    return (x.cticketbalance1.cticketid == null && x.cticketbalance1.cticketbalancedate.Date == DateTime.Now.Date);
                                }
                            }));

                            this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
                            // Only the lower bound is recorded for Today; Datefin stays null from
                            // the reset above.
                            Datedebut = Convert.ToDateTime(DateTime.Now.Date);
                            MyNbrCard = LookUPcticketbalances.Where(x => x.cticketid == null && x.cticketbalancedate.Date == DateTime.Now.Date).Count();
                            Mytotalttc = LookUPcticketbalances.Where(x => x.cticketid == null && x.cticketbalancedate.Date == DateTime.Now.Date).Select(x => x.totalttc).Sum();
                        }
                        break;
                    case "ThisWeek":
                        {
                            // The week runs from the culture's first day of the week through six
                            // days later, both days inclusive, for example Monday through Sunday.
                            DateTime firstdayofweek = GetFirstDayOfWeek(DateTime.Now, ci);
                            DateTime lastDayofweek = firstdayofweek.AddDays(6);
                            MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(OriginalLookUpcticketbalances.Where(x =>
                            {
                                if (x.cticketbalance1 == null)
                                {
                                    if (x.cticketbalance2 == null)
                                    {
                                        return (x.cticketbalance3.cticketid == null && (x.cticketbalance3.cticketbalancedate.Date >= firstdayofweek.Date && x.cticketbalance3.cticketbalancedate.Date <= lastDayofweek.Date));
                                    }
                                    else
                                    {
                                        return (x.cticketbalance2.cticketid == null && (x.cticketbalance2.cticketbalancedate.Date >= firstdayofweek.Date && x.cticketbalance2.cticketbalancedate.Date <= lastDayofweek.Date));
                                    }
                                }
                                else
                                {
                                    return (x.cticketbalance1.cticketid == null && (x.cticketbalance1.cticketbalancedate.Date >= firstdayofweek.Date && x.cticketbalance1.cticketbalancedate.Date <= lastDayofweek.Date));
                                }
                            }));

                            this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
                            Datedebut = Convert.ToDateTime(firstdayofweek);
                            Datefin = Convert.ToDateTime(lastDayofweek);
                            // Same inclusive week test as the row filter, applied to the flat
                            // list: the nested if/else returns true only for an unlinked ticket
                            // dated inside the week.
                            MyNbrCard = LookUPcticketbalances.Where(x =>
                            {
                                if (x.cticketid == null)
                                {
                                    if (x.cticketbalancedate.Date >= firstdayofweek.Date && x.cticketbalancedate.Date <= lastDayofweek.Date)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }



                            }).Count();

                            // Sums totalttc over exactly the tickets counted just above.
                            Mytotalttc = LookUPcticketbalances.Where(x =>
                            {
                                if (x.cticketid == null)
                                {
                                    if (x.cticketbalancedate.Date >= firstdayofweek.Date && x.cticketbalancedate.Date <= lastDayofweek.Date)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }



                            }).Select(x => x.totalttc).Sum();

                        }
                        break;
                    case "ThisMonth":
                        {
                            // The month runs from day 1 to one month later minus one day, which
                            // lands on the last day whatever the month's length; for a thirty-day
                            // month that is day 30.
                            DateTime firstDayofmonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            DateTime lastDayofmonth = firstDayofmonth.AddMonths(1).AddDays(-1);
                            MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(OriginalLookUpcticketbalances.Where(x =>
                            {
                                if (x.cticketbalance1 == null)
                                {
                                    if (x.cticketbalance2 == null)
                                    {
                                        return (x.cticketbalance3.cticketid == null && (x.cticketbalance3.cticketbalancedate.Date >= firstDayofmonth.Date && x.cticketbalance3.cticketbalancedate.Date <= lastDayofmonth.Date));
                                    }
                                    else
                                    {
                                        return (x.cticketbalance2.cticketid == null && (x.cticketbalance2.cticketbalancedate.Date >= firstDayofmonth.Date && x.cticketbalance2.cticketbalancedate.Date <= lastDayofmonth.Date));
                                    }
                                }
                                else
                                {
                                    return (x.cticketbalance1.cticketid == null && (x.cticketbalance1.cticketbalancedate.Date >= firstDayofmonth.Date && x.cticketbalance1.cticketbalancedate.Date <= lastDayofmonth.Date));
                                }
                            }));

                            this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
                            // The range is stored before the count below, which reads Datedebut
                            // for its lower bound.
                            Datedebut = Convert.ToDateTime(firstDayofmonth);
                            Datefin = Convert.ToDateTime(lastDayofmonth);
                            // Counts only unlinked tickets; the nested if/else is an inclusive
                            // range check on the ticket's calendar date.
                            MyNbrCard = LookUPcticketbalances.Where(x =>
                            {
                                if (x.cticketid == null)
                                {
                                    if (x.cticketbalancedate.Date >= Convert.ToDateTime(Datedebut).Date && x.cticketbalancedate.Date <= Convert.ToDateTime(datefin).Date)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }



                            }).Count();

                            Mytotalttc = LookUPcticketbalances.Where(x =>
                            {
                                if (x.cticketid == null)
                                {
                                    if (x.cticketbalancedate.Date >= Convert.ToDateTime(Datedebut).Date && x.cticketbalancedate.Date <= Convert.ToDateTime(datefin).Date)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }).Select(x => x.totalttc).Sum();

                        }
                        break;
                    case "ThisYear":
                        {
                            // The year runs from the first of January to one year later minus a
                            // day, which is the last day of December.
                            DateTime firstDayofyear = new DateTime(DateTime.Now.Year, 1, 1);
                            DateTime lastDayofyear = firstDayofyear.AddYears(1).AddDays(-1);
                            MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(OriginalLookUpcticketbalances.Where(x =>
                            {
                                if (x.cticketbalance1 == null)
                                {
                                    if (x.cticketbalance2 == null)
                                    {
                                        return (x.cticketbalance3.cticketid == null && (x.cticketbalance3.cticketbalancedate.Date >= firstDayofyear.Date && x.cticketbalance3.cticketbalancedate.Date <= lastDayofyear.Date));
                                    }
                                    else
                                    {
                                        return (x.cticketbalance2.cticketid == null && (x.cticketbalance2.cticketbalancedate.Date >= firstDayofyear.Date && x.cticketbalance2.cticketbalancedate.Date <= lastDayofyear.Date));
                                    }
                                }
                                else
                                {
                                    return (x.cticketbalance1.cticketid == null && (x.cticketbalance1.cticketbalancedate.Date >= firstDayofyear.Date && x.cticketbalance1.cticketbalancedate.Date <= lastDayofyear.Date));
                                }
                            }));

                            this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
                            // Stored before the count below, which reads Datedebut for its lower
                            // bound.
                            Datedebut = Convert.ToDateTime(firstDayofyear);
                            Datefin = Convert.ToDateTime(lastDayofyear);
                            MyNbrCard = LookUPcticketbalances.Where(x =>
                            {
                                if (x.cticketid == null)
                                {
                                    if (x.cticketbalancedate.Date >= Convert.ToDateTime(Datedebut).Date && x.cticketbalancedate.Date <= Convert.ToDateTime(datefin).Date)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }



                            }).Count();

                            Mytotalttc = LookUPcticketbalances.Where(x =>
                            {
                                if (x.cticketid == null)
                                {
                                    if (x.cticketbalancedate.Date >= Convert.ToDateTime(Datedebut).Date && x.cticketbalancedate.Date <= Convert.ToDateTime(datefin).Date)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }).Select(x => x.totalttc).Sum();

                        }
                        break;
                    case "Custom":
                        {
                            // The dialog view model is seeded with the previous custom range. If
                            // ShowDialog returns anything but true, nothing below runs and only
                            // the reset of Datedebut and Datefin at the top of the method takes
                            // effect; the rows, count and total stay as they were.
                            CustomFilterDateViewModel CustomFilterDateViewModel = ViewModelSource.Create(() => new CustomFilterDateViewModel(StartDate, DueDate));
                            var result = new CustomFiltreDateWindow
                            {
                                DataContext = CustomFilterDateViewModel
                            }.ShowDialog();
                            if (result == true)
                            {

                                // Remembered, so the next Custom call reopens the dialog with
                                // these values.
                                StartDate = CustomFilterDateViewModel.StartDate;
                                DueDate = CustomFilterDateViewModel.DueDate;

                                // Three shapes of range: without an end date only the lower bound
                                // applies, without a start date only the upper bound applies, and
                                // with both the range is inclusive. When both are null,
                                // Convert.ToDateTime(null) yields DateTime.MinValue, so this first
                                // branch keeps every unlinked row.
                                if (DueDate == null)
                                {


                                    MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(OriginalLookUpcticketbalances.Where(x =>
                                    {
                                        if (x.cticketbalance1 == null)
                                        {
                                            if (x.cticketbalance2 == null)
                                            {
                                                // A linked ticket is rejected before its date is
                                                // looked at.
                                                if (x.cticketbalance3.cticketid == null)
                                                {

                                                    return (x.cticketbalance3.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date && x.cticketbalance3.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date);

                                                }
                                                else
                                                {
                                                    return false;
                                                }
                                            }
                                            else
                                            {
                                                if (x.cticketbalance2.cticketid == null)
                                                {
                                                    return (x.cticketbalance2.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date && x.cticketbalance2.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date);


                                                }
                                                else
                                                {
                                                    return false;
                                                }

                                            }

                                        }
                                        else
                                        {

                                            if (x.cticketbalance1.cticketid == null)
                                            {
                                                return (x.cticketbalance1.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date && x.cticketbalance1.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date);


                                            }
                                            else
                                            {
                                                return false;
                                            }

                                        }
                                    }));


                                }
                                else
                                {
                                    // Only the end date is set: rows dated up to and including
                                    // that day are kept.
                                    if (StartDate == null)
                                    {
                                        MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(OriginalLookUpcticketbalances.Where(x =>
                                        {
                                            if (x.cticketbalance1 == null)
                                            {
                                                if (x.cticketbalance2 == null)
                                                {
                                                    if (x.cticketbalance3.cticketid == null)
                                                    {

                                                        // Convert.ToDateTime on a non-null DateTime? returns
                                                        // the wrapped value unchanged.
                                                        return (x.cticketbalance3.cticketbalancedate.Date <= Convert.ToDateTime(DueDate).Date);

                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }
                                                }
                                                else
                                                {
                                                    if (x.cticketbalance2.cticketid == null)
                                                    {
                                                        return (x.cticketbalance2.cticketbalancedate.Date <= Convert.ToDateTime(DueDate).Date);


                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }

                                                }

                                            }
                                            else
                                            {

                                                if (x.cticketbalance1.cticketid == null)
                                                {
                                                    return (x.cticketbalance1.cticketbalancedate.Date <= Convert.ToDateTime(DueDate).Date);


                                                }
                                                else
                                                {
                                                    return false;
                                                }

                                            }
                                        }));


                                    }
                                    else
                                    {
                                        // Both ends are set, so the range is inclusive; a start
                                        // later than the end keeps no rows.
                                        MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(OriginalLookUpcticketbalances.Where(x =>
                                        {
                                            if (x.cticketbalance1 == null)
                                            {
                                                if (x.cticketbalance2 == null)
                                                {
                                                    if (x.cticketbalance3.cticketid == null)
                                                    {

                                                        return (x.cticketbalance3.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date && x.cticketbalance3.cticketbalancedate.Date <= Convert.ToDateTime(DueDate).Date);

                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }
                                                }
                                                else
                                                {
                                                    if (x.cticketbalance2.cticketid == null)
                                                    {
                                                        return (x.cticketbalance2.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date && x.cticketbalance2.cticketbalancedate.Date <= Convert.ToDateTime(DueDate).Date);


                                                    }
                                                    else
                                                    {
                                                        return false;
                                                    }

                                                }

                                            }
                                            else
                                            {

                                                if (x.cticketbalance1.cticketid == null)
                                                {
                                                    return (x.cticketbalance1.cticketbalancedate.Date >= Convert.ToDateTime(StartDate).Date && x.cticketbalance1.cticketbalancedate.Date <= Convert.ToDateTime(DueDate).Date);


                                                }
                                                else
                                                {
                                                    return false;
                                                }

                                            }
                                        }));

                                    }
                                }

                                // Datedebut and Datefin mirror the chosen range, so the count and
                                // total below are computed from it.
                                Datedebut = StartDate;
                                Datefin = DueDate;
                                this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
                                // Same inclusive range test as the row filter, applied to every
                                // unlinked ticket of the flat list.
                                MyNbrCard = LookUPcticketbalances.Where(x =>
                                {

                                    if (x.cticketid == null)
                                    {
                                        if (x.cticketbalancedate.Date >= Convert.ToDateTime(Datedebut).Date && x.cticketbalancedate.Date <= Convert.ToDateTime(datefin).Date)
                                        {
                                            return true;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }



                                }).Count();

                                Mytotalttc = LookUPcticketbalances.Where(x =>
                                {
                                    if (x.cticketid == null)
                                    {
                                        if (x.cticketbalancedate.Date >= Convert.ToDateTime(Datedebut).Date && x.cticketbalancedate.Date <= Convert.ToDateTime(datefin).Date)
                                        {
                                            return true;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }).Select(x => x.totalttc).Sum();

                            }

                        }

                        break;
                    default:
                        // An unknown keyword clears the base collection's filter without touching
                        // the card rows; the count and total keep their previous values.
                        FilterExpression = null;
                        break;
                }

                // The setters already raise these. On the paths that do not assign them, this only
                // notifies bindings again with the unchanged values.
                this.RaisePropertyChanged(x => x.MyNbrCard);
                this.RaisePropertyChanged(x => x.Mytotalttc);




            }
            catch (Exception ex)
            {

                // Any failure, a null parameter included, ends up here in a plain WPF message box.
                MessageBox.Show($"{ex.Message}");

            }


        }

        /// <summary>
        /// Detail lines of the cash register's current ticket, copied from DefaultCaisse after each
        /// sale action in this class.
        /// </summary>
        List<detcticket> _LookUpdetctickets;
        public List<detcticket> LookUpdetctickets
        {
            get { return _LookUpdetctickets; }
            set
            {
                _LookUpdetctickets = value;
                this.RaisePropertyChanged(x => x.LookUpdetctickets);
            }
        }
        /// <summary>
        /// A new command object wrapping Getvbarcode is returned on every read of the property.
        /// </summary>
        public System.Windows.Input.ICommand GetvbarcodeCommand
        {
            get
            {
                return new Command(Getvbarcode, true);
            }
        }

        /// <summary>
        /// Barcode text box handed over by the view. BarcodeKeyDown, Valider and AffecterAll read
        /// or clear it, so it must be set before any of them runs.
        /// </summary>
        System.Windows.Controls.TextBox Vbarcode;
        /// <summary>
        /// Expects the barcode TextBox as its parameter; it is stored and then given keyboard
        /// focus. Keyboard.Focus moves keyboard focus whether or not the box already had logical
        /// focus.
        /// </summary>
        public void Getvbarcode(object obj)
        {
            if (obj != null)
            {
                Vbarcode = obj as System.Windows.Controls.TextBox;
                if (Vbarcode.IsFocused)
                {
                    Vbarcode.Focus();
                }
                System.Windows.Input.Keyboard.Focus(Vbarcode);
            }

        }
        public System.Windows.Input.ICommand BarcodeKeyDownCommand
        {
            get
            {
                return new Command(BarcodeKeyDown, true);
            }
        }

        /// <summary>
        /// Sends the scanned text to DefaultCaisse, lets it add the item, then copies back the
        /// detail lines and totals. The order matters: BarCode must be set before
        /// DefaultCaisse.BarcodeKeyDown reads it, and the text box is cleared only after that call.
        /// chargerticket then reloads the scale tickets, and focus returns to the box for the next
        /// scan.
        /// </summary>
        public void BarcodeKeyDown(object obj)
        {
            try
            {
                // Zeroed first, so a failure in the register call leaves zero rather than the
                // previous sale's values.
                Mytotalqte = 0;
                MyNbrligne = 0;
                caisseViewModel.DefaultCaisse.BarCode = Vbarcode.Text;
                caisseViewModel.DefaultCaisse.BarcodeKeyDown(null);
                LookUpdetctickets = caisseViewModel.DefaultCaisse.LookUpdetctickets;

                this.RaisePropertyChanged(x => x.LookUpdetctickets);
                MyNbrligne = caisseViewModel.DefaultCaisse.MyNbrligne;
                Mytotalqte = caisseViewModel.DefaultCaisse.Mytotalqte;
                // TotalNet is the register's current ticket total, not a sum over the scale
                // tickets.
                TotalNet = caisseViewModel.DefaultCaisse.CurrentCtickt.totalttc;
                this.RaisePropertyChanged(x => x.MyNbrligne);
                this.RaisePropertyChanged(x => x.Mytotalqte);
                this.RaisePropertyChanged(x => x.TotalNet);
                Vbarcode.Text = null;
                // griddet is set only after the view calls GetgriddetCommand. When the grid has
                // rows, index 0 puts the first detail line under selection.
                if (griddet != null)
                {
                    if (griddet.Items.Count > 0)
                    {
                        griddet.SelectedIndex = 0;
                    }

                }
                chargerticket();
                Vbarcode.Focus();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        public System.Windows.Input.ICommand GetgriddetCommand
        {
            get
            {
                return new Command(Getgriddet, true);
            }
        }
        /// <summary>
        /// Detail grid handed over by the view. It stays null until Getgriddet runs, and every use
        /// checks for that.
        /// </summary>
        System.Windows.Controls.DataGrid griddet;
        /// <summary>
        /// A parameter that is not a DataGrid leaves griddet null through the as cast; any
        /// exception here is swallowed without a message.
        /// </summary>
        public void Getgriddet(object obj)
        {
            try
            {
                if (obj != null)
                {

                    griddet = obj as System.Windows.Controls.DataGrid;


                }
            }
            catch (Exception ex)
            {
            }


        }
        /// <summary>
        /// Number of the register's current ticket, as text. It is set in the constructor and not
        /// updated again by this class.
        /// </summary>
        public string Numeroticket
        {
            get;
            set;
        }
        /// <summary>
        /// These three mirror DefaultCaisse after each sale action. They have no change
        /// notification of their own, so each assignment is followed by an explicit
        /// RaisePropertyChanged.
        /// </summary>
        public decimal TotalNet { get; set; }
        public decimal Mytotalqte { get; set; }
        public decimal MyNbrligne { get; set; }
        /// <summary>
        /// Returns to the cash register screen through DefaultCaisse.ShowCaisse; MyClose2 does the
        /// same.
        /// </summary>
        [Command()]
        public void Confirmer(object obj)
        {
            try
            {
                caisseViewModel.DefaultCaisse.ShowCaisse();



            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }



        }
        /// <summary>
        /// Number of unlinked scale tickets in the current date range, or of all unlinked tickets
        /// after a reload.
        /// </summary>
        int _Mynbrcard;
        public int MyNbrCard
        {
            get { return _Mynbrcard; }
            set
            {
                // The notification is raised even when the value is unchanged, so assigning the
                // same count still refreshes bindings.
                if (_Mynbrcard != value)
                {
                    _Mynbrcard = value;
                }
                this.RaisePropertyChanged(x => x.MyNbrCard);
            }
        }
        /// <summary>
        /// Sum of totalttc over the same tickets that MyNbrCard counts.
        /// </summary>
        decimal _Mytotalttc;
        public decimal Mytotalttc
        {
            get { return _Mytotalttc; }
            set
            {
                if (_Mytotalttc != value)
                {
                    _Mytotalttc = value;
                }
                this.RaisePropertyChanged(x => x.Mytotalttc);
            }
        }
        /// <summary>
        /// Progress dialog of the current import; chargerticket creates a new one on each call that
        /// finds files.
        /// </summary>
        ProgressDialog pb;
        /// <summary>
        /// Imports every non-empty *.txt file in mydbinit.cheminimportbalance whose name has at
        /// least eight characters before the extension and is not already in the database. It then
        /// reloads the unlinked tickets and regroups them into rows of four. Each file is written
        /// in its own context and transaction, so a failing file is rolled back and reported while
        /// the loop goes on. An empty folder path stops the method before the reload; a folder
        /// without files skips the import but still reloads.
        /// </summary>
        [Command()]
        public void chargerticket()
        {
            try
            {
                string folderPath = mydbinit.cheminimportbalance;
                if (string.IsNullOrEmpty(folderPath))
                {
                    DXMessageBox.Show("Verifier chemin dossier import");
                    return;
                }
                // files feeds the loop; the Length check lists the folder a second time.
                string[] files = Directory.GetFiles(folderPath, "*.txt");
                if (Directory.GetFiles(folderPath, "*.txt").Length != 0)
                {
                    // The progress range runs from 1 to the number of files, but the counter below
                    // advances only for files that were attempted, so it stops short when some
                    // files were skipped.
                    pb = new ProgressDialog();
                    try
                    {
                        pb.SetProgressProprity(1, files.Count(), false);
                        pb.Show();
                        int line = 1;
                        foreach (string filepath in files)
                        {

                            // Opening and closing the file right away makes a file still locked by
                            // another process throw here. That exception leaves the loop through
                            // the outer catch, so no further files are imported in this call.
                            System.IO.File.OpenRead(filepath).Dispose();
                            FileInfo fileInfo = new FileInfo(filepath);
                            // Empty files are skipped and left in the folder; nothing in this
                            // method removes any file.
                            if (fileInfo.Length != 0)
                            {
                                string[] lines = System.IO.File.ReadAllLines(filepath);
                                // Removes the last four characters of the file name, the ".txt"
                                // extension.
                                string balanceticketname = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4);
                                if (balanceticketname.Trim().Length < 8) continue;

                                // The first two characters of the name are the scale code and the
                                // next six are the ticket number. For a file named "XY000123.txt"
                                // this gives codebalance "XY" and number "000123". A name shorter
                                // than eight characters before the extension is skipped above.
                                string codebalance = balanceticketname.Trim().Substring(0, 2);
                                string mynumero = balanceticketname.Trim().Substring(2, 6);
                                // Duplicate check on name, number and scale code through the
                                // long-lived context, without tracking. An already imported file
                                // is skipped silently and does not advance the progress.
                                if (mycontext.cticketbalances.AsNoTracking().Any(x => x.cticketname == balanceticketname && x.cticketbalancenumero == mynumero.Trim() && x.codebalance == codebalance) == false)
                                {
                                    // A fresh context per file means a failure cannot leave
                                    // pending entities behind to be saved with the next file.
                                    using (var contex = new departmentContext())
                                    {
                                        try
                                        {
                                            // The transaction covers both the header save and the
                                            // detail save, so a failure between them removes the
                                            // header too.
                                            contex.Database.BeginTransaction();
                                            string FirstLine = lines[0].Trim();
                                            // The ticket date is the file's creation time on disk,
                                            // not anything read from its content. Journal and site
                                            // come from the current cash journal, and both totals
                                            // start at zero; this method never recalculates them.
                                            cticketbalance ticc = new cticketbalance()
                                            {

                                                cticketname = balanceticketname,
                                                cticketbalancedate = fileInfo.CreationTime,
                                                cticketbalancenumero = mynumero.Trim(),
                                                codebalance = codebalance,
                                                datecreation = DateTime.Now,
                                                journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid,
                                                siteid = mydbinit.CurrentJournalCaisse.siteid,
                                                totalqte = 0,
                                                totalttc = 0,

                                            };
                                            contex.cticketbalances.Add(ticc);
                                            // The header is saved first so that it has a generated
                                            // id. That id, set on the saved entity, is used as the
                                            // foreign key for the detail rows.
                                            contex.SaveChanges();
                                            cticketbalance tic = ticc;


                                            // Each line is one item: a five-character scale
                                            // product code followed by the quantity digits. A line
                                            // shorter than five characters throws in Substring,
                                            // which rolls back the whole file and shows its name
                                            // with the error.
                                            for (int i = 0; i < lines.Count(); i++)
                                            {
                                                string line1 = lines[i];
                                                string mycode = line1.Substring(0, 5);

                                                // The product is looked up through the long-lived
                                                // context; a line whose code matches no product is
                                                // skipped without notice.
                                                produit p = mycontext.produits.Where(x => x.codebalance == mycode).FirstOrDefault();
                                                if (p != null)
                                                {
                                                    string qty = line1.Substring(5);

                                                    // A decimal point goes after the first two quantity
                                                    // digits: "0125" becomes "01.25", which reads as
                                                    // 1.25. Convert.ToDecimal parses with the current
                                                    // culture's decimal separator.
                                                    qty = qty.Insert(2, ".");
                                                    decimal ttc = p.ttc_vente;
                                                    // The line total is the product's current selling
                                                    // price times the quantity, for example 8.00 × 1.25
                                                    // = 10.00. The price comes from the product table,
                                                    // not from the file.
                                                    decimal tottc = ttc * Convert.ToDecimal(qty);
                                                    contex.detcticketbalances.Add(new detcticketbalance()
                                                    {
                                                        cticketbalanceid = tic.cticketbalanceid,
                                                        codebalance = mycode,
                                                        produitlibelle = p.produitlibelle,
                                                        qte = Convert.ToDecimal(qty),
                                                        ttc = ttc,
                                                        totalttc = tottc


                                                    });
                                                }



                                            }


                                            // The second save writes the detail rows; the commit
                                            // then makes the header and its details visible
                                            // together.
                                            contex.SaveChanges();
                                            contex.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            // The rollback undoes the header insert as well. The
                                            // file stays in the folder, so the next call tries it
                                            // again.
                                            contex.Database.RollbackTransaction();
                                            DXMessageBox.Show(balanceticketname + " : " + ex.Message);


                                        }

                                    }


                                    // Advanced after each attempted import, whether it committed
                                    // or rolled back.
                                    line++;
                                    pb.UpdateProgress(line);

                                }




                            }




                        }


                    }
                    catch (Exception ex)
                    {
                        // An error outside a file's transaction, such as a locked file, ends the
                        // loop here without a message. The finally block closes the dialog, and
                        // the reload below still runs.
                        pb.Close();
                    }
                    finally
                    {
                        pb.Close();
                    }
                }
                // The base refresh reloads the DevExpress entity list under the filter set in the
                // constructor.
                base.Refresh();
                // Flat list of the tickets with no linked sales ticket, oldest id first, read
                // without tracking.
                LookUPcticketbalances = new ObservableCollection<cticketbalance>(mycontext.cticketbalances.AsNoTracking().Where(x => x.cticket == null).OrderBy(x => x.cticketbalanceid));
                this.RaisePropertyChanged(x => x.LookUPcticketbalances);

                // Rows are built in descending ticket-number order. The numbers are strings, so
                // they compare as text, which matches numeric order only when all numbers have the
                // same length.
                List<cticketbalance> data = LookUPcticketbalances.OrderByDescending(x => x.cticketbalancenumero).ToList();

                MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>();
                int ii = 1;
                // Groups four tickets per row, with Id counting from 1; the last row takes
                // whatever is left. For 10 tickets, i=0 and i=4 give full rows, and at i=8 only
                // index 9 remains valid, so the third row gets two cards. No tickets give no rows.
                for (int i = 0; i < data.Count(); i += 4)
                {
                    if ((i + 3) <= (data.Count() - 1))
                    {
                        MyLookUpcticketbalances.Add(new Mycticketbalance { Id = ii, cticketbalance1 = data[i], cticketbalance2 = data[i + 1], cticketbalance3 = data[i + 2], cticketbalance4 = data[i + 3] });

                    }
                    else if ((i + 2) <= (data.Count() - 1))
                    {
                        MyLookUpcticketbalances.Add(new Mycticketbalance { Id = ii, cticketbalance1 = data[i], cticketbalance2 = data[i + 1], cticketbalance3 = data[i + 2] });
                    }
                    else if ((i + 1) <= (data.Count() - 1))
                    {
                        MyLookUpcticketbalances.Add(new Mycticketbalance { Id = ii, cticketbalance1 = data[i], cticketbalance2 = data[i + 1] });
                    }
                    else
                    {
                        MyLookUpcticketbalances.Add(new Mycticketbalance { Id = ii, cticketbalance1 = data[i] });
                    }
                    ii++;
                }

                this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
                // Count and total cover every unlinked ticket with no date range; for an empty
                // list both are zero.
                MyNbrCard = LookUPcticketbalances.Where(x => x.cticketid == null).Count();
                Mytotalttc = LookUPcticketbalances.Where(x => x.cticketid == null).Select(x => x.totalttc).Sum();

                this.RaisePropertyChanged(x => x.MyNbrCard);
                this.RaisePropertyChanged(x => x.Mytotalttc);






                // Same collection instance as MyLookUpcticketbalances. Filtering replaces
                // MyLookUpcticketbalances with a new collection instead of editing this one, so
                // this reference keeps the full set for FilterDate to start from.
                OriginalLookUpcticketbalances = MyLookUpcticketbalances;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);


            }
        }

        /// <summary>
        /// Imports a second file layout: the first line identifies the ticket, and the detail lines
        /// are semicolon-separated fields. Unlike chargerticket, it does not sort the reload, does
        /// not update the count and total, and does not set OriginalLookUpcticketbalances. A failed
        /// file is rolled back without a message.
        /// </summary>
        public void chargerticket2()
        {
            try
            {
                string folderPath = mydbinit.cheminimportbalance;
                if (string.IsNullOrEmpty(folderPath))
                {
                    DXMessageBox.Show("Verifier chemin dossier import");
                    return;
                }
                string[] files = Directory.GetFiles(folderPath, "*.txt");
                // The dialog is created and shown even when the folder holds no files.
                pb = new ProgressDialog();
                try
                {
                    pb.SetProgressProprity(1, files.Count(), false);
                    pb.Show();
                    int line = 1;

                    foreach (string filepath in files)
                    {

                        System.IO.File.OpenRead(filepath).Dispose();
                        FileInfo fileInfo = new FileInfo(filepath);
                        if (fileInfo.Length != 0)
                        {
                            string[] lines = System.IO.File.ReadAllLines(filepath);
                            string balanceticketname = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4);
                            if (balanceticketname.Trim().Length < 8) continue;

                            string codebalance = balanceticketname.Trim().Substring(0, 2);
                            string mynumero = balanceticketname.Trim().Substring(2, 6);
                            if (mycontext.cticketbalances.AsNoTracking().Any(x => x.cticketname == balanceticketname && x.cticketbalancenumero == mynumero.Trim() && x.codebalance == codebalance) == false)
                            {
                                using (var contex = new departmentContext())
                                {
                                    try
                                    {
                                        contex.Database.BeginTransaction();
                                        string FirstLine = lines[0].Trim();
                                        cticketbalance ticc = new cticketbalance()
                                        {
                                            cticketname = balanceticketname,
                                            cticketbalancedate = fileInfo.CreationTime,
                                            cticketbalancenumero = mynumero.Trim(),
                                            codebalance = codebalance,
                                            datecreation = DateTime.Now,
                                            journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid,
                                            siteid = mydbinit.CurrentJournalCaisse.siteid,
                                            totalqte = 0,
                                            totalttc = 0,

                                        };
                                        contex.cticketbalances.Add(ticc);
                                        contex.SaveChanges();
                                        // Detail rows are attached to the ticket that
                                        // Getticketbalance returns for the first line of the file,
                                        // not directly to ticc.
                                        cticketbalance tic = cticketbalance.Getticketbalance(contex.cticketbalances, FirstLine);


                                        // The first two lines are skipped. The fields are code,
                                        // label, quantity, unit price and line total, and the last
                                        // three carry three implied decimals, so "1250" becomes
                                        // "1.250". A field shorter than three characters makes
                                        // Insert throw and rolls back the file.
                                        for (int i = 2; i < lines.Count(); i++)
                                        {
                                            string[] Words = lines[i].Split(';');
                                            string qty = Words[2].Insert(Words[2].Length - 3, ".");
                                            string pv = Words[3].Insert(Words[3].Length - 3, ".");
                                            string totalttc = Words[4].Insert(Words[4].Length - 3, ".");
                                            contex.detcticketbalances.Add(new detcticketbalance()
                                            {
                                                cticketbalanceid = tic.cticketbalanceid,
                                                codebalance = Words[0],
                                                produitlibelle = Words[1],
                                                qte = Convert.ToDecimal(qty),
                                                ttc = Convert.ToDecimal(pv),
                                                totalttc = Convert.ToDecimal(totalttc)


                                            });



                                        }


                                        contex.SaveChanges();
                                        contex.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        // The failure stays silent here: the file is rolled back
                                        // and left for the next call.
                                        contex.Database.RollbackTransaction();


                                    }

                                }


                                line++;
                                pb.UpdateProgress(line);

                            }




                        }




                    }

                    // The reload is inside the same try block, so an error during the loop skips
                    // it.
                    base.Refresh();
                    LookUPcticketbalances = new ObservableCollection<cticketbalance>(mycontext.cticketbalances.AsNoTracking().Where(x => x.cticket == null));
                    this.RaisePropertyChanged(x => x.LookUPcticketbalances);

                    // Kept in the order the query returns; there is no explicit sort.
                    List<cticketbalance> data = LookUPcticketbalances.ToList();
                    MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>();
                    int ii = 1;
                    for (int i = 0; i < data.Count(); i += 4)
                    {
                        if ((i + 3) <= (data.Count() - 1))
                        {
                            MyLookUpcticketbalances.Add(new Mycticketbalance { Id = ii, cticketbalance1 = data[i], cticketbalance2 = data[i + 1], cticketbalance3 = data[i + 2], cticketbalance4 = data[i + 3] });

                        }
                        else if ((i + 2) <= (data.Count() - 1))
                        {
                            MyLookUpcticketbalances.Add(new Mycticketbalance { Id = ii, cticketbalance1 = data[i], cticketbalance2 = data[i + 1], cticketbalance3 = data[i + 2] });
                        }
                        else if ((i + 1) <= (data.Count() - 1))
                        {
                            MyLookUpcticketbalances.Add(new Mycticketbalance { Id = ii, cticketbalance1 = data[i], cticketbalance2 = data[i + 1] });
                        }
                        else
                        {
                            MyLookUpcticketbalances.Add(new Mycticketbalance { Id = ii, cticketbalance1 = data[i] });
                        }
                        ii++;
                    }

                    this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);

                }
                catch (Exception ex)
                {
                    pb.Close();
                }
                finally
                {
                    pb.Close();
                }

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Search text bound to the view; cleared after an empty search.
        /// </summary>
        public string Myfilter { get; set; }

        /// <summary>
        /// Empty text reloads everything through chargerticket. Otherwise a row stays when its
        /// first card's number contains the text, an ordinal, case-sensitive match. Narrowing
        /// starts from the rows on screen, so successive searches add up and also stack on a date
        /// filter; only an empty search brings back the full list.
        /// </summary>
        [Command()]
        public void filter(string myfilter)
        {
            try
            {
                if (string.IsNullOrEmpty(myfilter))
                {
                    chargerticket();
                    Myfilter = null;
                    this.RaisePropertyChanged(x => x.Myfilter);
                }
                else
                {
                    MyLookUpcticketbalances = new ObservableCollection<Mycticketbalance>(MyLookUpcticketbalances.Where(x =>
                    {
                        if (x.cticketbalance1 != null)
                        {
                            return x.cticketbalance1.cticketbalancenumero.Contains(myfilter);
                        }
                        else
                        {
                            return x.cticketbalance2.cticketbalancenumero.Contains(myfilter);
                        }
                    }));
                    this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
                }

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }
        }


        /// <summary>
        /// Client of the current sale, copied from DefaultCaisse.
        /// </summary>
        client selectedclient;
        public client Selectedclient
        {
            get { return selectedclient; }
            // An equal reference is ignored, so setting the same client raises nothing;
            // ChoixClient raises the change again on its own.
            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;

                this.RaisePropertyChanged(x => x.Selectedclient);



            }





        }
        /// <summary>
        /// Requires the cash register right "012", checked through mydbinit.verifdroitcaisse;
        /// without it the method returns before opening the dialog. The search dialog works on
        /// DefaultCaisse directly, and only a true dialog result applies the client there and
        /// copies it into this view model.
        /// </summary>
        [Command()]
        public void ChoixClient()
        {
            try
            {

                if (mydbinit.verifdroitcaisse("012") == false)
                {
                    return;
                }
                var CaisseViewmodel = caisseViewModel.DefaultCaisse;
                var result = new SearshClientView
                {
                    DataContext = CaisseViewmodel
                }.ShowDialog();
                if (result == true)
                {
                    CaisseViewmodel.myrefreshClient(CaisseViewmodel.Selectedclient);
                    Selectedclient = caisseViewModel.DefaultCaisse.Selectedclient;
                    this.RaisePropertyChanged(x => x.Selectedclient);
                }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Ticket that deleteticket and Valider act on. It is set from a row selection or directly
        /// from a card through SetCticketbalance.
        /// </summary>
        cticketbalance SelectedCticketBalance { get; set; }

        Mycticketbalance _myselectedcticketbalance;
        public Mycticketbalance Myselectedcticketbalance
        {
            get { return _myselectedcticketbalance; }
            // The setter selects the last non-null card in the row, because each later check
            // overwrites the earlier one; a row with two cards selects cticketbalance2. A null row
            // clears the selection.
            set
            {
                if (_myselectedcticketbalance == value)
                    return;
                _myselectedcticketbalance = value;
                SelectedCticketBalance = null;
                if (_myselectedcticketbalance != null)
                {
                    try
                    {
                        if (_myselectedcticketbalance.cticketbalance1 != null)
                        {
                            SelectedCticketBalance = _myselectedcticketbalance.cticketbalance1;
                        }
                        if (_myselectedcticketbalance.cticketbalance2 != null)
                        {
                            SelectedCticketBalance = _myselectedcticketbalance.cticketbalance2;
                        }
                        if (_myselectedcticketbalance.cticketbalance3 != null)
                        {
                            SelectedCticketBalance = _myselectedcticketbalance.cticketbalance3;
                        }
                        if (_myselectedcticketbalance.cticketbalance4 != null)
                        {
                            SelectedCticketBalance = _myselectedcticketbalance.cticketbalance4;
                        }
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);

                    }
                }

                this.RaisePropertyChanged(x => x.SelectedCticketBalance);



            }





        }

        /// <summary>
        /// Selects a single card passed in by the view; a parameter of another type sets the
        /// selection to null through the as cast.
        /// </summary>
        public void SetCticketbalance(object obj)
        {
            try
            {
                if (obj != null)
                {
                    try
                    {
                        SelectedCticketBalance = obj as cticketbalance;
                        this.RaisePropertyChanged(x => x.SelectedCticketBalance);
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message);

                    }
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }


        }

        /// <summary>
        /// Only calls the base refresh; it neither imports files nor rebuilds the card rows, both
        /// of which chargerticket does.
        /// </summary>
        public override void Refresh()
        {

            base.Refresh();
        }
        /// <summary>
        /// Deletes the selected scale ticket after confirmation, and only when it is not yet linked
        /// to a sales ticket. The delete goes through the shared mydbinit.mycontext; because the
        /// ticket was read without tracking, Remove attaches it in the Deleted state.
        /// </summary>
        [Command()]
        public void deleteticket()
        {
            try
            {
                if (SelectedCticketBalance == null)
                {
                    return;
                }
                if (SelectedCticketBalance.cticketid != null)
                {
                    return;
                }



                string msg = Localization.ViewResources.Confirmation_Delete_row;
                // The dialog result is compared by its name, so only an explicit No cancels the
                // delete.
                if (DXMessageBox.Show("Confirmation", msg, MessageBoxButton.YesNo).ToString() == "No")
                {

                    return;

                }
                try
                {

                    mydbinit.mycontext.Database.BeginTransaction();
                    mydbinit.mycontext.Remove(SelectedCticketBalance);
                    mydbinit.mycontext.SaveChanges();
                    mydbinit.mycontext.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // Detaching before the rollback stops the shared context from trying the
                    // delete again on its next SaveChanges. The error itself is not shown.
                    mydbinit.mycontext.Entry(SelectedCticketBalance).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    mydbinit.mycontext.Database.RollbackTransaction();

                }
                // The reload runs whether or not the delete succeeded.
                chargerticket();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }


        }
        /// <summary>
        /// Turns the selected unlinked scale ticket into lines of the register's current sale
        /// through DefaultCaisse.creerticket, mirrors the register's lines and totals, then
        /// reloads. A ticket that is already linked is ignored. Vbarcode must have been set by the
        /// view, since this method clears it and focuses it again.
        /// </summary>
        [Command()]
        public void Valider()
        {
            try
            {
                if (SelectedCticketBalance == null)
                {
                    return;
                }
                if (SelectedCticketBalance.cticketid != null)
                {
                    return;
                }
                MyNbrligne = 0;
                MyNbrligne = 0;
                caisseViewModel.DefaultCaisse.creerticket(SelectedCticketBalance);
                LookUpdetctickets = caisseViewModel.DefaultCaisse.LookUpdetctickets;

                this.RaisePropertyChanged(x => x.LookUpdetctickets);
                MyNbrligne = caisseViewModel.DefaultCaisse.MyNbrligne;
                Mytotalqte = caisseViewModel.DefaultCaisse.Mytotalqte;
                TotalNet = caisseViewModel.DefaultCaisse.CurrentCtickt.totalttc;
                this.RaisePropertyChanged(x => x.MyNbrligne);
                this.RaisePropertyChanged(x => x.Mytotalqte);
                this.RaisePropertyChanged(x => x.TotalNet);
                Vbarcode.Text = null;
                if (griddet != null)
                {
                    if (griddet.Items.Count > 0)
                    {
                        griddet.SelectedIndex = 0;
                    }

                }
                chargerticket();
                Vbarcode.Focus();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Hands every unlinked ticket of the flat list to creerticket one by one, regardless of
        /// the date filter. All of them have a null cticketid, so the descending sort sees equal
        /// keys and, since LINQ ordering is stable, keeps the ascending id order from
        /// chargerticket.
        /// </summary>
        [Command()]
        public void AffecterAll()
        {
            try
            {

                MyNbrligne = 0;
                MyNbrligne = 0;
                foreach (cticketbalance item in LookUPcticketbalances.Where(x => x.cticketid == null).OrderByDescending(x=>x.cticketid))
                {
                    caisseViewModel.DefaultCaisse.creerticket(item);
                }
                LookUpdetctickets = caisseViewModel.DefaultCaisse.LookUpdetctickets;

                this.RaisePropertyChanged(x => x.LookUpdetctickets);
                MyNbrligne = caisseViewModel.DefaultCaisse.MyNbrligne;
                Mytotalqte = caisseViewModel.DefaultCaisse.Mytotalqte;
                TotalNet = caisseViewModel.DefaultCaisse.CurrentCtickt.totalttc;
                this.RaisePropertyChanged(x => x.MyNbrligne);
                this.RaisePropertyChanged(x => x.Mytotalqte);
                this.RaisePropertyChanged(x => x.TotalNet);
                // Unlike Valider, this method does not return focus to the barcode box afterwards.
                Vbarcode.Text = null;
                if (griddet != null)
                {
                    if (griddet.Items.Count > 0)
                    {
                        griddet.SelectedIndex = 0;
                    }

                }
                chargerticket();

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same action as Confirmer: goes back to the cash register screen.
        /// </summary>
        [Command()]
        public void MyClose2()
        {
            try
            {
                caisseViewModel.DefaultCaisse.ShowCaisse();



            }
            catch (Exception ex)
            {



                DXMessageBox.Show(ex.Message);



            }



        }


        /// <summary>
        /// Full set of rows from the last chargerticket; FilterDate always rebuilds the displayed
        /// rows from it.
        /// </summary>
        ObservableCollection<Mycticketbalance> OriginalLookUpcticketbalances { get; set; }


        ObservableCollection<Mycticketbalance> _MylookUpcticketbalances;
        public ObservableCollection<Mycticketbalance> MyLookUpcticketbalances
        {
            get { return _MylookUpcticketbalances; }
            set
            {
                // Assigning the same instance is ignored; a new instance raises the change here.
                if (_MylookUpcticketbalances == value)
                    return;
                _MylookUpcticketbalances = value;


                this.RaisePropertyChanged(x => x.MyLookUpcticketbalances);
            }
        }
        ObservableCollection<cticketbalance> _lookUPcticketbalances;
        /// <summary>
        /// Flat list of unlinked tickets from the last reload. Row filters only read it, while the
        /// counts, the totals and AffecterAll work from it.
        /// </summary>
        public ObservableCollection<cticketbalance> LookUPcticketbalances
        {
            get { return _lookUPcticketbalances; }
            set
            {
                if (_lookUPcticketbalances == value)
                    return;
                _lookUPcticketbalances = value;


                this.RaisePropertyChanged(x => x.LookUPcticketbalances);
            }
        }

    }
}
