/*
 * Describes one ticket row with client, site, totals, margins and loyalty figures, plus a document
 * status that is computed rather than stored. GetblInfo projects a query of these rows into new
 * instances, copying stored columns and deriving a status code from the return flag, quantity,
 * deposit and amount still to pay. It then looks up that code in a caller-supplied list of
 * statutdocument entries through getstatut to fill the status label and colour. A null list, or
 * one without the code, leaves label and colour null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model;

public class cticketsview
{
    public long cticketid { get; set; }

    public long clientid { get; set; }

    public string? client { get; set; }

    public decimal solde { get; set; }

    public decimal pointfidelite { get; set; }

    public decimal remiseclient { get; set; }

    public decimal plafonremise { get; set; }

    public bool isventecomptoir { get; set; }

    public int siteid { get; set; }

    public int siteemployee { get; set; }

    public long cticketnumero { get; set; }

    public string? numerointerne { get; set; }

    public int modepieceid { get; set; }

    public int etatblid { get; set; }

    public string? etat { get; set; }

    public bool transfere { get; set; }

    public DateTime datecreation { get; set; }

    public DateTime cticketdate { get; set; }

    /// <summary>
    /// The Currency data type only marks these amounts as money in display and validation metadata;
    /// it does not change how the decimal is stored or rounded.
    /// </summary>
    [DataType(DataType.Currency)]
    public decimal totalbrutht { get; set; }

    [DataType(DataType.Currency)]
    public decimal remise { get; set; }

    [DataType(DataType.Currency)]
    public decimal vremise { get; set; }

    [DataType(DataType.Currency)]
    public decimal totalnetht { get; set; }

    [DataType(DataType.Currency)]
    public decimal totaltva { get; set; }

    [DataType(DataType.Currency)]
    public decimal totalttc { get; set; }

    [DataType(DataType.Currency)]
    public decimal acompte { get; set; }

    [DataType(DataType.Currency)]
    public decimal netapayer { get; set; }

    [DataType(DataType.Currency)]
    public decimal totalqte { get; set; }

    public long? journalcaisseid { get; set; }

    public int? userid { get; set; }

    public string? user { get; set; }

    public int? employeeid { get; set; }

    public string? employee { get; set; }

    public string? matricule { get; set; }

    public string? clientcode { get; set; }

    /// <summary>
    /// DefaultValue is descriptive metadata and does not initialise the property, so a new instance
    /// starts with retour false and totalavremise zero only because those are the type defaults.
    /// </summary>
    [DefaultValue(false)]
    public bool retour { get; set; }

    public bool vierge { get; set; }


    [DataType(DataType.Currency)]
    [DefaultValue(0)]
    public decimal totalavremise { get; set; }

    public int? caisseid { get; set; }

    [DataType(DataType.Currency)]
    public decimal totalfidelite { get; set; }

    public decimal margeht { get; set; }

    public decimal margettc { get; set; }

    public decimal pmargeht { get; set; }

    public decimal pmargettc { get; set; }

    public bool bloquercredit { get; set; }


    public decimal totalbrutttc { get; set; }

    /// <summary>
    /// NotMapped keeps these three properties out of database mapping, so they carry values only
    /// once GetblInfo or other code assigns them.
    /// </summary>
    [NotMapped]
    public int? statutdocumentid { get; set; }

    [NotMapped]
    public string? statutdocumentlibelle { get; set; }

    [NotMapped]
    public string? statutdocumentcouleur { get; set; }

    public decimal soldefidelite { get; set; }

    /// <summary>
    /// Returns the statutdocument whose id equals the boxed status code. It returns null when the
    /// list or the code is null, when no entry matches, or when the lookup throws, for example if
    /// the unboxing cast meets something other than a boxed int.
    /// </summary>
    private static statutdocument getstatut(object statutdocid, List<statutdocument> lsst)
    {
        statutdocument? rst = null;
        try
        {
            if (lsst is not null && statutdocid is not null)
            {
                // Only the first match is used, so if an id appears twice the earlier entry in the
                // list wins.
                var paymentType = lsst.Where(x => x.statutdocumentid == (int)statutdocid).FirstOrDefault();
                if (paymentType is not null)
                {
                    rst = paymentType;
                }
            }
        }
        catch (Exception)
        { }
        return rst;
    }

    /// <summary>
    /// Status codes are tested in this order: a stored statutdocumentid of 5 is kept; otherwise a
    /// return gives 4; otherwise zero total quantity gives 0; otherwise a deposit and an amount to
    /// pay both above zero gives 3; otherwise an amount to pay above zero gives 1; anything else
    /// gives 2. Both amounts are rounded to three decimals before the tests, so acompte 10.0004 and
    /// netapayer 0.0004 become 10.000 and 0.000, giving 2 rather than 3. Label and colour repeat
    /// the same derivation and take libelle and couleurcode from the match, or null when there is
    /// none.
    /// </summary>
    public static IQueryable<cticketsview> GetblInfo(IQueryable<cticketsview> query, List<statutdocument> query2)
    {
        // soldefidelite is not assigned in this projection, so projected rows hold zero for it
        // whatever the source row contains.
        return query.Select(x => new cticketsview
        {
            cticketid = x.cticketid,
            clientid = x.clientid,
            client = x.client,
            siteid = x.siteid,
            siteemployee = x.siteemployee,
            bloquercredit = x.bloquercredit,
            etat = x.etat,
            isventecomptoir = x.isventecomptoir,
            margeht = x.margeht,
            margettc = x.margettc,
            matricule = x.matricule,
            plafonremise = x.plafonremise,
            pmargeht = x.pmargeht,
            pmargettc = x.pmargettc,
            pointfidelite = x.pointfidelite,
            remiseclient = x.remiseclient,
            solde = x.solde,
            user = x.user,
            cticketnumero = x.cticketnumero,
            cticketdate = x.cticketdate,
            numerointerne = x.numerointerne,
            modepieceid = x.modepieceid,
            etatblid = x.etatblid,
            transfere = x.transfere,
            datecreation = x.datecreation,
            totalbrutht = x.totalbrutht,
            remise = x.remise,
            vremise = x.vremise,
            totalnetht = x.totalnetht,
            totaltva = x.totaltva,
            totalttc = x.totalttc,
            acompte = x.acompte,
            netapayer = x.netapayer,
            totalqte = x.totalqte,
            employeeid = x.employeeid,
            employee = x.employee,
            userid = x.userid,
            retour = x.retour,
            vierge = x.vierge,
            totalavremise = x.totalavremise,
            journalcaisseid = x.journalcaisseid,
            caisseid = x.caisseid,
            totalfidelite = x.totalfidelite,
            totalbrutttc = x.totalbrutttc,
            clientcode = x.clientcode,
            statutdocumentid = x.statutdocumentid == 5 ? x.statutdocumentid : x.retour ? 4 : (x.totalqte == 0 ? 0 : (decimal.Round(x.acompte, 3) > 0 && decimal.Round(x.netapayer, 3) > 0) ? 3 : (decimal.Round(x.netapayer, 3) > 0) ? 1 : 2),
            statutdocumentlibelle = getstatut(x.statutdocumentid == 5 ? x.statutdocumentid : x.retour ? 4 : (x.totalqte == 0 ? 0 : (decimal.Round(x.acompte, 3) > 0 && decimal.Round(x.netapayer, 3) > 0) ? 3 : (decimal.Round(x.netapayer, 3) > 0) ? 1 : 2), query2) == null ? null : getstatut(x.statutdocumentid == 5 ? x.statutdocumentid : x.retour ? 4 : (x.totalqte == 0 ? 0 : (decimal.Round(x.acompte, 3) > 0 && decimal.Round(x.netapayer, 3) > 0) ? 3 : (decimal.Round(x.netapayer, 3) > 0) ? 1 : 2), query2).libelle,
            statutdocumentcouleur = getstatut(x.statutdocumentid == 5 ? x.statutdocumentid : x.retour ? 4 : (x.totalqte == 0 ? 0 : (decimal.Round(x.acompte, 3) > 0 && decimal.Round(x.netapayer, 3) > 0) ? 3 : (decimal.Round(x.netapayer, 3) > 0) ? 1 : 2), query2) == null ? null : getstatut(x.statutdocumentid == 5 ? x.statutdocumentid : x.retour ? 4 : (x.totalqte == 0 ? 0 : (decimal.Round(x.acompte, 3) > 0 && decimal.Round(x.netapayer, 3) > 0) ? 3 : (decimal.Round(x.netapayer, 3) > 0) ? 1 : 2), query2).couleurcode,
        });
    }
}
