// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. This file: client/Getrelevebyclientid, the customer statement of
// releveclientwindowView (Remplir_releve), computed as the window's own local path computes it without
// the service (remplir_sansapi, releveclientwindowView.RemplirSansApi.cs, with calculsoldedepart, getTypeFacture,
// getdocreglement and getdescription): the same documents, payments and expenses of the customer and
// period, the same rows, order, running balance and totals, answered as a Resultreleve. The settings
// are the program's (modeperiodereleve, cfacturefictif, ignoreticket, read from defaultconfigs).
using System;
using System.Collections.Generic;
using System.Linq;
using NpgsqlTypes;

namespace UrlwebApi
{
    public sealed class Detreleve
    {
        public int priorite { get; set; }
        public long detid { get; set; }
        public string docid { get; set; }
        public DateTime dateoperation { get; set; }
        public int annee { get; set; }
        public string designation { get; set; }
        public string mode { get; set; }
        public string etat { get; set; }
        public string typelibelle { get; set; }
        public decimal debit { get; set; }
        public decimal credit { get; set; }
        public decimal solde { get; set; }
        public DateTime echeance { get; set; }
        public bool isvisible { get; set; }
    }

    public sealed class Releve
    {
        readonly Db db;

        public Releve(Db db) => this.db = db;

        static decimal D(Dictionary<string, object> r, string k) => r[k] == null ? 0 : Convert.ToDecimal(r[k]);
        static long L(Dictionary<string, object> r, string k) => r[k] == null ? 0 : Convert.ToInt64(r[k]);
        static DateTime T(Dictionary<string, object> r, string k) => (DateTime)r[k];
        static string S(Dictionary<string, object> r, string k) => r[k]?.ToString();

        List<Dictionary<string, object>> Rows(string sql, long clientid, DateTime? debut, DateTime? fin) => db.Rows(sql, p =>
        {
            Db.Add(p, "c", clientid, NpgsqlDbType.Bigint);
            Db.Add(p, "d1", Db.Day(debut), NpgsqlDbType.Timestamp);
            Db.Add(p, "d2", Db.Day(fin), NpgsqlDbType.Timestamp);
        });

        // The period of remplir_sansapi's queries: "(datedebut == null || x.date.Date >= datedebut) && (datefin == null || x.date.Date <= datefin)".
        static string Period(string column) => $"(@d1::timestamp IS NULL OR {column}::date >= @d1::date) AND (@d2::timestamp IS NULL OR {column}::date <= @d2::date)";

