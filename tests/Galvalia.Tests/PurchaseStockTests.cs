using Npgsql;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The database rules the purchase, stock and journal screens rest on, in the database named by
/// GALVALIA_TEST_DB (skipped when it is not set): the client stock of Stock -> Stock/Client
/// (05-stock.sql), the totals a document discount leaves on a supplier credit note (04-totals.sql)
/// and the product journal's rows that Edit opens (02-views.sql). Each test works in a transaction
/// that it rolls back.
/// </summary>
public class PurchaseStockTests
{
    /// <summary>
    /// A client's product gets what the entries tab saves (entreecltViewModel Saveentreeclt: qte,
    /// qtetheo = qte, ecart 0); an exit saved as the exits tab saves it (sortiecltViewModel
    /// Savesortieclt) takes it out, its edit (qte only) moves it, its deletion (Deletesortieclt) puts
    /// it back: entree, sortie and qtestock as the stock tab reads them (stockcltViewModel).
    /// </summary>
    [Fact]
    public void ClientStockExitSavedEditedAndDeletedMovesTheClientsProduct()
    {
        using var db = Db.Open();
        if (db == null) return;
        var client = db.Client();
        var produit = db.Insert("produitclts", new() { ["clientid"] = client, ["libelle"] = "test" });
        db.Insert("entreeclts", new() { ["clientid"] = client, ["produitcltid"] = produit, ["qte"] = 10m, ["qtetheo"] = 10m });
        var sortie = db.Insert("sortieclts", new() { ["clientid"] = client, ["produitcltid"] = produit, ["qte"] = 4m, ["qtetheo"] = 4m });
        const string read = "select entree, sortie, qtestock from produitclts where produitcltid = @p0";
        var states = new List<decimal[]> { db.Row(read, produit) };

        db.Execute("update sortieclts set qte = 3, description = 'x' where sortiecltid = @p0", sortie);
        states.Add(db.Row(read, produit));
        db.Execute("delete from sortieclts where sortiecltid = @p0", sortie);
        states.Add(db.Row(read, produit));

        Assert.Equal(new[] { new[] { 10m, 4m, 6m }, new[] { 10m, 3m, 7m }, new[] { 10m, 0m, 10m } }, states);
    }

    /// <summary>
    /// The credit note's discount window (masterremiseViewModel.validerremise, "Net à payer", typeid
    /// 18) brings 119 TTC down to 107.1: it clears the header's correction and rewrites each line
    /// at rate (119 - 107.1) * 100 / 119 = 10 %. The header then shows the gross and net HT, the
    /// discount amount and rate, the VAT and the new total and amount due.
    /// </summary>
    [Fact]
    public void CreditNoteDiscountRewritesItsLinesAndHeader()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var avoir = db.Insert("favoirs", new() { ["fournisseurid"] = db.Supplier(), ["siteid"] = site,
            ["modepieceid"] = db.Insert("modepieces", new()), ["etatfactureid"] = db.Insert("etatfactures", new() { ["libelle"] = "test" }),
            ["correction"] = 5m });
        var ligne = db.Insert("detfavoirs", new() { ["favoirid"] = avoir, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 2m,
            ["totalht"] = 100m, ["totalhtnet"] = 100m, ["tva"] = 19m, ["vtva"] = 19m, ["totalttc"] = 119m, ["totalttcnet"] = 119m });
        Assert.Equal(new[] { 124m, 124m }, db.Row("select totalttc, netapayer from favoirs where favoirid = @p0", avoir));

        db.Execute("update favoirs set correction = 0 where favoirid = @p0", avoir);
        db.Execute("update detfavoirs set remise = 10, totalhtnet = 90, vtva = 17.1, totalttcnet = 107.1 where detfavoirid = @p0", ligne);

        Assert.Equal(new[] { 100m, 90m, 10m, 10m, 17.1m, 107.1m, 107.1m }, db.Row("select totalbrutht, totalnetht, vremise, remise, " +
            "totaltva, totalttc, netapayer from favoirs where favoirid = @p0", avoir));
    }

    /// <summary>
    /// The product journal (journalproduitViewModel, getjournalproduit with the values it passes for
    /// purchases and stock) gives a credit note line and a transfer line the typeid and docid that
    /// Edit opens: 12 with the favoirid (favoirView), 15 with the bontransfertid (the transfer window).
    /// </summary>
    [Fact]
    public void ProductJournalRowsNameTheDocumentEditOpens()
    {
        using var db = Db.Open();
        if (db == null) return;
        var (produit, site) = db.Parents();
        var avoir = db.Insert("favoirs", new() { ["fournisseurid"] = db.Supplier(), ["siteid"] = site,
            ["modepieceid"] = db.Insert("modepieces", new()), ["etatfactureid"] = db.Insert("etatfactures", new() { ["libelle"] = "test" }) });
        db.Insert("detfavoirs", new() { ["favoirid"] = avoir, ["produitid"] = produit, ["siteid"] = site, ["qte"] = 1m });
        var transfert = db.Insert("bontransferts", new() { ["siteid"] = site, ["siterecepteurid"] = site, ["etatbontransfertid"] = 1 });
        db.Insert("detbontransferts", new() { ["bontransfertid"] = transfert, ["produitid"] = produit, ["siteid"] = site,
            ["siterecepteurid"] = site, ["qte"] = 1m, ["etatbontransfertid"] = 1 });

        using var cmd = new NpgsqlCommand("select distinct vtypeid, vdocid from getjournalproduit(" +
            string.Join(", ", Enumerable.Range(0, 21).Select(i => "@p" + i)) + ") order by vtypeid", db);
        object[] values = { produit, null, null, null, null, false, true, true, false, null, null, null,
            null, true, false, true, null, null, false, false, false };
        for (var i = 0; i < values.Length; i++) cmd.Parameters.Add(new NpgsqlParameter("p" + i, values[i] ?? DBNull.Value));
        var rows = new List<(int, long)>();
        using (var r = cmd.ExecuteReader()) while (r.Read()) rows.Add((r.GetInt32(0), r.GetInt64(1)));
        Assert.Equal(new[] { (12, avoir), (15, transfert) }, rows);
    }
}
