/*
 * Data holder for one record: scalar ids, labels and prices, plus dtdipos, a collection of
 * dispatchingdata entries.
 */
using System.Collections.ObjectModel;

namespace Galvalia.Views;

public class dispatchingprod
{

	public long produitid { get; set; }
	public int ordree { get; set; }
	public string fournisseurlibelle { get; set; }
	public string famillelibelle { get; set; }
	public string sousfamillelibelle { get; set; }
	public string categorylibelle { get; set; }
	public string category4libelle { get; set; }
	public string produitlibelle { get; set; }
	public string reference { get; set; }
	public string code { get; set; }
	public decimal prixttc { get; set; }
	public decimal remise { get; set; }
	public decimal prixttcnet { get; set; }

	/// <summary>
	/// Not initialized here, so it stays null until a caller assigns a collection; as an
	/// ObservableCollection it raises change notifications when items are added or removed.
	/// </summary>
	public ObservableCollection<dispatchingdata> dtdipos { get; set; }
}
