// Stand-in for the robot server that drives the PeldaFen head: it listens on this machine at port 8082 (the port
// CommunicationService connects to), accepts the program's connection, sends each line it reads (standard input,
// or the file given as the first argument) as a command line, and reads the program's acknowledgement byte for it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class RobotServer
{
    public const int Port = 8082;

    public static void Main(string[] args)
    {
        TextReader commands = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        var listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        Console.WriteLine("Robot server stand-in listening on 127.0.0.1:" + Port);
        using (TcpClient client = listener.AcceptTcpClient())
        {
            Console.WriteLine("Program connected");
            NetworkStream stream = client.GetStream();
            // A played file waits a moment, so that the program is listening before the first command.
            if (args.Length > 0) Thread.Sleep(1000);
            string line;
            while ((line = commands.ReadLine()) != null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
                stream.Write(bytes, 0, bytes.Length);
                int ack = stream.ReadByte();
                Console.WriteLine("sent " + line + (ack == 0 ? " (acknowledged)" : " (no acknowledgement)"));
                if (ack < 0) break;
            }
        }
        listener.Stop();
        Console.WriteLine("Robot server stand-in closed the connection");
    }
}
