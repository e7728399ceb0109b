/*
 * Builds a pause menu by writing a menu's serialized fields to a memory stream and reading them
 * back through BaseCollection.Create, then moves its cursor around. The test checks four things:
 * moving skips disabled items and wraps at both ends, disabling the selected item moves the cursor
 * on, each move fires OnSwitch, and a locked selection reports no name.
 */
using System.IO;
using Base3DWrappers;
using GameObjectCollections;
using GameObjectCollections.Menu;
using GameObjects;
using MadMan3D.Definitions.MadShaders;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Collections
{
    public class GameMenuTests
    {
        /// <summary>
        /// A menu read from the bytes a menu file holds: the items, three shaders, two sizes and no
        /// sounds.
        /// </summary>
        static GameMenu Menu(CollectionsGame Game, params string[] Items)
        {
            MemoryStream Stream = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Stream);
            // The fields go out in the order the menu reader takes them in, so adding or dropping
            // one shifts every value after it.
            Writer.Write(false);
            Writer.Write(0); SerialUtilities.Write(Writer, new int[0]);
            Writer.Write(Items.Length);
            foreach (string Name in Items)
                new GameMenuItem(Game.GameInstance) { Name = Name }.Write(Writer);
            for (int Shader = 0; Shader < 3; Shader++)
                new ShaderInfo().Write(Writer);
            SerialUtilities.Write(Writer, new Vector2Class(2, 2)); SerialUtilities.Write(Writer, new Vector2Class(1, 1));
            Writer.Write(false); Writer.Write(false); Writer.Write(false);
            // Rewound so the reader starts at the first byte written, not at the end of the
            // stream.
            Stream.Position = 0;
            return (GameMenu)BaseCollection.Create(Game.GameInstance, new BinaryReader(Stream), CollectionTypes.Menu, new EntityNameStruct("pause", "test"));
        }

        [Fact]
        public void CursorSkipsDisabledItemsWrapsAndReportsTheChosenItem()
        {
            GameMenu Pause = Menu(new CollectionsGame(), "Resume", "Help", "Quit");
            int Switches = 0;
            Pause.OnSwitch = () => Switches++;
            Pause.IsShowing = true;
            Assert.Equal("Resume", Pause.SelectedItemName);

            Pause.SetEnabled("Help", false);
            // Down from Resume: Help is disabled, so the cursor lands on Quit.
            Pause.MoveCursor(true);
            Assert.Equal("Quit", Pause.SelectedItemName);
            Pause.MoveCursor(true);
            Assert.Equal("Resume", Pause.SelectedItemName);
            // Up from the first item wraps round to the last.
            Pause.MoveCursor(false);
            Assert.Equal("Quit", Pause.SelectedItemName);

            // Disabling the selected item moves the cursor on, here past Help to Resume.
            Pause.SetEnabled("Quit", false);
            Assert.Equal("Resume", Pause.SelectedItemName);
            // Four switches: the three MoveCursor calls plus the move forced by disabling Quit.
            Assert.Equal(4, Switches);

            // A locked item takes the cursor but cannot be chosen.
            Pause.SetLocked("Resume", true);
            Assert.Null(Pause.SelectedItemName);
        }
    }
}
