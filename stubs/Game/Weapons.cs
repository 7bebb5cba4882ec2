// Stand-in for Stick Fight's weapon and body-part components (not the game's code): the figures the weapon preview reads, plus ResourcesManager.
using UnityEngine;

namespace LevelEditor
{
    public class ResourcesManager : MonoBehaviour
    {
        public static ResourcesManager Instance;
        public GameObject CharacterObject;   // the fighter prefab, child "Weapons" holds one child per weapon index

        private void Awake()
        {
            Instance = this;
        }
    }
}

public class Weapon : MonoBehaviour
{
    public bool isGun, isEnergyBased, isCharged, shootAllBullets, fullAuto;
    public float maxChargeTime, cd, secondsOfUse, recoil, torsoRecoil;
    public float movementMultiplier = 1f;
    public int startBullets;
    public GameObject projectile;
}

public class PunchForce : MonoBehaviour { public float damageMultiplier = 1f; }
public class Shoot : MonoBehaviour { }
public class TriggerDamage : MonoBehaviour { public float damagePerSecond; }
public class AddForceByTrigger : MonoBehaviour { public float force; }
public class SnakeAI : MonoBehaviour { public float speed = 5f; }
public class SnakeSpawner : MonoBehaviour { public GameObject snake; public int count = 3; }
public class LaserRaycast : MonoBehaviour { public float damage; }
public class ProjectileCollision : MonoBehaviour { public float damage; }
public class Explosion : MonoBehaviour { public float damage; }
public class AddFire : MonoBehaviour { }
public class SpawnObjectOnCollision : MonoBehaviour { public GameObject objectToSpawn; }
public class BluntCollision : MonoBehaviour { }
public class Head : MonoBehaviour { }
public class BodyPart : MonoBehaviour { public float multiplier = 1f; }
