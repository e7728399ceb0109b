/*
 * Runs a two-choice Yes/No confirmation screen as a main loop state. Begin unpauses the scene and
 * moves the camera to the first RUSure camera spot. It also looks up a plain object and a
 * "_selected" object in the scene for each choice, and shows the highlight by swapping their
 * visibility. Animate steps physics and the scene, AnimateController and ButtonDown move or
 * confirm the highlight, and Render draws the scene through the render controller's passes. The
 * screen is Finished once ButtonDown sets Result to Yes or No, and End pauses the scene again.
 */
using System;
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity;
using Base3DWrappers;
using MadMan3DPhysics;
using GameObjectCollections;
using GameObjectCollections.CharacterController;
using MadMan3D.Definitions.MadShaders;
using Utilities;
using Microsoft.Xna.Framework;

namespace GameMainLoop
{
    public class RUSureMenu_Component : MainLoopComponent
    {
        public override void Init(GameObjects.GameInstance GameInstance)
        {
            base.Init(GameInstance);
        }

        #region MainLoopComponent

        public override void Begin()
        {
            // Result is reset so that Finished reports false until a new choice is confirmed.
            Result = Results.None;

            GCUtilities.UnPauseScene(GameInstance);

            GCUtilities.SetLightGrouping(GameInstance, LightGroupings, "Default");

            GameInstance.Scene.CameraContainer.Timed_TotalTime = 3;

            CameraSpots[CameraSpotTypes.RUSure][0].Activate(GameInstance, false);
            // The shadow center is copied from the same camera spot, so the shadow pass in Render
            // follows this view.
            CurrentShadowCenter.SetValue(CameraSpots[CameraSpotTypes.RUSure][0].ShadowCenter);

            // A new dictionary is built on each Begin. Both items must be found before
            // SetCurrentItem runs, because it unhighlights the previous CurrentItem through this
            // dictionary.
            MenuObjects = new Dictionary<MenuItems, GameObject[]>();

            FindMenuObject(MenuItems.Yes);
            FindMenuObject(MenuItems.No);

            SetCurrentItem(MenuItems.Yes);
        }

        /// <summary>
        /// Scene names come from the lowercased enum name, e.g. Yes gives "menu_yes" and
        /// "menu_yes_selected". Slot 0 holds the plain look and slot 1 the highlighted one, and the
        /// item starts unhighlighted.
        /// </summary>
        private void FindMenuObject(MenuItems Item)
        {
            MenuObjects[Item] = new GameObject[2];

            MenuObjects[Item][0] = GameInstance.Scene["menu_" + Item.ToString().ToLower()];
            MenuObjects[Item][1] = GameInstance.Scene["menu_" + Item.ToString().ToLower() + "_selected"];

            SetHighlighted(Item, false);
        }

        /// <summary>
        /// Exactly one of an item's two objects is visible at a time.
        /// </summary>
        private void SetHighlighted(MenuItems Item, bool Highlighted)
        {
            MenuObjects[Item][0].Visible = !Highlighted;
            MenuObjects[Item][1].Visible = Highlighted;
        }

        /// <summary>
        /// The old item's highlight is cleared before the new one is set; when Item equals
        /// CurrentItem, the highlight simply ends up shown.
        /// </summary>
        private void SetCurrentItem(MenuItems Item)
        {
            SetHighlighted(CurrentItem, false);

            CurrentItem = Item;

            SetHighlighted(Item, true);
        }

        public override void End()
        {
            // Undoes the unpause done in Begin.
            GCUtilities.PauseScene(GameInstance);
        }

        public override void Dispose()
        {
        }

        public override void Animate(float SecondsElapsed)
        {
            GameInstance.Scene.ReleaseCollisions();

            GameInstance.Scene.PostReleaseEvents();

            GameInstance.PhysicsWorld.Animate(SecondsElapsed);
            GameInstance.Scene.Animate(SecondsElapsed);

            GameInstance.Scene.PreReleaseEvents();

            // Counts down the delay between stick-driven moves. If no stick input was flagged
            // since the last Animate, the delay drops to zero so the next push acts at once.
            // AnalogueActive is then cleared for the following input.
            AnaloguStickTimer -= SecondsElapsed;

            if (!AnalogueActive)
            {
                AnaloguStickTimer = 0;
            }

            AnalogueActive = false;
        }

        /// <summary>
        /// Input is ignored while neither Yes object reports visible. A sum above AnaloguStickMin
        /// moves by -1, and a sum below -0.3 moves by +1; each move starts a 0.5 second delay.
        /// While the delay runs, a stick still held past AnaloguStickMin keeps AnalogueActive set,
        /// so the timer keeps counting down instead of resetting, and a held stick repeats roughly
        /// every 0.5 seconds.
        /// </summary>
        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick_L, Vector2Class AnalogueStick_R, float LTrigger, float RTrigger)
        {
            // Visibility isn't read immediately after being set, AFAIK. So two bools to get the actual value.
            if (!MenuObjects[MenuItems.Yes][0].VisibleCheckResult && !MenuObjects[MenuItems.Yes][1].VisibleCheckResult)
            {
                return;
            }

            // X and Y are added into one value, e.g. Y 0.2 and X 0.3 give 0.5.
            float AnalogueY = AnalogueStick_L.Y + AnalogueStick_L.X;

            if (AnaloguStickTimer < 0)
            {
                if (AnalogueY > GameMainLoop.MainLoopComponent.AnaloguStickMin)
                {
                    UpdateCurrentItem(-1);

                    AnaloguStickTimer = 0.5f;

                    AnalogueActive = true;
                }
                else if (AnalogueY < -0.3f)
                {
                    UpdateCurrentItem(1);

                    AnaloguStickTimer = 0.5f;

                    AnalogueActive = true;
                }
            }
            else
            {
                if (Math.Abs(AnalogueY) >= GameMainLoop.MainLoopComponent.AnaloguStickMin)
                {
                    AnalogueActive = true;
                }
            }
        }

