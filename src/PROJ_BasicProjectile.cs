/*
 * Moves a projectile once per physics step and sphere-casts ahead for hits. FixedUpdate calls
 * Move, which first casts over the distance the coming step will cover, then advances, aims and
 * applies gravity. Start casts backward once to catch anything the spawn point overlaps. Velocity
 * must be set through PreStart before Start runs, and hits on the source's own hierarchy are
 * ignored.
 */
using FishNet.Managing.Timing;
using Unity.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PROJ_BasicProjectile : MonoBehaviour
{
    public SERVER_EntityScript source;
    [Unity.VisualScripting.Serialize] [Header("Collisions")] public bool collisionsEnabled = true;
    public float colliderWidth = .5f;

    public LayerMask collisionMask;
    [ReadOnly] public Vector3 currentVelocity;

    public float gravityScale = 1f;

    [HideInInspector] public PreciseTick _startTick;
    [HideInInspector] public float missingTimeSeconds;

    private int life = 60 * 60;
    protected int moveTicksPassed;
    private int currentStep;
    private int stepWhenExplosionOccurred;
    private float _passedTime;

    protected virtual void Start()
    {
        checkAhead(true);
    }

    public void Move()
    {
        life--;

        currentStep++;

        checkAhead();

        // Velocity is in units per second at 60 steps a second, so each step moves a sixtieth of
        // it.
        transform.position += currentVelocity / 60f;

        transform.rotation = Quaternion.LookRotation(currentVelocity) * Quaternion.Euler(90, 0, 0);

        // With gravityScale 1, sixty steps add 0.6 downward.
        currentVelocity += .01f * gravityScale * Vector3.down;

        moveTicksPassed++;
    }

    public void PreStart(Vector3 velocity)
    {
        Debug.Log("pres" + velocity + "   " + transform.position, source);
        currentVelocity = velocity;
    }

    protected virtual void OnCollide(Vector3 pos)
    {
    }

    public void checkAhead(bool reverse = false)
    {
        var position = transform.position;
        var hits = Physics.SphereCastAll(position + (reverse ? currentVelocity.normalized * -1.5f : Vector3.zero),
            colliderWidth, currentVelocity.normalized,
            reverse ? 1.6f : currentVelocity.magnitude / 60, collisionMask);

        foreach (var hit in hits)
            if (!source.pls.recursivelyCheckIfTargetIsSource(hit.transform))
                OnCollide(position);
    }

    private void FixedUpdate()
    {
        Move();
    }
}
