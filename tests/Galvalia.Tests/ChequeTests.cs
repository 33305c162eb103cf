using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The cheque book's cheques that src/Database/09-cheques.sql links to the expense or supplier payment
/// taking them (the row's status 1-3, else 6 "Utilisé") and frees (back to 4 "Non utilisé", the only
/// status the pickers offer) when the row lets them go, in the database named by GALVALIA_TEST_DB
/// (skipped when it is not set), with the program's own delete statements. Each test rolls its rows back.
/// </summary>
public class ChequeTests
{
    /// <summary>
    /// An expense saved with a cheque takes it (depenseCollectionViewModel adds fchequeid, the cheque
    /// book's Consulter reads depenseid); another cheque picked frees the first; the list's delete (its
    /// own "update cheques set statuschequeid=4,depenseid=null", then the row removed) leaves it free.
    /// </summary>
    [Fact]
    public void ExpenseTakesItsChequeAndFreesItOnChangeAndDelete()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (first, second) = Cheques(cn);
        var expense = cn.Insert("depenses", new(Common(cn)) { ["familledepenseid"] = cn.Min("familledepenses"), ["fchequeid"] = first });
        Assert.Equal(new[] { 1m, expense }, Cheque(cn, first, "depenseid"));

        cn.Execute("update depenses set fchequeid = @p0 where depenseid = @p1", second, expense);
        Assert.Equal(new[] { 4m, 0m }, Cheque(cn, first, "depenseid"));
        Assert.Equal(new[] { 1m, expense }, Cheque(cn, second, "depenseid"));

        cn.Execute("update cheques set statuschequeid=4,depenseid=null where chequeid=@p0", second);
        cn.Execute("delete from depenses where depenseid = @p0", expense);
        Assert.Equal(new[] { 4m, 0m }, Cheque(cn, second, "depenseid"));
    }

    /// <summary>
    /// A supplier payment saved with a cheque takes it (freglementwindow, freglementfact); another
    /// cheque picked frees the first; the delete (the program's own "update cheques set
    /// freglementid=null", which leaves the status, then the row removed) frees it to 4. A cheque torn
    /// off the payment meanwhile ("statuschequeid=5,freglementid=null") while the payment still names
    /// it stays torn when the payment is deleted.
    /// </summary>
    [Fact]
    public void SupplierPaymentTakesItsChequeAndFreesItOnChangeAndDeleteButNotATornOne()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (first, second) = Cheques(cn);
        var payment = cn.Insert("freglements", new(Common(cn)) { ["fournisseurid"] = cn.Supplier(), ["fchequeid"] = first });
        Assert.Equal(new[] { 1m, payment }, Cheque(cn, first, "freglementid"));

        cn.Execute("update freglements set fchequeid = @p0 where freglementid = @p1", second, payment);
        Assert.Equal(new[] { 4m, 0m }, Cheque(cn, first, "freglementid"));
        Assert.Equal(new[] { 1m, payment }, Cheque(cn, second, "freglementid"));

        cn.Execute("update cheques set freglementid=null where chequeid=@p0", second);
        cn.Execute("delete from freglements where freglementid = @p0", payment);
        Assert.Equal(new[] { 4m, 0m }, Cheque(cn, second, "freglementid"));

        var torn = cn.Insert("freglements", new(Common(cn)) { ["fournisseurid"] = cn.Supplier(), ["fchequeid"] = first });
        cn.Execute("update cheques set statuschequeid=5,freglementid=null,description=@p0 where chequeid=@p1", "", first);
        cn.Execute("delete from freglements where freglementid = @p0", torn);
        Assert.Equal(new[] { 5m, 0m }, Cheque(cn, first, "freglementid"));
    }

    /// <summary>
    /// A cheque taken by a supplier payment in status 1 "Echéance" shows 1, and follows the payment to 2
    /// on the cheque book's Payer ("update freglements set statusreglementid=2 where fchequeid=...",
    /// carnetchequeCollectionViewModel.cs:1259), which acts only on a cheque in status 1.
    /// </summary>
    [Fact]
    public void ChequeShowsAndFollowsItsPaymentStatus()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (cheque, _) = Cheques(cn);
        var payment = cn.Insert("freglements", new(Common(cn)) { ["fournisseurid"] = cn.Supplier(), ["statusreglementid"] = 1, ["fchequeid"] = cheque });
        Assert.Equal(new[] { 1m, payment }, Cheque(cn, cheque, "freglementid"));

        cn.Execute("update freglements set statusreglementid=2 where fchequeid=@p0", cheque);
        Assert.Equal(new[] { 2m, payment }, Cheque(cn, cheque, "freglementid"));
    }

    /// <summary>
    /// The cheque book's Enregistrer chèque writes the due date as the program writes a date (fr-FR,
    /// "echeance='" + dateecheance.ToString() + "'", carnetchequeCollectionViewModel.cs:1060): the
    /// database reads it day first.
    /// </summary>
    [Fact]
    public void SaveChequeStatementReadsTheDueDateDayFirst()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (cheque, _) = Cheques(cn);
        var payment = cn.Insert("freglements", new(Common(cn)) { ["fournisseurid"] = cn.Supplier(), ["montant"] = 150m, ["montantnet"] = 150m, ["fchequeid"] = cheque });
        cn.Execute("update freglements set statusreglementid=2,echeance='14/01/2027 00:00:00',montantnet=120,montant=120+ montantrs,modereglementid=2,fchequeid=@p0 where freglementid=@p1 and fchequeid=@p0", cheque, payment);
        Assert.Equal(new DateTime(2027, 1, 14), cn.Scalar("select echeance from freglements where freglementid = @p0", payment));
    }

    static Dictionary<string, object> Common(NpgsqlConnection cn) => new()
    {
        ["siteid"] = (int)cn.Min("sites"), ["modereglementid"] = 2, ["statusreglementid"] = cn.Min("statusreglements"),
        ["agencebid"] = cn.Min("agencebs"),
    };

    /// <summary>Two free cheques of a new cheque book of the first bank, as the cheque book writes them.</summary>
    static (long, long) Cheques(NpgsqlConnection cn)
    {
        var bank = cn.Min("agencebs");
        var book = cn.Insert("carnetcheques", new() { ["agencebid"] = bank, ["nombre"] = 2 });
        long Cheque(string numero) => cn.Insert("cheques", new() { ["numero"] = numero, ["carnetchequeid"] = book, ["agencebid"] = bank, ["statuschequeid"] = 4 });
        return (Cheque("001"), Cheque("002"));
    }

    /// <summary>The cheque's status and its link (0 when null).</summary>
    static decimal[] Cheque(NpgsqlConnection cn, long cheque, string link) =>
        cn.Row($"select statuschequeid, {link} from cheques where chequeid = @p0", cheque);
}
