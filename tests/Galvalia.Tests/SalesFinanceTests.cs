using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// Sales, till and finance, in the database named by GALVALIA_TEST_DB (skipped when it is not set);
/// each test works in a transaction it rolls back. The expense window (depenseViewModel.SaveCore)
/// saves a depenses row on the defaults of a new depense (mode, status and bank 1) and, at the till,
/// the open day (journalcaisseid), which the day's state reads back through depensesviews
/// (etatjourneeView: family 7 as staff advances); the till's refund is such an expense naming the
/// return ticket (caisseViewModel.SaveTicket.cs Genererdepense). The documents' payment tabs
/// (reglementccommandedetViewModel, reglementcbldetViewModel) save and delete creglements rows; the
/// screens are WPF, so they were followed through the code, and the rules they rest on
/// (02-views.sql, 04-totals.sql) are tested here.
/// </summary>
public class SalesFinanceTests
{
    [Fact]
    public void AnExpenseSavedAtTheTill_IsInThatDaysExpensesWithItsFamilyAndEmployee()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var site = (int)cn.Min("sites");
        var employee = cn.Insert("employees", new() { ["name"] = "Caissier test" });
        var day = cn.Insert("journalcaisses", new() { ["siteid"] = site, ["employeeid"] = employee, ["userid"] = cn.Min("users"), ["agencebid"] = 1 });
        var expense = cn.Insert("depenses", new() { ["siteid"] = site, ["journalcaisseid"] = day, ["familledepenseid"] = 7,
            ["employeeid"] = employee, ["modereglementid"] = 1, ["statusreglementid"] = 1, ["agencebid"] = 1, ["montant"] = 40m });

