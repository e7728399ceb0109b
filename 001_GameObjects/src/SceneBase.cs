using System;
using System.Collections.Generic;
using System.Linq;
using Base3DWrappers;
using Utilities;
using GameObjects.Entity;
using GameObjects.Camera;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.SkyBox;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using MadMan3DPhysics;

namespace GameObjects
{
    public class SceneBase
    {
        public enum RenderLevels
        {
            Shadow = 0,
            Initial = 1,
            Secondary = 2,
            Lighting = 3,
            Splatter = 4,
            AlphaBlended = 5,
            AlphaBlended_Sorted = 6,
            ImageWarp = 7,
            Post = 8,
            Reflection = 9,
        }


        private static bool AlphaSortThreadActive = false;

        private const int RenderLevelCount = 10;

        object SwapLock = new object();
        object AnimateObjectsLock = new object();
        object RenderObjectsLock = new object();


        
        public ExtendableArray<GameObject> EnemyList = new ExtendableArray<GameObject>(50);
        private SceneQuadrant QuadTree;
        GameInstance GameInstance;



                
        bool AnimateUpdate;
        bool RenderUpdate;
        bool RenderUpdate_Swap;

        GameSkyBox skyBox;
        CameraContainer cameraContainer;

        object GatherAlphaMeshes_LockObj = new object();

        ExtendableArray<GameObject> AnimateObjects_Working = new ExtendableArray<GameObject>(400);
        ExtendableArray<GameObject> AnimateObjects_Temp = new ExtendableArray<GameObject>(400);
        ExtendableArray<GameObject> AnimateObjects_Animate = new ExtendableArray<GameObject>(400);

        ExtendableArray<AlphaMeshClass>[] RenderObjects_Working = new ExtendableArray<AlphaMeshClass>[]
        {  
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
        };

        ExtendableArray<AlphaMeshClass>[] RenderObjects = new ExtendableArray<AlphaMeshClass>[]
        {  
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
        };

        ExtendableArray<AlphaMeshClass>[] RenderObjects_Swap = new ExtendableArray<AlphaMeshClass>[]
        {  
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
        };

        ExtendableArray<AlphaMeshClass>[] RenderObjects_Render = new ExtendableArray<AlphaMeshClass>[]
        {  
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
            new ExtendableArray<AlphaMeshClass>(),
        };

        ExtendableArray<GameObject> VisibleObjects_Working = new ExtendableArray<GameObject>(400);
        ExtendableArray<GameObject> VisibleObjects = new ExtendableArray<GameObject>(400);
        ExtendableArray<GameObject> VisibleObjects_Swap = new ExtendableArray<GameObject>(400);
        ExtendableArray<GameObject> VisibleObjects_Render = new ExtendableArray<GameObject>(400);


        Comparison<AlphaMeshClass> NameComparison = new Comparison<AlphaMeshClass>(NameComparisonFunc);

        public SceneBase(GameInstance GameInstance)
        {
            GameInstance.Scene = this;
            this.GameInstance = GameInstance;
            UpdateWorldDimensions(false, Vector3Class.Create(float.MaxValue, float.MaxValue, float.MaxValue), Vector3Class.Create(float.MinValue, float.MinValue, float.MinValue), -1);
        }

        public void TrimQuadrants()
        {

           QuadTree.Trim();            
        }

        public void UpdateWorldDimensions(bool Partition, Vector3Class max, Vector3Class min, int SceneNodeCount)
        {
            GameInstance.RenderController.SetViewableWorld(min, max);

            QuadTree = new SceneQuadrant(GameInstance, min, max, Partition, true);
            for (int ItemLoop = 0; ItemLoop < SceneNodes.Count; ItemLoop++)
            {
                QuadTree.AddItemCheck(SceneNodes[ItemLoop]);
            }

            SceneNodes.SetBaseSize(SceneNodeCount);
            NewNodes.SetBaseSize(SceneNodeCount);
            RemovedNodes.SetBaseSize(SceneNodeCount);


            AnimateObjects_Temp.SetBaseSize(SceneNodeCount);
            AnimateObjects_Animate.SetBaseSize(SceneNodeCount);
            AnimateObjects_Working.SetBaseSize(SceneNodeCount);

            for (int Index = 0; Index < 3; Index++)
            {
                RenderObjects[Index].SetBaseSize(SceneNodeCount);
                RenderObjects_Render[Index].SetBaseSize(SceneNodeCount);
                RenderObjects_Working[Index].SetBaseSize(SceneNodeCount);
                RenderObjects_Swap[Index].SetBaseSize(SceneNodeCount);
            }
            VisibleObjects.SetBaseSize(SceneNodeCount);
            VisibleObjects_Render.SetBaseSize(SceneNodeCount);
            VisibleObjects_Swap.SetBaseSize(SceneNodeCount);
            VisibleObjects_Working.SetBaseSize(SceneNodeCount);

        }

