/*
 * The tests hand in-memory arrays, as IQueryable, to the model's static list queries and check the
 * rows those queries project. The static mydbinit settings (site mandatory, user rights, bobine
 * stock mode, decimal precision) steer what the queries keep, so each test sets the flags it needs
 * after the constructor's reset. The xUnit collection attribute keeps these tests from running
 * alongside the others in the "mydbinit" collection, which share that state. Detailvente's queries
 * are reached by reflection, through the two helpers at the end of the class.
 */
using Galvalia;
using Galvalia.Model;
using Galvalia.ViewModels;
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
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from this reset; the site
    /// filters below keep siteid 2 as the session's site.
    /// </summary>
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
        // Client 1 takes its employee's code, and its category's code as clientzone; client 2 has
        // neither, so it gets a null code and zone 0.
        Assert.Equal(("V1", 7L, null, 0L), (all[0].employeecode, all[0].clientzone, all[1].employeecode, all[1].clientzone));

        mydbinit.siteclientobligatoire = true;
        mydbinit.CurrentUserdroit = new userdroit { docventebysite = false };
        // A mandatory site alone filters nothing while the user's right to see by site is off.
        Assert.Equal(3, client.GetclientInfo(q).Count());
        mydbinit.CurrentUserdroit = new userdroit { docventebysite = true };
        // With that right on, client 3 (site 3) drops out, while client 2, also at site 3, stays
        // because it is a counter-sale client.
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
        // The lookup matches bontransfertnumero, not the id; 240002 finds row 2.
        Assert.Equal(2, bontransfert.Getbontransfert(q, 240002).bontransfertid);
        // An unknown number gives null rather than throwing.
        Assert.Null(bontransfert.Getbontransfert(q, 249999));
    }

    [Fact]
    public void TransferList_InBobineMode_StillLimitedToTheSiteWhenSiteIsMandatoryAndUserSeesBySite()
    {
        var q = new[]
        {
            new vcollbontransfertsview { bontransfertid = 1, siteid = 2, siterecepteurid = 3, modereceptionid = 2 },
            new vcollbontransfertsview { bontransfertid = 2, siteid = 3, siterecepteurid = 4, modereceptionid = 2 },
            new vcollbontransfertsview { bontransfertid = 3, siteid = 2, siterecepteurid = 3, modereceptionid = 0 },
        }.AsQueryable();
        mydbinit.isstockbybobine = true;
        mydbinit.siteclientobligatoire = true;
        mydbinit.CurrentUserdroit = new userdroit { docventebysite = true };
        // Row 2 names site 2 neither as sender nor as receiver. Row 3 differs from row 1 only by
        // modereceptionid 0, so in bobine mode that value drops it too.
        Assert.Equal(new long[] { 1 }, vcollbontransfertsview.GetbtInfo(q, 2).Select(x => x.bontransfertid));
    }

    /// <summary>
    /// A comment, text-only or cancelled line has quantity 0. The editors list a document's lines
    /// through GetProduitInfo, and a delivery or return note's lines through Detailvente.GetInfocbl /
    /// GetInfocblt / GetInfocbr (cblViewModel, cbltViewModel, cbrViewModel.cs): the zero line is
    /// listed without unit price, its unit margin worked from a zero price, instead of stopping the
    /// whole list; the other lines keep theirs.
    /// </summary>
    [Fact]
    public void DocumentLines_AZeroQuantityLineIsListedWithoutUnitPrice_ItsUnitMarginFromAZeroPrice_BesideTheOthers()
    {
        var fbl = detfbl.GetProduitInfo(new[] { new detfbl { qte = 0m, totalttcnet = 5m }, new detfbl { qte = 2m, totalttcnet = 5m } }.AsQueryable());
        // ttcnet is the unit price, totalttcnet / qte: 5 / 2 = 2.5. The zero-quantity line gives 0
        // instead of a division by zero.
        Assert.Equal(new[] { 0m, 2.5m }, fbl.Select(x => x.ttcnet));
        var devis = detfdevis.GetProduitInfo(new[] { new detfdevis { qte = 0m, totalttcnet = 5m }, new detfdevis { qte = 2m, totalttcnet = 5m } }.AsQueryable());
        Assert.Equal(new[] { 0m, 2.5m }, devis.Select(x => x.ttcnet));
        var avoir = detcavoir.GetProduitInfo(new[] { new detcavoir { qte = 0m, totalttcnet = 5m, ttcachat = 1m, detcfacture = new detcfacture { cfacture = new cfacture() } } }.AsQueryable()).Single();
        // With a zero price and a purchase price of 1, the unit margin is 0 - 1 = -1, and the
        // margin percentage is -1 / 1 * 100 = -100.
        Assert.Equal((0m, -1m, -100m), (avoir.ttcnet, avoir.margeuttc, avoir.pmargettc));

        var p = new produit { uniteid = 1 };
        var note = new cbl { cblid = 40, cblnumero = 250007 };
        // Both lines share one product and one note; the second has no sale totals, only purchase
        // prices.
        var cbl = detcbl.GetProduitInfo(new[]
        {
            new detcbl { detcblid = 1, cbl = note, produit = p, qte = 4m, totalhtnet = 100m, totalttcnet = 119m, htachat = 20m, ttcachat = 23.8m },
            new detcbl { detcblid = 2, cbl = note, produit = p, qte = 0m, htachat = 20m, ttcachat = 23.8m },
        }.AsQueryable()).ToList();
        Assert.Equal((29.75m, 20m, 5m, 25m), (cbl[0].ttcnet, cbl[0].margeht, cbl[0].margeuht, cbl[0].pmargeht)); // 100 / 4 - 20, over 20
        // The zero line's margin is 0 - 0 * 20 = 0; its unit margin, 0 - 20 = -20, is -100 % of
        // the cost of 20.
        Assert.Equal((0m, 0m, -20m, -100m), (cbl[1].ttcnet, cbl[1].margeht, cbl[1].margeuht, cbl[1].pmargeht));

        // The same pair of lines goes through each of the three delivery, transfer and return
        // queries, and every result must match the same figures.
        foreach (var rows in new[]
        {
            Lines("GetInfocbl", new[] { new detcblview { id = 1, qte = 4, totalhtnet = 120, totalttcnet = 120, htachat = 20, ttcachat = 20 },
                new detcblview { id = 2, qte = 0, htachat = 20, description = "texte" } }.AsQueryable()),
            Lines("GetInfocblt", new[] { new detcbltview { id = 1, qte = 4, totalhtnet = 120, totalttcnet = 120, htachat = 20, ttcachat = 20 },
                new detcbltview { id = 2, qte = 0, htachat = 20, description = "texte" } }.AsQueryable()),
            Lines("GetInfocbr", new[] { new detcbrview { id = 1, qte = 4, totalhtnet = 120, totalttcnet = 120, htachat = 20, ttcachat = 20 },
                new detcbrview { id = 2, qte = 0, htachat = 20, description = "texte" } }.AsQueryable()),
        })
        {
            // The unit margin is 120 / 4 - 20 = 10, and 10 over the cost of 20 gives 50 %.
            Assert.Equal((10m, 50m), (Value(rows[0], "margeuht"), Value(rows[0], "pmargeht")));
            Assert.Equal((-20m, -100m), (Value(rows[1], "margeuht"), Value(rows[1], "pmargeht")));
        }
    }

    [Fact]
    public void InventoryAndInterventionLines_KeepTheirStoredDates()
    {
        var p = new produit { fournisseur = new fournisseur(), famille = new famille(), sousfamille = new sousfamille(),
            category = new category(), category4 = new category4() };
        var inventaire = new[] { new detinventaire { produit = p, dateaffectaion = D(2025, 3, 10), datecreation = D(2025, 3, 1) } }.AsQueryable();
        // The two dates differ, so a projection that copied dateaffectaion into datecreation would
        // fail here.
        Assert.Equal(D(2025, 3, 1), detinventaire.GetdetinventaireInfo(inventaire).Single().datecreation);

        var intervention = new[] { new detintervention { produit = p, datesaisie = D(2025, 3, 2) } }.AsQueryable();
        Assert.Equal(D(2025, 3, 2), detintervention.GetInfo(intervention).Single().datesaisie);
    }

    // Detailvente derives from the DevExpress.Mvvm stand-in, which this project does not reference,
    // so its static queries are called and its rows read by name.
    static List<object> Lines(string query, object lines) => ((IEnumerable<object>)typeof(detcblview).Assembly
        .GetType("Galvalia.ViewModels.Detailvente").GetMethod(query).Invoke(null, new[] { lines, 0 })).ToList();

    /// <summary>
    /// A missing property makes GetProperty return null, and the call then throws; a non-decimal
    /// value fails the cast. Either way the test fails.
    /// </summary>
    static decimal Value(object row, string name) => (decimal)row.GetType().GetProperty(name).GetValue(row);
}
