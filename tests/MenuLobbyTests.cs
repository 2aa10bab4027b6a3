/*
 * Jobs 1-14: boot, menu, approval, lobby, through the example's scenes and the game's classes.
 */
using System.Linq;
using System.Text;
using TMPro;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>
/// Each test here boots the example's scenes afresh through Play, and the GameTest base fails any
/// test whose run logged an error that no command printed.
/// </summary>
public class MenuTests : GameTest
{
    [Fact]
    public void BootLoadsTheMenuAndRemovesStartup()
    {
        // Boot(false) stops before the first frame, so the Startup object still exists when it is
        // looked up.
        Boot(false);
        GameObject boot = Find("Startup");
        Object.DontDestroyOnLoad(boot); // kept past the menu's load, to see Startup remove itself
        Engine.Run(0.1f);
        Assert.Equal("MainMenu", Scene);
        // Because the object was kept alive, a missing component here means Startup removed its
        // own component rather than being unloaded along with its scene.
        Assert.Null(boot.GetComponent<Startup>());
    }

    [Fact]
    public void NameIsThePayloadAndComesBackAfterAReload()
    {
        Boot();
        // The typed name becomes the ASCII connection payload, the same bytes that approval reads
        // on the server.
        Do("type NameInput Alice");
        Assert.Equal("Alice", Encoding.ASCII.GetString(Net.NetworkConfig.ConnectionData));
        // Reloading the menu builds a fresh input field, so the text checked below must come from
        // stored state and not from the old field.
        UnityEngine.SceneManagement.SceneManager.LoadNow("MainMenu");
        Engine.Run(0.1f);
        Assert.Equal("Alice", Find("NameInput").GetComponent<TMP_InputField>().text);
        // The command ends right after the space, so the typed name is empty and the payload drops
        // to zero bytes.
        Do("type NameInput ");
        Assert.Empty(Net.NetworkConfig.ConnectionData);
    }

