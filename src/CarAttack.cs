/*
 * Handles a networked car's combat: ramming pushes, pull zones, black-hole knockouts, kill credit,
 * respawning and a steering aim assist. Each owning client checks its own collisions and triggers.
 * Effects on other cars go through a ServerRpc that relays to a ClientRpc, and only the pushed
 * car's owner changes its Rigidbody. A knockout hides the car on every client, plays a pooled
 * explosion everywhere, credits lastAttacker and calls Respawn three seconds later. Start on each
 * car keeps the allPlayers lists mutual for the nearest-car search.
 */
using Unity.Netcode;
using System.Collections.Generic;
using UnityEngine;

public class CarAttack : NetworkBehaviour
{
    CarData carData;
    CarController carController;
	
    /// <summary>
    /// Filled in Start from the CharacterSpawner; Respawn picks one entry at random.
    /// </summary>
    public Transform[] respawnPoint;
	
    /// <summary>
    /// While above zero, Explode returns at once; the owner's Update counts it down.
    /// </summary>
    private float explodeCooldown;
	
    /// <summary>
    /// Applied with ForceMode.VelocityChange, so it is a speed added to the pushed car regardless
    /// of its mass.
    /// </summary>
    public float pushBackForce = 5000f;
	public float dragForce = 100f;

	[Header("Explosion Settings")]
	public List<GameObject> explosionPool = new List<GameObject>();
	
	/// <summary>
	/// Set on every client when a push arrives; Explode credits its owner with a kill.
	/// </summary>
	public GameObject lastAttacker;
	
    /// <summary>
    /// Not clamped, so it keeps falling below zero and only its sign matters: aim assist and
    /// received pushes need it at zero or less. A ram sets it to 0.175 and a received push to 0.5.
    /// </summary>
    public float safecooldown = 0.5f;
    /// <summary>
    /// Aim assist acts only when the nearest car is within this distance.
    /// </summary>
    public float minDistanceForAimAssist = 5f;
    /// <summary>
    /// Caps how far the goal rotation may be from the current heading, in degrees.
    /// </summary>
    public float maxRotationAngle = 45f;
    public float minRotationAngle = 1f;
    public float aimAssistRotationSpeed = 2f;
	
    /// <summary>
    /// Every other CarAttack in the scene, never this one; entries destroyed later stay in the list
    /// and are skipped.
    /// </summary>
    public List<CarAttack> allPlayers;
    void Start()
    {
        carData = GetComponent<CarData>();
        carController = GetComponent<CarController>();
        
    // auto-assignation de respawnPoint depuis le spawner pour ne plus nécessiter l'inspecteur
    respawnPoint = GameObject.Find("SpawnPoint").GetComponent<CharacterSpawner>().pointsDeSpawn;

    // si la pool est vide on essaie de la remplir automatiquement à partir de ExplosionList
    if (explosionPool == null || explosionPool.Count == 0)
    {
        GameObject go = GameObject.Find("ExplosionList");
        if (go != null)
        {
            // Children of ExplosionList, in hierarchy order, become the pool.
            foreach (Transform t in go.transform)
            {
                explosionPool.Add(t.gameObject);
            }
        }
    }

	// Snapshot of the cars present now. This car is removed from its own list, then added to every
	// other car's list, so cars spawned earlier learn of it.
	allPlayers = new(FindObjectsByType<CarAttack>(FindObjectsSortMode.None));
	foreach (CarAttack cara in allPlayers)
	{
		if (cara == this)
		{
			allPlayers.Remove(cara);
			// Leaving the loop is required, since continuing to enumerate a List after Remove
			// throws.
			break;
		}
	}
	// A car that starts after the others joins their lists too.
	foreach (CarAttack cara in allPlayers)
	{
		if (!cara.allPlayers.Contains(this))
			cara.allPlayers.Add(this);
	}
    }
	
	
    void Update()
    {
        if (!IsOwner)
            return;
            
        safecooldown -= Time.deltaTime;
        if (explodeCooldown > 0f)
            explodeCooldown -= Time.deltaTime;
		// Linear scan for the closest other car, including hidden ones; the activeInHierarchy
		// check below filters those out.
		float nearestDistance = float.MaxValue;
		GameObject nearestCar = null;
		foreach (CarAttack target in allPlayers)
        {
            // A car destroyed since (its player left) is skipped.
            if (target == null)
                continue;
            float distance = Vector3.Distance(transform.position, target.transform.position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestCar = target.gameObject;
            }
        }
        
        if(safecooldown <= 0f)
        {
			// Runs only above 5 units per second. AimAssist still returns early if the nearest car
			// is beyond minDistanceForAimAssist.
			if (carController.rb.linearVelocity.magnitude > 5f && nearestCar != null && nearestCar.activeInHierarchy) 
			{
				AimAssist(nearestCar);
			}
		}
    }
	
