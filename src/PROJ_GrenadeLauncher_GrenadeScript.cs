/*
 * Grenade projectile that explodes once on its first hit. Start stops physics contact with the
 * source's head and body colliders. OnCollide spawns the explosion at the grenade's position,
 * destroys the grenade and hands the explosion its source, while LateUpdate spins the visual
 * child.
 */
using FishNet.Managing.Timing;
using UnityEngine;

public class PROJ_GrenadeLauncher_GrenadeScript : PROJ_BasicProjectile
{
    public Transform child;
    public SERVER_ExplosionScript explosionObj;
    private bool expended;


    protected override void Start()
    {
        base.Start();

        Physics.IgnoreCollision(source.pls.headCollider, GetComponent<Collider>());
        Physics.IgnoreCollision(source.pls.bodyCollider, GetComponent<Collider>());
    }

    public bool recursivelyCheckIfTargetIsSource(Transform target)
    {
        if (target == null)
            return false;

        if (target == source.transform)
            return true;

        return recursivelyCheckIfTargetIsSource(target.parent);
    }

    protected override void OnCollide(Vector3 pos)
    {
        base.OnCollide(pos);

        // One cast can report several hits in a step, and this flag keeps it to one explosion.
        if (expended)
            return;

        expended = true;
        print(transform.position + " " + currentVelocity + " " + missingTimeSeconds + " " + pos);
        Debug.Log("colliding at time: " + source.TimeManager.GetPreciseTick(TickType.Tick) +
                  "source pos: " + source.transform.position + " grenade pos: " + transform.position + " g ticks: " +
                  moveTicksPassed, source);
        var explosion = Instantiate(explosionObj, pos, Quaternion.identity);
        Destroy(gameObject);
        // Destroy and the explosion's Start both wait, so the source is set before Explode reads
        // it.
        explosion.source = source;
    }

    public void LateUpdate()
    {
        child.Rotate(0, 800 * Time.deltaTime, 0);
    }
}
