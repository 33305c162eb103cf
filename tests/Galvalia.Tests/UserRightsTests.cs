using System.Collections.ObjectModel;
using Galvalia;
using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: at login the user's rights are built from the default list and the user's profile
/// (mydbinit.chargerdroitbyid); bloque = denied. Its last step reads the per-user overrides
/// (userdroitdets) through mydbinit.mycontext, a departmentContext, which cannot open here: that
/// step fails and, as on any failure, the list is returned as far as it got.
/// </summary>
[Collection("mydbinit")]
public class UserRightsTests
{
    public UserRightsTests() => Reset();

    static ObservableCollection<typedroit> Defaults(params string[] names)
        => new(names.Select((n, i) => new typedroit { typedroitid = i + 1, abreviation = n }));

    [Fact]
    public void ProfileFlagsDecideWhichRightsAreDenied_DefaultsStayUntouched()
    {
        mydbinit.initypedroits = Defaults("deletedocvente", "showmargeht", "updateclient", "docventebysite", "autre");
        var profile = new userdroit { notdeletedocvente = true, showmargeht = true, notupdateclient = true, updatesoldeclient = true };

        var rights = mydbinit.chargerdroitbyid(profile).ToDictionary(x => x.abreviation, x => x.bloque);

        Assert.True(rights["deletedocvente"]);   // "not..." flags are copied
        Assert.False(rights["showmargeht"]);     // "show..." flags are negated
        Assert.True(rights["updateclient"]);     // decided by notupdateclient, as at login
        Assert.True(rights["docventebysite"]);   // follows docventebysite, not set here
        Assert.False(rights["autre"]);
        Assert.All(mydbinit.initypedroits, d => Assert.False(d.bloque)); // the defaults are cloned
    }

    [Fact]
    public void ProfileList_KeepsTheStoredPaymentRights()
    {
        var stored = new[] { new userdroit { userdroitid = 2, notupdatedocregle = true, notacceptnonaffecte = true, lettrageauto = true } };

        var row = userdroit.GetInfo(stored.AsQueryable()).Single();

        Assert.True(row.notupdatedocregle);
        Assert.True(row.notacceptnonaffecte);
        Assert.True(row.lettrageauto);
    }

    [Fact]
    public void NoProfileGivesNoRights()
    {
        mydbinit.initypedroits = Defaults("showstock");

        Assert.Null(mydbinit.chargerdroitbyid(null));
    }
}
