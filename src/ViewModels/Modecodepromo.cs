/*
 * Declares a two-member enumeration where inclus is 0 and exclus is 1.
 */
namespace Galvalia.ViewModels
{
    public enum Modecodepromo
    {
        inclus = 0,
        exclus = 1
    }
}
