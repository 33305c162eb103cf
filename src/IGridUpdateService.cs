/*
 * Declares an interface of two parameterless void methods, BeginUpdate and EndUpdate.
 */
namespace Galvalia
{
    public interface IGridUpdateService
    {
        void BeginUpdate();
        void EndUpdate();
    }
}
