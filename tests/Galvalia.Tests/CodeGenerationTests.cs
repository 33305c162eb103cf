/*
 * Checks how the model's static GetCode, Getnumcardfid and GetCodeBalance methods derive the next
 * customer, supplier, prospect, loyalty card and scale code from the codes already in a queryable.
 * Each test builds rows in memory, calls one method and compares the returned string. The
 * constructor calls Reset before every test. The xUnit collection keeps these tests from running
 * in parallel with the other classes that change mydbinit settings.
 */
using Galvalia;
using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: a new customer, supplier, prospect, loyalty card or weighed item gets its code from the
/// highest existing one (the screens hand the model their DbSet; an in-memory list stands for it).
/// </summary>
[Collection("mydbinit")]
public class CodeGenerationTests
{
    public CodeGenerationTests() => Reset();

    /// <summary>
    /// Turns (code, site, employee id) tuples into client rows in a queryable. With no arguments it
    /// gives an empty one, which is how the first-code cases are set up.
    /// </summary>
    static IQueryable<client> Clients(params (string code, int? site, int? emp)[] rows)
        => rows.Select(r => new client { clientcode = r.code, siteid = r.site, employeeid = r.emp }).ToList().AsQueryable();

    [Fact]
    public void CustomerCode_LongestThenHighestCodeIsIncremented()
    {
        // An empty query with no salesman yields the starting customer code 4110001.
        Assert.Equal("4110001", client.GetCode(Clients(), null));
        // all digits: incremented as a number, the longest code wins over a higher short one
        Assert.Equal("4110010", client.GetCode(Clients(("99", 1, null), ("4110009", 1, null)), null));
        // letters kept as prefix, digits padded back to their width
        Assert.Equal("C0100", client.GetCode(Clients(("C0099", 1, null), ("C0042", 1, null)), null));
    }

    [Fact]
    public void CustomerCode_LimitedToOneSiteWhenGiven()
    {
        var q = Clients(("4110007", 1, null), ("4110020", 2, null));

        // With siteid 1 only the site-1 code 4110007 is considered, giving 4110008. Without a site
        // the highest over both sites, 4110020, gives 4110021.
        Assert.Equal("4110008", client.GetCode(q, null, siteid: 1));
        Assert.Equal("4110021", client.GetCode(q, null));
    }

    [Fact]
    public void CustomerCode_OfASalesmanFollowsHisOwnCodes()
    {
        var q = Clients(("120005", 1, 7), ("4110020", 1, null));

        // Salesman 7 owns 120005, so his next code is 120006. Salesman 8 has no clients and starts
        // from his own code 13 followed by 0001, ignoring the unowned 4110020.
        Assert.Equal("120006", client.GetCode(q, new employee { employeeid = 7, code = "12" }));
        Assert.Equal("130001", client.GetCode(q, new employee { employeeid = 8, code = "13" }));
    }

    [Fact]
    public void CustomerAndSupplierCode_DigitsBeyondIntOrNoneStillGiveTheNextCode()
    {
        // The numeric part 99999999999 exceeds int, yet the next code carries to 100000000000 with
        // the C prefix kept. A code with no digits, DIVERS, gets 1 appended.
        Assert.Equal("C100000000000", client.GetCode(Clients(("C99999999999", 1, null)), null));
        Assert.Equal("DIVERS1", client.GetCode(Clients(("DIVERS", 1, null)), null));
        Assert.Equal("F100000000000", fournisseur.GetCode(new[] { new fournisseur { fournisseurcode = "F99999999999" } }.AsQueryable()));
    }

    [Fact]
    public void SupplierCode_FromTheLongestThenHighestCode()
    {
        IQueryable<fournisseur> F(params string[] codes) => codes.Select(c => new fournisseur { fournisseurcode = c }).ToList().AsQueryable();

        // Empty gives 4010001, and 4010009 beats the higher but shorter 999, as for customers.
        Assert.Equal("4010001", fournisseur.GetCode(F()));
        Assert.Equal("4010010", fournisseur.GetCode(F("999", "4010009")));
        Assert.Equal("F0100", fournisseur.GetCode(F("F0099", "F0005")));
    }

    [Fact]
    public void ProspectCode_StartsAtP0001()
    {
        IQueryable<prospect> P(params string[] codes) => codes.Select(c => new prospect { prospectcode = c }).ToList().AsQueryable();

        Assert.Equal("P0001", prospect.GetCode(P()));
        // A null code is skipped, so P0099 alone gives P0100.
        Assert.Equal("P0100", prospect.GetCode(P("P0099", null)));
        // Unlike customers and suppliers, a prospect whose digits exceed int does not carry over.
        Assert.Equal("P0001", prospect.GetCode(P("P99999999999")));  // digits beyond int: falls back
    }

    [Fact]
    public void LoyaltyCard_FirstIsSitePlus001PaddedTo13_NextIsHighestPlusOne()
    {
        Reset(siteid: 2);
        // With site 2, the first card is the site then 001, padded with zeros to 13 digits: 2 +
        // 001 + 000000000.
        Assert.Equal("2001000000000", client.Getnumcardfid(Clients()));

        var q = new[] { new client { barcode = "2001000000004" }, new client { barcode = "" }, new client() }.AsQueryable();
        // Empty and null barcodes are ignored, and the highest remaining barcode plus one gives
        // 2001000000005.
        Assert.Equal("2001000000005", client.Getnumcardfid(q));

        // A barcode that is not a number is not skipped: parsing it throws FormatException out of
        // Getnumcardfid.
        Assert.Throws<FormatException>(() => client.Getnumcardfid(new[] { new client { barcode = "X1" } }.AsQueryable()));
    }

    [Fact]
    public void ScaleCode_OnlyWeighedItemsOfType5_FiveDigits()
    {
        produit P(string code, bool weighed, int type) => new() { codebalance = code, ispesable = weighed, typeproduitid = type };

        Assert.Equal("00001", produit.GetCodeBalance(new produit[0].AsQueryable()));
        // Only weighed products of type 5 count. 00090 is not weighed and 00091 is type 1, so
        // 00042 gives 00043, zero-padded to five digits.
        Assert.Equal("00043", produit.GetCodeBalance(new[] { P("00042", true, 5), P("00090", false, 5), P("00091", true, 1) }.AsQueryable()));
        // A non-numeric scale code such as AB falls back to 00001.
        Assert.Equal("00001", produit.GetCodeBalance(new[] { P("AB", true, 5) }.AsQueryable()));
    }
}
