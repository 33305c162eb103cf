/*
 * Holds a dossiertravail record for one detcc. Most of its members are text values and flags that
 * repeat in numbered groups, and a few unmapped members at the end are not stored. The class has
 * no constructor and no logic. A new record starts with every flag false, every text null and both
 * ids zero. Nothing here checks that related members agree, such as a flag and the text that goes
 * with it.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model;


public class dossiertravail {
    public long dossiertravailid { get; set; }

    /// <summary>
    /// detccid is a non-nullable long, so each record must carry a detccid.
    /// </summary>
    public long detccid {get;set; }
    public detcc detcc { get; set; }
    /// <summary>
    /// numero is free text, and nothing in this class generates or checks it.
    /// </summary>
    public string numero {get;set; }

    /// <summary>
    /// These three flags are independent, and nothing stops more than one of them from being true
    /// at the same time.
    /// </summary>
    public bool chknouveau { get; set; }

    public bool chkreimpression { get; set; }

    public bool chkessai { get; set; }

    /// <summary>
    /// Two left/right pairs of format text: formatouvert and formatferme.
    /// </summary>
    public string formatouvertleft { get; set; }

    public string formatouvertright { get; set; }

    public string formatfermeleft { get; set; }

    public string formatfermeright { get; set; }

    public string interieur1 { get; set; }

    public string interieur2 { get; set; }

    public string couverture1 { get; set; }

    public string couverture2 { get; set; }

    /// <summary>
    /// Group 1 starts here. The same ten members (nbrcachier, typecachier, gr, foramtpapier,
    /// foramtimp, machine, tirager, tiragev, typeimp and nbrcouleur) repeat with suffixes 1 to 6.
    /// foramtpapier and foramtimp add a second digit, 1 or 2, so foramtpapier32 is the second
    /// foramtpapier value of group 3.
    /// </summary>
    public string nbrcachier1 { get; set; }

    public string typecachier1 { get; set; }

    public string gr1 { get; set; }

    public string foramtpapier11 { get; set; }

    public string foramtpapier12 { get; set; }

    public string foramtimp11 { get; set; }

    public string foramtimp12 { get; set; }

    public string machine1 { get; set; }

    public string tirager1 { get; set; }

    public string tiragev1 { get; set; }
    public string typeimp1 { get; set; }

    public string nbrcouleur1 { get; set; }

    /// <summary>
    /// Group 2, with the same ten members as group 1.
    /// </summary>
    public string nbrcachier2 { get; set; }

    public string typecachier2 { get; set; }

    public string gr2 { get; set; }

    public string foramtpapier21 { get; set; }

    public string foramtpapier22 { get; set; }

    public string foramtimp21 { get; set; }

    public string foramtimp22 { get; set; }

    public string machine2 { get; set; }

    public string tirager2 { get; set; }

    public string tiragev2 { get; set; }
    public string typeimp2 { get; set; }

    public string nbrcouleur2 { get; set; }

    /// <summary>
    /// Group 3, with the same ten members.
    /// </summary>
    public string nbrcachier3 { get; set; }

    public string typecachier3 { get; set; }

    public string gr3 { get; set; }

    public string foramtpapier31 { get; set; }

    public string foramtpapier32 { get; set; }

    public string foramtimp31 { get; set; }

    public string foramtimp32 { get; set; }

    public string machine3 { get; set; }

    public string tirager3 { get; set; }

    public string tiragev3 { get; set; }
    public string typeimp3 { get; set; }

    public string nbrcouleur3 { get; set; }

    /// <summary>
    /// Group 4, with the same ten members.
    /// </summary>
    public string nbrcachier4 { get; set; }

    public string typecachier4 { get; set; }

    public string gr4 { get; set; }

    public string foramtpapier41 { get; set; }

    public string foramtpapier42 { get; set; }

    public string foramtimp41 { get; set; }

    public string foramtimp42 { get; set; }

    public string machine4 { get; set; }

    public string tirager4 { get; set; }

    public string tiragev4 { get; set; }
    public string typeimp4 { get; set; }

    public string nbrcouleur4 { get; set; }

    /// <summary>
    /// Group 5, with the same ten members.
    /// </summary>
    public string nbrcachier5 { get; set; }

    public string typecachier5 { get; set; }

    public string gr5 { get; set; }

    public string foramtpapier51 { get; set; }

    public string foramtpapier52 { get; set; }

    public string foramtimp51 { get; set; }

    public string foramtimp52 { get; set; }

    public string machine5 { get; set; }

    public string tirager5 { get; set; }

    public string tiragev5 { get; set; }
    public string typeimp5 { get; set; }

    public string nbrcouleur5 { get; set; }

    /// <summary>
    /// Group 6, with the same ten members.
    /// </summary>
    public string nbrcachier6 { get; set; }

    public string typecachier6 { get; set; }

    public string gr6 { get; set; }

    public string foramtpapier61 { get; set; }

    public string foramtpapier62 { get; set; }

    public string foramtimp61 { get; set; }

    public string foramtimp62 { get; set; }

    public string machine6 { get; set; }

    public string tirager6 { get; set; }

    public string tiragev6 { get; set; }
    public string typeimp6 { get; set; }

    public string nbrcouleur6 { get; set; }

    /// <summary>
    /// Group 7 has only eight members: it starts at gr7 and has no nbrcachier7 or typecachier7.
    /// Code that loops over groups 1 to 7 must skip those two members for the last group.
    /// </summary>
    public string gr7 { get; set; }

    public string foramtpapier71 { get; set; }

    public string foramtpapier72 { get; set; }

    public string foramtimp71 { get; set; }

    public string foramtimp72 { get; set; }

    public string machine7 { get; set; }

    public string tirager7 { get; set; }

    public string tiragev7 { get; set; }
    public string typeimp7 { get; set; }

    public string nbrcouleur7 { get; set; }

    /// <summary>
    /// Four separate texts that sit outside the numbered groups.
    /// </summary>
    public string gto52 { get; set; }

    public string sm52 { get; set; }

    public string sm74 { get; set; }

    public string sm102 { get; set; }

    /// <summary>
    /// nbrjeuxcarnet and nbrexp are strings, so any arithmetic on them needs parsing first.
    /// </summary>
    public string nbrjeuxcarnet { get; set; }

    public string nbrexp { get; set; }

    public bool piquage { get; set; }

    public bool collage { get; set; }

    /// <summary>
    /// cadre1 to cadre3 are separate from the fcadre1 to fcadre4 flags further down.
    /// </summary>
    public bool cadre1 { get; set; }

    public bool cadre2 { get; set; }

    public bool cadre3 { get; set; }

    public string num1 { get; set; }

    public string num2 { get; set; }

    /// <summary>
    /// A second numbered family starts here: couv with a two-digit suffix, then blanc, rose, bleu,
    /// vert, jaune and intercalaire, repeated for indices 1 to 6. For example, couv42 is the second
    /// couv of index 4. All six indices have the same eight members.
    /// </summary>
    public string couv11 { get; set; }

    public string couv12 { get; set; }

    public string blanc1 { get; set; }

    public string rose1 { get; set; }

    public string bleu1 { get; set; }

    public string vert1 { get; set; }

    public string jaune1 { get; set; }

    public string intercalaire1 { get; set; }

    public string couv21 { get; set; }

    public string couv22 { get; set; }

    public string blanc2 { get; set; }

    public string rose2 { get; set; }

    public string bleu2 { get; set; }

    public string vert2 { get; set; }

    public string jaune2 { get; set; }

    public string intercalaire2 { get; set; }

    public string couv31 { get; set; }

    public string couv32 { get; set; }

    public string blanc3 { get; set; }

    public string rose3 { get; set; }

    public string bleu3 { get; set; }

    public string vert3 { get; set; }

    public string jaune3 { get; set; }

    public string intercalaire3 { get; set; }

    public string couv41 { get; set; }

    public string couv42 { get; set; }

    public string blanc4 { get; set; }

    public string rose4 { get; set; }

    public string bleu4 { get; set; }

    public string vert4 { get; set; }

    public string jaune4 { get; set; }

    public string intercalaire4 { get; set; }

    public string couv51 { get; set; }

    public string couv52 { get; set; }

    public string blanc5 { get; set; }

    public string rose5 { get; set; }

    public string bleu5 { get; set; }

    public string vert5 { get; set; }

    public string jaune5 { get; set; }

    public string intercalaire5 { get; set; }

    public string couv61 { get; set; }

    public string couv62 { get; set; }

    public string blanc6 { get; set; }

    public string rose6 { get; set; }

    public string bleu6 { get; set; }

    public string vert6 { get; set; }

    public string jaune6 { get; set; }

    public string intercalaire6 { get; set; }

    /// <summary>
    /// pliage is a flag while typeliage is free text, and nothing ties one to the other.
    /// </summary>
    public bool pliage { get; set; }

    public string typeliage { get; set; }

    public bool frappage { get; set; }

    public bool perforage { get; set; }

    public bool sansfinition { get; set; }

    public bool trou { get; set; }

    /// <summary>
    /// pelliculage groups 1 and 2 each have brillant, mat, recto and rectoverso flags. The
    /// numbering continues with vernis groups 3 and 4, which add uv, surimpression and selectif.
    /// All of these are independent bools, so pairs such as brillant and mat can both be true.
    /// </summary>
    public bool pelliculage1 { get; set; }

    public bool brillant1 { get; set; }

    public bool mat1 { get; set; }

    public bool recto1 { get; set; }

    public bool rectoverso1 { get; set; }

    public bool pelliculage2 { get; set; }

    public bool brillant2 { get; set; }

    public bool mat2 { get; set; }

    public bool recto2 { get; set; }

    public bool rectoverso2 { get; set; }

    public bool vernis3 { get; set; }

    public bool uv3 { get; set; }

    public bool surimpression3 { get; set; }

    public bool selectif3 { get; set; }

    public bool recto3 { get; set; }

    public bool rectoverso3 { get; set; }

    public bool vernis4 { get; set; }

    public bool uv4 { get; set; }

    public bool surimpression4 { get; set; }

    public bool selectif4 { get; set; }

    public bool recto4 { get; set; }

    public bool rectoverso4 { get; set; }

    public bool contrcollageremr { get; set; }

    public bool contrcollagesimple { get; set; }

    public bool contrcollagesimpler { get; set; }

    public bool contrcollagesimplev { get; set; }

    public string typecarton { get; set; }

    public string grammage { get; set; }

    public string format { get; set; }

    public string nbrmorceaux { get; set; }

    /// <summary>
    /// decoupe goes with the nullable libdecoupe. As with dorure and libdorure, and baguette with
    /// its format and couleur, the text can be null whatever the flag holds.
    /// </summary>
    public bool decoupe { get; set; }

    public string? libdecoupe { get; set; }

    public bool massicotage { get; set; }

    public bool pliagecollage { get; set; }

    public bool doscarresimple { get; set; }

    public bool coussucolle { get; set; }

    public bool collagemanuel { get; set; }

    public bool encatragepiquage { get; set; }

    public bool emboitage { get; set; }

    /// <summary>
    /// wire comes with two texts, wirenr and wireencoche, which are stored whatever the flag's
    /// value.
    /// </summary>
    public bool wire { get; set; }

    public string wirenr { get; set; }

    public string wireencoche { get; set; }

    public bool fcadre1 { get; set; }

    public bool fcadre2 { get; set; }

    public bool fcadre3 { get; set; }

    public bool fcadre4 { get; set; }

    public bool dorure { get; set; }

    public string? libdorure { get; set; }

    public bool gaufrage { get; set; }

    public bool baguette { get; set; }

    public string? baguetteformat { get; set; }

    public string? baguettecouleur { get; set; }

    public bool haut { get; set; }

    public bool hautbas { get; set; }

    /// <summary>
    /// Both values are strings, so any figure built from qtepaquet and nbrpaquet needs parsing, and
    /// null or non-numeric text must be handled.
    /// </summary>
    public string qtepaquet { get; set; }

    public string nbrpaquet { get; set; }

    /// <summary>
    /// Seven free-text entries: pao, technique, commercial, control, adv, production and
    /// facturation.
    /// </summary>
    public string pao { get; set; }

    public string technique { get; set; }

    public string commercial { get; set; }

    public string control { get; set; }

    public string adv { get; set; }

    public string production { get; set; }

    public string facturation { get; set; }

    /// <summary>
    /// Every member from here on is NotMapped. None of them is stored or loaded, and each stays at
    /// its default until code sets it.
    /// </summary>
    [NotMapped]
    public string libclient { get; set; }

    [NotMapped]
    public string telclient { get; set; }

    [NotMapped]
    public string libprod { get; set; }

    [NotMapped]
    public string desciption { get; set; }

    [NotMapped]
    public string suivipar { get; set; }

    /// <summary>
    /// An unset non-nullable DateTime is DateTime.MinValue, not null, so a null check cannot tell
    /// an unset dateprevu from a set one.
    /// </summary>
    [NotMapped]
    public DateTime dateprevu { get; set; }

    [NotMapped]
    public string moyenlivraison { get; set; }

    /// <summary>
    /// qte and date likewise default to 0 and DateTime.MinValue when they are not set.
    /// </summary>
    [NotMapped]
    public decimal qte { get; set; }

    [NotMapped]
    public DateTime date { get; set; }

}
