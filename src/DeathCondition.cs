/*
 * Respawns the player's car a little behind its track progress when the car collides with this
 * object, and keeps achievement counters in step. The car must first be set with
 * SetCurrentCarController. TriggerDeath then plays a fall sound, places the car one unit above the
 * scene's spline, faces it along the track, zeroes its velocity and flags it as respawning.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using FMODUnity;

public class DeathCondition : MonoBehaviour
{
    private CarController m_car;
    EventReference FallSound = RuntimeManager.PathToEventReference("event:/FallSound");

    void Start()
    {
        AchievementManager.Instance.IncrementAchievementObjective("NoScratchOnRace");
    }

    public void TriggerDeath()
    {
        AudioManager.instance.PlayOneShot(FallSound, new Vector3(0,0,0));
        
        // Steps back 5% of the track, so progress 0.30 gives 0.25. Below 0.05 the result is
        // negative, because C# % keeps the sign, and Max(0, …) clamps it to the start.
        float newpos = ((m_car.GetComponent<CarData>().m_mapAdvencementPercentage-0.05f) % 1);
        float3 deathpoint = GameObject.FindAnyObjectByType<SplineContainer>().EvaluatePosition(Mathf.Max(0 , newpos));
        Vector3 carDirection = GameObject.FindAnyObjectByType<SplineContainer>().EvaluatePosition(Mathf.Max(0.1f, (newpos + 0.01f))) - deathpoint;
        m_car.transform.position = new Vector3(deathpoint.x , deathpoint.y+1,deathpoint.z);
        m_car.transform.forward = carDirection;
        m_car.isRespawning = true;
        m_car.transform.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        if (AchievementManager.Instance != null)
        {
            AchievementManager.Instance.IncrementAchievementObjective("GoOffRoad");
            
        }
        AchievementManager.Instance.IncrementAchievementObjectiveManually("NoScratchOnRace", 0);
    }

    public void SetCurrentCarController(CarController car)
    {
        m_car = car;
    }

    // permet de chopper le player, la trigger zone doit renvoyer l'objet du joueur 
    private void OnCollisionEnter(Collision collision)
    {
        if (m_car != null && collision.gameObject.CompareTag("Player"))
        {
            TriggerDeath();
        }
    }
}
