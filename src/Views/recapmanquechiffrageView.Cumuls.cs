/*
 * Builds grouping keys and aggregators that collapse vdetficheprodchiffrage rows into one summary
 * row per group. Each Cle method returns the key for one grouping dimension, a component id or a
 * tuple pairing it with an affair, supplier, family, sub-family or brand. The Cumul method for
 * that dimension rebuilds a row from the group. It copies descriptive fields from the first row,
 * sums qtechiffre, qtedemande and qtemanque, and puts the grouping labels in libelle and libelle2
 * so one display shows whichever grouping was chosen.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System.Linq;

namespace Galvalia.Views
{
    public partial class recapmanquechiffrageView
    {
        // Cumul d'un groupe : libellé = affaire, libellé 2 = composant, avec stock et référence
        private static vdetficheprodchiffrage CumulAffaireComposant<TKey>(IGrouping<TKey, vdetficheprodchiffrage> x)
        {
            // Descriptive fields come from this first row only, so if rows in the group differ in
            // site, dates or supplier, the other rows' values are dropped. A group produced by
            // GroupBy always has at least one element.
            var premier = x.FirstOrDefault();
            // qtestock is taken from the first row, not summed: three rows each showing stock 10
            // give 10 here, while their qtemanque of 2, 0 and 5 add up to 7.
            return new vdetficheprodchiffrage
            {
                produitid = premier.produitid,
                produitcode = premier.produitcode,
                produitlibelle = premier.produitlibelle,
                produitcmpid = premier.produitcmpid,
                produitcmpcode = premier.produitcmpcode,
                produitcmplibelle = premier.produitcmplibelle,
                libelle = premier.affairelibelle,
                libelle2 = premier.produitcmplibelle,
                sitelibelle = premier.sitelibelle,
                ficheproddate = premier.ficheproddate,
                datecreation = premier.datecreation,
                frscmplibelle = premier.frscmplibelle,
                famillecmplibelle = premier.famillecmplibelle,
                sousfamillecmplibelle = premier.sousfamillecmplibelle,
                marquecmplibelle = premier.marquecmplibelle,
                produitcmpreference = premier.produitcmpreference,
                reference = premier.reference,
                qtechiffre = x.Sum(j => j.qtechiffre),
                qtedemande = x.Sum(j => j.qtedemande),
                qtemanque = x.Sum(j => j.qtemanque),
                qtestock = premier.qtestock
            };
        }

        /// <summary>
        /// Value tuples compare each component with default equality, and for the affair label that
        /// comparison is ordinal and case-sensitive, so "Chantier A" and "chantier a" form separate
        /// groups.
        /// </summary>
        private static (long, string) CleComposantAffaire(vdetficheprodchiffrage x)
        {
            return (x.produitcmpid, x.affairelibelle);
        }

        /// <summary>
        /// This is the mirror of the affair-then-component summary with the labels swapped: libelle
        /// holds the component and libelle2 the affair. reference and qtestock are not copied, so
        /// they keep the default values of a new object.
        /// </summary>
        private static vdetficheprodchiffrage CumulComposantAffaire(IGrouping<(long, string), vdetficheprodchiffrage> x)
        {
            var premier = x.FirstOrDefault();
            return new vdetficheprodchiffrage
            {
                affairelibelle = premier.affairelibelle,
                produitid = premier.produitid,
                produitcode = premier.produitcode,
                produitlibelle = premier.produitlibelle,
                produitcmpid = premier.produitcmpid,
                produitcmpcode = premier.produitcmpcode,
                produitcmplibelle = premier.produitcmplibelle,
                libelle = premier.produitcmplibelle,
                libelle2 = premier.affairelibelle,
                sitelibelle = premier.sitelibelle,
                ficheproddate = premier.ficheproddate,
                datecreation = premier.datecreation,
                frscmplibelle = premier.frscmplibelle,
                famillecmplibelle = premier.famillecmplibelle,
                sousfamillecmplibelle = premier.sousfamillecmplibelle,
                marquecmplibelle = premier.marquecmplibelle,
                produitcmpreference = premier.produitcmpreference,
                qtechiffre = x.Sum(j => j.qtechiffre),
                qtedemande = x.Sum(j => j.qtedemande),
                qtemanque = x.Sum(j => j.qtemanque)
            };
        }

        /// <summary>
        /// frscmpid is nullable. For a given component, every row without a supplier shares the key
        /// (id, null) and is summed into one group.
        /// </summary>
        private static (long, long?) CleComposantFournisseur(vdetficheprodchiffrage x)
        {
            return (x.produitcmpid, x.frscmpid);
        }

        /// <summary>
        /// libelle2 carries the supplier label. Two rows for one component and supplier with
        /// qtedemande 4 and 6 yield a single row with qtedemande 10.
        /// </summary>
        private static vdetficheprodchiffrage CumulComposantFournisseur(IGrouping<(long, long?), vdetficheprodchiffrage> x)
        {
            var premier = x.FirstOrDefault();
            return new vdetficheprodchiffrage
            {
                produitid = premier.produitid,
                produitcode = premier.produitcode,
                produitlibelle = premier.produitlibelle,
                produitcmpid = premier.produitcmpid,
                produitcmpcode = premier.produitcmpcode,
                produitcmplibelle = premier.produitcmplibelle,
                libelle = premier.produitcmplibelle,
                libelle2 = premier.frscmplibelle,
                sitelibelle = premier.sitelibelle,
                ficheproddate = premier.ficheproddate,
                datecreation = premier.datecreation,
                frscmplibelle = premier.frscmplibelle,
                famillecmplibelle = premier.famillecmplibelle,
                sousfamillecmplibelle = premier.sousfamillecmplibelle,
                marquecmplibelle = premier.marquecmplibelle,
                produitcmpreference = premier.produitcmpreference,
                qtechiffre = x.Sum(j => j.qtechiffre),
                qtedemande = x.Sum(j => j.qtedemande),
                qtemanque = x.Sum(j => j.qtemanque)
            };
        }

        /// <summary>
        /// sousfamillecmpid is a non-nullable int, so every row falls under a concrete sub-family
        /// value. There is no separate null group here, unlike the supplier and brand keys.
        /// </summary>
        private static (long, int) CleComposantSousFamille(vdetficheprodchiffrage x)
        {
            return (x.produitcmpid, x.sousfamillecmpid);
        }

        private static vdetficheprodchiffrage CumulComposantSousFamille(IGrouping<(long, int), vdetficheprodchiffrage> x)
        {
            return new vdetficheprodchiffrage();
        }

        private static (long, int) CleComposantFamille(vdetficheprodchiffrage x)
        {
            return (x.produitcmpid, x.famillecmpid);
        }

        private static vdetficheprodchiffrage CumulComposantFamille(IGrouping<(long, int), vdetficheprodchiffrage> x)
        {
            return new vdetficheprodchiffrage();
        }

        /// <summary>
        /// marquecmpid is nullable, so rows with no brand are grouped under (component id, null).
        /// </summary>
        private static (long, int?) CleComposantMarque(vdetficheprodchiffrage x)
        {
            return (x.produitcmpid, x.marquecmpid);
        }

        private static vdetficheprodchiffrage CumulComposantMarque(IGrouping<(long, int?), vdetficheprodchiffrage> x)
        {
            return new vdetficheprodchiffrage();
        }

        /// <summary>
        /// This is the coarsest key. All rows for one component are merged, whatever their affair,
        /// supplier or classification.
        /// </summary>
        private static long CleComposant(vdetficheprodchiffrage x)
        {
            return x.produitcmpid;
        }

        /// <summary>
        /// Like the affair-then-component summary, this copies reference and takes qtestock from
        /// the first row rather than summing it. libelle2 is left unset because there is only one
        /// grouping dimension.
        /// </summary>
        private static vdetficheprodchiffrage CumulComposant(IGrouping<long, vdetficheprodchiffrage> x)
        {
            var premier = x.FirstOrDefault();
            return new vdetficheprodchiffrage
            {
                produitid = premier.produitid,
                produitcode = premier.produitcode,
                produitlibelle = premier.produitlibelle,
                produitcmpid = premier.produitcmpid,
                produitcmpcode = premier.produitcmpcode,
                produitcmplibelle = premier.produitcmplibelle,
                libelle = premier.produitcmplibelle,
                sitelibelle = premier.sitelibelle,
                ficheproddate = premier.ficheproddate,
                datecreation = premier.datecreation,
                frscmplibelle = premier.frscmplibelle,
                famillecmplibelle = premier.famillecmplibelle,
                sousfamillecmplibelle = premier.sousfamillecmplibelle,
                marquecmplibelle = premier.marquecmplibelle,
                produitcmpreference = premier.produitcmpreference,
                reference = premier.reference,
                qtechiffre = x.Sum(j => j.qtechiffre),
                qtedemande = x.Sum(j => j.qtedemande),
                qtemanque = x.Sum(j => j.qtemanque),
                qtestock = premier.qtestock
            };
        }

        /// <summary>
        /// The supplier comes first and may be null. Rows without a supplier that belong to the
        /// same affair end up in one group.
        /// </summary>
        private static (long?, string) CleFournisseurAffaire(vdetficheprodchiffrage x)
        {
            return (x.frscmpid, x.affairelibelle);
        }

        /// <summary>
        /// libelle shows the supplier and libelle2 the affair. Of the aggregators in this file,
        /// this is the only one that copies chiffragenumero, taken from the first row.
        /// </summary>
        private static vdetficheprodchiffrage CumulFournisseurAffaire(IGrouping<(long?, string), vdetficheprodchiffrage> x)
        {
            var premier = x.FirstOrDefault();
            return new vdetficheprodchiffrage
            {
                affairelibelle = premier.affairelibelle,
                chiffragenumero = premier.chiffragenumero,
                produitid = premier.produitid,
                produitcode = premier.produitcode,
                produitlibelle = premier.produitlibelle,
                produitcmpid = premier.produitcmpid,
                produitcmpcode = premier.produitcmpcode,
                produitcmplibelle = premier.produitcmplibelle,
                libelle = premier.frscmplibelle,
                libelle2 = premier.affairelibelle,
                sitelibelle = premier.sitelibelle,
                ficheproddate = premier.ficheproddate,
                datecreation = premier.datecreation,
                frscmplibelle = premier.frscmplibelle,
                famillecmplibelle = premier.famillecmplibelle,
                sousfamillecmplibelle = premier.sousfamillecmplibelle,
                marquecmplibelle = premier.marquecmplibelle,
                produitcmpreference = premier.produitcmpreference,
                qtechiffre = x.Sum(j => j.qtechiffre),
                qtedemande = x.Sum(j => j.qtedemande),
                qtemanque = x.Sum(j => j.qtemanque)
            };
        }

        /// <summary>
        /// This key produces the same groups as CleComposantFournisseur, but its tuple type is
        /// (long?, long) with the supplier first. Any ordering on the key therefore sorts by
        /// supplier before component, and the two keys cannot be used interchangeably.
        /// </summary>
        private static (long?, long) CleFournisseurComposant(vdetficheprodchiffrage x)
        {
            return (x.frscmpid, x.produitcmpid);
        }
    }
}
