using System.Collections.Generic;
using FishNet.Object;

public class PredictableNetworkBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Registry shared by every instance; Awake adds this instance and OnDestroy removes it.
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

    protected void Awake()
    {
        PredictableNetworkBehaviours.Add(this);
    }

    protected void FixedUpdate()
    {
        // The first registered instance steps them all, once a tick.
        if (PredictableNetworkBehaviours[0] == this)
            foreach (var p in PredictableNetworkBehaviours.ToArray())
                p.PredictionStep();
    }

    protected void OnDestroy()
    {
        PredictableNetworkBehaviours.Remove(this);
    }
}
