using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The quantity already transferred (qtetrans) that src/Database/07-transfers.sql keeps on a source
/// line from the later lines that name it, in the database named by GALVALIA_TEST_DB (skipped when it
/// is not set), read back as the transfer screens read it. Each test rolls its rows back.
/// </summary>
public class TransferredQuantityTests
{
    /// <summary>
    /// An order line of 10 delivered 4 shows 4 transferred and offers 6 (cblcommandeViewModel,
    /// mastertransfert: qte - qtetrans); invoicing the 6 straight from the order leaves nothing to
    /// offer (qtetrans &lt; qte); deleting the delivery line gives its 4 back.
    /// </summary>
    [Fact]
    public void OrderLineDeliveredInPartOffersTheRestAndGetsItBackWhenTheDeliveryLineGoes()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var client = cn.Client();
        var commande = Doc(cn, "ccommandes", "clientid", client, "etatcommandeid", site);
        var detcc = Line(cn, "detccs", "ccommandeid", commande, produit, site, 10m);

        var detcbl = Line(cn, "detcbls", "cblid", Doc(cn, "cbls", "clientid", client, "etatblid", site), produit, site, 4m, ("detccid", detcc));
        Assert.Equal(new[] { 4m, 6m }, cn.Row("select qtetrans, qte - qtetrans from detccs where detccid = @p0", detcc));

        Line(cn, "detcfactures", "cfactureid", Doc(cn, "cfactures", "clientid", client, "etatfactureid", site), produit, site, 6m, ("detccid", detcc));
        Assert.Equal(new[] { 10m, 0m }, cn.Row("select qtetrans, count(*) filter (where qtetrans < qte)::numeric from detccs where detccid = @p0 group by qtetrans", detcc));

