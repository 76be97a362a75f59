/*
 * Tests the game rules on Player and Island: attack outcomes and loot, ether creation, bets, the
 * static player registry with its JSON round trip, worker role changes and the client's password
 * hash. Each test starts from an emptied registry and builds its players through NewPlayer, so the
 * players it registers never carry over from earlier tests.
 */
using Xunit;

// Player's registry is static: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so loading an empty JSON object here clears the
    /// static registry before every test; the registry test shows findPlayer then returns null.
    /// </summary>
    public RulesTests()
    {
        Player.FromJson("{}");
    }

    /// <summary>
    /// Registers a player whose password hash is "1" and sets the army on its first island.
    /// </summary>
    static Player NewPlayer(string user, int army)
    {
        Player p = new Player(user, "1", out bool ok);
        p.islands[0].army = army;
        return p;
    }

    [Fact]
    public void AttackIsWonWithLootOrLostWithLosses()
    {
        Player attacker = NewPlayer("a", 5), target = NewPlayer("t", 3);
        attacker.wood = 990;
        target.wood = 100;
        target.stone = 50;
        target.islands[0].food = 100;
        // The target loses 30% of each resource (100 to 70, 50 to 35, 100 to 70), while the
        // attacker's wood stops at 1000 rather than reaching 1020.
        attacker.AttackCommand("t", 0, 0);
        Assert.Equal(1000, attacker.wood);
        Assert.Equal(15, attacker.stone);
        Assert.Equal(30, attacker.islands[0].food);
        Assert.Equal(new[] { 70, 35, 70 }, new[] { target.wood, target.stone, target.islands[0].food });
        Assert.True(target.islands[0].underAttack);

        // With an army of 7 against 8 the attack is lost: the attacker drops to 5 soldiers and
        // takes no loot.
        target.islands[0].army = 8;
        attacker.islands[0].army = 7;
        attacker.AttackCommand("t", 0, 0);
        Assert.Equal(5, attacker.islands[0].army);
        Assert.Equal(70, target.wood);
    }

    [Fact]
    public void EtherIsCreatedOnlyWhenWoodAndStoneStayAboveZero()
    {
        Player p = NewPlayer("p", 0);
        p.wood = p.stone = 20;
        // Each ether costs 10 wood and 10 stone; 20 minus 20 leaves zero, so nothing is made,
        // while 21 leaves 1 of each and ether rises from 1000 to 1002.
        p.CreateEtherCommand(2);
        Assert.Equal(new[] { 20, 20, 1000 }, new[] { p.wood, p.stone, p.ether });
        p.wood = p.stone = 21;
        p.CreateEtherCommand(2);
        Assert.Equal(new[] { 1, 1, 1002 }, new[] { p.wood, p.stone, p.ether });
    }

    [Fact]
    public void BetsTakeEtherDownToZero()
    {
        Player p = NewPlayer("p", 0);
        // From the starting 1000 ether, the negative bet leaves ether unchanged and the bet of 300
        // leaves 700.
        p.ChangeBetCommand(-5);
        p.ChangeBetCommand(300);
        Assert.Equal(700, p.ether);
        // A bet larger than the balance of 700 takes ether down to 0.
        p.ChangeBetCommand(701);
        Assert.Equal(0, p.ether);
    }

    [Fact]
    public void RegistryChecksLoginsRefusesTakenNamesAndRoundTripsThroughJson()
    {
        NewPlayer("ana", 3).islands.Add(new Island());
        new Player("ana", "2", out bool ok);
        Assert.False(ok);
        // Registering a name that is already taken keeps the first account, so only hash "1" logs
        // in as ana.
        Player.registerPlayerFromJSON("{\"username\":\"ana\",\"passwordHash\":\"9\",\"islands\":[]}");
        Player.registerPlayerFromJSON("{\"username\":\"rui\",\"passwordHash\":\"9\",\"islands\":[{\"army\":4}]}");
        Assert.True(Player.ValidateLogin("ana", "1"));
        Assert.False(Player.ValidateLogin("ana", "9"));
        Assert.False(Player.ValidateLogin("eva", "1"));

        string json = Player.ToJson();
        Player.FromJson("{}");
        Assert.Null(Player.findPlayer("ana"));
        Player.FromJson(json);
        Assert.Equal(2, Player.findPlayer("ana").islands.Count);
        Assert.Equal(3, Player.findPlayer("ana").islands[0].army);
        Assert.Equal(4, Player.findPlayer("rui").islands[0].army);
        Assert.DoesNotContain(" ", json);
    }

    [Fact]
    public void RolesChangeOnlyWithEnoughPeopleAndKnownNames()
    {
        Island island = new Island();
        island.ChangeRole("WORKER_WOOD", "SOLDIER", 4);
        island.ChangeRole("NOT_DEFINED", "WORKER_STONE", 3);
        // A new island starts with 10 wood workers, 20 stone workers and 10 unassigned, shown by
        // moving 4 to soldiers and 3 to stone workers.
        Assert.Equal(new[] { 6, 4, 23, 7 }, new[] { island.woodWorker, island.army, island.stoneWorker, island.population });
        // Taking 31 of 30 food workers, an unknown role name, and 8 of 7 unassigned are each
        // refused, so the counts stay as they were.
        island.ChangeRole("WORKER_FOOD", "SOLDIER", 31);
        island.ChangeRole("WORKER_FOOD", "KING", 1);
        island.ChangeRole("NOT_DEFINED", "WORKER_FOOD", 8);
        Assert.Equal(new[] { 30, 4, 7 }, new[] { island.foodWorker, island.army, island.population });
    }

    [Fact]
    public void PasswordHashIsTheSameInEveryRun()
    {
        // Fixed expected strings check that the hash gives the same result every time the program
        // runs.
        Assert.Equal("96354", ClientJogo.PasswordHash("abc"));
        Assert.Equal("0", ClientJogo.PasswordHash(""));
    }
}