        public void PreReleaseEvents()
        {
            for (int Index = 0; Index < AnimateObjects_Animate.Count; Index++)
            {
                if (!AnimateObjects_Animate[Index].Disposed)
                {
                    AnimateObjects_Animate[Index].PreEvents();
                }
            }
        }
        public void PostReleaseEvents()
        {
            for (int Index = 0; Index < AnimateObjects_Animate.Count; Index++)
            {
                if (!AnimateObjects_Animate[Index].Disposed)
                {
                    AnimateObjects_Animate[Index].PostEvents();
                }
            }
        }

        public void Animate(float SecondsElapsed)
        {
            ActiveLights_Next.Clear();



            lock (AnimateObjectsLock) // main purpose is to just to prevent this from getting adjusted while we setup the dimensions
            {
                if (AnimateUpdate)
                {
                    AnimateUpdate = false;
                    ExtendableArray<GameObject> Temp = AnimateObjects_Animate;
                    AnimateObjects_Animate = AnimateObjects_Temp;
                    AnimateObjects_Temp = Temp;
                }
            }

            for (int Index = 0; Index < AnimateObjects_Animate.Count; Index++)
            {
                if (!AnimateObjects_Animate[Index].Disposed)
                {
                    AnimateObjects_Animate[Index].PreAnimate();
                }
            }

            if (skyBox != null) skyBox.Animate(SecondsElapsed);

            for (int Index = 0; Index < AnimateObjects_Animate.Count; Index++)
            {
                if (!AnimateObjects_Animate[Index].Disposed)
                {
                    AnimateObjects_Animate[Index].Animate(SecondsElapsed);
                }
            }

            if (cameraContainer != null) cameraContainer.Animate(SecondsElapsed);

            UpdateNewNodes();
            GameInstance.EventTimer.Animate(SecondsElapsed);


            for (int Index = 0; Index < AnimateObjects_Animate.Count; Index++)
            {
                if (!AnimateObjects_Animate[Index].Disposed)
                {
                    AnimateObjects_Animate[Index].PostAnimate();
                }
            }
            if (!GameInstance.IsMultiThreaded)
            {
                SwitchRenderState_Ani();
                SwitchRenderState_Render();
            }
        }

        public void SwitchRenderState_Ani()
        {

            if (!AlphaSortThreadActive)
            {
                GatherAlphaMeshes();
            }

            lock (SwapLock)
            {
                if (CameraContainer != null)
                {
                    CameraContainer.SwitchRenderState_Ani();
                }


                lock (RenderObjectsLock)
                {
                    if (RenderUpdate)
                    {
                        RenderUpdate = false;
                        RenderUpdate_Swap = true;
                        ExtendableArray<AlphaMeshClass>[] Temp = RenderObjects_Swap;

                        RenderObjects_Swap = RenderObjects;

                        RenderObjects = Temp;


                        ExtendableArray<GameObject> Temp2 = VisibleObjects_Swap;

                        VisibleObjects_Swap = VisibleObjects;

                        VisibleObjects = Temp2;
                    }

              
                    for (int Index = 0; Index < VisibleObjects_Swap.Count; Index++)
                    {
                        VisibleObjects_Swap[Index].SwitchRenderState_Ani();
                    }
                }

                List<Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight> NextLight = ActiveLights_Next;
                ActiveLights_Next = ActiveLights_Swap;
                ActiveLights_Swap = NextLight;

            }
        }

