using UnityEngine;
using Unity.Netcode;

public class ShaderUpdateWall : NetworkBehaviour
{
    // Assigner ici votre material via l'Inspector
    public Material targetMaterial;
    
    void Update()
    {
        // Vérifier l'assignation du matériau
        if (targetMaterial != null)
        {
            // Vérifier que cet objet appartient bien au joueur local
            if (IsOwner)
            {
                // Transmettre la position du joueur
                targetMaterial.SetVector("_PlayerPos", transform.position);
            }
        }
    }
}
