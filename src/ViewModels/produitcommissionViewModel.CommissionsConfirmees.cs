/*
 * Builds a commission report from fully paid invoices in a chosen period. It turns the date and
 * hour pickers into bounds, filters invoices by site, zone, client and salesperson, loads their
 * detail lines and joins them with products. Lines are grouped per product and invoice. The
 * commission rate comes from the product's discount brackets when the selected salesperson's own
 * rate is zero, and from one flat rate otherwise. The ids of the matching invoices are stored in
 * llfacturecloture, and the rows replace the bound collection sorted by net amount.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels;

public partial class produitcommissionViewModel : ViewModelBase
{
	/// <summary>
	/// Reads the filter properties of the view model and rebuilds detjournalproduit2s; any
	/// exception is shown to the user in a message box instead of propagating.
	/// </summary>
	public void afficher2()
	{
		try
		{
            // Hours contribute only their time of day; the date part of heuredebut and heurefin is
            // ignored.
            TimeSpan heured = new TimeSpan();
            if (heuredebut != null) heured = ((DateTime)heuredebut).TimeOfDay;
            TimeSpan heuref= new TimeSpan();
            if (heurefin != null) heuref = ((DateTime)heurefin).TimeOfDay;

            DateTime? datedepart = datedebut;
            if (datedebut != null)
            {
                datedepart = ((DateTime)datedebut).Date;
                // With an hour, the start becomes datedebut plus that time of day, e.g. a start
                // date at midnight and 08:30 gives 08:30 on that day; a null datedebut leaves the
                // start unbounded.
                if (heuredebut != null) datedepart = ((DateTime)datedebut).Add(heured);
            }
            DateTime? mydatefin = datefin;
            if (datefin != null)
            {
                // Without an hour the end bound is the last instant of the chosen day, and the
                // comparison below includes that instant.
                mydatefin = ((DateTime)datefin).Date.AddDays(1).AddTicks(-1);
                // With an hour, the end is datefin plus that time of day, e.g. 17:00, so invoices
                // later that day are left out.
                if (heurefin != null) mydatefin = ((DateTime)datefin).Add(heuref);
            }

            List<int> distsiteid = new List<int>();
            List<int> distzoneid = new List<int>();
            bool isclient = false;
            bool iscommercial = false;
            bool issite = false;
            bool iszone = false ;

            if (Selectedsites != null)
                distsiteid = Selectedsites.Cast<site>().Select(l1 => l1.siteid).ToList();
            if (Selectedzones != null)
                distzoneid = Selectedzones.Cast<clientcategorie2>().Select(l1 => l1.clientcategorie2id).ToList();

			// Selecting no site or every site means no site filter; only a partial selection
			// restricts invoices, e.g. 2 of 5 sites sets issite. The zone check works the same way
			// against Lookupzones.
			if (distsiteid.Count == 0 || distsiteid.Count == sites.Count) issite = false;
            else issite = true;
            if (distzoneid.Count == 0 || distzoneid.Count == Lookupzones.Count) iszone = false;
            else iszone = true;
            // The client and salesperson filters compare against Myclientid and Myemployeeid, and
            // they apply only when a client or employee is selected.
            if (Selectedclient==null) isclient = false;
            else isclient = true;
            if (Selectedemployee==null) iscommercial = false;
            else iscommercial = true;

            // All products are loaded into memory so the joins below run in LINQ to Objects.
            var list= mycontext.produits
                .AsNoTracking()
                .ToList();
                // An invoice qualifies only with a positive net total excluding tax, at most 0.01
                // left to pay, and state 2. Each null bound or unused filter makes its clause
                // true, so the database ignores it.
                var liscfacture= Model.cfacture.GetfactureInfo(mycontext.cfactures
				                    .AsNoTracking()
				                    .Where(x=>x.totalnetht>0 && x.netapayer<=0.01M && x.etatfactureid==2 
				                    && (datedepart==null || x.cfacturedate>=datedepart) 
				                    && (mydatefin==null || x.cfacturedate<=mydatefin) 
						                        && (issite == false || distsiteid.Contains(x.siteid))
				                    && (isclient == false || x.clientid == Myclientid)
				                    && (iscommercial == false || x.employeeid == Myemployeeid)
				                    && (iszone == false || distzoneid.Contains((int)x.client.clientcategorie2id))
						                        ))                  
				                    .ToList();
                List<long> disttfactiid = liscfacture.Select(x=>x.cfactureid).ToList();
                // The ids of the qualifying invoices are exposed through llfacturecloture, and
                // detail lines are fetched only for those invoices.
                llfacturecloture = disttfactiid;
                List<Model.detcfacture> mylistdet= mycontext.detcfactures
                .AsNoTracking().Where(x=>disttfactiid.Contains(x.cfactureid))
                .ToList();

            List<journalproduit> r1 = new List<journalproduit>();
            // A selected salesperson with a zero rate switches to per-product rates taken from
            // discount brackets; every other case, including no selection, uses one flat rate.
            if (Selectedemployee != null && Selectedemployee.tauxcommission == 0)
            {
                // Lines of the same product, discount and invoice are merged: quantities and
                // amounts are summed, and the first line's unit prices and labels are kept. Each
                // discount level therefore matches its own bracket.
                var listdet=(
		      from l1 in mylistdet
		      join l2 in list
		      on l1.produitid equals l2.produitid             
		      join l3 in liscfacture 
				      on l1.cfactureid equals l3.cfactureid 
		      
		      select new journalproduit
		       {					
                produitid = l1.produitid,            
						      produit = l2,
						      docnumero = l3.cfacturenumero,
						      description = l1.description,                  		            
						      docid = l3.cfactureid,
						
						      detid = l1.detcfactureid,					
						      clientid = l3.clientid,					
						      familleid = l2.familleid,
						      sousfamilleid = l2.sousfamilleid,
						      categoryid = l2.categoryid,
						      qte = l1.qte,
						      qtetrans = l1.qtetrans,
						      transfere = false,
						      totalht = l1.totalht,
						      ht = l1.ht,
						      ttc = l1.ttc,
						      remise = l1.remise,
						      totalhtnet = l1.totalhtnet,
						      totalttc = l1.totalttcnet,
						      tva = l1.vtva,
						      siteid=l1.siteid,
						      date = l3.cfacturedate,		              
		              totalttcnet = l1.totalttcnet,
		              typeid =3,
		              doclibelle = "Facture",
		              doctype = "Vente", 
		              tiers = l3.client.nom,
						      commercial = l3.employee != null ? l3.employee.name : ""
		          }
		      )
		      .ToList()
			.GroupBy(v=>new {v.produitid,v.remise,v.docid})
			.Select(x=>new journalproduit{
				produitid=x.Key.produitid,
				remise=x.Key.remise,
				produit=x.Select(j=>j.produit).FirstOrDefault(),
				ht=x.Select(j=>j.ht).FirstOrDefault(),
				qte=x.Sum(j=>j.qte),				
				totalttc=x.Sum(j=>j.totalttc),
				totalttcnet=x.Sum(j=>j.totalttcnet),
				totalhtnet=x.Sum(j=>j.totalhtnet),
				qtetrans=x.Sum(j=>j.qtetrans),
				totalht=x.Sum(j=>j.totalht),				
				ttc=x.Select(j=>j.ttc).FirstOrDefault(),
				tva=x.Select(j=>j.tva).FirstOrDefault(),  
				typeid=x.Select(j=>j.typeid).FirstOrDefault(),
                clientid=x.Select(j=>j.clientid).FirstOrDefault(),                               
                siteid=x.Select(j=>j.siteid).FirstOrDefault(),  
                familleid =x.Select(j=>j.familleid).FirstOrDefault(),
                sousfamilleid =x.Select(j=>j.sousfamilleid).FirstOrDefault(),
                categoryid =x.Select(j=>j.categoryid).FirstOrDefault(),                              
				docid=x.Key.docid,
				docnumero=x.Select(j=>j.docnumero).FirstOrDefault(),
				date=x.Select(j=>j.date).FirstOrDefault(),
				doclibelle=x.Select(j=>j.doclibelle).FirstOrDefault(),
				doctype=x.Select(j=>j.doctype).FirstOrDefault()                					
			}).ToList();
	        r1.AddRange(listdet);
            // baremes stays a query rather than a list, so each lookup in the loop runs its own
            // database query.
            var baremes=mycontext.detmodecommissions.AsNoTracking();
            foreach (var cc in r1)
            {		
				if (cc.produit.modecommissionid != null)
				{
					// The bracket is the first one for the product's mode whose remise1 to remise2
					// range contains the row's discount, with both ends inclusive.
					var tranche = baremes.Where(x => x.modecommissionid == cc.produit.modecommissionid && x.remise1 <= cc.remise && x.remise2 >= cc.remise).FirstOrDefault();
					if (tranche != null) {
						cc.tauxcommission = tranche.commission;
						// The commission is a percentage of the net amount: 500 net at a
						// commission of 3 gives 15. Rows whose product has no mode, or whose
						// discount matches no bracket, get no rate or value here.
						cc.valcommission = (cc.totalhtnet * cc.tauxcommission) / 100;
					}
				}
            }
            }
            else
            {
                decimal tauxcommission = 0;
                if (Selectedemployee != null)
                    tauxcommission = Selectedemployee.tauxcommission;
                else
                {
                    // Without a selected salesperson, the rate of the first employee returned with
                    // a positive rate is used, or 0 if there is none.
                    var emp = mycontext.employees.AsNoTracking().Where(x => x.tauxcommission > 0).FirstOrDefault();
                    if (emp != null) tauxcommission = emp.tauxcommission;
                }
                // Lines are merged per product and invoice only, so different discounts on one
                // product fall into one row. That row's discount is the weighted one, 1 minus net
                // over gross, times 100: 200 gross and 170 net give 15, and a zero gross total
                // gives 0. The value is the flat rate applied to the summed net, e.g. 2 on 170
                // gives 3.4.
                var listdet=(
		      from l1 in mylistdet
		      join l2 in list
		      on l1.produitid equals l2.produitid             
		      join l3 in liscfacture 
				      on l1.cfactureid equals l3.cfactureid 
		      
		      select new journalproduit
		       {					
                produitid = l1.produitid,            
						      produit = l2,
						      docnumero = l3.cfacturenumero,
						      description = l1.description,                  		            
						      docid = l3.cfactureid,
						
						      detid = l1.detcfactureid,					
						      clientid = l3.clientid,					
						      familleid = l2.familleid,
						      sousfamilleid = l2.sousfamilleid,
						      categoryid = l2.categoryid,
						      qte = l1.qte,
						      qtetrans = l1.qtetrans,
						      transfere = false,
						      totalht = l1.totalht,
						      ht = l1.ht,
						      ttc = l1.ttc,
						      remise = l1.remise,
						      totalhtnet = l1.totalhtnet,
						      totalttc = l1.totalttcnet,
						      tva = l1.vtva,
						      siteid=l1.siteid,
						      date = l3.cfacturedate,		              
		              totalttcnet = l1.totalttcnet,
		              typeid =3,
		              doclibelle = "Facture",
		              doctype = "Vente", 
		              tiers = l3.client.nom,
						      commercial = l3.employee != null ? l3.employee.name : "",
		              tauxcommission = tauxcommission,
		              valcommission = (l1.totalhtnet * tauxcommission) / 100
		          }
		      )
		      .ToList()
			.GroupBy(v=>new {v.produitid,v.docid})
			.Select(x=>new journalproduit{
				produitid=x.Key.produitid,
				remise=x.Sum(j=>j.totalht) > 0 ? (1 - x.Sum(j=>j.totalhtnet) / x.Sum(j=>j.totalht)) * 100 : 0,
				produit=x.Select(j=>j.produit).FirstOrDefault(),
				ht=x.Select(j=>j.ht).FirstOrDefault(),
				qte=x.Sum(j=>j.qte),				
				totalttc=x.Sum(j=>j.totalttc),
				totalttcnet=x.Sum(j=>j.totalttcnet),
				totalhtnet=x.Sum(j=>j.totalhtnet),
				qtetrans=x.Sum(j=>j.qtetrans),
				totalht=x.Sum(j=>j.totalht),				
				ttc=x.Select(j=>j.ttc).FirstOrDefault(),
				tva=x.Select(j=>j.tva).FirstOrDefault(),  
				typeid=x.Select(j=>j.typeid).FirstOrDefault(),
                clientid=x.Select(j=>j.clientid).FirstOrDefault(),                               
                siteid=x.Select(j=>j.siteid).FirstOrDefault(),  
                familleid =x.Select(j=>j.familleid).FirstOrDefault(),
                sousfamilleid =x.Select(j=>j.sousfamilleid).FirstOrDefault(),
                categoryid =x.Select(j=>j.categoryid).FirstOrDefault(),                              
				docid=x.Key.docid,
				docnumero=x.Select(j=>j.docnumero).FirstOrDefault(),
				date=x.Select(j=>j.date).FirstOrDefault(),
				doclibelle=x.Select(j=>j.doclibelle).FirstOrDefault(),
				doctype=x.Select(j=>j.doctype).FirstOrDefault(),
				tauxcommission=tauxcommission,
				valcommission=(x.Sum(j=>j.totalhtnet) * tauxcommission) / 100
			}).ToList();
	        r1.AddRange(listdet);
            }

            // The backing field is replaced rather than edited, so the change notification for
            // detjournalproduit2s is what refreshes the bindings; rows are sorted by net amount,
            // largest first.
            _detjournalproduit2s=new ObservableCollection<journalproduit>(r1.OrderByDescending(x=>x.totalhtnet));
            RaisePropertyChanged(nameof(detjournalproduit2s));
        }
		catch (Exception ex)
		{
            // Only the message text is shown, and the previous rows stay in place because the
            // collection is replaced only at the end.
            DXMessageBox.Show(ex.Message);
        }
    }
}
