using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scatters countInLevel coin columns at random spots on the terrain.
/// </summary>
public class LoadCoinOnMapTerrain : MonoBehaviour
{
    [SerializeField] private List<GameObject> coinPrefab = new List<GameObject>();
    [SerializeField] private GameObject map;
    public int itemBorderOffset = 10;
    public float itemSize = 5;
    public int countInLevel = 5;

    private List<GameObject> coin = new List<GameObject>();
    void Start()
    {
        // Get the terrain size
        float xSize = map.GetComponent<Terrain>().terrainData.size.x;
        float zSize = map.GetComponent<Terrain>().terrainData.size.z;
        Vector3 mapPos = map.transform.position;

        for (int i = 0; i < countInLevel; i++)
        {

            // Integer Random.Range excludes the max, so a column has 3, 4 or 5 coins.
            int coinCountInColumn = Random.Range(3, 6);
            Vector3 itemPosition = Vector3.zero;
            // Keeps whole columns itemBorderOffset away from the terrain edges, measured from the
            // terrain's world position.
            itemPosition.x = Random.Range(mapPos.x + itemBorderOffset, mapPos.x + xSize - itemBorderOffset);
            itemPosition.z = Random.Range(mapPos.z + itemBorderOffset, mapPos.z + zSize - itemBorderOffset - 5 * (coinCountInColumn - 1));
            // SampleHeight is terrain-relative, so the terrain's y is added, plus half itemSize to
            // sit above the ground.
            itemPosition.y = map.GetComponent<Terrain>().SampleHeight(itemPosition) + mapPos.y + itemSize / 2;

            float posAddToColumn = 0;

            for (int j = 0; j < coinCountInColumn; j++)
            {
                Vector3 coinPosition = itemPosition + new Vector3(0, 0, posAddToColumn);
                coinPosition.y = map.GetComponent<Terrain>().SampleHeight(coinPosition) + mapPos.y + itemSize / 2;
                GameObject coinInstance = Instantiate(coinPrefab[Random.Range(0, coinPrefab.Count)], coinPosition, Quaternion.Euler(0, 0, 0), transform);
                coin.Add(coinInstance);
                // Coins line up along +z, 5 units apart, each on the ground under it.
                posAddToColumn += 5;
            }
        }

    }

    // Update is called once per frame
    void Update()
    {

    }
}
