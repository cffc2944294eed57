// Stand-in for Unity Netcode (Unity.Netcode): a networked object whose owner a scene sets.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : MonoBehaviour
    {
        public bool IsLocalPlayer { get; set; }
    }
}
