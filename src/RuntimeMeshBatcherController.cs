using UnityEngine;

/// <summary>
/// The scene's one batcher: gathers the scenery that TerrainPrefabController placed under one new child, the child
/// that TerrainPrefabController.ClearEnviroment destroys. Combining their meshes into one is the renderer's work.
/// </summary>
public class RuntimeMeshBatcherController : MonoBehaviour
{
    public static RuntimeMeshBatcherController instance;

    private void Awake()
    {
        instance = this;
    }

    public void CombineMeshes()
    {
        Transform combined = new GameObject("CombinedEnviroment").transform;
        combined.parent = transform;
        foreach (var item in GameObject.FindGameObjectsWithTag("EnviromentPrefab"))
            item.transform.parent = combined;
    }
}
