/*
 * Edits four ambience settings (left and right delay in milliseconds, feedback and mix in percent)
 * in numeric controls and converts them to and from an AmbianceConfiguration. Every value change
 * sets two flags: bValueChanged, which a caller reads with GetValueChanged and resets with
 * ClearValueChanged, and bConfigNeedsSaving, which a save or a successful reload clears and which
 * makes OK offer to save. Saving and reloading go through Module1 using
 * AmbianceConfiguration.FileName. OK and Cancel close the dialog through their DialogResult
 * values.
 */
namespace MIDISynth
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class FormAmbiance : Form
    {
        /// <summary>
        /// Set by any control change, including ones made by the setters, restore defaults and
        /// reload; only ClearValueChanged resets it.
        /// </summary>
        protected bool bValueChanged;

        /// <summary>
        /// Set by any value change since the last save, successful reload or ClearValueChanged.
        /// </summary>
        protected bool bConfigNeedsSaving;

        private Button btnCancel;
        private Button btnOk;
        private NumericUpDown numericUpDownLeftDelay;
        private Label label1;
        private NumericUpDown numericUpDownRightDelay;
        private Label label2;
        private NumericUpDown numericUpDownFeedback;
        private Label label3;
        private NumericUpDown numericUpDownMix;
        private Label label4;
        private Button btnRestoreDefaults;
        private Button btnLoadConfiguration;
        private Button btnSaveConfiguration;
        private System.ComponentModel.Container components = null;

        public FormAmbiance()
        {
            // Each designer Value is assigned before its ValueChanged handler is attached, so both
            // flags start false.
            InitializeComponent();
        }

        /// <summary>
        /// Puts a configuration into the controls through the setters, clamped into their ranges.
        /// </summary>
        public void SetConfiguration(AmbianceConfiguration configuration)
        {
            // NumericUpDown raises ValueChanged only when the value really differs, so this sets
            // both flags only if some setting changes.
            SetLeftDelayValue(Module1.Clamp(configuration.LeftDelay, numericUpDownLeftDelay));
            SetRightDelayValue(Module1.Clamp(configuration.RightDelay, numericUpDownRightDelay));
            SetFeedbackValue(Module1.Clamp(configuration.Feedback, numericUpDownFeedback));
            SetMixValue(Module1.Clamp(configuration.Mix, numericUpDownMix));
        }

        public AmbianceConfiguration GetConfiguration()
        {
            AmbianceConfiguration configuration = new AmbianceConfiguration();

            configuration.LeftDelay = GetLeftDelayValue();
            configuration.RightDelay = GetRightDelayValue();
            configuration.Feedback = GetFeedbackValue();
            configuration.Mix = GetMixValue();
            return configuration;
        }

        /// <summary>
        /// Unsaved changes are offered for saving; the dialog closes with OK either way.
        /// </summary>
        void btnOk_Click(object sender, EventArgs e)
        {
            // The && keeps the prompt hidden when nothing changed since the last save or reload;
            // answering No only skips saving.
            if (bConfigNeedsSaving
                && MessageBox.Show(this, "Save the changed ambience configuration?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                btnSaveConfiguration_Click(sender, e);
            }
        }

        void btnSaveConfiguration_Click(object sender, EventArgs e)
        {
            // Saves what the controls show right now, built fresh by GetConfiguration.
            Module1.SaveConfiguration(AmbianceConfiguration.FileName, GetConfiguration());
            bConfigNeedsSaving = false;
        }

        /// <summary>
        /// With nothing saved, the values stay as they are.
        /// </summary>
        void btnLoadConfiguration_Click(object sender, EventArgs e)
        {
            AmbianceConfiguration configuration = Module1.LoadConfiguration<AmbianceConfiguration>(AmbianceConfiguration.FileName);

            if (configuration != null)
            {
                SetConfiguration(configuration);
                // SetConfiguration above may have set both flags; only the save flag is cleared,
                // so GetValueChanged still reports a change the reload made.
                bConfigNeedsSaving = false;
            }
        }

        void DisposeComponents()
        {
            if (components != null)
                components.Dispose();
        }

        private void InitializeComponent()
        {
            btnCancel = new Button();
            btnOk = new Button();
            numericUpDownLeftDelay = new NumericUpDown();
            label1 = new Label();
            numericUpDownRightDelay = new NumericUpDown();
            label2 = new Label();
            numericUpDownFeedback = new NumericUpDown();
            label3 = new Label();
            numericUpDownMix = new NumericUpDown();
            label4 = new Label();
            btnRestoreDefaults = new Button();
            btnLoadConfiguration = new Button();
            btnSaveConfiguration = new Button();
            ((System.ComponentModel.ISupportInitialize)numericUpDownLeftDelay).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownRightDelay).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownFeedback).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownMix).BeginInit();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new Point(151, 226);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(65, 23);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOk.Location = new Point(219, 226);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(53, 23);
            btnOk.TabIndex = 1;
            btnOk.Text = "Ok";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(btnOk_Click);
            // 
            // numericUpDownLeftDelay
            // 
            numericUpDownLeftDelay.Location = new Point(13, 46);
            numericUpDownLeftDelay.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            numericUpDownLeftDelay.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            numericUpDownLeftDelay.Name = "numericUpDownLeftDelay";
            numericUpDownLeftDelay.Size = new Size(120, 20);
            numericUpDownLeftDelay.TabIndex = 2;
            numericUpDownLeftDelay.Value = new decimal(new int[] { 160, 0, 0, 0 });
            numericUpDownLeftDelay.ValueChanged += new EventHandler(numericUpDownLeftDelay_ValueChanged);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 27);
            label1.Name = "label1";
            label1.Size = new Size(112, 13);
            label1.TabIndex = 3;
            label1.Text = "Left delay milliseconds";
            // 
            // numericUpDownRightDelay
            // 
            numericUpDownRightDelay.Location = new Point(151, 46);
            numericUpDownRightDelay.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            numericUpDownRightDelay.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            numericUpDownRightDelay.Name = "numericUpDownRightDelay";
            numericUpDownRightDelay.Size = new Size(120, 20);
            numericUpDownRightDelay.TabIndex = 4;
            numericUpDownRightDelay.Value = new decimal(new int[] { 200, 0, 0, 0 });
            numericUpDownRightDelay.ValueChanged += new EventHandler(numericUpDownRightDelay_ValueChanged);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(151, 26);
            label2.Name = "label2";
            label2.Size = new Size(119, 13);
            label2.TabIndex = 5;
            label2.Text = "Right delay milliseconds";
            // 
            // numericUpDownFeedback
            // 
            numericUpDownFeedback.Location = new Point(16, 115);
            numericUpDownFeedback.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
            numericUpDownFeedback.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownFeedback.Name = "numericUpDownFeedback";
            numericUpDownFeedback.Size = new Size(120, 20);
            numericUpDownFeedback.TabIndex = 6;
            numericUpDownFeedback.Value = new decimal(new int[] { 50, 0, 0, 0 });
            numericUpDownFeedback.ValueChanged += new EventHandler(numericUpDownFeedback_ValueChanged);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(16, 96);
            label3.Name = "label3";
            label3.Size = new Size(94, 13);
            label3.TabIndex = 7;
            label3.Text = "Feedback percent";
            // 
            // numericUpDownMix
            // 
            numericUpDownMix.Location = new Point(151, 115);
            numericUpDownMix.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
            numericUpDownMix.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownMix.Name = "numericUpDownMix";
            numericUpDownMix.Size = new Size(120, 20);
            numericUpDownMix.TabIndex = 8;
            numericUpDownMix.Value = new decimal(new int[] { 30, 0, 0, 0 });
            numericUpDownMix.ValueChanged += new EventHandler(numericUpDownMix_ValueChanged);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(154, 95);
            label4.Name = "label4";
            label4.Size = new Size(62, 13);
            label4.TabIndex = 9;
            label4.Text = "Mix percent";
            // 
            // btnRestoreDefaults
            // 
            btnRestoreDefaults.Location = new Point(16, 180);
            btnRestoreDefaults.Name = "btnRestoreDefaults";
            btnRestoreDefaults.Size = new Size(120, 23);
            btnRestoreDefaults.TabIndex = 10;
            btnRestoreDefaults.Text = "Restore defaults";
            btnRestoreDefaults.UseVisualStyleBackColor = true;
            btnRestoreDefaults.Click += new EventHandler(btnRestoreDefaults_Click);
            // 
            // btnLoadConfiguration
            // 
            btnLoadConfiguration.Location = new Point(151, 180);
            btnLoadConfiguration.Name = "btnLoadConfiguration";
            btnLoadConfiguration.Size = new Size(120, 23);
            btnLoadConfiguration.TabIndex = 11;
            btnLoadConfiguration.Text = "Reload configuration";
            btnLoadConfiguration.UseVisualStyleBackColor = true;
            btnLoadConfiguration.Click += new EventHandler(btnLoadConfiguration_Click);
            // 
            // btnSaveConfiguration
            // 
            btnSaveConfiguration.Location = new Point(16, 226);
            btnSaveConfiguration.Name = "btnSaveConfiguration";
            btnSaveConfiguration.Size = new Size(120, 23);
            btnSaveConfiguration.TabIndex = 12;
            btnSaveConfiguration.Text = "Save configuration";
            btnSaveConfiguration.UseVisualStyleBackColor = true;
            btnSaveConfiguration.Click += new EventHandler(btnSaveConfiguration_Click);
            // 
            // FormAmbiance
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(284, 261);
            ControlBox = false;
            Controls.Add(btnSaveConfiguration);
            Controls.Add(btnLoadConfiguration);
            Controls.Add(btnRestoreDefaults);
            Controls.Add(label4);
            Controls.Add(numericUpDownMix);
            Controls.Add(label3);
            Controls.Add(numericUpDownFeedback);
            Controls.Add(label2);
            Controls.Add(numericUpDownRightDelay);
            Controls.Add(label1);
            Controls.Add(numericUpDownLeftDelay);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormAmbiance";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Ambience";
            TopMost = true;
            ((System.ComponentModel.ISupportInitialize)numericUpDownLeftDelay).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownRightDelay).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownFeedback).EndInit();
            ((System.ComponentModel.ISupportInitialize)numericUpDownMix).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        /// <summary>
        /// Resets both flags so only edits after this call are reported or prompt for saving.
        /// </summary>
        public void ClearValueChanged()
        {
            bValueChanged = false;
            bConfigNeedsSaving = false;
        }

        public bool GetValueChanged()
        {
            return bValueChanged;
        }

        /// <summary>
        /// NumericUpDown throws ArgumentOutOfRangeException for values outside its range of 10 to
        /// 1000; SetConfiguration clamps first, and direct callers must stay in range.
        /// </summary>
        public void SetLeftDelayValue(int value)
        {
            numericUpDownLeftDelay.Value = value;
        }

        public int GetLeftDelayValue()
        {
            return (int)numericUpDownLeftDelay.Value;
        }

        public void SetRightDelayValue(int value)
        {
            numericUpDownRightDelay.Value = value;
        }

        public int GetRightDelayValue()
        {
            return (int)numericUpDownRightDelay.Value;
        }

        /// <summary>
        /// Same rule as the delay setters, with a range of 1 to 99.
        /// </summary>
        public void SetFeedbackValue(int value)
        {
            numericUpDownFeedback.Value = value;
        }

        public int GetFeedbackValue()
        {
            return (int)numericUpDownFeedback.Value;
        }

        public void SetMixValue(int value)
        {
            numericUpDownMix.Value = value;
        }

        public int GetMixValue()
        {
            return (int)numericUpDownMix.Value;
        }

        void btnRestoreDefaults_Click(object sender, EventArgs e)
        {
            int nLeftDelayMilliseconds = 160;
            int nRightDelayMilliseconds = 200;
            int nFeedbackPercent = 50;
            int nMixPercent = 30;

            // These equal the designer's initial values; assigning them raises ValueChanged for
            // each control that differs, marking the configuration as needing a save.
            numericUpDownLeftDelay.Value = nLeftDelayMilliseconds;
            numericUpDownRightDelay.Value = nRightDelayMilliseconds;
            numericUpDownFeedback.Value = nFeedbackPercent;
            numericUpDownMix.Value = nMixPercent;

        }

        void numericUpDownLeftDelay_ValueChanged(object sender, EventArgs e)
        {

            bValueChanged = true;
            bConfigNeedsSaving = true;
        }

        void numericUpDownRightDelay_ValueChanged(object sender, EventArgs e)
        {

            bValueChanged = true;
            bConfigNeedsSaving = true;
        }

        void numericUpDownFeedback_ValueChanged(object sender, EventArgs e)
        {

            bValueChanged = true;
            bConfigNeedsSaving = true;
        }

        void numericUpDownMix_ValueChanged(object sender, EventArgs e)
        {

            bValueChanged = true;
            bConfigNeedsSaving = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposal order matches FormAbout: components first, with base.Dispose guaranteed by
            // finally.
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

    }
}
