/*
 * Keeps the game instance passed to its constructor and offers Animate, Draw and Dispose entry
 * points for per-frame heads-up display work.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using MadMan3D.Definitions.MadShaders;
using Base3DWrappers;
using GameObjects;
using GameObjectCollections.CharacterController;
using MadMan3D.Definitions.MadMesh;
#endregion

namespace GameMainLoop
{
public class CHUD
{
GameInstance GameInstance;

public CHUD(GameInstance GameInstance)
{
this.GameInstance=GameInstance;
}

public void Animate(float SecondsElapsed)
{

}

public void Draw()
{

}

public void Dispose()
{

}

}
}
