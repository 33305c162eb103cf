using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The report views of src/Database/02-views.sql and the product journal function, read as their
/// screens read them, on rows inserted in the database named by GALVALIA_TEST_DB (skipped when it is
/// not set). Each test works in a transaction that it rolls back. The documents are dated on a day of
/// their own, and their header totals come from 04-totals.sql.
/// </summary>
public class ReportViewTests
{
    static readonly DateTime Day = new(2031, 3, 14, 10, 30, 0);

    /// <summary>
    /// The daily and monthly reports add a till ticket (20) and a delivery note (30) of the day under
    /// tab cbl / CAVENTE and the customer's payment under creglement / REGVENTE (rapportjournalierView,
    /// rapportmensuelView), the payment donut sums it by its mode's label, and the customer's month
    /// (rapportmvtcltsView) carries the sales with the customer's zone.
    /// </summary>
    [Fact]
    public void DailyAndMonthlyReportsReadTheSalesAndPaymentCodes()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var s = Sales(cn);
        var mode = cn.Insert("modereglements", new() { ["libelle"] = "Espèces test" });
        cn.Insert("creglements", new() { ["clientid"] = s.client, ["siteid"] = s.site, ["date"] = Day, ["typeid"] = 4,
            ["montant"] = 25m, ["montantnet"] = 25m, ["modereglementid"] = mode, ["statusreglementid"] = cn.Min("statusreglements"),
            ["agencebid"] = cn.Min("agencebs") });

