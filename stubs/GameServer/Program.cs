// Stands in for the game server's process: serves the loopback port given as the argument until killed.
namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Server server = new Server();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            System.Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + server.Port + "/");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
