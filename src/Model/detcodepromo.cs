/*
 * Models a promo-code detail row that points at a produit, sousfamille, famille, groupe or site,
 * each through a nullable id beside its navigation object, plus a remiseduau value and a mode id.
 * GetdetInfo reshapes a query into new detcodepromo objects, and nothing runs until the caller
 * enumerates the returned IQueryable.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class detcodepromo
    {

        public static IQueryable<detcodepromo> GetdetInfo(IQueryable<detcodepromo> query)
        {
            try
            {
                // Only the listed members are copied, so datedebut and datefin come out null and
                // promoactif comes out false in every projected row, whatever the source holds.
                return query.Select(x => new detcodepromo()
                {

                    detcodepromoid = x.detcodepromoid,
                    codepromoid = x.codepromoid,
                    codepromo = x.codepromo,
                    produitid = x.produitid,
                    produit = x.produit,
                    remiseduau = x.remiseduau,
                    sousfamilleid = x.sousfamilleid,
                    sousfamille = x.sousfamille,
                    familleid = x.familleid,
                    famille = x.famille,
                    groupeid = x.groupeid,
                    groupe = x.groupe,
                    siteid = x.siteid,
                    site = x.site,
                    modeid = x.modeid
                });
            }
            catch (Exception)
            {

                // A null query makes Select throw ArgumentNullException, which lands here, so
                // callers must handle a null result.
                return null;
            }
        }

        public long detcodepromoid { get; set; }
        public int codepromoid { get; set; }
        public codepromo codepromo { get; set; }

        public DateTime? datedebut { get; set; }

        public DateTime? datefin { get; set; }

        public bool promoactif { get; set; }

        public decimal remiseduau { get; set; }

        public int modeid { get; set; }

        public Nullable<long> produitid { get; set; }
        public produit produit { get; set; }


        public Nullable<int> sousfamilleid { get; set; }
        public sousfamille sousfamille { get; set; }
        public Nullable<int> familleid { get; set; }
        public famille famille { get; set; }
        public Nullable<int> groupeid { get; set; }
        public groupe groupe { get; set; }
        public Nullable<int> siteid { get; set; }
        public site site { get; set; }
    }
}
