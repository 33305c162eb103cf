namespace Galvalia.ViewModels
{
    public static class GalvaliaEnumProperty
    {
        /// <summary>
        /// Sales document kinds, numbered as the sales screens' Mytypeid (0 quote, 1 order,
        /// 2 delivery note, 3 invoice, 4 ticket, 5 return, 6 credit note).
        /// </summary>
        public enum GetBusinessType
        {
            devis = 0,
            commande = 1,
            bl = 2,
            factureclient = 3,
            ticket = 4,
            br = 5,
            cavoir = 6
        }
    }
}
