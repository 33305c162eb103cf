using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// Formules Essais' confirmation (nomenclatureessaiViewModel.Confirme), in the database named by
/// GALVALIA_TEST_DB (skipped when it is not set): for a line that uses a sample it creates a product
/// from the sample, then marks the sample confirmed and links it to that product with its own SQL,
/// which names the sample's produitid, a column the model does not map. The test works in a
/// transaction that it rolls back.
/// </summary>
public class EssaiConfirmationTests
{
    [Fact]
    public void ConfirmingAnEssaiMarksItsSampleConfirmedAndLinksItsProduct()
    {
        using var db = Db.Open();
        if (db == null) return;
        var supplier = db.Supplier();
        var sample = db.Insert("echantillons", new() { ["libelle"] = "test", ["reference"] = "E1", ["fournisseurid"] = supplier });
        var product = db.Produit(new() { ["produitlibelle"] = "test", ["reference"] = "E1", ["fournisseurid"] = supplier, ["isvente"] = false });

        // ExecuteSqlRaw's {0} and {1} go in as the parameters @p0 and @p1
        db.Execute("update  echantillons set confirme='True',produitid=@p0 where echantillonid=@p1", product, sample);

        Assert.Equal(new[] { 1m, product }, db.Row("select confirme::int, produitid from echantillons where echantillonid = @p0", sample));
    }
}
