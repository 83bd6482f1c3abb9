using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game camera. GetAdjustedPosition answers where the camera, keeping its rotation, must
/// stand to frame the given tiles: back from their centre along its view, farther for bigger
/// boards.
/// </summary>
public class CameraControl : MonoBehaviour
{
    private const float BaseDistance = 6f;
    private const float DistancePerTile = 1.5f;

    public Camera CameraObject;

    public Vector3 GetAdjustedPosition(List<Transform> tiles)
    {
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minZ = float.MaxValue;
        float maxZ = float.MinValue;
        foreach (Transform tile in tiles)
        {
            minX = Mathf.Min(minX, tile.position.x);
            maxX = Mathf.Max(maxX, tile.position.x);
            minZ = Mathf.Min(minZ, tile.position.z);
            maxZ = Mathf.Max(maxZ, tile.position.z);
        }
        Vector3 centre = new Vector3((minX + maxX) / 2f, 0f, (minZ + maxZ) / 2f);
        float size = Mathf.Max(maxX - minX, maxZ - minZ) + 1f;
        return centre - transform.forward * (BaseDistance + DistancePerTile * size);
    }
}
