/*
 * Shows a radar icon for each opponent car that is off-screen or blocked from view, placed on the
 * inner border of radarArea. Each frame the owned car is found if it is still unknown; then, for
 * every other CarController, an icon is created once and kept in playerIcons. The icon is hidden
 * when the car is visible or farther than hideDistance. Otherwise it is scaled by distance, pushed
 * to the rectangle edge in the car's direction relative to the local car, and its arrow is
 * rotated. Icons whose car no longer exists are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerPosUi : MonoBehaviour
{
    [Tooltip("La distance en jeu pour laquelle l'icône touchera le bord de l'écran.")]
    [SerializeField] private float maxDistance = 100f;
    [Tooltip("Distance après laquelle l'icône n'est plus affichée.")]
    [SerializeField] private float hideDistance = 150f;
    [Tooltip("Taille minimum de l'icône (loin).")]
    [SerializeField] private float minScale = 0.5f;
    [Tooltip("Taille maximum de l'icône (proche).")]
    [SerializeField] private float maxScale = 1.2f;

    [Tooltip("La zone UI dans laquelle les icônes bougeront. Center anchor recommandé.")]
    [SerializeField] private RectTransform radarArea;
    [Tooltip("Le prefab UI de l'icône représentant un autre joueur.")]
    [SerializeField] private GameObject playerIconPrefab;

    /// <summary>
    /// Maps each opponent's transform to its icon; entries are removed once that car is gone.
    /// </summary>
    private Dictionary<Transform, RectTransform> playerIcons = new Dictionary<Transform, RectTransform>();
    private Transform localPlayer;

    void Update()
    {
        if (localPlayer == null)
        {
            FindLocalPlayer();
            // With no owned car present yet, the frame is skipped.
            if (localPlayer == null) return;
        }

        UpdatePlayerPositions();
    }

    private void FindLocalPlayer()
    {
        foreach (var car in GameObject.FindObjectsByType<CarController>(FindObjectsSortMode.None))
        {
            if (car.IsOwner)
            {
                localPlayer = car.transform;
                return;
            }
        }
    }

    private void UpdatePlayerPositions()
    {
        if (radarArea == null || playerIconPrefab == null) return;

        CarController[] allCars = FindObjectsByType<CarController>(FindObjectsSortMode.None);
        List<Transform> foundPlayers = new List<Transform>();

        foreach (var car in allCars)
        {
            if (car.transform == localPlayer) continue;

            foundPlayers.Add(car.transform);

            if (!playerIcons.ContainsKey(car.transform))
            {
                var icon = Instantiate(playerIconPrefab, radarArea).GetComponent<RectTransform>();
                playerIcons[car.transform] = icon;
            }

            var iconRect = playerIcons[car.transform];
            // Converting into the local car's space makes x point right and z point forward, which
            // the 2D direction uses.
            Vector3 localPos = localPlayer.InverseTransformPoint(car.transform.position);
            float distance = localPos.magnitude;

            // Si le joueur est dans le champ de vision, on cache l'icône
            if (CanSeeTarget(car.gameObject) || distance > hideDistance)
            {
                iconRect.gameObject.SetActive(false);
                continue;
            }

            iconRect.gameObject.SetActive(true);

            // Calcul de la direction directionnelle en 2D (XZ)
            Vector2 dir = new Vector2(localPos.x, localPos.z).normalized;

            // Taille dynamique
            float t = Mathf.Clamp01(distance / maxDistance);
            // The scale falls as the distance grows: at distance 50 with maxDistance 100, t is 0.5
            // and the scale is 0.85, and beyond 100 it stays at minScale.
            float scale = Mathf.Lerp(maxScale, minScale, t);
            iconRect.localScale = new Vector3(scale, scale, 1);

            // Positionnement sur la limite du rectangle
            float halfWidth = (radarArea.rect.width / 2f) - 30f; // Réduction pour éviter débordement
            float halfHeight = (radarArea.rect.height / 2f) - 30f;

            Vector2 pos = new Vector2(dir.x * halfWidth, dir.y * halfHeight);
            // Dividing by the larger axis ratio moves the point onto the border. With halves 370
            // by 170 and dir (0.6, 0.8), pos is (222, 136), the ratios are 0.6 and 0.8, and the
            // result (277.5, 170) sits on the top edge.
            float maxPossibleDist = Mathf.Max(Mathf.Abs(pos.x) / halfWidth, Mathf.Abs(pos.y) / halfHeight);
            // Avoids dividing by almost zero when the other car is at the same spot, which makes
            // dir zero.
            if (maxPossibleDist > 0.001f)
            {
                pos /= maxPossibleDist;
            }

            iconRect.anchoredPosition = pos;

            // Rotation de l'image
            if (iconRect.childCount > 1)
            {
                // The child at index 1 is rotated; Atan2 measures from +x, so subtracting 90 makes
                // the image's up axis point along dir.
                RectTransform imageRect = iconRect.GetChild(1).GetComponent<RectTransform>();
                if (imageRect != null)
                {
                    float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                    imageRect.rotation = Quaternion.Euler(0, 0, angle - 90f);
                }
            }
        }

        // Nettoyage des icônes des joueurs disparus
        List<Transform> toRemove = new List<Transform>();
        // Stale keys are collected first, because a Dictionary cannot be changed while it is being
        // enumerated.
        foreach (var entry in playerIcons)
        {
            if (!foundPlayers.Contains(entry.Key))
                toRemove.Add(entry.Key);
        }

        foreach (var t in toRemove)
        {
            // The icon object may already have been destroyed, so it is checked before Destroy.
            if (playerIcons[t] != null)
                Destroy(playerIcons[t].gameObject);
            playerIcons.Remove(t);
        }
    }

    /// <summary>
    /// Visible means inside the viewport, with the first raycast hit from the main camera being the
    /// object itself; any other collider in between counts as hidden.
    /// </summary>
    private bool CanSeeTarget(GameObject obj)
    {
        if (!IsInView(obj)) return false;

        Vector3 dir = obj.transform.position - Camera.main.transform.position;
        if (Physics.Raycast(Camera.main.transform.position, dir, out RaycastHit hit))
        {
            if (hit.collider.gameObject == obj)
                return true;
        }

        return false;
    }

    private bool IsInView(GameObject obj)
    {
        if (obj == null || Camera.main == null) return false;

        Vector3 viewPos = Camera.main.WorldToViewportPoint(obj.transform.position);
        bool inFront = viewPos.z > 0;

        // A 5% margin beyond each viewport edge still counts as on screen.
        float tolerance = 0.05f;
        bool inScreen =
            viewPos.x >= -tolerance &&
            viewPos.x <= 1 + tolerance &&
            viewPos.y >= -tolerance &&
            viewPos.y <= 1 + tolerance;

        return inFront && inScreen;
    }

    private Texture2D GetTextureFromImage(Steamworks.Data.Image image)
    {
        // Builds an RGBA32 texture from a Steam image, so Data is read as 4 bytes per pixel.
        Texture2D texture = new Texture2D((int)image.Width, (int)image.Height, TextureFormat.RGBA32, false);
        texture.LoadRawTextureData(image.Data);
        texture.Apply();
        return texture;
    }
}
