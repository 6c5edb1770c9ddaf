using System.Collections.Generic;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

public class PredictableNetworkBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Registry shared by every instance; OnDestroy removes this instance, but nothing shown here
    /// adds to it.
    /// </summary>
    public static List<PredictableNetworkBehaviour> PredictableNetworkBehaviours = new();

    public bool isReconciling;

    public virtual void PredictionStep()
    {
    }

    public virtual void Reconcile()
    {
        // Overrides that call the base end the reconcile by clearing the flag.
        isReconciling = false;
    }

    public virtual void CapturePosition()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected void OnDestroy()
    {
        PredictableNetworkBehaviours.Remove(this);
    }
}
