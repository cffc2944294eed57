// Stand-in for the game's player classes: plain behaviours that the plug-in only looks up.
using UnityEngine;

public class PlayerController : MonoBehaviour
{
}

public class PlayerNetworking : MonoBehaviour
{
}