        Assert.Equal(new[] { (decimal)expense, 40m, 7m }, cn.Row("select depenseid, montant, familledepenseid from depensesviews " +
            "where journalcaisseid = @p0", day));
        Assert.Equal("Caissier test|ACOMPTES PERSONNELS", cn.Scalar("select employee || '|' || famille from depensesviews where depenseid = @p0", expense));
    }

    [Fact]
    public void ARefundExpenseSettlesItsReturnTicket_AndItsRemovalReopensIt()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var ticket = cn.Insert("ctickets", new() { ["clientid"] = cn.Client(), ["siteid"] = site, ["modepieceid"] = cn.Insert("modepieces", new()),
            ["etatblid"] = 1 });
        cn.Insert("detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["totalht"] = 15m, ["totalhtnet"] = 15m, ["totalttc"] = 15m, ["totalttcnet"] = 15m, ["retour"] = true });
        Assert.Equal(new[] { -15m, -15m }, cn.Row("select totalttc, netapayer from ctickets where cticketid = @p0", ticket));

        var refund = cn.Insert("depenses", new() { ["siteid"] = site, ["cticketid"] = ticket, ["familledepenseid"] = 10,
            ["modereglementid"] = 1, ["statusreglementid"] = 1, ["agencebid"] = 1, ["montant"] = 15m });
        Assert.Equal(0m, cn.Row("select netapayer from ctickets where cticketid = @p0", ticket)[0]);

        cn.Execute("delete from depenses where depenseid = @p0", refund);
        Assert.Equal(-15m, cn.Row("select netapayer from ctickets where cticketid = @p0", ticket)[0]);
    }

    /// <summary>
    /// The order's payment tab saves a payment naming the order; the delivery note's tab saves an
    /// overpayment as a free payment (documentid 0) whose detail rows give the note its part and keep
    /// the rest unallocated. Deleting either payment, as Deletereglementdet does (the creglements row
    /// alone), takes back what it paid on its document.
    /// </summary>
    [Fact]
    public void APaymentDeletedFromItsDocumentsTab_TakesBackWhatItSettled()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var site = (int)cn.Min("sites");
        var client = cn.Client();
        var order = cn.Insert("ccommandes", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = cn.Insert("modepieces", new()),
            ["etatcommandeid"] = cn.Min("etatcommandes"), ["totalttc"] = 100m, ["netapayer"] = 100m });
        var note = cn.Header("cbls", site, "cbldate", DateTime.Now);
        cn.Execute("update cbls set totalttc = 30, netapayer = 30 where cblid = @p0", note);
        var pay = new Dictionary<string, object> { ["clientid"] = client, ["siteid"] = site, ["modereglementid"] = 1, ["statusreglementid"] = 1, ["agencebid"] = 1 };

        var onOrder = cn.Insert("creglements", new(pay) { ["typeid"] = 3, ["documentid"] = order, ["montant"] = 60m, ["montantnet"] = 60m });
        var onNote = cn.Insert("creglements", new(pay) { ["typeid"] = 2, ["documentid"] = 0, ["montant"] = 50m, ["montantnet"] = 50m, ["nonaffecte"] = 20m });
        cn.Insert("creglementdets", new() { ["creglementid"] = onNote, ["clientid"] = client, ["typeid"] = 2, ["documentid"] = note, ["montant"] = 30m });
        cn.Insert("creglementdets", new() { ["creglementid"] = onNote, ["clientid"] = client, ["typeid"] = 4, ["documentid"] = 0, ["montant"] = 20m });
        Assert.Equal(new[] { 60m, 40m }, cn.Row("select acompte, netapayer from ccommandes where ccommandeid = @p0", order));
        Assert.Equal(new[] { 30m, 0m }, cn.Row("select acompte, netapayer from cbls where cblid = @p0", note));

        cn.Execute("delete from creglements where creglementid in (@p0, @p1)", onOrder, onNote);
        Assert.Equal(new[] { 0m, 100m }, cn.Row("select acompte, netapayer from ccommandes where ccommandeid = @p0", order));
        Assert.Equal(new[] { 0m, 30m }, cn.Row("select acompte, netapayer from cbls where cblid = @p0", note));
        Assert.Equal(0L, cn.Scalar("select count(*) from creglementdets where creglementid = @p0", onNote));
    }

    /// <summary>
    /// The till writes a payment as a header with typeid 1 and no documentid, and names the ticket on
    /// its detail row (creglementcaisseViewModel.ExecuteSavereglementdet); Etat journée, the day
    /// recalculation and the ticket print find it through creglementsviews.documentid with typeid 1.
    /// </summary>
    [Fact]
    public void ATillPaymentShowsItsTicketInThePaymentsView()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var site = (int)cn.Min("sites");
        var client = cn.Client();
        var ticket = cn.Insert("ctickets", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = cn.Insert("modepieces", new()),
            ["etatblid"] = 1, ["totalttc"] = 52.95m, ["netapayer"] = 52.95m });
        var payment = cn.Insert("creglements", new() { ["clientid"] = client, ["siteid"] = site, ["typeid"] = 1, ["montant"] = 52.95m,
            ["montantnet"] = 52.95m, ["rendu"] = -7.05m, ["modereglementid"] = 1, ["statusreglementid"] = 2, ["agencebid"] = 1 });
        cn.Insert("creglementdets", new() { ["creglementid"] = payment, ["clientid"] = client, ["typeid"] = 1, ["documentid"] = ticket,
            ["montant"] = 52.95m, ["statusreglementid"] = 2 });

        Assert.Equal(ticket, Convert.ToInt64(cn.Scalar("select documentid from creglementsviews where creglementid = @p0 and typeid = 1", payment)));
    }

    /// <summary>
    /// Affectation automatique allocates vcreglementgraffect.diff, the cash of a payment not yet on a
    /// document, as the payment window writes it (creglementwindow.AjoutReglement.cs addrow0: montant = cash +
    /// withholding, montantnet = cash; a credit note used is a detail row typeid 5, credit, not cash; a
    /// rebate, typeid 99, has only its ristourne, spread as typeid 5 rows): 100 in cash with 6 withheld
    /// on an invoice, a cheque of 200 with 3.75 withheld and a credit of 30 over invoices of 100 and 250,
    /// 200 in cash with a row of 100 and a credit of 20, and a rebate of 15 spread whole.
    /// </summary>
    [Fact]
    public void APaymentsUnallocatedPartIsItsCashLessWhatItsRowsPutOnDocuments()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var client = cn.Client();
        var documents = new Dictionary<string, object> { ["clientid"] = client, ["siteid"] = (int)cn.Min("sites"), ["modepieceid"] = 1,
            ["etatfactureid"] = 1, ["totalttc"] = 1000m, ["netapayer"] = 1000m };
        long facture = cn.Insert("cfactures", documents), avoir = cn.Insert("cavoirs", documents);
        long Payment(int typeid, decimal montant, decimal montantnet, decimal ristourne, params (int typeid, decimal montant)[] rows)
        {
            var id = cn.Insert("creglements", new() { ["clientid"] = client, ["siteid"] = (int)cn.Min("sites"), ["typeid"] = typeid,
                ["montant"] = montant, ["montantnet"] = montantnet, ["montantrs"] = montant - montantnet, ["ristourne"] = ristourne,
                ["modereglementid"] = 1, ["statusreglementid"] = 2, ["agencebid"] = 1 });
            foreach (var row in rows)
                cn.Insert("creglementdets", new() { ["creglementid"] = id, ["clientid"] = client, ["typeid"] = row.typeid,
                    ["documentid"] = row.typeid == 5 ? avoir : facture, ["montant"] = row.montant });
            return id;
        }
        decimal Diff(long payment) => cn.Row("select diff from vcreglementgraffect where creglementid = @p0", payment)[0];

        Assert.Equal(0m, Diff(Payment(0, 106m, 100m, 0m, (0, 100m))));
        Assert.Equal(0m, Diff(Payment(0, 203.75m, 200m, 0m, (0, 100m), (0, 130m), (5, 30m))));
        Assert.Equal(120m, Diff(Payment(0, 200m, 200m, 0m, (0, 100m), (5, 20m))));
        Assert.Equal(0m, Diff(Payment(99, 0m, 0m, 15m, (5, 15m))));
    }
}
