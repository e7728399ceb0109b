/*
 * Binds riffs to sound names through CollectionsGame, then reads Game.Played to see which riffs a
 * guitarist's strums and a drummer's loop progressions play. The loop test drives
 * AvatarLoopMachine.Instance, which the whole process shares.
 */
using GameObjectCollections.CharacterController;
using Xunit;

namespace ZombieFighter.Tests.Collections
{
    public class RockAvatarTests
    {
        /// <summary>
        /// The sound name is set before Init, which receives the avatar and the copy count.
        /// </summary>
        static RiffInfo Riff(CollectionsGame Game, RockAvatar Avatar, string Sound, int Copies)
        {
            RiffInfo Riff = new RiffInfo();
            Riff.SoundName = Game.Sound(Sound);
            Riff.Init(Game.GameInstance, Avatar, Copies);
            return Riff;
        }

        [Fact]
        public void StrumPlaysTheRiffOfTheHeldFrets()
        {
            CollectionsGame Game = new CollectionsGame();
            RockAvatar Avatar = new RockAvatar(Game.GameInstance, Game.AnimatedBody("guitarist"), RockAvatarTypes.Guitar);
            Avatar.ForegroundFretInfo[0][(int)RockAvatar.Frets.PAIR_GR] = Riff(Game, Avatar, "green_red", 2);
            Avatar.ForegroundFretInfo[0][(int)RockAvatar.Frets.G] = Riff(Game, Avatar, "green", 2);

            // Holding fret buttons plays nothing; only the DPad strums below sound a riff.
            Avatar.ButtonDown(UserInputButtons.A);
            Avatar.ButtonDown(UserInputButtons.B);
            Assert.Empty(Game.Played);
            // With A and B held, this strum plays the PAIR_GR riff. After B is released, the
            // DPadUp strum plays the G riff, as the assert expects.
            Avatar.ButtonDown(UserInputButtons.DPadDown);
            Avatar.ButtonUp(UserInputButtons.B);
            Avatar.ButtonUp(UserInputButtons.DPadDown);
            Avatar.ButtonDown(UserInputButtons.DPadUp);
            Assert.Equal(new[] { "green_red", "green" }, Game.Played);
            Avatar.Dispose();
        }

        [Fact]
        public void LoopPlaysOneRiffABarAndRestartsAtYAndZ()
        {
            CollectionsGame Game = new CollectionsGame();
            RockAvatar Avatar = new RockAvatar(Game.GameInstance, Game.AnimatedBody("drummer"), RockAvatarTypes.Drums);
            Avatar.LoopingSoundInfo.Add(Riff(Game, Avatar, "loop_a", 1));
            Avatar.LoopingSoundInfo.Add(Riff(Game, Avatar, "loop_b", 1));
            // One character per bar. Over 16 quarter steps, song 0 plays A on quarter 0 and B on
            // quarter 4, then Y on quarter 8 restarts it. A then plays on quarter 9 and B on
            // quarter 13, giving four plays.
            Avatar.LoopingSoundProgressionStrings.Add("ABY");
            Avatar.LoopingSoundProgressionStrings.Add("AZ");
            Avatar.ResetProgressions();

            AvatarLoopMachine Loop = AvatarLoopMachine.Instance;
            Loop.LoopTime = 2;
            Loop.SetSong(0);
            for (int Quarter = 0; Quarter < 4 * 4; Quarter++)
                Loop.Animate(0.501f);
            Assert.Equal(new[] { "loop_a", "loop_b", "loop_a", "loop_b" }, Game.Played);

            Game.Played.Clear();
            Loop.SetSong(1);
            // Z ends the song on bar 1's downbeat; the machine resets and bar 0 starts on the next
            // quarter.
            for (int Quarter = 0; Quarter < 6; Quarter++)
                Loop.Animate(0.501f);
            Assert.Equal(new[] { "loop_a", "loop_a" }, Game.Played);
            // The machine is the process's one: the shipped band plays song 0.
            Loop.SetSong(0);
            Avatar.Dispose();
        }
    }
}
