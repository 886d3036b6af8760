/*
 * Stand-in for the game's own classes that HealOnKill reads: the player's health and each enemy's.
 */
using UnityEngine;

namespace Il2Cpp
{
    public class PlayerHealthManager : MonoBehaviour
    {
        public float health;
        public float startHealth;
    }
}

namespace Il2CppActiveRagdoll
{
    public class StickHealth : MonoBehaviour
    {
        public bool isDead;
    }
}
