/*
 * Models one detterminaldata line of a terminaldata: a barcode with a qte, an ordre and an
 * etatterminaldataid, linked to two sites through siteid and siterecepteurid. The product and
 * label members are unmapped. They are not stored and stay empty until the code that reads these
 * lines fills them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model;


public class detterminaldata {

    /// <summary>
    /// Both dates start at the local time of construction.
    /// </summary>
    public detterminaldata() {
        terminaldatadate = DateTime.Now;
        datecreation = DateTime.Now;
    }
    [Key]
    public long detterminaldataid { get; set; }

    public DateTime datecreation { get; set; }

    public DateTime terminaldatadate { get; set; }


    public long terminaldataid { get; set; }
    public virtual terminaldata terminaldata { get; set; }


    public int siteid { get; set; }
    public virtual site site { get; set; }

    public int siterecepteurid { get; set; }
    public virtual site siterecepteur { get; set; }

    [DataType(DataType.Currency)]
    public decimal qte { get; set; }

    public string barcode { get; set; }

    public int ordre { get; set; }

    public int etatterminaldataid { get; set; }

    [NotMapped]
    public string produitlibelle { get; set; }
    [NotMapped]
    public string produitcode { get; set; }

    [NotMapped]
    public string reference { get; set; }

    [NotMapped]
    public string couleurlibelle { get; set; }

    [NotMapped]
    public string taillelibelle { get; set; }

    /// <summary>
    /// produitid and produit2id are not stored; of the item fields, only barcode and qte are kept
    /// for each line.
    /// </summary>
    [NotMapped]
    public long produitid { get; set; }

    [NotMapped]
    public long? produit2id { get; set; }

}
