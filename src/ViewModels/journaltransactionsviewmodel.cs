/*
 * Sets up the state of a DevExpress MVVM view model: a lazily created departmentContext, a default
 * view id picked from Lookupviews, two fixed lists of Actionitem choices, and a date range. The
 * constructor fills these in a set order and raises change notifications so that bound controls
 * see the new lists. One list holds single-letter operation codes, and the other holds table
 * identifiers, each paired with a display label. Backing fields for log entries, old/new item
 * lists, selections and grouping options start out empty or at their defaults.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static System.Collections.Specialized.BitVector32;
using Syncfusion.Data;
using DevExpress.Xpf.Editors.Helpers;
using System.Diagnostics.Metrics;
using System.Net.Mail;
using System.Net.Http;
using FastReport.Utils;
using System.Numerics;
using System.Net.Http.Json;
using Dapper;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public partial class journaltransactionsviewModel : DevExpress.Mvvm.ViewModelBase
    {
        private departmentContext _context;
        private int _Myviewid;

        /// <summary>
        /// The getter creates a departmentContext on first access and caches it in _context, so
        /// later reads return that same instance. Assigning null makes the next read build a fresh
        /// one.
        /// </summary>
        protected departmentContext mycontext
        {
            get 
            { 
                return _context ?? (_context = new departmentContext()); 
            }
            set 
            { 
                _context = value;
                // The name is passed as a string, so it must match the property name exactly or
                // bindings to mycontext will not refresh.
                RaisePropertyChanged("mycontext"); 
            }
        }
        public journaltransactionsviewModel()
        {

            Classename = "journaltransactionView";
            this.RaisePropertyChanged(x => x.Classename);
            // The first view flagged isdefault wins. If Lookupviews is null, the ?. chain yields
            // null and the fallback runs, which also yields null, so Myviewid keeps its default.
            var viewid = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
            if (viewid != null)
            {
                Myviewid = viewid.masterviewid;
            }
            else
            {
                // This fallback runs only when no default view exists, and it takes the first view
                // flagged standard.
                var _viewid = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                if (_viewid != null)
                {
                    Myviewid = _viewid.masterviewid;
                    this.RaisePropertyChanged(x => x.Myviewid);
                }
            }
            // Id holds the one-letter operation code (I, U or D), and Name holds the label shown
            // to the user.
            _lstaction = new List<Actionitem> { 
                new Actionitem(){Id="I",Name="Insertion"},
                new Actionitem(){Id="U",Name="Modification"},
                new Actionitem(){Id="D",Name="Suppression"}



            };
            // The backing field was assigned directly, and a field write raises no event, so the
            // change is announced by hand.
            this.RaisePropertyChanged(x => x.lstaction);
            // Id holds the table key and Name its display label. Entries appear in the order
            // listed here.
            _lsttable = new List<Actionitem> { 
                new Actionitem(){Id="produits",Name="Produit"},
                new Actionitem(){Id="clients",Name="Client"},
                new Actionitem(){Id="fournisseurs",Name="Fournisseur"},
                new Actionitem(){Id="stocks",Name="Stock"},
                new Actionitem(){Id="fdeviss",Name="Devis Achat"}, 
                new Actionitem(){Id="detfdeviss",Name="Detail Devis Achat"},
                new Actionitem(){Id="cdeviss",Name="Devis Vente"},
                new Actionitem(){Id="detcdeviss",Name="Detail Devis Vente"},
                new Actionitem(){Id="fcommandes",Name="Commande Achat"}, 
                new Actionitem(){Id="detfcs",Name="Detail Commande Achat"},
                new Actionitem(){Id="ccommandes",Name="Commande Vente"},
                new Actionitem(){Id="detccs",Name="Detail Commande Vente"},
                new Actionitem(){Id="fbls",Name="Bon Livraision Achat"}, 
                new Actionitem(){Id="detfbls",Name="Detail Bon Livraision Achat"},
                new Actionitem(){Id="ffactures",Name="Facture Achat"},
                new Actionitem(){Id="detffactures",Name="Detail Facture Achat"},
                new Actionitem(){Id="fbrs",Name="Bon De Retoure Achat"},
                new Actionitem(){Id="detfbrs",Name="Detail Bon De Retoure Achat"},
                new Actionitem(){Id="favoirs",Name="Avoir Achat"},
                new Actionitem(){Id="detfavoirs",Name="Detail Avoir Achat"},
                new Actionitem(){Id="detccs",Name="Detail Commande Vente"},
                new Actionitem(){Id="cbls",Name="Bon De Livraision Vente"}, 
                new Actionitem(){Id="detcbls",Name="Detail Bon De Livraision Vente"},
                new Actionitem(){Id="cfactures",Name="Facture Vente"},
                new Actionitem(){Id="detcfactures",Name="Detail Facture Vente"},
                new Actionitem(){Id="cbrs",Name="Bon De Retoure Vente"},
                new Actionitem(){Id="detcbrs",Name="Detail Bon De Retoure Vente"},
                new Actionitem(){Id="cavoirs",Name="Avoir Vente"},
                new Actionitem(){Id="detcavoirs",Name="Detail Avoir Vente"},
                new Actionitem(){Id="ctickets",Name="Ticket Vente"},
                new Actionitem(){Id="detctickets",Name="Detail Ticket Vente"},
                new Actionitem(){Id="creglements",Name="Reglement Vente"},
                new Actionitem(){Id="creglementdets",Name="Detail Reglement Vente"},
                new Actionitem(){Id="freglements",Name="Reglement Achat"},
                new Actionitem(){Id="freglementdets",Name="Detail Reglement Achat"}



            };
            this.RaisePropertyChanged(x => x.lsttable);
            // DateTime.Now.Date drops the time of day, so both bounds start at midnight of the
            // current day.
            datedebut = DateTime.Now.Date;
            datefin = DateTime.Now.Date;
        }
        public virtual List<Column> Columns { get; set; }
        public string Classename { get; set; }
        bool _is_first = true;
        bool refrechcolumns = true;
        List<newolditem> _Listedetailloguser = new List<newolditem>();
        List<newolditem> _Listedetaillog = new List<newolditem>();
        List<Actionitem> _lsttable = new List<Actionitem>();
        List<Actionitem> _lstaction = new List<Actionitem>();
        List<newolditem> _lcopie = new List<newolditem>();
        public string _actionname = "";
        List<loggedaction> _Listelog = new List<loggedaction>();
        public string TypeGroupe { get; set; }
        public bool IsGroup { get; set; }
        public int TypefilterIndex { get; set; }

        /// <summary>
        /// These are public fields rather than properties, so writing to them raises no change
        /// notification.
        /// </summary>
        public bool _visolddata, _visnewdata;
        masterview _Selectedview;
        List<masterview> _view;
        private bool disposedValue;
        private string _Selectedoperation;
        private string _Selectedtable;
        /// <summary>
        /// The field is static, so one ProgressDialog reference is shared by every instance of this
        /// view model.
        /// </summary>
        static ProgressDialog pb;
    }
}
