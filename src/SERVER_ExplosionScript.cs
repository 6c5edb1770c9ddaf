/*
 * Spawns an explosion's effects and knockback, then grows and removes its collider object. Start
 * scales and unparents the particles and calls Explode, which plays them and the sound and checks
 * every Player-tagged object within wv_explosionSize. On the server each hit player gets knockback
 * and damage at once. Elsewhere the hit is stored in the source player's explosionCache under the
 * current tick. FixedUpdate then scales the object up over wv_explosionLength seconds and destroys
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class SERVER_ExplosionScript : MonoBehaviour
{
    public List<ParticleSystem> explosionParticles = new();
    public SERVER_EntityScript source;
    public AudioClip explosionSound;
    public float explosionSoundVolume = .5f;
    public AudioSource explosionAudioSource;
    public Transform explosiveCollider;
    [FormerlySerializedAs("explosionSize")] public float wv_explosionSize = 0.5f;
    [FormerlySerializedAs("explosionLength")] public float wv_explosionLength;
    [FormerlySerializedAs("explosionWidthMultiplier")] public float wv_explosionWidthMultiplier;
    [FormerlySerializedAs("damage")] public float wv_damage;
    [FormerlySerializedAs("selfDamage")] public float wv_selfDamage;
    [FormerlySerializedAs("explosionKnockback")] public float wv_explosionKnockback;
    public float wv_selfExplosionKnockback;
    public Vector3 sizeLerpXZ;
    

    private void Start()
    {
        foreach (var f_particleSystem in explosionParticles)
        {
            var f_mainModule = f_particleSystem.main;
            f_mainModule.scalingMode = ParticleSystemScalingMode.Local;
            f_particleSystem.transform.localScale *= wv_explosionSize;
            // Unparenting lets the particles keep playing after this object is destroyed, and
            // Local scaling makes the scale change apply.
            f_particleSystem.transform.parent = null;
        }

        Explode();
    }

    private void FixedUpdate()
    {
        if (sizeLerpXZ.z > 1)
            Destroy(gameObject);

        if (sizeLerpXZ.z < 0)
            return;
        
        // The z component is progress from 0 to 1. With length 0.5 and a 0.02 step it rises 0.04 a
        // step, passes 1 after about 26 steps, and the object is destroyed on the next step.
        sizeLerpXZ.z += Time.fixedDeltaTime / wv_explosionLength;
        var scale = sizeLerpXZ.z * wv_explosionWidthMultiplier;
        transform.localScale = new Vector3(scale, scale, scale);
    }

    protected virtual void Explode()
    {
        foreach (var f_particleSystem in explosionParticles) f_particleSystem.Play();
        
        sizeLerpXZ = new Vector3(0, 1, 0);

        explosionAudioSource.PlayOneShot(explosionSound,
            explosionSoundVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume);

        print(transform.position);
        foreach (var obj in GameObject.FindGameObjectsWithTag("Player"))
        {
            var player = obj.GetComponent<PLAYER_PlayerScript>();

            var thisPos = transform.position;
            var playerPos = player.transform.position - new Vector3(0, player.transform.localScale.y, 0);
            // A player counts if its position, or a point lowered by its height scale, is within
            // range.
            if (Vector3.Distance(player.transform.position, thisPos) < wv_explosionSize ||
                Vector3.Distance(playerPos, thisPos) < wv_explosionSize)
            {
                var isSource = source.pls.recursivelyCheckIfTargetIsSource(player.transform);

                if (source.IsServerInitialized)
                {
                    
                    // The source player gets selfKnockback and wv_selfDamage instead of the
                    // regular values.
                    simulateExplosion(0, transform.position, player, source, source.IsServerInitialized,
                        wv_selfExplosionKnockback, wv_explosionKnockback, isSource);
                    player.escr.S_Damage(isSource ? wv_selfDamage : wv_damage, source);
                }
                else
                {
                    var ct = source.pls.CurrentPreciseTick.Tick;

                    if (!source.pls.explosionCache.ContainsKey(ct))
                        source.pls.explosionCache.Add(ct, new List<PLAYER_PlayerScript.cacheExplosion>());

                    // Several explosions in one tick share that tick's list, which is created on
                    // first use.
                    source.pls.explosionCache[ct].Add(new PLAYER_PlayerScript.cacheExplosion(0, transform.position, player,
                        source, false, wv_selfExplosionKnockback, wv_explosionKnockback, isSource));
                }
            }
        }
    }

    public static void simulateExplosion(int type, Vector3 projectilePosition, PLAYER_PlayerScript player,
        SERVER_EntityScript source, bool doDamage, float selfKnockback, float knockback, bool isSource)
    {
        if (type == 0)
        {
            var direction = player.transform.position - new Vector3(0, player.transform.localScale.y, 0) -
                            projectilePosition;

            if (player.isGrounded())
                player.transform.position = new Vector3(0, .18f, 0) + player.transform.position;

            // The old push is halved, and the new one adds 60% of its size. An old magnitude of 10
            // with knockback 20 leaves 5, plus 26 along the direction.
            var magMul = player.explosiveVelocity.magnitude * 0.6f;
            player.explosiveVelocity *= .5f;
            player.explosiveVelocity +=
                direction.normalized * ((isSource ? selfKnockback : knockback) + magMul);
            // Vertical velocity keeps only 30%, damping any fall or jump.
            player.velocity.y *= .3f;
        }
    }
}