        public void SwitchRenderState_Render()
        {
            lock (SwapLock)
            {


                lock (RenderObjectsLock)
                {

                    if (RenderUpdate_Swap)
                    {
                        RenderUpdate_Swap = false;
                        ExtendableArray<AlphaMeshClass>[] Temp = RenderObjects_Swap;

                        RenderObjects_Swap = RenderObjects_Render;

                        RenderObjects_Render = Temp;


                        ExtendableArray<GameObject> Temp2 = VisibleObjects_Swap;

                        VisibleObjects_Swap = VisibleObjects_Render;

                        VisibleObjects_Render = Temp2;
                    }
                }


                for (int Index = 0; Index < VisibleObjects_Render.Count; Index++)
                {
                    VisibleObjects_Render[Index].SwitchRenderState_Render();
                }

                if (CameraContainer != null)
                {
                    CameraContainer.SwitchRenderState_Render();
                }



                {
                    List< Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight> Temp = ActiveLights;

                    ActiveLights = ActiveLights_Swap;

                    ActiveLights_Swap = Temp;

                    GameInstance.RenderController.BeginSetLights();
                    for (int Index = 0; Index < ActiveLights.Count; Index++)
                    {
                        if (ActiveLights[Index].LightInfo.ExtraMultiplier > .001f)
                        {
                            GameInstance.RenderController.AddLight(ActiveLights[Index].LightInfo);
                        }
                    }
                }
            }
        }

        public void Reset()
        {
            lock (SwapLock)
            {
                for (int ItemLoop = 0; ItemLoop < SceneNodes.Count; ItemLoop++)
                {
                    SceneNodes[ItemLoop].Reset();
                }
            }
        }

        public void RefreshDrawables()
        {
         
            GatherAlphaMeshes();

   
            lock (RenderObjectsLock)
            {


                ExtendableArray<AlphaMeshClass>[] Temp2 = RenderObjects;
                RenderObjects = RenderObjects_Render;
                RenderObjects_Render = Temp2;

            }
            lock (AnimateObjectsLock)
            {
                ExtendableArray<GameObject> Temp = AnimateObjects_Animate;
                AnimateObjects_Animate = AnimateObjects_Temp;
                AnimateObjects_Temp = Temp;
            }

            AnimateUpdate = false;
            RenderUpdate = false;
        }



        void GatherAlphaMeshes()
        {
            if(GameInstance.AnimateThreadLocked)
            {
                return;
            }
            lock (GatherAlphaMeshes_LockObj) //prevent recursive calls, shouldn't happen.
            {
                AnimateObjects_Working.Clear();
                QuadTree.VisibleCheck(AnimateObjects_Working);
                lock (AnimateObjectsLock) //should be ok because the main thread only locks this to just check simple boolean
                {
                    AnimateUpdate = true;
                    ExtendableArray<GameObject> Temp = AnimateObjects_Temp;
                    AnimateObjects_Temp = AnimateObjects_Working;
                    AnimateObjects_Working = Temp;
                }

                for (int Index = 0; Index < RenderLevelCount; Index++)
                {
                    RenderObjects_Working[Index].Clear();
                }

                VisibleObjects_Working.Clear();

                QuadTree.GatherMeshes(RenderObjects_Working, VisibleObjects_Working);

                RenderObjects_Working[(int)RenderLevels.AlphaBlended_Sorted].Sort();

                bool Alpha_And_Particle_SortByName = false;
                if (Alpha_And_Particle_SortByName)
                {
                    RenderObjects_Working[(int)RenderLevels.Initial].Sort(NameComparison);
                    RenderObjects_Working[(int)RenderLevels.Secondary].Sort(NameComparison);
                    RenderObjects_Working[(int)RenderLevels.AlphaBlended].Sort(NameComparison);
                }


                lock (RenderObjectsLock) //should be ok because the main thread only locks this to just check simple boolean
                {
                    RenderUpdate = true;
                    ExtendableArray<AlphaMeshClass>[] Temp = RenderObjects;
                    RenderObjects = RenderObjects_Working;
                    RenderObjects_Working = Temp;

                    ExtendableArray<GameObject> Temp2 = VisibleObjects;
                    VisibleObjects =VisibleObjects_Working;
                    VisibleObjects_Working = Temp2;
                }

            }
        }
        private static int NameComparisonFunc(AlphaMeshClass p1, AlphaMeshClass p2)
        {
            return p1.GameObject.ItemName.Name.CompareTo(p2.GameObject.ItemName.Name);
        }

        ExtendableArray<GameObject> SceneNodes = new ExtendableArray<GameObject>();


        ExtendableArray<GameObject> NewNodes = new ExtendableArray<GameObject>();
        ExtendableArray<GameObject> RemovedNodes = new ExtendableArray<GameObject>();


        public ExtendableArray<GameObject> ActiveItemList => AnimateObjects_Animate;


