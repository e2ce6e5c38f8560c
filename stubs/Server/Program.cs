// Stand-in for the app's API server: runs it on its own until killed.
// dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
namespace Ralrazo.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string urls = "http://127.0.0.1:5080";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls")
                {
                    urls = args[i + 1];
                }
            }

            using (ApiServer server = ApiServer.Start(urls))
            {
                System.Console.WriteLine("Server listening on " + server.BaseUrl);
                server.WaitForShutdown();
            }
        }
    }
}
