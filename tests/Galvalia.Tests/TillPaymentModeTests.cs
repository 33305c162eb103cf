using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: a credit note (mode 9) or a voucher (mode 10) used for less than its balance in the till's
/// payment window leaves the rest on a new document (creglementcaisseViewModel.ExecuteSavereglementdet):
/// the window numbers it with the model's Getnumber, saves it, then finds it again by that number
/// (cavoir.Getfacture, bonachat.Getfbonachat) to link it. The window is WPF; the numbering and the
/// read-back are not (an in-memory list's AsQueryable stands for the DbSet).
/// </summary>
[Collection("mydbinit")]
public class TillPaymentModeTests
{
    public TillPaymentModeTests() => Reset();

    [Fact]
    public void CreditNoteRemainder_TakesTheNextNumberOfTheYear_AndIsFoundAgainByIt()
    {
        var notes = new List<cavoir> { new() { cavoirid = 4, cavoirnumero = 230011, cavoirdate = D(2023) }, new() { cavoirid = 5, cavoirnumero = 240007, cavoirdate = D(2024) } };

        var numero = cavoir.Getnumber(notes.AsQueryable(), 2024, 0, 0);
        notes.Add(new cavoir { cavoirid = 6, cavoirnumero = numero, cavoirdate = D(2024) });

        Assert.Equal(240008, numero);
        Assert.Equal(6, cavoir.Getfacture(notes.AsQueryable(), numero).cavoirid);
    }

    [Fact]
    public void VoucherRemainder_TakesTheNextNumberOfTheYear_AndIsFoundAgainByIt()
    {
        var vouchers = new List<bonachat> { new() { bonachatid = 8, bonachatnumero = 2024100002, bonachatdate = D(2024) } };

        var numero = bonachat.Getnumber(vouchers.AsQueryable(), 2024);
        vouchers.Add(new bonachat { bonachatid = 9, bonachatnumero = numero, bonachatdate = D(2024) });

        Assert.Equal(2024100003, numero);
        Assert.Equal(9, bonachat.Getfbonachat(vouchers.AsQueryable(), numero).bonachatid);
        // a year's first voucher: year, site and 00001
        Assert.Equal(2025100001, bonachat.Getnumber(vouchers.AsQueryable(), 2025));
    }
}