        public List<Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight> ActiveLights = new List<Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight>();
        public List<Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight> ActiveLights_Next = new List<Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight>();
        public List<Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight> ActiveLights_Swap = new List<Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight>();


        public static RenderLevels ShaderToRenderLevelConvert(MadMan3D.Definitions.MadShaders.DrawOrder DrawOrder)
        {
            switch (DrawOrder)
            {
                case MadMan3D.Definitions.MadShaders.DrawOrder.Shadow: return RenderLevels.Shadow;
                case MadMan3D.Definitions.MadShaders.DrawOrder.Initial: return RenderLevels.Initial;
                case MadMan3D.Definitions.MadShaders.DrawOrder.Secondary: return RenderLevels.Secondary;
                case MadMan3D.Definitions.MadShaders.DrawOrder.Lighting: return RenderLevels.Lighting;
                case MadMan3D.Definitions.MadShaders.DrawOrder.Splatter: return RenderLevels.Splatter;
                case MadMan3D.Definitions.MadShaders.DrawOrder.AlphaBlended: return RenderLevels.AlphaBlended;
                case MadMan3D.Definitions.MadShaders.DrawOrder.AlphaBlended_Sorted: return RenderLevels.AlphaBlended_Sorted;
                case MadMan3D.Definitions.MadShaders.DrawOrder.ImageWarp: return RenderLevels.ImageWarp;
                case MadMan3D.Definitions.MadShaders.DrawOrder.Post: return RenderLevels.Post;
                case MadMan3D.Definitions.MadShaders.DrawOrder.Reflection: return RenderLevels.Reflection;
                default: throw new Exception("bad draw order conversion : " + DrawOrder);
            }
        }
        public static MadMan3D.Definitions.MadShaders.DrawOrder RenderLevelToShaderConvert(RenderLevels Level)
        {
            switch (Level)
            {
                case RenderLevels.Shadow: return MadMan3D.Definitions.MadShaders.DrawOrder.Shadow;
                case RenderLevels.Initial: return MadMan3D.Definitions.MadShaders.DrawOrder.Initial;
                case RenderLevels.Secondary: return MadMan3D.Definitions.MadShaders.DrawOrder.Secondary;
                case RenderLevels.Lighting: return MadMan3D.Definitions.MadShaders.DrawOrder.Lighting;
                case RenderLevels.Splatter: return MadMan3D.Definitions.MadShaders.DrawOrder.Splatter;
                case RenderLevels.AlphaBlended: return MadMan3D.Definitions.MadShaders.DrawOrder.AlphaBlended;
                case RenderLevels.AlphaBlended_Sorted: return MadMan3D.Definitions.MadShaders.DrawOrder.AlphaBlended_Sorted;
                case RenderLevels.ImageWarp: return MadMan3D.Definitions.MadShaders.DrawOrder.ImageWarp;
                case RenderLevels.Post: return MadMan3D.Definitions.MadShaders.DrawOrder.Post;
                case RenderLevels.Reflection: return MadMan3D.Definitions.MadShaders.DrawOrder.Reflection;
                default: throw new Exception("Bas Render Level : " + Level);
            }
        }

        private void SubDraw(RenderLevels DrawLevel)
        {
            MadMan3D.Definitions.MadShaders.DrawOrder DrawOrder = RenderLevelToShaderConvert(DrawLevel);
            for (int ItemLoop = 0; ItemLoop < RenderObjects_Render[(int)DrawLevel].Count; ItemLoop++)
            {
#if DEBUG
                if (RenderObjects_Render[(int)DrawLevel][ItemLoop] == null)
                {
                    throw new ArgumentNullException("Invalid array Index during RenderObjects_Render");
                }
#endif
                if (!RenderObjects_Render[(int)DrawLevel][ItemLoop].GameObject.Disposed)
                {
                    RenderObjects_Render[(int)DrawLevel][ItemLoop].GameObject.Draw(DrawOrder);
                }
            }
        }
        public void Draw_0_Shadows() { SubDraw(RenderLevels.Shadow); }
        public void Draw_0b_Reflections() { DrawReflections(); }
        public void Draw_1_Initial(float SecondsElapsed)
        {
            if (skyBox != null) skyBox.DrawSkybox(false);
            SubDraw(RenderLevels.Initial); 
            SubDraw(RenderLevels.Secondary);
        }
        public void Draw_2_RedrawInitial(float SecondsElapsed) { SubDraw(RenderLevels.Initial); SubDraw(RenderLevels.Secondary); }
        public void Draw_3_Lighting() { SubDraw(RenderLevels.Lighting); }
        public void Draw_4_Splatter() { SubDraw(RenderLevels.Splatter); }
        public void Draw_5_AlphaBlended() { SubDraw(RenderLevels.AlphaBlended); SubDraw(RenderLevels.AlphaBlended_Sorted); }
        public void Draw_6_Warp() { SubDraw(RenderLevels.ImageWarp); }
        public void Draw_7_Post() { SubDraw(RenderLevels.Post); }