	private void OnCollisionEnter(Collision collision)
	{
		if (!IsOwner)
            return;
        
        if (collision.transform.CompareTag("Player"))
        {
			CarController otherCar = collision.transform.GetComponentInParent<CarController>();

			if (otherCar != null)
            {
				// Only the faster car pushes: at speeds 20 and 15, only the 20 car sends the RPC.
				// At equal speeds, neither does.
				if (carController.rb.linearVelocity.magnitude > otherCar.rb.linearVelocity.magnitude)
				{
					// Briefly blocks the attacker's own aim assist, and any push it receives right
					// after.
					safecooldown = 0.175f;
					PushOtherCarServerRpc(otherCar.NetworkObjectId, carController.NetworkObjectId);
					Debug.Log("J'ai percuté "  + otherCar.name + " !");
				}
			}
		}
		
        if (collision.transform.CompareTag("BlackHole"))
        {
			Explode();
		}
    }

    [ServerRpc(RequireOwnership = false)]
    void PushOtherCarServerRpc(ulong targetId, ulong attackerId)
    {
        PushOtherCarClientRpc(targetId, attackerId);
    }
        
    [ClientRpc]
    void PushOtherCarClientRpc(ulong targetId, ulong attackerId)
    {
        // Both cars are looked up by network id on each client; if either is not spawned there,
        // the push is dropped.
        if (NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(targetId, out var targetObj) && NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(attackerId, out var attackerObj))
        {
            var otherCarController = targetObj.GetComponent<CarController>();
			var carAttack = targetObj.GetComponent<CarAttack>();
            
			// Recorded on every client even when no force is applied, so whichever client later
			// runs Explode knows the attacker.
			carAttack.lastAttacker = attackerObj.gameObject;
            // Only the target's owner moves its Rigidbody, and only outside its post-hit cooldown.
            if (otherCarController.IsOwner && carAttack.safecooldown <= 0f)
            {
                // The direction is flattened, normalized, then given a fixed 0.125 upward part. A
                // target due east of its attacker is pushed along (1, 0.125, 0) times
                // pushBackForce.
                Vector3 pushDirection = (targetObj.transform.position - attackerObj.transform.position);
                Vector3 pushDirectionAttacker = (pushDirection.normalized);
				pushDirectionAttacker.y = 0f;
				pushDirectionAttacker.Normalize();
				pushDirectionAttacker.y = 0.125f;
                otherCarController.rb.AddForce((pushDirectionAttacker) * pushBackForce, ForceMode.VelocityChange);
                otherCarController.UncapSpeed(3.5f);

                Debug.Log("Aïe ! Je me suis fait repousser par " + attackerObj.name);
                
                //Mettre un petit cooldown après avoir percuté quelque chose
                carAttack.safecooldown = 0.5f;
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (!IsOwner)
            return;
            
        if (other.CompareTag("DragHole"))
        {
            float distance = Vector3.Distance(transform.position, other.transform.position);
            // The distance is divided by 245, then bucketed. Under 0.325 becomes 1 and over 0.6
            // becomes 0.1; values in between stay. So 49 units gives 0.2, then 1 and no pull; 98
            // gives 0.4, pull 0.6 × dragForce; 196 gives 0.8, then 0.1, pull 0.9 × dragForce.
            distance /= 245f;
    
            Vector3 direction = (other.transform.position - transform.position);
			direction.Normalize();

            if (distance < 0.325f)
                distance = 1f;

            else if (distance > 0.6f)
				distance = 0.1f;

			float forcerInv = dragForce * (1 - distance);
			float alignement = Vector3.Dot(carController.rb.linearVelocity.normalized, direction);

			// Airborne cars get the full dragForce. Grounded ones are pulled only if not heading
			// almost straight at the hole (dot under 0.95, which includes standing still), if
			// below 90% of maxSpeed, or if in the far bucket, since after bucketing only 0.1 is
			// under 0.25.
			if (!carController.IsGrounded())
			{
				carController.rb.AddForce(direction * dragForce, ForceMode.Acceleration);
			}
			else if (alignement < 0.95f || carController.rb.linearVelocity.magnitude < carController.maxSpeed * 0.9f || distance < 0.25f)
			{
				carController.rb.AddForce(direction * forcerInv, ForceMode.Acceleration);
			}
        }
        else if (other.CompareTag("BlackHole"))
		{
			Explode();
		}
    }

    public void Explode()
    {
        // Prevent re-entrancy: if we're already handling an explode cycle, ignore repeated calls
        if (explodeCooldown > 0f) return;

        // Reset to 3.5 s, which is longer than the 3 s Respawn delay below.
        explodeCooldown = 3.5f;

		// Requires a BattleModeClassment in the scene.
		FindAnyObjectByType<BattleModeClassment>().animator.SetTrigger("Ko");

        // sauvegarder position et rotation courantes dans des variables
        Vector3 explosionPos = transform.position;
        // Keeps only the car's yaw and tilts the effect 90 degrees about X.
        Quaternion explosionRot = Quaternion.Euler(90, transform.eulerAngles.y, 0);
        ShowExplosionServerRpc(explosionPos, explosionRot);

		if (lastAttacker != null)
		{
			Debug.Log("Adding kill for " + lastAttacker.name);
			var networkObj = lastAttacker.GetComponent<NetworkObject>();
			if (networkObj != null)
			{
                var attack = lastAttacker.GetComponent<CarAttack>();
                if (attack != null)
                {
                    // The kill goes to the attacker's owning client id, sent through the
                    // attacker's own CarAttack.
                    attack.AddKillServerRpc(networkObj.OwnerClientId);
                }
            }
        }
		// Cleared so a later knockout with no new push credits no one.
		lastAttacker = null;

        // masquer localement et sur le réseau
        TogglePlayerStateServerRpc(false);

        // relancer le respawn après un délai (3s)
        Invoke("Respawn", 3f);
    }

    void Respawn()
    {
        // The integer Random.Range excludes its upper bound, giving 0 to Length-1, so at least one
        // spawn point is needed.
        int pointIndex = Random.Range(0, respawnPoint.Length);
        transform.position = respawnPoint[pointIndex].position;
        transform.rotation = respawnPoint[pointIndex].rotation;

        // Zeroed so momentum from before the knockout does not carry over after the teleport.
        if (carController != null && carController.rb != null)
        {
            carController.rb.linearVelocity = Vector3.zero;
            carController.rb.angularVelocity = Vector3.zero;

        }

        // réactiver le joueur localement et côté serveur
        TogglePlayerStateServerRpc(true);
    }

    [ServerRpc(RequireOwnership = false)]
    void TogglePlayerStateServerRpc(bool state)
    {
        // propagate state to all clients
        TogglePlayerStateClientRpc(state);
    }

    /// <summary>
    /// Runs on every client, the owner included, so showing and hiding share one path.
    /// </summary>
    [ClientRpc]
    void TogglePlayerStateClientRpc(bool state)
    {
        // active/désactive le GameObject sur chaque client
        gameObject.SetActive(state);
    }

    [ServerRpc(RequireOwnership = false)]
    void ShowExplosionServerRpc(Vector3 pos, Quaternion rot)
    {
        // relay explosion effect to all clients
        ShowExplosionClientRpc(pos, rot);
    }
    
    [ClientRpc]
    void ShowExplosionClientRpc(Vector3 pos, Quaternion rot)
    {
        Debug.Log("ShowExplosionClientRpc called with pos: " + pos + " and rot: " + rot);

        // A client whose pool is still empty fills it here, the same way Start does.
        if (explosionPool == null || explosionPool.Count == 0)
        {
            GameObject go = GameObject.Find("ExplosionList");
            if (go != null)
            {
                foreach (Transform t in go.transform)
                {
                    explosionPool.Add(t.gameObject);
                }
            }
        }

        if (explosionPool != null && explosionPool.Count > 0)
        {
            // prendre le premier instance inactif, sinon retomber sur la première
            GameObject explosion = null;
            // The first inactive effect is reused; if all are busy, the first is moved and
            // restarted.
            foreach (var e in explosionPool)
            {
                if (e != null && !e.activeSelf)
                {
                    explosion = e;
                    break;
                }
            }
            if (explosion == null)
                explosion = explosionPool[0];

            if (explosion != null)
            {
				explosion.transform.position = pos;
				explosion.transform.rotation = rot;
				explosion.SetActive(true);

                // Prefers ExplosionEffectController, falling back to the first child
                // ParticleSystem.
                var fx = explosion.GetComponent<ExplosionEffectController>();
                if (fx != null)
                {
                    fx.PlayEffect();
                }
                else
                {
                    var ps = explosion.GetComponentInChildren<ParticleSystem>();
                    if (ps != null) ps.Play();
                }
            }
        }
        else
        {
            Debug.LogError("Impossible d'afficher l'explosion : le GameObject 'ExplosionList' est introuvable ou vide.");
        }
    }

	[ServerRpc(RequireOwnership = false)]
	public void AddKillServerRpc(ulong id)
	{
        AddKillClientRpc(id);
	}
	
	[ClientRpc]
    public void AddKillClientRpc(ulong id)
    {
		Debug.Log("AddKillClientRpc called with id: " + id);
        // Every client updates its own UI with the killer's client id.
        var bmc = FindAnyObjectByType<BattleModeClassment>();
        if (bmc != null)
            bmc.UpdateKillUI(id);
    }
	
    public void AimAssist(GameObject target)
    {
        if (!IsOwner || target == null)
            return;

        float distance = Vector3.Distance(transform.position, target.transform.position);
        if (distance > minDistanceForAimAssist)
            return;

        // Flattened so aim assist only turns the car about the vertical axis.
        Vector3 direction = (target.transform.position - transform.position).normalized;
		direction.y = 0f;
		direction.Normalize();
		
        Quaternion targetRotation = Quaternion.LookRotation(direction);

		// With a 60 degree gap and maxRotationAngle 45, the goal becomes 45 degrees toward the
		// target; gaps under minRotationAngle are left alone.
		if (Quaternion.Angle(transform.rotation, targetRotation) > maxRotationAngle)
			targetRotation = Quaternion.RotateTowards(transform.rotation, targetRotation, maxRotationAngle);
		else if (Quaternion.Angle(transform.rotation, targetRotation) < minRotationAngle)
			return;
		
        // The factor is deltaTime × speed, about 0.016 × 2 ≈ 0.03 of the gap per frame, so the
        // turn is gradual.
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * aimAssistRotationSpeed);
    }
}
