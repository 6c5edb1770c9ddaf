using System.Collections.Generic;
using FishNet.Object;
using Unity.Collections;
using UnityEngine;

public class SERVER_colliderForwardScript : NetworkBehaviour
{
    [ReadOnly] public List<Collider> hits = new();
    public LayerMask layerMask;

    private void OnTriggerEnter(Collider other)
    {
        // Counts only layers whose bit is set in the mask; layer 3 tests bit value 8.
        if ((layerMask.value & 1 << other.gameObject.layer) == 1 << other.gameObject.layer)
            hits.Add(other);
    }

    private void OnTriggerExit(Collider other)
    {
        // Exit uses the same mask test as enter, so a layer-filtered collider is never added or
        // removed alone.
        if ((layerMask.value & 1 << other.gameObject.layer) == 1 << other.gameObject.layer)
            hits.Remove(other);
    }

    public bool hasHits()
    {
        // A collider destroyed or disabled inside the trigger gets no exit, so it is dropped here.
        hits.RemoveAll(h => h == null || !h.enabled || !h.gameObject.activeInHierarchy);
        return hits.Count > 0;
    }
}
