/*
 * Checks the year-based numbering of documents. Each test builds a few entities in memory, turns
 * them into an IQueryable and asserts the next number that the entity's static Getnumber (or
 * Getnumber2) returns for a year, site, type or till. The results depend on static mydbinit flags
 * (ismultisite, isstockbybobine, sequencefacturebysite, iscaisse, mysite, mycaisse), which the
 * tests set in place. The class therefore sits in the "mydbinit" collection, whose tests xUnit
 * runs one after another. A number carries on from the highest matching one of that year; when
 * there is none, it is built from the year's digits, any prefix, site or till, and a zero-padded
 * 1.
 */
using Galvalia;
using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: a new document gets its number (the document screens call the model's Getnumber with the
/// context's DbSet; here an in-memory list's AsQueryable stands for it). Numbers carry on from the
/// highest of the year, and a year's first number is built from the year, the site and "0001".
/// </summary>
[Collection("mydbinit")]
public class DocumentNumberingTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Reset() runs before each one. Tests that need
    /// another current site call Reset(siteid: ...) again, then set the mydbinit flags they need.
    /// </summary>
    public DocumentNumberingTests() => Reset();

    /// <summary>
    /// Builds a transfer voucher of number n in the given year, on site 1 and receiving mode 0 by
    /// default, the two values the sequences below filter on.
    /// </summary>
    static bontransfert Bt(long n, int year, int siteid = 1, int mode = 0)
        => new() { bontransfertnumero = n, bontransfertdate = D(year), siteid = siteid, modereceptionid = mode };

    [Fact]
    public void TransferVoucher_SingleSite_ContinuesFromTheYearsHighestNumber()
    {
        // On a single site the site 2 row still counts, so 2024's highest number is 240007 and the
        // next is 240008. The 2023 row falls outside the year.
        var q = new[] { Bt(230050, 2023), Bt(240003, 2024), Bt(240007, 2024, siteid: 2) }.AsQueryable();

        Assert.Equal(240008, bontransfert.Getnumber(q, 2024, 1));
        // With no 2025 row, the number is the year's last two digits, 25, followed by 0001.
        Assert.Equal(250001, bontransfert.Getnumber(q, 2025, 1));
    }

    [Fact]
    public void TransferVoucher_MultiSite_KeepsOneSequencePerSite()
    {
        mydbinit.ismultisite = true;
        // With one sequence per site, site 1's highest 2024 number, 2410005, gives 2410006, and
        // site 2's 2420009 is left aside.
        var q = new[] { Bt(2410005, 2024, siteid: 1), Bt(2420009, 2024, siteid: 2) }.AsQueryable();

        Assert.Equal(2410006, bontransfert.Getnumber(q, 2024, 1));
        // the site id has no fixed width: site 12 starts at 24 + 12 + 0001
        Assert.Equal(24120001, bontransfert.Getnumber(q, 2024, 12));
    }

    [Fact]
    public void TransferVoucher_StockByBobine_CountsOnlyReceivingMode0()
    {
        mydbinit.ismultisite = true;
        mydbinit.isstockbybobine = true;
        // With stock by bobine the mode 2 row (2410009) is left out, so the result is 2410004 + 1.
        var q = new[] { Bt(2410004, 2024, mode: 0), Bt(2410009, 2024, mode: 2) }.AsQueryable();

        Assert.Equal(2410005, bontransfert.Getnumber(q, 2024, 1));
    }

    [Fact]
    public void TransferVoucher_SecondSequence_UsesMode2OnMultiSiteAndMode1OnSingleSite()
    {
        // Getnumber2 reads the other sequence. On a single site only mode 1 counts: 240002 gives
        // 240003, and the higher mode 0 row is ignored. On multi-site only mode 2 counts: 2410007
        // gives 2410008, and site 3, which has no row, starts at 24, 3, 0001.
        var q = new[] { Bt(240004, 2024, mode: 0), Bt(240002, 2024, mode: 1), Bt(2410007, 2024, mode: 2) }.AsQueryable();

        Assert.Equal(240003, bontransfert.Getnumber2(q, 2024, 1));
        mydbinit.ismultisite = true;
        Assert.Equal(2410008, bontransfert.Getnumber2(q, 2024, 1));
        Assert.Equal(2430001, bontransfert.Getnumber2(q, 2024, 3));
    }

    [Fact]
    public void TransferVoucher_FailedLookupGivesZero()
    {
        var q = new bontransfert[0].AsQueryable();

        // a one-digit year has no last two digits: the failure is reported as 0
        Assert.Equal(0, bontransfert.Getnumber(q, 5, 1));
        Assert.Equal(0, bontransfert.Getnumber2(q, 5, 1));
    }

    static cfacture Inv(long n, int year, int siteid = 1, int? type = null)
        => new() { cfacturenumero = n, cfacturedate = D(year), siteid = siteid, typefactureid = type };

    [Fact]
    public void Invoice_SequencePerSiteOnlyWhenSetSoAndPerInvoiceTypeWhenGiven()
    {
        var q = new[] { Inv(240010, 2024, siteid: 1, type: 1), Inv(2420003, 2024, siteid: 2, type: 2) }.AsQueryable();

        // With no site given the whole year counts, so the site 2 invoice 2420003 is highest and
        // gives 2420004. Limited to type 1, only 240010 counts, giving 240011.
        Assert.Equal(2420004, cfacture.Getnumber(q, 2024));
        Assert.Equal(240011, cfacture.Getnumber(q, 2024, typefactureid: 1));

        mydbinit.ismultisite = true;
        Assert.Equal(2420004, cfacture.Getnumber(q, 2024)); // one sequence until sequencefacturebysite
        mydbinit.sequencefacturebysite = true;
        Assert.Equal(240011, cfacture.Getnumber(q, 2024)); // the current site (1)
        // Site 3 has no 2024 invoice, so its number is built as 24, 3, 0001.
        Assert.Equal(2430001, cfacture.Getnumber(q, 2024, siteid: 3));
    }

    [Fact]
    public void Invoice_FailedLookupIsPassedOn_NotTheYearsFirstNumberAgain()
    {
        var q = new[] { Inv(240010, 2024) }.AsQueryable();
        mydbinit.mysite = null; // the current site is read when no site is given

        // With the current site null and no site given, the call throws instead of returning
        // 240001, even though a 2024 invoice exists.
        Assert.Throws<NullReferenceException>(() => cfacture.Getnumber(q, 2024));
    }

    static ccommande Order(long n, int year, int? type, int siteid = 1)
        => new() { ccommandenumero = n, ccommandedate = D(year), typecommandeid = type, siteid = siteid };

    [Fact]
    public void CustomerOrder_OrderTypeWithAPrefixStartsItsOwnSequence()
    {
        // Type 2 has the prefix 7, so its own rows continue. Type 3's prefix "0" builds like no
        // prefix at all.
        var q = new[] { Order(240020, 2024, 1), Order(7240002, 2024, 2) }.AsQueryable();
        var prefixed = new typecommande { typecommandeid = 2, debutnumero = "7" };
        var other = new typecommande { typecommandeid = 3, debutnumero = "9" };
        var noPrefix = new typecommande { typecommandeid = 3, debutnumero = "0" };

        Assert.Equal(7240003, ccommande.Getnumber(q, 2024, prefixed)); // continues its own type
        Assert.Equal(9240001, ccommande.Getnumber(q, 2024, other));    // prefix + year + 0001
        Assert.Equal(240001, ccommande.Getnumber(q, 2024, noPrefix));  // "0" means no prefix
        // Once its type object is set, the 7240002 order is left out of the untyped lookup, so
        // only 240020 remains.
        q.Last().typecommande = prefixed;
        Assert.Equal(240021, ccommande.Getnumber(q, 2024));            // no type: a prefixed type's orders don't count
        mydbinit.ismultisite = true;
        Assert.Equal(92410001, ccommande.Getnumber(q, 2024, other));   // prefix + year + site + 0001
    }

    [Fact]
    public void CustomerOrder_WithoutATypeKeepsOutOfThePrefixedSequence()
    {
        var prefixed = new typecommande { typecommandeid = 2, debutnumero = "7" };
        var noPrefix = new typecommande { typecommandeid = 3, debutnumero = "0" };
        var q = new[] { Order(240020, 2024, null), Order(240025, 2024, 3), Order(7240002, 2024, 2) }.AsQueryable();
        // Links each order to a type object matching its typecommandeid: 2 to the prefixed type, 3
        // to the unprefixed one, null otherwise.
        foreach (var o in q) o.typecommande = o.typecommandeid == 2 ? prefixed : o.typecommandeid == 3 ? noPrefix : null;

        Assert.Equal(240026, ccommande.Getnumber(q, 2024)); // a type without prefix counts; not 7240003, the prefixed type's next number
        mydbinit.ismultisite = true;
        // ismultisite leaves the untyped order sequence unchanged here: the result is still
        // 240026.
        Assert.Equal(240026, ccommande.Getnumber(q, 2024));
    }

    static cticket Ticket(long n, int year, int siteid, int? caisseid)
        => new() { cticketnumero = n, cticketdate = D(year), siteid = siteid, caisseid = caisseid };

    [Fact]
    public void Ticket_NumberedPerSiteAndPerTillWithTheFullYear()
    {
        Reset(siteid: 3);
        mydbinit.ismultisite = true;
        mydbinit.iscaisse = true;
        mydbinit.mycaisse = new caisse { caisseid = 5, compteur = 2 };
        var q = new[] { Ticket(2024320007, 2024, 3, 5), Ticket(2024320099, 2024, 3, 6), Ticket(2024120050, 2024, 1, 5) }.AsQueryable();

        // Site 3 with till 5: only 2024320007 matches both, while the till 6 row and the site 1
        // row are left out, so the result is 2024320008.
        Assert.Equal(2024320008, cticket.Getnumber(q, 2024));
        // first of the year: full year + site + till counter + 0001
        Assert.Equal(2025320001, cticket.Getnumber(q, 2025));
        mydbinit.mycaisse = new caisse { caisseid = 7, compteur = 4 };
        // Till 7 has no 2024 ticket, so its counter 4 follows the site: 2024, 3, 4, 0001.
        Assert.Equal(2024340001, cticket.Getnumber(q, 2024));
    }

    [Fact]
    public void ChequeBook_ThreeDigitNumbers()
    {
        // Cheque book numbers are text padded to three digits. An empty list gives "001", the
        // highest "007" gives "008" whatever the row order, and a non-numeric "A" gives "001".
        Assert.Equal("001", carnetcheque.Getnumber(new carnetcheque[0].AsQueryable()));
        Assert.Equal("008", carnetcheque.Getnumber(new[] { new carnetcheque { numero = "007" }, new carnetcheque { numero = "003" } }.AsQueryable()));
        Assert.Equal("001", carnetcheque.Getnumber(new[] { new carnetcheque { numero = "A" } }.AsQueryable()));
    }

    [Fact]
    public void SupplierDeliveryNote_ReceptionsByBobineKeepTheirOwnSequence()
    {
        mydbinit.isstockbybobine = true;
        var q = new[]
        {
            new fbl { fblnumero = 240004, fbldate = D(2024), modereceptionid = 0 },
            new fbl { fblnumero = 240011, fbldate = D(2024), modereceptionid = 1 },
        }.AsQueryable();

        // Getnumber reads mode 0 receptions (240004 gives 240005) and Getnumber2 mode 1 (240011
        // gives 240012). A year without rows starts at 25, 0001.
        Assert.Equal(240005, fbl.Getnumber(q, 2024));
        Assert.Equal(240012, fbl.Getnumber2(q, 2024));
        Assert.Equal(250001, fbl.Getnumber2(q, 2025));
    }

    [Fact]
    public void SupplierOrder_PerCurrentSite_StartsWithFullYearSiteAnd00001()
    {
        Reset(siteid: 3);
        var q = new[] { new fcommande { fcommandenumero = 2024300004, fcommandedate = D(2024), siteid = 3 },
                        new fcommande { fcommandenumero = 2024100009, fcommandedate = D(2024), siteid = 1 } }.AsQueryable();

        // For current site 3, 2024300004 gives 2024300005, and site 1's row is ignored. In 2025
        // the number starts at 2025, 3, 00001.
        Assert.Equal(2024300005, fcommande.Getnumber(q, 2024));
        Assert.Equal(2025300001, fcommande.Getnumber(q, 2025));
    }

    [Fact]
    public void StockEntry_StartsWithFullYear100And00001()
    {
        var q = new[] { new bonentree { bonentreenumero = 202410000007, bonentreedate = D(2024) } }.AsQueryable();

        Assert.Equal(202410000008, bonentree.Getnumber(q, 2024));
        // The full year, 100, then five digits: 2025 gives 202510000001.
        Assert.Equal(202510000001, bonentree.Getnumber(q, 2025));
    }

    [Fact]
    public void TrialSheet_FirstNumberOfTheYearIsTheYear100And0001()
    {
        // With no version at all, 2024 gives 24, 100, 0001.
        Assert.Equal(241000001, fichesuiveuseversion.Getnumber(new fichesuiveuseversion[0].AsQueryable(), 2024));
    }

    [Fact]
    public void SupplierReturn_PerCurrentSiteWithoutTheSiteInTheNumber()
    {
        var q = new[] { new fbr { fbrnumero = 240004, fbrdate = D(2024), siteid = 1 },
                        new fbr { fbrnumero = 240009, fbrdate = D(2024), siteid = 2 } }.AsQueryable();

        // Only the current site counts here (site 1: 240004 gives 240005), yet the number holds no
        // site. Site 5, with no row, starts at 240001.
        Assert.Equal(240005, fbr.Getnumber(q, 2024));
        Reset(siteid: 5);
        Assert.Equal(240001, fbr.Getnumber(q, 2024));
    }
}
