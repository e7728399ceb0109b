/*
 * Drives the running level through the main loop the shared fixture holds. Helpers join
 * controllers, step the loop a sixtieth of a second at a time with chosen stick values, and read
 * private state by reflection: the loop's current level, the level's static switch effects, and
 * the sound a riff last played. The tests cover joining and slot moves, strummed and drummed
 * riffs, the pyro and light shows on the right stick, and the empty slots' loops with the camera
 * cut. They also cover the mini menu's resume, logout, volume, pan and avatar items. Band and Map
 * are static arrays, so every test sees the same ones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Base3DWrappers;
using GameMainLoop;
using GameObjectCollections.CharacterController;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects;
using MadManWaveSound.XACT;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Screens
{
    /// <summary>
    /// The running level, reached from the main menu's Play, and its mini menu.
    /// </summary>
    public partial class ScreenTests
    {
        LevelRunningBase Level
        {
            // The loop keeps the level in a private field, so it is read by reflection each time
            // and always reflects the current one.
            get { return (LevelRunningBase)Field(Loop, "CurrentLevel"); }
        }

        static RockAvatar[] Band
        {
            get { return MainLoopComponent.Running_Players; }
        }

        static int[] Map
        {
            get { return MainLoopComponent.ControllerPlayerMap; }
        }

        /// <summary>
        /// Reads a static field, public or not, from the given type; null is passed because no
        /// instance is involved.
        /// </summary>
        static object Static(Type Owner, string Name)
        {
            return Owner.GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// A controller with no profile answers the level's sign-in prompt with No.
        /// </summary>
        int Join(int Controller, UserInputButtons Button)
        {
            Press(Controller, Button);
            // A still-negative entry means the press did not join, so the sign-in prompt is up and
            // gets answered.
            if (Map[Controller] < 0)
                Press(Controller, UserInputButtons.LeftFaceButton2);
            // The slot joined, or a negative value if even the answer did not join.
            return Map[Controller];
        }

        /// <summary>
        /// Play from the main menu; the controller that picked it joins.
        /// </summary>
        int Play(int Controller)
        {
            // A picks Play on the main menu, and the same press joins that controller.
            int Slot = Join(Controller, UserInputButtons.A);
            Assert.Equal(MainLoopStates.RunningGame, Screen);
            return Slot;
        }

        /// <summary>
        /// One step of the main loop as Game1's TrueUpdate runs it, with the sticks handed on as
        /// ReleaseEvents hands them on.
        /// </summary>
        void Step(int Controller, float LX, float LY, float RX, float RY)
        {
            // Each step hands on fresh stick values first and then advances one 1/60 s frame,
            // passing the trial flag as Guide reports it.
            Loop.UpdateAnalogueStick(Controller, new Vector2Class(LX, LY), new Vector2Class(RX, RY), 0, 0);
            Loop.Animate(1 / 60f, Guide.IsTrialMode);
        }

        void Steps(float Seconds)
        {
            // Steps about Seconds*60 frames; rounding in the running float sum can add one frame,
            // for example 61 steps for one second.
            for (float t = 0; t < Seconds; t += 1 / 60f)
                Step(0, 0, 0, 0, 0);
        }

        /// <summary>
        /// The left stick pushed and let go, as the mini menu reads it: held for two steps, then
        /// released.
        /// </summary>
        void Push(int Controller, float Y)
        {
            // Two steps held, then one step at rest, so the menu sees a single push and its
            // release.
            Step(Controller, 0, Y, 0, 0);
            Step(Controller, 0, Y, 0, 0);
            Step(Controller, 0, 0, 0, 0);
        }

        SoundResource Sound(int SoundID)
        {
            // Sound IDs index the player's private list of loaded sounds.
            return ((ExtendableArray<SoundResource>)Field(GameInstance.SoundPlayer, "LoadedSounds"))[SoundID];
        }

        /// <summary>
        /// The sound a riff played last, or null if it has played none since it last stopped.
        /// </summary>
        SoundResource Played(RiffInfo Riff)
        {
            // LastPlayed indexes the riff's own LoadedSounds list, whose entries are sound IDs; a
            // negative value means nothing is playing.
            int Last = (int)Field(Riff, "LastPlayed");
            return Last < 0 ? null : Sound(Riff.LoadedSounds[Last]);
        }

        static RiffInfo Riff(RockAvatar Member, RockAvatar.Frets Fret)
        {
            // The first foreground set, indexed by the fret's enum value.
            return Member.ForegroundFretInfo[0][(int)Fret];
        }

        [Fact]
        public void AnUnmappedControllerWithAProfileJoinsTheFirstFreeSlotWithItsAvatarAndTheSwitchEffectFiresThere()
        {
            // The Guide signs a local profile in on the first controller that has none.
            Game.SignInGamer(0);
            // Searches down from the fourth index for a signed-in profile, which SignInGamer has
            // just made.
            int Profile = 3;
            while (Gamer.SignedInGamers[(PlayerIndex)Profile] == null)
                Profile--;
            // A different controller, the next one round (3 wraps to 0), plays first and takes
            // slot 0.
            Assert.Equal(0, Play((Profile + 1) % 4));

            // Start on the profile's controller joins it into the next free slot, 1.
            Press(Profile, UserInputButtons.Start);
            Assert.Equal(1, Map[Profile]);
            Assert.True(Band[1].HasActivePlayer);
            Assert.Same(Gamer.SignedInGamers[(PlayerIndex)Profile].Avatar, Band[1].CharacterNode.AvatarOverride.AvatarDescription);
            // The switch effects are indexed by slot, so slot 1's effect is the one that must have
            // fired.
            GameParticleMachine Switch = ((List<GameParticleMachine>)Static(typeof(LevelRunningBase), "SwitchPMs"))[1];
            Assert.True(Switch.Enabled);
            Assert.Equal(Band[1].Position.BaseVector, Switch.Position.BaseVector);
        }

        [Fact]
        public void AStrumPlaysTheHeldChordsRiffAtTheSlotsVolumeAndPanAndEachDrumButtonHitsItsOwnPad()
        {
            RockAvatar Guitar = Band[Play(0)];
            Assert.Equal(RockAvatarTypes.Guitar, Guitar.RockAvatarType);
            // A and B are held as frets and DPadDown strums, which picks the PAIR_GR riff.
            Loop.ButtonDown(0, UserInputButtons.A);
            Loop.ButtonDown(0, UserInputButtons.B);
            Loop.ButtonDown(0, UserInputButtons.DPadDown);
            SoundResource Chord = Played(Riff(Guitar, RockAvatar.Frets.PAIR_GR));
            Assert.Equal("guitar1_pair_gr", Chord.Name);
            Assert.Equal(Guitar.Volume, Chord.Volume);
            Assert.Equal(Guitar.Pan, Chord.Pan);
            // The volume also reaches the XACT cue as its Volume variable.
            Assert.Equal(Guitar.Volume, Chord.CurrentCue.GetVariable("Volume"));
            // Letting go of B and strumming again plays G, and cuts the chord.
            Loop.ButtonUp(0, UserInputButtons.B);
            Loop.ButtonDown(0, UserInputButtons.DPadUp);
            Assert.Equal("guitar1_g", Played(Riff(Guitar, RockAvatar.Frets.G)).Name);
            // The chord's riff now reports nothing played, so the new strum stopped it.
            Assert.Null(Played(Riff(Guitar, RockAvatar.Frets.PAIR_GR)));
            foreach (UserInputButtons Button in new[] { UserInputButtons.A, UserInputButtons.DPadDown, UserInputButtons.DPadUp })
                Loop.ButtonUp(0, Button);

            // Controller 1's Start joins the next slot, which holds the drums.
            RockAvatar Drums = Band[Join(1, UserInputButtons.Start)];
            Assert.Equal(RockAvatarTypes.Drums, Drums.RockAvatarType);
            // Pads and Frets pair up by index, and the expected sound name is "drums_" plus the
            // fret in lower case, for example PAIR_GR gives "drums_pair_gr".
            UserInputButtons[] Pads = { UserInputButtons.A, UserInputButtons.B, UserInputButtons.Y, UserInputButtons.X, UserInputButtons.LB, UserInputButtons.DPadUp };
            RockAvatar.Frets[] Frets = { RockAvatar.Frets.G, RockAvatar.Frets.R, RockAvatar.Frets.Y, RockAvatar.Frets.B, RockAvatar.Frets.O, RockAvatar.Frets.PAIR_GR };
            for (int p = 0; p < Pads.Length; p++)
            {
                Press(1, Pads[p]);
                Assert.Equal("drums_" + Frets[p].ToString().ToLower(), Played(Riff(Drums, Frets[p])).Name);
            }
            // Pads ring on together: no hit cut the first.
            Assert.NotNull(Played(Riff(Drums, RockAvatar.Frets.G)));
        }

        [Fact]
        public void TiltingTheRightStickUpLightsThePyroForThreeSecondsWithItsEffectsAndSoundAndASecondTiltRestartsNothing()
        {
            Play(0);
            global::GameObjects.Entity.GameObject Light = GameInstance.Scene["pyro_light"];
            Assert.False(Light.Enabled);
            // A full upward tilt lights the pyro on the same step.
            Step(0, 0, 0, 0, 1);
            Assert.True(Light.Enabled);
            Assert.True(MainLoopComponent.PyroPMs[0].Enabled);
            SoundWrapper Boom = (SoundWrapper)Field(Level, "PyroSound");
            // The sound ID is private to the wrapper; the cue name is compared exactly as it is
            // stored.
            Assert.Equal("exlposion_big", Sound((int)Field(Boom, "SoundID")).CurrentCue.Name);

            // Down out of the band and up again: a new tilt, while the first still burns.
            Steps(1);
            // Dropping to 0.5 and back to 1 makes the next full tilt a new one.
            Step(0, 0, 0, 0, 0.5f);
            Step(0, 0, 0, 0, 1);
            // The first tilt came about 1 + 2/60 + 1.9 ≈ 2.93 s ago, so the light is still on.
            Steps(1.9f);
            Assert.True(Light.Enabled);
            Steps(0.2f);
            // About 3.13 s after the first tilt the light is out, so the second tilt did not
            // extend the burn to about 4 s.
            Assert.False(Light.Enabled);
        }

        [Fact]
        public void TheRightStickPushedLeftStepsToTheNextLightShowExceptWhileThePyroIsLit()
        {
            Play(0);
            int Show = (int)Field(Level, "LightKeyIndex");
            // Left and then centre, so the push is seen and released.
            Step(0, 0, 0, -1, 0);
            Step(0, 0, 0, 0, 0);
            // There are 13 shows, and the index wraps, for example from 12 to 0.
            Assert.Equal((Show + 1) % 13, Field(Level, "LightKeyIndex"));
            // With the pyro lit, the following left push must leave the index alone.
            Step(0, 0, 0, 0, 1);
            Step(0, 0, 0, -1, 0);
            Assert.Equal((Show + 1) % 13, Field(Level, "LightKeyIndex"));
        }

        [Fact]
        public void BackMovesThePlayerAndItsAvatarToTheNextFreeSlotPastATakenOne()
        {
            Assert.Equal(0, Play(0));
            Assert.Equal(1, Join(1, UserInputButtons.Start));
            AvatarInterface Mine = Band[0].CharacterNode.AvatarOverride;
            // Back from slot 0 skips slot 1, which controller 1 holds, and lands in slot 2.
            Press(0, UserInputButtons.Back);
            Assert.Equal(2, Map[0]);
            Assert.False(Band[0].HasActivePlayer);
            Assert.Null(Band[0].CharacterNode.AvatarOverride);
            Assert.True(Band[2].HasActivePlayer);
            Assert.Same(Mine, Band[2].CharacterNode.AvatarOverride);
            Assert.True(((List<GameParticleMachine>)Static(typeof(LevelRunningBase), "SwitchPMs"))[2].Enabled);
        }

        [Fact]
        public void EachBarTheEmptySlotsPlayTheirLoopsAndTheCameraCutsAwayAfterFifteenSeconds()
        {
            int Mine = Play(0);
            // 1.1 loop lengths, so at least one bar boundary has passed.
            Steps(AvatarLoopMachine.Instance.LoopTime * 1.1f);
            for (int Slot = 0; Slot < 4; Slot++)
            {
                // Only the slot the player took plays no loop.
                SoundResource Loop = Played(Band[Slot].LoopingSoundInfo[0]);
                if (Slot == Mine)
                    Assert.Null(Loop);
                else
                    Assert.EndsWith("_loop", Loop.Name);
            }
            Assert.Equal(MainLoopComponent.CameraSpotTypes.StageCenter, Field(Level, "CurrentCameraSpot_Type"));
            // Brings the total to 1.1*LoopTime + 15 − LoopTime = 15 + 0.1*LoopTime seconds, just
            // past the fifteen-second cut.
            Steps(15 - AvatarLoopMachine.Instance.LoopTime);
            Assert.NotEqual(MainLoopComponent.CameraSpotTypes.StageCenter, Field(Level, "CurrentCameraSpot_Type"));
            // The first cut goes to spot index 0.
            Assert.Equal(0, Field(Level, "CurrentCameraSpot_Index"));
        }

        [Fact]
        public void TheMiniMenuOpensOnResumeWhichClosesItAndLogoutFreesTheSlot()
        {
            int Slot = Play(2);
            // The array is the level's own, so the reads below see each change without reading the
            // field again.
            bool[] Open = (bool[])Field(Level, "MiniMenuActive");
            Press(2, UserInputButtons.Start);
            Assert.True(Open[2]);
            Press(2, UserInputButtons.Start);
            Assert.False(Open[2]);
            Assert.Equal(Slot, Map[2]);

            // Up from Resume wraps to Main Menu, then Logout.
            Press(2, UserInputButtons.Start, UserInputButtons.DPadLeft, UserInputButtons.DPadLeft, UserInputButtons.Start);
            // The menu is closed and controller 2 is unmapped, yet the game stays in the level.
            Assert.False(Open[2]);
            Assert.Equal(-1, Map[2]);
            Assert.False(Band[Slot].HasActivePlayer);
            Assert.Equal(MainLoopStates.RunningGame, Screen);
        }

        [Fact]
        public void AnEngagedVolumeItemSetsThatInstrumentsVolumeInTenthsAndAfterAItsPanInFifthsEachWithinItsRange()
        {
            Play(0);
            RockAvatar Bass = Band[(int)RockAvatarTypes.Bass];
            // From Resume, four DPadDowns reach the bass volume item and Start engages it.
            Press(0, UserInputButtons.Start, UserInputButtons.DPadDown, UserInputButtons.DPadDown, UserInputButtons.DPadDown, UserInputButtons.DPadDown, UserInputButtons.Start);
            Assert.Equal(0.9f, Bass.Volume, 4);
            Push(0, 1);
            // The volume rises by 0.1 to 1 and stops there.
            Assert.Equal(1f, Bass.Volume, 4);
            Push(0, 1);
            Assert.Equal(1f, Bass.Volume, 4);
            Push(0, -1);
            Assert.Equal(0.9f, Bass.Volume, 4);

            // A switches the engaged item from volume to pan.
            Press(0, UserInputButtons.A);
            float Pan = Bass.Pan;
            Push(0, -1);
            // Pan moves against the stick: a push down adds 0.2.
            Assert.Equal(Pan + 0.2f, Bass.Pan, 4);
            for (int p = 0; p < 6; p++)
                Push(0, 1);
            // Six pushes up, each −0.2, stop at the lower bound of −1.
            Assert.Equal(-1f, Bass.Pan, 4);
            // Changing the pan leaves the volume alone.
            Assert.Equal(0.9f, Bass.Volume, 4);
        }

        [Fact]
        public void AvatarSelectPreviewsARandomAvatarOnAStepsThroughTheKnownOnesOnXAndASecondStartPutsItInTheSlot()
        {
            int Slot = Play(1);
            AvatarDescription Before = Band[Slot].CharacterNode.AvatarOverride.AvatarDescription;
            // Controller 1's mini menu, whose private preview field is read below.
            object Menu = ((MiniMenu[])Field(Level, "MiniMenus"))[1];
            // Start, DPadDown and Start open the avatar select, and A previews a random avatar.
            Press(1, UserInputButtons.Start, UserInputButtons.DPadDown, UserInputButtons.Start, UserInputButtons.A);
            AvatarDescription Random = (AvatarDescription)Field(Menu, "AvatarDescription");
            Assert.NotSame(Before, Random);
            // A preview alone does not change the slot's avatar.
            Assert.Same(Before, Band[Slot].CharacterNode.AvatarOverride.AvatarDescription);
            // The known ones: the gamer's, then the random ones, the newest last; X wraps.
            Press(1, UserInputButtons.X);
            Assert.NotSame(Random, Field(Menu, "AvatarDescription"));
            Press(1, UserInputButtons.A);
            AvatarDescription Chosen = (AvatarDescription)Field(Menu, "AvatarDescription");
            // The second Start puts the previewed avatar into the slot.
            Press(1, UserInputButtons.Start);
            Assert.Same(Chosen, Band[Slot].CharacterNode.AvatarOverride.AvatarDescription);
        }
    }
}
