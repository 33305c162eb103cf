/*
 * Checks that journalproduit turns delivery-note, invoice and credit-note lines into journal rows.
 * It covers the net unit price, the transfer flag, the customer and salesman lookup, the defaults
 * for a missing product, and the variant labels. It also checks how GetWeekOfMonth numbers weeks
 * under different cultures. Each test first calls Session's Reset.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: the product sales journal turns delivery-note lines into journal rows
/// (journalproduit.GetProduitcbl; the screens hand it the context's detcbls). Its ticket twin,
/// GetProduitcticket, cannot run here: detcticket has properties of the WPF type Visibility.
/// GetWeekOfMonth gives the rows' week for the journals grouped by week.
/// </summary>
[Collection("mydbinit")]
public class SalesJournalTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Reset runs before each one.
    /// </summary>
    public SalesJournalTests() => Reset();

    /// <summary>
    /// Every line shares delivery note 40 (number 250007, customer 3, salesman Ali) and totalttcnet
    /// 19, so a row's ttcnet is 19 divided by qte. produit2id is 77 only when a variant is passed.
    /// </summary>
    static detcbl Line(long id, decimal qte, decimal qtetrans, produit p = null, produit2 v = null) => new()
    {
        detcblid = id, produitid = 9, siteid = 1, qte = qte, qtetrans = qtetrans, ttc = 10m, remise = 5m, totalht = 16m,
        totalttcnet = 19m, cblid = 40, produit = p, produit2id = v == null ? null : 77, produit2 = v,
        cbl = new cbl { cblid = 40, cblnumero = 250007, clientid = 3, cbldate = new DateTime(2025, 3, 5), employee = new employee { name = "Ali" } },
    };

    [Fact]
    public void DeliveryNoteLines_BecomeJournalRowsWithTheCustomerSalesmanAndVariant()
    {
        var customers = new ObservableCollection<client> { new() { clientid = 3, nom = "Dupont" } };
        var variant = new produit2 { taille = new taille { taillelibelle = "XL" }, couleur = new couleur { couleurlibelle = "Rouge" } };
        var lines = new[] { Line(1, 2m, 2m, new produit { familleid = 4, sousfamilleid = 6 }, variant), Line(2, 3m, 1m) };

        var rows = journalproduit.GetProduitcbl(lines.AsQueryable(), customers).ToList();

        var a = rows[0];
        Assert.Equal((1L, 2m, 16m, 19m, 9.5m), (a.detid, a.qte, a.totalht, a.totalttc, a.ttcnet)); // net unit price 19 / 2
        Assert.True(a.transfere);                                   // fully transferred
        Assert.Equal(("Dupont", "Ali", "BL", "Vente", 250007L, 2), (a.tiers, a.commercial, a.doclibelle, a.doctype, a.docnumero, a.typeid));
        Assert.Equal((4, 6, "XL", "Rouge"), (a.familleid, a.sousfamilleid, a.Taille, a.Couleur));

        var b = rows[1];
        Assert.False(b.transfere);                                  // 1 of 3 transferred
        Assert.Equal((0, 0, 6.333m), (b.familleid, b.sousfamilleid, b.ttcnet)); // no product: family 0; 19 / 3 rounded to 3 places
        Assert.Null(b.Taille);

        // A null customer list still yields a row, with an empty customer name.
        Assert.Equal("", journalproduit.GetProduitcbl(new[] { Line(3, 1m, 0m) }.AsQueryable(), null).Single().tiers);
    }

    [Fact]
    public void AZeroQuantityLineOrACustomerMissingFromTheList_StillGivesItsJournalRow()
    {
        var customers = new ObservableCollection<client> { new() { clientid = 3, nom = "Dupont" } };
        var invoice = new cfacture { cfactureid = 41, clientid = 8, cfacturedate = new DateTime(2025, 3, 5), employee = new employee(), typefacture = new typefacture() };
        var invoiced = journalproduit.GetProduitcfacture(new[]
        {
            new detcfacture { detcfactureid = 1, qte = 0m, totalttcnet = 5m, cfactureid = 41, cfacture = invoice },
            new detcfacture { detcfactureid = 2, qte = 2m, totalttcnet = 5m, cfactureid = 41, cfacture = invoice },
        }.AsQueryable(), customers).ToList();
        // A zero quantity gives a net unit price of 0 rather than a division; 5 / 2 gives 2.5.
        Assert.Equal(new[] { 0m, 2.5m }, invoiced.Select(x => x.ttcnet));
        Assert.Equal("", invoiced[0].tiers);                        // customer 8 is not in the list

        var credited = journalproduit.GetProduitcavoir(new[] { new detcavoir { detcavoirid = 1, qte = 0m, totalttcnet = 5m,
            cavoir = new cavoir { clientid = 8, cavoirdate = new DateTime(2025, 3, 5), employee = new employee() } } }.AsQueryable(), customers).Single();
        // Unlike an invoice, a credit note whose customer is missing from the list gets a null
        // name, not an empty one.
        Assert.Equal((0m, null), (credited.ttcnet, credited.tiers));
    }

    [Fact]
    public void WeekOfMonth_FollowsTheCulturesFirstDayOfWeek()
    {
        // March 2025 begins on a Saturday; these three asserts expect weeks to start on Sunday.
        Assert.Equal(1, journalproduit.GetWeekOfMonth(new DateTime(2025, 3, 1)));  // Saturday
        Assert.Equal(2, journalproduit.GetWeekOfMonth(new DateTime(2025, 3, 2)));  // Sunday starts week 2
        // Sunday-first weeks begin on 2, 9, 16, 23 and 30 March, so Monday 31 March falls in week
        // 6.
        Assert.Equal(6, journalproduit.GetWeekOfMonth(new DateTime(2025, 3, 31)));
        var mondayFirst = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        mondayFirst.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
        // GetWeekOfMonth reads CurrentCulture; with Monday-first weeks, Sunday 2 March stays in
        // week 1 beside Saturday 1 March.
        CultureInfo.CurrentCulture = mondayFirst;
        Assert.Equal(1, journalproduit.GetWeekOfMonth(new DateTime(2025, 3, 2)));
    }
}
