/*
 * Flat product summary holding code, label, reference, group, family, subfamily and category as
 * text, plus a non-nullable equivalentid.
 */
namespace Galvalia.Model
{
    public class produitv
    {
        public long produitid { get; set; }
        public string produitcode { get; set; }
        public string libelle { get; set; }
        public string reference { get; set; }
        public string groupe { get; set; }
        public string famille { get; set; }
        public string sousfamille { get; set; }
        public string categorie { get; set; }
        public long equivalentid { get; set; }
    }
}
