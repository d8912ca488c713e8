// Stand-in for RootMotion.Dynamics.PuppetMaster, a ragdoll asset that no registry serves: plain. It holds the
// puppet's settings; while active and fully pinned it holds each muscle's body at its target, at rest.
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class Muscle
    {
        public Rigidbody rigidbody;
        public Transform target;
    }

    public class PuppetMaster : MonoBehaviour
    {
        public enum Mode { Active, Disabled }
        public enum State { Alive }

        public Transform targetRoot;
        public Muscle[] muscles;
        public float pinWeight = 1f, mappingWeight = 1f;
        public Mode mode;
        public State state;

        void Update()
        {
            if (mode != Mode.Active || pinWeight < 1f) return;
            foreach (var muscle in muscles)
            {
                muscle.rigidbody.position = muscle.target.position;
                muscle.rigidbody.velocity = muscle.rigidbody.angularVelocity = Vector3.zero;
            }
        }
    }
}
