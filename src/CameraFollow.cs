/*
 * Each late frame, eases the camera with SmoothDamp toward a spot behind and above the target,
 * then aims it at a point ahead of the target along its forward axis.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
	[Header("Target")]
	[SerializeField] Transform target;
	
	[Header("Camera Distance")]
	[SerializeField] float distance = 10f;
	[SerializeField] float height = 3f;
	
	[Header("Smoothing")]
	[SerializeField] float followSmoothing = 0.1f;
	
	[Header("Look Ahead")]
	[SerializeField] float lookAheadDistance = 5f;
	
	/// <summary>
	/// Velocity carried between frames by SmoothDamp; it must persist across calls.
	/// </summary>
	private Vector3 currentVelocity = Vector3.zero;
	
	void Start()
	{
		if (target == null)
		{
			Debug.LogWarning("CameraFollow: Aucune cible assignée !");
	}

	}
	/// <summary>
	/// LateUpdate runs after the target has moved this frame.
	/// </summary>
	void LateUpdate()
	{
		if (target == null) return;
		
		// Position cible de la caméra
		Vector3 targetCameraPosition = target.position 
			- target.forward * distance 
			+ Vector3.up * height;
		
		// Lissage de la position pour effet dynamique
		transform.position = Vector3.SmoothDamp(
			transform.position, 
			targetCameraPosition, 
			ref currentVelocity, 
			followSmoothing
		);
		
		// Point que regarde la caméra (lookAhead)
		Vector3 lookTarget = target.position + target.forward * lookAheadDistance;
		// With lookAheadDistance 5, the camera aims five units in front of the target, not at its
		// centre.
		transform.LookAt(lookTarget);
	}
}
