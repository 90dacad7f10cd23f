/*
 * Renders selected MIDI or script files to .wav files on a BackgroundWorker while the window shows
 * status, progress and a picture of the notes. A FileOk event calls StartRender, which disables
 * the settings menus and starts the worker. The worker builds any missing composer, stereo delay
 * or script maker through Module1 with the current settings, then runs RenderFile on each file.
 * The worker reports back through ReportProgress codes: 0 carries status text, 1 to 100 carry
 * progress and values above 100 show the note picture. The worker and the UI thread share the
 * rgbValues pixel buffer under Module1.hBitmapMutex. A settings change frees the composer or the
 * delay, so the next render rebuilds it with the new values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Media;
using System.ComponentModel;

namespace MIDISynth
{
    public partial class MainForm : Form
    {
        private Button BtnExit;

        private Button btnCancel;

        private MenuStrip menuStrip1;

        /// <summary>
        /// 24-bit image sized to the picture box's client area; PrepareBitmap refills it from
        /// rgbValues and the Paint handler draws it.
        /// </summary>
        private Bitmap bitmap;

        private ToolStripMenuItem fileToolStripMenuItem;

        private ToolStripMenuItem openToolStripMenuItem;

        private ToolStripMenuItem sampleRateToolStripMenuItem;

        private ToolStripMenuItem toolStripMenuItem11025;

        private ToolStripMenuItem toolStripMenuItem22050;

        private ToolStripMenuItem toolStripMenuItem44100;

        private ToolStripMenuItem toolStripMenuItem48000;

        private ToolStripMenuItem envelopeToolStripMenuItem;

        private ToolStripMenuItem ambianceToolStripMenuItem;

        private ToolStripMenuItem aboutToolStripMenuItem;

        private ToolStripMenuItem loggingToolStripMenuItem;

        private ToolStripMenuItem verboseToolStripMenuItem;

        private BackgroundWorker backgroundWorker1;

        private OpenFileDialog openFileDialog1;

        private ProgressBar progressBar1;

        private TextBox textBoxStatus;

        private PictureBox pictureBox1;

        /// <summary>
        /// Set by ReportStatus on the worker and read by the progress handler for code 0; while it
        /// is non-empty, code 0 updates the status box rather than the picture.
        /// </summary>
        protected string sCurStatus;

        /// <summary>
        /// Pixel rows of the bitmap, stride times height bytes including row padding. DrawNotes
        /// writes it on the worker, DrawBitmap writes it on the UI thread and PrepareBitmap copies
        /// it, each holding hBitmapMutex.
        /// </summary>
        protected byte[] rgbValues;

        /// <summary>
        /// Null means the next render allocates and builds a composer from nSampleRate, envelope
        /// and dTuningCents; non-null means it is reused as is.
        /// </summary>
        protected unsafe MIDIComposer *pMIDIComposer;
        
        /// <summary>
        /// Built by the worker from nSampleRate and ambiance when null; freed when the rate or the
        /// ambience settings change.
        /// </summary>
        protected unsafe StereoDelay *pStereoDelay;

        /// <summary>
        /// Built only when make-script is on as a render starts, then kept until the window closes.
        /// </summary>
        protected unsafe ScriptMaker *pScriptMaker;

        protected int nSampleRate;

        /// <summary>
        /// True from StartRender until RunWorkerCompleted; FormClosing uses it to hold the close
        /// back while a render runs.
        /// </summary>
        protected bool bThreadLive;

        protected bool bVerboseMode;

        protected bool bMakeScript;

        protected bool bAmbianceBypassed;

        /// <summary>
        /// Set by the first PrepareBitmap and never cleared here; from then on Paint draws the
        /// bitmap, and progress codes 1 to 100 mark the picture instead of moving the progress bar.
        /// </summary>
        protected bool bImageToggle;

        private ToolStripMenuItem toolStripMenuItem8000;

        private ToolStripMenuItem selectScriptFilesToolStripMenuItem;

        private ToolStripMenuItem makeScriptToolStripMenuItem;

        private ToolStripMenuItem bypassToolStripMenuItem;

        private ToolStripMenuItem configureToolStripMenuItem;

        private ToolStripMenuItem playToolStripMenuItem;

        private OpenFileDialog openFileDialog2;

        private ToolStripMenuItem tuningToolStripMenuItem;

        private ToolStripMenuItem loadAlternativeTuningsToolStripMenuItem;

        private System.ComponentModel.Container components;

        protected EnvelopeConfiguration envelope;

        protected AmbianceConfiguration ambiance;

        /// <summary>
        /// Cent offsets for the twelve pitch classes, all zero until Tunings.txt is loaded, passed
        /// to CreateMIDIComposer.
        /// </summary>
        protected double[] dTuningCents = new double[12];

        /// <summary>
        /// Set when the user closes during a render; RunWorkerCompleted then calls Close again.
        /// </summary>
        protected bool bCloseRequested;

        public MainForm()
        {
            InitializeComponent();
            InitializeBackgroundWorker();

            // Mono's libgdiplus draws nothing of a 24-bit bitmap that covers a whole borderless
            // picture box, so the box gets a border and the bitmap its client size.
            this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
            // With the border, a 511 by 168 box has a client area of 509 by 166, so the bitmap
            // matches the area the Paint handler draws on.
            this.bitmap = new Bitmap(pictureBox1.ClientSize.Width, pictureBox1.ClientSize.Height, PixelFormat.Format24bppRgb);
            // Locked only to learn the stride. GDI+ pads rows to multiples of 4 bytes, so a width
            // of 509 gives 1527 bytes per row, rounded up to 1528. Math.Abs covers bottom-up
            // bitmaps, which have a negative stride.
            BitmapData bmpData = this.bitmap.LockBits(new Rectangle(0, 0, this.bitmap.Width, this.bitmap.Height), ImageLockMode.ReadOnly, this.bitmap.PixelFormat);
            this.rgbValues = new byte[Math.Abs(bmpData.Stride) * this.bitmap.Height];
            this.bitmap.UnlockBits(bmpData);

            this.sCurStatus = "";
            // Matches the one sample-rate item checked at start.
            this.nSampleRate = 44100;
            this.toolStripMenuItem44100.Checked = true;

            // The saved configurations, else the defaults, pass through the dialogs, which bring
            // them into the controls' ranges.
            using (FormEnvelope formEnvelope = new FormEnvelope())
            {
                // A null result from LoadConfiguration, such as when no file has been saved, falls
                // back to the type's defaults.
                formEnvelope.SetConfiguration(Module1.LoadConfiguration<EnvelopeConfiguration>(EnvelopeConfiguration.FileName) ?? new EnvelopeConfiguration());
                this.envelope = formEnvelope.GetConfiguration();
            }
            using (FormAmbiance formAmbiance = new FormAmbiance())
            {
                formAmbiance.SetConfiguration(Module1.LoadConfiguration<AmbianceConfiguration>(AmbianceConfiguration.FileName) ?? new AmbianceConfiguration());
                this.ambiance = formAmbiance.GetConfiguration();
            }
        }

        private void DisposeComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        /// <summary>
        /// Builds the controls and wires the handlers. Renders start from the dialogs' FileOk
        /// events, not from the ShowDialog results.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.BtnExit = new Button();
            this.btnCancel = new Button();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.selectScriptFilesToolStripMenuItem = new ToolStripMenuItem();
            this.sampleRateToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem8000 = new ToolStripMenuItem();
            this.toolStripMenuItem11025 = new ToolStripMenuItem();
            this.toolStripMenuItem22050 = new ToolStripMenuItem();
            this.toolStripMenuItem44100 = new ToolStripMenuItem();
            this.toolStripMenuItem48000 = new ToolStripMenuItem();
            this.envelopeToolStripMenuItem = new ToolStripMenuItem();
            this.ambianceToolStripMenuItem = new ToolStripMenuItem();
            this.configureToolStripMenuItem = new ToolStripMenuItem();
            this.bypassToolStripMenuItem = new ToolStripMenuItem();
            this.playToolStripMenuItem = new ToolStripMenuItem();
            this.loggingToolStripMenuItem = new ToolStripMenuItem();
            this.verboseToolStripMenuItem = new ToolStripMenuItem();
            this.makeScriptToolStripMenuItem = new ToolStripMenuItem();
            this.tuningToolStripMenuItem = new ToolStripMenuItem();
            this.loadAlternativeTuningsToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.openFileDialog1 = new OpenFileDialog();
            this.backgroundWorker1 = new BackgroundWorker();
            this.progressBar1 = new ProgressBar();
            this.textBoxStatus = new TextBox();
            this.pictureBox1 = new PictureBox();
            this.openFileDialog2 = new OpenFileDialog();
            this.menuStrip1.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // BtnExit
            // 
            this.BtnExit.Location = new Point(463, 201);
            this.BtnExit.Name = "BtnExit";
            this.BtnExit.Size = new Size(75, 23);
            this.BtnExit.TabIndex = 0;
            this.BtnExit.Text = "Exit";
            this.BtnExit.UseVisualStyleBackColor = true;
            this.BtnExit.Click += new EventHandler(this.buttonExit_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new Point(0, 201);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(115, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel operation...";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.fileToolStripMenuItem,
                this.sampleRateToolStripMenuItem,
                this.envelopeToolStripMenuItem,
                this.ambianceToolStripMenuItem,
                this.playToolStripMenuItem,
                this.tuningToolStripMenuItem,
                this.loggingToolStripMenuItem,
                this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(538, 24);
            this.menuStrip1.Stretch = false;
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.openToolStripMenuItem,
                this.selectScriptFilesToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new Size(171, 22);
            this.openToolStripMenuItem.Text = "&Select MIDI files...";
            this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
            // 
            // selectScriptFilesToolStripMenuItem
            // 
            this.selectScriptFilesToolStripMenuItem.Name = "selectScriptFilesToolStripMenuItem";
            this.selectScriptFilesToolStripMenuItem.Size = new Size(171, 22);
            this.selectScriptFilesToolStripMenuItem.Text = "S&elect Script files...";
            this.selectScriptFilesToolStripMenuItem.Click += new EventHandler(this.selectScriptFilesToolStripMenuItem_Click);
            // 
            // sampleRateToolStripMenuItem
            // 
            this.sampleRateToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.toolStripMenuItem8000,
                this.toolStripMenuItem11025,
                this.toolStripMenuItem22050,
                this.toolStripMenuItem44100,
                this.toolStripMenuItem48000});
            this.sampleRateToolStripMenuItem.Name = "sampleRateToolStripMenuItem";
            this.sampleRateToolStripMenuItem.Size = new Size(81, 20);
            this.sampleRateToolStripMenuItem.Text = "&Sample rate";
            // 
            // toolStripMenuItem8000
            // 
            this.toolStripMenuItem8000.Name = "toolStripMenuItem8000";
            this.toolStripMenuItem8000.Size = new Size(104, 22);
            this.toolStripMenuItem8000.Text = "8000";
            this.toolStripMenuItem8000.Click += new EventHandler(this.toolStripMenuItem8000_Click);
            // 
            // toolStripMenuItem11025
            // 
            this.toolStripMenuItem11025.Name = "toolStripMenuItem11025";
            this.toolStripMenuItem11025.Size = new Size(104, 22);
            this.toolStripMenuItem11025.Text = "11025";
            this.toolStripMenuItem11025.Click += new EventHandler(this.toolStripMenuItem11025_Click);
            // 
            // toolStripMenuItem22050
            // 
            this.toolStripMenuItem22050.Name = "toolStripMenuItem22050";
            this.toolStripMenuItem22050.Size = new Size(104, 22);
            this.toolStripMenuItem22050.Text = "22050";
            this.toolStripMenuItem22050.Click += new EventHandler(this.toolStripMenuItem22050_Click);
            // 
            // toolStripMenuItem44100
            // 
            this.toolStripMenuItem44100.Name = "toolStripMenuItem44100";
            this.toolStripMenuItem44100.Size = new Size(104, 22);
            this.toolStripMenuItem44100.Text = "44100";
            this.toolStripMenuItem44100.Click += new EventHandler(this.toolStripMenuItem44100_Click);
            // 
            // toolStripMenuItem48000
            // 
            this.toolStripMenuItem48000.Name = "toolStripMenuItem48000";
            this.toolStripMenuItem48000.Size = new Size(104, 22);
            this.toolStripMenuItem48000.Text = "48000";
            this.toolStripMenuItem48000.Click += new EventHandler(this.toolStripMenuItem48000_Click);
            // 
            // envelopeToolStripMenuItem
            // 
            this.envelopeToolStripMenuItem.Name = "envelopeToolStripMenuItem";
            this.envelopeToolStripMenuItem.Size = new Size(67, 20);
            this.envelopeToolStripMenuItem.Text = "&Envelope";
            this.envelopeToolStripMenuItem.Click += new EventHandler(this.envelopeToolStripMenuItem_Click);
            // 
            // ambianceToolStripMenuItem
            // 
            this.ambianceToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.configureToolStripMenuItem,
                this.bypassToolStripMenuItem});
            this.ambianceToolStripMenuItem.Name = "ambianceToolStripMenuItem";
            this.ambianceToolStripMenuItem.Size = new Size(73, 20);
            this.ambianceToolStripMenuItem.Text = "&Ambience";
            // 
            // configureToolStripMenuItem
            // 
            this.configureToolStripMenuItem.Name = "configureToolStripMenuItem";
            this.configureToolStripMenuItem.Size = new Size(127, 22);
            this.configureToolStripMenuItem.Text = "&Configure";
            this.configureToolStripMenuItem.Click += new EventHandler(this.configureToolStripMenuItem_Click);
            // 
            // bypassToolStripMenuItem
            // 
            this.bypassToolStripMenuItem.Name = "bypassToolStripMenuItem";
            this.bypassToolStripMenuItem.Size = new Size(127, 22);
            this.bypassToolStripMenuItem.Text = "&Bypass";
            this.bypassToolStripMenuItem.Click += new EventHandler(this.bypassToolStripMenuItem_Click);
            // 
            // playToolStripMenuItem
            // 
            this.playToolStripMenuItem.Name = "playToolStripMenuItem";
            this.playToolStripMenuItem.Size = new Size(41, 20);
            this.playToolStripMenuItem.Text = "&Play";
            this.playToolStripMenuItem.Click += new EventHandler(this.playToolStripMenuItem_Click);
            // 
            // loggingToolStripMenuItem
            // 
            this.loggingToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.verboseToolStripMenuItem,
                this.makeScriptToolStripMenuItem});
            this.loggingToolStripMenuItem.Name = "loggingToolStripMenuItem";
            this.loggingToolStripMenuItem.Size = new Size(63, 20);
            this.loggingToolStripMenuItem.Text = "&Logging";
            // 
            // verboseToolStripMenuItem
            // 
            this.verboseToolStripMenuItem.Name = "verboseToolStripMenuItem";
            this.verboseToolStripMenuItem.Size = new Size(135, 22);
            this.verboseToolStripMenuItem.Text = "&Verbose";
            this.verboseToolStripMenuItem.Click += new EventHandler(this.verboseToolStripMenuItem_Click);
            // 
            // makeScriptToolStripMenuItem
            // 
            this.makeScriptToolStripMenuItem.Name = "makeScriptToolStripMenuItem";
            this.makeScriptToolStripMenuItem.Size = new Size(135, 22);
            this.makeScriptToolStripMenuItem.Text = "&Make script";
            this.makeScriptToolStripMenuItem.Click += new EventHandler(this.makeScriptToolStripMenuItem_Click);
            // 
            // tuningToolStripMenuItem
            // 
            this.tuningToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.loadAlternativeTuningsToolStripMenuItem});
            this.tuningToolStripMenuItem.Name = "tuningToolStripMenuItem";
            this.tuningToolStripMenuItem.Size = new Size(57, 20);
            this.tuningToolStripMenuItem.Text = "&Tuning";
            // 
            // loadAlternativeTuningsToolStripMenuItem
            // 
            this.loadAlternativeTuningsToolStripMenuItem.Name = "loadAlternativeTuningsToolStripMenuItem";
            this.loadAlternativeTuningsToolStripMenuItem.Size = new Size(201, 22);
            this.loadAlternativeTuningsToolStripMenuItem.Text = "&Load alternative tunings";
            this.loadAlternativeTuningsToolStripMenuItem.Click += new EventHandler(this.loadAlternativeTuningsToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(52, 20);
            this.aboutToolStripMenuItem.Text = "A&bout";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.FileOk += new CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // progressBar1
            // 
            this.progressBar1.ForeColor = SystemColors.ScrollBar;
            this.progressBar1.Location = new Point(0, 223);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(538, 20);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 3;
            // 
            // textBoxStatus
            // 
            this.textBoxStatus.Cursor = Cursors.Arrow;
            this.textBoxStatus.Location = new Point(0, 243);
            this.textBoxStatus.Name = "textBoxStatus";
            this.textBoxStatus.ReadOnly = true;
            this.textBoxStatus.ShortcutsEnabled = false;
            this.textBoxStatus.Size = new Size(538, 20);
            this.textBoxStatus.TabIndex = 4;
            this.textBoxStatus.TabStop = false;
            this.textBoxStatus.WordWrap = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = (Image)(resources.GetObject("pictureBox1.Image"));
            this.pictureBox1.Location = new Point(14, 31);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(511, 168);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new PaintEventHandler(this.pictureBox1_Paint);
            // 
            // openFileDialog2
            // 
            this.openFileDialog2.FileName = "openFileDialog2";
            this.openFileDialog2.FileOk += new CancelEventHandler(this.openFileDialog2_FileOk);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new Size(538, 261);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.textBoxStatus);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.BtnExit);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)(resources.GetObject("$this.Icon"));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "MIDISynth";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Runs on the UI thread and waits for hBitmapMutex, so it never copies while DrawNotes or
        /// DrawBitmap is writing rgbValues.
        /// </summary>
        private unsafe void PrepareBitmap()
        {
            Module1.WaitForSingleObject(Module1.hBitmapMutex, Module1.INFINITE);
            // Set before the repaint so the Paint handler draws the bitmap during the Update
            // below.
            this.bImageToggle = true;

            Rectangle rect = new Rectangle(0, 0, this.bitmap.Width, this.bitmap.Height);

            BitmapData bmpData = this.bitmap.LockBits(rect, ImageLockMode.ReadWrite, this.bitmap.PixelFormat);

            // The buffer was sized from this bitmap's stride and height, so one copy fills every
            // row, padding included.
            Marshal.Copy(this.rgbValues, 0, bmpData.Scan0, this.rgbValues.Length);

            this.bitmap.UnlockBits(bmpData);

            pictureBox1.Invalidate();
            // Update paints at once instead of waiting for the message queue, so the picture is
            // current before the mutex is released.
            pictureBox1.Update();

            Module1.ReleaseMutex(Module1.hBitmapMutex);
        }

        private void InitializeBackgroundWorker()
        {
            // Attach event handlers to the BackgroundWorker object.
            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
            // ReportProgress throws InvalidOperationException unless this flag is on, and
            // CancelAsync needs the cancellation flag below in the same way.
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
        }

        /// <summary>
        /// Decodes the worker's codes. With status text present, 0 shows that text. Before the
        /// first picture, 1 to 100 move the progress bar. Anything else goes to DrawBitmap. For
        /// example, 101 after DrawNotes shows the notes, and every later 1 to 100 lengthens the
        /// strip under them.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
            {
                if (this.sCurStatus.Length > 0)
                {
                    textBoxStatus.Text = sCurStatus;
                }
                else if (this.bImageToggle)
                {
                    PrepareBitmap();
                }
            }
            else if (this.bImageToggle == false && e.ProgressPercentage <= 100)
            {
                progressBar1.Value = e.ProgressPercentage;
            }
            else
            {
                DrawBitmap(e.ProgressPercentage);
            }
        }

        private unsafe void toolStripMenuItem8000_Click(object sender, EventArgs e)
        {
            // A new rate frees the composer and the delay, so the next render rebuilds both at
            // that rate; choosing the current rate only refreshes the check marks.
            if (this.nSampleRate != 8000)
            {
                if (this.pMIDIComposer != null)
                {
                    Module1.DestroyMIDIComposer(this.pMIDIComposer);
                    Module1.delete(this.pMIDIComposer, (uint)sizeof(MIDIComposer));
                    this.pMIDIComposer = null;
                }
                if (this.pStereoDelay != null)
                {
                    Module1.DestroyStereoDelay(this.pStereoDelay);
                    Module1.delete(this.pStereoDelay, (uint)sizeof(StereoDelay));
                    this.pStereoDelay = null;
                }
                this.nSampleRate = 8000;
            }

            this.toolStripMenuItem8000.Checked = true;
            this.toolStripMenuItem11025.Checked = false;
            this.toolStripMenuItem22050.Checked = false;
            this.toolStripMenuItem44100.Checked = false;
            this.toolStripMenuItem48000.Checked = false;
        }

        private unsafe void toolStripMenuItem11025_Click(object sender, EventArgs e)
        {
            // Same handling as the 8000 item, for 11025.
            if (this.nSampleRate != 11025)
            {
                if (this.pMIDIComposer != null)
                {
                    Module1.DestroyMIDIComposer(this.pMIDIComposer);
                    Module1.delete(this.pMIDIComposer, (uint)sizeof(MIDIComposer));
                    this.pMIDIComposer = null;
                }
                if (this.pStereoDelay != null)
                {
                    Module1.DestroyStereoDelay(this.pStereoDelay);
                    Module1.delete(this.pStereoDelay, (uint)sizeof(StereoDelay));
                    this.pStereoDelay = null;
                }
                this.nSampleRate = 11025;
            }

            this.toolStripMenuItem8000.Checked = false;
            this.toolStripMenuItem22050.Checked = false;
            this.toolStripMenuItem44100.Checked = false;
            this.toolStripMenuItem48000.Checked = false;
            this.toolStripMenuItem11025.Checked = true;
        }

        private unsafe void toolStripMenuItem22050_Click(object sender, EventArgs e)
        {
            // Same handling as the 8000 item, for 22050.
            if (this.nSampleRate != 22050)
            {
                if (this.pMIDIComposer != null)
                {
                    Module1.DestroyMIDIComposer(this.pMIDIComposer);
                    Module1.delete(this.pMIDIComposer, (uint)sizeof(MIDIComposer));
                    this.pMIDIComposer = null;
                }
                if (this.pStereoDelay != null)
                {
                    Module1.DestroyStereoDelay(this.pStereoDelay);
                    Module1.delete(this.pStereoDelay, (uint)sizeof(StereoDelay));
                    this.pStereoDelay = null;
                }
                this.nSampleRate = 22050;
            }

            this.toolStripMenuItem8000.Checked = false;
            this.toolStripMenuItem11025.Checked = false;
            this.toolStripMenuItem44100.Checked = false;
            this.toolStripMenuItem48000.Checked = false;
            this.toolStripMenuItem22050.Checked = true;
        }

        private unsafe void toolStripMenuItem44100_Click(object sender, EventArgs e)
        {
            // Same handling as the 8000 item, for 44100.
            if (this.nSampleRate != 44100)
            {
                if (this.pMIDIComposer != null)
                {
                    Module1.DestroyMIDIComposer(this.pMIDIComposer);
                    Module1.delete(this.pMIDIComposer, (uint)sizeof(MIDIComposer));
                    this.pMIDIComposer = null;
                }
                if (this.pStereoDelay != null)
                {
                    Module1.DestroyStereoDelay(this.pStereoDelay);
                    Module1.delete(this.pStereoDelay, (uint)sizeof(StereoDelay));
                    this.pStereoDelay = null;
                }
                this.nSampleRate = 44100;
            }

            this.toolStripMenuItem8000.Checked = false;
            this.toolStripMenuItem11025.Checked = false;
            this.toolStripMenuItem22050.Checked = false;
            this.toolStripMenuItem48000.Checked = false;
            this.toolStripMenuItem44100.Checked = true;
        }

        private unsafe void toolStripMenuItem48000_Click(object sender, EventArgs e)
        {
            // Same handling as the 8000 item, for 48000.
            if (this.nSampleRate != 48000)
            {
                if (this.pMIDIComposer != null)
                {
                    Module1.DestroyMIDIComposer(this.pMIDIComposer);
                    Module1.delete(this.pMIDIComposer, (uint)sizeof(MIDIComposer));
                    this.pMIDIComposer = null;
                }
                if (this.pStereoDelay != null)
                {
                    Module1.DestroyStereoDelay(this.pStereoDelay);
                    Module1.delete(this.pStereoDelay, (uint)sizeof(StereoDelay));
                    this.pStereoDelay = null;
                }
                this.nSampleRate = 48000;
            }

            this.toolStripMenuItem8000.Checked = false;
            this.toolStripMenuItem11025.Checked = false;
            this.toolStripMenuItem22050.Checked = false;
            this.toolStripMenuItem44100.Checked = false;
            this.toolStripMenuItem48000.Checked = true;
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (FormAbout formAbout = new FormAbout())
                formAbout.ShowDialog(this);
        }

        private void verboseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With verbose on, each later render writes a .log file beside its input file.
            bool verboseChecked = !this.bVerboseMode;

            this.bVerboseMode = verboseChecked;
            this.verboseToolStripMenuItem.Checked = verboseChecked;
        }

        private void makeScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Read when a render starts: with it on, the worker creates the script maker if
            // needed, and each MIDI input also gets a .script file.
            bool makeScriptChecked = !this.bMakeScript;

            this.bMakeScript = makeScriptChecked;
            this.makeScriptToolStripMenuItem.Checked = makeScriptChecked;
        }

        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            // Until the first PrepareBitmap, only the box's own resource image shows; after that
            // the bitmap is drawn over it at the top left.
            if (this.bImageToggle)
            {
                e.Graphics.DrawImage(bitmap, 0, 0);
            }
        }

        private void bypassToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Read for each file in RenderFile; bypassing skips the delay but keeps the delay
            // object.
            bool bypassChecked = !this.bAmbianceBypassed;

            this.bAmbianceBypassed = bypassChecked;
            this.bypassToolStripMenuItem.Checked = bypassChecked;
        }

        private void buttonExit_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which during a render cancels the worker first.
            this.Close();
        }

        /// <summary>
        /// Cancel operation: the worker sees the request between notes and leaves no .wav behind.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.backgroundWorker1.CancelAsync();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.openFileDialog1.Filter = "MIDI files (*.mid;*.midi)|*.mid;*.midi";
            this.openFileDialog1.Multiselect = true;
            // Cleared so the dialog does not offer the previous file name.
            this.openFileDialog1.FileName = "";
            this.openFileDialog1.ShowDialog(this);
        }

        private void openFileDialog1_FileOk(object sender, CancelEventArgs e)
        {
            // FileNames holds every file chosen in the multi-select dialog, in the order the
            // dialog gives them.
            StartRender(this.openFileDialog1.FileNames);
        }

        private void selectScriptFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.openFileDialog2.Filter = "Script files (*.script)|*.script";
            this.openFileDialog2.Multiselect = true;
            this.openFileDialog2.FileName = "";
            this.openFileDialog2.ShowDialog(this);
        }

        private void openFileDialog2_FileOk(object sender, CancelEventArgs e)
        {
            StartRender(this.openFileDialog2.FileNames);
        }

        /// <summary>
        /// While the worker runs, the menus that change settings stay disabled, so nothing frees the
        /// composer or the delay under it.
        /// </summary>
        private void StartRender(string[] sFileNames)
        {
            // Flags and menus change before RunWorkerAsync, which throws if the worker is already
            // busy. The disabled File menu keeps a second render from starting.
            this.bThreadLive = true;
            this.btnCancel.Enabled = true;
            EnableSettingsMenus(false);
            this.backgroundWorker1.RunWorkerAsync(sFileNames);
        }

        /// <summary>
        /// Leaves Play and About available during a render, since neither frees the composer or the
        /// delay.
        /// </summary>
        private void EnableSettingsMenus(bool bEnabled)
        {
            this.fileToolStripMenuItem.Enabled = bEnabled;
            this.sampleRateToolStripMenuItem.Enabled = bEnabled;
            this.envelopeToolStripMenuItem.Enabled = bEnabled;
            this.ambianceToolStripMenuItem.Enabled = bEnabled;
            this.tuningToolStripMenuItem.Enabled = bEnabled;
            this.loggingToolStripMenuItem.Enabled = bEnabled;
        }

        /// <summary>
        /// Runs on a pool thread and reads the settings fields once, when it builds any missing
        /// object. A cancellation, or a false result from RenderFile, sets e.Cancel, so the
        /// completed handler reports a cancel and never reads e.Result.
        /// </summary>
        private unsafe void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] sFileNames = (string[])e.Argument;
            List<string> failures = new List<string>();

            if (this.pMIDIComposer == null)
            {
                // @new provides the raw storage and CreateMIDIComposer initializes it; the free
                // methods undo both, in reverse order.
                this.pMIDIComposer = (MIDIComposer*)Module1.@new((uint)sizeof(MIDIComposer));
                Module1.CreateMIDIComposer(this.pMIDIComposer, this.nSampleRate, this.envelope, this.dTuningCents);
            }
            if (this.pStereoDelay == null)
            {
                this.pStereoDelay = (StereoDelay*)Module1.@new((uint)sizeof(StereoDelay));
                Module1.CreateStereoDelay(this.pStereoDelay, this.nSampleRate, this.ambiance);
            }
            if (this.bMakeScript && this.pScriptMaker == null)
            {
                this.pScriptMaker = (ScriptMaker*)Module1.@new((uint)sizeof(ScriptMaker));
                Module1.CreateScriptMaker(this.pScriptMaker);
            }

            foreach (string sFileName in sFileNames)
            {
                // Cancellation is checked before each file as well as between notes, so a cancel
                // between two files starts no new one.
                if (this.backgroundWorker1.CancellationPending || !RenderFile(sFileName, failures))
                {
                    e.Cancel = true;
                    return;
                }
            }
            // For example, three files with one unreadable one give "Done: rendered 2 of 3 files."
            // followed by a space and that file's name and error.
            e.Result = string.Format("Done: rendered {0} of {1} files.", sFileNames.Length - failures.Count, sFileNames.Length)
                + string.Concat(failures.ConvertAll(sFailure => " " + sFailure));
        }

        /// <summary>
        /// Renders a MIDI file, or a script, to a .wav beside it. An unreadable file adds its error
        /// to failures; false means the render was cancelled.
        /// </summary>
        private unsafe bool RenderFile(string sFileName, List<string> failures)
        {
            // All output names come from the input path: a.mid gives a.wav, a.log and a.script in
            // the same folder.
            string sName = Path.GetFileName(sFileName);
            string sWaveFileName = Path.ChangeExtension(sFileName, ".wav");
            // Compared without regard to case, so "Song.SCRIPT" is read as a script.
            bool bScript = Path.GetExtension(sFileName).Equals(".script", StringComparison.OrdinalIgnoreCase);
            // The log opens before the try, so an error while creating it ends the whole run in
            // the completed handler's Error branch rather than being added to failures.
            StreamWriter log = this.bVerboseMode ? new StreamWriter(Path.ChangeExtension(sFileName, ".log")) : null;
            MIDIComposer* pComposer = this.pMIDIComposer;

            try
            {
                ReportStatus("Reading " + sName);
                if (bScript)
                {
                    pComposer->ReadScriptFile(sFileName, log);
                }
                else
                {
                    pComposer->ReadMIDIFile(sFileName, log);
                }
                this.backgroundWorker1.ReportProgress(100);
                // The form handles the 100 before DrawNotes paints the new picture, so the
                // progress line of this render starts empty.
                this.Invoke(new MethodInvoker(delegate { }));

                // Holds the mutex while DrawNotes writes rgbValues, so the UI thread's copy or
                // strip drawing waits for it.
                Module1.WaitForSingleObject(Module1.hBitmapMutex, Module1.INFINITE);
                fixed (byte* pBits = this.rgbValues)
                {
                    int nHeight = this.pictureBox1.ClientSize.Height;

                    // The stride is the buffer length over the height; with 1528-byte rows and 166
                    // rows, that gives back 1528.
                    pComposer->DrawNotes(pBits, this.pictureBox1.ClientSize.Width, nHeight, this.rgbValues.Length / nHeight);
                }
                Module1.ReleaseMutex(Module1.hBitmapMutex);
                // 101 is above 100, so the form takes DrawBitmap's path that skips the strip and
                // only shows the new picture.
                this.backgroundWorker1.ReportProgress(101);

                ReportStatus("Rendering " + sName);
                pComposer->BeginSynthesis();
                // A progress value goes out only when the whole percent rises. With 250 notes,
                // note 0 gives 100/250 = 0 and note 1 gives 200/250 = 0, so nothing is sent; note
                // 2 gives 300/250 = 1. Zero notes skip the loop and its division.
                for (int i = 0, nPercent = 0; i < pComposer->nNotes; i++)
                {
                    if (this.backgroundWorker1.CancellationPending)
                    {
                        // The finally block still closes any log before the cancel reaches DoWork.
                        return false;
                    }
                    pComposer->SynthesizeNote(i);
                    if ((i + 1) * 100 / pComposer->nNotes > nPercent)
                    {
                        nPercent = (i + 1) * 100 / pComposer->nNotes;
                        this.backgroundWorker1.ReportProgress(nPercent);
                    }
                }
                if (!this.bAmbianceBypassed)
                {
                    // Runs over both channels before WriteWaveFile, so the written file includes
                    // the ambience unless it is bypassed.
                    this.pStereoDelay->Apply(pComposer->pLeft, pComposer->pRight, pComposer->nSamples);
                }

                ReportStatus("Writing " + Path.GetFileName(sWaveFileName));
                pComposer->WriteWaveFile(sWaveFileName);
                if (log != null)
                {
                    log.WriteLine("Wrote {0}: {1} samples at {2} Hz", sWaveFileName, pComposer->nSamples, this.nSampleRate);
                }
                // Script inputs are excluded because their .script path is the input file itself.
                if (this.bMakeScript && !bScript)
                {
                    this.pScriptMaker->Clear();
                    for (int i = 0; i < pComposer->nNotes; i++)
                    {
                        MIDINote* pNote = pComposer->pNotes + i;

                        // Start and length are sample counts turned into seconds; for example, a
                        // start of 88200 at 44100 Hz becomes 2.0 s.
                        this.pScriptMaker->AddNote((double)pNote->nStart / this.nSampleRate, (double)pNote->nLength / this.nSampleRate, pNote->nKey, pNote->nVelocity);
                    }
                    this.pScriptMaker->WriteFile(Path.ChangeExtension(sFileName, ".script"));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                string sFailure = sName + ": " + ex.Message;

                failures.Add(sFailure);
                ReportStatus(sFailure);
            }
            finally
            {
                if (log != null)
                {
                    log.Dispose();
                }
            }
            // A recorded failure still returns true, so the remaining files are rendered.
            return true;
        }

        /// <summary>
        /// ReportProgress only posts the report; the empty call through Invoke returns after the
        /// form has handled it, so the status box has shown this text before the next replaces it.
        /// </summary>
        private void ReportStatus(string sStatus)
        {
            // A plain field, written before the report, so the UI thread reads this text when it
            // handles code 0.
            this.sCurStatus = sStatus;
            this.backgroundWorker1.ReportProgress(0);
            this.Invoke(new MethodInvoker(delegate { }));
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns or throws. Error takes precedence, then
        /// cancel, and only a normal finish reads e.Result.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.textBoxStatus.Text = "Error: " + e.Error.Message;
            }
            else if (e.Cancelled)
            {
                this.textBoxStatus.Text = "Operation cancelled.";
            }
            else
            {
                this.textBoxStatus.Text = (string)e.Result;
            }
            this.bThreadLive = false;
            this.btnCancel.Enabled = false;
            EnableSettingsMenus(true);

            // bThreadLive is already false here, so this Close passes through FormClosing and
            // frees the objects.
            if (this.bCloseRequested)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Values above 100 bring up the notes that the worker has drawn; 1 to 100 first mark that
        /// much of the render along the bottom of the picture.
        /// </summary>
        private void DrawBitmap(int nPercent)
        {
            // The strip is the bottom four rows, from the left edge up to nRight pixels; 50
            // percent of a 509-pixel width gives 254 pixels.
            if (nPercent <= 100)
            {
                int nStride = this.rgbValues.Length / this.bitmap.Height;
                int nRight = nPercent * this.bitmap.Width / 100;

                Module1.WaitForSingleObject(Module1.hBitmapMutex, Module1.INFINITE);
                for (int y = this.bitmap.Height - 4; y < this.bitmap.Height; y++)
                {
                    for (int x = 0; x < nRight; x++)
                    {
                        // Each pixel takes 3 bytes, so pixel x of row y starts at y times the
                        // stride plus 3x.
                        this.rgbValues[y * nStride + 3 * x] = 0x20;
                        this.rgbValues[y * nStride + 3 * x + 1] = 0x20;
                        this.rgbValues[y * nStride + 3 * x + 2] = 0xD0;
                    }
                }
                Module1.ReleaseMutex(Module1.hBitmapMutex);
            }
            PrepareBitmap();
        }

        /// <summary>
        /// The menu opens the dialog with the settings that renders use; Ok with a change frees
        /// the composer so that the next render rebuilds it with the new ones.
        /// </summary>
        private void envelopeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (FormEnvelope formEnvelope = new FormEnvelope())
            {
                formEnvelope.SetConfiguration(this.envelope);
                // Cleared after SetConfiguration, so GetValueChanged reports only edits made while
                // the dialog is open.
                formEnvelope.ClearValueChanged();
                if (formEnvelope.ShowDialog(this) == DialogResult.OK && formEnvelope.GetValueChanged())
                {
                    this.envelope = formEnvelope.GetConfiguration();
                    FreeMIDIComposer();
                }
            }
        }

        private void configureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (FormAmbiance formAmbiance = new FormAmbiance())
            {
                formAmbiance.SetConfiguration(this.ambiance);
                formAmbiance.ClearValueChanged();
                // A cancelled or unchanged dialog keeps the current delay object.
                if (formAmbiance.ShowDialog(this) == DialogResult.OK && formAmbiance.GetValueChanged())
                {
                    this.ambiance = formAmbiance.GetConfiguration();
                    FreeStereoDelay();
                }
            }
        }

        private void playToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Stays available during renders because it does not touch the composer or the delay.
            using (FormPlaySnd formPlaySnd = new FormPlaySnd())
                formPlaySnd.ShowDialog(this);
        }

        /// <summary>
        /// Tunings.txt, beside the program, gives for each pitch class from C to B its offset from
        /// equal temperament in cents, one a line. The composer is rebuilt with them.
        /// </summary>
        private void loadAlternativeTuningsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string sFileName = Path.Combine(Module1.GetProgramFolder(), "Tunings.txt");

            try
            {
                List<double> cents = new List<double>();

                // Whitespace-only lines are skipped, so blank lines do not count toward the twelve
                // offsets.
                foreach (string sLine in File.ReadAllLines(sFileName))
                {
                    if (sLine.Trim().Length > 0)
                    {
                        // Parsed with the invariant culture, so "1.5" reads the same in any
                        // locale. A bad line throws FormatException before dTuningCents changes.
                        cents.Add(double.Parse(sLine, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                if (cents.Count != 12)
                {
                    throw new InvalidDataException("it holds " + cents.Count + " offsets instead of 12");
                }
                // Replaced only after all twelve offsets parse; the composer is freed so the next
                // render builds it with them.
                this.dTuningCents = cents.ToArray();
                FreeMIDIComposer();
                this.loadAlternativeTuningsToolStripMenuItem.Checked = true;
                this.textBoxStatus.Text = "Loaded the alternative tunings of " + sFileName;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
            {
                this.textBoxStatus.Text = "Could not load " + sFileName + ": " + ex.Message;
            }
        }

        /// <summary>
        /// While a render runs, the window waits for the worker to stop and closes when it has; at
        /// the close the native-style parts are freed.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.bThreadLive)
            {
                // Cancels this close and asks the worker to stop; RunWorkerCompleted calls Close
                // again once the worker has finished.
                e.Cancel = true;
                this.bCloseRequested = true;
                this.backgroundWorker1.CancelAsync();
                return;
            }
            // The script maker is freed only here, at the close.
            FreeMIDIComposer();
            FreeStereoDelay();
            FreeScriptMaker();
        }

        /// <summary>
        /// Does nothing when the pointer is null and clears it after freeing, so repeated calls are
        /// harmless.
        /// </summary>
        private unsafe void FreeMIDIComposer()
        {
            if (this.pMIDIComposer != null)
            {
                Module1.DestroyMIDIComposer(this.pMIDIComposer);
                Module1.delete(this.pMIDIComposer, (uint)sizeof(MIDIComposer));
                this.pMIDIComposer = null;
            }
        }

        private unsafe void FreeStereoDelay()
        {
            if (this.pStereoDelay != null)
            {
                Module1.DestroyStereoDelay(this.pStereoDelay);
                Module1.delete(this.pStereoDelay, (uint)sizeof(StereoDelay));
                this.pStereoDelay = null;
            }
        }

        /// <summary>
        /// Same pattern as the composer, for the script maker.
        /// </summary>
        private unsafe void FreeScriptMaker()
        {
            if (this.pScriptMaker != null)
            {
                Module1.DestroyScriptMaker(this.pScriptMaker);
                Module1.delete(this.pScriptMaker, (uint)sizeof(ScriptMaker));
                this.pScriptMaker = null;
            }
        }

        /// <summary>
        /// The native-style objects are freed in FormClosing, not here. The try/finally runs
        /// base.Dispose even if disposing the components throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                base.Dispose(false);
            }
            else
            {
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
        }
    }
}
