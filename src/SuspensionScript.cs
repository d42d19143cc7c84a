/*
 * Moves each wheel mesh visually to follow the ground. Start caches, in the car's local space,
 * each wheel's raycast origin and the mesh's rest position. LateUpdate casts down from each origin
 * against the car's ground layer and eases the mesh toward a height set by the hit distance, or by
 * the full suspension length when nothing is hit.
 */
using UnityEngine;

public class SuspensionScript : MonoBehaviour
{
    CarController carController;

    /// <summary>
    /// Stored in car-local space so the origins follow the car when TransformPoint converts them
    /// back each frame.
    /// </summary>
    Vector3[] raycastLocalPos;
    Vector3[] meshDefaultLocalPos;
    Transform[] wheelMesh;

    [SerializeField] float suspensionAvant = 0.5f;
    [SerializeField] float suspensionArriere = 0.5f;
    [SerializeField] float rouedeconmeshdeconAvant = 0.5f;
    [SerializeField] float rouedeconmeshdeconArriere = 0.5f;

    void Start()
    {
        
        carController = GetComponentInParent<CarController>();
        wheelMesh = carController.wheelMesh;

        raycastLocalPos = new Vector3[carController.wheelRaycastPos.Length];
        meshDefaultLocalPos = new Vector3[carController.wheelMesh.Length];

        // Loops over wheelMesh, so wheelRaycastPos needs at least as many entries.
        for (int i = 0; i < carController.wheelMesh.Length; i++)
        {
            raycastLocalPos[i] = carController.transform.InverseTransformPoint(carController.wheelRaycastPos[i].position);
            meshDefaultLocalPos[i] = carController.wheelMesh[i].localPosition;
        }
    }

    void LateUpdate()
    {
        RaycastHit rayHit;

        // Each mesh moves deltaTime*15 of the remaining gap per frame, about a quarter at 60 fps.
        for (int i = 0; i < wheelMesh.Length; i++)
        {
            int factor = 1;
            // Odd indices flip the sign of the offset. With hit distance 0.3 and offset 0.5, an
            // even wheel targets rest y - 0.8 and an odd one rest y + 0.8.
            if (i % 2 == 1) factor = -1;

            Vector3 raycastWorldStart = carController.transform.TransformPoint(raycastLocalPos[i]);
            Vector3 targetPos;

            // Indices 0 and 1 use the front settings, and all higher indices use the rear ones.
            if (i <= 1)
            {
                // No ground within suspensionAvant means full extension, with the length itself
                // standing in for the hit distance.
                if (!Physics.Raycast(raycastWorldStart, -carController.transform.up, out rayHit, suspensionAvant, carController.groundLayer, QueryTriggerInteraction.Ignore))
                {
                    targetPos = new Vector3(
                        meshDefaultLocalPos[i].x,
                        meshDefaultLocalPos[i].y - suspensionAvant * factor + rouedeconmeshdeconAvant * -factor,
                        meshDefaultLocalPos[i].z
                    );
                }
                else
                {
                    targetPos = new Vector3(
                        meshDefaultLocalPos[i].x,
                        meshDefaultLocalPos[i].y - rayHit.distance * factor + rouedeconmeshdeconAvant * -factor,
                        meshDefaultLocalPos[i].z
                    );
                }
            }
            else
            {
                if (!Physics.Raycast(raycastWorldStart, -carController.transform.up, out rayHit, suspensionArriere, carController.groundLayer, QueryTriggerInteraction.Ignore))
                {
                    targetPos = new Vector3(
                        meshDefaultLocalPos[i].x,
                        meshDefaultLocalPos[i].y - suspensionArriere * factor + rouedeconmeshdeconArriere * -factor,
                        meshDefaultLocalPos[i].z
                    );
                }
                else
                {
                    targetPos = new Vector3(
                        meshDefaultLocalPos[i].x,
                        meshDefaultLocalPos[i].y - rayHit.distance * factor + rouedeconmeshdeconArriere * -factor,
                        meshDefaultLocalPos[i].z
                    );
                }
            }

            // Interpolation douce dans le repère local
            wheelMesh[i].localPosition = Vector3.Lerp(
                wheelMesh[i].localPosition,
                targetPos,
                Time.deltaTime * 15f
            );
        }
    }

    
}