        PlaneClass tempP = new PlaneClass();
        ColorClass tempC = new ColorClass();
        MatrixClass tempM = MatrixClass.Create();
        Vector3Class tempV = Vector3Class.Create();

        public void DrawReflections()
        {
            for(int ItemLoop = 0; ItemLoop < RenderObjects_Render[(int)RenderLevels.Reflection].Count;ItemLoop++)
            {
                DrawReflections(RenderObjects_Render[(int)RenderLevels.Reflection][ItemLoop].GameObject.AsReflectionPlane);
            }
        }
        PlaneClass ReflectPlane = new PlaneClass();
        public void DrawReflections(Entity.PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane.GameReflectionPlane ReflectionPlane)
        {
            if (!ReflectionPlane.VisibleCheckResult) return;

            ReflectionPlane.CreateReflection();
        }




        
        public RaytracingInfoClass RayCastVisible(Vector2Class MousePosition, List<GameObject> Exceptions)
        {
            for (int ItemLoop = 0; ItemLoop < SceneNodes.Count; ItemLoop++)
            {
                SetRayCast(SceneNodes[ItemLoop], Exceptions);
            }

            return GameInstance.PhysicsWorld.WorldRayCast(MousePosition, GameInstance.RenderController.Camera);
        }
        void SetRayCast(GameObject GO, List<GameObject> Exceptions)
        {
            if (GO is GamePhysicsEntity)
            {
                if (GO is Entity.PhysicsEntity.VisiblePhysicsEntity.GameVisiblePhysicsEntity)
                {
                    if (Exceptions != null && Exceptions.Contains(GO)) ((GamePhysicsEntity)GO).PhysicsBody.RayCastEnabled = false;
                    else ((GamePhysicsEntity)GO).PhysicsBody.RayCastEnabled = true;
                }
                else
                {
                    ((GamePhysicsEntity)GO).PhysicsBody.RayCastEnabled = false;
                }
            }
        }


        public GameSkyBox SkyBox
        {
            get { return skyBox; }
            set
            {
                if (SkyBox != null)
                {
                    SkyBox.Dispose();
                }

                skyBox = value;
            }
        }

        public CameraContainer CameraContainer
        {
            get { return cameraContainer; }
            set
            {
                if (cameraContainer != null)
                {
                    cameraContainer.Dispose();
                }

                cameraContainer = value;
            }
        }

        public GameObject this[string UniqueName]
        {
            get
            {
                for (int ItemLoop = 0; ItemLoop < SceneNodes.Count; ItemLoop++)
                {
                    if (SceneNodes[ItemLoop].UniqueName == UniqueName)
                    {
                        return SceneNodes[ItemLoop];
                    }
                }
                throw new Exception("Name Doesn't Exist In Scene" + UniqueName);
            }
        }
        public bool ContainsNode(string UniqueName)
        {
            for (int ItemLoop = 0; ItemLoop < SceneNodes.Count; ItemLoop++)
            {
                if (SceneNodes[ItemLoop].UniqueName == UniqueName)
                {
                    return true;
                }
            }
            return false;
        }



        static GameInstance AlphaSortGameInstance;
        public static void BeginAlphaSortThread(GameInstance GameInstance)
        {
            if (AlphaSortThreadActive)
            {
                throw new Exception("Double Start :Particle Animation Thread");
            }
            AlphaSortGameInstance = GameInstance;
            AlphaSortThreadActive = true;
        }
        public static void KillAlphaSortThread()
        {
            AlphaSortThreadActive = false;
        }
        public static void AlphaSortThread(float SecondsElapsed)
        {
            AlphaSortGameInstance.Scene.GatherAlphaMeshes();
        }


