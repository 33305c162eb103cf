// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. Start: dotnet run --project stubs/UrlwebApi -- --db "<connection>" --port <port>
// (loopback only); then point the program at it with the defaultconfigs row UrlwebApi (README).
using System;

namespace UrlwebApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string db = null;
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--db") db = args[i + 1];
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            if (string.IsNullOrEmpty(db) || port <= 0)
            {
                Console.Error.WriteLine("usage: UrlwebApi --db \"Host=127.0.0.1;Port=5432;Database=...;Username=postgres\" --port 5080");
                return 2;
            }
            WebService.Build(db, port).Run();
            return 0;
        }
    }
}
