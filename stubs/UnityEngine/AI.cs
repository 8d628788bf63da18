// Stand-in for Unity's navigation (UnityEngine.AI.NavMeshAgent): the agent walks its transform straight
// toward its destination at its speed each frame; there is no mesh to path on.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float acceleration = 8.0f;
        public float angularSpeed = 120.0f;
        public bool isStopped;
        public Vector3 velocity;
        Vector3 _destination;
        bool _hasPath;

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            _hasPath = true;
            return true;
        }

        void Update()
        {
            if (!_hasPath || isStopped)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 from = transform.position;
            Vector3 to = Vector3.MoveTowards(from, _destination, speed * Time.deltaTime);
            velocity = (to - from) / Time.deltaTime;
            transform.position = to;
            if (velocity.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.LookRotation(new Vector3(velocity.x, 0.0f, velocity.z));
            if (to == _destination)
                _hasPath = false;
        }
    }
}
