/*
 * Groups one product's display data (prix_ttc, remise, prix_remise, seuilstock) with
 * categoriewebid, productwebid and two lists. lsvariations holds vproduit2stocksweb rows and
 * lsproduit2s holds produitctview items. It has no logic.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vproduitstockprix
    {
        public long produitid { get; set; }

        public string produitlibelle { get; set; }

        public string libelleweb { get; set; }
        public string produitcode { get; set; }

        public string reference { get; set; }

        public string categorylibelle { get; set; }

        public string sousfamillelibelle { get; set; }

        public decimal prix_ttc { get; set; }
        public decimal remise { get; set; }
        public decimal prix_remise { get; set; }
        public decimal seuilstock { get; set; }


        public long categoriewebid { get; set; }
        public long productwebid { get; set; }

        /// <summary>
        /// Both lists have no initializer and start null, so code reading them has to assign or
        /// check them first.
        /// </summary>
        public List < vproduit2stocksweb > lsvariations { get; set; }
        public List<produitctview> lsproduit2s { get; set; }


    }
}