        public string DebugFun
        {
            get
            {
                string Results = "";
                Results = SceneQuadrant.RecursiveDebugFun(Results, QuadTree, "");
                return Results;
            }
        }
        public string DebugFun2
        {
            get
            {
                string Results = "";
                for (int ItemLoop = 0; ItemLoop < SceneNodes.Count; ItemLoop++)
                {
                    Results = SceneNodes[ItemLoop].DebugFun2(Results, "");
                }
                return Results;
            }
        }




        public int Vibrate(VibroClass Vibrate)
        {
            if (Vibrate.Duration <= 0) return -1;
            if (Vibrate.High == 0 && Vibrate.Low == 0) return -1;

            return GameInstance.Vibrato.Vibrate(Vibrate);
        }
        public void KillVibration(int VibroID)
        {
            GameInstance.Vibrato.KillVibrate(VibroID);
        }

        public void CameraShake(CameraShakeClass CameraShake)
        {
            if (CameraShake.Duration <= 0) return;
            if (CameraShake.Amplitude_Horizantal == 0 && CameraShake.Amplitude_Vertical == 0) return;

            CameraContainer.SetShake(CameraShake);
        }
        public void AchievementReached(Achievements Achievement)
        {
            GameInstance.Achievement.AchievementReached(Achievement);
        }




        public void ReleaseCollisions()
        {
            if (GameInstance.PhysicsWorld.CollisionSynchronization != null)
            {
                ExtendableArray<SynchronizedCollisionInfo> Collisions = GameInstance.PhysicsWorld.CollisionSynchronization.Refresh();
                for (int Index = 0; Index < Collisions.Count; Index++)
                {
                    SynchronizedCollisionInfo Collision = Collisions[Index];
                    if (!Collision.Body1.Disposed && !Collision.Body2.Disposed)
                    {
                        switch (Collision.State)
                        {
                            case SynchronizedCollisionStates.Begin: OnCollisionBegin(Collision.Body1, Collision.Body2, Collision.Info); break;
                            case SynchronizedCollisionStates.Active: OnCollisionActive(Collision.Body1, Collision.Body2, Collision.Info); break;
                            case SynchronizedCollisionStates.End: OnCollisionEnd(Collision.Body1, Collision.Body2); break;
                            default: throw new Exception("Unknown Collision State : " + Collision.State);
                        }
                    }
                }
            }
        }



        CollisionNotifyInterface CollisionNotify;




        public void SetCollisionNotify(CollisionNotifyInterface CollisionNotify)
        {
            this.CollisionNotify = CollisionNotify;
        }

