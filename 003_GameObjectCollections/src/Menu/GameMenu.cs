/*
 * Draws and drives an on-screen menu made of GameMenuItem entries with one current index, where -1
 * means nothing is selected. Showing the menu selects item 0 and fires OnOpen. While it is shown,
 * Animate updates the items, and the AlphaBlended2D draw pass renders a background, a cursor at
 * the current item, and every item with the current one last. MoveCursor steps up or down with
 * wraparound, skips disabled items and falls back to -1 when none are enabled. Items, shaders,
 * sizes and optional sounds are loaded by the binary constructor and saved by Write in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MadMan3D.Definitions.MadCamera;
using Base3DWrappers;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadShaders;
using GameObjects.Entity;
using GameObjects;
using GameObjectCollections.Menu;

namespace GameObjectCollections.Menu
{
    /// <summary>
    /// Implements:
    ///  A game menu
    /// Does not implement:
    ///  A menu
    /// </summary>
    public class GameMenu : BaseCollection
    {


        #region Fields

        /// <summary>
        /// Background, cursor and item shaders, created and initialized in Read.
        /// </summary>
        protected ShaderInfo BackgroundShader, CursorShader, SelectionShader;

        #region Sound
        /// <summary>
        /// Optional sounds; each stays null unless its presence flag was set in the data.
        /// </summary>
        public GameObjects.SoundWrapper ItemChangeSound;
        public GameObjects.SoundWrapper SelectSound_Positive;
        public GameObjects.SoundWrapper SelectSound_Negative;
        #endregion

        #region CursorImages
        /// <summary>
        /// Menu entries in display order; Current indexes into this list.
        /// </summary>
        protected List<GameMenuItem> CursorSelections = new List<GameMenuItem>();
        #endregion

        #region Accessors
        /// <summary>
        /// Backing index for Current; -1 means no selection.
        /// </summary>
        protected int _Current = 0;
        bool isShowing = false;
        #endregion
        #region Public


        /// <summary>
        /// Only a real change acts: showing resets the cursor to the first item and calls OnOpen,
        /// and hiding calls OnClose.
        /// </summary>
        public bool IsShowing
        {
            get { return isShowing; }
            set
            {
                if (isShowing != value)
                {
                    isShowing = value;
                    if (isShowing == true)
                    {
                        // Selects item 0 through the setter; if that item is disabled it is not
                        // highlighted, but it still becomes Current.
                        Current = 0;
                        if (OnOpen != null)
                            OnOpen();
                    }
                    else if (OnClose != null)
                        OnClose();


                }
            }
        }

        #region Events
        public delegate void OnSwitchDelegate();
        #endregion

        /// <summary>
        /// Called from MoveCursor before the selection changes.
        /// </summary>
        public OnSwitchDelegate OnSwitch;

        public delegate void OnOpenDelegate();
        public OnOpenDelegate OnOpen;

        public delegate void OnCloseDelegate();
        public OnCloseDelegate OnClose;
        #endregion

        /// <summary>
        /// Size of the cursor quad; BGSize defaults to 2 by 2, and Read overwrites both.
        /// </summary>
        protected Vector2Class CursorSize = new Vector2Class();
        protected Vector2Class BGSize = new Vector2Class(2, 2);
        #endregion


        public void QuickHide()
        {
            // Hides the menu without calling OnClose and without touching the selection.
            isShowing = false;
        }

     
        /// <summary>
        /// The index of the currently selected game menu item.
        /// </summary>
        protected int Current
        {

            get { return _Current; }
            set
            {

                // The old item goes back to Standard only if it is in range and enabled; disabled
                // items keep their own state.
                if (_Current >= 0 && _Current < CursorSelections.Count)
                    if (CursorSelections[_Current].Disabled == false)
                        CursorSelections[_Current].State = GameMenuItem.States.Standard;

                _Current = value;

                // The new value must be -1 or a valid index; a negative value leaves nothing
                // highlighted, and the highlight style depends on whether the item is locked.
                if (_Current >= 0)
                    if (CursorSelections[_Current].Disabled == false)
                    {

                        if (CursorSelections[_Current].Locked == true)
                            CursorSelections[_Current].State = GameMenuItem.States.Highlighted_Locked;
                        else
                            CursorSelections[_Current].State = GameMenuItem.States.Highlighted_Unlocked;
                    }
            }
        }


        public string SelectedItemName
        {
            // Null means there is no usable choice: nothing is selected, or the current item is
            // locked or disabled.
            get { if (Current < 0 || CursorSelections[Current].Locked == true || CursorSelections[Current].Disabled == true)
                return null;
            
            return CursorSelections[Current].Name;
            }
        }

        #region Checks and Collisions

        public override bool IsVisibleByCamera()
        {
            // Visibility depends only on the Visible and Enabled flags; the camera overload always
            // returns false, and VisibleCheck uses this one.
            return Visible == true && Enabled == true ;
        }


        public override bool IsVisibleByCamera(CameraInfo Camera)
        {
            return false;
        }

        public override void VisibleCheck()
        {
            VisibleCheckResult = IsVisibleByCamera();
        }
        #endregion

        #region Drawing


        public override void Draw(DrawOrder Level)
        {
            base.Draw(Level);

            // The menu itself draws only in the alpha-blended 2D pass, after the base draw.
            if(Level != DrawOrder.AlphaBlended2D)
            return;
            Draw();
        }


        MatrixClass RenderTempM = MatrixClass.Create();

        public void Draw()
        {

            // Renders nothing while hidden.
            if (IsShowing == false)
                return;
            // draw the background image

            
            BackgroundShader.AlphaBlend = true;
            BackgroundShader.AlphaTest = 0;

            // The background is scaled by BGSize, with no translation.
            RenderTempM.SetAs_Scaling(BGSize.X, BGSize.Y, 1);

            GameInstance.RenderController.Render(BackgroundShader,
                RenderTempM);

            // if we actually have an option selected now, lets draw it
            if (Current >= 0)
            {
                // set the cursor size
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(
                    CursorSize.X, CursorSize.Y, 1);

                // set the position from our selection
                GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(
                    CursorSelections[Current].CursorPosition.X, CursorSelections[Current].CursorPosition.Y, 0);

                // multiply them out, so we have our combo;
                RenderTempM.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1,
                    GlobalTempValues.RenderThread.TempMatrix_2);

                // draw the cursor
                GameInstance.RenderController.Render(CursorShader,
                    RenderTempM);
            }
            // Items are drawn alpha blended, with the alpha test at 0.
            SelectionShader.AlphaBlend = true;
            SelectionShader.AlphaTest = 0.0f;

            // Items other than the current one are drawn first; the current item is drawn after
            // the loop, so it is rendered last, over the others.
            for (int a = 0; a < CursorSelections.Count; a++)
            {
                // if its not the currently highlighted & selected
                if (a != Current)
                    // draw it
                    CursorSelections[a].Render(SelectionShader);
            }

            if (Current >= 0)
                CursorSelections[Current].Render(SelectionShader);
        }
        #endregion


        #region Main Loop


        public override void Animate(float SecondsElapsed)
        {
            // A hidden menu skips both the base animation and the item animations.
            if (IsShowing == false)
                return;
            base.Animate(SecondsElapsed);


            for (int a = 0; a < CursorSelections.Count; a++)
            {
                CursorSelections[a].Animate(SecondsElapsed);
            }
        }
        #endregion

        /// <summary>
        /// Scratch index shared by MoveCursor and the recursive SubMoveCursor.
        /// </summary>
        int Next;

        /// <summary>
        /// The sound and OnSwitch fire on every call, even if the selection ends up unchanged or at
        /// -1.
        /// </summary>
        public void MoveCursor(bool Down)
        {

            // play the sound
            if (ItemChangeSound != null)
            {
                ItemChangeSound.Reset();
                ItemChangeSound.Play();
            }

            if (OnSwitch != null)
                OnSwitch();

            Next = Current;
            int Start = Current;
            // With no selection, the search starts from the end opposite the direction, so the
            // first step lands on the first or last item: with 4 items moving down, Start is 3 and
            // Next goes from -1 to (-1 + 1) % 4 = 0.
            if (Start < 0)
                Start = Down ? CursorSelections.Count - 1 : 0;
            SubMoveCursor(Down, Start);
        }

        /// <summary>
        /// Advances Next one step with wraparound and recurses past disabled items; the search ends
        /// at the first enabled item, or sets Current to -1 on reaching Start again. For example,
        /// with 3 items, Current 1 and item 2 disabled, moving down sends Next to 2, skips it, then
        /// reaches 0, which becomes Current.
        /// </summary>
        private void SubMoveCursor(bool Down, int Start)
        {

            if (Down)
            {

                Next = (Next + 1) % CursorSelections.Count;

            }
            else
            {
                Next--;
                if (Next < 0)
                    Next = CursorSelections.Count - 1;
            }

            if (CursorSelections[Next].Disabled)
            {
                // if we've come all the way around, and there are no enabled
                // items
                if (Next == Start)
                {
                    Current = -1;
                    return;
                }

                SubMoveCursor(Down, Start);
            }
            else
                Current = Next;
        }

        #region String / Index Transform functions

        public void SetEnabled(string Name, bool Enabled)
        {

            // Looks the item up by name; an unknown name throws from GetIndex.
            SetEnabled(GetIndex(Name), Enabled);
        }

        private int GetIndex(string Name)
        {
            for (int a = 0; a < CursorSelections.Count; a++)
            {
                if (CursorSelections[a].Name == Name)
                    return a;
            }

            // Names are matched exactly and the first match wins; a missing name is an error, not
            // a no-op.
            throw new Exception("Menu : Bad Item Enable : " + Name);
        }
        #endregion

        /// <summary>
        /// Allows disabling of individual items in the menu.
        /// </summary>
        public void SetEnabled(int Index, bool Enabled)
        {


            // Disabling the current item moves the selection down to the next enabled one, or to
            // -1 if none is left.
            CursorSelections[Index].Disabled = !Enabled;

            // if we're disableing the currently selected item, we better
            // change the selection
            if(Enabled == false)
            if (Current == Index)
            {
                MoveCursor(true);
            }
        }


        public void SetLocked(int Index, bool Locked)
        {
            // Changes only the flag; the item's highlight style is recomputed the next time
            // Current is assigned.
            CursorSelections[Index].Locked = Locked;
        }
        public void SetLocked(string Name, bool Locked)
        {
            SetLocked(GetIndex(Name), Locked);
        }

        #region Disposing
        // just dumps the stuff
        public override void Dispose()
        {
            // Releases the three shaders, every item, and any sounds that were loaded.
            BackgroundShader.Dispose(GameInstance.RenderController);
            CursorShader.Dispose(GameInstance.RenderController);
            SelectionShader.Dispose(GameInstance.RenderController);

            for (int a = 0; a < CursorSelections.Count; a++)
                CursorSelections[a].Dispose();

            if (ItemChangeSound != null)
                ItemChangeSound.Dispose();

            if (SelectSound_Positive != null)
                SelectSound_Positive.Dispose();

            if (SelectSound_Negative != null)
                SelectSound_Negative.Dispose();
        }

        #endregion

        public void SetCursor(string Name)
        {
            SetCursor(GetIndex(Name));
        }
        public void SetCursor(int Index)
        {
            // The index must be -1 or valid, as for the Current setter; this triggers no sound and
            // no OnSwitch.
            Current = Index;
        }

        #region Sound

        public void PlayPositiveSound()
        {
            if (SelectSound_Positive != null)
                SelectSound_Positive.Play();
        }


        public void PlayNegativeSound()
        {
            if (SelectSound_Negative != null)
                SelectSound_Negative.Play();
        }
        #endregion

        public GameMenu(GameInstance GameInstance)
            : base(GameInstance)
        {

        }

        public GameMenu(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            // The menu's own data follows the base collection data in the stream.
            Read(breader);
        }

        private void Read(System.IO.BinaryReader breader)
        {
            // Layout: the item count and the items, three shaders, BGSize, CursorSize, then three
            // flagged sounds, matching Write.
            int count = breader.ReadInt32();

            for (int a = 0; a < count; a++)
            {

                CursorSelections.Add(new GameMenuItem(GameInstance, breader));
            }

            BackgroundShader = new ShaderInfo(breader);
            CursorShader = new ShaderInfo(breader);
            SelectionShader = new ShaderInfo(breader);

            Utilities.SerialUtilities.ReadVector2(breader, BGSize);
            Utilities.SerialUtilities.ReadVector2(breader, CursorSize);

            // Initialize runs with the texture name cleared; the texture is then loaded through
            // LoadStandardTexture, which takes the name by ref, and the name it leaves is stored
            // back along with the returned texture id.
            string StoredString = BackgroundShader.BaseTextureName;
            BackgroundShader.BaseTextureName = null;
            BackgroundShader.Initialize(GameInstance.RenderController);
            BackgroundShader.BaseTextureID = GameInstance.RenderController.LoadStandardTexture(ref StoredString);
            BackgroundShader.BaseTextureName = StoredString;


            StoredString = CursorShader.BaseTextureName;
            CursorShader.BaseTextureName = null;
            CursorShader.Initialize(GameInstance.RenderController);
            CursorShader.BaseTextureID = GameInstance.RenderController.LoadStandardTexture(ref StoredString);
            CursorShader.BaseTextureName = StoredString;

            if (breader.ReadBoolean() == true)
            {
                ItemChangeSound = new GameObjects.SoundWrapper(breader, GameInstance);
            }

            if (breader.ReadBoolean() == true)
            {
                SelectSound_Positive = new GameObjects.SoundWrapper(breader, GameInstance);
            }

            if (breader.ReadBoolean() == true)
            {
                SelectSound_Negative = new GameObjects.SoundWrapper(breader, GameInstance);
            }
            // The selection shader is initialized with its stored settings, after the sounds have
            // been read.
            SelectionShader.Initialize(GameInstance.RenderController);
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.Menu; }
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);

            // The count comes first so Read knows how many items to construct.
            bwriter.Write(CursorSelections.Count);

            for (int a = 0; a < CursorSelections.Count; a++)
            {
                CursorSelections[a].Write(bwriter);
            }

            BackgroundShader.Write(bwriter);
            CursorShader.Write(bwriter);
            SelectionShader.Write(bwriter);

            Utilities.SerialUtilities.Write(bwriter, BGSize);
            Utilities.SerialUtilities.Write(bwriter, CursorSize);

            // Each sound is written as a presence flag, followed by its data when present.
            if (ItemChangeSound == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                ItemChangeSound.Write(bwriter);
            }

            if (SelectSound_Positive == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                SelectSound_Positive.Write(bwriter);
            }
            if (SelectSound_Negative == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                SelectSound_Negative.Write(bwriter);
            }


        }
    }
}
