/*
 * Plain ammo holder: a magazine size and current rounds, both set by callers.
 */
using UnityEngine;

public class PLAYER_WeaponScript : MonoBehaviour
{
    public int wv_magazineSize;
    public int currentAmmo;
}
