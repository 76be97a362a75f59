/*
 * Drives the game end to end in one process: each test's constructor starts a GameServer on ports
 * 9090 and 8080 and brings a reset Engine to scene 1, then the test feeds Program.Apply lines and
 * runs Engine.Frame on its own thread while sockets work on pool threads. Console output of both
 * sides goes to one static buffer, and each test reads only its own part of it. Dispose stops the
 * server and resets the Engine; with fixed ports and static state, the tests depend on running one
 * at a time, as xUnit runs the tests of one class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The jobs as a user runs them: the stand-in server, the scenes as the example builds them, and
// the example's input lines, one frame after each.
public class GameTests : IDisposable
{
    /// <summary>
    /// All console output of the process, the client's and the server's, lands in this buffer; the
    /// synchronized wrapper keeps writes from several threads apart.
    /// </summary>
    static readonly StringWriter output = new StringWriter();
    static readonly TextWriter log = TextWriter.Synchronized(output);
    /// <summary>
    /// Length of the buffer when this test began; Log returns only what was written after it, so
    /// text left by earlier tests cannot satisfy a check.
    /// </summary>
    readonly int logStart;
    GameServer server = new GameServer();

    static GameTests()
    {
        // client and server share this process: their blocking reads must not starve the pool
        ThreadPool.SetMinThreads(32, 32);
        Console.SetOut(log);
        Program.BuildScenes();
    }

    public GameTests()
    {
        logStart = Log().Length;
        server.Start(9090, 8080);
        StartClient();
    }

    public void Dispose()
    {
        server.Stop();
        Engine.Reset();
    }

    string Log()
    {
        lock (log) return output.ToString().Substring(logStart);
    }

    static void StartClient()
    {
        // Reset drops every object, kept ones too, and pending messages, so each client starts
        // from scratch; the wait ends only when scene 1 is built, the only scene whose builder
        // makes a "username" object.
        Engine.Reset();
        Player.FromJson("{}");
        SceneManager.LoadScene(0);
        Until(() => Shown("username"));
    }

    static bool Shown(string name) { return Engine.ActiveObjects.Any(o => o.name == name); }

    static T Find<T>(string name) where T : Component
    {
        return Engine.ActiveObjects.First(o => o.name == name).GetComponent<T>();
    }

    static void Until(Func<bool> done)
    {
        // done is checked before each frame, so a condition already true runs no frame; the 5 ms
        // sleep leaves time to the socket threads, and ten seconds without success fails the test.
        for (Stopwatch clock = Stopwatch.StartNew(); !done(); Thread.Sleep(5))
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
            Engine.Frame();
        }
    }

    static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Apply(line);
            // One frame after each line lets the scripts react before the next line; unlike Main,
            // an exception from Apply fails the test.
            Engine.Frame();
        }
    }

    static void Enter(string user, string password, string button)
    {
        Do("type username " + user, "type password " + password, "click GameManager." + button);
    }

    [Fact]
    public void TurnIsRelayedAppliedAndSavedAndLaterRunsLogIn()
    {
        Do("click GameManager.ChangeScene");
        Assert.False(Shown("IslandController"));
        Enter("bob", "pw", "Register");
        Player bob = Player.findPlayer("bob");
        Assert.Equal(1000, bob.ether);
        Assert.Single(bob.islands);
        // The trailing space makes the third part empty, so betValueField is left holding an empty
        // text.
        Do("click GameManager.ChangeScene", "click IslandController.ButtonAddWoodWorker", "type betValueField ", "click IslandController.ButtonSendBet");
        Until(() => server.savedGameState != null);
        Assert.Equal(11, bob.islands[0].woodWorker);
        Assert.Contains("\"woodWorker\":11", server.savedGameState);
        // 25 more islands, 26 in all, push the saved state past the 4096 characters checked below.
        bob.islands.AddRange(Enumerable.Range(0, 25).Select(i => new Island()));
        Do("click GameManager.SaveGameState2");
        Assert.True(server.savedGameState.Length > 4096);

        StartClient();
        Assert.Equal(11, Player.findPlayer("bob").islands[0].woodWorker);
        Assert.Equal(26, Player.findPlayer("bob").islands.Count);
        Enter("bob", "wrong", "Login");
        Enter("bob", "other", "Register");
        Assert.False(GameManager.singleton.ValidatedLogin);
        Enter("bob", "pw", "Login");
        Assert.True(GameManager.singleton.ValidatedLogin);
    }

    [Fact]
    public void OtherPlayersRegistrationsAndBlocksAreAppliedAndErrorsLogged()
    {
        Enter("alice", "pw", "Register");
        Do("click GameManager.ChangeScene");
        using TcpClient other = new TcpClient("127.0.0.1", 9090);
        // A raw socket plays a second player, carol, on the server's line protocol; the server
        // relays her REGISTER to the other clients, and her BET makes it send both stored commands
        // and END BLOCK to every client. "COMMAND carol ATTACK alice 0 FROM 0" passes the server's
        // check because words 4 and 6 are both "0".
        StreamWriter send = new StreamWriter(other.GetStream()) { AutoFlush = true, NewLine = "\n" };
        send.WriteLine("REGISTER {\"username\":\"carol\",\"passwordHash\":\"1\",\"islands\":[{\"army\":5}]}");
        send.WriteLine("LOGIN carol 1");
        send.WriteLine("COMMAND ATTACK alice 0 FROM 0");
        send.WriteLine("BET 0");
        Until(() => Log().Contains("ACK recebido com sucesso SendMessage2"));
        Assert.True(Player.findPlayer("alice").islands[0].underAttack);
        Assert.Contains("carol", Find<Dropdown>("menu").options.Select(o => o.text));

        Do("click IslandController.AttackIsland");
        Until(() => Log().Contains("OCORREU UM ERRO DE CÓDIGO: ATTACK"));
        Assert.True(ClientJogo.singleton.connected);
    }

    [Fact]
    public void LineOfUnknownKindFromServerIsSkipped()
    {
        // The server is replaced by a listener that serves one connection and stops listening: it
        // skips the first line, answers "NOT FOUND" and then the unknown "HELLO", and acknowledges
        // every later line with OK.
        server.Stop();
        TcpListener fake = new TcpListener(IPAddress.Loopback, 9090);
        fake.Start();
        Task.Run(() =>
        {
            using TcpClient client = fake.AcceptTcpClient();
            fake.Stop();
            StreamReader read = new StreamReader(client.GetStream());
            StreamWriter send = new StreamWriter(client.GetStream()) { AutoFlush = true };
            read.ReadLine();
            send.Write("NOT FOUND\nHELLO\n");
            while (read.ReadLine() != null) send.Write("OK\n");
        });
        Until(() => Log().Contains("inválida: HELLO"));
        Enter("fay", "pw", "Register");
        Assert.DoesNotContain("Timed out", Log());
        Assert.True(ClientJogo.singleton.connected);
    }

    [Fact]
    public void IslandScreenShowsGrowsSwitchesListsAndSaves()
    {
        Enter("dan", "pw", "Register");
        Player dan = Player.findPlayer("dan");
        dan.islands[0].maxWood = 950;
        dan.islands[0].foodWorker = 1000;
        Do("click GameManager.ChangeScene");
        Until(() => dan.islands[0].food > 0);
        Engine.Frame();
        Assert.NotEqual("0", Find<Text>("FoodText").text);
        Assert.Equal("950", Find<Text>("WoodText").text);
        Assert.Equal("1000", Find<Text>("EtherText").text);
        Assert.True(Shown("forest5Prefab(Clone)"));

        Do("click IslandController.ButtonAddNewIsland", "click IslandController.ButtonAddArmy", "click ResourcesUI.AddCommand hello");
        Assert.Contains("TO SOLDIER IN 0", Find<Text>("textCommands").text);
        Assert.Contains("hello", Engine.labels);
        Do("click IslandController.ButtonSendBet");
        Until(() => dan.islands.Count == 2 && server.savedGameState != null);
        IslandController controller = Find<IslandController>("IslandController");
        Do("click IslandController.ButtonSwitchIslandRight");
        Assert.Same(dan.islands[1], controller.actualIsland);
        Do("click IslandController.ButtonSwitchIslandRight", "click IslandController.ButtonSwitchIslandLeft");
        Assert.Same(dan.islands[1], controller.actualIsland);

        dan.ether = 7;
        Do("click IslandController.SaveGameState");
        Until(() => server.savedGameState.Contains("\"ether\":7"));
        dan.ether = 8;
        Do("click GameManager.SaveGameState2");
        Assert.Contains("\"ether\":8", server.savedGameState);
        Assert.True(ClientJogo.singleton.connected);
    }

    [Fact]
    public void StartupClientConnectsAndDebugKeysSend()
    {
        Until(() => Log().Contains("Connected to server"));
        Assert.Contains("Press S for server", Engine.labels);
        Do("key B", "key C", "key S");
        Engine.Frame();
        // Counts every "Connected to server" in this test's log, the one awaited at the start
        // included; Split gives one part more than there are matches.
        Assert.Equal(3, Log().Split("Connected to server").Length - 1);
        Assert.Contains("Tecla S pressionada", Log());

        Do("key F");
        // The server prints "?" for a connection that has not logged in, so these lines came from
        // connections without a LOGIN.
        Assert.Contains("?: COMMAND ATTACK {\"serverAddress\":\"127.0.0.1\"} FROM 1 WITH 1000", Log());
        Assert.Contains("?: COMMAND ATTACK {\"isAtStartup\":true,\"serverAddress\":\"127.0.0.1\"} FROM 1 WITH 1000", Log());
        Enter("eve", "pw", "Register");
        Assert.True(ClientJogo.singleton.connected);
    }

    [Fact]
    public void LostServerSendsClientBackToSceneZeroUntilItReturns()
    {
        // Stopping the server closes the client's connection; the test expects the client to leave
        // scene 1 and, one frame later, a new ClientJogo.singleton.
        server.Stop();
        Until(() => !Shown("username"));
        ClientJogo first = ClientJogo.singleton;
        Engine.Frame();
        Assert.NotSame(first, ClientJogo.singleton);
        // A stopped GameServer keeps its listeners stopped, so a new one is made; assigning the
        // field lets Dispose stop it.
        server = new GameServer();
        server.Start(9090, 8080);
        Until(() => Shown("username"));
    }
}
