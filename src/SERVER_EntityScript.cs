/*
 * Keeps an entity's health on the server and shows it in health bars on every peer. S_Damage
 * lowers the synced health unless invulnerability frames remain. On a player's death it awards the
 * kill, refills health and ammo, queues a teleport to a random free-for-all spawn and grants 60
 * invulnerability ticks, which setIFrames also sends to observers. LateUpdate drives the bars from
 * the synced value, and the owner forwards each change as a fraction of max health.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SERVER_EntityScript : NetworkBehaviour
{
    public string entityName;
    public float maxHealth = 100;

    [SerializeField] private float i_health;
    public readonly SyncVar<float> health = new();

    public int S_iframes;
    private int S_combatTimer;

    [Unity.VisualScripting.Serialize] [Header("objectRefs")]
    public Slider healthBar;

    public Image healthBarFill;
    public Slider healthBarFollow;
    public float healthBarSliderFollowSpeed = 1;

    [ReadOnly] public float sliderCache;
    [ReadOnly] public Vector3 lerp3_sliderCache;

    [ReadOnly] public PLAYER_PlayerScript pls;

    [ReadOnly] public SERVER_EntityScript killCredit;

    public ParticleSystem headshotParticleSystem;

    public void SetHealth(float value)
    {
        health.Value = value;
    }

    public void setIFrames(int newValue)
    {
        S_iframes = newValue;
        receiveIFrames_RPC(newValue);
    }

    [ObserversRpc]
    public void receiveIFrames_RPC(int newValue)
    {
        S_iframes = newValue;
    }

    public override void OnStartServer()
    {
        health.Value = maxHealth;
    }

    public override void OnStartClient()
    {
        if (IsOwner)
            health.OnChange += sendDamage;
    }

    public virtual void S_Damage(float damage, SERVER_EntityScript source)
    {
        S_combatTimer = 0;
        if (S_iframes > 0)
            return;
        // Self-damage such as falling keeps the earlier attacker, so they still earn the kill.
        if (source != this)
            killCredit = source;
        SetHealth(health.Value - damage);

        if (health.Value <= 0)
        {
            SetHealth(0);

            if (pls != null)
            {
                if (killCredit != null)
                    SERVER_GameManagementScript.Instance.S_addKill(killCredit.pls);
                SetHealth(maxHealth);
                S_combatTimer = 0;
                pls.S_teleportQueue = SERVER_MapScript.Instance.respawns_FFA[
                                          Random.Range(0, SERVER_MapScript.Instance.respawns_FFA.Count)].position +
                                      new Vector3(0, 1, 0);

                pls.S_isTeleporting = true;
                pls.weapon0.currentAmmo = pls.weapon0.wv_magazineSize;
                pls.weapon1.currentAmmo = pls.weapon1.wv_magazineSize;
                setIFrames(60);
                killCredit = null;
            }

            if (entityName == "dummy")
                setIFrames(100);
        }
    }

    public void S_SpawnHeadshotParticles()
    {
        if (headshotParticleSystem != null)
            headshotParticleSystem.Play();
    }

    public void S_Heal(float heal)
    {
        SetHealth(Mathf.Clamp(health.Value + heal, 0, maxHealth));
    }

    public virtual void FixedUpdate()
    {
        // Counts down on every peer before the server check, so clients also tick down the value
        // received by RPC.
        S_iframes -= 1;
        if (!IsServerInitialized)
            return;
        S_combatTimer -= 1;

        // The dummy heals 1% of max health per step while invulnerable, or once 200 steps pass
        // without damage.
        if (entityName == "dummy")
        {
            if (S_iframes > 0)
                S_Heal(maxHealth * .01f);

            if (S_combatTimer < -200)
                S_Heal(maxHealth * .01f);
        }

        if (transform.position.y < -10)
            S_Damage(10, this);
    }

    public void LateUpdate()
    {
        i_health = health.Value;
        var n = health.Value / maxHealth;

        // A drop restarts the follow bar's lerp from the old bar value to the new one. With speed
        // 1, a fall from 1.0 to 0.6 is caught up in one second.
        if (n < healthBar.value) lerp3_sliderCache = new Vector3(0, healthBar.value, n);

        lerp3_sliderCache.x += Time.deltaTime * healthBarSliderFollowSpeed;

        healthBarFollow.value = Mathf.Lerp(lerp3_sliderCache.y, lerp3_sliderCache.z, lerp3_sliderCache.x);
        healthBar.value = n;

        if (healthBarFill != null)
        {
            if (S_iframes > 0)
                healthBarFill.color = Color.cyan;
            else
                healthBarFill.color = Color.red;
        }
    }

    public void sendDamage(float prev, float next, bool asServer)
    {
        // Passes the fraction lost: 100 to 70 with max 100 gives 0.3, and a heal gives a negative
        // value.
        pls.TakeDamage((prev - next) / maxHealth);
    }
}
