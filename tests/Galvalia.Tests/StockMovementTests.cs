using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The stock that src/Database/05-stock.sql keeps from the documents' lines (stocks, stock2s,
/// stockbybobines) and the withholdings that 04-totals.sql counts as paid, in the database named by
/// GALVALIA_TEST_DB (skipped when it is not set). Each test works in a transaction that it rolls back.
/// </summary>
public class StockMovementTests
{
    /// <summary>
    /// A purchase delivery note line of a variant raises its site's stock (stocks and stock2s); a sales
    /// delivery note line lowers it. The product's own row (produit2id null, what the product screens
    /// read) holds the whole stock of the product sold by variant.
    /// </summary>
    [Fact]
    public void DeliveryNotesRaiseAndLowerTheStockOfTheirSite()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var variant = db.Variant(produit);
        db.Insert("detfbls", new() { ["fblid"] = db.Fbl(site), ["produitid"] = produit, ["produit2id"] = variant, ["siteid"] = site, ["qte"] = 10m });
        db.Insert("detcbls", new() { ["cblid"] = db.Header("cbls", site, "cbldate", DateTime.Now),
            ["produitid"] = produit, ["produit2id"] = variant, ["siteid"] = site, ["qte"] = 3m });

        Assert.Equal(new[] { 7m, 7m, 7m }, db.Row("select (select qtestock from stocks where siteid = @p0 and produitid = @p1 and produit2id = @p2), " +
            "(select qtestock from stock2s where siteid = @p0 and produitid = @p1 and produit2id = @p2), " +
            "(select qtestock from vproduitstocks where siteid = @p0 and produitid = @p1)", site, produit, variant));
    }

    /// <summary>
    /// A purchase invoice line made from a delivery note line (detfblid) does not count the goods
    /// again; an invoice line of its own does.
    /// </summary>
    [Fact]
    public void InvoiceLineTiedToADeliveryNoteLineDoesNotCountTwice()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var bl = db.Insert("detfbls", new() { ["fblid"] = db.Fbl(site), ["produitid"] = produit, ["siteid"] = site, ["qte"] = 10m });
        var facture = db.Insert("ffactures", new() { ["fournisseurid"] = db.Supplier(), ["siteid"] = site,
            ["modepieceid"] = db.Insert("modepieces", new()), ["etatfactureid"] = db.Insert("etatfactures", new() { ["libelle"] = "test" }) });
        db.Insert("detffactures", new() { ["ffactureid"] = facture, ["detfblid"] = bl, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 10m });
        Assert.Equal(10m, db.Stock(site, produit));

        db.Insert("detffactures", new() { ["ffactureid"] = facture, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 2m });
        Assert.Equal(12m, db.Stock(site, produit));
    }

    /// <summary>
    /// A ticket invoiced at the till (caisseViewModel.PopupGenererFacture.cs: the invoice lines keep the ticket lines'
    /// detcticketid) leaves the stock once: 10 received, a ticket of 2, invoiced, leave 8.
    /// </summary>
    [Fact]
    public void InvoiceLineTiedToATicketLineDoesNotCountTwice()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var client = db.Client();
        db.Insert("detfbls", new() { ["fblid"] = db.Fbl(site), ["produitid"] = produit, ["siteid"] = site, ["qte"] = 10m });
        var ticket = db.Insert("ctickets", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = db.Insert("modepieces", new()),
            ["etatblid"] = 3, ["transfere"] = true });
        var ligne = db.Insert("detctickets", new() { ["cticketid"] = ticket, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 2m });
        var facture = db.Insert("cfactures", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = db.Insert("modepieces", new()),
            ["etatfactureid"] = 1, ["cticketid"] = ticket });
        db.Insert("detcfactures", new() { ["cfactureid"] = facture, ["detcticketid"] = ligne, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 2m });
        Assert.Equal(8m, db.Stock(site, produit));
    }

    /// <summary>
    /// With transfers validated in steps (modebontransfert 1), a transfer line leaves the sending site
    /// once sent (state 2) and reaches the receiving site once received (state 3), as the program moves
    /// the lines' state (bontransfertViewModel.pointerall).
    /// </summary>
    [Fact]
    public void TransferMovesStockBetweenSitesInTheStatesOfTheRules()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        db.Insert("defaultconfigs", new() { ["paramname"] = "modebontransfert", ["paramvalue"] = "1" });
        var site2 = (int)db.Insert("sites", new() { ["libelle"] = "test" });
        db.Insert("detfbls", new() { ["fblid"] = db.Fbl(site), ["produitid"] = produit, ["siteid"] = site, ["qte"] = 10m });
        var transfert = db.Insert("bontransferts", new() { ["siteid"] = site, ["siterecepteurid"] = site2, ["etatbontransfertid"] = 1 });
        db.Insert("detbontransferts", new() { ["bontransfertid"] = transfert, ["produitid"] = produit, ["siteid"] = site,
            ["siterecepteurid"] = site2, ["qte"] = 4m, ["etatbontransfertid"] = 1 });
        var states = new List<(decimal, decimal)> { (db.Stock(site, produit), db.Stock(site2, produit)) };
        foreach (var etat in new[] { 2, 3 })
        {
            db.Execute("update detbontransferts set etatbontransfertid = @p0 where bontransfertid = @p1", etat, transfert);
            states.Add((db.Stock(site, produit), db.Stock(site2, produit)));
        }

        Assert.Equal(new[] { (10m, 0m), (6m, 0m), (6m, 4m) }, states);
    }

    /// <summary>
    /// Validating an inventory (inventaireViewModel Confirmer: validee and ecart = stockreel -
    /// stockactuelle on its lines) brings the stock to the counted quantity.
    /// </summary>
    [Fact]
    public void InventoryValidationBringsTheStockToTheCount()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        db.Insert("detfbls", new() { ["fblid"] = db.Fbl(site), ["produitid"] = produit, ["siteid"] = site, ["qte"] = 10m });
        var inventaire = db.Insert("inventaires", new() { ["siteid"] = site });
        db.Insert("detinventaires", new() { ["inventaireid"] = inventaire, ["produitid"] = produit, ["siteid"] = site,
            ["stockactuelle"] = 10m, ["stockreel"] = 7m });
        Assert.Equal(10m, db.Stock(site, produit));

        db.Execute("update detinventaires set validee = @p0, ecart = stockreel - stockactuelle where inventaireid = @p1", true, inventaire);
        Assert.Equal(7m, db.Stock(site, produit));
    }

    /// <summary>
    /// A reel received on a reel delivery note line (modereceptionid 1) gets its stockbybobines row; a
    /// reel exit naming its arrival (stockorigineid) takes it out, and deleting the exit brings it back.
    /// </summary>
    [Fact]
    public void ReelIsReceivedAndTakenOut()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var fbl = db.Fbl(site);
        db.Insert("detfbls", new() { ["fblid"] = fbl, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["modereceptionid"] = 1, ["lot"] = "123456789012345678", ["poids"] = 250m });
        const string reel = "select qtestock, qtesortie, poids from stockbybobines where siteid = @p0 and produitid = @p1 and arrivageid = @p2";
        Assert.Equal(new[] { 1m, 0m, 250m }, db.Row(reel, site, produit, fbl));

        var sortie = db.Insert("sortieprods", new() { ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["lot"] = "123456789012345678", ["poids"] = 250m, ["modereceptionid"] = 1, ["stockorigineid"] = fbl });
        Assert.Equal(new[] { 0m, 1m, 250m }, db.Row(reel, site, produit, fbl));

        db.Execute("delete from sortieprods where sortieprodid = @p0", sortie);
        Assert.Equal(new[] { 1m, 0m, 250m }, db.Row(reel, site, produit, fbl));
    }

    /// <summary>
    /// A payment made as the client payment window makes it (CreglementWindow): the withholding of the
    /// invoice in a withholding row, the cash in a payment line; together they settle the invoice and
    /// mark its withholding paid.
    /// </summary>
    [Fact]
    public void WithholdingCountsAsPaidOnTheInvoice()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var client = db.Client();
        var facture = db.Insert("cfactures", new() { ["clientid"] = client, ["siteid"] = site, ["modepieceid"] = db.Insert("modepieces", new()),
            ["etatfactureid"] = db.Insert("etatfactures", new() { ["libelle"] = "test" }), ["tauxrs"] = 1.5m });
        db.Insert("detcfactures", new() { ["cfactureid"] = facture, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m,
            ["totalht"] = 1000m, ["totalhtnet"] = 1000m, ["totalttc"] = 1000m, ["totalttcnet"] = 1000m });
        var agence = db.Insert("agencebs", new());
        var payment = db.Insert("creglements", new() { ["clientid"] = client, ["siteid"] = site, ["typeid"] = 0, ["montant"] = 1000m,
            ["montantnet"] = 985m, ["montantrs"] = 15m, ["modereglementid"] = db.Insert("modereglements", new()),
            ["statusreglementid"] = db.Insert("statusreglements", new() { ["libelle"] = "test" }), ["agencebid"] = agence });
        var retenue = db.Insert("cretenues", new() { ["creglementid"] = payment, ["clientid"] = client, ["siteid"] = site,
            ["montant"] = 15m, ["agencebid"] = agence });
        db.Insert("detcretenues", new() { ["cretenueid"] = retenue, ["clientid"] = client, ["cfactureid"] = facture, ["montant"] = 15m, ["creglementid"] = payment });
        db.Insert("creglementdets", new() { ["creglementid"] = payment, ["clientid"] = client, ["typeid"] = 0, ["documentid"] = facture, ["montant"] = 985m });

        Assert.Equal(new[] { 15m, 1000m, 0m, 15m }, db.Row("select totalrs, acompte, netapayer, rspaye from cfactures where cfactureid = @p0", facture));
    }
}
