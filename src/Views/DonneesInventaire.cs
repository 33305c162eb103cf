/*
 * A plain data row with no behaviour: a product's key and its variant's key, the reference, label,
 * colour, size and site labels, and the decimal quantity qteecart.
 */
namespace Galvalia.Views
{
    #region ViewModel

    public class DonneesInventaire
    {
        public long produitid { get; set; }
        public long produit2id { get; set; }
        public string reference { get; set; }
        public string libelle { get; set; }
        public string couleurlibelle { get; set; }
        public string taillelibelle { get; set; }
        public string sitelibelle { get; set; }
        public decimal qteecart { get; set; }
    }
    #endregion
}
