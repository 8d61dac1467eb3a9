/*
 * Describes one block of a ship by shape, position and facing, and turns it into a CombineInstance
 * for Ship.GenerateMesh. Shapes map to meshes held by one static ShipBlockPrefabs that all blocks
 * share.
 */
using System;
using UnityEngine;

[Serializable]
public class ShipBlock {
    static ShipBlockPrefabs prefabs = new ShipBlockPrefabs();
    public static ShipBlock Cube = new ShipBlock(GenericType.Cube);

    public enum GenericType { None, Cube, HWedge, VWedge, Point, TopSlope, BottomSlope }
    public enum Facing { Forward, Backward, Left, Right, Up, Down }

    public Vector3 position;
    public Facing facing;
    public GenericType genericType;

    Mesh mesh;

    /// <summary>
    /// None matches no case, so such a block keeps a null mesh.
    /// </summary>
    public ShipBlock(GenericType blockType, Facing facing = Facing.Forward) {
        this.facing = facing;
        this.genericType = blockType;

        switch (blockType) {
            case GenericType.Cube: mesh = prefabs.cube; break;
            case GenericType.HWedge: mesh = prefabs.hWedge; break;
            case GenericType.VWedge: mesh = prefabs.vWedge; break;
            case GenericType.Point: mesh = prefabs.point; break;
            case GenericType.TopSlope: mesh = prefabs.topSlope; break;
            case GenericType.BottomSlope: mesh = prefabs.bottomSlope; break;
        }
    }

    public CombineInstance GetCombineInstance() {
        CombineInstance instance = new CombineInstance();

        // The private mesh field is not serialized by Unity, so blocks loaded from data get their
        // mesh back here by resolving the type again.
        if (genericType != GenericType.None) {
            mesh = new ShipBlock(genericType).mesh;
        }

        instance.mesh = mesh;
        // Translation times rotation turns the block about its own origin and then moves it to
        // position. For example, Left turns it -90 degrees about Y before the offset, and Forward
        // matches no case and stays unrotated.
        instance.transform = Matrix4x4.Translate(position);

        switch (facing) {
            case Facing.Backward: instance.transform *= Matrix4x4.Rotate(Quaternion.Euler(0, 180, 0)); break;
            case Facing.Left: instance.transform *= Matrix4x4.Rotate(Quaternion.Euler(0, -90, 0)); break;
            case Facing.Right: instance.transform *= Matrix4x4.Rotate(Quaternion.Euler(0, 90, 0)); break;
            case Facing.Up: instance.transform *= Matrix4x4.Rotate(Quaternion.Euler(90, 0, 0)); break;
            case Facing.Down: instance.transform *= Matrix4x4.Rotate(Quaternion.Euler(-90, 0, 0)); break;
        }

        return instance;
    }
}
