/*
 * Scatters random scenery prefabs over grid fields and removes them again. For each cell of each
 * field it skips with probability randomSkipChance. Otherwise it places a random prefab, but only
 * if sphere casts up and down from the cell hit nothing on the checkForIntersection layers. Unless
 * dontBatch is set, the shared batcher combines the meshes one second later, and clearing then
 * destroys the batcher's first child; with dontBatch set, clearing destroys every
 * EnviromentPrefab-tagged object.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class TerrainPrefabController : MonoBehaviour {
    public Terrain TerrainObject;
    public GFGrid[] TerrainRectField;
    public int TileSize;
    public float randomSkipChance = 0.5f;//SKIP PROB, MORE HIGH, LESS OBJ
    public List<GameObject> Prefabs;    
    public LayerMask checkForIntersection;
    public bool dontBatch;

    int rows;
    int columns;
    protected Transform Transform;
    private void Awake()
    {
        // Seeds Unity's shared random generator from the current millisecond, a value from 0 to
        // 999.
        UnityEngine.Random.seed = System.DateTime.Now.Millisecond;
        Transform = transform;
    }
    // Use this for initialization
    void Start()
    {
        // Replaces the inspector value with the CPU-based detail level; a higher value means fewer
        // objects.
        randomSkipChance = SettingsEffectController.enviromentDetail;
    }

    public void GenerateEnviromentObject()
    {        
        int obj_id = 0;
        foreach (GFGrid field in TerrainRectField)
        {
            // Cells run from −size to +size inclusive on x and z; for example, size 5 gives 11 ×
            // 11 = 121 cells.
            for (var x = -field.size.x; x <= field.size.x; x++)
            {
                for (var z = -field.size.z; z <= field.size.z; z++)
                {
                    if (UnityEngine.Random.Range(0f, 1f) < randomSkipChance)
                        continue;
                    Vector3 pos = field.GridToWorld(new Vector3(x, 0, z));
                    // Radius TileSize and distance TileSize squared; for example, 4 and 16.
                    RaycastHit[] hits = Physics.SphereCastAll(pos, TileSize, Vector3.up, TileSize * TileSize, checkForIntersection);
                    if (hits.Length == 0)
                    {
                        hits = Physics.SphereCastAll(pos, TileSize, Vector3.down, TileSize * TileSize, checkForIntersection);
                        if (hits.Length == 0)
                        {
                            obj_id = UnityEngine.Random.Range(0, Prefabs.Count);                            
                            Instantiate(Prefabs[obj_id], field.GridToWorld(new Vector3(x, 0, z)),
                                Prefabs[obj_id].transform.rotation);
                        }
                    }                        
                }
            }
        }
        if (!dontBatch)
            Invoke("Combine",1f);
    }
    void Combine()
    {
        RuntimeMeshBatcherController.instance.CombineMeshes();
    }
    public void ClearEnviroment()
    {
        if (!dontBatch)
            Destroy(RuntimeMeshBatcherController.instance.transform.GetChild(0).gameObject);
        else
        {
            foreach (var item in GameObject.FindGameObjectsWithTag("EnviromentPrefab"))
            {
                Destroy(item);
            }
        }
    }
}
