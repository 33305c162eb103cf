namespace Galvalia.ViewModels
{
    /// <summary>
    /// Kind (typeid) of a customer payment: 0 is a payment on the client's invoices, the kind
    /// whose documentavid points at a return slip or credit note it uses (as the supplier side
    /// tests typeid 0 for credit notes).
    /// </summary>
    public enum mytyperegl
    {
        client = 0
    }
}