        public Dictionary<string, object> Compute(CustomFilters f)
        {
            var settings = db.Rows("SELECT galvalia_setting_int('modeperiodereleve') AS mode, galvalia_setting_flag('cfacturefictif') AS fictif, " +
                "galvalia_setting_flag('ignoreticket') AS ignoreticket")[0];
            int modeperiodereleve = Convert.ToInt32(settings["mode"]);
            bool cfacturefictif = (bool)settings["fictif"], ignoreticket = (bool)settings["ignoreticket"];
            var clients = Rows("SELECT * FROM clients WHERE clientid = @c", f.clientid, null, null);
            if (clients.Count == 0) return null;
            var client = clients[0];

            bool ispaiement = f.modeid <= 1;
            bool isfamille = f.modeid == 0 || f.modeid == 2;
            DateTime? datedebut = f.datedebut, datefin = f.datefin;
            DateTime datedepart = DateTime.Now;
            decimal mysoldedepart = 0;
            decimal soldeinitial = D(client, "soldeinitial");
            DateTime datesoldeinitial = T(client, "datesoldeinitial");
            if (soldeinitial != 0)
            {
                if (datedebut != null && datesoldeinitial.Date >= datedebut)
                {
                    datedepart = datesoldeinitial; mysoldedepart = soldeinitial; datedebut = datedepart.Date;
                }
                else if (datedebut != null)
                {
                    datedepart = datedebut.Value;
                    mysoldedepart = SoldeDepart(f, modeperiodereleve, cfacturefictif, ignoreticket, datedepart, soldeinitial, datesoldeinitial.Date);
                }
                else { datedepart = datesoldeinitial.Date; mysoldedepart = soldeinitial; datedebut = datedepart; }
            }
            else if (datedebut != null)
            {
                datedepart = datedebut.Value;
                if (modeperiodereleve == 0) mysoldedepart = SoldeDepart(f, modeperiodereleve, cfacturefictif, ignoreticket, datedepart, 0, null);
            }
            if (modeperiodereleve == 1) mysoldedepart = 0;
            DateTime datestock = datefin == null ? DateTime.Now.Date : datefin.Value;
            if (datestock > DateTime.Now.Date) datestock = DateTime.Now.Date;

            var empty = new List<Dictionary<string, object>>();
            var factures = ispaiement && !cfacturefictif ? Rows("SELECT h.cfactureid AS id, h.cfacturenumero AS numero, h.cfacturedate AS date, h.netapayer, h.totalttc, " +
                "CASE WHEN h.typefactureid IS NULL THEN NULL ELSE COALESCE('(' || t.libelle || ')', '') END AS type FROM cfactures h " +
                "LEFT JOIN typefactures t ON t.typefactureid = h.typefactureid WHERE h.clientid = @c AND " + Period("h.cfacturedate") +
                " ORDER BY h.cfacturedate, h.cfacturenumero", f.clientid, datedebut, datefin) : empty;
            var avoirs = ispaiement && !cfacturefictif ? Rows("SELECT cavoirid AS id, cavoirnumero AS numero, cavoirdate AS date, netapayer, totalttc FROM cavoirs " +
                "WHERE clientid = @c AND " + Period("cavoirdate") + " ORDER BY cavoirdate, cavoirnumero", f.clientid, datedebut, datefin) : empty;
            var tickets = !ignoreticket ? Rows("SELECT cticketid AS id, cticketnumero AS numero, cticketdate AS date, netapayer, totalttc FROM ctickets " +
                "WHERE clientid = @c AND NOT transfere AND " + Period("cticketdate") + " ORDER BY cticketdate, cticketnumero", f.clientid, datedebut, datefin) : empty;
            var bls = isfamille ? Rows("SELECT cblid AS id, cblnumero AS numero, cbldate AS date, netapayer, totalttc FROM cbls " +
                "WHERE clientid = @c AND NOT transfere AND " + Period("cbldate") + " ORDER BY cbldate, cblnumero", f.clientid, datedebut, datefin) : null;
            var brs = isfamille ? Rows("SELECT cbrid AS id, cbrnumero AS numero, cbrdate AS date, netapayer, totalttc FROM cbrs " +
                "WHERE clientid = @c AND NOT transfere AND " + Period("cbrdate") + " ORDER BY cbrdate, cbrnumero", f.clientid, datedebut, datefin) : null;
            var reglements = Rows("SELECT r.*, m.libelle AS modelibelle FROM creglements r LEFT JOIN modereglements m ON m.modereglementid = r.modereglementid " +
                "WHERE r.clientid = @c AND " + Period("r.date") + " ORDER BY r.date, r.creglementid", f.clientid, datedebut, datefin);
            const string depense = "SELECT d.*, m.libelle AS modelibelle, fd.libelle AS famillelibelle FROM depenses d " +
                "LEFT JOIN modereglements m ON m.modereglementid = d.modereglementid LEFT JOIN familledepenses fd ON fd.familledepenseid = d.familledepenseid ";
            var depenseclients = Rows(depense + "WHERE d.cbrid IS NOT NULL AND d.clientid = @c AND " + Period("d.date") + " ORDER BY d.date, d.depenseid",
                f.clientid, datedebut, datefin);
            var depensefamilles = Rows(depense + "WHERE d.familledepenseid = 11 AND d.clientid = @c AND " + Period("d.date") + " ORDER BY d.date, d.depenseid",
                f.clientid, datedebut, datefin);

            int prio = 0;
            var items = new List<Detreleve>();
            if (modeperiodereleve == 0)
                items.Add(new Detreleve { priorite = prio, docid = "", dateoperation = datedepart, annee = datedepart.Year, designation = "Solde de départ",
                    mode = "", etat = "", typelibelle = "soldedepart", debit = mysoldedepart, solde = mysoldedepart, echeance = datedepart });
            Detreleve Document(Dictionary<string, object> x, string designation, string mode, string etat, bool debit) => new Detreleve
            {
                priorite = ++prio, detid = L(x, "id"), docid = S(x, "numero"), dateoperation = T(x, "date").Date, annee = T(x, "date").Year,
                designation = designation, typelibelle = designation, mode = mode, etat = etat,
                debit = debit ? D(x, "totalttc") : 0, credit = debit ? 0 : D(x, "totalttc"), solde = mysoldedepart,
                echeance = T(x, "date").Date, isvisible = T(x, "date").Date <= datestock,
            };
            static string Paid(Dictionary<string, object> x) => Math.Abs(D(x, "netapayer")) > 0.1m ? "Non réglée" : "Réglée";
            foreach (var x in factures) items.Add(Document(x, "Facture", "Facture " + S(x, "type"), Paid(x), true));
            foreach (var x in tickets) items.Add(Document(x, "Ticket", "Ticket", Paid(x), true));
            foreach (var x in avoirs) items.Add(Document(x, "Avoir", "Avoir", Math.Round(D(x, "netapayer"), 3) > 0 ? "Non réglé" : "Réglé", false));
            if (bls != null)
            {
                foreach (var x in bls) items.Add(Document(x, "BL", "BL", Paid(x), true));
                foreach (var x in brs) items.Add(Document(x, "BR", "BR", Paid(x), false));
            }
            foreach (var x in reglements)
            {
                prio++;
                string doc = DocReglement(x);
                if (!string.IsNullOrEmpty(doc)) doc = " \r\n" + doc;
                var date = T(x, "date"); var echeance = T(x, "echeance");
                int status = Convert.ToInt32(x["statusreglementid"]);
                string etat = status != 4 ? (echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé";
                string mode = S(x, "modelibelle");
                if (D(x, "ristourne") > 0)
                    items.Add(new Detreleve { priorite = prio, detid = L(x, "creglementid"), docid = S(x, "creglementid"), dateoperation = date.Date,
                        annee = date.Year, designation = "Ristourne " + mode + " " + S(x, "numero") + doc, mode = mode, typelibelle = "Ristourne",
                        etat = etat, debit = D(x, "ristourne"), credit = status == 4 ? D(x, "ristourne") : 0, solde = mysoldedepart,
                        echeance = echeance.Date, isvisible = date.Date <= datestock });
                else
                {
                    items.Add(new Detreleve { priorite = prio, detid = L(x, "creglementid"), docid = S(x, "creglementid"), dateoperation = date.Date,
                        annee = date.Year, designation = "Reglement " + mode + " " + S(x, "numero") + doc, mode = mode, typelibelle = "Reglement",
                        etat = etat, debit = status == 4 ? D(x, "montantnet") : 0, credit = D(x, "montantnet") > 0 ? D(x, "montantnet") : D(x, "montant"),
                        solde = mysoldedepart, echeance = echeance.Date, isvisible = date.Date <= datestock });
                    if (D(x, "montantrs") > 0)
                        items.Add(new Detreleve { priorite = ++prio, detid = L(x, "creglementid"), docid = S(x, "creglementid"), dateoperation = date.Date,
                            annee = date.Year, designation = "Retenue à la source ", mode = "RS", typelibelle = "RS", etat = "Retenue",
                            debit = status == 4 ? D(x, "montantrs") : 0, credit = D(x, "montantrs"), solde = mysoldedepart, echeance = date.Date, isvisible = date.Date <= datestock });
                }
            }
            foreach (var (list, type) in new[] { (depenseclients, "Retour Argent"), (depensefamilles, "Credit Client") })
                foreach (var x in list)
                {
                    var date = T(x, "date"); var echeance = T(x, "echeance");
                    int status = Convert.ToInt32(x["statusreglementid"]);
                    items.Add(new Detreleve { priorite = ++prio, detid = L(x, "depenseid"), docid = S(x, "depenseid"), dateoperation = date.Date,
                        annee = date.Year, designation = Description(x), mode = S(x, "modelibelle"), typelibelle = type,
                        etat = status != 4 ? (echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        credit = status == 4 ? D(x, "montant") : 0, debit = D(x, "montant"), solde = mysoldedepart, echeance = echeance.Date,
                        isvisible = date.Date <= datestock });
                }

            var sorted = items.OrderBy(x => x.dateoperation).ThenBy(x => x.priorite).ToList();
            var first = sorted.FirstOrDefault();
            var depart = sorted.FirstOrDefault(x => x.priorite == 0);
            if (depart != null)
            {
                depart.debit = mysoldedepart;
                if (datedebut == null) { depart.dateoperation = first.dateoperation; depart.echeance = first.dateoperation; depart.annee = first.dateoperation.Year; }
            }
            prio++;
            sorted.Add(new Detreleve { priorite = prio, docid = "", dateoperation = datestock, annee = datestock.Year, designation = "Solde Période",
                typelibelle = "soldefinal", mode = "", etat = "", echeance = datestock });
            var detreleves = sorted.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite).ToList();
            decimal currsolde = 0;
            foreach (var item in detreleves)
            {
                currsolde += item.debit - item.credit;
                item.solde = currsolde;
                if (item.typelibelle == "soldefinal")
                {
                    item.debit = detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.debit);
                    item.credit = detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.credit);
                }
            }
            var naffect = db.Rows("SELECT COALESCE(sum(diff), 0) AS n FROM vcreglementgraffect WHERE clientid = @c AND diff > 0.1 AND montantav = 0",
                p => Db.Add(p, "c", f.clientid, NpgsqlDbType.Bigint))[0];
            return new Dictionary<string, object>
            {
                ["Detreleves"] = detreleves,
                ["soldeactuel"] = D(client, "solde"),
                ["soldefinal"] = currsolde,
                ["totalfacture"] = factures.Sum(x => D(x, "totalttc")),
                ["totalavoir"] = avoirs.Sum(x => D(x, "totalttc")),
                ["totalbl"] = bls?.Sum(x => D(x, "totalttc")) ?? 0,
                ["totalbr"] = brs?.Sum(x => D(x, "totalttc")) ?? 0,
                ["totalreglement"] = reglements.Where(x => Convert.ToInt32(x["statusreglementid"]) != 4).Sum(x => D(x, "montant")),
                ["restefacture"] = factures.Sum(x => D(x, "netapayer")),
                ["resteavoir"] = avoirs.Sum(x => D(x, "netapayer")),
                ["restebl"] = bls?.Sum(x => D(x, "netapayer")) ?? 0,
                ["restebr"] = brs?.Sum(x => D(x, "netapayer")) ?? 0,
                ["totalecheance"] = D(client, "echeance"),
                ["totalnaffect"] = D(naffect, "n"),
            };
        }

