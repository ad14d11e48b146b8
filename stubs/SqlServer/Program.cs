// Stand-in for SQL Server: listens on 127.0.0.1 at the port given and serves each connection on its own thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    class Program
    {
        static void Main(string[] args)
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            Listener.Start();
            Console.WriteLine("SqlServer stand-in listening on 127.0.0.1," + args[0]);
            while (true)
            {
                TcpClient Client = Listener.AcceptTcpClient();
                new Thread(new TdsSession(Client).Run) { IsBackground = true }.Start();
            }
        }
    }
}
