/*
 * Test helpers: boot the example's scenes afresh (the game keeps a few statics for a whole run),
 * type the example's commands, read private state of the game's classes. A test fails when a
 * command or the game logged an error.
 */
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Fails a test in whose run the game logged an error that no command printed.</summary>
public abstract class GameTest : System.IDisposable
{
    public void Dispose() => Assert.Empty(Engine.Errors);
}

public static class Play
{
    /// <summary>Resets the statics that a run carries over, then boots; run false stops before the first frame.</summary>
    public static void Boot(bool run = true, int seed = 7)
    {
        typeof(MenuManager).GetField("_hasSubscribed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        typeof(PlayerControls).GetProperty("Self").SetValue(null, null);
        typeof(PauseMenu).GetProperty("IsMenuOpen").SetValue(null, false);
        typeof(MouseSensitivity).GetProperty("GlobalSensitivity").SetValue(null, 1f);
        PlayerName.Names.Clear();
        JoinCode.Joined = null;
        RoundManager.RoundActive = false;
        RoundManager.BlackIds = RoundManager.WhiteIds = null;
        Random.InitState(seed); // the same coin flips and drifts on every run
        Scenes.Start();
        if (run) Engine.Run(0.1f);
    }

    /// <summary>Boots, names the player Alice, hosts, and lets Bob join.</summary>
    public static void HostWithBob(int seed = 7) { Boot(true, seed); Do("type NameInput Alice", "click Host", "wait 0.1", "join Bob", "wait 0.1"); }

    /// <summary>A round where Alice (host) plays the given fighter and Bob's fighter stands two units in front of her.</summary>
    public static (PlayerControls alice, PlayerControls bob) Duel(string fighter)
    {
        HostWithBob();
        Do("click Pick" + fighter, "click StartRound", "wait 0.2");
        PlayerControls alice = Fighter(0), bob = Fighter(1);
        bob.Teleport(alice.transform.position + alice.transform.forward * 2f, alice.transform.rotation);
        Engine.Run(0.1f);
        return (alice, bob);
    }

    public static void Press(string chroma, string action) => Do($"press {chroma}Chroma", $"release {chroma}Chroma", "press " + action, "release " + action);
    public static Transform Limb(PlayerControls fighter, int limb) => fighter.GetComponentsInChildren<Transform>().First(t => t.name == "Limb" + limb);
    public static bool Wears(Transform limb, string effect) => limb.Cast<Transform>().Any(t => t.name == effect + "(Clone)");

    public static string Do(params string[] lines)
    {
        string said = string.Join("\n", lines.Select(Program.Command));
        Assert.DoesNotContain("error: ", said); // a command that failed, or an error the game logged
        return said;
    }
    public static NetworkManager Net => NetworkManager.Singleton;
    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    public static GameObject Find(string name) => Engine.Live.FirstOrDefault(g => g.name == name);
    public static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    public static PlayerControls Fighter(ulong owner) => Object.FindObjectsOfType<PlayerControls>().First(p => p.OwnerClientId == owner && p is not DummyControls);
}
