// Stand-in for the game's player rig classes: a rig manager whose teleport moves its transform,
// and a physics rig whose feet, pelvis and head the host places (any of them may be missing).
using UnityEngine;

namespace Il2CppSLZ.Marrow
{
    public class RigManager
    {
        public Transform transform { get; } = new Transform();

        public void Teleport(Vector3 position, Vector3 forward, bool resetVelocity)
        {
            transform.position = position;
            transform.forward = forward.normalized;
        }
    }

    public class PhysicsRig
    {
        public GameObject feet;
        public Transform m_pelvis;
        public Transform m_head;
    }
}