        /// <summary>calculsoldedepart: the customer's balance carried in before the day fincalcul.</summary>
        decimal SoldeDepart(CustomFilters f, int modeperiodereleve, bool cfacturefictif, bool ignoreticket, DateTime fincalcul,
            decimal soldeinitial, DateTime? datesoldeinitial)
        {
            if (modeperiodereleve == 1) return 0;
            bool tickets = f.modeid <= 1, bons = f.modeid == 0 || f.modeid == 2;
            decimal solde = datesoldeinitial != null && soldeinitial != 0 && datesoldeinitial.Value.Date < fincalcul.Date ? soldeinitial : 0;
            decimal Sum(string sql) => D(Rows(sql.Replace("@before", "@d1::date"), f.clientid, fincalcul, null)[0], "s");
            if (tickets && !cfacturefictif)
                solde += Sum("SELECT COALESCE(sum(totalttc), 0) AS s FROM cfactures WHERE clientid = @c AND cfacturedate::date < @before")
                    - Sum("SELECT COALESCE(sum(totalttc), 0) AS s FROM cavoirs WHERE clientid = @c AND cavoirdate::date < @before");
            if (!ignoreticket)
                solde += Sum("SELECT COALESCE(sum(totalttc), 0) AS s FROM ctickets WHERE clientid = @c AND NOT transfere AND cticketdate::date < @before");
            if (bons)
                solde += Sum("SELECT COALESCE(sum(totalttc), 0) AS s FROM cbls WHERE clientid = @c AND NOT transfere AND cbldate::date < @before")
                    - Sum("SELECT COALESCE(sum(totalttc), 0) AS s FROM cbrs WHERE clientid = @c AND NOT transfere AND cbrdate::date < @before");
            solde += -Sum("SELECT COALESCE(sum(montant), 0) AS s FROM creglements WHERE clientid = @c AND statusreglementid <> 4 AND date::date < @before")
                + Sum("SELECT COALESCE(sum(montant), 0) AS s FROM depenses WHERE clientid = @c AND date::date < @before");
            solde += Sum("SELECT COALESCE(sum(ristourne), 0) AS s FROM creglements WHERE clientid = @c AND statusreglementid <> 4 AND date::date < @before");
            return solde;
        }

