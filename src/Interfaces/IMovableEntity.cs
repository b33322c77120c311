/*
 * Extends entities with walking and running speeds and an attached mover.
 */
using UnityEngine;

namespace Interfaces
{
    public interface IMovableEntity : IEntity
    {
        public float WalkingSpeed { get; }
        public float RunningSpeed { get; }
        
        public IMover GetMover();
    }
}
