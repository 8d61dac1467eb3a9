using System;
using UnityEngine;

/// <summary>
/// Shared mesh source of the ship blocks: each fills a one-unit cell centred on the block's position,
/// front towards +z.
/// </summary>
public class ShipBlockPrefabs {
    public Mesh cube = Block(p => p);
    // The left and right sides close to a vertical edge at the front.
    public Mesh hWedge = Block(p => new Vector3(0, p.y, p.z));
    // The top and bottom close to a horizontal edge at the front.
    public Mesh vWedge = Block(p => new Vector3(p.x, 0, p.z));
    // The four sides close to one point at the front.
    public Mesh point = Block(p => new Vector3(0, 0, p.z));
    // The top falls from the back's top edge to the front's bottom edge.
    public Mesh topSlope = Block(p => new Vector3(p.x, -.5f, p.z));
    public Mesh bottomSlope = Block(p => new Vector3(p.x, .5f, p.z));

    /// <summary>
    /// Two triangles for each side of the cube whose corner i has bits 0, 1 and 2 for x, y and z.
    /// </summary>
    static readonly int[] sides = {
        0, 2, 3, 0, 3, 1, 4, 7, 6, 4, 5, 7, 4, 6, 2, 4, 2, 0,
        1, 3, 7, 1, 7, 5, 2, 6, 7, 2, 7, 3, 0, 1, 5, 0, 5, 4
    };

    /// <summary>
    /// A cube whose front corners are moved by front.
    /// </summary>
    static Mesh Block(Func<Vector3, Vector3> front) {
        var vertices = new Vector3[8];
        for (var i = 0; i < 8; i++) {
            var corner = new Vector3((i & 1) - .5f, (i >> 1 & 1) - .5f, (i >> 2 & 1) - .5f);
            vertices[i] = corner.z > 0 ? front(corner) : corner;
        }

        var mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = sides;
        return mesh;
    }
}
