/*
 * Holds the fields of a produit record mapped to the database through data annotations, plus a
 * constructor that seeds a new instance from defaults held on mydbinit. The constructor copies
 * typeproduitid and prixarrondi unconditionally, but copies each classification id only when the
 * matching mydbinit object is non-null. Those defaults must therefore be set before a produit is
 * created to take effect. Scalar id properties sit beside virtual navigation properties of the
 * same stem. Properties marked NotMapped carry values that are never stored.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;

namespace Galvalia.Model
{
    public partial class produit
    {
        /// <summary>
        /// Each classification default is guarded separately. When mydbinit.myfamille is null, for
        /// example, familleid stays 0 because it is a non-nullable int. Under the same condition
        /// groupeid, categoryid and category4id stay null.
        /// </summary>
        public produit()
        {
            // DefaultValueAttribute does not assign anything at runtime, so the four flags marked
            // DefaultValue(true) below are set here. The flags marked DefaultValue(false) rely on
            // bool's default of false.
            isachat = true;
            isstock = true;
            isvente = true;
            isfidelite = true;
            // Unlike the ids below, this read has no null guard. It takes whatever value mydbinit
            // holds at the moment the constructor runs.
            this.typeproduitid = mydbinit.typeproduitid;
            // Writing 0 here gives the same value as long's default.
            this.equivalentid = 0;
            // The three timestamps come from separate DateTime.Now calls, so they can differ by a
            // few ticks.
            this.datedebutlot = DateTime.Now;
            this.datecreation = DateTime.Now;
            this.datemodification = DateTime.Now;
            
            if (mydbinit.mytaxefamille != null)
                this.taxefamilleid = mydbinit.mytaxefamille.taxefamilleid;

            if (mydbinit.mygroupe != null)
                this.groupeid = mydbinit.mygroupe.groupeid;

            if (mydbinit.myfamille != null)
                this.familleid = mydbinit.myfamille.familleid;


            if (mydbinit.mysousfamille != null)
                this.sousfamilleid = mydbinit.mysousfamille.sousfamilleid;

            if (mydbinit.mysaison != null)
                this.category4id = mydbinit.mysaison.category4id;


            if (mydbinit.myrayon != null)
                this.categoryid = mydbinit.myrayon.categoryid;

            if (mydbinit.myunite != null)
                this.uniteid = mydbinit.myunite.uniteid;

            prixarrondi = mydbinit.prixarrondi;
        }

        public long produitid { get; set; }
        /// <summary>
        /// Under DataAnnotations validation, Required rejects null and, by default, empty strings.
        /// A produit therefore needs both a code and a label to validate.
        /// </summary>
        [Required]
        public string produitcode { get; set; }
        [Required]
        public string produitlibelle { get; set; }
        public string produitlibellecourt { get; set; }
        public string description { get; set; }
        public string reference { get; set; }
        public string barcode2 { get; set; }
        /// <summary>
        /// By Entity Framework naming convention each xxxid property pairs with the xxx navigation
        /// property. Nullable ids such as this one make the link optional, while the non-nullable
        /// int ids make it required.
        /// </summary>
        public int? groupeid { get; set; }
        public int familleid { get; set; }
        public int sousfamilleid { get; set; }
        public int taxefamilleid { get; set; }
        public int uniteid { get; set; }
        public int typeproduitid { get; set; }

        public decimal ht_achat { get; set; }
        public decimal ht_vente { get; set; }
        public decimal remise_vente { get; set; }
        public decimal remise_achat { get; set; }
        public decimal remise_max { get; set; }

        public decimal stock_min { get; set; }
        public decimal pamp { get; set; }
        public decimal pmarge { get; set; }
        public decimal pmarque { get; set; }
        public decimal coefficient { get; set; }
        public decimal frais { get; set; }
        public decimal prix_revient { get; set; }

        public decimal ttc_achat { get; set; }
        public decimal ttc_vente { get; set; }
        public long? fournisseurid { get; set; }

        public int? categoryid { get; set; } //rayon
        public int? category4id { get; set; } //saison
        /// <summary>
        /// Navigation properties are virtual so that Entity Framework can override them in proxies,
        /// which lazy loading needs.
        /// </summary>
        public virtual fournisseur fournisseur { get; set; }
        public virtual typeproduit typeproduit { get; set; }
        public virtual unite unite { get; set; }
        public virtual taxefamille taxefamille { get; set; }
        public virtual groupe groupe { get; set; }
        public virtual famille famille { get; set; }
        public virtual sousfamille sousfamille { get; set; }
        public virtual category category { get; set; }
        public int? category2id { get; set; }
        public int? category3id { get; set; }
        public virtual category2 category2 { get; set; }
        public virtual category3 category3 { get; set; }
        public virtual category4 category4 { get; set; }

        [DefaultValue(false)]
        public bool ismasque { get; set; }

        [DefaultValue(true)]
        public bool isfidelite { get; set; }

        [DefaultValue(true)]
        public bool isvente { get; set; }

        [DefaultValue(true)]
        public bool isachat { get; set; }

        [DefaultValue(true)]
        public bool isstock { get; set; }

        [DefaultValue(false)]
        public bool islotachat { get; set; }

        [DefaultValue(false)]
        public bool islotvente { get; set; }

        [DefaultValue(false)]
        public bool isserial { get; set; }

        [DefaultValue(false)]
        public bool ispesable { get; set; }

        [DefaultValue(false)]
        public bool isbloqueupdate { get; set; }

        [DefaultValue(false)]
        public bool isbloqueremachat { get; set; }

        [DefaultValue(false)]
        public bool isbloqueremvente { get; set; }

        [DefaultValue(false)]
        public bool declinaison { get; set; }

        public int valstock { get; set; }
        public int periodepamp { get; set; }

        public long equivalentid { get; set; }

        public DateTime datecreation { get; set; }
        public DateTime datemodification { get; set; }

        [DefaultValue(false)]
        public bool productiondate { get; set; }
        public string prefixelot { get; set; }
        public string debutlot { get; set; }
        public string suffixelot { get; set; }

        public decimal qtestock { get; set; }
        public decimal tvaachat { get; set; }
        public decimal tvavente { get; set; }
        public decimal dcachat { get; set; }
        public decimal dcvente { get; set; }
        public decimal fodecachat { get; set; }
        public decimal fodecvente { get; set; }      

        /// <summary>
        /// NotMapped keeps this and the other marked properties out of the database, so their
        /// values are lost whenever the entity is reloaded.
        /// </summary>
        [NotMapped]
        public decimal qtebarcode { get; set; }
        [NotMapped]
        public int ordre { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }

        public decimal cout_revient { get; set; }
        public DateTime? datepremption { get; set; }
        public decimal dernachat { get; set; }

        public int? modecommissionid { get; set; }
        public virtual modecommission modecommission { get; set; }
        public int? tarifid { get; set; }
        public virtual tarif tarif { get; set; }

        /// <summary>
        /// A second set of sale-price fields alongside ht_vente, remise_vente, pmarge and
        /// ttc_vente. These are plain auto-properties with no computation linking them to each
        /// other or to the first set.
        /// </summary>
        public decimal ht_vente2 { get; set; }
        public decimal remise_vente2 { get; set; }
        public decimal pmarge2 { get; set; }
        public decimal ttc_vente2 { get; set; }

        public decimal qtecolisage { get; set; }
        public bool prixarrondi { get; set; }
        public string urlimage { get; set; }

        /// <summary>
        /// Always filled by the constructor with the creation time. By contrast, datepremption and
        /// the remise dates are nullable and stay null until assigned.
        /// </summary>
        public DateTime datedebutlot { get; set; }
        public int? codepromoid { get; set; }
        public virtual codepromo codepromo { get; set; }
        public bool promoactif { get; set; }
        public decimal remiseduau { get; set; }
        public DateTime? datedebutremise { get; set; }
        public DateTime? datefinremise { get; set; }
        public int? siteid { get; set; }
        public virtual site site { get; set; }
        
        public int? typefactureid { get; set; }
        public virtual typefacture typefacture { get; set; }
        public string codebalance { get; set; }
        public string dlcbalance { get; set; }

        public bool favori { get; set; }
        public bool ispack { get; set; }

        public bool hideinweb { get; set; }

        public string nomchimique { get; set; }
        public string fonction { get; set; }

        public int codesimilaire { get; set; }

        public long webid { get; set; }

        public bool isventeweb { get; set; }

        public decimal qtestockweb { get; set; }

        public int? categoriewebid { get; set; }
        public virtual categorieweb categorieweb { get; set; }

        public long? echantillonid { get; set; }
        public virtual echantillon echantillon { get; set; }

        /// <summary>
        /// Not initialised by the constructor, so it is null on a new produit until code assigns a
        /// collection.
        /// </summary>
        [NotMapped]
        public ObservableCollection<object> myproduit2s { get; set; }

        [NotMapped]
        public decimal remisefamille { get; set; }
        [NotMapped]
        public decimal prixnet { get; set; }

        public int periodegarantie { get; set; }
        public string sku { get; set; }
        public decimal tauxperte { get; set; }
        public decimal tauxrisque { get; set; }
    }

}
