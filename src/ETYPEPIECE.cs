namespace Galvalia
{
    /// <summary>
    /// Customer payment types (creglement.typeid) and the document types of their allocation
    /// lines (creglementdet.typeid), numbered as the payment window saves them: a payment of type
    /// 0, 1, 2, 3 or 77 writes its lines under its own type, credit notes under 5 and returns
    /// under 6; rebates 99 and 98 are settled against credit notes and returns.
    /// </summary>
    public enum ETYPEPIECE
    {
        RELEVEGLOBALCLIENT = 0,
        FACTURECLIENT = 0,
        RELEVETICKETCLIENT = 1,
        RELEVEBLCLIENT = 2,
        RELEVECOMMANDECLIENT = 3,
        AVOIRCLIENT = 5,
        AVOIRBONCLIENT = 6,
        RELEVEFACTURECLIENT = 77,
        AVOIRBONREGLEMENTCLIENT = 98,
        AVOIRREGLEMENTCLIENT = 99
    }

    /// <summary>
    /// Invoice type of the company settings (mydbinit.typefactureid): 0, the default when none
    /// is set, is the plain invoice.
    /// </summary>
    public enum ETYPEFACTURE
    {
        FACT = 0
    }
}
