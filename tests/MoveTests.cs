/*
 * Jobs 25 and 28-30: animation frames and each fighter's moves, through the example's round and the
 * game's classes.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>
/// Most tests here start from Duel, which puts Bob's fighter two units in front of Alice, so her
/// moves can reach him.
/// </summary>
public class MoveTests : GameTest
{
    [Fact]
    public void AnimationTextPosesTheLimbsAndNamesItsNext()
    {
        // Each limb takes nine numbers: position, Euler rotation and scale. Then come the name of
        // the next animation and a final number, so two groups, Step and 5 give two limbs, next
        // Step and a Duration of 1.
        Animation frame = new("1 2 3 0 90 0 1 1 2  4 5 6 0 0 0 1 1 1 7 Step 5");
        Assert.Equal(("Step", 1f, 2), (frame.Next, frame.Duration, frame.Limbs.Length));
        (PlayerControls alice, _) = Duel("Spark");
        AnimLoader loader = alice.GetComponent<AnimLoader>();
        // Eleven identical limb groups, then None and 1; limb 4 takes the pose of its group, as
        // the checks below show.
        loader.Load(new Animation(string.Join(" ", Enumerable.Repeat("1 2 3 0 90 0 1 1 2", 11)) + " None 1"));
        Assert.Equal(new Vector3(1, 2, 3), Limb(alice, 4).localPosition);
        Assert.Equal(90f, Limb(alice, 4).localRotation.eulerAngles.y, 1);
        Assert.Equal(2f, Limb(alice, 4).localScale.z);
    }

    [Fact]
    public void CrystalEquipsDispelsAttacksBlocksAndRaisesAWall()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Crystal");
        // Limb 9 starts with the ScoopGem; the quick ability swaps it for a Spike, and the quick
        // attack uses the Spike up, costs Bob one point and brings the gem back.
        Assert.True(Wears(Limb(alice, 9), "ScoopGem"));
        Press("quick", "ability");
        Do("wait 1.2");
        Assert.False(Wears(Limb(alice, 9), "ScoopGem"));
        Assert.True(Wears(Limb(alice, 9), "Spike"));
        Press("quick", "attack");
        Do("wait 0.5");
        Assert.Equal(bob.MaxHealth - 1, bob.Health.Value);
        Assert.False(Wears(Limb(alice, 9), "Spike"));
        Assert.True(Wears(Limb(alice, 9), "ScoopGem"));
        Do("wait 2");
        Press("parry", "ability");
        Do("wait 1.2");
        // Her parry attack leaves her blocking, so the quick hit below costs her nothing, while
        // Bob's total loss rises from 1 to 4.
        Press("parry", "attack");
        Assert.Equal("Blocking", alice.State.StateName);
        alice.ProcessDamage(1, Chroma.Quick, 0, bob);
        Assert.Equal(bob.MaxHealth - 4, bob.Health.Value);
        Assert.Equal(alice.MaxHealth, alice.Health.Value);
        // She turns 90 degrees, waits, then uses her special; the wall it raises is checked
        // against her new facing.
        Do("press look 90 0", "release look", "wait 2", "press special", "release special", "wait 1");
        CrystalWall wall = Object.FindObjectOfType<CrystalWall>();
        Assert.True(wall != null);
        Bounds box = wall.GetComponent<BoxCollider>().bounds; // across her path, in front of her, not under her
        // The wall is less than 2 units deep along her facing, and its centre is more than 1 unit
        // ahead of her.
        Assert.True(Mathf.Abs(Vector3.Dot(box.max - box.min, alice.transform.forward)) < 2f && Vector3.Dot(box.center - alice.transform.position, alice.transform.forward) > 1f);
        Assert.Equal(0f, alice.transform.position.y, 2);
        Assert.True(alice.transform.Cast<Transform>().First(t => t.name == "FootCrystalLeft").localScale.y < 1f);
        Do("press special", "release special", "wait 1");
        Assert.Single(Object.FindObjectsOfType<CrystalWall>()); // still cooling down
        // Three points of quick damage break the wall; after one step the destroyed wall compares
        // equal to null under Unity's equality.
        wall.ProcessDamage(3, Chroma.Quick, 0, bob);
        Engine.Step();
        Assert.True(wall == null);
    }

    [Fact]
    public void MysticBoltsBlastShieldOrbsAndSteamPulse()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Mystic");
        // The cast exposes the Mystic's Orbs list, which the checks below count.
        MysticControls mystic = (MysticControls)alice;
        Press("parry", "attack");
        Assert.True(Wears(Limb(alice, 1), "Parry")); // at the default limb
        Do("wait 2");
        Press("quick", "ability");
        Do("wait 1");
        // The quick ability's bolt costs Bob two points.
        Assert.Equal(bob.MaxHealth - 2, bob.Health.Value);
        Do("wait 2");
        Press("parry", "ability");
        MysticShield shield = alice.GetComponentInChildren<MysticShield>();
        // A hit on her shield adds exactly one orb.
        shield.ProcessDamage(1, Chroma.Quick, 0, bob);
        Assert.Single(mystic.Orbs);
        Do("wait 2");
        Press("heavy", "ability");
        Do("wait 2.5");
        Assert.True(Wears(Limb(alice, 1), "Canister3"));
        // Bob stands 2.5 units to her right; the pulse pushes him past 3.2 units and uses up the
        // orbs and the Canister3.
        bob.Teleport(alice.transform.position + alice.transform.right * 2.5f);
        Engine.Step();
        int before = bob.Health.Value;
        Press("parry", "special");
        Do("wait 1");
        Assert.Empty(mystic.Orbs);
        Assert.False(Wears(Limb(alice, 1), "Canister3"));
        Assert.True((alice.transform.position - bob.transform.position).magnitude > 3.2f); // pushed away
        Assert.True(bob.Health.Value < before); // the orb's bolt
    }

    [Fact]
    public void MysticBlastIsReflectedByAParry()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Mystic");
        // Bob stands 12 units ahead and turned to face her, so her blast travels toward him.
        bob.Teleport(alice.transform.position + alice.transform.forward * 12f, alice.transform.rotation * Quaternion.Euler(0, 180, 0));
        Press("heavy", "ability");
        Do("wait 1.3");
        MysticBlast blast = Object.FindObjectOfType<MysticBlast>();
        // A parry from Bob makes Bob the blast's source, and the reflected blast then hurts Alice.
        blast.ProcessDamage(0, Chroma.Parry, 0, bob);
        Assert.Same(bob, blast.Source);
        Do("wait 1");
        Assert.True(alice.Health.Value < alice.MaxHealth);
    }

    [Fact]
    public void SparkSlamPushesBackflipRetreatsSlideAdvances()
    {
        (PlayerControls alice, PlayerControls bob) = Duel("Spark");
        // Ahead is her position measured along her own forward axis, so moving forward raises it
        // and moving back lowers it.
        float Ahead() => Vector3.Dot(alice.transform.position, alice.transform.forward);
        float start = Ahead();
        Press("heavy", "ability");
        Do("wait 1.5");
        // The slam costs Bob two points and moves her forward; the backflip moves her back by more
        // than 0.5, and the slide moves her forward by more than 0.5.
        Assert.Equal(bob.MaxHealth - 2, bob.Health.Value);
        Assert.True(Ahead() > start);
        start = Ahead();
        Press("parry", "ability");
        Do("wait 1.5");
        Assert.True(Ahead() < start - 0.5f);
        start = Ahead();
        Do("press special", "release special", "wait 1.5");
        Assert.True(Ahead() > start + 0.5f);
    }

    [Fact]
    public void SparkSweepKeepsTheSprintSpeed()
    {
        (PlayerControls alice, _) = Duel("Spark");
        // Stepping back 10 units leaves room for three seconds of sprinting toward Bob.
        alice.Teleport(alice.transform.position - alice.transform.forward * 10f);
        Do("press sprint", "press move 0 1", "wait 3");
        Assert.Equal("Sprinting", alice.State.StateName);
        float speed = alice.MoveVector.magnitude;
        Press("quick", "ability");
        Assert.Equal("SweepAttacking", alice.State.StateName);
        // The sweep's imposed motion keeps the sprint speed, to two decimal places.
        Assert.Equal(speed, alice.ImposedMotion.magnitude, 2);
    }
}
