using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The header totals that src/Database/04-totals.sql keeps from the lines and the payments, in the
/// database named by GALVALIA_TEST_DB (skipped when it is not set). Each test works in a transaction
/// that it rolls back, so it leaves nothing behind.
/// </summary>
public class DocumentTotalsTests
{
    /// <summary>
    /// A till ticket of two lines shows its total to pay, and a payment made as the till makes it (a
    /// creglements row plus a creglementdets row naming the ticket, typeid 1) brings it down.
    /// </summary>
    [Fact]
    public void TicketTotalAndAmountDueFollowItsLinesAndPayment()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (client, produit, modepiece, site) = Parents(cn);
        var ticket = cn.Insert("ctickets", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatblid"] = cn.Insert("etatbls", new() { ["libelle"] = "test" }) });
        // 2 x 10.000 HT at 19 % with a 10 % line discount, and 1 x 5.000 without tax
        cn.Insert("detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 2m,
            ["totalht"] = 20m, ["remise"] = 10m, ["totalhtnet"] = 18m, ["tva"] = 19m, ["vtva"] = 3.42m, ["totalttc"] = 23.8m, ["totalttcnet"] = 21.42m });
        cn.Insert("detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["totalht"] = 5m, ["totalhtnet"] = 5m, ["totalttc"] = 5m, ["totalttcnet"] = 5m });

        var t = cn.Row("select totalqte, totalttc, acompte, netapayer, totalavremise, vremise from ctickets where cticketid = @id", ("id", ticket));
        Assert.Equal(new[] { 3m, 26.42m, 0m, 26.42m, 28.8m, 2.38m }, t);

        var payment = cn.Insert("creglements", new() { ["clientid"] = client, ["siteid"] = site, ["typeid"] = 1, ["montant"] = 20m,
            ["montantnet"] = 20m, ["modereglementid"] = cn.Insert("modereglements", new()),
            ["statusreglementid"] = cn.Insert("statusreglements", new() { ["libelle"] = "test" }),
            ["agencebid"] = cn.Insert("agencebs", new()) });
        cn.Insert("creglementdets", new() { ["creglementid"] = payment, ["clientid"] = client, ["typeid"] = 1,
            ["documentid"] = ticket, ["montant"] = 20m });

        t = cn.Row("select totalttc, acompte, netapayer from ctickets where cticketid = @id", ("id", ticket));
        Assert.Equal(new[] { 26.42m, 20m, 6.42m }, t);
    }

