/*
 * Same property set as dispatchingdata but without ordreesite; it is a pure data holder with no
 * behaviour, and the two types share no base, so nothing here turns one into the other.
 */
using System;
using System.ComponentModel;

namespace Galvalia.Views;

public class dispatchingdata2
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
	/// As a non-nullable DateTime, an unset date reads as DateTime.MinValue, not null.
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
	/// This attribute does not initialize sitedispid; a new instance holds 0 only from the int
	/// default, so any other starting value needs an explicit assignment.
	/// </summary>
	[DefaultValue(0)]
	public int sitedispid { get; set; }
	public decimal prixventettc { get; set; }
}
