// Stand-in for DevExpress Data (not served by any registry here): the row proxy that an asynchronous
// (server-mode) data source hands out instead of the row itself; OriginalRow is the row. The
// stand-in grids load rows directly, so they hand out the rows, not proxies.
namespace DevExpress.Data.Async.Helpers
{
    public class ReadonlyThreadSafeProxyForObjectFromAnotherThread
    {
        public ReadonlyThreadSafeProxyForObjectFromAnotherThread(object originalRow) { OriginalRow = originalRow; }

        public object OriginalRow { get; }
    }
}
