/*
 * Runs the game as a chain of screen components, keeping one current component and forwarding each
 * frame's animation, rendering, button, collision, sign-in and log-off events to it. Stick and
 * trigger values are buffered per controller by UpdateAnalogueStick and replayed to the component
 * on every Animate call. When the current component reports Finished, Animate picks the next one
 * from its MainLoopState and result, ending the old one and beginning the new one under
 * RenderLock, so Render never draws a component while it is being swapped. The constructor fills
 * the shared static camera-spot table and initializes the six components before it begins the
 * intro.
 */
using System;
using System.Collections.Generic;
using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Camera;
using GameObjectCollections;
using GameObjectCollections.Level;
using GameObjectCollections.CharacterController;
using MadMan3DPhysics;
using Utilities;

namespace GameMainLoop
{
    public class MainLoop
    {
        /// <summary>
        /// Held by the constructor, by the transition block of Animate and by Render, so a render
        /// call waits while the current component is being swapped or set up.
        /// </summary>
        private object RenderLock = new Object();

        private GameInstance GameInstance;

        /// <summary>
        /// After the intro ends this field is disposed and set to null, so the later checks in
        /// Initialized and DebugLightTest compare CurrentComponent against null.
        /// </summary>
        private Intro_Component Intro_Component = new Intro_Component();
        private MainMenu_Component MainMenu_Component = new MainMenu_Component();
        private AvatarsWalkIn_Component AvatarsWalkIn_Component = new AvatarsWalkIn_Component();
        LevelRunningBase CurrentLevel = new LevelRunningBase();
        Help_Component Tutorial_Component = new Help_Component();
        RUSureMenu_Component RUSureMenu_Component = new RUSureMenu_Component();

        private MainLoopComponent CurrentComponent;

        private InitializationInterface Initialization;

        Vector3Class tempV = Vector3Class.Create();

        public bool ExitRequest;
        ColorClass BlackColor = ColorClass.CreateAs_Black();

        /// <summary>
        /// One slot per controller index 0 to 3, matching the loop in Animate. UpdateAnalogueStick
        /// copies values into these objects rather than replacing them, and an index outside 0 to 3
        /// throws IndexOutOfRangeException.
        /// </summary>
        Vector2Class[] AnalogueStick_L = new Vector2Class[] { new Vector2Class(0, 0), new Vector2Class(0, 0), new Vector2Class(0, 0), new Vector2Class(0, 0) };
        Vector2Class[] AnalogueStick_R = new Vector2Class[] { new Vector2Class(0, 0), new Vector2Class(0, 0), new Vector2Class(0, 0), new Vector2Class(0, 0) };
        Single[] LTrigger = new Single[] { 0, 0, 0, 0 };
        Single[] RTrigger = new Single[] { 0, 0, 0, 0 };

