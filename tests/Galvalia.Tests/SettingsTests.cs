using System.Reflection;
using Galvalia;
using Galvalia.Model;
using Xunit;
using static Galvalia.Tests.Session;

namespace Galvalia.Tests;

/// <summary>
/// Job: the till and shop settings are read at start (mydbinit.initparamscaisse loads the rows of
/// caisseconfigs / retailconfigs into mydbinit's private lists, then reads each setting with
/// Getrowcaisseconfig / Getrowretailconfig; other screens read defaultconfigs with
/// Getrowconfigvalue). initparamscaisse itself needs a departmentContext, which cannot be
/// created here, so the lists are filled as it fills them.
/// typeid: 0 text, 1 int, 2 bool, 3 decimal.
/// </summary>
[Collection("mydbinit")]
public class SettingsTests
{
    public SettingsTests()
    {
        Reset();
        Set("initcaisseconfigs", new List<caisseconfig>
        {
            new() { libelle = "typecaisse", value = "2" },
            new() { libelle = "isbalance", value = "true" },
            new() { libelle = "taux", value = "2.5" },
            new() { libelle = "porttiroir", value = "COM3" },
            new() { libelle = "vide", value = null },
            new() { libelle = "casse", value = "abc" },
        });
        mydbinit.defaultcaisseconfigs = new List<caisseconfig>();
        Set("initretailconfigs", new List<retailconfig> { new() { libelle = "perioderetour", value = "30" } });
        mydbinit.defaultretailconfigs = new List<retailconfig>();
    }

    static void Set(string field, object value)
        => typeof(mydbinit).GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);

    [Fact]
    public void TillSetting_StoredValueIsReadAsItsType()
    {
        Assert.Equal((object)2, (object)mydbinit.Getrowcaisseconfig("typecaisse", 1, 1));
        Assert.Equal((object)true, (object)mydbinit.Getrowcaisseconfig("isbalance", 2, false));
        Assert.Equal((object)2.5m, (object)mydbinit.Getrowcaisseconfig("taux", 3, 0m));
        Assert.Equal((object)"COM3", (object)mydbinit.Getrowcaisseconfig("porttiroir", 0, "COM1"));
    }

    [Fact]
    public void TillSetting_MissingRowGivesTheDefault_RecordedOnceForTheSettingsScreen()
    {
        Assert.Equal((object)"COM5", (object)mydbinit.Getrowcaisseconfig("portafficheur", 0, "COM5"));
        Assert.Equal((object)0m, (object)mydbinit.Getrowcaisseconfig("remise", 3));      // no default: the type's zero
        Assert.Equal((object)"COM9", (object)mydbinit.Getrowcaisseconfig("portafficheur", 0, "COM9", "Port"));

        var shown = mydbinit.defaultcaisseconfigs;
        Assert.Equal(new[] { "portafficheur", "remise" }, shown.Select(x => x.libelle));
        var port = shown[0];
        Assert.Equal(("COM5", "portafficheur", 0), (port.value, port.caption, port.typevalueid)); // the first call's default stays recorded; caption falls back to the name
        Assert.Equal("0", shown[1].value);
    }

    [Fact]
    public void TillSetting_NullOrUnreadableValueGivesTheTypesZeroNotTheDefault()
    {
        Assert.Equal((object)0, (object)mydbinit.Getrowcaisseconfig("vide", 1, 50));
        Assert.Equal((object)0, (object)mydbinit.Getrowcaisseconfig("casse", 1, 50));
        Assert.Equal((object)false, (object)mydbinit.Getrowcaisseconfig("casse", 2, true));
        // an unreadable value is not recorded for the settings screen
        Assert.Equal(new[] { "vide" }, mydbinit.defaultcaisseconfigs.Select(x => x.libelle));
    }

    [Fact]
    public void ShopSetting_RecordsItsPageForTheSettingsScreen()
    {
        Assert.Equal((object)30, (object)mydbinit.Getrowretailconfig("perioderetour", 1, 0, "perioderetour", 1, "Général", 9));
        Assert.Equal((object)587, (object)mydbinit.Getrowretailconfig("portcloture", 1, 587, "", 3, "Cloture", 4));

        var r = mydbinit.defaultretailconfigs.Single(x => x.libelle == "portcloture");
        Assert.Equal((3, "Cloture", 4, "587"), (r.pageid, r.pagelibelle, r.ordreaffichage, r.value));
    }

    [Fact]
    public void GeneralSetting_ReadFromDefaultconfigs()
    {
        mydbinit.mydefaultconfigs = new List<defaultconfig>
        {
            new() { paramname = "nbjours", paramvalue = "12" },
            new() { paramname = "actif", paramvalue = "oui" },
        };

        Assert.Equal((object)12, (object)mydbinit.Getrowconfigvalue("nbjours", 1, 3));
        Assert.Equal((object)"12", (object)mydbinit.Getrowconfigvalue("nbjours"));
        Assert.Equal((object)3, (object)mydbinit.Getrowconfigvalue("absent", 1, 3));
        Assert.Null((object)mydbinit.Getrowconfigvalue("absent", 1));         // no typed zero when missing
        Assert.Equal((object)false, (object)mydbinit.Getrowconfigvalue("actif", 2, true)); // unreadable: the type's zero

        Assert.Equal("12", mydbinit.Getrowconfig("nbjours").paramvalue);
        mydbinit.mydefaultconfigs = null;
        Assert.Null(mydbinit.Getrowconfig("nbjours"));
    }

    [Fact]
    public void TillScaleSettings_AsLoadedFromTheTillsConfiguration_StayInForceAfterLogin()
    {
        // a till station: initparamscaisse has loaded them, then the login runs initetatname
        mydbinit.iscaisse = true;
        mydbinit.Isbalance = true;
        mydbinit.Formatticketbalance = 13;
        mydbinit.cheminimportbalance = "C:/balance/import";
        mydbinit.mydefaultconfigs = new List<defaultconfig>();   // nothing writes them there

        mydbinit.initetatname();

        Assert.Equal((true, 13, "C:/balance/import"), (mydbinit.Isbalance, mydbinit.Formatticketbalance, mydbinit.cheminimportbalance));
    }
}