    /// <summary>
    /// An invoice whose global discount of 10 % is spread over its lines reports it on the header
    /// (HT before and after, the discount amount and rate), adds the stamp duty to its total, and
    /// takes off what has been paid on it (typeid 0) and its exceptional discount from the net to pay.
    /// </summary>
    [Fact]
    public void InvoiceTotalsShowItsGlobalDiscountStampAndPayment()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (client, produit, modepiece, site) = Parents(cn);
        var facture = cn.Insert("cfactures", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatfactureid"] = cn.Insert("etatfactures", new() { ["libelle"] = "test" }),
            ["droittimbre"] = 1m, ["vremiseexcep"] = 3m });
        // 100 HT -> 90 after the 10 %, DC 1 % = 0.9, TVA 19 % on 90.9 = 17.271; 50 HT -> 45 without tax
        cn.Insert("detcfactures", new() { ["cfactureid"] = facture, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 4m,
            ["totalht"] = 100m, ["remise"] = 10m, ["totalhtnet"] = 90m, ["taxe1"] = 1m, ["vtaxe1"] = 0.9m, ["tva"] = 19m,
            ["vtva"] = 17.271m, ["totalttc"] = 121.38m, ["totalttcnet"] = 108.171m });
        cn.Insert("detcfactures", new() { ["cfactureid"] = facture, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["totalht"] = 50m, ["remise"] = 10m, ["totalhtnet"] = 45m, ["totalttc"] = 50m, ["totalttcnet"] = 45m });

        var f = cn.Row("select totalbrutht, totalnetht, vremise, remise, totaldc, totaltva, totalttc, netapayer from cfactures where cfactureid = @id", ("id", facture));
        Assert.Equal(new[] { 150m, 135m, 15m, 10m, 0.9m, 17.271m, 154.171m, 151.171m }, f);

        cn.Insert("creglements", new() { ["clientid"] = client, ["siteid"] = site, ["typeid"] = 0, ["documentid"] = facture,
            ["montant"] = 100m, ["montantnet"] = 100m, ["modereglementid"] = cn.Insert("modereglements", new()),
            ["statusreglementid"] = cn.Insert("statusreglements", new() { ["libelle"] = "test" }),
            ["agencebid"] = cn.Insert("agencebs", new()) });

        f = cn.Row("select acompte, netapayer from cfactures where cfactureid = @id", ("id", facture));
        Assert.Equal(new[] { 100m, 51.171m }, f);
    }

    /// <summary>
    /// A type-4 payment (an advance on its header, documentid 0) that the payment window spreads over
    /// the client's oldest invoices pays each invoice its detail rows name.
    /// </summary>
    [Fact]
    public void SpreadPaymentLinesPayTheInvoicesTheyName()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (client, produit, modepiece, site) = Parents(cn);
        var facture = cn.Insert("cfactures", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatfactureid"] = cn.Insert("etatfactures", new() { ["libelle"] = "test" }) });
        cn.Insert("detcfactures", new() { ["cfactureid"] = facture, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["totalht"] = 50m, ["totalhtnet"] = 50m, ["totalttc"] = 50m, ["totalttcnet"] = 50m });
        var payment = cn.Insert("creglements", new() { ["clientid"] = client, ["siteid"] = site, ["typeid"] = 4, ["documentid"] = 0,
            ["montant"] = 30m, ["montantnet"] = 30m, ["modereglementid"] = cn.Insert("modereglements", new()),
            ["statusreglementid"] = cn.Insert("statusreglements", new() { ["libelle"] = "test" }),
            ["agencebid"] = cn.Insert("agencebs", new()) });
        Assert.Equal(new[] { 0m, 50m }, cn.Row("select acompte, netapayer from cfactures where cfactureid = @id", ("id", facture)));

        cn.Insert("creglementdets", new() { ["creglementid"] = payment, ["clientid"] = client, ["typeid"] = 4,
            ["documentid"] = facture, ["montant"] = 30m });
        Assert.Equal(new[] { 30m, 20m }, cn.Row("select acompte, netapayer from cfactures where cfactureid = @id", ("id", facture)));
    }

    /// <summary>
    /// A credit note of 200 and a return slip of 50 used in a client payment, as the payment window
    /// writes them (creglementwindow.AjoutReglement.cs addrow0: detail rows typeid 5 and 6 naming them), show
    /// nothing left, so no credit picker offers them again; deleting the payment gives them back.
    /// </summary>
    [Fact]
    public void CreditNoteAndReturnSlipUsedInAPaymentShowNothingLeft()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (client, _, modepiece, site) = Parents(cn);
        var avoir = cn.Insert("cavoirs", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatfactureid"] = cn.Insert("etatfactures", new() { ["libelle"] = "test" }), ["totalttc"] = 200m, ["netapayer"] = 200m });
        var br = cn.Insert("cbrs", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece, ["etatblid"] = 1,
            ["totalttc"] = 50m, ["netapayer"] = 50m });
        var payment = cn.Insert("creglements", new() { ["clientid"] = client, ["siteid"] = site, ["modereglementid"] = 1,
            ["statusreglementid"] = cn.Min("statusreglements"), ["agencebid"] = cn.Min("agencebs") });
        cn.Insert("creglementdets", new() { ["creglementid"] = payment, ["clientid"] = client, ["typeid"] = 5, ["documentid"] = avoir, ["montant"] = 200m });
        cn.Insert("creglementdets", new() { ["creglementid"] = payment, ["clientid"] = client, ["typeid"] = 6, ["documentid"] = br, ["montant"] = 50m });
        decimal[] Credits() => cn.Row("select (select acompte from cavoirs where cavoirid = @p0), (select netapayer from cavoirs where cavoirid = @p0), " +
            "(select acompte from cbrs where cbrid = @p1), (select netapayer from cbrs where cbrid = @p1)", avoir, br);
        Assert.Equal(new[] { 200m, 0m, 50m, 0m }, Credits());

        cn.Execute("delete from creglements where creglementid = @p0", payment);
        Assert.Equal(new[] { 0m, 200m, 0m, 50m }, Credits());
    }

    /// <summary>
    /// A BL Transport (cblts) of two lines with a 10 % line discount reports their sums on its header,
    /// which its footer, print and Remise window read, and takes its stored acompte off the net to pay.
    /// </summary>
    [Fact]
    public void TransportNoteTotalsFollowItsLines()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (client, produit, modepiece, site) = Parents(cn);
        var cblt = cn.Insert("cblts", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatblid"] = 1, ["acompte"] = 69.513m });
        // 3 x 100 HT -> 270 after the 10 %, DC 1 % = 2.7, TVA 19 % on 272.7 = 51.813; 1 x 50 HT -> 45 without tax
        cn.Insert("detcblts", new() { ["cbltid"] = cblt, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 3m, ["ht"] = 100m,
            ["totalht"] = 300m, ["remise"] = 10m, ["totalhtnet"] = 270m, ["taxe1"] = 1m, ["vtaxe1"] = 2.7m, ["tva"] = 19m,
            ["vtva"] = 51.813m, ["totalttc"] = 360.57m, ["totalttcnet"] = 324.513m });
        cn.Insert("detcblts", new() { ["cbltid"] = cblt, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m, ["ht"] = 50m,
            ["totalht"] = 50m, ["remise"] = 10m, ["totalhtnet"] = 45m, ["totalttc"] = 50m, ["totalttcnet"] = 45m });

        Assert.Equal(new[] { 4m, 350m, 315m, 35m, 10m, 51.813m, 369.513m, 300m }, cn.Row("select totalqte, totalbrutht, totalnetht, " +
            "vremise, remise, totaltva, totalttc, netapayer from cblts where cbltid = @id", ("id", cblt)));
    }

    /// <summary>
    /// A supplier order of 300 paid 100 by a payment of type Commande (freglementViewModel, typeid 3)
    /// shows 100 paid and 200 to pay, so the payment window offers only the rest (netapayer &gt; 0).
    /// </summary>
    [Fact]
    public void SupplierOrderPaymentBringsDownItsAmountDue()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (_, produit, modepiece, site) = Parents(cn);
        var supplier = cn.Supplier();
        var commande = cn.Insert("fcommandes", new() { ["fournisseurid"] = supplier, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatcommandeid"] = 1 });
        cn.Insert("detfcs", new() { ["fcommandeid"] = commande, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 3m,
            ["totalht"] = 300m, ["totalhtnet"] = 300m, ["totalttc"] = 300m, ["totalttcnet"] = 300m });
        cn.Insert("freglements", new() { ["fournisseurid"] = supplier, ["siteid"] = site, ["typeid"] = 3, ["documentid"] = commande,
            ["montant"] = 100m, ["montantnet"] = 100m, ["modereglementid"] = 1, ["statusreglementid"] = cn.Min("statusreglements"),
            ["agencebid"] = cn.Min("agencebs") });

        Assert.Equal(new[] { 300m, 100m, 200m }, cn.Row("select totalttc, acompte, netapayer from fcommandes where fcommandeid = @id", ("id", commande)));
    }

    /// <summary>
    /// A supplier credit note of 120 used in a supplier payment (freglementwindow.AjoutReglement.cs addrow0: a
    /// detail row typeid 5 naming it) and a return slip of 40 offset on a delivery note's payment
    /// (documentavid, typeid 2) show nothing left; deleting the payments gives them back.
    /// </summary>
    [Fact]
    public void SupplierCreditNoteAndReturnSlipUsedInPaymentsShowNothingLeft()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (_, _, modepiece, site) = Parents(cn);
        var supplier = cn.Supplier();
        var avoir = cn.Insert("favoirs", new() { ["fournisseurid"] = supplier, ["siteid"] = site, ["modepieceid"] = modepiece,
            ["etatfactureid"] = cn.Insert("etatfactures", new() { ["libelle"] = "test" }), ["totalttc"] = 120m, ["netapayer"] = 120m });
        var br = cn.Insert("fbrs", new() { ["fournisseurid"] = supplier, ["siteid"] = site, ["modepieceid"] = modepiece, ["etatblid"] = 1,
            ["totalttc"] = 40m, ["netapayer"] = 40m });
        long Payment(Dictionary<string, object> values) => cn.Insert("freglements", new(values) { ["fournisseurid"] = supplier,
            ["siteid"] = site, ["modereglementid"] = 1, ["statusreglementid"] = cn.Min("statusreglements"), ["agencebid"] = cn.Min("agencebs") });
        var payment = Payment(new());
        cn.Insert("freglementdets", new() { ["freglementid"] = payment, ["fournisseurid"] = supplier, ["typeid"] = 5, ["documentid"] = avoir, ["montant"] = 120m });
        var blPayment = Payment(new() { ["typeid"] = 2, ["documentid"] = cn.Fbl((int)site), ["documentavid"] = br, ["montantav"] = 40m });
        decimal[] Credits() => cn.Row("select (select acompte from favoirs where favoirid = @p0), (select netapayer from favoirs where favoirid = @p0), " +
            "(select acompte from fbrs where fbrid = @p1), (select netapayer from fbrs where fbrid = @p1)", avoir, br);
        Assert.Equal(new[] { 120m, 0m, 40m, 0m }, Credits());

        cn.Execute("delete from freglements where freglementid in (@p0, @p1)", payment, blPayment);
        Assert.Equal(new[] { 0m, 120m, 0m, 40m }, Credits());
    }

    /// <summary>
    /// A deposit slip holding cheques of 120 and 80 (the latter given a slip amount of 75 in the slip's
    /// grid, bordereauview's "update creglements set montantbordereau") shows montant 200 and
    /// montantreel 195; the cheque of 80 taken off it (bordereauViewModel's "bordereauid=null") leaves
    /// 120 and 120, and put on another slip (creglementsearch) counts there.
    /// </summary>
    [Fact]
    public void DepositSlipAmountsFollowItsCheques()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (client, _, _, site) = Parents(cn);
        long Slip() => cn.Insert("bordereaus", new() { ["siteid"] = site, ["modereglementid"] = 2, ["agencebid"] = cn.Min("agencebs") });
        long Cheque(long slip, decimal amount) => cn.Insert("creglements", new() { ["clientid"] = client, ["siteid"] = site,
            ["montant"] = amount, ["montantnet"] = amount, ["modereglementid"] = 2, ["statusreglementid"] = cn.Min("statusreglements"),
            ["agencebid"] = cn.Min("agencebs"), ["bordereauid"] = slip });
        var (slip, other) = (Slip(), Slip());
        Cheque(slip, 120m);
        var cheque = Cheque(slip, 80m);
        cn.Execute("update creglements set montantbordereau=@p0 where creglementid=@p1", 75m, cheque);
        decimal[] Amounts(long id) => cn.Row("select montant, montantreel from bordereaus where bordereauid = @p0", id);
        Assert.Equal(new[] { 200m, 195m }, Amounts(slip));

        cn.Execute("update creglements  set bordereauid=null,statusreglementid=1 where creglementid=@p0", cheque);
        Assert.Equal(new[] { 120m, 120m }, Amounts(slip));
        cn.Execute("update creglements  set  bordereauid=@p0,statusreglementid=1  where creglementid=@p1", other, cheque);
        Assert.Equal(new[] { 80m, 75m }, Amounts(other));
    }

    /// <summary>A client, a product (on the family rows 03-data.sql creates), a piece mode and the site.</summary>
    static (long client, long produit, long modepiece, long site) Parents(NpgsqlConnection cn)
    {
        var (produit, site) = cn.Parents();
        return (cn.Client(), produit, cn.Insert("modepieces", new()), site);
    }
}