        private void UpdateCurrentItem(int Direction)
        {
            int NewItem = (int)CurrentItem;
            NewItem += Direction;

            if (NewItem < 0)
            {
                NewItem = 100; // Assuming no more than 100 options
            }

            // Enum.ToString returns the digits for a value with no member, so this loop skips such
            // values. Trace: No (1) plus 1 gives 2, which is undefined, and wraps to 0 (Yes). Yes
            // (0) minus 1 gives -1, becomes 100 and counts down to 1 (No). This only works if the
            // members run contiguously from 0.
            while (NewItem.ToString() == ((MenuItems)NewItem).ToString())
            {
                if (Direction > 0)
                {
                    NewItem = 0;
                }
                else
                {
                    NewItem--;
                }
            }

            SetCurrentItem((MenuItems)NewItem);
        }

        /// <summary>
        /// Each render controller Begin call is paired with the matching scene Draw call, in stage
        /// order from the shadow map to post rendering.
        /// </summary>
        public override void Render(float SecondsElapsed)
        {
            GameInstance.RenderController.BeginRender_0_ShadowMap(CurrentShadowCenter);

            GameInstance.Scene.Draw_0_Shadows();

			GameInstance.RenderController.BeginRender_0b_Reflections();

			GameInstance.Scene.Draw_0b_Reflections();

            GameInstance.RenderController.BeginRender_1_Scene(BlackColor);

			GameInstance.Scene.Draw_1_Initial(SecondsElapsed);

			GameInstance.RenderController.BeginRender_2_SceneRedraw();

			GameInstance.Scene.Draw_2_RedrawInitial(SecondsElapsed);

			GameInstance.RenderController.BeginRender_3_Lighting();

			GameInstance.Scene.Draw_3_Lighting();

			GameInstance.RenderController.BeginRender_4_Splatter();

			GameInstance.Scene.Draw_4_Splatter();

			GameInstance.RenderController.BeginRender_5_AlphaBlendedScene();

            GameInstance.Scene.Draw_5_AlphaBlended();

			GameInstance.RenderController.BeginRender_6_FinalImageWarping();

			GameInstance.Scene.Draw_6_Warp();

            GameInstance.RenderController.BeginRender_7_PostRendering();

            GameInstance.Scene.Draw_7_Post();
        }

        /// <summary>
        /// Accept and Start confirm the highlighted item, while the D-pad moves it.
        /// </summary>
        public override void ButtonDown(int ControllerIndex, UserInputButtons Button)
        {
            // Visibility isn't read immediately after being set, AFAIK. So two bools to get the actual value.
            if (!MenuObjects[MenuItems.Yes][0].VisibleCheckResult && !MenuObjects[MenuItems.Yes][1].VisibleCheckResult)
            {
                return;
            }

            switch (Button)
            {
                case UserInputButtons.Accept:

                case UserInputButtons.Start:

                    // Records which controller confirmed the choice, so it can be read after the
                    // screen finishes.
                    StartPresser = ControllerIndex;

                    switch (CurrentItem)
                    {
                        case MenuItems.Yes:

                            Result = Results.Yes;

                            break;

                        case MenuItems.No:

                            Result = Results.No;

                            break;
                    }

                    break;

                // Up and right step by +1, the opposite sign to a positive stick value. With two
                // items, either direction reaches the other one.
                case UserInputButtons.DpadUp:

                case UserInputButtons.DpadRight:

                    UpdateCurrentItem(1);

                    break;

                case UserInputButtons.DpadDown:

                case UserInputButtons.DpadLeft:

                    UpdateCurrentItem(-1);

                    break;
            }
        }

        public override void ButtonUp(int ControllerIndex, UserInputButtons Button)
        {
        }

        public override void OnCollisionBegin(MadMan3DPhysics.Body Body1, MadMan3DPhysics.Body Body2, ExtendableArray<ContactInfo> Info)
        {
        }

        protected virtual void CharacterCollision(GameObject GameObject)
        {
        }

        /// <summary>
        /// True once a choice has been accepted.
        /// </summary>
        public override bool Finished
        {
            get
            {
                return Result != Results.None;
            }
        }

        public override MainLoopStates MainLoopState
        {
            get
            {
                return MainLoopStates.RUSureMenu;
            }
        }

        public override float MaxTimeStep
        {
            get
            {
                return MainLoopComponent.LevelRunningMaxTimeStep;
            }
        }

        /// <summary>
        /// None means that no choice has been accepted yet.
        /// </summary>
        public enum Results
        {
            None,
            Yes,
            No
        }

        public int StartPresser;
        #endregion

        private MatrixClass RenderWorld = MatrixClass.Create();

        /// <summary>
        /// Defaults to Yes (0), which lets the first SetCurrentItem call unhighlight a valid entry.
        /// </summary>
        private MenuItems CurrentItem;

        private enum MenuItems
        {
            Yes,
            No
        }

        private Dictionary<MenuItems, GameObject[]> MenuObjects;

        public Results Result;

        /// <summary>
        /// Seconds left before the stick may move the highlight again.
        /// </summary>
        private float AnaloguStickTimer;

        private bool AnalogueActive;


        bool LastDemoVersion;
    }
}
