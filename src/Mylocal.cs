/*
 * Declares an empty internal class with no members.
 */
namespace Galvalia
{
    internal class Mylocal
    {
    }
}
