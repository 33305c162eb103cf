/*
 * Holds the static default settings of the mydbinit partial class: two private lists that start
 * empty, and public and private fields with initial values. All of them are static, so one copy is
 * shared across the process.
 */
using System.Collections.Generic;
using Galvalia.Model;

namespace Galvalia;

public static partial class mydbinit
{
    /// <summary>
    /// Both lists start empty rather than null, so looping over them before they are filled runs
    /// zero times.
    /// </summary>
    private static List<retailconfig> initretailconfigs = new();
    private static List<caisseconfig> initcaisseconfigs = new();
    /// <summary>
    /// Public static fields like these can be changed by any code, and nothing is notified when
    /// they change.
    /// </summary>
    public static int ScrollSpeed = 20;
    /// <summary>
    /// The m suffix keeps 0.0005 as an exact decimal value.
    /// </summary>
    public static decimal PoidsDose = 0.0005m;
    public static decimal mytauxTicketresto = 10;
    /// <summary>
    /// Both paths start as empty strings, not null.
    /// </summary>
    public static string cheminbalance = "";
    public static string cheminimportbalance = "";
    private static string _myportafficheur = "COM5";
    private static int afficheur_espace = 0;
    private static int afficheur_caractere = 20;
    private static bool _tarifclient_avecremise = true;
    private static bool _Istempsreel = false;
    private static int _Modetransfertfidelite = 0;
    private static int _typeCaisse = 1;
    private static int _modelProduitCaisse = 1;
    private static string _defaultgroupe = "Famille";
    private static string _myticketcloture = "journalcaisse";
    private static int _fontsize = 14;
    private static int _fixedSizecard = 27;
    private static int _pageSizecard = 9;
    private static int _pageSizerow = 19;
    private static bool _afficherstockproduit = true;
    private static bool _afficherfrsproduit = true;
    private static bool _UseBarcode = true;
    private static bool _UseProduitSimilaire = true;
    private static string _imprimerticket = "OUI";
    private static int _periode_retour = 15;
    private static int _widthbutton_cltvendeur = 50;
    private static int _widthbutton_toolproduit = 50;
    private static int _height_toolproduit = 50;
    private static int _height_toolbarCaisse = 50;
    /// <summary>
    /// The null! initializer only silences the nullable warning, so these three fields really hold
    /// null until something assigns them.
    /// </summary>
    private static string _mailCloturefrom = null!;
    private static string _mailCloturepassword = null!;
    private static string _mailClotureto = null!;
    private static string _myporttiroir = "COM1";
    private static string _mydefaultbonachat = "Bonachat001";
    private static string _mydefaultbonachatfid = "BonachatFidelite";
    private static string _mydefaultticket = "ticket001";
    private static bool _Istaillecouleur = false;
    private static int _formatticketbalance = 20;
    private static bool _exporterformatticketbalance = true;
    private static bool _Isconnect = false;
    private static bool _SendCloturePDF = true;
}
