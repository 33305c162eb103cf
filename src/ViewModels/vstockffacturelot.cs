/*
 * Maps vstockffacturelot rows, which hold document lines with prices, discounts, stock quantities
 * and lot data, into Detailvente objects through a single query projection. GetInfo takes a query
 * and returns a new one, so the caller can keep filtering or paging it before it runs.
 */
namespace Galvalia.ViewModels;

using System;
using System.Linq;
using System.Data.Common;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Row shape read by the query passed to GetInfo; its properties are only read inside that
/// projection.
/// </summary>
public class vstockffacturelot
{
///<summmary>
///Fonction pour recupérer les informations  venant de Infos[Info] dans DataAccessLayer[DAL]
///</summmary>
public static IQueryable<Detailvente> GetInfo(IQueryable<vstockffacturelot> query){
// Select on an IQueryable only builds an expression, so nothing runs until the result is
// enumerated. remiseg is the overall discount in percent: totalht 200 and totalhtnet 150 give (1 -
// 0.75) * 100 = 25, and a totalht of zero or less gives 0 rather than dividing. docorigine takes
// the first non-empty of docorigine1, docorigine2 and docorigine3, prefixed "BL ", "BC " or "DEV
// ". An empty docorigine1 with docorigine2 "123" gives "BC 123", and all three empty give "".
// isnewrow is always false, and fournisseurlibelle goes to libelletiers.
return query.Select(x => new Detailvente{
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
qtetrans = x.qtetrans, 
totalht = x.totalht, 
totalhtnet = x.totalhtnet, 
remise = x.remise, 
remise2 = x.remise2, 
remise3 = x.remise3, 
remiseg = 
x.totalht > 0 ? (1-(x.totalhtnet / x.totalht))*100 : 0, totalttc = x.totalttc, 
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
docorigine3 = x.docorigine3, 
docorigine = 
 !string.IsNullOrEmpty(x.docorigine1)? string.Concat("BL ", x.docorigine1):  !string.IsNullOrEmpty(x.docorigine2)? string.Concat("BC ", x.docorigine2):  !string.IsNullOrEmpty(x.docorigine3)? string.Concat("DEV ", x.docorigine3): "", codesimilaire = x.codesimilaire, 
lot = x.lot, 
dlc = x.dlc, 
datedocument = x.datedocument, 
documentid = x.documentid, 
documentnumero = x.documentnumero, 
libelletiers = x.fournisseurlibelle, 
qtenet = x.qtenet});
}
#pragma warning disable 1591
public long id { get; set; }
public long documentid { get; set; }
public DateTime datedocument { get; set; }
public DateTime datesaisie { get; set; }
public long produitid { get; set; }
public string libelle { get; set; }
public string code { get; set; }
public string reference { get; set; }
public string barcode { get; set; }
public string description { get; set; }
public decimal prixht { get; set; }
public decimal prixttc { get; set; }
public decimal qte { get; set; }
public decimal qtetrans { get; set; }
public decimal qtestock { get; set; }
public decimal totalht { get; set; }
public decimal totalhtnet { get; set; }
public decimal remise { get; set; }
public decimal remise2 { get; set; }
public decimal remise3 { get; set; }
/// <summary>
/// GetInfo does not copy this value; it recomputes remiseg from totalht and totalhtnet.
/// </summary>
public decimal remiseg { get; set; }
public decimal totalttc { get; set; }
public decimal totalttcnet { get; set; }
public decimal dc { get; set; }
public decimal fodec { get; set; }
public decimal tva { get; set; }
public int ordre { get; set; }
public Nullable<long> produit2id { get; set; }
public int prodid { get; set; }
public bool isnewrow { get; set; }
public decimal prixttcnet { get; set; }
public decimal htachat { get; set; }
public decimal ttcachat { get; set; }
/// <summary>
/// GetInfo does not copy this value either; it builds docorigine from the three numbered fields
/// below.
/// </summary>
public string docorigine { get; set; }
public string docorigine1 { get; set; }
public string docorigine2 { get; set; }
public string docorigine3 { get; set; }
public string taillelibelle { get; set; }
public string couleurlibelle { get; set; }
public int codesimilaire { get; set; }
public string lot { get; set; }
/// <summary>
/// This is nullable, so a line may have no dlc, and GetInfo passes it through unchanged.
/// </summary>
public Nullable<System.DateTime> dlc { get; set; }
public decimal qtenet { get; set; }
public long documentnumero { get; set; }
public Nullable<long> detfblid { get; set; }
public string fournisseurlibelle { get; set; }
#pragma warning restore 1591
}
