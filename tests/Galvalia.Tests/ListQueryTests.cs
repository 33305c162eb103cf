using Galvalia;
using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: the list screens show documents and customers through the model's Get...Info queries
/// (handed the context's DbSet; an in-memory list stands for it).
/// </summary>
[Collection("mydbinit")]
public class ListQueryTests
{
    public ListQueryTests() => Reset(siteid: 2);

    [Fact]
    public void CustomerList_LimitedToTheSiteAndCounterSalesWhenSiteIsMandatoryAndUserSeesBySite()
    {
        var q = new[]
        {
            new client { clientid = 1, siteid = 2, employee = new employee { code = "V1" }, clientcategorie2 = new clientcategorie2 { code = 7 } },
            new client { clientid = 2, siteid = 3, isventecomptoir = true },
            new client { clientid = 3, siteid = 3 },
        }.AsQueryable();

        var all = client.GetclientInfo(q).ToList();
        Assert.Equal(new long[] { 1, 2, 3 }, all.Select(x => x.clientid));
        Assert.Equal(("V1", 7L, null, 0L), (all[0].employeecode, all[0].clientzone, all[1].employeecode, all[1].clientzone));

        mydbinit.siteclientobligatoire = true;
        mydbinit.CurrentUserdroit = new userdroit { docventebysite = false };
        Assert.Equal(3, client.GetclientInfo(q).Count());
        mydbinit.CurrentUserdroit = new userdroit { docventebysite = true };
        Assert.Equal(new long[] { 1, 2 }, client.GetclientInfo(q).Select(x => x.clientid));
    }

    [Fact]
    public void TransferVoucherList_TypeLabels_AndLookupByNumber()
    {
        var q = new[]
        {
            new bontransfert { bontransfertid = 1, bontransfertnumero = 240001, typetransfertid = 1 },
            new bontransfert { bontransfertid = 2, bontransfertnumero = 240002, typetransfertid = 2 },
            new bontransfert { bontransfertid = 3, bontransfertnumero = 240003, typetransfertid = 0 },
        }.AsQueryable();

        Assert.Equal(new[] { "Defaut", "Déparé", "Standard" }, bontransfert.GetbontransfertInfo(q).Select(x => x.typelibelle));
        Assert.Equal(2, bontransfert.Getbontransfert(q, 240002).bontransfertid);
        Assert.Null(bontransfert.Getbontransfert(q, 249999));
    }

    [Fact]
    public void DocumentLines_AZeroQuantityLineIsListedWithoutUnitPrice_BesideTheOthers()
    {
        // a comment or free line has quantity 0; the editors list a document's lines through GetProduitInfo
        var fbl = detfbl.GetProduitInfo(new[] { new detfbl { qte = 0m, totalttcnet = 5m }, new detfbl { qte = 2m, totalttcnet = 5m } }.AsQueryable());
        Assert.Equal(new[] { 0m, 2.5m }, fbl.Select(x => x.ttcnet));
        var devis = detfdevis.GetProduitInfo(new[] { new detfdevis { qte = 0m, totalttcnet = 5m }, new detfdevis { qte = 2m, totalttcnet = 5m } }.AsQueryable());
        Assert.Equal(new[] { 0m, 2.5m }, devis.Select(x => x.ttcnet));
        var avoir = detcavoir.GetProduitInfo(new[] { new detcavoir { qte = 0m, totalttcnet = 5m, ttcachat = 1m, detcfacture = new detcfacture { cfacture = new cfacture() } } }.AsQueryable()).Single();
        Assert.Equal((0m, 0m, 0m), (avoir.ttcnet, avoir.margeuttc, avoir.pmargettc));
    }
}
