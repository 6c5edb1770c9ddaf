/*
 * Holds the free-for-all respawn points; the last awakened instance is kept static.
 */
using System.Collections.Generic;
using UnityEngine;

public class SERVER_MapScript : MonoBehaviour
{
    public static SERVER_MapScript Instance;
    public List<Transform> respawns_FFA = new();

    private void Awake()
    {
        Instance = this;
    }
}
