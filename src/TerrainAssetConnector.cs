/*
 * Fills a terrain's heightmap with Perlin noise, then reshapes the ground around a placed asset so
 * it meets the asset's surfaces. GenerateAndConnect reads the heightmap resolution into res and
 * builds the noise heights into the shared heights array. ConnectAssetToTerrain then blends that
 * same array toward the asset's collider surfaces within transitionDistance and writes it back to
 * the terrain. The other helpers convert between world and heightmap coordinates or measure
 * distances to colliders.
 */
using UnityEngine;

public class TerrainAssetConnector : MonoBehaviour
{
    [Header("Terrain Settings")]
    [SerializeField] private Terrain terrain;

    [Header("Asset Settings")]
    [SerializeField] private Transform mapAsset;
    [SerializeField] private LayerMask assetLayer;

    [SerializeField] private float noiseScale = 20f;
    [SerializeField] private float heightMultiplier = 5f;
    [SerializeField] private float transitionDistance = 15f;
    [SerializeField] private AnimationCurve blendCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    private TerrainData terrainData;
    private int res;
    /// <summary>
    /// Heights are normalized from 0 to 1 as fractions of terrainData.size.y, which is the range
    /// TerrainData.SetHeights takes.
    /// </summary>
    private float[,] heights;

    public Terrain Terrain => terrain;

    private void Start()
    {
        GenerateAndConnect();
    }

    public void GenerateAndConnect()
    {
        if (terrain == null || mapAsset == null)
        {
            Debug.Log("Terrain or Asset not assigned");
            return;
        }

        terrainData = terrain.terrainData;
        res = terrainData.heightmapResolution;

        GenerateProceduralTerrain();
        ConnectAssetToTerrain();
    }

    private void GenerateProceduralTerrain()
    {
        heights = new float[res, res];

        for (int x = 0; x < res; x++)
        {
            for (int z = 0; z < res; z++)
            {
                float noiseX = (float)x / (res - 1) * noiseScale;
                float noiseZ = (float)z / (res - 1) * noiseScale;
                // For example, noise 0.5 with heightMultiplier 5 on a terrain 100 high gives
                // 0.025, a world height of 2.5.
                heights[x, z] = Mathf.PerlinNoise(noiseX, noiseZ) * heightMultiplier / terrainData.size.y;
            }
        }

        terrainData.SetHeights(0, 0, heights);
    }

    private void ConnectAssetToTerrain()
    {
        Collider[] assetColliders = mapAsset.GetComponentsInChildren<Collider>();
        if (assetColliders.Length == 0)
        {
            Debug.LogError("MapAsset has no child colliders.");
            return;
        }

        Bounds globalAssetBounds = assetColliders[0].bounds;
        foreach (var c in assetColliders)
            globalAssetBounds.Encapsulate(c.bounds);

        // Expand grows the total size, so each side moves out by transitionDistance and the box
        // covers the whole blend zone.
        globalAssetBounds.Expand(transitionDistance * 2f);

        Vector3 terrainPos = terrain.transform.position;
        Vector3 terrainSize = terrainData.size;

        int minX = WorldToHeightmap(globalAssetBounds.min.x, terrainPos.x, terrainSize.x);
        int maxX = WorldToHeightmap(globalAssetBounds.max.x, terrainPos.x, terrainSize.x);
        int minZ = WorldToHeightmap(globalAssetBounds.min.z, terrainPos.z, terrainSize.z);
        int maxZ = WorldToHeightmap(globalAssetBounds.max.z, terrainPos.z, terrainSize.z);

        for (int x = minX; x <= maxX; x++)
        {
            for (int z = minZ; z <= maxZ; z++)
            {
                Vector3 terrainPoint = HeightmapToWorld(x, z, terrainPos, terrainSize);
                float closestDist = float.MaxValue;
                float highestSurfaceY = 0f;

                foreach (var col in assetColliders)
                {
                    // Each ray starts 100 above the top of all colliders and reaches 100 below
                    // their bottom.
                    Ray ray = new Ray(new Vector3(terrainPoint.x, globalAssetBounds.max.y + 100f, terrainPoint.z), Vector3.down);
                    
                    if (col.Raycast(ray, out RaycastHit hit, globalAssetBounds.size.y + 200f))
                    {
                        // A direct hit sets closestDist to 0, and any later hit keeps the highest
                        // hit point. After that, a miss can no longer override it, because no
                        // distance is below 0.
                        if (closestDist >= 0f) 
                        {
                            highestSurfaceY = (closestDist == 0f) ? Mathf.Max(highestSurfaceY, hit.point.y) : hit.point.y;
                            closestDist = 0f;
                        }
                    }
                    else
                    {
                        // On a miss, the nearest collider point to a spot level with this
                        // collider's top gives both the xz distance and the height to blend
                        // toward.
                        Vector3 highestColOrigin = new Vector3(terrainPoint.x, col.bounds.max.y, terrainPoint.z);
                        Vector3 closestPoint = col.ClosestPoint(highestColOrigin);
                        
                        float dist2D = Vector2.Distance(new Vector2(terrainPoint.x, terrainPoint.z), new Vector2(closestPoint.x, closestPoint.z));
                        
                        if (dist2D < closestDist)
                        {
                            closestDist = dist2D;
                            highestSurfaceY = closestPoint.y;
                        }
                    }
                }

                // Points farther than transitionDistance from every collider keep their noise
                // height.
                if (closestDist > transitionDistance) 
                {
                    continue;
                }

                // For example, transitionDistance 15 and closestDist 6 give t = 0.6, which is then
                // shaped by blendCurve; a direct hit gives t = 1 and blends toward the full asset
                // height.
                float t = 1f - Mathf.Clamp01(closestDist / transitionDistance);
                float influence = blendCurve.Evaluate(t);
                float assetHeight01 = (highestSurfaceY - terrainPos.y) / terrainSize.y;
                
                // The heightmap array is indexed row then column, with the row following world z,
                // matching the x and z of HeightmapToWorld.
                heights[z, x] = Mathf.Lerp(heights[z, x], assetHeight01, influence);
            }
        }
        terrainData.SetHeights(0, 0, heights);
    }