    [Fact]
    public void JoinCodeIsFormattedAndSubmittedAsAnAddress()
    {
        Boot();
        // The wait lets the field reformat its text: the six hex characters ab12cd become the
        // three upper-case pairs AB-12-CD.
        Do("type JoinCodeInput ab12cd", "wait 0.1");
        Assert.Equal("AB-12-CD", Find("JoinCodeInput").GetComponent<TMP_InputField>().text);
        // Three bytes are too few for an address, so Join starts no network session.
        Do("click Join");
        Assert.False(Net.IsListening); // short codes are ignored
        Do("remote 127.0.0.1", "type NameInput Carol", "type JoinCodeInput 7f000001", "wait 0.1", "click Join", "wait 0.1");
        Assert.Equal("127.0.0.1", Net.GetComponent<UnityTransport>().ConnectionData.Address);
        Assert.True(Net.IsClient && !Net.IsServer);
        Assert.Equal("7F-00-00-01", JoinCode.Joined);
        Assert.Equal("Lobby", Scene);
        Assert.Equal("7F-00-00-01", Object.FindObjectOfType<JoinCode>().GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void ClientWithNoHostReturnsToTheMenuWithTheReason()
    {
        Boot();
        Do("type JoinCodeInput 0a000001", "wait 0.1", "click Join", "wait 0.1");
        Assert.Equal("MainMenu", Scene);
        Assert.Contains("10.0.0.1", Find("ErrorText").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void HostingNeedsANameThenLoadsTheLobby()
    {
        Boot();
        // Without a name, Host only flags the name field by dropping its red channel below 0.5,
        // and no server starts listening.
        Do("click Host");
        Assert.True(Find("NameInput").GetComponent<Image>().color.r < 0.5f); // flagged, fading back
        Assert.False(Net.IsListening);
        Do("type NameInput Alice", "click Host", "wait 0.1");
        Assert.True(Net.IsHost);
        Assert.Equal("Lobby", Scene);
        // The host is client 0, so its name is stored under key 0.
        Assert.Equal("Alice", PlayerName.Names[0]);
    }

    [Fact]
    public void DedicatedServerShowsTheServerSettings()
    {
        Boot();
        Do("click Server", "wait 0.1");
        Assert.True(Net.IsServer && !Net.IsClient);
        Assert.True(Find("ServerSettings").activeSelf);
        // The pattern requires four pairs of upper-case hex digits joined by dashes, the same
        // shape as AB-12-CD above.
        Assert.Matches("^[0-9A-F]{2}(-[0-9A-F]{2}){3}$", Object.FindObjectOfType<JoinCode>().GetComponent<TMP_Text>().text);
        Do("join Bob", "join Cid", "click StartRound", "wait 0.5"); // it draws its lobby, and its round runs with no game error
        Assert.Equal("Arena", Scene);
        // Pressing and releasing the menu key and then clicking LeaveRound takes the server from
        // the arena back to the main menu.
        Do("press menu", "release menu", "click LeaveRound", "wait 0.1");
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void ApprovalRefusesNoNameSameNameAndASeventhClient()
    {
        // Alice hosts as client 0 and Bob joins as client 1, so two players are connected before
        // any refusal.
        HostWithBob();
        // Do returns the text the commands printed, and each refusal's reason appears in it.
        Assert.Contains("No name was sent.", Do("join-unnamed"));
        Assert.Contains("already taken", Do("join Bob"));
        // These four joins bring the total to six with Alice and Bob; a seventh join is refused,
        // and the count stays at six.
        Do("join C", "join D", "join E", "join F");
        Assert.Contains("Server is full!", Do("join G"));
        Assert.Equal(6, Net.ConnectedClientsIds.Count);
        // Client 1 is Bob, and his leaving frees his name, so a new Bob is accepted.
        Do("leave 1");
        Assert.DoesNotContain("Bob", PlayerName.Names.Values);
        Assert.Contains("joined", Do("join Bob"));
    }

    [Fact]
    public void KickedClientReturnsToTheMenuWithTheReasonAndNameFlag()
    {
        Boot();
        Do("remote 127.0.0.1", "type NameInput Carol", "type JoinCodeInput 7f000001", "wait 0.1", "click Join", "wait 0.1");
        Assert.True(Find("ClientWait").activeSelf);
        Assert.False(Find("StartPractice").activeInHierarchy); // only the server sees it
        // kick-me disconnects this client with the given reason; the menu shows that reason, and
        // because it concerns the name, the name field is flagged.
        Do("kick-me This name is already taken, try something more creative!", "wait 0.1");
        Assert.Equal("MainMenu", Scene);
        Assert.Contains("already taken", Find("ErrorText").GetComponent<TMP_Text>().text);
        Image field = Find("NameInput").GetComponent<Image>();
        // While the field is flagged its red channel is below 0.9; two seconds later it is back to
        // 1, within two decimal places.
        Assert.True(field.color.r < 0.9f);
        Do("wait 2");
        Assert.Equal(1f, field.color.r, 2); // faded back
    }
}

/// <summary>
/// Lobby tests cover team slots, character picks, kicks, leaving and starting a round or practice.
/// </summary>
public class LobbyTests : GameTest
{
    /// <summary>
    /// Reads the names in the active slots Black1 to Black3 or White1 to White3; inactive slots
    /// hold no player and are skipped.
    /// </summary>
    private static string[] Slots(string team) => Enumerable.Range(1, 3).Select(i => Find(team + i)).Where(s => s.activeSelf).Select(s => s.GetComponent<TeamSlot>().NameText.text).ToArray();

    [Fact]
    public void PlayersFillTheSmallerTeamAndTheHostCanStart()
    {
        Boot();
        Do("type NameInput Alice", "click Host", "wait 0.1");
        // With the host alone, the StartRound button stays hidden.
        Assert.False(Find("StartRound").activeSelf);
        Do("join Bob", "join Cid");
        string[] black = Slots("Black"), white = Slots("White");
        // Three players split two and one, so the team sizes differ by exactly one.
        Assert.Equal(3, black.Length + white.Length);
        Assert.Equal(1, System.Math.Abs(black.Length - white.Length));
        Assert.True(Find("StartRound").activeSelf);
        Assert.Equal("Alice", Find("Pedestal0").GetComponentInChildren<TMP_Text>().text);
        Do("join Dan"); // two a side, so that she has a teammate
        // Slot names start with their team, and both "Black" and "White" have five letters, so the
        // first five characters give Alice's team.
        string aliceTeam = Object.FindObjectsOfType<TeamSlot>().First(s => s.NameText.text == "Alice").name[..5];
        foreach (TeamSlot slot in Object.FindObjectsOfType<TeamSlot>()) // her badge, her teammate's, and kicks for the others
        {
            bool Shows(string part) => slot.transform.Cast<Transform>().First(t => t.name.StartsWith(part)).gameObject.activeSelf;
            bool self = slot.NameText.text == "Alice";
            // Expected per slot: You only on Alice's own slot, Teammate only on other slots of her
            // team, and Kick on every slot except hers.
            Assert.Equal((self, !self && slot.name.StartsWith(aliceTeam), !self), (Shows("You"), Shows("Teammate"), Shows("Kick")));
        }
        // Client 1 is Bob, and his slot empties when he leaves.
        Do("leave 1");
        Assert.DoesNotContain("Bob", Slots("Black").Concat(Slots("White")));
    }

    [Fact]
    public void CharacterButtonPicksAndPickingAgainGoesBackToAuto()
    {
        HostWithBob();
        // The first pick puts a Mystic preview on her pedestal; picking the same fighter again
        // clears the pick, and the pedestal's last child becomes the auto preview.
        Do("click PickMystic");
        Assert.StartsWith("MysticPreview", Find("Pedestal0").transform.GetChild(0).name);
        Do("click PickMystic", "wait 0.1");
        Assert.StartsWith("AutoPreview", Find("Pedestal0").transform.Cast<Transform>().Last().name);
    }

    [Fact]
    public void HostKicksAPlayerFromItsSlot()
    {
        HostWithBob();
        // With only Alice and Bob connected, the one active kick button belongs to Bob's slot.
        GameObject kick = Engine.Live.First(g => g.name.StartsWith("Kick") && g.activeInHierarchy);
        Do("click " + kick.name);
        // After the kick, only the host, client 0, is still connected.
        Assert.Equal(new ulong[] { 0 }, Net.ConnectedClientsIds);
        Assert.Single(Slots("Black").Concat(Slots("White")));
    }

    [Fact]
    public void LeavingShutsDownAndReturnsToTheMenu()
    {
        HostWithBob();
        Do("click Leave", "wait 0.1");
        Assert.False(Net.IsListening);
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void StartRoundSpawnsOwnedFightersAndLoadsTheMap()
    {
        Boot();
        Do("type NameInput Alice", "click Host", "wait 0.1");
        // Alice is alone, so one team is empty and EnterRound leaves the scene at Lobby.
        Object.FindObjectOfType<LobbyManager>().EnterRound(); // one team empty
        Engine.Run(0.1f);
        Assert.Equal("Lobby", Scene);
        Do("click StartPractice", "wait 0.1");
        Assert.Equal("Practice", Scene); // practice runs even with one team
        // HostWithBob boots everything again, which ends the practice session before the round
        // test.
        HostWithBob();
        Do("click PickSpark", "click StartRound", "wait 0.2");
        Assert.Equal("Arena", Scene);
        Assert.IsType<SparkControls>(Fighter(0));
        // Bob's fighter is client 1's player object, and the two fighters are on different damage
        // layers.
        Assert.True(Fighter(1).NetworkObject.IsPlayerObject);
        Assert.NotEqual(Fighter(0).DamageLayer, Fighter(1).DamageLayer);
    }
}
