/*
 * Describes one detail line of a creglement, linked to it through creglementid and optionally to a
 * client, a status and a journalcaisse, with the line's amounts and document references. Two
 * static helpers take a query of these lines and return a deferred projection. One reshapes each
 * line as a creglement, and the other copies a line along with its navigations. Neither runs
 * anything until the caller enumerates the result.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Linq;

namespace Galvalia.Model
{
    public class creglementdet
    {
        public creglementdet() { }

        public long creglementdetid { get; set; }


        public long creglementid { get; set; }
        public virtual creglement creglement { get; set; }
        public long? clientid { get; set; }

        public virtual client client { get; set; }
        public int? statusreglementid { get; set; }

        public virtual statusreglement statusreglement { get; set; }
        public decimal montant { get; set; }
        public decimal montantrs { get; set; }
        public long documentid { get; set; }
        public int typeid { get; set; }
        public string libelle { get; set; }
        public long documentavid { get; set; }
        public decimal montantav { get; set; }

        public long? journalcaisseid { get; set; }
        public virtual journalcaisse journalcaisse { get; set; }
        public decimal montantecart { get; set; }
        /// <summary>
        /// Builds one creglement per detail line, so a parent with three lines yields three objects
        /// that share one creglementid. The amounts and document ids come from the line, while only
        /// the mode and status come from the parent row. The catch covers building the query, such
        /// as a null source; errors from running it surface where the result is enumerated.
        /// </summary>
        public static IQueryable<creglement> GetInfoparent(IQueryable<creglementdet> query)
        {
            try
            {
                return query.Select(x => new creglement()
                {
                    creglementid = x.creglementid,
                    modereglementid = x.creglement.modereglementid,
                    statusreglementid = x.creglement.statusreglementid,
                    montant = x.montant,
                    montantrs = x.montantrs,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    documentavid = x.documentavid,
                    montantav = x.montantav,
                    montantecart = x.montantecart,
                }
                );
            }
            catch (Exception ex) { return null; }
        }
        /// <summary>
        /// Copies each line field by field, including the creglement, client and statusreglement
        /// navigations. The journalcaisse navigation is left unset, and only its id is carried
        /// over.
        /// </summary>
        public static IQueryable<creglementdet> GetcreglementdetInfo(IQueryable<creglementdet> query)
        {
            try
            {
                return query.Select(x => new creglementdet()
                {
                    creglementdetid = x.creglementdetid,
                    creglementid = x.creglementid,
                    creglement = x.creglement,
                    montant = x.montant,
                    montantrs = x.montantrs,
                    documentid = x.documentid,
                    typeid = x.typeid,
                    libelle = x.libelle,
                    documentavid = x.documentavid,
                    montantav = x.montantav,
                    clientid = x.clientid,
                    client = x.client,
                    statusreglementid = x.statusreglementid,
                    statusreglement = x.statusreglement,
                    journalcaisseid=x.journalcaisseid,
                    montantecart=x.montantecart,
                }
                );

            }
            catch (Exception ex) { return null; }
        }
    }
}
