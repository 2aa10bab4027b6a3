/*
 * Jobs 15-37 and the rules they rest on: rounds, pillars, practice, tutorial, fighters and damage,
 * through the example's scenes and the game's classes.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>
/// Round tests cover teams, pillars, spectators, practice and the training dummy.
/// </summary>
public class RoundTests : GameTest
{
    [Fact]
    public void RoundSetsTeamsLayersBasesMarkersAndTeamParticles()
    {
        // Her layer is collected under two seeds, and two different layers at the end show she was
        // placed on each team.
        var aliceLayers = new System.Collections.Generic.HashSet<short>();
        foreach (int seed in new[] { 7, 2 }) // coin flips that put Alice on each team
        {
            HostWithBob(seed);
            // With Cid and Dan there are four players, so each team gets two.
            Do("join Cid", "join Dan", "click StartRound", "wait 0.2");
            PlayerControls alice = Fighter(0);
            short aliceLayer = alice.DamageLayer;
            aliceLayers.Add(aliceLayer);
            // Layer 0 spawns at BlackBase and any other layer at WhiteBase, at the base's x
            // position.
            Assert.Equal(aliceLayer == 0 ? "BlackBase" : "WhiteBase", alice.SpawnPoint.name);
            Assert.Equal(alice.SpawnPoint.position.x, alice.transform.position.x);
            foreach (PlayerControls other in Object.FindObjectsOfType<PlayerControls>().Where(p => p != alice)) // markers over her teammate only
                Assert.Equal(other.DamageLayer == aliceLayer, other.GetComponentInChildren<TeamMarker>(true).gameObject.activeSelf);
            // Exactly two fighters on layer 1 confirms the two-and-two split.
            Assert.Equal(2, Object.FindObjectsOfType<PlayerControls>().Count(p => p.DamageLayer == 1));
            Assert.Contains(alice.transform.Cast<Transform>(), t => t.name.EndsWith("Team(Clone)"));
            Assert.True(RoundManager.RoundActive);
        }
        Assert.Equal(2, aliceLayers.Count);
        TeamMarker marker = Object.FindObjectOfType<TeamMarker>();
        Transform camera = Camera.main.transform;
        // The marker's distance from the camera along its forward axis is 1, to two decimal
        // places.
        Assert.Equal(1f, Vector3.Dot(marker.transform.position - camera.position, camera.forward), 2); // it follows the camera
    }

    /// <summary>Stands the fighter at the bottom cube until it hits her (a pulse, or a parry cube's counter to her quick hit), then breaks it.</summary>
    private static void BreakBottomCube(CapturePillar pillar, PlayerControls source)
    {
        // Takes the first cube marked AtBottom and stands the fighter 1.5 units to its side,
        // recording her health.
        CaptureCube cube = pillar.GetComponentsInChildren<CaptureCube>().First(c => c.AtBottom);
        source.Teleport(cube.transform.position + Vector3.right * 1.5f);
        int health = source.Health.Value;
        // A parry cube is hit with quick first so that it counters; the other cubes pulse by
        // themselves.
        if (cube is ParryCapCube) cube.ProcessDamage(1, Chroma.Quick, 0, source);
        // Steps at most 600 frames, stopping as soon as her health changes.
        for (int i = 0; i < 600 && source.Health.Value == health; i++) Engine.Step();
        // A quick cube costs her 1 point and any other cube 2, and each one leaves her in Stagger.
        Assert.Equal((health - (cube is QuickCapCube ? 1 : 2), "Stagger"), (source.Health.Value, source.State.StateName));
        Assert.NotNull(Find(cube is ParryCapCube ? "CubeCounter(Clone)" : cube.name.Replace("Cube(Clone)", "CubePulse(Clone)"))); // seen by the host
        // Breakers: a quick cube breaks to parry, a heavy cube to quick, any other to heavy. wrong
        // is quick when the breaker is parry and parry otherwise, so it never matches the breaker
        // and the cube stays.
        Chroma breaker = cube is QuickCapCube ? Chroma.Parry : cube is HeavyCapCube ? Chroma.Quick : Chroma.Heavy;
        Chroma wrong = breaker == Chroma.Parry ? Chroma.Quick : Chroma.Parry;
        cube.ProcessDamage(1, wrong, 0, source);
        Engine.Step(2);
        Assert.True(cube != null);
        cube.ProcessDamage(1, breaker, 0, source);
        // A second of frames lets the broken cube be destroyed, after which it compares equal to
        // null.
        Engine.Run(1f);
        Assert.True(cube == null);
    }

    [Fact]
    public void PillarsLoseTheirBottomCubeToItsBreakerAndVictoryReturnsToTheLobby()
    {
        HostWithBob();
        Do("click StartRound", "wait 0.2");
        // The fighter on layer 1 is the white attacker on the black pillar.
        PlayerControls white = Object.FindObjectsOfType<PlayerControls>().First(p => p.DamageLayer == 1);
        CapturePillar black = Find("BlackPillar").GetComponent<CapturePillar>();
        Assert.Equal(3, black.GetComponentsInChildren<CaptureCube>().Length);
        // Hits of all three chromas on a cube that is not at the bottom leave all three cubes in
        // place.
        CaptureCube top = black.GetComponentsInChildren<CaptureCube>().First(c => !c.AtBottom);
        top.ProcessDamage(1, Chroma.Quick, 0, white);
        top.ProcessDamage(1, Chroma.Heavy, 0, white);
        top.ProcessDamage(1, Chroma.Parry, 0, white);
        Engine.Step(2);
        Assert.Equal(3, black.GetComponentsInChildren<CaptureCube>().Length);
        for (int i = 1; i <= 3; i++)
        {
            BreakBottomCube(black, white);
            // After loss i the pillar sits near height -i, between -i - 0.06 and -i + 0.01; this
            // is not checked after the third loss, when the pillar is gone.
            if (i < 3) Assert.InRange(black.transform.position.y, -i - 0.06f, -i + 0.01f); // a cube lower per loss
        }
        Engine.Run(0.5f);
        Assert.True(black == null);
        Assert.Contains(Object.FindObjectsOfType<TMP_Text>(), t => t.text == "<br><br>White Team Wins");
        TMP_Text headline = Find("WinText").GetComponent<TMP_Text>();
        // The headline reads VICTORY only if Alice, the local fighter, is the white one.
        Assert.Equal(white == Fighter(0) ? "VICTORY" : "DEFEAT", headline.text);
        // Each pair checks the rule that the viewer wins when the winning side is their own; for
        // example, black winning while the viewer is white shows DEFEAT.
        foreach ((bool blackWon, bool onBlack) in new[] { (true, true), (true, false), (false, true), (false, false) })
        {
            VictoryDisplay.VictorySource.ShowVictory(blackWon, onBlack);
            Assert.Equal(blackWon == onBlack ? "VICTORY" : "DEFEAT", headline.text);
        }
        // Six seconds after the win the game is back in the lobby, with no fighters left.
        Do("wait 6");
        Assert.Equal("Lobby", Scene);
        Assert.Empty(Object.FindObjectsOfType<PlayerControls>());
    }

    [Fact]
    public void LateJoinerGetsTheSpectatorAsItsPlayerObject()
    {
        HostWithBob();
        // Zed joins after the round has started, becomes client 2, and gets a spectator instead of
        // a fighter.
        Do("click StartRound", "wait 0.2", "join Zed", "wait 0.1");
        SpectatorMovement spectator = Object.FindObjectOfType<SpectatorMovement>();
        Assert.Equal(2ul, spectator.GetComponent<CameraTarget>().OwnerClientId);
        Assert.True(spectator.GetComponent<Unity.Netcode.NetworkObject>().IsPlayerObject);
    }

    [Fact]
    public void SpectatorFliesAndOrbitsTheNextAndPreviousFighter()
    {
        Boot();
        Do("remote 127.0.0.1 Practice player", "type NameInput Zed", "type JoinCodeInput 7f000001", "wait 0.1", "click Join", "wait 0.2");
        SpectatorMovement spectator = Object.FindObjectOfType<SpectatorMovement>();
        Vector3 start = spectator.transform.position;
        Do("press fly 0 0 1", "wait 0.5", "release fly");
        // Half a second at 5 units a second is 2.5, and the range allows up to 3.5.
        Assert.InRange(spectator.transform.position.z - start.z, 2.5f, 3.5f); // 5 a second
        PlayerControls[] fighters = Object.FindObjectsOfType<PlayerControls>();
        // The orbit point is 2 units above and 6 units back along world z from the chosen fighter.
        Vector3 Orbit(int i) => fighters[i].transform.position + new Vector3(0, 2, -6);
        // Next goes from no target to fighter 0, then to 1; two presses of previous go from 1 to 0
        // and then wrap to the last fighter.
        Do("press next", "release next");
        Assert.Equal(Orbit(0), spectator.transform.position);
        Do("press next", "release next");
        Assert.Equal(Orbit(1), spectator.transform.position);
        Do("press previous", "release previous", "press previous", "release previous");
        Assert.Equal(Orbit(fighters.Length - 1), spectator.transform.position);
    }

    [Fact]
    public void PracticeMovesFightersSwitchesAndReturns()
    {
        Boot();
        Do("type NameInput Alice", "click Host", "wait 0.1", "click PickCrystal", "click StartPractice", "wait 0.2");
        // Practice fighters use damage layers from 3 up, apart from team layers 0 and 1.
        Assert.True(Fighter(0).DamageLayer >= 3);
        Assert.Equal("Spawn", Fighter(0).SpawnPoint.name);
        Do("click SwitchSpark", "wait 0.1");
        Assert.IsType<SparkControls>(Fighter(0));
        Do("click Return", "wait 0.1");
        Assert.Equal("Lobby", Scene);
        Assert.False(RoundManager.RoundActive);
    }

    [Fact]
    public void TrainingDummyAttacksDriftsAndOnlyDiesToItsInstantDestroyChroma()
    {
        Boot();
        Do("type NameInput Alice", "click Host", "wait 0.1", "click StartPractice", "wait 0.2");
        DummyControls dummy = Object.FindObjectsOfType<DummyControls>().First(d => d.name == "HeavyDummy");
        PlayerControls alice = Fighter(0);
        var states = new System.Collections.Generic.HashSet<string>();
        // 150 frames record each of the dummy's states and check that its yaw stays between 59.5
        // and 120.5 degrees.
        for (int i = 0; i < 150; i++)
        {
            Engine.Step();
            states.Add(dummy.State.StateName);
            Assert.InRange(dummy.transform.rotation.eulerAngles.y, 59.5f, 120.5f); // inside its drift band
        }
        Assert.Contains("HeavyAttacking", states);
        Assert.Null(dummy.GetComponentInChildren<PlayerName>()); // no player's name
        Assert.Equal(12, dummy.Health.Value);
        // A heavy hit of 5 leaves its 12 health as it was; a single parry point kills it, so parry
        // is this dummy's instant-destroy chroma.
        dummy.ProcessDamage(5, Chroma.Heavy, 0, alice);
        Assert.Equal(12, dummy.Health.Value);
        Assert.NotEqual("Dead", dummy.State.StateName);
        dummy.ProcessDamage(1, Chroma.Parry, 0, alice);
        Assert.Equal("Dead", dummy.State.StateName);
    }
}

public class TutorialTests : GameTest
{
    [Fact]
    public void EggSpawnsTheDemoFighterAndZonesUnlock()
    {
        Boot();
        Do("click Tutorial", "wait 0.2"); // no name entered yet, as on a first launch
        Assert.Equal("Tutorial", Scene);
        DemoControls demo = Object.FindObjectOfType<DemoControls>();
        Assert.True(demo.IsLocalPlayer);
        // A hit on layer 99 leaves the demo fighter at full health while health is locked.
        demo.ProcessDamage(3, Chroma.Quick, 0, new Source());
        Assert.Equal(demo.MaxHealth, demo.Health.Value); // health locked
        Do("press quickChroma", "press attack", "wait 0.1");
        Assert.Equal("Idle", demo.State.StateName); // quick locked
        demo.Teleport(Find("UnlockQuick").transform.position);
        // The attack is released and pressed again after reaching UnlockQuick, so the quick attack
        // starts once it is unlocked.
        Do("wait 0.1", "release attack", "press attack", "wait 0.05");
        Assert.Equal("QuickAttacking", demo.State.StateName);
        // The hazard point lies 1 unit below and 2 units behind the ParryObstacle, where her hit
        // draws the obstacle's counter.
        Vector3 hazard = Find("ParryObstacle").transform.position + new Vector3(0, -1, -2);
        void HitTheHazard() { demo.Teleport(hazard, Quaternion.identity); Do("wait 0.7", "release attack", "press attack", "wait 0.2"); } // it hits back
        HitTheHazard();
        // Before the Void unlock, the counter staggers her but takes no health.
        Assert.Equal(("Stagger", demo.MaxHealth), (demo.State.StateName, demo.Health.Value));
        demo.Teleport(Find("UnlockVoid").transform.position);
        Do("wait 1");
        HitTheHazard();
        // After the Void zone, each counter costs her two points.
        Assert.Equal(demo.MaxHealth - 2, demo.Health.Value);
        for (int i = 0; i < 6; i++) HitTheHazard();
        // Further counters bring her to the tutorial's own death state, which lasts 16 frames.
        Assert.Equal(PlayerControls.FrameTime * 16, demo.State.StateDuration, 3); // the tutorial's own death
        Do("wait 6");
        Assert.Equal(("Idle", demo.MaxHealth), (demo.State.StateName, demo.Health.Value));
        Press("quick", "ability");
        Assert.Equal("SpikeEquipping", demo.State.StateName); // abilities unlocked by the Void zone
        Do("wait 2", "press special", "release special");
        Assert.Equal("WallStomping", demo.State.StateName); // and the special
        demo.Teleport(Find("InfoArea").transform.position);
        Do("wait 0.1");
        Assert.True(Find("InfoText").activeSelf);
        ParticleSystem fireworks = Find("Fireworks").GetComponent<ParticleSystem>();
        Assert.False(fireworks.isPlaying);
        demo.Teleport(Find("ParticleActivator").transform.position);
        Do("wait 0.1");
        Assert.True(fireworks.isPlaying);
        // The activator removes its own component after firing, so it fires only once.
        Assert.Null(Find("ParticleActivator").GetComponent<ParticleActivator>()); // once
    }

    /// <summary>
    /// A minimal damage source on layer 99, used to test that the demo fighter's health stays
    /// locked.
    /// </summary>
    private class Source : IDamageSource
    {
        public short DamageLayer => 99;
        public Transform transform { get; } = new GameObject("Source").transform;
    }
}

/// <summary>
/// Fighter tests cover input, the damage rules, and falling below the death plane.
/// </summary>
public class FighterTests : GameTest
{
    [Fact]
    public void InputMovesTurnsAndSendsTheSelectedChromaAttack()
    {
        (PlayerControls alice, _) = Duel("Spark");
        Vector3 start = alice.transform.position;
        Do("press move 3 0", "wait 0.5", "release move");
        Assert.InRange(Vector3.Dot(alice.transform.position - start, alice.transform.right), 1.4f, 1.7f); // 0.06 a step, the input clamped to 1
        Do("press look 90 0", "release look", "wait 0.1");
        Assert.Equal(90f, alice.transform.eulerAngles.y, 1);
        Press("heavy", "attack");
        Assert.Equal("HeavyAttacking", alice.State.StateName);
        // Both the selected chroma and the mesh material switch to Heavy.
        Assert.Equal(Chroma.Heavy, alice.SelectedChroma);
        MeshRenderer mesh = alice.GetComponentInChildren<MeshRenderer>();
        Assert.Equal("Heavy", mesh.material.name);
        Press("parry", "attack");
        Do("wait 3");
        Assert.Equal("None", mesh.material.name); // the state's chroma, not the selection
    }

    [Fact]
    public void DamageRulesLayersParryHeavyStaggerAndDeath()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Spark");
        int max = alice.MaxHealth;
        // Damage from her own source, on her own layer, is ignored.
        alice.ProcessDamage(3, Chroma.Quick, 0, alice);
        Assert.Equal(max, alice.Health.Value);
        Press("parry", "attack");
        // While she parries, a quick hit does not hurt her and is countered back to Bob.
        alice.ProcessDamage(1, Chroma.Quick, 1, bob);
        Assert.Equal(max, alice.Health.Value);
        Assert.True(bob.Health.Value < bob.MaxHealth); // the counter hit Bob
        // A heavy hit of 1 gets through the parry and leaves her at max minus 2.
        alice.ProcessDamage(1, Chroma.Heavy, 0, bob);
        Assert.Equal(max - 2, alice.Health.Value);
        Do("wait 2");
        // A quick hit whose last argument is 2 puts her in Stagger.
        alice.ProcessDamage(1, Chroma.Quick, 2, bob);
        Assert.Equal("Stagger", alice.State.StateName);
        Engine.Step(10);
        // A zero-damage hit whose last argument is 4 sets the state to five frames.
        alice.ProcessDamage(0, Chroma.Quick, 4, bob);
        Assert.Equal(PlayerControls.FrameTime * 5, alice.State.StateDuration, 3);
        alice.ProcessDamage(max, Chroma.Quick, 0, bob);
        Assert.Equal("Dead", alice.State.StateName);
        Vector3 spawn = alice.SpawnPoint.position;
        alice.Teleport(spawn + Vector3.forward * 10);
        // Twelve seconds after her death she respawns with full health, at the spawn point's z,
        // even though she had been moved 10 units away.
        Do("wait 12");
        Assert.Equal(max, alice.Health.Value);
        Assert.Equal(spawn.z, alice.transform.position.z, 1);
    }

    [Fact]
    public void FallingBelowTheDeathPlaneRespawnsOrFlingsUp()
    {
        (PlayerControls alice, _) = Duel("Spark");
        // Far below the death plane she is moved back to the spawn point's x.
        alice.Teleport(new Vector3(0, -30, 0));
        Do("wait 2");
        Assert.Equal(alice.SpawnPoint.position.x, alice.transform.position.x, 1);
        // With no spawn point she is flung upward instead, to above -20 within 0.4 seconds.
        alice.SpawnPoint = null;
        alice.Teleport(new Vector3(0, -30, 0));
        Do("wait 0.4");
        Assert.True(alice.transform.position.y > -20f); // flung back up
    }

}
