/*
 * Defines the Entity Framework Core entity for nomenclatureessai records, which link to a product,
 * a nomenclature, a client, a project, a delivery mode and an employee. Static helpers query the
 * shared context mydbinit.mycontext without tracking. Getnumber and Getcodebyprojet find the next
 * global number and the next per-project sequence and code from the highest stored value.
 * GetnomenclatureessaiInfo projects a query into new instances and fills in the unmapped display
 * fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Model;

public class nomenclatureessai
{
    #region constructor
    /// <summary>
    /// Both dates start at the local current time, so a new record has them set before it is saved.
    /// </summary>
    public nomenclatureessai()
    {
        dateoperation = DateTime.Now;
        datecreation = DateTime.Now;
    }

    #endregion
    public static int Getnumber()
    {
        try
        {
            // Takes the highest stored number plus one, so a maximum of 41 gives 42. An empty
            // table or any exception gives 1.
            var last = mydbinit.mycontext.nomenclatureessais.AsNoTracking().OrderByDescending(x => x.nomenclatureessainumero).FirstOrDefault();

            if (last != null)
                return last.nomenclatureessainumero + 1;

            return 1;
        }
        catch (Exception ex)
        {
            return 1;
        }
    }
    public static KeyValuePair<int,string> Getcodebyprojet(projetdev projj)
    {
        var code = "";
        try
        {
            // Only rows of this project count. For project code "PX" with a highest sequence of 4,
            // the result is (5, "PX-05"). With no rows it is (1, "PX-01"). The "00" format pads to
            // two digits only, so 123 prints as "123".
            var last = mydbinit.mycontext.nomenclatureessais.AsNoTracking().Where(x => x.projetdevid == projj.projetdevid).OrderByDescending(x => x.nomenclatureessaisequence).FirstOrDefault();
            var numero = 1;
            if (last != null)
            {
                 numero = last.nomenclatureessaisequence + 1;
                 code = projj.projetdevcode+"-" + numero.ToString("00");
            }
            else
            {
                code = (projj.projetdevcode + "-" + "01");
            }

            return new KeyValuePair<int,string>(numero,code);
        }
        catch (Exception ex)
        {
            // A default pair has Key 0 and Value null, which callers can tell apart from any real
            // result, since sequences start at 1.
            return new KeyValuePair<int, string>();
        }
    }
   
    public static IQueryable<nomenclatureessai> GetnomenclatureessaiInfo(IQueryable<nomenclatureessai> query)
    {
        IQueryable<nomenclatureessai>? resultQuery = null;
        try
        {
            // The projection is translated into the query itself. The catch covers only building
            // it, because the query runs when the caller enumerates it. libelleclient takes the
            // client name when the project has a clientid, otherwise the prospect libelle, and is
            // empty without a project. descriptionproduit falls back to libelle when there is no
            // project.
            resultQuery = query.Select(x => new nomenclatureessai
            {
                nomenclatureessaiid = x.nomenclatureessaiid,
                nomenclatureessainumero = x.nomenclatureessainumero,
                produitid = x.produitid,
                produit = x.produit,
                qte = x.qte,
                libelle = x.libelle,
                coutunitaire = x.coutunitaire,
                couttotal = x.couttotal,
                uniteproduction = x.produit.unite.uniteproduction,
                description = x.description,
                ph = x.ph,
                modeoperatoire = x.modeoperatoire,
                nomenclatureid = x.nomenclatureid,
                nomenclature = x.nomenclature,
                confirme = x.confirme,
                numero = x.numero,
                clientid = x.clientid,
                client = x.client,
                dateoperation = x.dateoperation,
                datecreation = x.datecreation,
                projetdevid = x.projetdevid,
                projetdev = x.projetdev,
                nomenclatureessaicode = x.nomenclatureessaicode,
                nomenclatureessaisequence = x.nomenclatureessaisequence,
                dateenvoi = x.dateenvoi,
                modelivraisonid = x.modelivraisonid,
                modelivraison = x.modelivraison,
                envoye = x.envoye,
                libelleclient = x.projetdev != null ? x.projetdev.clientid != null? x.projetdev.client.nom : x.projetdev.prospect.libelle : "",
                descriptionproduit = x.projetdev != null? x.projetdev.descriptionproduit : x.libelle,
                employeeid = x.employeeid,
                employee = x.employee,
            });
        }
        catch (Exception ex)
        {
            // Callers must handle a null query here.
            return null;
        }
        return resultQuery;
    }

    #region primitive properties

    [Key]
    public int nomenclatureessaiid { get; set; }
    public string libelle { get; set; }
    public int nomenclatureessainumero { get; set; }
    /// <summary>
    /// Getcodebyprojet reads the highest of these within one projetdevid to build the next code.
    /// </summary>
    public int nomenclatureessaisequence { get; set; }
    public string nomenclatureessaicode { get; set; }
    public string numero { get; set; }


    public DateTime datecreation { get; set; }

    public DateTime dateoperation { get; set; }

    // Foreign keys
    public long? produitid { get; set; }
    public virtual produit produit { get; set; }
    public int? employeeid { get; set; }
    public virtual employee employee { get; set; }

    public decimal qte { get; set; }
  
    public decimal coutunitaire { get; set; }
    public decimal couttotal { get; set; }
   
    [DefaultValue(false)]
    public bool isbloque { get; set; }
    public string description { get; set; }
    public string modeoperatoire { get; set; }

    public string ph { get; set; }
    public string phreel { get; set; }
    [DefaultValue(false)]
    public bool confirme { get; set; }

    
    // Foreign keys
    public int? nomenclatureid { get; set; }
    public virtual nomenclature nomenclature { get; set; }

    /// <summary>
    /// Not stored in the database; GetnomenclatureessaiInfo fills it from the product's unit.
    /// </summary>
    [NotMapped]
    public string uniteproduction { get; set; }

    public long? clientid { get; set; }
    public virtual client client { get; set; }
    // Foreign keys
    public long? projetdevid { get; set; }
    public virtual projetdev projetdev { get; set; }
    [NotMapped]
    public decimal pourcentage { get; set; }

    public DateTime? dateenvoi { get; set; }

    public int? modelivraisonid { get; set; }
    public virtual modelivraison modelivraison { get; set; }

    public bool envoye { get; set; }
    #endregion


    /// <summary>
    /// Both display fields are filled only by the GetnomenclatureessaiInfo projection and stay
    /// unset on entities loaded directly.
    /// </summary>
    [NotMapped]
    public string libelleclient { get; set; }
    [NotMapped]
    public string descriptionproduit { get; set; }
}