    /// <summary>
    /// Returns the mean of each nearby collider's normalized surface height, weighted by blendCurve
    /// within transitionDistance. For example, weights 1 and 0.5 on heights 0.2 and 0.4 give 0.267.
    /// Returns false and 0 when no collider is within range.
    /// </summary>
    private bool TryGetBlendedSurfaceHeight(Vector3 terrainPoint, Collider[] colliders, out float blendedHeight01, Vector3 terrainPos, Vector3 terrainSize)
    {
        float totalInfluence = 0f;
        float weightedHeight = 0f;

        foreach (var col in colliders)
        {
            Vector3 surfacePoint;
            float dist;

            Vector3 rayStart = terrainPoint + Vector3.up * 1000f;
            // Terrain colliders are sampled by a ray straight down from 1000 up, which gives a
            // distance of 0 on a hit; other colliders use ClosestPoint.
            if (col is TerrainCollider terrainCol)
            {
                Ray ray = new Ray(rayStart, Vector3.down);
                if (!terrainCol.Raycast(ray, out RaycastHit hit, 2000f))
                    continue;

                surfacePoint = hit.point;
                dist = Vector2.Distance(new Vector2(terrainPoint.x, terrainPoint.z), new Vector2(hit.point.x, hit.point.z));
            }
            else
            {
                surfacePoint = col.ClosestPoint(terrainPoint);
                dist = Vector2.Distance(new Vector2(terrainPoint.x, terrainPoint.z), new Vector2(surfacePoint.x, surfacePoint.z));
            }

            if (dist > transitionDistance) continue;

            float t = 1f - Mathf.Clamp01(dist / transitionDistance);
            float influence = blendCurve.Evaluate(t);

            float localHeight01 = (surfacePoint.y - terrainPos.y) / terrainSize.y;

            weightedHeight += localHeight01 * influence;
            totalInfluence += influence;
        }

        if (totalInfluence <= 0f)
        {
            blendedHeight01 = 0f;
            return false;
        }

        blendedHeight01 = weightedHeight / totalInfluence;
        return true;
    }

    /// <summary>
    /// For example, res 513 on a terrain at x 0 that is 1000 wide maps world x 250 to index 128.
    /// Results clamp to 0..res-1, so bounds reaching past the terrain stay inside the array.
    /// </summary>
    private int WorldToHeightmap(float worldCoord, float terrainPos, float terrainSize)
    {
        return Mathf.Clamp(Mathf.RoundToInt((worldCoord - terrainPos) / terrainSize * (res - 1)), 0, res - 1);
    }
    
    /// <summary>
    /// Measures the xz distance from point to the nearest collider's bounding box. It gives 0
    /// inside a box and float.MaxValue for an empty array.
    /// </summary>
    float DistanceToColliders2D(Vector3 point, Collider[] colliders)
    {
        float closest = float.MaxValue;

        foreach (Collider col in colliders)
        {
            Bounds bounds = col.bounds;

            float dx = Mathf.Max(bounds.min.x - point.x, 0, point.x - bounds.max.x);
            float dz = Mathf.Max(bounds.min.z - point.z, 0, point.z - bounds.max.z);
            float dist = Mathf.Sqrt(dx * dx + dz * dz);

            if (dist < closest)
                closest = dist;
        }

        return closest;
    }

    /// <summary>
    /// Inverse of WorldToHeightmap; y is left at 0.
    /// </summary>
    private Vector3 HeightmapToWorld(int x, int z, Vector3 terrainPos, Vector3 terrainSize)
    {
        float worldX = terrainPos.x + ((float)x / (res - 1)) * terrainSize.x;
        float worldZ = terrainPos.z + ((float)z / (res - 1)) * terrainSize.z;
        return new Vector3(worldX, 0, worldZ);
    }

    /// <summary>
    /// Merges the bounds and adds the margin the same way ConnectAssetToTerrain does; colliders
    /// must hold at least one element.
    /// </summary>
    private Bounds CalculateGlobalBounds(Collider[] colliders, float margin)
    {
        Bounds bounds = colliders[0].bounds;
        for (int i = 1; i < colliders.Length; i++)
        {
            bounds.Encapsulate(colliders[i].bounds);
        }
        bounds.Expand(margin * 2f);
        return bounds;
    }
}
