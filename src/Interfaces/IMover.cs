/*
 * Motion driver contract: start and stop, per-frame update by deltaTime, direction and velocity
 * queries, and gizmo drawing.
 */
using Characters;
using UnityEngine;

namespace Interfaces
{
    public interface IMover 
    {
        public void StartMove();
        public void StopMove();
        public void Update(float deltaTime);
        public Vector2 GetDirection();
        public Vector2 GetTransformVelocity();
        
        public void OnDrawGizmos();
    }
}
