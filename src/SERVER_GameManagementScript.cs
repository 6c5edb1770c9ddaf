/*
 * Counts kills per player through the static instance set in Awake; S_addKill gives a player not
 * seen before a count of one.
 */
using System.Collections.Generic;
using UnityEngine;

public class SERVER_GameManagementScript : MonoBehaviour
{
    public static SERVER_GameManagementScript Instance;
    public Dictionary<PLAYER_PlayerScript, int> kills = new();

    private void Awake()
    {
        Instance = this;
    }

    public void S_addKill(PLAYER_PlayerScript player)
    {
        kills[player] = kills.GetValueOrDefault(player) + 1;
    }
}
