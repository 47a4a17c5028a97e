// Stand-in for the racing game's own types (namespaces Obstacles, Player, Game) that the plug-in reads.
// The start fills them in: players, cars, the game state.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace Obstacles
{
    public class Obstacle : NetworkBehaviour
    {
        public bool Destroyed;
        public NetworkVariable<int> playerInfosIndex = new NetworkVariable<int>();
    }

    public class ObstacleDescription { public enum ObstacleRarity { COMMON, UNCOMMON, RARE } }

    public class Ray : MonoBehaviour { public GameObject rayHitObject; }
}

namespace Player
{
    public class PlayerInfo : NetworkBehaviour
    {
        public NetworkVariable<int> playerIndex = new NetworkVariable<int>(), lives = new NetworkVariable<int>(3);
        public NetworkVariable<bool> isDead = new NetworkVariable<bool>(), finishedRace = new NetworkVariable<bool>();
        public SphereCarController controller;
    }

    /// <summary>The car's physics sphere: a Rigidbody on the same object, and the car body in car.</summary>
    public class SphereCarController : MonoBehaviour
    {
        public PlayerInfo player;
        public Transform car;
        public float SphereRadius = .5f;
    }
}

namespace Game
{
    public class GameManager : MonoBehaviour
    {
        public enum GameState { IN_MENU, RACING }
        public static GameManager instance;
        public static List<Player.PlayerInfo> Players = new List<Player.PlayerInfo>();
        public GameState state;
        void Awake() { instance = this; Players.Clear(); }
    }
}
