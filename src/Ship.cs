/*
 * Merges a ship's blocks into one mesh, with each block supplying a positioned and rotated mesh
 * instance.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Ship {
    public Material material;
    public List<ShipBlock> blocks = new List<ShipBlock>();

    public Mesh GenerateMesh() {
        List<CombineInstance> meshes = new List<CombineInstance>();

        foreach (ShipBlock block in blocks) {
            var combine = block.GetCombineInstance();

            // A None block yields no mesh and is left out. CombineMeshes with true, true then
            // merges everything into one submesh and applies each block's transform.
            if (combine.mesh != null) {
                meshes.Add(combine);
            }
        }

        var mesh = new Mesh();
        mesh.CombineMeshes(meshes.ToArray(), true, true);
        return mesh;
    }
}
