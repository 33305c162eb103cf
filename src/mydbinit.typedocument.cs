namespace Galvalia;

public static partial class mydbinit
{
	/// <summary>
	/// Purchase document kinds as detailffactureViewModel numbers them in Mytypeid
	/// (15 delivery note lines detfbl, 16 invoice lines detffacture).
	/// </summary>
	public enum typedocument
	{
		bl = 15,
		facture = 16
	}

	/// <summary>
	/// typeid of a product journal line read from a sales delivery note (the sales screens' own
	/// numbering: 2 delivery note, 3 invoice).
	/// </summary>
	public const int djournalprodvente = 2;
}