        public MainLoop(GameInstance GameInstance, InitializationInterface Initialization)
        {
            lock (RenderLock)
            {
                this.Initialization = Initialization;

                this.GameInstance = GameInstance;

                // Initialization and CameraSpots are static on MainLoopComponent, so every
                // component shares them. Each camera-spot type gets an empty list up front, so a
                // component can look up or add to any of these keys without a missing-key error.
                MainLoopComponent.Initialization = Initialization;
                MainLoopComponent.CameraSpots = new Dictionary<MainLoopComponent.CameraSpotTypes, List<CameraSpot>>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.GroundCam] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.WideCam] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.CraneCam] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.Guitar1] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.Guitar2] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.Bass] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.Drums] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.Help] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.MainMenu] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.StageCenter] = new List<CameraSpot>();
                MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.RUSure] = new List<CameraSpot>();

                this.Intro_Component.Init(GameInstance);

                this.MainMenu_Component.Init(GameInstance);

                this.CurrentLevel.Init(GameInstance);

                this.AvatarsWalkIn_Component.Init(GameInstance);

                this.Tutorial_Component.Init(GameInstance);

                this.RUSureMenu_Component.Init(GameInstance);

                // The intro is started only after every component has been initialized.
                CurrentComponent = Intro_Component;
                CurrentComponent.Begin();

                GameInstance.Scene.CameraContainer.MotionType = CameraContainer.CameraInfoMotionTypes.Timed;
                GameInstance.Scene.CameraContainer.Timed_TotalTime = 3f;
            }
        }

        /// <summary>
        /// DemoVersion is stored statically on every call so components read the current flag.
        /// Input is fed first, then the component animates, and only then is Finished checked for a
        /// transition.
        /// </summary>
        public void Animate(float SecondsElapsed, Boolean DemoVersion)
        {
            MainLoopComponent.DemoVersion = DemoVersion;

            // All four slots are fed every frame, connected or not, using the last buffered
            // values, which stay zero until UpdateAnalogueStick sets them.
            for (int i = 0; i < 4; ++i)
            {
                CurrentComponent.AnimateController(i, SecondsElapsed, AnalogueStick_L[i], AnalogueStick_R[i], LTrigger[i], RTrigger[i]);
            }


            CurrentComponent.Animate(SecondsElapsed);

            if (CurrentComponent.Finished)
            {
                lock (RenderLock)
                {
                    switch (CurrentComponent.MainLoopState)
                    {
                        // The intro is one-way: it is disposed and cannot be returned to. The
                        // level is prepared with ResetScene false before the walk-in begins.
                        case MainLoopStates.Intro:
                            CurrentComponent.End();
                            Intro_Component.Dispose();
                            Intro_Component = null;

                            InitializeLevel(false);
                            CurrentComponent = AvatarsWalkIn_Component;
                            CurrentComponent.Begin();
                            break;

                        case MainLoopStates.AvatarsWalkIn:
                            CurrentComponent.End();
                            CurrentComponent = MainMenu_Component;
                            CurrentComponent.Begin();
                            break;

                        case MainLoopStates.MainMenu:
                            CurrentComponent.End();

                            // Play and Tutorial hand MainMenu_Component.StartPresser on to the
                            // next component. A result matching none of the three cases leaves the
                            // ended main menu as the current component.
                            switch (MainMenu_Component.Result)
                            {
                                case MainMenu_Component.Results.Play:
                                    CurrentComponent = CurrentLevel;
                                    CurrentLevel.Begin(MainMenu_Component.StartPresser);
                                    break;
                                case MainMenu_Component.Results.Tutorial:
                                    CurrentComponent = Tutorial_Component;
                                    Tutorial_Component.Begin(MainMenu_Component.StartPresser);
                                    break;
                                case MainMenu_Component.Results.Exit:
                                    CurrentComponent = this.RUSureMenu_Component;
                                    RUSureMenu_Component.Begin();
                                    break;

                            }
                            break;

                        case MainLoopStates.Tutorial:
                            CurrentComponent.End();
                            CurrentComponent = MainMenu_Component;
                            CurrentComponent.Begin();
                            break;

                        // Yes only raises ExitRequest and leaves the confirmation component
                        // current without ending it; No ends it and returns to the main menu.
                        case MainLoopStates.RUSureMenu:
                            switch (RUSureMenu_Component.Result)
                            {
                                case RUSureMenu_Component.Results.Yes:
                                    this.ExitRequest = true;
                                    break;
                                case RUSureMenu_Component.Results.No:
                                    CurrentComponent.End();
                                    CurrentComponent = MainMenu_Component;
                                    CurrentComponent.Begin();
                                    break;
                            }
                            break;

                        // Only a paused level is handled, returning to the main menu with
                        // Begin(DemoVersion, true); any other result throws.
                        case MainLoopStates.RunningGame:
                            CurrentComponent.End();

                            switch (CurrentLevel.Result)
                            {
                                case LevelRunningBase.Results.Paused:
                                    CurrentComponent = MainMenu_Component;
                                    MainMenu_Component.Begin(DemoVersion, true);
                                    break;
                                default:
                                    throw new Exception("Bad Running State : " + CurrentLevel.Result);
                            }
                            break;

                        case MainLoopStates.Test:
                            this.ExitRequest = true;
                            break;



                        // Reached for any state not listed above.
                        default:
                            throw new Exception("Main Loop State Exception : " + CurrentComponent.MainLoopState);

                    }


                    // Runs after each transition that does not throw, still inside the lock.
                    MainLoopComponent.Initialization.ResetAniTimer();
                }
            }
        }

        /// <summary>
        /// With ResetScene true the whole scene is reset through GCUtilities; with false, as in the
        /// intro transition, each running player is Reset in place. Running_Players must hold at
        /// least one player, because index 0 is passed to PrepSceneForRun.
        /// </summary>
        private void InitializeLevel(Boolean ResetScene)
        {
            if (ResetScene == true)
            {
                GCUtilities.ResetScene(GameInstance, false);
            }
            else
            {

                for (int p = 0; p < MainLoopComponent.Running_Players.Length; ++p)
                {
                    MainLoopComponent.Running_Players[p].Reset();
                }
            }

            // position the players in a proper place
            for (int i = 0; i < MainLoopComponent.Running_Players.Length; ++i)
            {
                // The start position is looked up by avatar type, so two players with the same
                // RockAvatarType get the same position.
                MainLoopComponent.Running_Players[i].SetPosition(MainLoopComponent.CharacterStartPositions[MainLoopComponent.Running_Players[i].RockAvatarType]);
            }

            GCUtilities.PrepSceneForRun(GameInstance, MainLoopComponent.Running_Players[0], Guid.Empty, false);
            GameInstance.Scene.RefreshDrawables();

            // need to update the scene so all the objects are at their starting points, and so when adding in the player and his instruments
            // they don't lurch forward due to velocity in the physics bodies.
            GameInstance.Scene.Animate(0);
            // Refreshed a second time so the drawables reflect the state after the zero-length
            // step.
            GameInstance.Scene.RefreshDrawables();


            // Called last, once the players and scene have settled.
            CurrentLevel.FreshStart();

        }

        /// <summary>
        /// Because it takes RenderLock, a render call and a component transition in Animate never
        /// overlap.
        /// </summary>
        public void Render(float SecondsElapsed)
        {
            lock (RenderLock)
            {
                CurrentComponent.Render(SecondsElapsed);
            }
        }

        /// <summary>
        /// Scene release events are passed on only while a level is running.
        /// </summary>
        public void PreReleaseEvents()
        {
            if (CurrentComponent.MainLoopState == MainLoopStates.RunningGame)
            {
                GameInstance.Scene.PreReleaseEvents();
            }
        }

        /// <summary>
        /// Button events go straight to the current component without taking the lock.
        /// </summary>
        public void ButtonUp(Int32 ControllerIndex, UserInputButtons Button)
        {
            this.CurrentComponent.ButtonUp(ControllerIndex, Button);
        }


        public void ButtonDown(Int32 ControllerIndex, UserInputButtons Button)
        {
            this.CurrentComponent.ButtonDown(ControllerIndex, Button);
        }

        /// <summary>
        /// Only buffers the values; they reach the component on the next Animate call.
        /// </summary>
        public void UpdateAnalogueStick(Int32 ControllerIndex, Vector2Class AnalogueStick_L, Vector2Class AnalogueStick_R, Single LTrigger, Single RTrigger)
        {
            this.AnalogueStick_L[ControllerIndex].SetValue(AnalogueStick_L);
            this.AnalogueStick_R[ControllerIndex].SetValue(AnalogueStick_R);
            this.LTrigger[ControllerIndex] = LTrigger;
            this.RTrigger[ControllerIndex] = RTrigger;
        }

        public void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
        {
            CurrentComponent.OnCollisionBegin(Body1, Body2, Info);
        }

        /// <summary>
        /// Forwarded only while the intro is current; once the intro has ended this does nothing.
        /// </summary>
        public void Initialized()
        {
            if (CurrentComponent == Intro_Component)
            {
                Intro_Component.Initialized();
            }
        }
        public float MaxTimeStep
        {
            // Falls back to 0.5 seconds when there is no current component.
            get { return (CurrentComponent != null) ? CurrentComponent.MaxTimeStep : 0.5f; }
        }


        /// <summary>
        /// Steps through the light groupings in turn. The key list is captured on the first call,
        /// so groupings added later are not included. Because DebugLightKey starts at -1, the first
        /// call selects index 0; with three keys, successive calls select 0, 1, 2, 0. With no
        /// groupings, Count is 0 and the modulo throws DivideByZeroException.
        /// </summary>
        public void DebugLightTest()
        {
            if (CurrentComponent == Intro_Component) return;
            if (DebugLightKeys == null)
            {
                DebugLightKeys = new List<string>(MainLoopComponent.LightGroupings.Keys);
            }

            DebugLightKey = (DebugLightKey + 1) % DebugLightKeys.Count;

            GCUtilities.SetLightGrouping(GameInstance, MainLoopComponent.LightGroupings, DebugLightKeys[DebugLightKey]);
        }
        private List<String> DebugLightKeys;
        private int DebugLightKey = -1;

        /// <summary>
        /// Sign-in is passed to whichever component is current.
        /// </summary>
        public void OnControllerSignedIn(Int32 ControllerIndex)
        {
            CurrentComponent.OnControllerSignedIn(ControllerIndex);
        }

        public void PlayerLogOff(Int32 ControllerIndex)
        {
            CurrentComponent.PlayerLogOff(ControllerIndex);
        }
    }




}
