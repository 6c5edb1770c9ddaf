/*
 * Xunit tests that build scenes with Scene, drive the engine step by step and check grenade flight
 * and bursts, explosion knockback and damage, entity damage, death, respawn and health bars, the
 * trigger forwarder and a bit helper. SceneTests sets up two players on one floor and runs one
 * step so their Start runs. Only then does it send console output to a writer, so printing during
 * setup is not in what the tests read. Blast spawns an explosion directly, without a grenade,
 * between the two players.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in world is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTests
{
    protected SERVER_EntityScript shooter, target;
    protected readonly StringWriter output = new();

    protected void Players(bool onServer = true)
    {
        Scene.Build();
        shooter = Scene.Entity("shooter", new Vector3(0, 1, 0), true, true, onServer);
        target = Scene.Entity("target", new Vector3(4, 1, 0), true, false, onServer);
        // One step runs Start on the new behaviours before any test acts.
        Engine.Step();
        Console.SetOut(output);
    }

    protected SERVER_ExplosionScript Blast()
    {
        // At (2, 1.5, 0) the blast is 2 units along x from both the shooter at (0, 1, 0) and the
        // target at (4, 1, 0), and half a unit above their centres.
        var blast = UnityEngine.Object.Instantiate(Scene.Grenade().explosionObj, new Vector3(2, 1.5f, 0), Quaternion.identity);
        blast.source = shooter;
        return blast;
    }
}

public class ProjectileTests : SceneTests
{
    [Fact]
    public void Projectile_moves_turns_falls_and_hits_its_mask_but_not_its_shooter()
    {
        Players();
        var grenade = Scene.Fire(Scene.Grenade(), shooter, new Vector3(30, 0, 0));
        Engine.Step();
        // x is the 0.8 launch spot plus 30 × 1/60 = 1.30, and y is the shooter's 1 plus the 0.5
        // launch height.
        Assert.Equal("(1.30, 1.50, 0.00) (30.00, -0.01, 0.00)", $"{grenade.transform.position} {grenade.currentVelocity}");
        Assert.Equal(Quaternion.LookRotation(new Vector3(1, 0, 0)) * Quaternion.Euler(90, 0, 0), grenade.transform.rotation);
        for (var i = 0; i < 4; i++) Engine.Step();
        Assert.True(grenade == null);
    }

    [Fact]
    public void Grenade_ignores_its_shooter_spins_and_bursts_once_where_it_hit()
    {
        Players();
        // Layer 5 is outside the grenade mask (layers 0 and 3), so the glass is not a layer the
        // grenade is set to hit.
        new GameObject("glass") { layer = 5 }.AddComponent<BoxCollider>().transform.position = new Vector3(2, 1.5f, 0);
        var grenade = Scene.Fire(Scene.Grenade(), shooter, new Vector3(30, 0, 0));
        var model = grenade.child;
        Engine.Step();
        Assert.Contains((shooter.pls.headCollider, grenade.GetComponent<Collider>()), Physics.ignored);
        Assert.Contains((shooter.pls.bodyCollider, grenade.GetComponent<Collider>()), Physics.ignored);
        // One step of spin is 800 degrees a second times 1/60 s about y, on the model child only.
        Assert.Equal(Quaternion.Euler(0, 800 * Time.deltaTime, 0), model.rotation);
        for (var i = 0; i < 4; i++) Engine.Step();
        var blast = Assert.Single(GameObject.FindGameObjectsWithTag("Explosion")).GetComponent<SERVER_ExplosionScript>();
        // 2.8 is the launch x of 0.8 plus four steps of 0.5.
        Assert.Equal((2.8f, shooter), (blast.transform.position.x, blast.source));
        Assert.True(model == null);
    }
}

public class ExplosionTests : SceneTests
{
    [Fact]
    public void Server_blast_pushes_and_damages_players_in_range_the_shooter_by_self_damage()
    {
        Players();
        // At x 20 this player is far outside a size-3 blast at x 2, so its health stays 100.
        var far = Scene.Entity("far", new Vector3(20, 1, 0), true, false, true);
        CLIENT_ClientSettingsScript.Instance.cv_globalVolume = .5f;
        // Raised so its feet are 2 above the floor, which makes it not grounded, so the blast does
        // not lift it.
        shooter.transform.position = new Vector3(0, 3, 0);
        (target.pls.velocity, target.pls.explosiveVelocity) = (new Vector3(0, -1, 0), new Vector3(0, 10, 0));
        var blast = Blast();
        var particles = blast.explosionParticles[0];
        Engine.Step();
        Assert.Contains("sound boom at volume 0.25", output.ToString());
        Assert.True(particles.isPlaying && particles.transform.parent == null && particles.transform.localScale.x == 3);
        // Target 100 − 40 damage = 60; shooter 100 − 10 self damage = 90.
        Assert.Equal((60f, 90f, 100f), (target.health.Value, shooter.health.Value, far.health.Value));
        // Only the grounded target is lifted; knockback is half the old plus the push with 60% of the old size.
        Assert.Equal("(4.00, 1.18, 0.00) (0.00, -0.30, 0.00) (5.20, 1.10, 0.00) (0.00, 3.00, 0.00) (-0.29, 0.07, 0.00)",
            $"{target.transform.position} {target.pls.velocity} {target.pls.explosiveVelocity} {shooter.transform.position} " +
            $"{shooter.pls.explosiveVelocity}");
        Engine.Step();
        // At 1/60 s a step, the 0.5 s length is 30 steps; the expected scale is the width
        // multiplier 6 times 2/30, two steps in.
        Assert.Equal(6 * 2 / 30f, blast.transform.localScale.x, 5);
        for (var i = 0; i < 30; i++) Engine.Step();
        // After 30 more steps the length has passed and the blast is gone.
        Assert.True(blast == null);
    }

    [Fact]
    public void Client_blast_is_queued_and_applied_by_the_shooters_prediction_step_without_damage()
    {
        // Client-only players: blasts are expected to give knockback but no damage.
        Players(false);
        target.setIFrames(5);
        Blast();
        Engine.Step();
        // Entries queued under this tick have already been removed by the shooter's prediction
        // step within the same step.
        Assert.Empty(shooter.pls.explosionCache);
        // The 5 iframes have counted down once, to 4; both players keep health 100, as no damage
        // is done off the server.
        Assert.Equal("(0.40, -0.30, 0.00) (-0.24, -0.18, 0.00) 100 100 4", $"{target.pls.explosiveVelocity} " +
                     $"{shooter.pls.explosiveVelocity} {target.health.Value} {shooter.health.Value} {target.S_iframes}");
        // Destroy only queues the object; the next step removes it, and with it the player from
        // the prediction list.
        UnityEngine.Object.Destroy(target.gameObject);
        Engine.Step();
        Assert.DoesNotContain(target.pls, PredictableNetworkBehaviour.PredictableNetworkBehaviours);
    }
}

public class EntityTests : SceneTests
{
    [Fact]
    public void Damage_credits_others_heal_clamps_and_iframes_block_until_counted_down()
    {
        Players();
        target.S_Damage(30, shooter);
        // Self damage leaves the kill credit with the shooter: 100 − 30 − 10 = 60.
        target.S_Damage(10, target);
        Assert.Equal((shooter, 60f), (target.killCredit, target.health.Value));
        // 60 + 50 is clamped to the 100 maximum.
        target.S_Heal(50);
        target.setIFrames(2);
        target.S_Damage(30, shooter);
        Assert.Equal(100, target.health.Value);
        // Two steps count the two iframes down, so the next hit lands: 100 − 30 = 70.
        Engine.Step();
        Engine.Step();
        target.S_Damage(30, shooter);
        Assert.Equal(70, target.health.Value);
    }

    [Fact]
    public void Killed_player_credits_its_killer_and_respawns_whole_refilled_invulnerable_and_moved()
    {
        Players();
        target.pls.weapon0.currentAmmo = target.pls.weapon1.currentAmmo = 0;
        target.S_Damage(30, shooter);
        // The killing blow is self damage, yet the kill goes to the shooter, who holds the credit.
        target.S_Damage(100, target);
        Assert.Equal((1, 100f, 60, 6, 30), (SERVER_GameManagementScript.Instance.kills[shooter.pls], target.health.Value,
            target.S_iframes, target.pls.weapon0.currentAmmo, target.pls.weapon1.currentAmmo));
        // The teleport is queued at death and carried out by the player's prediction step during
        // this step.
        Engine.Step();
        Assert.False(target.pls.S_isTeleporting);
        // Either respawn point is accepted, ending at y 1 rather than the point's own y of 0.
        Assert.Contains(target.transform.position.ToString(), new[] { "(4.00, 1.00, -0.50)", "(4.00, 1.00, 0.50)" });
    }

    [Fact]
    public void Non_players_stay_dead_a_dummy_regenerates_and_the_fallen_lose_10_a_tick()
    {
        Scene.Build();
        var dummy = Scene.Entity("dummy", new Vector3(0, 1, 10), false, false, true);
        var crate = Scene.Entity("crate", new Vector3(0, -11, 20), false, false, true);
        Engine.Step();
        // Below the floor at y -11 the crate loses 10 on the first step, and ten steps take it to
        // 0.
        Assert.Equal(90, crate.health.Value);
        for (var i = 0; i < 9; i++) Engine.Step();
        dummy.S_Damage(100, null);
        Assert.Equal((0f, -10, 0f, 100), (crate.health.Value, crate.S_iframes, dummy.health.Value, dummy.S_iframes));
        dummy.setIFrames(3);
        for (var i = 0; i < 200; i++) Engine.Step();
        Assert.Equal(2, dummy.health.Value);
        Engine.Step();
        Assert.Equal(3, dummy.health.Value);
    }

    [Fact]
    public void Health_bar_shows_the_share_follows_a_drop_and_is_cyan_only_in_iframes()
    {
        Players();
        target.S_Damage(50, shooter);
        Engine.Step();
        // The main bar is 50/100; the follow bar, starting from 1, has closed one sixtieth of the
        // 0.5 gap after one step.
        Assert.Equal((.5f, 1 - .5f / 60, Color.red), (target.healthBar.value, target.healthBarFollow.value, target.healthBarFill.color));
        target.setIFrames(5);
        Engine.Step();
        Assert.Equal(Color.cyan, target.healthBarFill.color);
    }

    [Fact]
    public void Only_the_owner_gets_hit_feedback_as_a_share_of_max_health()
    {
        Players();
        // The shooter is the owner, so only its damage and heal print: 25 of 100 max is 0.25, and
        // a heal of 10 is −0.1. The target's hit prints nothing.
        shooter.S_Damage(25, target);
        target.S_Damage(25, shooter);
        shooter.S_Heal(10);
        Assert.Equal("hit feedback: 0.25\nhit feedback: -0.1\n", output.ToString());
    }
}

public class ForwarderAndHelperTests
{
    [Fact]
    public void Trigger_lists_colliders_on_masked_layers_while_they_are_inside()
    {
        Scene.Build();
        var zone = new GameObject("zone");
        // A trigger at the origin with the forwarder; only layer 3 passes its mask.
        zone.AddComponent<BoxCollider>().isTrigger = true;
        var forward = zone.AddComponent<SERVER_colliderForwardScript>();
        forward.layerMask = new LayerMask { value = 1 << 3 };
        var inside = new GameObject("player") { layer = 3 }.AddComponent<BoxCollider>();
        // This box overlaps the zone too, but layer 4 is filtered out.
        new GameObject("other") { layer = 4 }.AddComponent<BoxCollider>();
        Engine.Step();
        Assert.Equal(new Collider[] { inside }, forward.hits);
        Assert.True(forward.hasHits());
        // At x 5 the gap between the boxes is 4, so the next step sends the exit.
        inside.transform.position = new Vector3(5, 0, 0);
        Engine.Step();
        Assert.False(forward.hasHits());
        inside.transform.position = Vector3.zero;
        Engine.Step();
        // No step runs after disabling, yet hasHits is expected to be false at once.
        inside.enabled = false;
        Assert.False(forward.hasHits());
    }

    [Fact]
    public void A_uint_becomes_32_flags_least_significant_bit_first()
    {
        // 0x80000005 has bits 0, 2 and 31 set: true, false, true, then 28 falses, then true,
        // making 32 flags.
        Assert.Equal(new[] { true, false, true }.Concat(Enumerable.Repeat(false, 28)).Append(true), Helpers.DeserializeUint(0x80000005));
    }
}
