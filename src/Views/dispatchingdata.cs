/*
 * Plain data holder made only of public auto-properties with no logic: two long ids, many string
 * labels, several int ids, a DateTime, six decimal quantities and a decimal price; dispatchingprod
 * keeps a collection of these in dtdipos.
 */
using System;
using System.ComponentModel;

namespace Galvalia.Views;

public class dispatchingdata
{
	public long produitid { get; set; }
	public long produit2id { get; set; }
	public int ordree { get; set; }
	public string fournisseurlibelle { get; set; }
	public string famillelibelle { get; set; }
	public string sousfamillelibelle { get; set; }
	public string categorylibelle { get; set; }
	public string category4libelle { get; set; }
	public string produitlibelle { get; set; }
	public string reference { get; set; }
	public string code { get; set; }
	public string taillelibelle { get; set; }
	public string couleurlibelle { get; set; }
	public string sitelibelle { get; set; }
	public int tailleid { get; set; }
	public int couleurid { get; set; }
	public string barcode2 { get; set; }
	/// <summary>
	/// This is a non-nullable DateTime, so an unset value is DateTime.MinValue rather than null.
	/// </summary>
	public DateTime date { get; set; }
	public decimal qtedispo { get; set; }
	public decimal qtestockexp { get; set; }
	public decimal qtestockdest { get; set; }
	public decimal qtetrans { get; set; }
	public decimal qteentree { get; set; }
	public decimal qtesortie { get; set; }
	public int siteexpid { get; set; }
	public string siteexplibelle { get; set; }
	public int sitedestid { get; set; }
	public string sitedestlibelle { get; set; }
	/// <summary>
	/// DefaultValue is only metadata for tools such as designers or serializers and never assigns
	/// the property; sitedispid is 0 on a new instance because that is the int default.
	/// </summary>
	[DefaultValue(0)]
	public int sitedispid { get; set; }
	public decimal prixventettc { get; set; }
	public int ordreesite { get; set; }
}
