// The start, playing the host: builds the scene in code, fires grenades and runs the engine stand-in's loop (README.md).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Grenade = PROJ_GrenadeLauncher_GrenadeScript;

// Server unless the second argument is exactly "client"; with arguments "3 client" all three
// entities are made client-only.
var onServer = args.Length < 2 || args[1] != "client";
Scene.Build();
// The shooter is a player owned by this process's client, and the target is a player owned
// elsewhere.
var shooter = Scene.Entity("shooter", new Vector3(0, 1, 0), true, true, onServer);
var target = Scene.Entity("target", new Vector3(4, 1, 0), true, false, onServer);
// The target's first weapon starts one round into its six-round magazine, so the printed ammo
// shows whether a respawn refilled it.
target.pls.weapon0.currentAmmo = 1;
// Not a player, and placed under the floor, whose top is at y 0; the tests show an entity at y -11
// losing 10 health a step.
var fallen = Scene.Entity("dummy", new Vector3(0, -11, 30), false, false, onServer);
var prefab = Scene.Grenade();
// The first argument is the shot count, default 1. It is parsed again on every check, and a
// non-number throws FormatException.
for (var shot = 1; shot <= (args.Length > 0 ? int.Parse(args[0]) : 1); shot++)
{
    // Launch spot: (0, 1, 0) + (1, 0, 0) × 0.8 + (0, 0.5, 0) = (0.8, 1.5, 0), clear of the
    // shooter's unit-wide body.
    var grenade = Scene.Fire(prefab, shooter, new Vector3(30, 0, 0));
    while (grenade != null || GameObject.FindGameObjectsWithTag("Explosion").Length > 0) Engine.Step();
    Console.WriteLine($"after shot {shot}, tick {Time.frameCount}:");
    // Non-players have no player script, so the knockback, ammo and kill part is left off for the
    // dummy.
    foreach (var e in new[] { shooter, target, fallen })
        Console.WriteLine($"  {e.entityName}: health {e.health.Value} at {e.transform.position}, iframes {e.S_iframes}, bars " +
            $"{e.healthBar.value:F2} {e.healthBarFollow.value:F2} {(e.healthBarFill.color == Color.cyan ? "cyan" : "red")}" +
            (e.pls is not { } p ? "" : $", knockback {p.explosiveVelocity}, ammo {p.weapon0.currentAmmo} {p.weapon1.currentAmmo}" +
                $", kills {SERVER_GameManagementScript.Instance.kills.GetValueOrDefault(p)}"));
}

public static class Scene
{
    // Game management, client settings, a map with two free-for-all respawn points, and a floor whose top is y = 0.
    public static void Build()
    {
        // Clears every object and the tick count first, so a second Build starts from an empty
        // world.
        Engine.Reset();
        var world = new GameObject("world");
        // Each of these sets its static Instance in Awake, which AddComponent runs at once.
        world.AddComponent<SERVER_GameManagementScript>();
        world.AddComponent<CLIENT_ClientSettingsScript>();
        var map = world.AddComponent<SERVER_MapScript>();
        foreach (var z in new[] { -.5f, .5f })
        {
            // Index ^1 is the transform just added; the two points sit at x 4, z ±0.5.
            map.respawns_FFA.Add(new GameObject("respawn").transform);
            map.respawns_FFA[^1].position = new Vector3(4, 0, z);
        }
        var floor = new GameObject("floor").AddComponent<BoxCollider>();
        // A centre at y -0.5 with height 1 puts the top at 0. Layer 0 is the bit that both
        // groundMask value 1 and the grenade mask select.
        floor.transform.position = new Vector3(0, -.5f, 0);
        floor.size = new Vector3(100, 1, 100);
    }

