using Unity.Netcode;
using UnityEngine;

namespace CyvoLio.Halloween
{
    public sealed class TreatNetwork : MonoBehaviour
    {
        internal bool IsHost => NetworkManager.Singleton && NetworkManager.Singleton.IsHost;
    }

    public sealed class CandyBucket : MonoBehaviour
    {
        internal void Init(Obstacles.Obstacle obstacle, GameObject visual) { }
    }

    public sealed class Candy : MonoBehaviour
    {
        internal enum Kind { Rush, Sticky, Ghost }
    }
}