        cn.Execute("delete from detcbls where detcblid = @p0", detcbl);
        Assert.Equal(6m, cn.Row("select qtetrans from detccs where detccid = @p0", detcc)[0]);
    }

    /// <summary>
    /// A delivery note line of 5 invoiced whole is no longer offered for invoicing (cfacturationbl:
    /// qte - qtetrans); the invoice line's quantity brought down to 2 and then moved to the note's
    /// other line moves the transferred quantity with it.
    /// </summary>
    [Fact]
    public void DeliveryNoteLineInvoicedFollowsTheInvoiceLine()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var client = cn.Client();
        var cbl = Doc(cn, "cbls", "clientid", client, "etatblid", site);
        var first = Line(cn, "detcbls", "cblid", cbl, produit, site, 5m);
        var second = Line(cn, "detcbls", "cblid", cbl, produit, site, 3m);

        var detcf = Line(cn, "detcfactures", "cfactureid", Doc(cn, "cfactures", "clientid", client, "etatfactureid", site), produit, site, 5m, ("detcblid", first));
        Assert.Equal(new[] { 5m, 0m }, cn.Row("select qtetrans, qte - qtetrans from detcbls where detcblid = @p0", first));

        cn.Execute("update detcfactures set qte = 2 where detcfactureid = @p0", detcf);
        Assert.Equal(2m, cn.Row("select qtetrans from detcbls where detcblid = @p0", first)[0]);

        cn.Execute("update detcfactures set detcblid = @p0 where detcfactureid = @p1", second, detcf);
        Assert.Equal(new[] { 0m, 2m }, cn.Row("select (select qtetrans from detcbls where detcblid = @p0), " +
            "(select qtetrans from detcbls where detcblid = @p1)", first, second));
    }

    /// <summary>
    /// A supplier order line received whole is no longer offered (fcommandeViewModel, fcommandebl:
    /// qtetrans &lt; qte); invoicing the receipt line marks that line invoiced and leaves the order
    /// line at what was received, as the invoice line names only the receipt line.
    /// </summary>
    [Fact]
    public void SupplierOrderLineReceivedThenInvoicedCountsOnce()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var supplier = cn.Supplier();
        var detfc = Line(cn, "detfcs", "fcommandeid", Doc(cn, "fcommandes", "fournisseurid", supplier, "etatcommandeid", site), produit, site, 10m);
        var detfbl = Line(cn, "detfbls", "fblid", cn.Fbl(site), produit, site, 10m, ("detfcid", detfc));
        Assert.Equal(10m, cn.Row("select qtetrans from detfcs where detfcid = @p0", detfc)[0]);

        Line(cn, "detffactures", "ffactureid", Doc(cn, "ffactures", "fournisseurid", supplier, "etatfactureid", site), produit, site, 10m, ("detfblid", detfbl));
        Assert.Equal(new[] { 10m, 10m }, cn.Row("select (select qtetrans from detfbls where detfblid = @p0), " +
            "(select qtetrans from detfcs where detfcid = @p1)", detfbl, detfc));
    }

    /// <summary>
    /// A customer return naming a delivery line leaves that line's transferred quantity alone (the
    /// return screens count returns in qteretour); crediting the return line marks it transferred, so
    /// retoursventes.cbr's credit note offers it no more (qtetrans &lt; qte).
    /// </summary>
    [Fact]
    public void ReturnLineCreditedWhileTheReturnLeavesTheDeliveryLineAlone()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var client = cn.Client();
        var detcbl = Line(cn, "detcbls", "cblid", Doc(cn, "cbls", "clientid", client, "etatblid", site), produit, site, 5m);
        var detcbr = Line(cn, "detcbrs", "cbrid", Doc(cn, "cbrs", "clientid", client, "etatblid", site), produit, site, 2m, ("detcblid", detcbl));
        Assert.Equal(0m, cn.Row("select qtetrans from detcbls where detcblid = @p0", detcbl)[0]);

        Line(cn, "detcavoirs", "cavoirid", Doc(cn, "cavoirs", "clientid", client, "etatfactureid", site), produit, site, 2m, ("detcbrid", detcbr));
        Assert.Equal(new[] { 2m, 0m }, cn.Row("select qtetrans, count(*) filter (where qtetrans < qte)::numeric from detcbrs where detcbrid = @p0 group by qtetrans", detcbr));
    }

    /// <summary>
    /// A delivery line of 5 returned 2 (mvtsvente save: detcbrs.detcblid) shows 2 returned and 3 left
    /// to return (afficher, remplirdata: qte - qteretour); the return line raised to 5 leaves nothing
    /// to offer (qteretour &lt; qte); named to an invoice line instead, it moves the 5 there, and
    /// deleting it gives them back.
    /// </summary>
    [Fact]
    public void SoldLineReturnedInPartOffersTheRestAndGetsItBackWhenTheReturnLineGoes()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var client = cn.Client();
        var detcbl = Line(cn, "detcbls", "cblid", Doc(cn, "cbls", "clientid", client, "etatblid", site), produit, site, 5m);
        var detcf = Line(cn, "detcfactures", "cfactureid", Doc(cn, "cfactures", "clientid", client, "etatfactureid", site), produit, site, 5m);
        var detcbr = Line(cn, "detcbrs", "cbrid", Doc(cn, "cbrs", "clientid", client, "etatblid", site), produit, site, 2m, ("detcblid", detcbl));
        Assert.Equal(new[] { 2m, 3m }, cn.Row("select qteretour, qte - qteretour from detcbls where detcblid = @p0", detcbl));

        cn.Execute("update detcbrs set qte = 5 where detcbrid = @p0", detcbr);
        Assert.Equal(new[] { 5m, 0m }, cn.Row("select qteretour, count(*) filter (where qteretour < qte)::numeric from detcbls where detcblid = @p0 group by qteretour", detcbl));

        cn.Execute("update detcbrs set detcblid = null, detcfactureid = @p0 where detcbrid = @p1", detcf, detcbr);
        Assert.Equal(new[] { 0m, 5m }, cn.Row("select (select qteretour from detcbls where detcblid = @p0), " +
            "(select qteretour from detcfactures where detcfactureid = @p1)", detcbl, detcf));

        cn.Execute("delete from detcbrs where detcbrid = @p0", detcbr);
        Assert.Equal(0m, cn.Row("select qteretour from detcfactures where detcfactureid = @p0", detcf)[0]);
    }

    /// <summary>
    /// An order line of 10 planned 6 then 4 (Ajouter des lignes: detplanningprods.detccid) is planned
    /// for 10 and leaves Planning journalier's picker (suiviecmdprod2s, qte &gt; qteprod + qteplanning);
    /// a plan line moved to another order line moves its quantity. Its production sheet counts its
    /// real quantity once closed (Fermer: confirme), shown as "Qté Produite", and no more once deleted.
    /// </summary>
    [Fact]
    public void OrderLinePlannedAndProducedLeavesThePlanningPicker()
    {
        using var cn = Db.Open();
        if (cn == null) return;
        var (produit, site) = cn.Parents();
        var commande = Doc(cn, "ccommandes", "clientid", cn.Client(), "etatcommandeid", site);
        var detcc = Line(cn, "detccs", "ccommandeid", commande, produit, site, 10m);
        var other = Line(cn, "detccs", "ccommandeid", commande, produit, site, 5m);
        var plan = cn.Insert("planningprods", new());
        long Planned(long line, decimal qte) => cn.Insert("detplanningprods", new() { ["planningprodid"] = plan, ["detccid"] = line, ["qte"] = qte });
        decimal[] Follow(long line) => cn.Row("select qteplanning, qteprod, (select count(*) from suiviecmdprod2s s where s.detccid = @p0 " +
            "and s.qte > s.qteprod + s.qteplanning) from detccs where detccid = @p0", line);
        Planned(detcc, 6m);
        var moved = Planned(detcc, 4m);
        Assert.Equal(new[] { 10m, 0m, 0m }, Follow(detcc));

        cn.Execute("update detplanningprods set detccid = @p0 where detplanningprodid = @p1", other, moved);
        Assert.Equal(new[] { 6m, 0m, 1m }, Follow(detcc));
        Assert.Equal(new[] { 4m, 0m, 1m }, Follow(other));

        var sheet = cn.Insert("fichesuiveuses", new() { ["produitid"] = produit, ["siteid"] = site, ["detccid"] = detcc, ["qte"] = 4m,
            ["qtereel"] = 4m, ["etatfichesuiveuseid"] = cn.Insert("etatfichesuiveuses", new() { ["libelle"] = "test" }) });
        Assert.Equal(0m, Follow(detcc)[1]);
        cn.Execute("update  fichesuiveuses set confirme=true where fichesuiveuseid=@p0", sheet);
        Assert.Equal(new[] { 6m, 4m, 0m }, Follow(detcc));
        cn.Execute("delete from fichesuiveuses where fichesuiveuseid = @p0", sheet);
        Assert.Equal(new[] { 6m, 0m, 1m }, Follow(detcc));
    }

    /// <summary>A document header of the party, at the site, in state 1 (03-data.sql).</summary>
    static long Doc(NpgsqlConnection cn, string table, string partyColumn, long party, string stateColumn, int site) =>
        cn.Insert(table, new() { [partyColumn] = party, ["siteid"] = site, ["modepieceid"] = cn.Min("modepieces"), [stateColumn] = 1 });

    /// <summary>A line of qte on the header, naming the source line given (link column, id).</summary>
    static long Line(NpgsqlConnection cn, string table, string headerColumn, long header, long produit, int site, decimal qte,
        (string column, long id)? link = null)
    {
        var row = new Dictionary<string, object> { [headerColumn] = header, ["produitid"] = produit, ["siteid"] = site, ["qte"] = qte };
        if (link is { } l) row[l.column] = l.id;
        return cn.Insert(table, row);
    }
}