        /// <summary>getdescription: the expense family, its label and description where they differ, and its number.</summary>
        static string Description(Dictionary<string, object> x)
        {
            string famille = S(x, "famillelibelle") ?? "", libelle = S(x, "libelle"), description = S(x, "description");
            var text = famille;
            if (!string.IsNullOrEmpty(libelle) && libelle.ToLower() != famille.ToLower()) text += " " + libelle;
            if (!string.IsNullOrEmpty(description) && (string.IsNullOrEmpty(libelle) || description.ToLower() != libelle.ToLower())) text += " " + description;
            return text + " " + S(x, "numero");
        }

        // getdocreglement's documents: its prefix, table and number column.
        static readonly Dictionary<string, (string table, string key, string numero)> Docs = new()
        {
            ["F"] = ("cfactures", "cfactureid", "cfacturenumero"), ["TK"] = ("ctickets", "cticketid", "cticketnumero"),
            ["BL"] = ("cbls", "cblid", "cblnumero"), ["BC"] = ("ccommandes", "ccommandeid", "ccommandenumero"),
            ["AV"] = ("cavoirs", "cavoirid", "cavoirnumero"), ["BR"] = ("cbrs", "cbrid", "cbrnumero"),
        };

        string Numero(string prefix, long id)
        {
            var (table, key, numero) = Docs[prefix];
            var rows = db.Rows($"SELECT {numero}::text AS n FROM {table} WHERE {key} = @id", p => Db.Add(p, "id", id, NpgsqlDbType.Bigint));
            return rows.Count == 0 ? null : S(rows[0], "n");
        }

