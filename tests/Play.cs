/*
 * Test helpers: boot the example's scenes afresh (the game keeps a few statics for a whole run),
 * type the example's commands, read private state of the game's classes.
 */
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static void Boot()
    {
        typeof(MenuManager).GetField("_hasSubscribed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        PlayerName.Names.Clear();
        JoinCode.Joined = null;
        RoundManager.RoundActive = false;
        Random.InitState(7); // the same coin flips and drifts on every run
        Scenes.Start();
        Engine.Run(0.1f);
    }

    /// <summary>Boots, names the player Alice, hosts, and lets Bob join.</summary>
    public static void HostWithBob() { Boot(); Do("type NameInput Alice", "click Host", "wait 0.1", "join Bob", "wait 0.1"); }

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

    public static string Do(params string[] lines) => string.Join("\n", lines.Select(Program.Command));
    public static NetworkManager Net => NetworkManager.Singleton;
    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    public static GameObject Find(string name) => Engine.Live.FirstOrDefault(g => g.name == name);
    public static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    public static PlayerControls Fighter(ulong owner) => Object.FindObjectsOfType<PlayerControls>().First(p => p.OwnerClientId == owner && p is not DummyControls);
}