    // An entity two units tall on layer 3 with health bars; a player also gets its script, a head and two weapons.
    // A client-only entity starts with the health the server would sync.
    public static SERVER_EntityScript Entity(string name, Vector3 position, bool player, bool owner, bool onServer)
    {
        // Layer 3 is in the grenade's collision mask, so grenades hit entities.
        var body = new GameObject(name) { layer = 3 };
        body.transform.position = position;
        // Height 2 centred at the entity's y puts the feet of an entity at y 1 on the floor top.
        body.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        var entity = body.AddComponent<SERVER_EntityScript>();
        (entity.entityName, entity.IsOwner, entity.IsServerInitialized) = (name, owner, onServer);
        if (!onServer) entity.health.Value = entity.maxHealth;
        entity.healthBar = body.AddComponent<Slider>();
        entity.healthBarFollow = body.AddComponent<Slider>();
        entity.healthBarFill = body.AddComponent<Image>();
        if (!player) return entity;

        body.tag = "Player";
        var pls = entity.pls = body.AddComponent<PLAYER_PlayerScript>();
        (pls.escr, pls.IsOwner, pls.IsServerInitialized) = (entity, owner, onServer);
        // Value 1 selects layer 0 only, the floor's layer, so other entities on layer 3 are not
        // ground.
        pls.groundMask = new LayerMask { value = 1 };
        // GetComponent returns the first collider, the body box added above, not the head added
        // next.
        pls.bodyCollider = body.GetComponent<Collider>();
        var head = body.AddComponent<BoxCollider>();
        (head.center, head.size) = (new Vector3(0, .75f, 0), new Vector3(.5f, .5f, .5f));
        pls.headCollider = head;
        pls.weapon0 = body.AddComponent<PLAYER_WeaponScript>();
        // Both weapons start full, with six rounds and thirty.
        pls.weapon0.currentAmmo = pls.weapon0.wv_magazineSize = 6;
        pls.weapon1 = body.AddComponent<PLAYER_WeaponScript>();
        pls.weapon1.currentAmmo = pls.weapon1.wv_magazineSize = 30;
        return entity;
    }

    // The grenade prefab, on layer 7, and the explosion prefab that it spawns, both left inactive.
    public static Grenade Grenade()
    {
        var blast = new GameObject("explosion") { tag = "Explosion" };
        var explosion = blast.AddComponent<SERVER_ExplosionScript>();
        explosion.explosionParticles.Add(new GameObject("particles").AddComponent<ParticleSystem>());
        // Parenting makes the particles a child, so Instantiate copies them together with the
        // blast.
        explosion.explosionParticles[0].transform.parent = blast.transform;
        explosion.explosionAudioSource = blast.AddComponent<AudioSource>();
        explosion.explosionSound = new AudioClip { name = "boom" };
        (explosion.wv_explosionSize, explosion.wv_explosionLength, explosion.wv_explosionWidthMultiplier) = (3, .5f, 6);
        (explosion.wv_damage, explosion.wv_selfDamage) = (40, 10);
        (explosion.wv_explosionKnockback, explosion.wv_selfExplosionKnockback) = (.5f, .3f);
        // Inactive objects are skipped by stepping and by the tag search, so the prefab neither
        // runs nor keeps the run loop going.
        blast.SetActive(false);

        var body = new GameObject("grenade") { layer = 7 };
        body.AddComponent<BoxCollider>().size = new Vector3(.3f, .3f, .3f);
        var grenade = body.AddComponent<Grenade>();
        grenade.child = new GameObject("model").transform;
        grenade.child.parent = body.transform;
        grenade.explosionObj = explosion;
        // Bits 0 and 3 select the floor and entity layers, value 9.
        grenade.collisionMask = new LayerMask { value = 1 | 1 << 3 };
        // Inactive like the blast, so only the copies made by Fire move.
        body.SetActive(false);
        return grenade;
    }

    public static Grenade Fire(Grenade prefab, SERVER_EntityScript shooter, Vector3 velocity)
    {
        // Instantiate copies the whole grenade object and returns the copy's script. explosionObj
        // points outside that object, so the copy still points to the prefab blast.
        var grenade = UnityEngine.Object.Instantiate(prefab,
            shooter.transform.position + velocity.normalized * .8f + new Vector3(0, .5f, 0), Quaternion.identity);
        // The source is set on the copy before PreStart is called with the launch velocity.
        grenade.source = shooter;
        grenade.PreStart(velocity);
        return grenade;
    }
}