        public void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
        {
            if (CollisionNotify != null)
            {
                CollisionNotify.OnCollisionBegin((GameObject)Body1.ParentObject, (GameObject)Body2.ParentObject, Info);
            }

            ((GameObject)Body1.ParentObject).OnCollisionBegin(Body1, (GameObject)Body2.ParentObject, Info);

            for (int ItemLoop = 0; ItemLoop < Info.Count; ItemLoop++)
            {
                Info[ItemLoop].SwitchBodies();

            }
            ((GameObject)Body2.ParentObject).OnCollisionBegin(Body2, (GameObject)Body1.ParentObject, Info);
        }
        public void OnCollisionActive(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
        {
            ((GameObject)Body1.ParentObject).OnCollisionActive(Body1, (GameObject)Body2.ParentObject, Info);
            for (int ItemLoop = 0; ItemLoop < Info.Count; ItemLoop++)
            {
                Info[ItemLoop].SwitchBodies();

            }
            ((GameObject)Body2.ParentObject).OnCollisionActive(Body2, (GameObject)Body1.ParentObject, Info);
        }

        public void OnCollisionEnd(Body Body1, Body Body2)
        {
            ((GameObject)Body1.ParentObject).OnCollisionEnd(Body1, (GameObject)Body2.ParentObject);
            ((GameObject)Body2.ParentObject).OnCollisionEnd(Body2, (GameObject)Body1.ParentObject);
        }



        private void UpdateNewNodes()
        {
            lock (NewNodes)
            {

                int ItemLoop;
                for (ItemLoop = 0; ItemLoop < NewNodes.Count; ItemLoop++)
                {
                    lock (GatherAlphaMeshes_LockObj)
                    {
                        SceneNodes.Add(NewNodes[ItemLoop]);
                        QuadTree.AddItemCheck(NewNodes[ItemLoop]);
                    }
                }
                for (ItemLoop = 0; ItemLoop < RemovedNodes.Count; ItemLoop++)
                {
                    GameObject GO = RemovedNodes[ItemLoop];
                    lock (GatherAlphaMeshes_LockObj)
                    {
                        if (GO.MyQuadrant != null)
                        {
                            GO.MyQuadrant.RemoveItem(GO);
                        }
                        SceneNodes.RemoveObj(GO);
                    }
                }
                NewNodes.Clear();
                RemovedNodes.Clear();
            }
        }

        public GameObject AddNode(GameObject Node)
        {
            lock (NewNodes)
            {
                if (Node.ItemType == GameItemTypes.Camera)
                {
                    CameraContainer = (CameraContainer)Node;
                    return Node;
                }
                if (Node.ItemType == GameItemTypes.SkyBox)
                {
                    SkyBox = (GameSkyBox) Node;
                    return Node;
                }

                NewNodes.Add(Node);
                return Node;
            }

        }


        public GameObject AddNode_Instant(GameObject Node)
        {
            if (Node.ItemType == GameItemTypes.Camera)
            {
                CameraContainer = (CameraContainer)Node;
            }
            else if (Node.ItemType == GameItemTypes.SkyBox)
            {
                SkyBox = (GameSkyBox)Node;
            }
            else
            {
                lock (GatherAlphaMeshes_LockObj)
                {
                    SceneNodes.Add(Node);
                    QuadTree.AddItemCheck(Node);
                }
            }

            return Node;
        }

        public GameObject AddNode(GameItemTypes Type, EntityNameStruct Name)
        {
            return AddNode(GameObject.Create(GameInstance, Type, Name));
        }
        public GameObject AddNode_Instant(GameItemTypes Type, EntityNameStruct Name)
        {
            return AddNode_Instant(GameObject.Create(GameInstance, Type, Name));
        }
        public void Clear(bool Dispose, bool ClearCamera)
        {
            if (!Dispose)
            {
                throw new NotImplementedException();
            }
            List<GameObject> CheckToAdd = new List<GameObject>();

            GameInstance.EventTimer.Clear();

            GameInstance.CurrentLoadingCount_Clear();

            lock (NewNodes)
            {
                UpdateNewNodes();
                if (ClearCamera && cameraContainer != null)
                {
                    if (Dispose)
                        cameraContainer.Dispose();
                    cameraContainer = null;
                }
                if (skyBox != null)
                {
                    if (Dispose)
                        skyBox.Dispose();
                    skyBox = null;
                }
                QuadTree.Clear();

                for (int Index = 0; Index < SceneNodes.Count; Index++)
                {
                    if (!SceneNodes[Index].Disposed)
                    {
                        SceneNodes[Index].Dispose();
                    }
                    if (!SceneNodes[Index].Disposed)
                    {
                        CheckToAdd.Add(SceneNodes[Index]);
                    }
                }

                SceneNodes.ClearAndNull(null);
                RemovedNodes.ClearAndNull(null);
                NewNodes.ClearAndNull(null);
                EnemyList.ClearAndNull(null);

                AnimateObjects_Temp.ClearAndNull(null);
                AnimateObjects_Animate.ClearAndNull(null);
                AnimateObjects_Working.ClearAndNull(null);

                for (int i = 0; i < RenderObjects.Length; i++)
                {
                    RenderObjects[i].ClearAndNull(null);
                    RenderObjects_Render[i].ClearAndNull(null);
                    RenderObjects_Working[i].ClearAndNull(null);
                    RenderObjects_Swap[i].ClearAndNull(null);
                }

                VisibleObjects.ClearAndNull(null);
                VisibleObjects_Render.ClearAndNull(null);
                VisibleObjects_Swap.ClearAndNull(null);
                VisibleObjects_Working.ClearAndNull(null);


                Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.UltimateController.ClearDisposed();
                GameParticleMachine.ClearDisposed();
                GameInstance.PhysicsWorld.Clear();


                foreach (GameObject Node in CheckToAdd)
                {
                    AddNode_Instant(Node);
                }

                ActiveLights_Next.Clear();
                ActiveLights_Swap.Clear();
                ActiveLights.Clear();

            }



            if (GameInstance.PhysicsWorld.CollisionSynchronization != null)
            {
                GameInstance.PhysicsWorld.CollisionSynchronization.Refresh();
            }
        }




        public List<GameObject> GetNodes()
        {
            List<GameObject> Results = new List<GameObject>();
            for (int Index = 0; Index < SceneNodes.Count; Index++)
            {
                Results.Add(SceneNodes[Index]);
            }
            for (int Index = 0; Index < NewNodes.Count; Index++)
            {
                Results.Add(NewNodes[Index]);
            }
            return Results;
        }
        public int IndexOf(GameObject GameObject)
        {
            return SceneNodes.IndexOfObj(GameObject);
        }



        public void RemoveNode(GameObject GO)
        {
            lock (NewNodes)
            {
                RemovedNodes.Add(GO);
            }
        }

        public void RemoveNode_Instant(GameObject GO)
        {
            lock (GatherAlphaMeshes_LockObj)
            {

                if (GO.MyQuadrant != null)
                {
                    GO.MyQuadrant.RemoveItem(GO);
                }
                SceneNodes.RemoveObj(GO);
            }
        }

        public List<SceneQuadrant> DebugActiveQuadrants
        {
            get
            {
                List< SceneQuadrant> Results = new List<SceneQuadrant>();

                QuadTree.DebugGetActiveQuadrants(Results);

                return Results;
            }
        }

        public void FindClosestSpawnPoint(Vector3Class Position, Vector3Class Result,string SpawnPointName)
        {


            if (!string.IsNullOrEmpty(SpawnPointName))
            {
                for (int Index = 0; Index < SceneNodes.Count; Index++)
                {
                    if (SceneNodes[Index].UniqueName == SpawnPointName && SceneNodes[Index].ItemType == GameItemTypes.PhysicsVolume && SceneNodes[Index].AsPhysicsEntity.PhysicsBody.IsBodyType(BodyTypes.AudioTracker))
                    {
                        Result.SetValue(SceneNodes[Index].Position);
                        return;
                    }
                }


            }

            float BestDistance_Sq = float.MaxValue;

            float CurrentDistance_Sq = 0;

            for (int Index = 0; Index < SceneNodes.Count; Index++)
            {

                if (SceneNodes[Index].ItemType == GameItemTypes.PhysicsVolume && SceneNodes[Index].AsPhysicsEntity.PhysicsBody.IsBodyType(BodyTypes.AudioTracker))
                {
                    Vector3Class.DistanceSq(Position, SceneNodes[Index].Position,out CurrentDistance_Sq);

                    if (CurrentDistance_Sq < BestDistance_Sq)
                    {
                        Result.SetValue(SceneNodes[Index].Position);
                        BestDistance_Sq = CurrentDistance_Sq;
                    }
                }

            }
        }

        public bool ContainsNode(GameObject GameObject)
        {
            return SceneNodes.ContainsObj(GameObject);
        }

        public void SortNodesByItemName()
        {
            SceneNodes.Sort(ItemNameCompare);
        }


        int ItemNameCompare(GameObject G1, GameObject G2)
        {
            if (G1.ItemName.Name == null) return -1;
            if (G2.ItemName.Name == null) return 1;
            return G1.ItemName.Name.CompareTo(G2.ItemName.Name);
        }
        
       
        public List<string> DebugGetRenderedObjectList()
        {

            List<string> Results = new List<string>();

            for (int Level = 0; Level < RenderObjects_Render.Length; Level++)
            {
                for (int ItemLoop = 0; ItemLoop < RenderObjects_Render[Level].Count; ItemLoop++)
                {
                    Results.Add(RenderObjects_Render[Level][ItemLoop].GameObject.ItemName.Name);
                }
            }
            return Results;
        }

        public void AddActiveLight(Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight Light)
        {
            if (ActiveLights_Next.Count >= 4) return;

            if (ActiveLights_Next.Contains(Light)) return;

            for (int Index = 0; Index < ActiveLights_Next.Count; Index++)
            {
                if (Light.LightInfo.AreaRadius > ActiveLights_Next[Index].LightInfo.AreaRadius)
                {
                    ActiveLights_Next.Insert(Index, Light);
                    return;
                }
            }
            ActiveLights_Next.Add(Light);
        }

        public void GatherVisibleObjects(ExtendableArray<AlphaMeshClass>[] GatherObjects, MadMan3D.Definitions.MadCamera.CameraInfo Camera)
        {
            for (int Index = 0; Index < GatherObjects.Length; Index++)
            {
                GatherObjects[Index].Clear();
            }
            QuadTree.GatherMeshes(GatherObjects, Camera);
        }
    }
}
