/*
 * Holds one packaging-formula line that ties a nomenclature entry to a client product with a
 * percentage, a quantity, a label and a priority. It also offers static helpers that project a
 * query into fresh instances. Getformule takes the nomenclature from a second query by id. The
 * other two helpers copy the row's own navigation properties. No projection sets libelle, so it is
 * null in their results.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class formuleemballageclt
    {
        [Key]
        public Int64 formuleemballagecltid { get; set; }

        public int nomenclatureid { get; set; }
        public virtual nomenclature nomenclature { get; set; }


        public Int64 produitcltid { get; set; }

        public virtual produitclt produitclt { get; set; }
        public decimal pourcentage { get; set; }
        public decimal qte { get; set; }
        public string libelle { get; set; }
        public int priorite { get; set; }


        /// <summary>
        /// The result is a deferred query, so the try only covers building it. Errors raised when
        /// the caller enumerates it reach the caller and are not turned into null.
        /// </summary>
        public static IQueryable<formuleemballageclt> Getformule(IQueryable<formuleemballageclt> query, IQueryable<nomenclature> query2)
        {
            try
            {
                // Each projected row filters this query by its nomenclatureid and takes
                // FirstOrDefault. An id with no matching entry yields a null nomenclature rather
                // than excluding the row.
                var mynomenclature = Galvalia.Model.nomenclature.GetnomenclatureInfo(query2);
                var BuisnessQuery = from x in query
                                    select new formuleemballageclt
                                    {

                                        formuleemballagecltid = x.formuleemballagecltid,

                                        nomenclatureid = x.nomenclatureid,
                                        nomenclature = mynomenclature.Where(y => y.nomenclatureid == x.nomenclatureid).FirstOrDefault(),

                                        produitcltid = x.produitcltid,
                                        produitclt = x.produitclt,

                                        qte = x.qte,
                                        pourcentage = x.pourcentage,
                                        priorite = x.priorite,

                                    };
                return BuisnessQuery;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        public static IQueryable<formuleemballageclt> GetfichesuivedetInfo2(IQueryable<formuleemballageclt> query, decimal myqte) { try { return query.Select(x => new formuleemballageclt{ formuleemballagecltid = x.formuleemballagecltid,nomenclatureid = x.nomenclatureid,nomenclature = x.nomenclature,produitcltid = x.produitcltid,produitclt = x.produitclt,qte = x.qte,pourcentage = x.pourcentage,priorite = x.priorite}); } catch (Exception ex){ return null;}}

        /// <summary>
        /// The second Select copies the same members again, so the output matches a single
        /// projection.
        /// </summary>
        public static IQueryable<formuleemballageclt> GetfichesuivedetInfo(IQueryable<formuleemballageclt> query) { try { return query.Select(x => new formuleemballageclt{ formuleemballagecltid = x.formuleemballagecltid,nomenclatureid = x.nomenclatureid,nomenclature = x.nomenclature,produitcltid = x.produitcltid,produitclt = x.produitclt,qte = x.qte,pourcentage = x.pourcentage,priorite = x.priorite}).Select(x => new formuleemballageclt{ formuleemballagecltid = x.formuleemballagecltid,nomenclatureid = x.nomenclatureid,nomenclature = x.nomenclature,produitcltid = x.produitcltid,produitclt = x.produitclt,qte = x.qte,pourcentage = x.pourcentage,priorite = x.priorite}); } catch (Exception ex){ return null;}}
    }
}
