using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// What src/Database/04-totals.sql keeps beside the document totals: what has been settled of a
/// bounced client payment (creglements.acompteimpaye) and a client's loyalty points
/// (clients.cumulfidelite, pointfidelite), in the database named by GALVALIA_TEST_DB (skipped when
/// it is not set), in a transaction rolled back at the end.
/// </summary>
public class PaymentLoyaltyTests
{
    /// <summary>
    /// "Suivi impayé" (creglementimpayeView.bvalider_Click) settles a bounced payment with a payment
    /// (typeid 77, documentid 0) whose detail row names it (typeid 77); the screens read what is still
    /// owed as montantnet - acompteimpaye. A changed detail moves it, deleting the payment as the
    /// window's delete does (its detail goes with it) gives it back.
    /// </summary>
    [Fact]
    public void ASettlementOfABouncedPaymentKeepsItsAcompteimpaye()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var client = cn.Client();
        var parents = new Dictionary<string, object> { ["clientid"] = client, ["siteid"] = (int)cn.Min("sites"),
            ["modereglementid"] = cn.Insert("modereglements", new()),
            ["statusreglementid"] = cn.Insert("statusreglements", new() { ["libelle"] = "test" }), ["agencebid"] = cn.Insert("agencebs", new()) };
        var bounced = cn.Insert("creglements", new(parents) { ["typeid"] = 4, ["montant"] = 100m, ["montantnet"] = 100m });
        var other = cn.Insert("creglements", new(parents) { ["typeid"] = 4, ["montant"] = 50m, ["montantnet"] = 50m });
        var settlement = cn.Insert("creglements", new(parents) { ["typeid"] = 77, ["documentid"] = 0, ["montant"] = 60m, ["montantnet"] = 60m });
        var det = cn.Insert("creglementdets", new() { ["creglementid"] = settlement, ["clientid"] = client, ["typeid"] = 77,
            ["documentid"] = bounced, ["montant"] = 60m });
        decimal[] Owed() => cn.Row("select (select montantnet - acompteimpaye from creglements where creglementid = @p0), " +
            "(select montantnet - acompteimpaye from creglements where creglementid = @p1)", bounced, other);

        Assert.Equal(new[] { 40m, 50m }, Owed());
        cn.Execute("update creglementdets set montant = 100 where creglementdetid = @p0", det);
        Assert.Equal(new[] { 0m, 50m }, Owed());
        cn.Execute("update creglementdets set montant = 30, documentid = @p1 where creglementdetid = @p0", det, other);
        Assert.Equal(new[] { 100m, 20m }, Owed());
        cn.Execute("delete from creglements  where  creglementid=@p0 ", settlement);
        Assert.Equal(new[] { 100m, 50m }, Owed());
    }

    /// <summary>
    /// A client's points are its initial points plus its tickets' points (a return line's taken
    /// off), less the points its vouchers use (bonachats.totalfidelite, Mycalcul.Generebonachat);
    /// cumulfidelite keeps what it has earned. A ticket moved to another client by the till
    /// ("update ctickets set clientid=...") takes its points along, a deleted voucher gives its back.
    /// </summary>
    [Fact]
    public void LoyaltyPointsFollowTicketsLessVouchers()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var (client, passager) = (cn.Client(), cn.Client());
        cn.Execute("update clients set pointfideliteinitial = 5 where clientid = @p0", client);
        var ticket = cn.Insert("ctickets", new() { ["clientid"] = passager, ["siteid"] = site, ["modepieceid"] = cn.Insert("modepieces", new()),
            ["etatblid"] = cn.Insert("etatbls", new() { ["libelle"] = "test" }) });
        cn.Insert("detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 3m, ["totalfidelite"] = 300m });
        cn.Insert("detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m, ["totalfidelite"] = 40m, ["retour"] = true });
        decimal[] Points() => cn.Row("select cumulfidelite, pointfidelite from clients where clientid = @p0", client);

        Assert.Equal(new[] { 5m, 5m }, Points());
        cn.Execute("update ctickets set clientid=@p0 where cticketid=@p1", client, ticket);
        Assert.Equal(new[] { 265m, 265m }, Points());
        Assert.Equal(new[] { 0m, 0m }, cn.Row("select cumulfidelite, pointfidelite from clients where clientid = @p0", passager));
        var voucher = cn.Insert("bonachats", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = cn.Insert("modepieces", new()),
            ["etatfactureid"] = cn.Insert("etatfactures", new() { ["libelle"] = "test" }), ["caissierid"] = (int)cn.Min("employees"),
            ["totalttc"] = 10m, ["netapayer"] = 10m, ["totalfidelite"] = 200m });
        Assert.Equal(new[] { 265m, 65m }, Points());
        cn.Execute("delete from bonachats where bonachatid = @p0", voucher);
        Assert.Equal(new[] { 265m, 265m }, Points());
    }
}
