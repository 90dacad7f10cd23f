/*
 * Lets the user pick a WAV file and then start or stop playing it. Accepting a file in the open
 * dialog points the SoundPlayer at it and starts a background load. The load-completed handler
 * enables Play only if that load succeeded, and otherwise shows the error. The Play button
 * switches between playing and stopping, using a flag that also sets its caption, and closing the
 * form stops any sound.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Media;

namespace MIDISynth
{
    public partial class FormPlaySnd : Form
    {
        #region Variables
        /// <summary>
        /// Set false in the constructor and otherwise changed only by btnPlay_Click; it decides
        /// whether the next click starts or stops the sound.
        /// </summary>
        bool bPlayingToggle;
        SoundPlayer player = null;
        private Button btnLoad;
        private Button btnPlay;
        private OpenFileDialog openFileDialog1;
        private Container components = null;
        #endregion
        public FormPlaySnd()
        {
            InitializeComponent();
            bPlayingToggle = false;
            player = new SoundPlayer();
            // Play stays disabled until a background load succeeds. This handler is what
            // enables it.
            player.LoadCompleted += new AsyncCompletedEventHandler(player_LoadCompleted);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                player.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.btnLoad = new Button();
            this.btnPlay = new Button();
            this.openFileDialog1 = new OpenFileDialog();
            this.SuspendLayout();
            // 
            // btnLoad
            // 
            this.btnLoad.Location = new Point(70, 32);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new Size(155, 23);
            this.btnLoad.TabIndex = 0;
            this.btnLoad.Text = "Select";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new EventHandler(this.btnLoad_Click);
            // 
            // btnPlay
            // 
            this.btnPlay.Enabled = false;
            this.btnPlay.Location = new Point(70, 66);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Size = new Size(155, 23);
            this.btnPlay.TabIndex = 1;
            this.btnPlay.Text = "Play";
            this.btnPlay.UseVisualStyleBackColor = true;
            this.btnPlay.Click += new EventHandler(this.btnPlay_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Title = "Wavefiles...";
            this.openFileDialog1.FileOk += new CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // FormPlaySnd
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 121);
            this.Controls.Add(this.btnPlay);
            this.Controls.Add(this.btnLoad);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPlaySnd";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Play wavefile...";
            this.FormClosing += new FormClosingEventHandler(this.FormPlaySnd_FormClosing);
            this.ResumeLayout(false);
        }
        #region Player code
        void player_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On failure this also disables Play again if an earlier file had enabled it.
            btnPlay.Enabled = e.Error == null;
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void btnLoad_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "Wave files (*.wav)|*.wav";
            openFileDialog1.ShowDialog(this);
        }
        private void openFileDialog1_FileOk(object sender, CancelEventArgs e)
        {

            player.SoundLocation = openFileDialog1.FileName;
            // Returns at once; the outcome arrives through player_LoadCompleted.
            player.LoadAsync();

        }
        private void btnPlay_Click(object sender, EventArgs e)
        {

            if( !bPlayingToggle ) {
                btnPlay.Text = "Stop";
                bPlayingToggle = true;
                // Play starts the sound in the background and returns; the flag stays true after
                // the sound ends, so the next click calls Stop and restores the caption.
                player.Play();
            } else {
                player.Stop();
                btnPlay.Text = "Play";
                bPlayingToggle = false;
            }
        }
        private void FormPlaySnd_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops the sound so it does not keep playing after the dialog closes.
            player.Stop();
        }
        #endregion
    }
}
