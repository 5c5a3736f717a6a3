/*
 * Reuses TerrainPrefabController's scenery placement unchanged, as a separate component type.
 */
using UnityEngine;

public class TerrainInteriorPrefabController : TerrainPrefabController {
}
