/*
 * Builds a client's account history. Load runs seven no-tracking queries through one shared
 * context, one per document set (cdeviss, ccommandes, cbls, cfactures, creglements, cavoirs,
 * cbrs). Each query is filtered by client id and an optional date range, and sorted newest first.
 * Each result list then goes through its own mapper into Mouvement rows, and the seven collections
 * come back together as a tuple. The mappers read entity fields by name through the reflection
 * helpers at the end, so a missing or null field becomes a default value instead of an error.
 * Factures are put on the Debit side, while règlements, avoirs and BR rows go on the Credit side.
 */
using Galvalia.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Galvalia
{
    public class ClientMouvementsService
    {
        private Model.departmentContext _context;
        /// <summary>
        /// The context is created on first read and then reused. Every query in a Load call, and in
        /// later calls, goes through it until the setter replaces it.
        /// </summary>
        protected Model.departmentContext ctx
        {
            get { return _context ?? (_context = new Model.departmentContext()); }
            set
            {
                _context = value;
                // Subscribers to PropertyChanged are told about the swap under the name "ctx".
                RaisePropertyChanged("ctx");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }



        /// <summary>
        /// A null from or to drops that bound. The tuple order fixes which collection is which, so
        /// callers rely on that order.
        /// </summary>
        public (ObservableCollection<Mouvement> devis,
        ObservableCollection<Mouvement> commandes,
        ObservableCollection<Mouvement> bl,
        ObservableCollection<Mouvement> factures,
        ObservableCollection<Mouvement> reglements,
        ObservableCollection<Mouvement> avoirs,
        ObservableCollection<Mouvement> retour) Load(long clientId, DateTime? from, DateTime? to)
        {
            // These start as empty collections and are replaced by the mapped lists only after all
            // seven queries have run.
            var devis = new ObservableCollection<Mouvement>();
            var commandes = new ObservableCollection<Mouvement>();
            var bl = new ObservableCollection<Mouvement>();
            var factures = new ObservableCollection<Mouvement>();
            var reglements = new ObservableCollection<Mouvement>();
            var avoirs = new ObservableCollection<Mouvement>();
            var br = new ObservableCollection<Mouvement>();
            // Any exception is passed on to the caller, so no empty or partial lists are returned
            // when a query or a mapper fails.
            try
            {
   

            // Only the date part of the document timestamp is compared. A document timed
            // mid-afternoon on the `to` day still passes when `to` is that day at midnight. If
            // `from` carries a time of day, documents on that same day are left out, because their
            // date part sits at midnight, earlier than `from`.
            var dvs = ctx.cdeviss.AsNoTracking().Where(x => x.clientid == clientId &&
                      (from.HasValue ? x.cdevisdate.Date >= from : true) &&
                      (to.HasValue ? x.cdevisdate.Date <= to : true)).OrderByDescending(x=>x.cdevisdate).ToList();

            var cmds = ctx.ccommandes.AsNoTracking().Where(x => x.clientid == clientId &&
                       (from.HasValue ? x.ccommandedate.Date >= from : true) &&
                       (to.HasValue ? x.ccommandedate.Date <= to : true)).OrderByDescending(x => x.ccommandedate).ToList();

            // This list holds return documents (cbrs) and feeds br through MapBr. The delivery
            // notes are read into bls and feed bl.
            var brs = ctx.cbrs.AsNoTracking().Where(x => x.clientid == clientId &&
                       (from.HasValue ? x.cbrdate.Date >= from : true) &&
                       (to.HasValue ? x.cbrdate.Date <= to : true)).OrderByDescending(x => x.cbrdate).ToList();

            var bls = ctx.cbls.AsNoTracking().Where(x => x.clientid == clientId &&
                     (from.HasValue ? x.cbldate.Date >= from : true) &&
                     (to.HasValue ? x.cbldate.Date <= to : true)).OrderByDescending(x => x.cbldate).ToList();

            var fcts = ctx.cfactures.AsNoTracking().Where(x => x.clientid == clientId &&
                       (from.HasValue ? x.cfacturedate.Date >= from : true) &&
                       (to.HasValue ? x.cfacturedate.Date <= to : true)).OrderByDescending(x => x.cfacturedate).ToList();

            // Payments filter and sort on a property named date rather than a prefixed one like
            // the other sets.
            var regs = ctx.creglements.AsNoTracking().Where(x => x.clientid == clientId &&
                        (from.HasValue ? x.date.Date >= from : true) &&
                        (to.HasValue ? x.date.Date <= to : true)).OrderByDescending(x => x.date).ToList();

            var avs = ctx.cavoirs.AsNoTracking().Where(x => x.clientid == clientId &&
                        (from.HasValue ? x.cavoirdate.Date >= from : true) &&
                        (to.HasValue ? x.cavoirdate.Date <= to : true)).OrderByDescending(x => x.cavoirdate).ToList();
            

            // Select keeps the newest-first order of each query, and the collection copies the
            // items in that order.
            devis = new ObservableCollection<Mouvement>(dvs.Select(MapDevis));
            commandes = new ObservableCollection<Mouvement>(cmds.Select(MapCommande));
            bl = new ObservableCollection<Mouvement>(bls.Select(MapBL));
            factures = new ObservableCollection<Mouvement>(fcts.Select(MapFacture));
            reglements = new ObservableCollection<Mouvement>(regs.Select(MapReglement));
            avoirs = new ObservableCollection<Mouvement>(avs.Select(MapAvoir));
                 br = new ObservableCollection<Mouvement>(brs.Select(MapBr));
            }catch (Exception) { throw; }
            return (devis, commandes, bl, factures, reglements, avoirs,br);
        }

        /// <summary>
        /// The mappers take object and read properties by name. If an entity property is renamed,
        /// they quietly yield 0, empty text, false or DateTime.MinValue instead of failing to
        /// compile.
        /// </summary>
        private Mouvement MapDevis(object x) => new Mouvement
        {
            Type = "Devis",
            Documentid = GetLong(x,"cdevisid"),
            Date = GetDate(x, "cdevisdate"),
            Numero = GetString(x, "cdevisnumero"),
            Statut = Getbool(x, "transfere") ? "Confirmé" : "Non Confirmé",
            HT = GetDecimal(x, "totalnetht"),
            TTC = GetDecimal(x, "totalttc"),
        };

        private Mouvement MapCommande(object x) => new Mouvement
        {
            Type = "Commande",
            Documentid = GetLong(x, "ccommandeid"),
            Date = GetDate(x, "ccommandedate"),
            Numero = GetString(x, "ccommandenumero"),
            Statut = Getbool(x, "transfere") ? "Livrée" : "Non livrée",
            HT = GetDecimal(x, "totalnetht"),
            TTC = GetDecimal(x, "totalttc"),
        };
        /// <summary>
        /// The date falls back to a property named date when cbldate is absent or null, and the
        /// name lookups ignore case.
        /// </summary>
        private Mouvement MapBL(object x) => new Mouvement
        {
            Type = "BL",
            Documentid = GetLong(x, "cblid"),
            Date = GetDate(x, "cbldate","date","Date"),
            Numero = GetString(x, "cblnumero"),
            Statut = Getbool(x, "transfere") ? "Facturé" : "Non facturé",
            HT = GetDecimal(x, "totalnetht"),
            TTC = GetDecimal(x, "totalttc"),
        };

        /// <summary>
        /// An invoice counts as Payé when netapayer is at most 0.01, so a remainder of 0.005 still
        /// counts as paid. The whole TTC goes to Debit and Credit is 0.
        /// </summary>
        private Mouvement MapFacture(object x)
        {
            var ttc = GetDecimal(x, "totalttc");
            return new Mouvement
            {
                Type = "Facture",
                Documentid = GetLong(x, "cfactureid"),
                Date = GetDate(x, "cfacturedate","date","Date"),
                Numero = GetString(x, "cfacturenumero"),
                Statut = (GetDecimal(x, "netapayer") <= 0.01m) ? "Payé" : "Non Payé",
                HT = GetDecimal(x, "totalnetht"),
                TTC = ttc,
                ACOMPTE = GetDecimal(x, "acompte"),
                RESTE = GetDecimal(x, "netapayer"),
                Debit = ttc,
                Credit = 0
            };
        }

        /// <summary>
        /// Numero falls back to the creglementid text when numero is missing or blank. Statut
        /// compares the text of statutreglementid: only text equal to "4" gives Impayé. A missing
        /// or null value reads as empty text and therefore gives Payé. The amount fills HT, TTC and
        /// Credit alike.
        /// </summary>
        private Mouvement MapReglement(object x)
        {
            var m = GetDecimal(x, "montant");
            return new Mouvement
            {
                Type = "Règlement",
                Documentid = GetLong(x, "creglementid"),
                Date = GetDate(x, "date"),
                Numero = GetString(x, "numero", "creglementid"),
                Statut = GetString(x, "statutreglementid") != "4" ? "Payé" : "Impayé",
                HT = m,
                TTC = m,
                Debit = 0,
                Credit = m
            };
        }
        /// <summary>
        /// A BR puts its TTC on the Credit side, like a payment, and leaves Debit at 0.
        /// </summary>
        private Mouvement MapBr(object x)
        {
            var ttc = GetDecimal(x, "totalttc");
            return new Mouvement
            {
                Type = "BR",
                Documentid = GetLong(x, "cbrid"),
                Date = GetDate(x, "cbrdate"),
                Numero = GetString(x, "cbrnumero"),
                Statut = Getbool(x, "transfere") ? "Transferé" : "Non transferé",
                HT = GetDecimal(x, "totalnetht"),
                TTC = ttc,
                Debit = 0,
                Credit = ttc
            };
        }
        /// <summary>
        /// An avoir always gets the fixed status "Emis" and credits its full TTC.
        /// </summary>
        private Mouvement MapAvoir(object x)
        {
            var ttc = GetDecimal(x, "totalttc");
            return new Mouvement
            {
                Type = "Avoir",
                Documentid = GetLong(x, "cavoirid"),
                Date = GetDate(x, "cavoirdate"),
                Numero = GetString(x, "cavoirnumero"),
                Statut = "Emis",
                HT = GetDecimal(x, "totalnetht"),
                TTC = ttc,
                Debit = 0,
                Credit = ttc
            };
        }

        /// <summary>
        /// Each name is tried in order, and the first value whose text is not null or whitespace
        /// wins. If none qualifies, the result is empty text, never null.
        /// </summary>
        private static string GetString(object o, params string[] names) =>
            names.Select(n => o.GetType().GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
                 .Where(p => p != null)
                 .Select(p => p.GetValue(o))
                 .Select(v => v == null ? null : v.ToString())
                 .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? "";

        /// <summary>
        /// A nullable DateTime property that holds a value boxes as DateTime and matches here. A
        /// null value moves on to the next name, and no match at all gives DateTime.MinValue.
        /// </summary>
        private static DateTime GetDate(object o, params string[] names)
        {
            foreach (var n in names)
            {
                var p = o.GetType().GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) continue;
                var v = p.GetValue(o);
                if (v != null && v is DateTime dt) return dt;
            }
            return DateTime.MinValue;
        }
        /// <summary>
        /// Only a real bool counts. A null or non-bool value moves on to the next name, so a
        /// missing flag reads as false.
        /// </summary>
        private static bool Getbool(object o, params string[] names)
        {
            foreach (var n in names)
            {
                var p = o.GetType().GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) continue;
                var v = p.GetValue(o);
                if (v != null && v is bool b) return b;
            }
            return false;
        }
        /// <summary>
        /// Doubles and floats are cast, which truncates toward zero, so 12.9 gives 12. Other types
        /// go through their text: "42" gives 42, while "4.5" fails to parse and the next name is
        /// tried. If nothing is usable, the result is 0.
        /// </summary>
        private static long GetLong(object o, params string[] names)
        {
            foreach (var n in names)
            {
                var p = o.GetType().GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) continue;
                var v = p.GetValue(o);
                if (v != null)
                {
                    if (v is long l) return l;
                    if (v is double d) return (long)d;
                    if (v is float f) return (long)f;
                    if (v is int i) return i;
                    if (v is long) return (long)v;
                    if (long.TryParse(v.ToString(), out var parsed)) return parsed;
                }
            }
            return 0L;
        }

        /// <summary>
        /// Integer types widen exactly. A double or float is converted by cast, which throws
        /// OverflowException for NaN, infinity or values beyond the decimal range. Text is parsed
        /// with decimal.TryParse under the current culture, and nothing usable gives 0.
        /// </summary>
        private static decimal GetDecimal(object o, params string[] names)
        {
            foreach (var n in names)
            {
                var p = o.GetType().GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) continue;
                var v = p.GetValue(o);
                if (v != null)
                {
                    if (v is decimal d) return d;
                    if (v is double dd) return (decimal)dd;
                    if (v is float ff) return (decimal)ff;
                    if (v is int ii) return ii;
                    if (v is long ll) return ll;
                    if (decimal.TryParse(v.ToString(), out var parsed)) return parsed;
                }
            }
            return 0m;
        }
    }
}
