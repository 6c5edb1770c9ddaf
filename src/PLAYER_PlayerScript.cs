using System.Collections.Generic;
using System.Linq;
using FishNet.Managing.Timing;
using UnityEngine;

public class PLAYER_PlayerScript : PredictableNetworkBehaviour
{
    public SERVER_EntityScript escr;
    public Collider headCollider;
    public Collider bodyCollider;
    public PLAYER_WeaponScript weapon0;
    public PLAYER_WeaponScript weapon1;
    public LayerMask groundMask;

    public Vector3 velocity;
    public Vector3 explosiveVelocity;

    public Vector3 S_teleportQueue;
    public bool S_isTeleporting;

    // Knockback that a client predicts for its own blasts, by the tick they happened on.
    public Dictionary<uint, List<cacheExplosion>> explosionCache = new();

    public PreciseTick CurrentPreciseTick => TimeManager.GetPreciseTick(TickType.Tick);

    public record cacheExplosion(int type, Vector3 projectilePosition, PLAYER_PlayerScript player,
        SERVER_EntityScript source, bool doDamage, float selfKnockback, float knockback, bool isSource);

    public override void PredictionStep()
    {
        // The server carries out a queued respawn teleport on the player's next tick.
        if (IsServerInitialized && S_isTeleporting)
        {
            transform.position = S_teleportQueue;
            S_isTeleporting = false;
        }

        // Blasts queued under this tick are applied with their own arguments, then dropped.
        if (explosionCache.Remove(CurrentPreciseTick.Tick, out var explosions))
            foreach (var e in explosions)
                SERVER_ExplosionScript.simulateExplosion(e.type, e.projectilePosition, e.player, e.source, e.doDamage,
                    e.selfKnockback, e.knockback, e.isSource);
    }

    public bool recursivelyCheckIfTargetIsSource(Transform target)
    {
        return target != null && (target == transform || recursivelyCheckIfTargetIsSource(target.parent));
    }

    public bool isGrounded()
    {
        // A short sweep down from the feet; the player's own colliders are not ground.
        var feet = transform.position - new Vector3(0, transform.localScale.y, 0);
        return Physics.SphereCastAll(feet, .2f, Vector3.down, .1f, groundMask)
            .Any(hit => !recursivelyCheckIfTargetIsSource(hit.transform));
    }

    public void TakeDamage(float damage)
    {
        // The owner's hit feedback: the share of max health lost, negative for a heal.
        Debug.Log("hit feedback: " + damage, this);
    }
}
