/*
 * Jobs 16 (pillar respawner) and 31-37: obstacles, the rail cart, HUD, camera, pause, settings and
 * music, and effects, through the example's scenes and the game's classes.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>
/// Exercises obstacles, the rail cart, the HUD, the camera, pause, settings and music, effects and
/// the practice pillar by loading scenes and driving them through the Play helpers. Most tests
/// start from Duel, which returns two fighters, then feed input with Press and Do, advance time
/// with waits or single Engine.Step calls, and look objects up by name with Find. Assertions read
/// game state straight from components such as TrainMovement, CameraTarget and RectTransform sizes.
/// Because the timing and the exact numbers depend on how many frames a wait covers, several checks
/// use ranges or rounding precision rather than exact equality.
/// </summary>
public class WorldTests : GameTest
{
    [Fact]
    public void ObstaclesBreakToTheirChromaAndTheParryOneHitsBack()
    {
        (PlayerControls alice, _) = Duel("Spark");
        // Both obstacles are found up front, because the quick one is destroyed partway through
        // and Find could no longer return it.
        GameObject quick = Find("QuickObstacle"), parry = Find("ParryObstacle");
        alice.Teleport(quick.transform.position + new Vector3(0, -1, -2), Quaternion.identity);
        Press("heavy", "attack");
        Do("wait 1.5");
        // Unity's overloaded equality makes a destroyed object compare equal to null, so this
        // shows a heavy hit leaves the quick obstacle standing.
        Assert.True(quick != null);
        Press("quick", "attack");
        Do("wait 0.5");
        Assert.True(quick == null);
        alice.Teleport(parry.transform.position + new Vector3(0, -1, -2), Quaternion.identity);
        Do("wait 1");
        Press("quick", "attack");
        Do("wait 0.5");
        // Striking the parry obstacle costs the attacker exactly 2 health, and the obstacle
        // survives the quick hit.
        Assert.Equal(alice.MaxHealth - 2, alice.Health.Value);
        Assert.True(parry != null);
        Assert.NotNull(Find("QuickObstacleBreak(Clone)"));
        Do("wait 5");
        Assert.Null(Find("QuickObstacleBreak(Clone)")); // the effect expires
    }

    [Fact]
    public void RailCartRunsFromAPullHitsWhoItMeetsAndCarriesRiders()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Spark");
        TrainMovement cart = Object.FindObjectOfType<TrainMovement>();
        alice.Teleport(new Vector3(1, 0, -2.2f), Quaternion.identity);
        Press("heavy", "attack");
        Do("wait 0.7");
        // A heavy hit from just beside the cart starts it moving, pushing Propulsion above 0.2
        // within 0.7 s.
        Assert.True(cart.Propulsion > 0.2f);
        Assert.True(cart.transform.position.x > 0.5f && cart.transform.position.z < 0f); // along the curve
        Transform front = Find("FrontBumper").transform;
        // Bob is placed just ahead of the front bumper and dropped one unit, so the next single
        // step counts as the cart meeting him.
        bob.Teleport(front.position + cart.transform.right * 0.6f + Vector3.down);
        float speed = cart.Propulsion;
        Engine.Step();
        Assert.True(bob.Health.Value < bob.MaxHealth);
        Assert.Equal("Stagger", bob.State.StateName);
        // The threshold divides the earlier speed twice, for example 1.0 / 1.02 / 1.1 is about
        // 0.891, so the hit must cut speed by more than both factors together.
        Assert.True(cart.Propulsion < speed / 1.02f / 1.1f); // a person slows it
        foreach (string obstacle in new[] { "QuickObstacle", "ParryObstacle" })
            Find(obstacle).transform.position = front.position + cart.transform.right * 0.6f;
        speed = cart.Propulsion;
        Engine.Step(); // both bounce it back, as one, and the retaliating one parries it
        // Worked example: at speed 0.5 the expected value is -0.5 / 1.02 / 2 - 0.2, about -0.445,
        // so the two obstacles together halve and reverse the speed once and the parry adds a
        // further 0.2 backwards.
        Assert.Equal(-speed / 1.02f / 2f - 0.2f, cart.Propulsion, 3);
        alice.Teleport(cart.transform.position);
        Do("wait 0.2");
        // Standing on the cart makes its transform her parent, which is how she moves along with
        // it.
        Assert.Same(cart.transform, alice.transform.parent);
        Vector3 riding = alice.transform.position;
        Do("wait 0.2");
        Assert.NotEqual(riding.x, alice.transform.position.x);
    }

    [Fact]
    public void RailCartLeverFlipsAndParriesPushBack()
    {
        (PlayerControls alice, _) = Duel("Spark");
        TrainMovement cart = Object.FindObjectOfType<TrainMovement>();
        TrainReciever handbar = Find("Handbar").GetComponent<TrainReciever>(), lever = Find("Lever").GetComponent<TrainReciever>();
        TrainBumper bumper = Find("BackBumper").GetComponent<TrainBumper>();
        // A quick hit on the handbar, even a strong one, leaves a stopped cart at zero.
        handbar.ProcessDamage(9, Chroma.Quick, 4, bumper);
        Assert.Equal(0f, cart.Propulsion);
        alice.Teleport(bumper.transform.position - cart.transform.right * 1.5f + Vector3.down, Quaternion.LookRotation(cart.transform.right, Vector3.up));
        Press("parry", "attack");
        alice.ProcessDamage(1, Chroma.Quick, 0, bumper); // her counter meets the bumper
        // Her parried counter against the back bumper sends the cart backwards at 0.2.
        Assert.Equal(-0.2f, cart.Propulsion, 3);
        handbar.ProcessDamage(0, Chroma.Heavy, 4, bumper);
        // A heavy hit on the handbar sets the speed to +0.2, not adding it to the -0.2 already
        // there.
        Assert.Equal(0.2f, cart.Propulsion, 3);
        lever.ProcessDamage(0, Chroma.Quick, 0, bumper);
        Assert.Equal(0.1f, cart.Propulsion, 3); // braked
        handbar.ProcessDamage(0, Chroma.Heavy, 2, bumper);
        // After the lever is hit, the same heavy handbar hit drives the cart in the negative
        // direction.
        Assert.Equal(-0.1f, cart.Propulsion, 3); // pulls the other way now
        // The lever hit also tilts the lever to a 30 degree z rotation.
        Assert.Equal(30f, Find("Lever").transform.localRotation.eulerAngles.z, 1);
    }

    [Fact]
    public void HudShowsHealthChromaAbilitiesAndSprint()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Spark");
        RectTransform meter = (RectTransform)Find("HealthMeter").transform;
        // The meter is 8 units wide per health point; with MaxHealth 10 it would be 80 wide and
        // the background 84, 4 wider.
        Assert.Equal(alice.MaxHealth * 8f, meter.sizeDelta.x);
        Assert.Equal(4f + alice.MaxHealth * 8f, ((RectTransform)Find("HealthBackground").transform).sizeDelta.x);
        Assert.Equal("Slam", Find("HeavyName").GetComponent<TMP_Text>().text);
        // Each fighter's name tag shows the name that fighter joined with.
        Assert.Equal(("Alice", "Bob"), (alice.GetComponentInChildren<PlayerName>().GetComponent<TMP_Text>().text, bob.GetComponentInChildren<PlayerName>().GetComponent<TMP_Text>().text));
        alice.ProcessDamage(2, Chroma.Quick, 0, bob);
        Engine.Step();
        Assert.Equal((alice.MaxHealth - 2) * 8f, meter.sizeDelta.x);
        Assert.Equal(8f, ((RectTransform)Find("HealthRetraction").transform).sizeDelta.x, 2); // 16 lost, halved each tick
        Press("heavy", "attack");
        // Choosing heavy moves the selected marker and tints the ability icon with the heavy
        // chroma color.
        Assert.True(Find("HeavySelected").activeSelf);
        Assert.False(Find("QuickSelected").activeSelf);
        Assert.Equal(TuffColors.ChromaColors[Chroma.Heavy], Find("AbilityIcon").GetComponent<Image>().color);
        Assert.True(Find("ParryNotReady").activeSelf);
        // The sprint area stays hidden until sprinting actually starts, as shown after the sprint
        // and move inputs.
        Assert.False(Find("SprintArea").activeSelf);
        Do("wait 2", "press sprint", "press move 0 1", "wait 1");
        Assert.True(Find("SprintArea").activeSelf);
        // The sprint bar height is 100 times the charge over 4, so a charge of 2 gives a height of
        // 50.
        Assert.Equal(100f * alice.SprintCharge.Value / 4f, ((RectTransform)Find("SprintCharge").transform).sizeDelta.y, 1);
    }

    [Fact]
    public void CameraLooksClampsPullsInAndMarkersFollow()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Spark");
        CameraTarget target = alice.GetComponent<CameraTarget>();
        Do("press look 30 500", "release look", "wait 0.1");
        // A pitch input of 500 is clamped to 60, while the 30 yaw passes through unchanged.
        Assert.Equal(new Vector2(30, 60), target.CurrentAxis);
        Do("press direction 1 0", "wait 0.5", "release direction");
        // Starting from 30 yaw and turning at 60 a second for 0.5 s gives about 60; the range
        // allows for frame timing.
        Assert.InRange(target.CurrentAxis.x, 59f, 66f); // 60 a second
        Transform camera = Camera.main.transform;
        Assert.True((camera.position - (alice.transform.position + Vector3.up * 2)).magnitude < 3f); // pulled in above the floor
        Do("press look 0 -60", "release look", "wait 0.1");
        // Looking down 60 brings the pitch back to 0, where the camera sits at its full 6 unit
        // distance from a point 2 above the player.
        Assert.Equal(6f, (camera.position - (alice.transform.position + Vector3.up * 2)).magnitude, 1);
        // The other fighter's marker turns to match the camera's rotation.
        Assert.Equal(camera.rotation, bob.GetComponentInChildren<CameraAligner>().transform.rotation);
        // The direction is released while the menu is open, and the menu is then closed again.
        Do("press direction 1 0", "press menu", "release menu", "release direction", "press menu", "release menu"); // let go with the menu open
        float yaw = target.CurrentAxis.x;
        Do("wait 0.5");
        // The yaw stays fixed after the menu closes, so the release made while the menu was open
        // took effect.
        Assert.Equal(yaw, target.CurrentAxis.x);
    }

    [Fact]
    public void PauseSwapsDisplaysFreesTheCursorAndLeaves()
    {
        Duel("Spark");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Do("press menu", "release menu");
        Assert.True(PauseMenu.IsMenuOpen);
        Assert.True(Find("PauseDisplay").activeSelf);
        Assert.False(Find("CombatDisplay").activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // The pause display shows a tip whose text starts with "Tip: ".
        Assert.StartsWith("Tip: ", Find("Tip").GetComponent<TMP_Text>().text);
        Do("click SettingsToggle");
        Assert.True(Find("SettingsPanel").activeSelf);
        Do("press menu", "release menu");
        // Pressing menu again closes the pause display even though the settings panel was open,
        // and locks the cursor again.
        Assert.True(Find("CombatDisplay").activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Do("press menu", "release menu", "click LeaveRound", "wait 0.1");
        Assert.Equal("MainMenu", Scene);
        Do("click Host", "wait 0.1", "click StartPractice", "wait 0.2", "press look 30 0", "release look");
        // After leaving a round with the menu open, look input still turns the camera in the next
        // round.
        Assert.Equal(30f, Fighter(0).GetComponent<CameraTarget>().CurrentAxis.x); // the menu left open in the round is closed here
        Do("press menu", "release menu", "click LeaveRound", "wait 0.1", "click Tutorial", "wait 0.2", "press menu", "release menu", "click LeaveRound", "wait 0.1");
        Assert.Equal("MainMenu", Scene); // left the tutorial
    }

    [Fact]
    public void SettingsSlidersAndMusicCrossfade()
    {
        Boot();
        // The 2 s wait gives the menu music time to reach the slider volume.
        Do("slide MouseSensitivity 2", "slide MusicVolume 0.3", "wait 2");
        Assert.Equal(2f, MouseSensitivity.GlobalSensitivity);
        Do("slide MouseSensitivity 1");
        AudioSource[] sources = Find("Music").GetComponents<AudioSource>();
        // The null-conditional skips audio sources that have no clip assigned.
        AudioSource menu = sources.First(s => s.clip?.name == "Menu");
        Assert.Equal(0.3f, menu.volume, 2);
        Do("type NameInput Alice", "click Host", "wait 2");
        AudioSource lobby = sources.First(s => s.clip?.name == "Lobby");
        Assert.True(lobby.isPlaying);
        // Hosting moves playback from the menu track to the lobby track, which keeps the slider
        // volume.
        Assert.False(menu.isPlaying);
        Assert.Equal(0.3f, lobby.volume, 2);
    }

    [Fact]
    public void EffectsExpireOffsetLockPitchAndRevert()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Spark");
        Press("quick", "attack");
        Transform quick = Limb(alice, 10).Cast<Transform>().First(t => t.name == "Quick(Clone)");
        // The quick attack effect spawns under limb 10 with a 0.2 s particle duration.
        Assert.Equal(0.2f, quick.GetComponent<ParticleSystem>().main.duration, 3);
        AudioSource sound = quick.GetComponent<AudioSource>();
        // The pitch lies between 0.8 and 1.2 but is not 1, so the sound is not played at its
        // default pitch.
        Assert.True(sound.pitch != 1f && sound.pitch >= 0.8f && sound.pitch <= 1.2f && sound.clip.name.StartsWith("Quick") && sound.isPlaying);
        Do("wait 1.2");
        Assert.True(quick == null);
        alice.ProcessDamage(alice.MaxHealth / 2, Chroma.Quick, 0, bob);
        Engine.Step();
        AudioSource damage = Limb(alice, 1).Cast<Transform>().Last(t => t.name == "Damage(Clone)").GetComponent<AudioSource>();
        // The damage pitch scales with the health left; at half health it is 0.8 + 0.4 × 0.5 =
        // 1.0.
        Assert.Equal(0.8f + 0.4f * alice.Health.Value / alice.MaxHealth, damage.pitch, 3);
        alice.ProcessDamage(alice.MaxHealth, Chroma.Quick, 0, bob);
        Engine.Step();
        Transform death = Limb(alice, 1).Cast<Transform>().First(t => t.name == "Death(Clone)");
        // The death effect spawns one unit above limb 1.
        Assert.Equal(Limb(alice, 1).position.y + 1, death.position.y, 3);
        Do("wait 12", "press move 0 1", "wait 0.6");
        Transform step = Limb(alice, 0).Cast<Transform>().First(t => t.name == "Footstep(Clone)");
        Vector3 print = step.position;
        Do("wait 0.3");
        // A footprint keeps its position once placed and does not follow the foot.
        Assert.Equal(print, step.position);
        int Steps() => Limb(alice, 0).Cast<Transform>().Count(t => t.name == "Footstep(Clone)");
        int before = Steps();
        Do("wait 1.2");
        Assert.Equal(before + 3, Steps()); // one a step of 0.4 s
    }

    [Fact]
    public void PracticePillarSpawnsAndComesBackAfterItsDelay()
    {
        Boot();
        Do("type NameInput Alice", "click Host", "wait 0.1", "click StartPractice", "wait 0.1");
        CapturePillar pillar = Object.FindObjectOfType<CapturePillar>();
        // In practice the pillar spawns at (0, 0, 20).
        Assert.Equal(new Vector3(0, 0, 20), pillar.transform.position);
        pillar.NetworkObject.Despawn();
        Do("wait 2.5");
        // After it is despawned, the pillar is still gone 2.5 s later.
        Assert.Null(Object.FindObjectOfType<CapturePillar>());
        Do("wait 1");
        // By 3.5 s after despawning a new pillar has spawned.
        Assert.NotNull(Object.FindObjectOfType<CapturePillar>());
    }
}
