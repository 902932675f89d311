/*
 * Runs the Module checks and the Configuration dialog against a memory image and a version file
 * written fresh for each test, and Dispose deletes both files. The constructor lays out a pointer
 * chain whose addresses match the version values, then 80 skill values per member. Open
 * initializes the dialog over that image and shows it. Helpers find controls by name, pick a tab
 * and the all-members check box, raise key presses and click buttons. Each test then compares box
 * texts or memory with what Skill reads straight back from the image.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gibbed.DwarfFortress.Utilities;
using Stubs;
using Valvovio.DwarfFortress.Tools.AdjustProfile;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the module over the stand-ins as the launcher hands them in: a version file and a
    /// memory image with three members whose skills start at 0x120 + 0x200 * member.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// Values are hex, so game_pointer is address 0x10; init_skill_array_offset is left out
        /// here so that one test can write a version without it.
        /// </summary>
        private const string VersionText = "address game_pointer 10\noffset game_prepare_offset 8\noffset prepare_init_vector_offset 10\n";

        private readonly string imagePath = Path.GetTempFileName();
        private readonly string versionPath = Path.GetTempFileName();
        private readonly FileMemory memory;
        private Configuration config;

        public ConfigurationTests()
        {
            // Adds the fourth key, 0x20, the distance from each member pointer 0x100 + 0x200 * i
            // to its skills at 0x120 + 0x200 * i.
            File.WriteAllText(this.versionPath, VersionText + "offset init_skill_array_offset 20\n");
            // 0x100 bytes hold the pointer chain and the vector, then 0x200 per member; the last
            // skill of member 2 ends at 0x660, inside the 0x700 bytes.
            byte[] image = new byte[0x100 + 0x200 * 3];
            // game_pointer 0x10 holds 0x20; 0x20 plus game_prepare_offset 8 is 0x28, which holds
            // 0x40; 0x40 plus prepare_init_vector_offset 0x10 is the vector at 0x50.
            this.Put(image, 0x10, 0x20);
            this.Put(image, 0x28, 0x40);
            // Begin 0x60 and end 0x6C span 12 bytes, so the vector holds three member pointers.
            this.Put(image, 0x50, 0x60);
            this.Put(image, 0x54, 0x60 + 4 * 3);
            for (int i = 0; i < 3; i++)
            {
                this.Put(image, 0x60 + 4 * i, 0x100 + 0x200 * i);
                for (int j = 0; j < 80; j++)
                {
                    // Values cycle from 0 to 15 and shift by 5 per member, so member 1 skill 4
                    // starts at 9 and member 0 skill 1 starts at 1.
                    this.Put(image, this.SkillAddress(i, j), (5 * i + j) % 16);
                }
            }
            File.WriteAllBytes(this.imagePath, image);
            this.memory = new FileMemory(this.imagePath);
        }

        public void Dispose()
        {
            // config stays null in tests that never call Open.
            if (this.config != null)
            {
                this.config.Dispose();
            }
            File.Delete(this.imagePath);
            File.Delete(this.versionPath);
        }

        private void Put(byte[] image, int address, int value)
        {
            // Writes four bytes in BitConverter's byte order, the same order FileMemory uses when
            // it reads them back.
            BitConverter.GetBytes(value).CopyTo(image, address);
        }

        private int SkillAddress(int member, int skill)
        {
            return 0x120 + 0x200 * member + 4 * skill;
        }

        private int Skill(int member, int skill)
        {
            // Reads the image file, not the dialog, so it shows only what buttonWrite or a direct
            // WriteS32 left there.
            return this.memory.ReadS32((uint)this.SkillAddress(member, skill));
        }

        private bool Open()
        {
            this.config = new Configuration();
            // Gives false without showing the dialog when Initialize rejects the memory; each call
            // replaces config.
            if (!this.config.Initialize(new FileVersion(this.versionPath), this.memory))
            {
                return false;
            }
            this.config.Show();
            return true;
        }

        private TabControl Tabs
        {
            get { return (TabControl)this.config.Controls["tabControl"]; }
        }

        private TextBox Box(int member, int skill)
        {
            return (TextBox)this.Tabs.TabPages[member].Controls["box" + skill];
        }

        private void Click(string button)
        {
            ((Button)this.config.Controls[button]).PerformClick();
        }

        private void Select(int member, bool all = false)
        {
            this.Tabs.SelectedIndex = member;
            ((CheckBox)this.config.Controls["checkBox"]).Checked = all;
        }

        private void Press(TextBox box, char key)
        {
            // OnKeyPress is protected, so reflection calls it on the box to raise KeyPress as a
            // typed key would.
            typeof(Control).GetMethod("OnKeyPress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(box, new object[] { new KeyPressEventArgs(key) });
        }

        [Fact]
        public void ModuleAcceptsWritableModeAndVersionsWithTheFourKeysOnly()
        {
            Module module = new Module();
            Assert.True(module.SupportsVersion(new FileVersion(this.versionPath)));
            // Rewrites the version without init_skill_array_offset, so the module no longer
            // supports it.
            File.WriteAllText(this.versionPath, VersionText);
            Assert.False(module.SupportsVersion(new FileVersion(this.versionPath)));
            Assert.True(module.SupportsMode(ModuleMode.WritableMemory));
            Assert.False(module.SupportsMode(ModuleMode.ReadOnlyMemory));
        }

        [Fact]
        public void InitializeGivesOneTabPerMemberWithItsSkillsFromMemory()
        {
            Assert.True(this.Open());
            Assert.Equal(3, this.Tabs.TabPages.Count);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 80; j++)
                {
                    Assert.Equal("" + this.Skill(i, j), this.Box(i, j).Text);
                }
            }
            // label77 carries the 78th entry of Skills.Names.
            Assert.Equal("Record Keeping", this.Tabs.TabPages[2].Controls["label77"].Text);
        }

        [Fact]
        public void InitializeAnswersFalseOnZeroGamePointerAndOnEmptyMemberVector()
        {
            // An end pointer equal to the begin pointer leaves the member vector empty.
            this.memory.WriteS32(0x54, 0x60);
            Assert.False(this.Open());
            // A zero game pointer is rejected as well.
            this.memory.WriteS32(0x10, 0);
            Assert.False(this.Open());
        }

        [Fact]
        public void EditedBoxIsClampedAndSteppedThenWrittenToTheSelectedMember()
        {
            Assert.True(this.Open());
            this.Select(1);
            this.Box(1, 4).Text = "40";
            // Text above 15 is clamped to 15, and empty text becomes 0.
            Assert.Equal("15", this.Box(1, 4).Text);
            this.Box(1, 5).Text = "";
            Assert.Equal("0", this.Box(1, 5).Text);
            this.Press(this.Box(1, 5), '-');
            Assert.Equal("0", this.Box(1, 5).Text);
            this.Press(this.Box(1, 4), '+');
            // The '+' left 15 unchanged, so this '-' gives 14, just as the '-' at 0 above stayed
            // 0.
            this.Press(this.Box(1, 4), '-');
            Assert.Equal("14", this.Box(1, 4).Text);
            this.Click("buttonWrite");
            Assert.Equal(14, this.Skill(1, 4));
            Assert.Equal(0, this.Skill(1, 5));
            // Member 0 was not selected and keeps its starting value (0 + 9) % 16 = 9.
            Assert.Equal(5 + 4, this.Skill(0, 9));
        }

        [Fact]
        public void ReadShowsMemoryChangedWhileTheDialogIsOpen()
        {
            Assert.True(this.Open());
            this.Select(2);
            this.memory.WriteS32((uint)this.SkillAddress(2, 7), 12);
            this.Click("buttonRead");
            Assert.Equal("12", this.Box(2, 7).Text);
        }

        [Fact]
        public void CopyOnOneTabPastesOntoAnother()
        {
            Assert.True(this.Open());
            this.Select(0);
            this.Click("buttonCopy");
            this.Select(2);
            this.Click("buttonPaste");
            this.Click("buttonWrite");
            for (int j = 0; j < 80; j++)
            {
                // Member 0's values (5 * 0 + j) % 16 now sit in member 2.
                Assert.Equal(j % 16, this.Skill(2, j));
            }
        }

        [Fact]
        public void ResetClearsTheSelectedTabOnly()
        {
            Assert.True(this.Open());
            this.Select(1);
            this.Click("buttonReset");
            Assert.All(Enumerable.Range(0, 80), j => Assert.Equal("0", this.Box(1, j).Text));
            Assert.Equal("1", this.Box(0, 1).Text);
        }

        [Fact]
        public void ResetReadAndWriteAllKeepEachMemberApart()
        {
            Assert.True(this.Open());
            // With the box checked, Reset and Write act on every member, so all 240 skills become
            // 0.
            this.Select(0, true);
            this.Click("buttonReset");
            this.Click("buttonWrite");
            Assert.All(Enumerable.Range(0, 240), k => Assert.Equal(0, this.Skill(k / 80, k % 80)));

            this.memory.WriteS32((uint)this.SkillAddress(1, 3), 7);
            this.memory.WriteS32((uint)this.SkillAddress(2, 3), 9);
            // The check box is still set, so Read refreshes each tab from its own member's skills.
            this.Click("buttonRead");
            Assert.Equal("7", this.Box(1, 3).Text);
            Assert.Equal("9", this.Box(2, 3).Text);
            Assert.Equal("0", this.Box(0, 3).Text);
            this.Click("buttonWrite");
            Assert.Equal(7, this.Skill(1, 3));
            Assert.Equal(9, this.Skill(2, 3));
            Assert.Equal(0, this.Skill(0, 3));
        }
    }
}
