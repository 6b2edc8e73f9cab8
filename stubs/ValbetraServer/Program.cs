// Stand-in for the Valbetra server (the app's Global.server): `dotnet run --project stubs/ValbetraServer -- --urls
// http://127.0.0.1:5080` serves it until stopped (Ctrl+C). Herd and animal alerts are the real server's analytics:
// here the detail records it holds are returned.
using System;

namespace ValbetraServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                {
                    url = args[i + 1];
                }
                else if (args[i].StartsWith("--urls="))
                {
                    url = args[i].Substring("--urls=".Length);
                }
            }
            using (ValbetraHost host = ValbetraHost.Start(url))
            {
                Console.WriteLine("Valbetra server stand-in listening on " + host.Url);
                host.WaitForShutdown();
            }
        }
    }
}
