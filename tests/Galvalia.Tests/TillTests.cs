using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: the till (caisse) takes a payment and closes the day. Both ways of paying a ticket (the
/// quick cash key, caisseViewModel.Savereglementdet, and the payment window,
/// creglementcaisseViewModel.ExecuteSavereglementdet) write a creglement header (typeid 1, no
/// documentid, the change in rendu) and one creglementdet tying the amount to the ticket. The
/// payment window lists a ticket's payments (remplir_gridreglementdet) through
/// creglement.GetfichesuivedetInfo and creglementdet.GetcreglementdetInfo; the closing prints the
/// day's journal through journalcaisse.GetjournalcaisseInfo3 (mycalcul.printjournalcaisse). The
/// screens are WPF and the ticket totals are kept by the database, so neither runs here.
/// </summary>
[Collection("mydbinit")]
public class TillTests
{
    public TillTests() => Reset();

    [Fact]
    public void ACashPaymentIsListedUnderItsTicketThroughItsDetailLine_WithTheChangeGiven()
    {
        // 20 handed over for 12.500 due on ticket 900 (journal 40); payment 8 settles ticket 901
        // and, with typeid 2, a delivery note that has the same id 900.
        var headers = new[]
        {
            new creglement { creglementid = 7, clientid = 3, typeid = 1, montant = 12.5m, montantnet = 12.5m, rendu = -7.5m, journalcaisseid = 40 },
            new creglement { creglementid = 8, clientid = 3, typeid = 1, montant = 9m, montantnet = 9m, journalcaisseid = 40 },
        }.AsQueryable();
        var details = new[]
        {
            new creglementdet { creglementdetid = 70, creglementid = 7, typeid = 1, documentid = 900, montant = 12.5m, journalcaisseid = 40 },
            new creglementdet { creglementdetid = 80, creglementid = 8, typeid = 1, documentid = 901, montant = 4m },
            new creglementdet { creglementdetid = 81, creglementid = 8, typeid = 2, documentid = 900, montant = 5m },
        }.AsQueryable();

        // the payment window's two reads for ticket 900: headers by documentid, then detail lines
        Assert.Empty(creglement.GetfichesuivedetInfo(headers.Where(x => x.typeid == 1 && x.documentid == 900)));
        var line = Assert.Single(creglementdet.GetcreglementdetInfo(details.Where(x => x.typeid == 1 && x.documentid == 900)));
        var pay = creglement.GetfichesuivedetInfo(headers.Where(x => x.creglementid == line.creglementid)).Single();

        Assert.Equal(("Ticket", 12.5m, -7.5m, (long?)40), (pay.documenttype, pay.montantnet, pay.rendu, pay.journalcaisseid));
        Assert.Equal(12.5m, pay.montantbordereau);           // no remittance slip amount: the net amount
        Assert.True(pay.docmultiple);                         // settled through detail lines, not one document
    }

    [Fact]
    public void Payments_KeptToTheCurrentSiteOnlyWhenTheSiteRuleAndTheBySiteRightAreBothOn()
    {
        var q = new[] { new creglement { creglementid = 1, siteid = 1 }, new creglement { creglementid = 2, siteid = 2 } }.AsQueryable();
        mydbinit.CurrentUserdroit = new userdroit { docventebysite = true };

        Assert.Equal(2, creglement.GetfichesuivedetInfo(q).Count());
        mydbinit.siteclientobligatoire = true;
        Assert.Equal(new long[] { 1 }, creglement.GetfichesuivedetInfo(q).Select(x => x.creglementid));
        mydbinit.CurrentUserdroit.docventebysite = false;
        Assert.Equal(2, creglement.GetfichesuivedetInfo(q).Count());
    }

    [Fact]
    public void ClosingPrint_KeepsTheDaysSums_NumberFallsBackToTheId_PeriodKeyHasATwoDigitMonth()
    {
        var q = new[]
        {
            new journalcaisse { journalcaisseid = 17, dateouverture = new DateTime(2024, 3, 9), isclosed = true, recettenet = 980m, recettephysique = 975m, ecart = -5m, totalespece = 600m },
            new journalcaisse { journalcaisseid = 18, journalcaissenumero = 2410, dateouverture = new DateTime(2024, 10, 1) },
        }.AsQueryable();

        var rows = journalcaisse.GetjournalcaisseInfo3(q).ToList();

        Assert.Equal((17L, 2024, 3, 202403), (rows[0].journalcaissenumero, rows[0].annee, rows[0].mois, rows[0].anneemois));
        Assert.Equal((980m, 975m, -5m, 600m, true), (rows[0].recettenet, rows[0].recettephysique, rows[0].ecart, rows[0].totalespece, rows[0].isclosed));
        Assert.Equal((2410L, 202410), (rows[1].journalcaissenumero, rows[1].anneemois));
    }
}
