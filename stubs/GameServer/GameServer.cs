// Plain stand-in for the game's server, not the real one: on 127.0.0.1:9090 it acknowledges each
// line a client sends, keeps the saved game state in memory, relays registrations to the other
// clients and each player's block of commands to every client. On 127.0.0.1:8080 it holds open the
// connections of NetworkManager's client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public class GameServer
{
    // the words of a relayed "COMMAND <user> <kind> ..." line that ClientJogo reads as numbers
    static readonly Dictionary<string, int[]> numbers = new Dictionary<string, int[]>
    {
        { "ATTACK", new[] { 4, 6 } }, { "CHANGE", new[] { 4, 8 } }, { "EXPLORE", new[] { 4 } },
        { "CREATE", new[] { 4 } }, { "BET", new[] { 3 } },
    };

    class Client
    {
        public TcpClient connection;
        public StreamWriter writer;
        public string user;
        public readonly List<string> commands = new List<string>();

        public void Send(string line)
        {
            lock (this)
            {
                try { writer.Write(line + "\n"); writer.Flush(); }
                catch (Exception) { connection.Close(); }
            }
        }
    }

    readonly List<Client> clients = new List<Client>();
    readonly List<TcpListener> listeners = new List<TcpListener>();

    /// <summary>The game state that the last GAMESTATE line sent; null until one comes.</summary>
    public string savedGameState;

    public static void Main()
    {
        new GameServer().Start(9090, 8080);
        Console.WriteLine("Game server stand-in on 127.0.0.1:9090 (and 8080). Ctrl+C stops it.");
        Task.Delay(-1).Wait();
    }

    public void Start(int gamePort, int networkPort)
    {
        TcpListener game = Listen(gamePort), network = Listen(networkPort);
        Task.Run(async () => { while (true) Serve(await game.AcceptTcpClientAsync()); });
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient held = await network.AcceptTcpClientAsync();
                _ = held.GetStream().CopyToAsync(Stream.Null);
            }
        });
    }

    public void Stop()
    {
        listeners.ForEach(l => l.Stop());
        lock (clients) clients.ForEach(c => c.connection.Close());
    }

    TcpListener Listen(int port)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        listeners.Add(listener);
        return listener;
    }

    void Serve(TcpClient connection)
    {
        Client client = new Client { connection = connection, writer = new StreamWriter(connection.GetStream()) };
        lock (clients) clients.Add(client);
        Task.Run(async () =>
        {
            try
            {
                StreamReader reader = new StreamReader(connection.GetStream());
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    Console.WriteLine((client.user ?? "?") + ": " + line);
                    Handle(client, line);
                }
            }
            catch (IOException) { }
            lock (clients) clients.Remove(client);
            connection.Close();
        });
    }

    void Handle(Client client, string line)
    {
        string[] words = line.Split(' ');
        string rest = line.Substring(words[0].Length).TrimStart();
        switch (words[0])
        {
            case "SAVED" when rest == "GAMESTATE":
                client.Send(savedGameState == null ? "NOT FOUND" : "GAMESTATE " + savedGameState);
                return;
            case "GAMESTATE":
                savedGameState = rest;
                client.Send("OK");
                return;
            case "LOGIN" when words.Length == 3:
                client.user = words[1];
                client.Send("OK");
                return;
            case "REGISTER":
                client.Send("OK");
                foreach (Client other in Others(client)) other.Send(line);
                return;
            case "COMMAND":
            case "BET":
                string relayed = "COMMAND " + client.user + " " + (words[0] == "BET" ? line : rest);
                if (!Valid(relayed.Split(' '))) break;
                client.Send("OK");
                client.commands.Add(relayed);
                if (words[0] == "COMMAND") return;
                foreach (Client each in Others(null))
                {
                    lock (each)
                    {
                        client.commands.ForEach(each.Send);
                        each.Send("END BLOCK");
                    }
                }
                client.commands.Clear();
                return;
            case "OK":
                return;
        }
        client.Send("ERROR " + words[0]);
    }

    static bool Valid(string[] words)
    {
        if (!numbers.TryGetValue(words[2], out int[] indexes)) return words[2] != "";
        if (words[2] == "CREATE" && (words.Length < 4 || words[3] != "ETHER")) return true;
        return indexes.All(i => i < words.Length && int.TryParse(words[i], out _));
    }

    List<Client> Others(Client client)
    {
        lock (clients) return clients.Where(c => c != client).ToList();
    }
}
