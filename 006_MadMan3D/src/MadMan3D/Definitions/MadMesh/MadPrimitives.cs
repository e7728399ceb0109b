namespace MadMan3D.Definitions.MadMesh
{
    /// <summary>
    /// Built-in meshes. The first nine are the ones MeshManager.CreateMeshData builds; the other
    /// names alias the built mesh of that shape (every quad is the unit Plane, which
    /// FullScreenRenderWorld scales to the screen).
    /// </summary>
    public enum MadPrimitives
    {
        Box = 0, Cone = 1, Cylinder = 2, Grid = 3, InstancedPlane = 4, Plane = 5, ScreenPlane = 6, ScreenTriangle = 7, Sphere = 8,
        Lighting_Cone = Cone, Lighting_Sphere = Sphere,
        Quad = Plane, Square = Plane, Fullscreen = Plane, FullScreenQuad = Plane, PrimFullScreenQuadXZ = Plane, Shadow = Plane,
        texture = Plane, TexturedPanel_XY = Plane, UnitSprite = Plane, PRIMITIVE_RECTANGLE_PIECE = Plane, Flatmesh = Plane, MESH = Plane
    }
}
