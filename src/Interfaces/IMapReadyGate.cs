using System;

namespace Interfaces
{
    /// <summary>
    /// One-shot "map is ready" latch, re-armed by Reset.
    /// </summary>
    public interface IMapReadyGate
    {
        bool IsReady { get; }
        event Action OnReady;
        void Reset();
        void MarkReady();
    }
}
