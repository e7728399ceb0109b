/*
 * Drives a player character whose physics body is paired with two sensor spheres, one below the
 * body and one ahead of it. Collision callbacks are turned into per-step flags for ground, wall,
 * ceiling, interactive volumes and warps. PreEvents clears those flags each step, and
 * OnCollisionBegin and OnCollisionActive set them again from the contacts reported, so the state
 * machine built in InitStateMachine sees only the current step's contacts. The class also switches
 * the body between normal and attack body types and toggles friction. It draws a fading trail of
 * up to five captured poses: Animate times the captures, and Draw takes and renders them.
 */
using System;
using System.Collections.Generic;
using Base3DWrappers;
using MadMan3D;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.Attacks;
using GameObjectCollections.InteractiveObjects;
using Utilities;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class Fr33Controller : UserCharacter, AttackInterface
    {
        /// <summary>
        /// Receives the primitive returned by ActivateCollisionBoundingBox in the constructor; at
        /// that call the field still holds its default value.
        /// </summary>
        Primitive BoxHullPhysBox;
        enum PhysModes { None, Capsule, BoxHull }
        /// <summary>
        /// Starts at None so that the first SetBoxHullPhysics call in the constructor is not
        /// skipped by its early return.
        /// </summary>
        PhysModes PhysMode = PhysModes.None;

        /// <summary>
        /// Set from contacts on the lower feeler and cleared in PreEvents, so IsOnGround can also
        /// count contacts just below the body's box.
        /// </summary>
        public bool GroundFeelerOnGround;
        public bool IsAgainstWall = false;
        /// <summary>
        /// Horizontal unit normal of the chosen wall contact, with Y zeroed before normalizing; it
        /// is meaningful only while IsAgainstWall is true.
        /// </summary>
        public Vector3Class WallNormal = Vector3Class.Create();
        public Vector3Class WallPoint = Vector3Class.Create();
        /// <summary>
        /// Velocity of the wall's body, reset to zero each step in PreEvents.
        /// </summary>
        public Vector3Class WallVelocity = Vector3Class.Create();
        /// <summary>
        /// When true, WallCheck negates the facing dot product, which flips which side's walls are
        /// rejected by its 0.7 test.
        /// </summary>
        public bool ReverseWallDirection = false;
        public bool IsAgainstCeiling = false;
        public Vector3Class CeilingVelocity = Vector3Class.Create();
        /// <summary>
        /// Body friction saved at the end of the constructor, so that SetFriction(true) can restore
        /// it after friction was set to zero.
        /// </summary>
        float CharacterFriction;

        public Fr33Controller(GameInstance GameInstance) : base(GameInstance)
        {
            // The feeler accessors read CollectionNodes[1] and [2], and those indexes depend on
            // this add order: object set first, then the lower feeler, then the front feeler.
            AddObject(GameItemTypes.ObjectSet, new EntityNameStruct("fr33_phystest3"));
            CharacterNode.VisibleOverride = true;

            #region Phys Feelers
            Vector3Class Offset = Vector3Class.Create();
            float PhysFeelerRadius = 0.5f;
            Offset.SetValue(0, 0, 0);
            // Places the lower sphere's centre one radius below the body's bottom, so the sphere
            // touches the box from below. Example: a bottom 1 unit below Position gives Y = -1 -
            // 0.5 = -1.5.
            Offset.Y = CharacterNode.PhysicsBody.AABB_min.Y - CharacterNode.Position.Y;
            Offset.Y -= PhysFeelerRadius;
            AddObject(CreatePhysFeeler(PhysFeelerRadius, Offset));

            PhysFeelerRadius = 0.5f;
            Offset.SetValue(0, 0, 0);
            // Position.X minus AABB_min.X is the box's half-width, and the sphere centre sits one
            // radius plus 0.5 beyond it. Example: a half-width of 1 gives X = 1 + 0.5 + 0.5 = 2.
            Offset.X = -CharacterNode.PhysicsBody.AABB_min.X + CharacterNode.Position.X;
            Offset.X += PhysFeelerRadius + 0.5f;
            AddObject(CreatePhysFeeler(PhysFeelerRadius, Offset));
            #endregion

            CharacterNode.PhysicsBody.SetBodyType(BodyTypes.NormalRigidBody);
            CharacterNode.EnableAnimationThreadOverride();
            CharacterNode.PhysicsBody.DisableRotation = true;
            CharacterNode.EnableAnimationThreadOverride();
            CharacterNode.EnableExtraRenderBoneMatrices();
            // Contact reporting on the main body is what feeds WallCheck and CeilingCheck, which
            // accept only contacts whose HitBody is this body.
            CharacterNode.PhysicsBody.ReportCollisions = true;

            SetBoxHullPhysics();

            BoxHullPhysBox = CharacterNode.PhysicsBody.ActivateCollisionBoundingBox(BoxHullPhysBox);

            Initialize();
            InitMotionEffect();
            // Read after Initialize, so the saved value is the friction the body has once setup
            // has finished.
            CharacterFriction = CharacterNode.PhysicsBody.Friction;
        }

        /// <summary>
        /// Capsule and box hull modes differ here only in whether debug primitive 0 is enabled.
        /// Both methods return early when the mode is already set, so OnUpdatePrimitives runs only
        /// on a change.
        /// </summary>
        public void SetCapsulePhysics()
        {
            if (PhysMode == PhysModes.Capsule) return;
            PhysMode = PhysModes.Capsule;
            CharacterNode.PhysicsBody.DebugPrimitives[0].Enabled = true;
            CharacterNode.PhysicsBody.OnUpdatePrimitives();
        }

        public void SetBoxHullPhysics()
        {
            if (PhysMode == PhysModes.BoxHull) return;
            PhysMode = PhysModes.BoxHull;
            CharacterNode.PhysicsBody.DebugPrimitives[0].Enabled = false;
            CharacterNode.PhysicsBody.OnUpdatePrimitives();
        }

        /// <summary>
        /// The setter ignores assignments, so this value stays true.
        /// </summary>
        public override bool TopLevel { get { return true; } set { } }

        public GameEmptyPhysicsVolume LowerPhysFeeler { get { return CollectionNodes[1].AsEmptyPhysicsVolume; } }

        public GameEmptyPhysicsVolume FrontPhysFeeler { get { return CollectionNodes[2].AsEmptyPhysicsVolume; } }

        /// <summary>
        /// Builds a sensor sphere that neither pushes nor is pushed by other bodies, always checks
        /// for collisions and reports its contacts. Those contacts reach this controller's
        /// callbacks with HitBody equal to the feeler's body.
        /// </summary>
        public GameEmptyPhysicsVolume CreatePhysFeeler(float Radius, Vector3Class Offset)
        {
            Body NewBody;
            Sphere_Geometry Geo = new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Offset, Radius);
            NewBody = new Body(GameInstance.PhysicsWorld, null, Geo, 0.0f);
            NewBody.AffectedByOtherBodies = false;
            NewBody.AffectOtherBodies = false;
            NewBody.AlwaysCheckForCollisions = true;
            NewBody.SetBodyType(BodyTypes.NormalRigidBody);
            // Clearing the list before adding leaves None as the only collidable type.
            NewBody.CollidableBodyTypes.Clear();
            NewBody.CollidableBodyTypes.Add(BodyTypes.None);
            NewBody.ReportCollisions = true;
            NewBody.DontCollideWithSameTopLevelParent = true;

            GameEmptyPhysicsVolume Ret = new GameEmptyPhysicsVolume(GameInstance, NewBody);
            Ret.Connect(CharacterNode.GlobalConnectionSphere, MatrixClass.CreateFromIdentity());
            return Ret;
        }

        /// <summary>
        /// After the normal debug draw, outlines the character's and the lower feeler's
        /// axis-aligned boxes in green, with centre = min + (max - min) * 0.5. Example: min (0,0,0)
        /// and max (2,4,2) give size (2,4,2) and centre (1,2,1).
        /// </summary>
        public void DrawPhysics(bool WireFrame, ColorClass Color)
        {
            CharacterNode.DrawPhysics(WireFrame, Color);
            LowerPhysFeeler.DrawPhysics(WireFrame, Color);
            FrontPhysFeeler.DrawPhysics(WireFrame, Color);

            Vector3Class Pos = Vector3Class.Create();
            Vector3Class Scale = Vector3Class.Create();
            float Half = 0.5f;
            Scale.SetAs_Subtract(CharacterNode.PhysicsBody.AABB_max, CharacterNode.PhysicsBody.AABB_min);
            Pos.SetAs_Multiply(Scale, ref Half);
            Pos.SetAs_Add(CharacterNode.PhysicsBody.AABB_min, Pos);
            Box_Geometry Box = new Box_Geometry(MatrixClass.CreateFromIdentity(), Pos, Scale);
            Box.DebugDraw(GameInstance.RenderController, new ColorClass(0, 255, 0), true);

            Scale.SetAs_Subtract(LowerPhysFeeler.PhysicsBody.AABB_max, LowerPhysFeeler.PhysicsBody.AABB_min);
            Pos.SetAs_Multiply(Scale, ref Half);
            Pos.SetAs_Add(LowerPhysFeeler.PhysicsBody.AABB_min, Pos);
            Box = new Box_Geometry(MatrixClass.CreateFromIdentity(), Pos, Scale);
            Box.DebugDraw(GameInstance.RenderController, new ColorClass(0, 255, 0), true);
        }

        public bool IsOnGround(bool IncludeFeeler)
        {
            // isOnGround comes from the base class; passing true also accepts the lower feeler's
            // ground contact from the current step.
            if (isOnGround) return true;
            if (IncludeFeeler && GroundFeelerOnGround) return true;
            return false;
        }

        public override void PreEvents()
        {
            base.PreEvents();
            // The collision checks only ever set these flags to true, so they must be cleared
            // before each step's callbacks. Otherwise a wall, ceiling or volume would stay
            // reported after contact ends.
            GroundFeelerOnGround = false;
            IsAgainstWall = false;
            IsAgainstCeiling = false;
            ActiveInteractiveVolumes.ClearAndNull();
            WallVelocity.SetValue(0, 0, 0);
            CeilingVelocity.SetValue(0, 0, 0);
        }

        /// <summary>
        /// Runs the same checks as OnCollisionActive plus WarpCheck, so a warp fires only on the
        /// first contact with a volume and not on every step the character stays inside it.
        /// </summary>
        public override void OnCollisionBegin(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            GroundFeelerCheck(HitBody, GameObject, Info);
            WallCheck(HitBody, GameObject, Info);
            CeilingCheck(HitBody, GameObject, Info);
            InteractiveObjectCheck(HitBody, GameObject, Info);
            WarpCheck(HitBody, GameObject, Info);
        }

        public override void OnCollisionActive(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionActive(HitBody, GameObject, Info);
            GroundFeelerCheck(HitBody, GameObject, Info);
            WallCheck(HitBody, GameObject, Info);
            CeilingCheck(HitBody, GameObject, Info);
            InteractiveObjectCheck(HitBody, GameObject, Info);
        }

        void GroundFeelerCheck(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            // Once any contact has confirmed ground, later callbacks in the same step skip the
            // work.
            if (GroundFeelerOnGround) return;

            // Only contacts on the lower feeler count here, and SubGroundCheck decides each one.
            if (HitBody == LowerPhysFeeler.PhysicsBody)
            {
                for (int i = 0; i < Info.Count; i++)
                {
                    if (SubGroundCheck(GameObject, Info[i]))
                        GroundFeelerOnGround = true;
                }
            }
        }

        void WallCheck(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            if (HitBody == CharacterNode.PhysicsBody)
            {
                for (int i = 0; i < Info.Count; i++)
                {
                    if (SubWallCheck(GameObject, Info[i]))
                    {
                        // tempV is shared scratch that SubWallCheck has just overwritten, so the
                        // normal is reloaded here and flattened onto XZ. Example: (0.6, 0.05, 0.8)
                        // becomes (0.6, 0, 0.8).
                        tempV.SetValue(Info[i].Normal);
                        tempV.Y = 0;
                        tempV.Normalize();
                        float temp;
                        float temp2;
                        Vector3Class.Dot(tempV, CharacterNode.FacingDirection, out temp);
                        if (ReverseWallDirection)
                            temp = -temp;
                        // A normal that points along the facing direction (dot above 0.7, roughly
                        // within 45 degrees) is not treated as a wall. Returning here ends the
                        // scan of this batch's remaining contacts.
                        if (temp > 0.7f) return;
                        // When a wall is already recorded, a contact whose dot exceeds the
                        // recorded normal's dot is skipped. Example: with -0.9 recorded, a new
                        // contact at -0.5 is skipped.
                        if (IsAgainstWall)
                        {
                            Vector3Class.Dot(WallNormal, CharacterNode.FacingDirection, out temp2);
                            if (temp > temp2)
                                continue;
                        }
                        WallNormal.SetValue(tempV);
                        WallPoint.SetValue(Info[i].Pos);
                        IsAgainstWall = true;
                        // SubWallCheck has already confirmed that GameObject is a GameBody, so its
                        // physics body supplies the wall velocity.
                        GameObject.AsPhysicsEntity.PhysicsBody.GetVelocity(WallVelocity);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a contact only from a GameBody that affects other bodies and whose normalized
        /// normal is nearly horizontal, meaning |Y| &lt; 0.1.
        /// </summary>
        protected bool SubWallCheck(GameObject GameObject, ContactInfo CI)
        {
            if (GameObject is GameBody && GameObject.AsPhysicsEntity.PhysicsBody.AffectOtherBodies)
            {
                tempV.SetValue(CI.Normal);
                tempV.Normalize();
                if (Math.Abs(tempV.Y) < 0.1f)
                    return true;                
            }
            return false;
        }

        void CeilingCheck(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {

            // Only the first ceiling hit per step is kept. Within one batch, later matching
            // contacts rewrite CeilingVelocity from the same body.
            if (IsAgainstCeiling) return;

            if (HitBody == CharacterNode.PhysicsBody)
            {
                for (int i = 0; i < Info.Count; i++)
                {
                    if (SubCeilingCheck(GameObject, Info[i]))
                    {
                        IsAgainstCeiling = true;
                        GameObject.AsPhysicsEntity.PhysicsBody.GetVelocity(CeilingVelocity);
                    }
                }
            }
        }

        protected bool SubCeilingCheck(GameObject GameObject, ContactInfo CI)
        {
            if (GameObject is GameBody && GameObject.AsPhysicsEntity.PhysicsBody.AffectOtherBodies)
            {
                tempV.SetValue(CI.Normal);
                tempV.Normalize();
                // After normalizing, Y below -0.9 means the normal lies within about 26 degrees of
                // straight down.
                if (tempV.Y < -0.9f)
                    return true;
            }
            return false;
        }

        public override void Reset()
        {
            base.Reset();
        }

        public void SetFriction(bool FrictionOn)
        {
            // Restores the friction saved in the constructor, or sets it to zero.
            if (FrictionOn)
                CharacterNode.PhysicsBody.Friction = CharacterFriction;
            else CharacterNode.PhysicsBody.Friction = 0;
        }

        public override bool ButtonDown(UserInputButtons Button)
        {
            return base.ButtonDown(Button);
        }        

        #region AttackInterface Members

        public override AttackTeams AttackTeam { get { return AttackTeams.GoodGuys; } }

        /// <summary>
        /// Power is updated on every call, even while already attacking; the body type changes only
        /// on entry to attack mode.
        /// </summary>
        public void BeginAttack(int Power)
        {
            attackPower = Power;

            if (AttackMode) return;
            AttackMode = true;
            CharacterNode.PhysicsBody.SetBodyType(AttackBody);
        }

        public void EndAttack()
        {
            if (!AttackMode) return;
            AttackMode = false;
            CharacterNode.PhysicsBody.SetBodyType(BodyTypes.NormalRigidBody);
        }

        bool AttackMode = false;

        /// <summary>
        /// Type set applied during attacks: the normal rigid type plus AttackBody. EndAttack goes
        /// back to NormalRigidBody alone.
        /// </summary>
        BodyTypes[] AttackBody = new BodyTypes[] { BodyTypes.NormalRigidBody, BodyTypes.AttackBody };

        int attackPower;
        
        public int AttackPower { get { return attackPower; } }
        #endregion

        #region Default State Stuff

        protected override void SetDefaultValues()
        {
        }

        protected override void InitStateMachine()
        {

            // IdleState is kept in a local so that its StateName can name the machine's starting
            // state.
            List<CharacterState> CharStateList = new List<CharacterState>();
            IdleState IdleState = new IdleState(GameInstance, this);
            CharStateList.Add(IdleState);
            CharStateList.Add(new WalkState(GameInstance, this));
            CharStateList.Add(new RunLightCrashState(GameInstance, this));
            CharStateList.Add(new SlideCrashState(GameInstance, this));
            CharStateList.Add(new JumpState(GameInstance, this));
            CharStateList.Add(new SuperJumpState(GameInstance, this));
            CharStateList.Add(new FallingState(GameInstance, this));
            CharStateList.Add(new Turn180State(GameInstance, this));
            CharStateList.Add(new PushState(GameInstance, this));
            CharStateList.Add(new StopRunState(GameInstance, this));

            CharStateList.Add(new DiveState(GameInstance, this));
            CharStateList.Add(new DiveCrashState(GameInstance, this));
            CharStateList.Add(new SlideState(GameInstance, this));
            CharStateList.Add(new PostSlideState(GameInstance, this));

            CharStateList.Add(new HurdleState(GameInstance, this));
            CharStateList.Add(new CeilingGrabState(GameInstance, this));
            CharStateList.Add(new CeilingWalkState(GameInstance, this));

            CharStateList.Add(new WallGrabState(GameInstance, this));
            CharStateList.Add(new WallJumpState(GameInstance, this));
            CharStateList.Add(new LedgeClimbState(GameInstance, this));

            CharStateList.Add(new LandState(GameInstance, this));

            StateMachine = new CharacterStateMachine(GameInstance, this, CharStateList, IdleState.StateName);
        }

        protected override void InitDelegates()
        {
            base.InitDelegates();
        }
        #endregion

        #region Motion Effect
        /// <summary>
        /// Size of the ring buffer of captured poses that make up the trail.
        /// </summary>
        const int TotalMotionCount = 5;

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            AnimateMotionEffect(SecondsElapsed);
        }

        /// <summary>
        /// Seconds between captures; MotionEffectActivate recomputes it as 3 / speed.
        /// </summary>
        float MotionCaptureInterval = 0.1f;

        public void MotionEffectActivate(float CurrentSpeed)
        {
            // Example: a speed of 30 gives 0.1 s between captures, so higher speed captures more
            // often. A speed of zero gives infinity under float division, and at most one more
            // capture follows.
            MotionCaptureInterval = 3 / CurrentSpeed;
            MotionEffectActive = true;
        }

        public void MotionEffectDeactivate()
        {
            MotionEffectActive = false;
        }

        void InitMotionEffect()
        {
            // A single translucent entry stands for the whole trail when GetDrawableObjects queues
            // it.
            MotionAMC = new AlphaMeshClass(this, float.MaxValue);

            MotionShaders = new ShaderInfo[TotalMotionCount][];
            MotionTransforms = new MatrixClass[TotalMotionCount];
            MotionTimers = new float[TotalMotionCount];
            for (int i = 0; i < TotalMotionCount; i++)
            {
                MotionShaders[i] = new ShaderInfo[CharacterNode.Shaders.Length];
                for (int s = 0; s < CharacterNode.Shaders.Length; s++)
                {
                    MotionShaders[i][s] = new ShaderInfo(CharacterNode.Shaders[s], true, GameInstance.RenderController);
                    MotionShaders[i][s].AlphaBlend = true;
                    int x = CharacterNode.GetShaderBoneCount(s);
                    MotionShaders[i][s].Bones = new MatrixClass[x];
                    for (int b = 0; b < x; b++)
                        MotionShaders[i][s].Bones[b] = MatrixClass.CreateFromIdentity();
                }
                MotionTransforms[i] = MatrixClass.CreateFromIdentity();
            }
            MotionIndex = 0;
            ActiveMotionCount = 0;
        }

        /// <summary>
        /// Only flags a capture by setting MotionUpdate; DrawMotionEffect takes the capture and
        /// clears the flag. The countdown pauses while a capture is pending. Slot lifetimes fall
        /// until just below zero, which DrawMotionEffect treats as expired.
        /// </summary>
        void AnimateMotionEffect(float SecondsElapsed)
        {
            if (MotionEffectActive && !MotionUpdate)
            {
                MotionCaptureTimer -= SecondsElapsed;
                if (MotionCaptureTimer < 0)
                {
                    MotionCaptureTimer = MotionCaptureInterval;
                    MotionUpdate = true;
                }
            }          
            
            for (int i = 0; i < TotalMotionCount; i++)
            {
                if (MotionTimers[i] >= 0)
                    MotionTimers[i] -= SecondsElapsed;
            }
        }
        
        /// <summary>
        /// One shader copy per snapshot and per character shader, each with its own bone array for
        /// GetRenderState to fill.
        /// </summary>
        ShaderInfo[][] MotionShaders;
        MatrixClass[] MotionTransforms;
        float[] MotionTimers;
        /// <summary>
        /// MotionIndex is the newest slot, and ActiveMotionCount is how many slots, counting back
        /// from it, may still be drawn.
        /// </summary>
        int MotionIndex;
        int ActiveMotionCount;
        bool MotionUpdate = false;
        float MotionCaptureTimer;
        AlphaMeshClass MotionAMC;
        bool MotionEffectActive;        

        void DrawMotionEffect(DrawOrder Level)
        {
            if (MotionUpdate)
            {
                // Advances the ring before capturing, so the newest pose overwrites the oldest
                // slot. Its lifetime is six intervals: 5 * 1.2 * 0.1 = 0.6 s.
                MotionIndex = (MotionIndex + 1) % TotalMotionCount;
                ActiveMotionCount = Math.Min(ActiveMotionCount + 1, TotalMotionCount);
                CharacterNode.GetRenderState(MotionTransforms[MotionIndex], MotionShaders[MotionIndex]);
                MotionTimers[MotionIndex] = TotalMotionCount * 1.2f * MotionCaptureInterval;                
                MotionUpdate = false;
            }
            
            for (int i = 0; i < ActiveMotionCount; i++)
            {
                // Walks from newest to oldest and wraps negative indexes. Example: MotionIndex 1
                // and i = 3 give -2 + 5 = 3.
                int Index = MotionIndex - i;
                if (Index < 0) Index = TotalMotionCount + Index;
                float AlphaLevel = MotionTimers[Index];
                // An expired slot shrinks the active count, which also shortens this loop. Older
                // slots were captured first, so they normally expire first.
                if (AlphaLevel < 0)
                {
                    ActiveMotionCount--;
                    continue;
                }
                // Alpha is remaining lifetime over full lifetime, near 1 when fresh and falling to
                // 0. Example: 0.3 s left of 0.6 s gives 0.5.
                AlphaLevel /= TotalMotionCount * 1.2f * MotionCaptureInterval;                
                // Skips a snapshot in the first 5% of its life, so a pose that was just captured
                // is not drawn.
                if (AlphaLevel > 0.95f) continue;

                for (int s = 0; s < MotionShaders[Index].Length; s++)
                {
                    MotionShaders[Index][s].AlphaBlend = true;
                    MotionShaders[Index][s].Alpha = AlphaLevel;
                    GameInstance.RenderController.Render(MotionShaders[Index][s], MotionTransforms[Index]);
                }
            }
        }

        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
            base.GetDrawableObjects(MeshLevels);
            // The trail entry is also queued while a capture is pending, because the capture
            // itself is taken in DrawMotionEffect.
            if (ActiveMotionCount <= 0 && !MotionUpdate) return;
            MotionAMC.dist = CharacterNode.RenderMinDistanceToCameraSquared;
            MeshLevels[(int)DrawOrder.TranslucentChar].Add(MotionAMC);
        }

        public override void Draw(DrawOrder Level)
        {
            // Ignores Level and draws only the trail.
            DrawMotionEffect(Level);
        }
        #endregion

        #region Common Interactive Volume Code

        /// <summary>
        /// Volumes touched in the current step, refilled by InteractiveObjectCheck and emptied in
        /// PreEvents. The same volume may appear more than once.
        /// </summary>
        ExtendableArray<InteractiveVolume> ActiveInteractiveVolumes = new ExtendableArray<InteractiveVolume>(5);

        void InteractiveObjectCheck(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            if (GameObject.ItemType != GameItemTypes.EmptyPhysicsVolume) return;
            InteractiveVolume IV = InteractiveVolume.FindInteractiveParent(GameObject);
            // A null result means the object has no interactive parent, and nothing is added.
            if (IV == null) return;
            ActiveInteractiveVolumes.Add(IV);            
        }

        public bool IsInIV(InteractiveVolume.InteractiveVolumeTypes Type)
        {
            return (GetIV(Type) != null);
        }

        /// <summary>
        /// Returns the first matching volume in contact order, or null; duplicates in the list do
        /// not change the result.
        /// </summary>
        public InteractiveVolume GetIV(InteractiveVolume.InteractiveVolumeTypes Type)
        {
            for (int i = 0; i < ActiveInteractiveVolumes.Count; i++)
            {
                if (ActiveInteractiveVolumes[i].IsIType(Type))
                    return ActiveInteractiveVolumes[i];
            }
            return null;
        }
        #endregion

        #region Warp Pipe
        /// <summary>
        /// Called only from OnCollisionBegin. A WarpTo volume moves the character to its paired
        /// volume's position, and nothing happens when there is no pair.
        /// </summary>
        void WarpCheck(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {            
            if (GameObject.ItemType != GameItemTypes.EmptyPhysicsVolume) return;
            InteractiveVolume IV = InteractiveVolume.FindInteractiveParent(GameObject);
            if (IV == null) return;
            if (IV.IsIType(InteractiveVolume.InteractiveVolumeTypes.WarpTo))
            {
                IV = IV.FindPairedWarp();
                if (IV != null)
                    CharacterNode.SetPosition(IV.Volume.Position);
            }
        }
        #endregion
    }
}
