/*
 * A flat record of plain values with no navigation properties. It holds the columns of a
 * detplanningprod line plus emplist, the ccommande, produit and client fields, and optional
 * fichesuiveuse fields. qtecmd, qteprod, qteplanning and qtereste are read as given, and nothing
 * here computes them.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model;


public class vdetplanningprod {


    public long detplanningprodid { get; set; }

    public long planningprodid { get; set; }

    public long detccid { get; set; }

    public bool confirme { get; set; }

    public bool valide { get; set; }

    public DateTime planningproddate { get; set; }

    public TimeSpan heuredebut { get; set; }

    public TimeSpan heurefin { get; set; }

    public TimeSpan heuredebutreel { get; set; }

    public TimeSpan heurefinreel { get; set; }

    public DateTime datecreation { get; set; }

    public decimal qte { get; set; }

    public string observation { get; set; }
    public string emplist { get; set; }

    public int priorite { get; set; }


    public long ccommandeid { get; set; }

    public long ccommandenumero { get; set; }

    public DateTime ccommandedate { get; set; }

    public long produitid { get; set; }

    public string produitlibelle { get; set; }

    public string produitcode { get; set; }

    public long clientid { get; set; }

    public string nomclient { get; set; }

    public string codeclient { get; set; }

    public decimal qtecmd { get; set; }

    public decimal qteprod { get; set; }

    public decimal qteplanning { get; set; }

    public decimal qtereste { get; set; }

    /// <summary>
    /// These three members are nullable, so a row can carry null for fichesuiveusenumero,
    /// fichesuiveuseid or dateproduction, and readers must check for it.
    /// </summary>
    public long? fichesuiveusenumero { get; set; }
    public long? fichesuiveuseid { get; set; }

    public DateTime? dateproduction { get; set; }
    public string numerolot { get; set; }

}
