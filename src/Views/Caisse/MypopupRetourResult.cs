/*
 * Declares four members numbered 0 to 3, so the default value is No.
 */
namespace Galvalia.Views.Caisse
{
    public enum MypopupRetourResult
    {
        No = 0,
        avoir = 1,
        retour_argent = 2,
        yes = 3
    }
}
