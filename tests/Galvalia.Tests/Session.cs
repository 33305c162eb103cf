using System.Globalization;
using Galvalia;
using Galvalia.Model;
using Xunit;

namespace Galvalia.Tests;

/// <summary>
/// The program keeps its session (current site, company, user, till, settings) in the static class
/// mydbinit, which the documents' constructors and numbering read. Tests that touch it share one
/// non-parallel collection and start from <see cref="Session.Reset"/>.
/// </summary>
[CollectionDefinition("mydbinit", DisableParallelization = true)]
public class MydbinitCollection { }

static class Session
{
    public static void Reset(int siteid = 1)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        mydbinit.mysite = new site { siteid = siteid };
        mydbinit.mysociete = new societe();
        mydbinit.CurrentUser = new user { userid = 1, employeeid = 1, siteid = siteid };
        mydbinit.userid = 1;
        mydbinit.ismultisite = false;
        mydbinit.isstockbybobine = false;
        mydbinit.sequencefacturebysite = false;
        mydbinit.iscaisse = false;
        mydbinit.mycaisse = null;
        mydbinit.typefactureid = 0;
        mydbinit.typeproduitid = 0;
        mydbinit.siteclientobligatoire = false;
        mydbinit.CurrentUserdroit = null;
    }

    public static DateTime D(int year, int month = 6, int day = 15) => new(year, month, day);
}