        /// <summary>getdocreglement: the documents a payment settles, as the statement lists them under it.</summary>
        string DocReglement(Dictionary<string, object> creg)
        {
            int typeid = Convert.ToInt32(creg["typeid"]);
            long documentid = L(creg, "documentid");
            // the payment's own document (typeid 0 to 3) and the kinds of its split rows (creglementdets typeid)
            var (own, split) = typeid switch
            {
                0 => ("F", new Dictionary<int, string> { [0] = "F", [5] = "AV" }),
                1 => ("TK", new Dictionary<int, string> { [1] = "TK", [5] = "AV", [6] = "BR" }),
                2 => ("BL", new Dictionary<int, string> { [2] = "BL", [6] = "BR" }),
                3 => ("BC", new Dictionary<int, string> { [3] = "BC" }),
                99 => ((string)null, (Dictionary<int, string>)null),
                98 => (null, null),
                _ => (null, new Dictionary<int, string>()),
            };
            if (own == null && split != null) return "";
            string amount(object v) => Convert.ToDecimal(v).ToString("# ##0.000");
            string r = "";
            if (own != null && documentid != 0)
            {
                var n = Numero(own, documentid);
                return n == null ? "" : " > " + own + " " + n + (typeid == 0 ? "" : " " + amount(creg["montantnet"]));
            }
            var dets = db.Rows("SELECT * FROM creglementdets WHERE creglementid = @id ORDER BY creglementdetid",
                p => Db.Add(p, "id", L(creg, "creglementid"), NpgsqlDbType.Bigint));
            foreach (var det in dets)
            {
                if (r != "") r += " \r\n";
                long docid = L(det, "documentid");
                string prefix = own == null ? (typeid == 99 ? "AV" : "BR") : split.GetValueOrDefault(Convert.ToInt32(det["typeid"]));
                if (docid > 0)
                {
                    var n = prefix == null ? null : Numero(prefix, docid);
                    if (n != null) r += " > " + prefix + " " + n + " " + amount(det["montant"]);
                }
                else if (own != null) r += " > Acompte sur Solde " + amount(det["montant"]);
            }
            return r;
        }
    }
}
