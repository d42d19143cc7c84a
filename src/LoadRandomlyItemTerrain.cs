/*
 * Places copies of itemPrefab under this object at Start. It uses either the given Transforms or
 * random points on the map's Terrain. Random points keep itemBorderOffset away from the terrain
 * edges and sit half of itemSize above the sampled ground height.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadRandomlyItemTerrain : MonoBehaviour
{
    [SerializeField] private GameObject itemPrefab;
    public int itemBorderOffset = 10;
    public float itemSize = 5;
    /// <summary>
    /// Number of random items. It has no default, so leaving it at zero spawns none.
    /// </summary>
    public int countInLevel;
    [SerializeField] private GameObject map;

    private List<GameObject> items = new List<GameObject>();

    /// <summary>
    /// When true, only itemsManualPos is used and countInLevel is ignored.
    /// </summary>
    public bool SetManualPos;

    [SerializeField] private List<Transform> itemsManualPos = new List<Transform>();

    void Start()
    {

        // Get the terrain size
        float xSize = map.GetComponent<Terrain>().terrainData.size.x;
        float zSize = map.GetComponent<Terrain>().terrainData.size.z;
        Vector3 mapPos = map.transform.position;


        if (SetManualPos)
        {
            foreach (var pos in itemsManualPos)
            {
                var item = Instantiate(itemPrefab, pos.position, pos.rotation, transform);
                items.Add(item);
            }
        }
        else
        {
            for (int i = 0; i < countInLevel; i++)
            {

                Vector3 itemPosition = Vector3.zero;
                // Example: a terrain at x = 0, 200 wide, with an offset of 10 gives x in [10,
                // 190].
                itemPosition.x = Random.Range(mapPos.x + itemBorderOffset, mapPos.x + xSize - itemBorderOffset);
                itemPosition.z = Random.Range(mapPos.z + itemBorderOffset, mapPos.z + zSize - itemBorderOffset);
                // SampleHeight is relative to the terrain, so the terrain's y is added back before
                // lifting by half of itemSize.
                itemPosition.y = map.GetComponent<Terrain>().SampleHeight(itemPosition) + mapPos.y + itemSize / 2;




                var item = Instantiate(itemPrefab, itemPosition, Quaternion.Euler(0, 0, 0), transform);
                items.Add(item);

            }

        }


    }

    // Update is called once per frame
    void Update()
    {

    }
}
