/*
 * Holds the global volume and exposes the last awakened instance statically.
 */
using UnityEngine;

public class CLIENT_ClientSettingsScript : MonoBehaviour
{
    public static CLIENT_ClientSettingsScript Instance;
    public float cv_globalVolume = 1;

    private void Awake()
    {
        Instance = this;
    }
}