        decimal Value(string view, object date, string tab, string typeop) => Scalar(cn, $"select sum(value) from {view} " +
            "where dateoperation = @d and site = @site and tab = @tab and typeop = @typeop",
            ("d", date), ("site", (long)s.site), ("tab", tab), ("typeop", typeop));
        Assert.Equal(50m, Value("rapportjournaliers", Day.Date, "cbl", "CAVENTE"));
        Assert.Equal(25m, Value("rapportjournaliers", Day.Date, "creglement", "REGVENTE"));
        Assert.Equal(50m, Value("rapportmensuels", "2031-03", "cbl", "CAVENTE"));
        Assert.Equal(25m, Scalar(cn, "select sum(value) from reglementmodes where dateoperation = @d and typeop = 'REGVENTE' " +
            "and libelle = 'Espèces test'", ("d", Day.Date)));
        Assert.Equal(50m, Scalar(cn, "select sum(value) from caventes where clientid = @c and dateoperation = '03/2031' " +
            "and tab = 'cbl' and typeop = 'CAVENTE' and zoneclient = @z", ("c", s.client), ("z", (long)s.zone)));
    }

    /// <summary>
    /// A return ticket of 5 refunded at the till with a voucher (caisseViewModel Genereravoire: a
    /// credit note of the ticket, cticketid set, with one "Bon d'achat" line) already counts, negative,
    /// under cbl: the day's turnover as rapportjournalierView computes it, (cbl + cfacture) - (cbr +
    /// cavoir), is 50 - 5, the voucher not taken off a second time.
    /// </summary>
    [Fact]
    public void ATillVoucherForAReturnTicketIsNotTakenOffTheTurnoverAgain()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var s = Sales(cn);
        var retour = cn.Insert("ctickets", new() { ["clientid"] = s.client, ["siteid"] = s.site, ["cticketdate"] = Day,
            ["modepieceid"] = s.modepiece, ["etatblid"] = s.etat });
        cn.Insert("detctickets", new() { ["cticketid"] = retour, ["produitid"] = s.produit, ["siteid"] = s.site, ["qte"] = 1m,
            ["totalttc"] = 5m, ["totalttcnet"] = 5m, ["retour"] = true });
        var bon = cn.Insert("cavoirs", new() { ["clientid"] = s.client, ["siteid"] = s.site, ["cavoirdate"] = Day, ["cticketid"] = retour,
            ["modepieceid"] = s.modepiece, ["etatfactureid"] = cn.Insert("etatfactures", new() { ["libelle"] = "test" }) });
        cn.Insert("detcavoirs", new() { ["cavoirid"] = bon, ["produitid"] = cn.Scalar("select produitid from produits " +
            "where produitlibelle = 'Bon d''achat'"), ["siteid"] = s.site, ["qte"] = 1m, ["totalttc"] = 5m, ["totalttcnet"] = 5m });

        Assert.Equal(45m, Scalar(cn, "select sum(case when tab in ('cbl', 'cfacture') then value else -value end) " +
            "from rapportjournaliers where dateoperation = @d and site = @site and typeop = 'CAVENTE'",
            ("d", Day.Date), ("site", (long)s.site)));
    }

    /// <summary>
    /// The product rotation per zone (rotationarticleparzoneView groups by zoneid) puts the ticket's
    /// and the delivery note's quantities in the zone of their customer.
    /// </summary>
    [Fact]
    public void SalesShowInTheZoneOfTheirCustomer()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var s = Sales(cn);
        Assert.Equal(5m, Scalar(cn, "select sum(totalqte) from rotationzoneproduits where zoneid = @z and libellezone = 'Zone test' " +
            "and produitid = @p", ("z", s.zone), ("p", s.produit)));
    }

    /// <summary>
    /// A supplier's delivery line shows in the analyser (analyseurgeneralView, vdetventeachats) as a
    /// purchase of that supplier (modedocid 6, qteachat and its total before discount, the unit price
    /// the document screens take as the last purchase price) beside the sales, and the stock C/T
    /// movements (vdetmvtstcs) count it bought and the ticket sold.
    /// </summary>
    [Fact]
    public void APurchaseLineAppearsInTheAnalyserAndTheStockMovements()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var s = Sales(cn);
        var supplier = cn.Insert("fournisseurs", new() { ["nom"] = "test", ["fournisseurfamilleid"] = cn.Min("fournisseurfamilles") });
        var fbl = cn.Insert("fbls", new() { ["fournisseurid"] = supplier, ["siteid"] = s.site, ["fbldate"] = Day,
            ["modepieceid"] = s.modepiece, ["etatblid"] = s.etat });
        cn.Insert("detfbls", new() { ["fblid"] = fbl, ["produitid"] = s.produit, ["siteid"] = s.site, ["qte"] = 4m, ["ht"] = 10m,
            ["totalht"] = 40m, ["remise"] = 10m, ["totalhtnet"] = 36m, ["totalttc"] = 40m, ["totalttcnet"] = 36m });

        var a = cn.Row("select qteachat, totalhtachat, totalhtnetachat, qte from vdetventeachats where modedocid = 6 " +
            "and frsid = @f and fournisseurid = @f and produitid = @p", ("f", supplier), ("p", s.produit));
        Assert.Equal(new[] { 4m, 40m, 36m, 0m }, a);
        Assert.Equal(new[] { 2m, 20m, 6m }, cn.Row("select qte, totalttcnet, totalcoutht from vdetventeachats " +
            "where modedocid = 0 and cltid = @c", ("c", s.client)));
        Assert.Equal(new[] { 4m, 5m }, cn.Row("select sum(qteachat), sum(qtevente) from vdetmvtstcs where produitid = @p " +
            "and siteid = @site", ("p", s.produit), ("site", s.site)));
    }

    /// <summary>
    /// The balance (balanceview) shows a customer payment as a receipt (typebalanceid 0, on debit), a
    /// supplier payment and an expense as disbursements (typebalanceid 1 and 2, on credit).
    /// </summary>
    [Fact]
    public void TheBalanceShowsReceiptsAndDisbursements()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var s = Sales(cn);
        var common = new Dictionary<string, object> { ["siteid"] = s.site, ["date"] = Day, ["modereglementid"] = cn.Min("modereglements"),
            ["statusreglementid"] = cn.Min("statusreglements"), ["agencebid"] = cn.Min("agencebs") };
        var supplier = cn.Insert("fournisseurs", new() { ["nom"] = "test", ["fournisseurfamilleid"] = cn.Min("fournisseurfamilles") });
        var receipt = cn.Insert("creglements", new(common) { ["clientid"] = s.client, ["montant"] = 25m, ["montantnet"] = 25m });
        var payment = cn.Insert("freglements", new(common) { ["fournisseurid"] = supplier, ["montant"] = 10m, ["montantnet"] = 10m });
        var expense = cn.Insert("depenses", new(common) { ["montant"] = 5m, ["familledepenseid"] = cn.Min("familledepenses") });

        decimal[] Balance(long id, int type) => cn.Row("select debit, credit from vbalances where id = @id and typebalanceid = @t " +
            "and journee = @d", ("id", id), ("t", type), ("d", Day.Date));
        Assert.Equal(new[] { 25m, 0m }, Balance(receipt, 0));
        Assert.Equal(new[] { 0m, 10m }, Balance(payment, 1));
        Assert.Equal(new[] { 0m, 5m }, Balance(expense, 2));
    }

    /// <summary>
    /// getjournalproduit answers the 21 values tableaucomparatifView passes (no client, salesman or
    /// supplier, the period, sales only, stock display, no lists, all documents) with the ticket and
    /// the delivery note as vdoctype "Vente", the lines the screen sums; an invoice made from the
    /// delivery note is not counted a second time.
    /// </summary>
    [Fact]
    public void TheComparativeJournalFunctionAnswersTheSalesOfThePeriod()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var s = Sales(cn);
        var facture = cn.Insert("cfactures", new() { ["clientid"] = s.client, ["siteid"] = s.site, ["cfacturedate"] = Day,
            ["modepieceid"] = s.modepiece, ["etatfactureid"] = cn.Insert("etatfactures", new() { ["libelle"] = "test" }) });
        cn.Insert("detcfactures", new() { ["cfactureid"] = facture, ["produitid"] = s.produit, ["siteid"] = s.site, ["qte"] = 3m,
            ["totalttcnet"] = 30m, ["detcblid"] = s.detcbl });

        using var cmd = new NpgsqlCommand("select vdoctype, vtotalttcnet from getjournalproduit(" +
            string.Join(", ", Enumerable.Range(0, 21).Select(i => "@p" + i)) + ") where vproduitid = @produit", cn);
        object[] values = { null, null, null, Day.Date.AddDays(-1), Day.Date.AddDays(1), true, false, false, true, null, null, null,
            null, true, false, true, null, null, false, false, false };
        for (var i = 0; i < values.Length; i++) cmd.Parameters.Add(new NpgsqlParameter("p" + i, values[i] ?? DBNull.Value));
        cmd.Parameters.AddWithValue("produit", s.produit);
        var rows = new List<(string, decimal)>();
        using (var r = cmd.ExecuteReader()) while (r.Read()) rows.Add((r.GetString(0), r.GetDecimal(1)));
        Assert.Equal(2, rows.Count);
        Assert.Equal(50m, rows.Where(x => x.Item1 == "Vente").Sum(x => x.Item2));
    }

    /// <summary>
    /// The till's ticket view (cticketsviews: Clôture, the ticket print, Etat journée) reads a ticket
    /// of the seeded employee, whose site is 'Site principal', with siteemployee its site id (100).
    /// </summary>
    [Fact]
    public void TheTicketViewReadsATicketOfTheSeededEmployee()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var ticket = cn.Insert("ctickets", new() { ["clientid"] = cn.Client(), ["siteid"] = (int)cn.Min("sites"),
            ["modepieceid"] = cn.Insert("modepieces", new()), ["etatblid"] = 1, ["employeeid"] = (int)cn.Min("employees") });
        Assert.Equal(100m, Scalar(cn, "select siteemployee from cticketsviews where cticketid = @t", ("t", ticket)));
    }

    /// <summary>
    /// Journal Produit filtered on a client (journalproduitViewModel Consulter passes its id as p_tierid,
    /// with sales, purchases and stock) lists the client's ticket and delivery note, not the purchases
    /// of the supplier that has the same id.
    /// </summary>
    [Fact]
    public void TheJournalsClientFilterListsNoPurchase()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var s = Sales(cn);
        var supplier = cn.Insert("fournisseurs", new() { ["fournisseurid"] = s.client, ["nom"] = "test",
            ["fournisseurfamilleid"] = cn.Min("fournisseurfamilles") });
        var fbl = cn.Insert("fbls", new() { ["fournisseurid"] = supplier, ["siteid"] = s.site, ["fbldate"] = Day,
            ["modepieceid"] = s.modepiece, ["etatblid"] = s.etat });
        cn.Insert("detfbls", new() { ["fblid"] = fbl, ["produitid"] = s.produit, ["siteid"] = s.site, ["qte"] = 4m });

        using var cmd = new NpgsqlCommand("select vdoctype from getjournalproduit(" +
            string.Join(", ", Enumerable.Range(0, 21).Select(i => "@p" + i)) + ")", cn);
        object[] values = { s.produit, s.client, null, Day.Date.AddDays(-1), Day.Date.AddDays(1), true, true, true, false, null, null,
            null, null, true, false, true, null, null, false, false, false };
        for (var i = 0; i < values.Length; i++) cmd.Parameters.Add(new NpgsqlParameter("p" + i, values[i] ?? DBNull.Value));
        var rows = new List<string>();
        using (var r = cmd.ExecuteReader()) while (r.Read()) rows.Add(r.GetString(0));
        Assert.Equal(new[] { "Vente", "Vente" }, rows);
    }

    /// <summary>
    /// A customer in zone "Zone test" who bought at the till (ticket: 2 x 10) and on a delivery note
    /// (3 x 10) on Day, on the first site; the product costs 3 a unit on the ticket.
    /// </summary>
    static (long client, int zone, long produit, int site, long modepiece, long etat, long detcbl) Sales(NpgsqlConnection cn)
    {
        var site = (int)cn.Min("sites");
        var zone = (int)cn.Insert("clientcategorie2s", new() { ["libelle"] = "Zone test" });
        var client = cn.Insert("clients", new() { ["nom"] = "test", ["clientfamilleid"] = cn.Min("clientfamilles"),
            ["clientcategorie2id"] = zone });
        var produit = cn.Produit();
        var modepiece = cn.Insert("modepieces", new());
        var etat = cn.Insert("etatbls", new() { ["libelle"] = "test" });
        var ticket = cn.Insert("ctickets", new() { ["clientid"] = client, ["siteid"] = site, ["cticketdate"] = Day,
            ["modepieceid"] = modepiece, ["etatblid"] = etat });
        cn.Insert("detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 2m,
            ["totalht"] = 20m, ["totalhtnet"] = 20m, ["totalttc"] = 20m, ["totalttcnet"] = 20m, ["htachat"] = 3m });
        var cbl = cn.Insert("cbls", new() { ["clientid"] = client, ["siteid"] = site, ["cbldate"] = Day,
            ["modepieceid"] = modepiece, ["etatblid"] = etat });
        var detcbl = cn.Insert("detcbls", new() { ["cblid"] = cbl, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 3m,
            ["totalht"] = 30m, ["totalhtnet"] = 30m, ["totalttc"] = 30m, ["totalttcnet"] = 30m });
        return (client, zone, produit, site, modepiece, etat, detcbl);
    }

    static decimal Scalar(NpgsqlConnection cn, string sql, params (string, object)[] args) => cn.Row(sql, args)[0];
}
