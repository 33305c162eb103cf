/*
 * Declares three independent enumerations, each numbered from zero, with no code tying them
 * together.
 */
namespace Galvalia
{
    public enum ExampleLanguage
    {
        Csharp = 0,
        VB = 1
    }

    public enum FieldTypes
    {
        String = 0,
        Int = 1,
        Decimal = 2,
        Date = 3,
        Bool = 4
    }

    public enum StrokeMode
    {
        Middle = 0,
        Inside = 1,
        Outside = 2
    }
}
