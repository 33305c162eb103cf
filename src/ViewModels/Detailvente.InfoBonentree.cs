/*
 * Turns rows of the entry-voucher detail view into Detailvente line objects, optionally merged
 * into one row per product. GetInfobonentree composes everything on the incoming IQueryable, so no
 * data is read until a caller enumerates the result. The per-line projection comes first. When
 * modeid is 1, the grouping step is stacked on top of that projection and consumes its rows rather
 * than the raw view. Every row built here has isnewrow set to false.
 */
using System.Linq;

using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using System.Windows.Threading;
using System.Windows;

using System.IO;
using System.Windows.Media;
using DevExpress.Mvvm.POCO;
using System.Windows.Input;
using System.Windows.Controls;



using System.Windows.Media.TextFormatting;
using System.Data;
using System.Windows.Media.Effects;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Media.Animation;

using System.Net.Http.Json;

using Image = System.Drawing.Image;

using Drawing = System.Drawing;
using MimeKit;

using DevExpress.Mvvm.Native;
using System.CodeDom;
using System.Net.Http;
using System.Reflection.Emit;
using System.Security.Policy;

using Path = System.IO.Path;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Utils;
using MailKit;
using MailKit.Net.Smtp;
using Syncfusion.UI.Xaml.Grid;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Button;
using System.Windows.Controls.Primitives;
using Syncfusion.Windows.Shared;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using DevExpress.Mvvm.Native;
using System.Windows.Media.Animation;
using System.Data.Common;
using System.Linq.Expressions;
using DevExpress.Data;
using System.Windows.Media.Media3D;
using System.Windows.Interop;
using FastReport;
using Org.BouncyCastle.Crypto.Digests;
using DevExpress.Mvvm.Native;
using System.Security.Cryptography;
using System.Windows.Shapes;
using DevExpress.Mvvm.Native;


namespace Galvalia.ViewModels
{
    public partial class Detailvente : DevExpress.Mvvm.BindableBase
    {

        /// <summary>
        /// Any modeid other than 1, including the default 0, returns one Detailvente per view row.
        /// No other mode is handled, so an unknown value falls back to the per-line result.
        /// </summary>
        static public IQueryable<Detailvente> GetInfobonentree(IQueryable<detbonentreeview> query, int modeid = 0)
        {
            // Most fields are copied straight across. remiseg is derived as the overall discount
            // percentage between the gross and net HT totals. For example, totalht 200 and
            // totalhtnet 150 give (1 - 150/200) * 100 = 25. The totalht > 0 guard keeps the
            // division from running on zero, and it yields 0 for zero or negative totals. remise2
            // is not assigned here, so per-line rows carry its default, and the grouped step reads
            // the same default. In grouped mode, produit2id, prodid, taillelibelle and
            // couleurlibelle are not assigned at all.
            var result = query.Select(x => new Detailvente()
            {
                id = x.id,
                produitid = x.produitid,
                libelle = x.libelle,
                code = x.code,
                reference = x.reference,
                barcode = x.barcode,
                prixht = x.prixht,
                prixttc = x.prixttc,
                qte = x.qte,
                qtestock = x.qtestock,
                totalht = x.totalht,
                totalttc = x.totalttc,

                totalhtnet = x.totalhtnet,
                remise = x.remise,
                remiseg = x.totalht > 0 ? ((1 - (x.totalhtnet / x.totalht)) * 100) : 0,
                totalttcnet = x.totalttcnet,
                dc = x.dc,
                fodec = x.fodec,
                tva = x.tva,
                description = x.description,
                ordre = x.ordre,
                produit2id = x.produit2id,
                prodid = x.prodid,
                prixttcnet = x.prixttcnet,
                taillelibelle = x.taillelibelle,
                couleurlibelle = x.couleurlibelle,
                isnewrow = false,
                docorigine1 = x.docorigine1,
                docorigine2 = x.docorigine2,
            });
            // When modeid is 1, lines sharing a produitid collapse into one row. Quantities, stock
            // and the HT, TTC and net totals are summed, so lines with qte 2 and 3 give one row with
            // qte 5, and remiseg is worked out from the summed HT totals. Every other field is
            // copied from the first line of the group, in the order the query yields it.
            if (modeid == 1) result = result
                    .GroupBy(x => x.produitid)
                    .Select(x => new Detailvente()
                    {
                        id = x.Select(m => m.id).FirstOrDefault(),
                        produitid = x.Key,
                        libelle = x.Select(m => m.libelle).FirstOrDefault(),
                        code = x.Select(m => m.code).FirstOrDefault(),
                        reference = x.Select(m => m.reference).FirstOrDefault(),
                        barcode = x.Select(m => m.barcode).FirstOrDefault(),
                        prixht = x.Select(m => m.prixht).FirstOrDefault(),
                        prixttc = x.Select(m => m.prixttc).FirstOrDefault(),
                        qte =  x.Sum(i => i.qte),
                        qtestock = x.Sum(i => i.qtestock),
                        totalht = x.Sum(i => i.totalht),
                        totalttc = x.Sum(i => i.totalttc),

                        totalhtnet = x.Sum(i => i.totalhtnet),
                        remiseg = x.Sum(i => i.totalht) > 0 ? ((1 - (x.Sum(i => i.totalhtnet) / x.Sum(i => i.totalht))) * 100) : 0,
                        remise = x.Select(i => i.remise).FirstOrDefault(),
                        remise2 = x.Select(i => i.remise2).FirstOrDefault(),
                        totalttcnet = x.Sum(i => i.totalttcnet),
                        dc = x.Select(i => i.dc).FirstOrDefault(),
                        fodec = x.Select(i => i.fodec).FirstOrDefault(),
                        tva = x.Select(i => i.tva).FirstOrDefault(),
                        description = x.Select(i => i.description).FirstOrDefault(),
                        ordre = x.Select(i => i.ordre).FirstOrDefault(),
                        prixttcnet = x.Select(i => i.prixttcnet).FirstOrDefault(),
                        isnewrow = false,
                        docorigine1 = x.Select(i => i.docorigine1).FirstOrDefault(),
                        docorigine2 = x.Select(i => i.docorigine2).FirstOrDefault(),
                    });
            // The result is still an unexecuted query. Filtering, sorting or paging added by the
            // caller composes onto it, and that happens after any grouping.
            return result;
        }

    }

}
