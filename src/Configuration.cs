/*
 * Shows a dialog that edits, for each entry of a pointer vector in another process, an array of 80
 * 32-bit skill values. Initialize follows a pointer chain to that vector while the process is
 * suspended, copies every array into Skills and builds one tab per entry with one text box per
 * skill. The boxes and Skills are kept in step by textBox_TextChanged, which clamps each value to
 * 0–15; Reset, Read, Load, Paste and the key shortcuts only set box text and rely on it. Write
 * copies Skills back into the process, and Save and Load move one 320-byte profile to and from a
 * file. Each button and box handler calls checkValid: Save after writing its file, the rest before
 * doing any work.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Gibbed.DwarfFortress.Data;
using Gibbed.DwarfFortress.Utilities;

namespace Valvovio.DwarfFortress.Tools.AdjustProfile
{
    public class Configuration : Form
    {
        private IVersion version;
        private IMemory memory;
        /// <summary>
        /// Address of the vector of pointers, one per member; checkValid reads it again to see
        /// whether the arrays still exist.
        /// </summary>
        private uint infoVectorAddress;

        /// <summary>
        /// Number of members, taken from the vector's byte size divided by the 4-byte pointer size.
        /// </summary>
        private uint nDwarfCount;
        /// <summary>
        /// One row per member and one column per skill, indexed the same way as tabs and boxes, so
        /// row i is tab i and column j is box j.
        /// </summary>
        private int[,] Skills;
        /// <summary>
        /// Start of each member's skill array in the target process; skill j lies at this address
        /// plus j * 4.
        /// </summary>
        private uint[] SkillAddresses;
        /// <summary>
        /// Clipboard for Copy and Paste, filled with zeros in Initialize so a Paste before any Copy
        /// clears the tab.
        /// </summary>
        private int[] CopySkill;

        private System.ComponentModel.IContainer components = null;
        private TabControl tabControl;
        private Button buttonOK;
        private Button buttonSave;
        private Button buttonLoad;
        private Button buttonWrite;
        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openFileDialog;
        private Button buttonReset;
        private Button buttonRead;
        private CheckBox checkBox;
        private Button buttonCopy;
        private Button buttonPaste;

        public Configuration()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns false if suspending fails or any link of the chain is zero or empty. The zero
        /// and empty returns leave the process suspended, and Run resumes it on a false result.
        /// </summary>
        public bool Initialize(IVersion version, IMemory memory)
        {
            this.version = version;
            this.memory = memory;

            if (!memory.Suspend())
            {
                memory.Resume();
                MessageBox.Show("Failed to suspend process.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            uint gamePointer = memory.ReadU32(version.GetAddress("game_pointer"));
            if (gamePointer == 0) return false;

            uint preparePointer = memory.ReadU32(gamePointer + version.GetOffset("game_prepare_offset"));
            if (preparePointer == 0) return false;

            this.infoVectorAddress = preparePointer + version.GetOffset("prepare_init_vector_offset");

            MemoryVector infoVector = memory.ReadVector(this.infoVectorAddress, true);
            if (infoVector.Size == 0) return false;
            // Each entry is a 4-byte pointer, so a vector of 12 bytes gives three members.
            this.nDwarfCount = infoVector.Size / 4;

            this.Skills = new int[this.nDwarfCount, 80];
            this.SkillAddresses = new uint[this.nDwarfCount];

            for (int i = 0; i < this.nDwarfCount; i++ )
            {
                // Pointer i is read as a little-endian uint at byte i * 4 of the vector data.
                this.SkillAddresses[i] = BitConverter.ToUInt32(infoVector.Data, i * 4) + version.GetOffset("init_skill_array_offset");
                for (uint j = 0; j < 80; j++)
                {
                    this.Skills[i, j] = memory.ReadS32(this.SkillAddresses[i] + j * 4);
                }
            }

            memory.Resume();

            // The tabs are built only after Resume, so the target process is paused only while
            // memory is read.
            for (int i = 0; i < this.nDwarfCount; i++)
            {
                TabPage page = new TabPage();
                page.Location = new System.Drawing.Point(4, 22);
                page.Name = "Dwarf" + i;
                page.Padding = new System.Windows.Forms.Padding(3);
                page.Size = new System.Drawing.Size(this.tabControl.Size.Width - 8, this.tabControl.Size.Height - 26);
                page.Text = "Dwarf " + i;
                page.TabIndex = i;
                page.UseVisualStyleBackColor = true;
                this.tabControl.Controls.Add(page);
                // Pinning page i at child index i lets handlers find a member's page through
                // tabControl.Controls[i].
                this.tabControl.Controls.SetChildIndex(page, i);
                for (int j = 0; j < 80; j++)
                {
                    TextBox textBox = new TextBox();
                    // Skills are laid out in five columns of 16, with j / 16 as the column and j %
                    // 16 as the row. For j = 17 this gives x = 6 * 2 + 145 + 95 = 252 and y = 6 *
                    // 2 + 20 = 32.
                    textBox.Location = new System.Drawing.Point(6 * (j / 16 + 1) + 145 * (j / 16) + 95, 6 * (j % 16 + 1) + 20 * (j % 16));
                    textBox.Name = "box" + j;
                    textBox.Size = new System.Drawing.Size(25, 20);
                    textBox.TabIndex = j;
                    textBox.MaxLength = 3;
                    // The text is set before the handlers are attached, so these first values are
                    // neither clamped nor checked.
                    textBox.Text = "" + this.Skills[i, j];
                    textBox.KeyPress += new KeyPressEventHandler(this.textBox_KeyPress);
                    textBox.TextChanged += new EventHandler(this.textBox_TextChanged);
                    page.Controls.Add(textBox);
                    // Pinning each box at index j keeps all 80 boxes ahead of the labels added
                    // after them, so Controls[j] is always the box for skill j.
                    page.Controls.SetChildIndex(textBox, j);

                    Label label = new Label();
                    label.AutoSize = true;
                    label.Location = new System.Drawing.Point(6 * (j / 16 + 1) + 145 * (j / 16), 6 * (j % 16 + 1) + 20 * (j % 16) + 3);
                    label.Name = "label" + j;
                    label.Size = new System.Drawing.Size(35, 13);
                    label.TabIndex = 8;
                    label.Text = Gibbed.DwarfFortress.Data.Skills.Names[j];
                    page.Controls.Add(label);
                }
            }
            // Copy and Paste depend on this buffer.
            this.CopySkill = new int[80];
            for (uint i = 0; i < 80; i++) this.CopySkill[i] = 0;

            return true;
        }

        /// <summary>
        /// A vector that reads as empty means the arrays are gone. The form then cancels and closes
        /// itself, and callers stop when it returns false.
        /// </summary>
        private bool checkValid()
        {
            if (this.memory.ReadVector(this.infoVectorAddress).Size == 0)
            {
                MessageBox.Show("Initial skill arrays are no longer available.\nThis module will now return to the launcher.",
                                "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DialogResult = DialogResult.Cancel;
                Dispose();
                Close();
                return false;
            }
            return true;
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // The file gets 80 Int32 values (320 bytes) taken from Skills for the selected tab,
            // not from the box text.
            if (this.saveFileDialog.ShowDialog() == DialogResult.OK && this.saveFileDialog.FileName != "")
            {
                FileStream fileStream = (FileStream)this.saveFileDialog.OpenFile();
                BinaryWriter writer = new BinaryWriter(fileStream);
                for (int i = 0; i < 80; i++)
                {
                    writer.Write(this.Skills[this.tabControl.SelectedIndex, i]);
                }
                writer.Close();
                fileStream.Close();
            }
            this.checkValid();
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            if (!this.checkValid()) return;
            if (this.openFileDialog.ShowDialog() == DialogResult.OK && this.openFileDialog.FileName != "")
            {
                FileStream fileStream = (FileStream)this.openFileDialog.OpenFile();
                // A profile is 320 bytes, so a shorter file is refused before any box changes.
                if (fileStream.Length < 320)
                {
                    fileStream.Close();
                    MessageBox.Show("The file is too short to be a profile.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                BinaryReader reader = new BinaryReader(fileStream);
                for (int i = 0; i < 80; i++)
                {
                    // Setting Text runs textBox_TextChanged, which clamps the value to 0–15 and
                    // stores it in Skills.
                    this.tabControl.Controls[this.tabControl.SelectedIndex].Controls[i].Text = "" + reader.ReadInt32();
                }
                reader.Close();
                fileStream.Close();
            }
        }

        /// <summary>
        /// Only the boxes and Skills are cleared; the process keeps its values until Write is used.
        /// </summary>
        private void buttonReset_Click(object sender, EventArgs e)
        {
            if (!this.checkValid()) return;
            if (this.checkBox.Checked)
            {
                for (int i = 0; i < this.nDwarfCount; i++)
                {
                    for (int j = 0; j < 80; j++)
                        this.tabControl.Controls[i].Controls[j].Text = "" + 0;
                }
            }
            else
            {
                for (int j = 0; j < 80; j++)
                    this.tabControl.Controls[this.tabControl.SelectedIndex].Controls[j].Text = "" + 0;
            }
        }

        /// <summary>
        /// Values come from the target process into the boxes, so a value above 15 or below 0 shows
        /// as the clamped value, and Skills holds that clamped value too.
        /// </summary>
        private void buttonRead_Click(object sender, EventArgs e)
        {
            if (!this.checkValid()) return;

            if (!memory.Suspend())
            {
                memory.Resume();
                MessageBox.Show("Failed to suspend process.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (this.checkBox.Checked)
            {
                for (int i = 0; i < this.nDwarfCount; i++)
                {
                    for (uint j = 0; j < 80; j++)
                        this.tabControl.Controls[i].Controls[(int)j].Text = "" + this.memory.ReadS32(this.SkillAddresses[i] + j * 4);
                }
            }
            else
            {
                for (uint j = 0; j < 80; j++)
                    this.tabControl.Controls[this.tabControl.SelectedIndex].Controls[(int)j].Text = "" + this.memory.ReadS32(this.SkillAddresses[this.tabControl.SelectedIndex] + j * 4);
            }
            memory.Resume();
        }

        /// <summary>
        /// Skills is copied into the process as it stands; a member whose boxes were never changed
        /// keeps the unclamped values read in Initialize.
        /// </summary>
        private void buttonWrite_Click(object sender, EventArgs e)
        {
            if (!this.checkValid()) return;

            if (!this.memory.Suspend())
            {
                memory.Resume();
                MessageBox.Show("Failed to suspend process.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (this.checkBox.Checked)
            {
                for (int i = 0; i < this.nDwarfCount; i++)
                {
                    for (uint j = 0; j < 80; j++)
                        this.memory.WriteS32(this.SkillAddresses[i] + j * 4, this.Skills[i, j]);
                }
            }
            else
            {
                for (uint j = 0; j < 80; j++)
                    this.memory.WriteS32(this.SkillAddresses[this.tabControl.SelectedIndex] + j * 4, this.Skills[this.tabControl.SelectedIndex, j]);
            }
            memory.Resume();
        }

        /// <summary>
        /// The focused box is on the selected tab, so its child index in that tab's page is its
        /// skill number.
        /// </summary>
        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!this.checkValid()) return;
            TextBox textBox = (TextBox)sender;

            int index = this.tabControl.Controls[this.tabControl.SelectedIndex].Controls.GetChildIndex(textBox);

            // '+' and '-' step from the stored value and rely on textBox_TextChanged to clamp: 15
            // + 1 becomes "16", which then turns into 15.
            if (e.KeyChar == '+') textBox.Text = "" + (this.Skills[this.tabControl.SelectedIndex, index] + 1);
            if (e.KeyChar == '-') textBox.Text = "" + (this.Skills[this.tabControl.SelectedIndex, index] - 1);
            if (e.KeyChar == '/') textBox.Text = "" + 0;
            if (e.KeyChar == '*') textBox.Text = "" + 15;

            // Marking every other printable key as handled means only digits and editing keys
            // reach the box; the four command keys never appear as text.
            if (!Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar)) e.Handled = true;

        }
        /// <summary>
        /// Setting Text inside this handler raises it again, so each early return leaves the stored
        /// value to the next pass. For example, "20" becomes "15", and that second pass stores 15.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if (!this.checkValid()) return;
            TextBox textBox = (TextBox)sender;
            // An empty box also fails to parse here and is reset to 0.
            if (!Int32.TryParse(textBox.Text, out _))
            {
                textBox.Text = "" + 0;
                return;
            }
            if (Convert.ToInt32(textBox.Text) > 15)
            {
                textBox.Text = "" + 15;
                return;
            }
            if (Convert.ToInt32(textBox.Text) < 0)
            {
                textBox.Text = "" + 0;
                return;
            }
            // The box's own tab gives the member, as Reset and Read with the check box ticked set
            // the boxes of every tab.
            int index = textBox.Parent.Controls.GetChildIndex(textBox);
            this.Skills[this.tabControl.Controls.GetChildIndex(textBox.Parent), index] = Convert.ToInt32(textBox.Text);
            
        }

        private void buttonCopy_Click(object sender, EventArgs e)
        {
            if (!this.checkValid()) return;
            for (int i = 0; i < 80; i++) this.CopySkill[i] = this.Skills[this.tabControl.SelectedIndex, i];
        }

        /// <summary>
        /// Each assignment goes through textBox_TextChanged, so pasted values also update Skills.
        /// </summary>
        private void buttonPaste_Click(object sender, EventArgs e)
        {
            if (!this.checkValid()) return;
            for (int i = 0; i < 80; i++) this.tabControl.Controls[this.tabControl.SelectedIndex].Controls[i].Text = "" + this.CopySkill[i];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Done has DialogResult.Cancel, so clicking it closes the modal dialog. The tab pages are
        /// added later, in Initialize.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new TabControl();
            this.buttonOK = new Button();
            this.buttonSave = new Button();
            this.buttonLoad = new Button();
            this.buttonWrite = new Button();
            this.saveFileDialog = new SaveFileDialog();
            this.openFileDialog = new OpenFileDialog();
            this.buttonReset = new Button();
            this.buttonRead = new Button();
            this.checkBox = new CheckBox();
            this.buttonCopy = new Button();
            this.buttonPaste = new Button();
            this.SuspendLayout();

            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(760, 449);
            this.tabControl.TabIndex = 0;

            this.buttonOK.DialogResult = DialogResult.Cancel;
            this.buttonOK.Location = new System.Drawing.Point(697, 469);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 9;
            this.buttonOK.Text = "Done";
            this.buttonOK.UseVisualStyleBackColor = true;

            this.buttonSave.Location = new System.Drawing.Point(12, 469);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save Profile";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);

            this.buttonLoad.Location = new System.Drawing.Point(93, 469);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(75, 23);
            this.buttonLoad.TabIndex = 2;
            this.buttonLoad.Text = "Load Profile";
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += new EventHandler(this.buttonLoad_Click);

            this.buttonWrite.Location = new System.Drawing.Point(336, 469);
            this.buttonWrite.Name = "buttonWrite";
            this.buttonWrite.Size = new System.Drawing.Size(75, 23);
            this.buttonWrite.TabIndex = 5;
            this.buttonWrite.Text = "Write Profile";
            this.buttonWrite.UseVisualStyleBackColor = true;
            this.buttonWrite.Click += new EventHandler(this.buttonWrite_Click);

            this.saveFileDialog.DefaultExt = "df";
            this.saveFileDialog.FileName = "Profile";
            this.saveFileDialog.Filter = "Dwarf Profile|*.dp";

            this.openFileDialog.DefaultExt = "df";
            this.openFileDialog.FileName = "Profile";
            this.openFileDialog.Filter = "Dwarf Profile|*.dp";

            this.buttonReset.Location = new System.Drawing.Point(174, 469);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(75, 23);
            this.buttonReset.TabIndex = 3;
            this.buttonReset.Text = "Reset Profile";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new EventHandler(this.buttonReset_Click);

            this.buttonRead.Location = new System.Drawing.Point(255, 469);
            this.buttonRead.Name = "buttonRead";
            this.buttonRead.Size = new System.Drawing.Size(75, 23);
            this.buttonRead.TabIndex = 7;
            this.buttonRead.Text = "Read Profile";
            this.buttonRead.UseVisualStyleBackColor = true;
            this.buttonRead.Click += new EventHandler(this.buttonRead_Click);

            this.checkBox.AutoSize = true;
            this.checkBox.Location = new System.Drawing.Point(417, 473);
            this.checkBox.Name = "checkBox";
            this.checkBox.Size = new System.Drawing.Size(129, 17);
            this.checkBox.TabIndex = 6;
            this.checkBox.Text = "Reset/Read/Write All";
            this.checkBox.UseVisualStyleBackColor = true;

            this.buttonCopy.Location = new System.Drawing.Point(585, 469);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(50, 23);
            this.buttonCopy.TabIndex = 7;
            this.buttonCopy.Text = "Copy";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Click += new EventHandler(this.buttonCopy_Click);

            this.buttonPaste.Location = new System.Drawing.Point(641, 469);
            this.buttonPaste.Name = "buttonPaste";
            this.buttonPaste.Size = new System.Drawing.Size(50, 23);
            this.buttonPaste.TabIndex = 8;
            this.buttonPaste.Text = "Paste";
            this.buttonPaste.UseVisualStyleBackColor = true;
            this.buttonPaste.Click += new EventHandler(this.buttonPaste_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.buttonPaste);
            this.Controls.Add(this.buttonCopy);
            this.Controls.Add(this.checkBox);
            this.Controls.Add(this.buttonRead);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.buttonWrite);
            this.Controls.Add(this.buttonLoad);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.tabControl);
            this.Name = "Configuration";
            this.Text = "Adjust Profile";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
