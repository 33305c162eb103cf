using Galvalia;
using Galvalia.Model;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// Job: sale and promotion prices are rounded up to the shop's step (mydbinit.ArrondirMillimes,
/// called with mydbinit.valeurarrondisolde by the promotion and label screens).
/// </summary>
public class SalePriceRoundingTests
{
    [Theory]
    [InlineData("12.341", "0.01", "12.35")]
    [InlineData("-12.345", "0.01", "-12.34")] // toward positive infinity
    [InlineData("12.341", "0", "12.341")]    // no step: unchanged
    public void RoundsUpToTheStep(string price, string step, string expected)
        => Assert.Equal(decimal.Parse(expected, System.Globalization.CultureInfo.InvariantCulture),
            mydbinit.ArrondirMillimes(decimal.Parse(price, System.Globalization.CultureInfo.InvariantCulture), decimal.Parse(step, System.Globalization.CultureInfo.InvariantCulture)));
}

/// <summary>
/// Job: the production journal values each production sheet (journalproduit.GetProduitfichesuiveuse,
/// handed the loaded sheets): cost, margin and sale value of the quantity made.
/// </summary>
[Collection("mydbinit")]
public class ProductionJournalTests
{
    public ProductionJournalTests() => Session.Reset();

    static fichesuiveuse Sheet(decimal qte, decimal qtereel, produit p) => new()
    {
        fichesuiveuseid = 1, fichesuiveusenumero = 250003, fichesuiveusedate = new DateTime(2025, 3, 5), siteid = 1,
        qte = qte, qtereel = qtereel, coututotal = 2m, produit = p, client = qtereel > 0 ? new client { nom = "Dupont" } : null,
    };

    [Fact]
    public void SheetsValuedAtTheQuantityMade_OrPlannedWhenNoneRecorded()
    {
        var p = new produit { ht_vente = 5m, cout_revient = 3m };
        var rows = journalproduit.GetProduitfichesuiveuse(new List<fichesuiveuse> { Sheet(10m, 8m, p), Sheet(10m, 0m, p) });

        var made = rows[0];
        Assert.Equal((8m, 16m, 24m, 40m), (made.qte, made.ttc, made.totalht, made.totalttc)); // cost 8*2, margin 8*(5-2), sale value 8*5
        Assert.Equal(("Dupont", "03/2025", 3L, 250003L), (made.tiers, made.doctype, made.docid, made.docnumero));
        Assert.Equal((2m, 5m, 15m), (made.remise, made.tva, made.ht));                       // unit cost, sale price, cost price * sale price
        var planned = rows[1];
        Assert.Equal((10m, 20m, 30m, ""), (planned.qte, planned.ttc, planned.totalht, planned.tiers));
    }

    [Fact]
    public void ASheetWithoutItsProductGivesNoJournal()
        => Assert.Null(journalproduit.GetProduitfichesuiveuse(new List<fichesuiveuse> { Sheet(1m, 1m, null) }));
}

/// <summary>
/// Job: a production sheet's lines show their batches (fichesuiveusedet.getlot in the sheet's
/// line queries, getlotinfo for the batch rows of a line).
/// </summary>
public class ProductionBatchTests
{
    [Fact]
    public void TwoBatchLabelsJoinedOnTwoLines()
    {
        Assert.Equal("A\r\nB", fichesuiveusedet.getlot("A", "B"));
        Assert.Equal("B", fichesuiveusedet.getlot(null, "B"));
        Assert.Equal("A", fichesuiveusedet.getlot("A", ""));
    }

    [Fact]
    public void BatchRowsOfALine_WithBestBeforeDateAndSupplierWhenKnown()
    {
        var dlc = new DateTime(2025, 4, 1);
        var rows = new[]
        {
            new detlotfichesuiveuse { fichesuiveusedetid = 5, lot = "L1", dlc = dlc, fournisseur = "Frs" },
            new detlotfichesuiveuse { fichesuiveusedetid = 5, lot = "", fournisseur = "X" },
            new detlotfichesuiveuse { fichesuiveusedetid = 6, lot = "L9", fournisseur = "" },
            new detlotfichesuiveuse { fichesuiveusedetid = 5, lot = "L2", fournisseur = "" },
        };

        Assert.Equal("LOT: L1 DLC:" + dlc + " FRS:Frs\r\nLOT: L2", fichesuiveusedet.getlotinfo(5, rows));
        Assert.Equal("", fichesuiveusedet.getlotinfo(7, rows));
    }
}
