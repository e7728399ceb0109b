/*
 * Defines what an avatar must provide: animation from elapsed seconds, a default animation, bot
 * frames and local bone names; rendering with a world matrix and per-light flags; reset and debug
 * bone helpers; a description; a vertical offset; and expressions.
 */
using System;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Rendering;
using Microsoft.Xna.Framework.GamerServices;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody
{
    public interface AvatarInterface
    {
        void Animate(Single SecondsElapsed, NeoAnimation DefaultAni, BotFrame[] botFrame, String[] LocalBoneNames);

        void Render(MatrixClass RenderWorldRender, Boolean[] IntersectingLights);

        void SetDebugBone(Int32 SelectedBone);

        void Reset();

        void DebugUpd8BindPose();

        AvatarDescription AvatarDescription { set; get; }

        Single GetYOffset();

        void SetExpression(AvatarExpressions Expression);
    }
}
