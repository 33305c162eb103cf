/*
 * Projects two kinds of detail-line view rows into Detailvente objects, as part of the Detailvente
 * class. The mapping stays inside an IQueryable Select, so it runs only when the caller enumerates
 * the query. Both methods copy matching columns one to one and set isnewrow to false on every row
 * they produce. They differ in their extra fields: one derives a global discount percentage, the
 * other adds purchase prices and an origin document label.
 */
using System.Data;
using System.Linq;
using DevExpress.Mvvm;
using System.ComponentModel.DataAnnotations;
namespace Galvalia.ViewModels
{
    public partial class Detailvente: BindableBase
    {
        public static IQueryable<Detailvente> GetInfofbr(IQueryable<detfbrview> query,int modeid = 0) {
            // remiseg is the overall discount percentage, taken from net against gross HT totals:
            // totalht 200 and totalhtnet 150 give (1 - 0.75) * 100 = 25. A totalht of zero or less
            // yields 0, so the division is never done.
            return query.Select(x=>new Detailvente { 
                id=x.id
                ,produitid=x.produitid
                ,libelle=x.libelle
                ,code=x.code
                ,reference=x.reference
                ,barcode=x.barcode
                ,prixht=x.prixht
                ,prixttc=x.prixttc
                ,qte=x.qte
                ,qtestock=x.qtestock
                ,qtetrans=x.qtetrans
                ,totalht=x.totalht
                ,totalhtnet=x.totalhtnet
                ,remise=x.remise
                ,remise2=x.remise2
                ,remise3=x.remise3
                ,remiseg=x.totalht>0?((1-(x.totalhtnet/x.totalht))*100):0
                ,totalttc=x.totalttc
                ,totalttcnet=x.totalttcnet
                ,dc=x.dc
                ,fodec=x.fodec,
                tva=x.tva
                ,description=x.description
                ,ordre=x.ordre
                ,produit2id=x.produit2id
                ,prodid=x.prodid
                ,prixttcnet=x.prixttcnet
                ,taillelibelle=x.taillelibelle
                ,couleurlibelle=x.couleurlibelle
                ,isnewrow=false
            });
        } 
        public static IQueryable<Detailvente> GetInfocc(IQueryable<detccview> query,int modeid = 0) {
            // Unlike the other projection, remise3 and remiseg stay unset here. docorigine becomes
            // "DEV " followed by docorigine1, or an empty string when docorigine1 is null.
            return query.Select(x=>new Detailvente { 
                id=x.id
                ,produitid=x.produitid
                ,libelle=x.libelle
                ,code=x.code
                ,reference=x.reference
                ,barcode=x.barcode
                ,prixht=x.prixht
                ,prixttc=x.prixttc
                ,qte=x.qte
                ,qtetrans=x.qtetrans
                ,qtestock=x.qtestock
                ,totalht=x.totalht
                ,totalhtnet=x.totalhtnet
                ,remise=x.remise
                ,remise2=x.remise2
                ,totalttc=x.totalttc
                ,totalttcnet=x.totalttcnet
                ,dc=x.dc
                ,fodec=x.fodec,
                tva=x.tva
                ,description=x.description
                ,descriptiontechnique=x.descriptiontechnique
                ,ordre=x.ordre
                ,produit2id=x.produit2id
                ,prodid=x.prodid
                ,prixttcnet=x.prixttcnet
                ,taillelibelle=x.taillelibelle
                ,couleurlibelle=x.couleurlibelle
                ,htachat=x.htachat
                ,ttcachat=x.ttcachat
                ,isnewrow=false
                ,docorigine1=x.docorigine1
                ,docorigine=x.docorigine1!=null?"DEV "+x.docorigine1:""
            });
        } 
    }
}
