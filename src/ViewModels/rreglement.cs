/*
 * Holds one payment record as a DevExpress ViewModelBase, so a bound view is told when the
 * notifying properties change. The constructor sets defaults: the three dates get the current
 * local time, modeid is 1, statusid is 2, typeid is 0, and banqueid is taken from the current
 * user's agencebid or falls back to 1. The ids use explicit protected backing fields. The amounts,
 * dates and text fields use the base class's expression-based property storage. The plain
 * auto-properties at the end raise no notifications at all.
 */
using DevExpress.Mvvm;
using System;

namespace Galvalia.ViewModels
{
    public class rreglement : ViewModelBase
    {

        /// <summary>
        /// These are the backing fields behind id, typeid, banqueid, modeid and statusid. A
        /// subclass that writes them directly skips SetProperty and raises no PropertyChanged.
        /// </summary>
        protected  long? _id;
        protected  int? _typeid;
        protected  int? _banqueid;
        protected  int? _modeid;
        protected  int? _statusid;

        /// <summary>
        /// The constructor assigns through the public setters, so each default goes through
        /// SetProperty. id is not assigned and stays null.
        /// </summary>
        public rreglement()
        {
            date = DateTime.Now;
            datecreation = DateTime.Now;
            this.echeance = DateTime.Now;
            modeid = 1;
            statusid = 2;
            // Example: if agencebid has no value, banqueid becomes 1. If it holds 3, banqueid
            // becomes 3.
            banqueid = mydbinit.CurrentUser.agencebid.HasValue ? mydbinit.CurrentUser.agencebid.Value : 1;
            typeid = 0;

        }
        /// <summary>
        /// SetProperty stores the value and raises PropertyChanged for id only when the value
        /// differs from the current one.
        /// </summary>
        public long? id { get => _id; set => SetProperty(ref _id, value, nameof(id)); }

        /// <summary>
        /// From multipleid onward, several members are plain auto-properties. Changing them does
        /// not notify a bound view.
        /// </summary>
        public long multipleid { get; set; } = 0;
        public int? typeid { get => _typeid; set => SetProperty(ref _typeid, value, nameof(typeid)); }
        public int? banqueid { get => _banqueid; set => SetProperty(ref _banqueid, value, nameof(banqueid)); }

        public int? modeid { get => _modeid; set => SetProperty(ref _modeid, value, nameof(modeid)); }
        public int? statusid { get => _statusid; set => SetProperty(ref _statusid, value, nameof(statusid)); }

        /// <summary>
        /// The expression form keeps the value in the base class's storage, keyed by property name.
        /// An unset decimal reads as 0 and an unset string reads as null.
        /// </summary>
        public decimal montant { get => GetProperty(() => montant); set => SetProperty(() => montant, value); }
        public decimal montantrs { get => GetProperty(() => montantrs); set => SetProperty(() => montantrs, value); }
        public DateTime datecreation { get => GetProperty(() => datecreation); set => SetProperty(() => datecreation, value); }
        public DateTime echeance { get => GetProperty(() => echeance); set => SetProperty(() => echeance, value); }
        public DateTime date { get => GetProperty(() => date); set => SetProperty(() => date, value); }
        public string numero { get => GetProperty(() => numero); set => SetProperty(() => numero, value); }

        public string raison { get => GetProperty(() => raison); set => SetProperty(() => raison, value); }
        public string tel { get => GetProperty(() => tel); set => SetProperty(() => tel, value); }
        public string banque { get => GetProperty(() => banque); set => SetProperty(() => banque, value); }
        public string description { get => GetProperty(() => description); set => SetProperty(() => description, value); }
        /// <summary>
        /// documentid, clientid, fournisseurid and journalcaisseid start at 0. journalcaisseid is
        /// nullable but does not start as null.
        /// </summary>
        public long documentid { get; set; } = 0;
        public long clientid { get; set; } = 0;
        public long fournisseurid { get; set; } = 0;
        public long? journalcaisseid { get; set; } = 0;
        /// <summary>
        /// The four action strings start empty, and nothing in this class reads or changes them.
        /// </summary>
        public string actionaffect { get; set; } = "";
        public string actionretenue { get; set; } = "";
        public string actiondelete { get; set; } = "";
        public string actioncancel { get; set; } = "";

    }
}
