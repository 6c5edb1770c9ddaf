// Replacement for the FishNet networking library, which no registry serves: one process plays every part, so an RPC
// runs where it is called and a SyncVar raises OnChange where it is set.
using System;
using FishNet.Managing.Timing;

namespace FishNet.Managing.Timing
{
    public enum TickType { Tick }

    public struct PreciseTick { public uint Tick; }

    public class TimeManager { public PreciseTick GetPreciseTick(TickType tickType) => new() { Tick = (uint)UnityEngine.Time.frameCount }; }
}

namespace FishNet.Object
{
    public class ObserversRpcAttribute : Attribute { }

    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public bool IsServerInitialized = true;
        public bool IsOwner;
        public TimeManager TimeManager { get; } = new();

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }

        internal override void Spawned()
        {
            if (IsServerInitialized) OnStartServer();
            OnStartClient();
        }
    }
}

namespace FishNet.Object.Synchronizing
{
    public class SyncVar<T>
    {
        T value;
        public event Action<T, T, bool> OnChange;

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                (var prev, this.value) = (this.value, value);
                OnChange?.Invoke(prev, value, true);
            }
        }
    }
}
