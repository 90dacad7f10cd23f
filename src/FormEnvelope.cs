/*
 * A settings dialog that edits attack, decay, dynamic range and six harmonic levels, held in nine
 * NumericUpDown controls. Values come in through SetConfiguration and go out through
 * GetConfiguration, which reads the controls back as ints. Every ValueChanged handler sets two
 * flags. bValueChanged is read by GetValueChanged and reset only by ClearValueChanged.
 * bConfigNeedsSaving is also reset by Save and Reload, and OK checks it to offer a save. OK and
 * Cancel carry DialogResult values, and the form has no control box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIDISynth
{
	public partial class FormEnvelope : Form
	{
		// The envelope settings form.


		// Local storage of configurable values

		protected bool bValueChanged = false;
		/// <summary>
		/// bValueChanged outlives a save or reload, so a caller still learns the values changed
		/// even after the file was written.
		/// </summary>
		protected bool bConfigNeedsSaving = false;

		public FormEnvelope()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Puts a configuration into the controls through the setters, clamped into their ranges.
		/// </summary>
		public void SetConfiguration(EnvelopeConfiguration configuration)
		{
			// Clamping must come first, because assigning a NumericUpDown.Value outside
			// Minimum..Maximum throws ArgumentOutOfRangeException. Each control whose value really
			// changes fires ValueChanged, which sets both flags.
			SetAttackValue(Module1.Clamp(configuration.Attack, this.numericUpDownAttack));
			SetDecayValue(Module1.Clamp(configuration.Decay, this.numericUpDownDecay));
			SetDynamicRange(Module1.Clamp(configuration.DynamicRange, this.numericUpDownDynamicRange));
			Set1stHarmonic_dB(Module1.Clamp(configuration.Harmonic1_dB, this.numericUpDown1stHarmonic_dB));
			Set2ndHarmonic_dB(Module1.Clamp(configuration.Harmonic2_dB, this.numericUpDown2ndHarmonic_dB));
			Set3rdHarmonic_dB(Module1.Clamp(configuration.Harmonic3_dB, this.numericUpDown3rdHarmonic_dB));
			Set4thHarmonic_dB(Module1.Clamp(configuration.Harmonic4_dB, this.numericUpDown4thHarmonic_dB));
			Set5thHarmonic_dB(Module1.Clamp(configuration.Harmonic5_dB, this.numericUpDown5thHarmonic_dB));
			Set6thHarmonic_dB(Module1.Clamp(configuration.Harmonic6_dB, this.numericUpDown6thHarmonic_dB));
		}


		/// <summary>
		/// A new object is built on every call from what the controls show now, not from any stored
		/// copy.
		/// </summary>
		public EnvelopeConfiguration GetConfiguration()
		{
			EnvelopeConfiguration configuration = new EnvelopeConfiguration();

			// The int cast drops any fractional part of the decimal Value.
			configuration.Attack = GetAttackValue();
			configuration.Decay = GetDecayValue();
			configuration.DynamicRange = GetDynamicRange();
			configuration.Harmonic1_dB = Get1stHarmonic_dB();
			configuration.Harmonic2_dB = Get2ndHarmonic_dB();
			configuration.Harmonic3_dB = Get3rdHarmonic_dB();
			configuration.Harmonic4_dB = Get4thHarmonic_dB();
			configuration.Harmonic5_dB = Get5thHarmonic_dB();
			configuration.Harmonic6_dB = Get6thHarmonic_dB();
			return configuration;
		}


		/// <summary>
		/// Unsaved changes are offered for saving; the dialog closes with OK either way.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			// The && short-circuits, so no question is asked unless some control changed since the
			// last save, reload or ClearValueChanged.
			if (this.bConfigNeedsSaving
				&& MessageBox.Show(this, "Save the changed envelope configuration?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				btnSaveConfiguration_Click(sender, e);
			}
		}


		private void btnSaveConfiguration_Click(object sender, EventArgs e)
		{
			// The flag is cleared only after SaveConfiguration returns; if it throws, the flag
			// stays set.
			Module1.SaveConfiguration(EnvelopeConfiguration.FileName, GetConfiguration());
			this.bConfigNeedsSaving = false;
		}


		/// <summary>
		/// With nothing saved, the values stay as they are.
		/// </summary>
		private void btnLoadConfiguration_Click(object sender, EventArgs e)
		{
			EnvelopeConfiguration configuration = Module1.LoadConfiguration<EnvelopeConfiguration>(EnvelopeConfiguration.FileName);

			if (configuration != null)
			{
				SetConfiguration(configuration);
				// This reset has to follow SetConfiguration, because the setters' ValueChanged
				// events set the flag again. bValueChanged is left true so the caller still sees
				// the change.
				this.bConfigNeedsSaving = false;
			}
		}

		/// <summary>
		/// Resets both flags, so a later OK with no edits asks nothing.
		/// </summary>
		public void ClearValueChanged()
		{
			this.bValueChanged = false;
			this.bConfigNeedsSaving = false;
		}


		/// <summary>
		/// Stays true after a control is changed and then set back to its old value, since nothing
		/// compares values.
		/// </summary>
		public bool GetValueChanged()
		{
			return this.bValueChanged;
		}


		/// <summary>
		/// The setters do not clamp; only SetConfiguration does. A value out of range throws, and
		/// an equal value raises no ValueChanged.
		/// </summary>
		public void SetAttackValue(int value)
		{
			this.numericUpDownAttack.Value = value;
		}


		public int GetAttackValue()
		{
			return (int)this.numericUpDownAttack.Value;
		}


		public void SetDecayValue(int value)
		{
			this.numericUpDownDecay.Value = value;
		}


		public int GetDecayValue()
		{
			return (int)this.numericUpDownDecay.Value;
		}


		public void SetDynamicRange(int value)
		{
			this.numericUpDownDynamicRange.Value = value;
		}


		public int GetDynamicRange()
		{
			return (int)this.numericUpDownDynamicRange.Value;
		}


		public void Set1stHarmonic_dB(int value)
		{
			this.numericUpDown1stHarmonic_dB.Value = value;
		}


		public int Get1stHarmonic_dB()
		{
			return (int)this.numericUpDown1stHarmonic_dB.Value;
		}


		public void Set2ndHarmonic_dB(int value)
		{
			this.numericUpDown2ndHarmonic_dB.Value = value;
		}


		public int Get2ndHarmonic_dB()
		{
			return (int)this.numericUpDown2ndHarmonic_dB.Value;
		}


		public void Set3rdHarmonic_dB(int value)
		{
			this.numericUpDown3rdHarmonic_dB.Value = value;
		}


		public int Get3rdHarmonic_dB()
		{
			return (int)this.numericUpDown3rdHarmonic_dB.Value;
		}


		public void Set4thHarmonic_dB(int value)
		{
			this.numericUpDown4thHarmonic_dB.Value = value;
		}


		public int Get4thHarmonic_dB()
		{
			return (int)this.numericUpDown4thHarmonic_dB.Value;
		}


		public void Set5thHarmonic_dB(int value)
		{
			this.numericUpDown5thHarmonic_dB.Value = value;
		}


		public int Get5thHarmonic_dB()
		{
			return (int)this.numericUpDown5thHarmonic_dB.Value;
		}


		public void Set6thHarmonic_dB(int value)
		{
			this.numericUpDown6thHarmonic_dB.Value = value;
		}


		public int Get6thHarmonic_dB()
		{
			return (int)this.numericUpDown6thHarmonic_dB.Value;
		}


		private void btnRestoreDefaults_Click(object sender, EventArgs e)
		{
			// The harmonic defaults step down 3 dB each: 0, -3, -6, -9, -12, -15. The designer's
			// starting values step by 6 instead (0, -6, ..., -30). So a freshly opened form
			// differs from a restored one.
			int attackDefaultValue = 2;
			int decayDefaultValue = 200;
			int dynamicRangeDefaultValue = 25;

			int hDefaultValue = 0;
			int hDefaultValue2 = -3;
			int hDefaultValue3 = -6;
			int hDefaultValue4 = -9;
			int hDefaultValue5 = -12;
			int hDefaultValue6 = -15;

			// These are direct assignments with no clamp. All defaults lie in range, and attack 2
			// is its minimum. Every control that changes fires ValueChanged and sets both flags.
			this.numericUpDownAttack.Value = attackDefaultValue;
			this.numericUpDownDecay.Value = decayDefaultValue;
			this.numericUpDownDynamicRange.Value = dynamicRangeDefaultValue;

			this.numericUpDown1stHarmonic_dB.Value = hDefaultValue;
			this.numericUpDown2ndHarmonic_dB.Value = hDefaultValue2;
			this.numericUpDown3rdHarmonic_dB.Value = hDefaultValue3;
			this.numericUpDown4thHarmonic_dB.Value = hDefaultValue4;
			this.numericUpDown5thHarmonic_dB.Value = hDefaultValue5;
			this.numericUpDown6thHarmonic_dB.Value = hDefaultValue6;
		}


		/// <summary>
		/// All nine ValueChanged handlers set the same pair of flags. Neither flag is cleared here,
		/// even when a value returns to what was saved.
		/// </summary>
		private void numericUpDownAttack_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		private void numericUpDownDecay_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		private void numericUpDownDynamicRange_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		private void numericUpDown1stHarmonic_dB_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		private void numericUpDown2ndHarmonic_dB_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		private void numericUpDown3rdHarmonic_dB_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		private void numericUpDown4thHarmonic_dB_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		private void numericUpDown5thHarmonic_dB_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		private void numericUpDown6thHarmonic_dB_ValueChanged(object sender, EventArgs e)
		{
			this.bValueChanged = true;
			this.bConfigNeedsSaving = true;
		}


		/// <summary>
		/// Controls added to Controls are disposed by base.Dispose; only components needs its own
		/// call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// The ranges are attack 2–50, decay 100–2000, dynamic range 6–60 and each harmonic -90–0.
		/// In the decimal arrays, a last element of -2147483648 sets the sign bit, making the value
		/// negative. Each ValueChanged handler is attached after its Value is set, so both flags
		/// start false.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.numericUpDownAttack = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.numericUpDownDecay = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.numericUpDownDynamicRange = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.numericUpDown1stHarmonic_dB = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.numericUpDown2ndHarmonic_dB = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.numericUpDown3rdHarmonic_dB = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.numericUpDown4thHarmonic_dB = new System.Windows.Forms.NumericUpDown();
			this.label7 = new System.Windows.Forms.Label();
			this.numericUpDown5thHarmonic_dB = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			this.numericUpDown6thHarmonic_dB = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.btnRestoreDefaults = new System.Windows.Forms.Button();
			this.btnLoadConfiguration = new System.Windows.Forms.Button();
			this.btnSaveConfiguration = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAttack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDecay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDynamicRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1stHarmonic_dB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2ndHarmonic_dB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3rdHarmonic_dB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown4thHarmonic_dB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown5thHarmonic_dB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown6thHarmonic_dB)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(199, 305);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(339, 305);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "Ok";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// numericUpDownAttack
			// 
			this.numericUpDownAttack.Location = new System.Drawing.Point(13, 29);
			this.numericUpDownAttack.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
			this.numericUpDownAttack.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numericUpDownAttack.Name = "numericUpDownAttack";
			this.numericUpDownAttack.Size = new System.Drawing.Size(120, 20);
			this.numericUpDownAttack.TabIndex = 2;
			this.numericUpDownAttack.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.numericUpDownAttack.ValueChanged += new System.EventHandler(this.numericUpDownAttack_ValueChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(97, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Attack milliseconds";
			// 
			// numericUpDownDecay
			// 
			this.numericUpDownDecay.Location = new System.Drawing.Point(151, 29);
			this.numericUpDownDecay.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
			this.numericUpDownDecay.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.numericUpDownDecay.Name = "numericUpDownDecay";
			this.numericUpDownDecay.Size = new System.Drawing.Size(120, 20);
			this.numericUpDownDecay.TabIndex = 4;
			this.numericUpDownDecay.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
			this.numericUpDownDecay.ValueChanged += new System.EventHandler(this.numericUpDownDecay_ValueChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(151, 12);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(97, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Decay milliseconds";
			// 
			// numericUpDownDynamicRange
			// 
			this.numericUpDownDynamicRange.Location = new System.Drawing.Point(294, 29);
			this.numericUpDownDynamicRange.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
			this.numericUpDownDynamicRange.Minimum = new decimal(new int[] {
            6,
            0,
            0,
            0});
			this.numericUpDownDynamicRange.Name = "numericUpDownDynamicRange";
			this.numericUpDownDynamicRange.Size = new System.Drawing.Size(120, 20);
			this.numericUpDownDynamicRange.TabIndex = 6;
			this.numericUpDownDynamicRange.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
			this.numericUpDownDynamicRange.ValueChanged += new System.EventHandler(this.numericUpDownDynamicRange_ValueChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(294, 12);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(94, 13);
			this.label3.TabIndex = 7;
			this.label3.Text = "Dynamic range dB";
			// 
			// numericUpDown1stHarmonic_dB
			// 
			this.numericUpDown1stHarmonic_dB.Location = new System.Drawing.Point(13, 105);
			this.numericUpDown1stHarmonic_dB.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numericUpDown1stHarmonic_dB.Minimum = new decimal(new int[] {
            90,
            0,
            0,
            -2147483648});
			this.numericUpDown1stHarmonic_dB.Name = "numericUpDown1stHarmonic_dB";
			this.numericUpDown1stHarmonic_dB.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown1stHarmonic_dB.TabIndex = 8;
			this.numericUpDown1stHarmonic_dB.ValueChanged += new System.EventHandler(this.numericUpDown1stHarmonic_dB_ValueChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(15, 86);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(85, 13);
			this.label4.TabIndex = 9;
			this.label4.Text = "1st Harmonic dB";
			// 
			// numericUpDown2ndHarmonic_dB
			// 
			this.numericUpDown2ndHarmonic_dB.Location = new System.Drawing.Point(154, 104);
			this.numericUpDown2ndHarmonic_dB.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numericUpDown2ndHarmonic_dB.Minimum = new decimal(new int[] {
            90,
            0,
            0,
            -2147483648});
			this.numericUpDown2ndHarmonic_dB.Name = "numericUpDown2ndHarmonic_dB";
			this.numericUpDown2ndHarmonic_dB.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown2ndHarmonic_dB.TabIndex = 10;
			this.numericUpDown2ndHarmonic_dB.Value = new decimal(new int[] {
            6,
            0,
            0,
            -2147483648});
			this.numericUpDown2ndHarmonic_dB.ValueChanged += new System.EventHandler(this.numericUpDown2ndHarmonic_dB_ValueChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(154, 85);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(89, 13);
			this.label5.TabIndex = 11;
			this.label5.Text = "2nd Harmonic dB";
			// 
			// numericUpDown3rdHarmonic_dB
			// 
			this.numericUpDown3rdHarmonic_dB.Location = new System.Drawing.Point(294, 105);
			this.numericUpDown3rdHarmonic_dB.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numericUpDown3rdHarmonic_dB.Minimum = new decimal(new int[] {
            90,
            0,
            0,
            -2147483648});
			this.numericUpDown3rdHarmonic_dB.Name = "numericUpDown3rdHarmonic_dB";
			this.numericUpDown3rdHarmonic_dB.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown3rdHarmonic_dB.TabIndex = 12;
			this.numericUpDown3rdHarmonic_dB.Value = new decimal(new int[] {
            12,
            0,
            0,
            -2147483648});
			this.numericUpDown3rdHarmonic_dB.ValueChanged += new System.EventHandler(this.numericUpDown3rdHarmonic_dB_ValueChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(294, 84);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(86, 13);
			this.label6.TabIndex = 13;
			this.label6.Text = "3rd Harmonic dB";
			// 
			// numericUpDown4thHarmonic_dB
			// 
			this.numericUpDown4thHarmonic_dB.Location = new System.Drawing.Point(13, 179);
			this.numericUpDown4thHarmonic_dB.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numericUpDown4thHarmonic_dB.Minimum = new decimal(new int[] {
            90,
            0,
            0,
            -2147483648});
			this.numericUpDown4thHarmonic_dB.Name = "numericUpDown4thHarmonic_dB";
			this.numericUpDown4thHarmonic_dB.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown4thHarmonic_dB.TabIndex = 14;
			this.numericUpDown4thHarmonic_dB.Value = new decimal(new int[] {
            18,
            0,
            0,
            -2147483648});
			this.numericUpDown4thHarmonic_dB.ValueChanged += new System.EventHandler(this.numericUpDown4thHarmonic_dB_ValueChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(13, 160);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(86, 13);
			this.label7.TabIndex = 15;
			this.label7.Text = "4th Harmonic dB";
			// 
			// numericUpDown5thHarmonic_dB
			// 
			this.numericUpDown5thHarmonic_dB.Location = new System.Drawing.Point(154, 178);
			this.numericUpDown5thHarmonic_dB.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numericUpDown5thHarmonic_dB.Minimum = new decimal(new int[] {
            90,
            0,
            0,
            -2147483648});
			this.numericUpDown5thHarmonic_dB.Name = "numericUpDown5thHarmonic_dB";
			this.numericUpDown5thHarmonic_dB.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown5thHarmonic_dB.TabIndex = 16;
			this.numericUpDown5thHarmonic_dB.Value = new decimal(new int[] {
            24,
            0,
            0,
            -2147483648});
			this.numericUpDown5thHarmonic_dB.ValueChanged += new System.EventHandler(this.numericUpDown5thHarmonic_dB_ValueChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(157, 159);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(86, 13);
			this.label8.TabIndex = 17;
			this.label8.Text = "5th Harmonic dB";
			// 
			// numericUpDown6thHarmonic_dB
			// 
			this.numericUpDown6thHarmonic_dB.Location = new System.Drawing.Point(294, 178);
			this.numericUpDown6thHarmonic_dB.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.numericUpDown6thHarmonic_dB.Minimum = new decimal(new int[] {
            90,
            0,
            0,
            -2147483648});
			this.numericUpDown6thHarmonic_dB.Name = "numericUpDown6thHarmonic_dB";
			this.numericUpDown6thHarmonic_dB.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown6thHarmonic_dB.TabIndex = 18;
			this.numericUpDown6thHarmonic_dB.Value = new decimal(new int[] {
            30,
            0,
            0,
            -2147483648});
			this.numericUpDown6thHarmonic_dB.ValueChanged += new System.EventHandler(this.numericUpDown6thHarmonic_dB_ValueChanged);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(294, 159);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(86, 13);
			this.label9.TabIndex = 19;
			this.label9.Text = "6th Harmonic dB";
			// 
			// btnRestoreDefaults
			// 
			this.btnRestoreDefaults.Location = new System.Drawing.Point(13, 243);
			this.btnRestoreDefaults.Name = "btnRestoreDefaults";
			this.btnRestoreDefaults.Size = new System.Drawing.Size(120, 23);
			this.btnRestoreDefaults.TabIndex = 20;
			this.btnRestoreDefaults.Text = "Restore defaults";
			this.btnRestoreDefaults.UseVisualStyleBackColor = true;
			this.btnRestoreDefaults.Click += new System.EventHandler(this.btnRestoreDefaults_Click);
			// 
			// btnLoadConfiguration
			// 
			this.btnLoadConfiguration.Location = new System.Drawing.Point(154, 242);
			this.btnLoadConfiguration.Name = "btnLoadConfiguration";
			this.btnLoadConfiguration.Size = new System.Drawing.Size(120, 23);
			this.btnLoadConfiguration.TabIndex = 21;
			this.btnLoadConfiguration.Text = "Reload configuration";
			this.btnLoadConfiguration.UseVisualStyleBackColor = true;
			this.btnLoadConfiguration.Click += new System.EventHandler(this.btnLoadConfiguration_Click);
			// 
			// btnSaveConfiguration
			// 
			this.btnSaveConfiguration.Location = new System.Drawing.Point(294, 242);
			this.btnSaveConfiguration.Name = "btnSaveConfiguration";
			this.btnSaveConfiguration.Size = new System.Drawing.Size(120, 23);
			this.btnSaveConfiguration.TabIndex = 22;
			this.btnSaveConfiguration.Text = "Save configuration";
			this.btnSaveConfiguration.UseVisualStyleBackColor = true;
			this.btnSaveConfiguration.Click += new System.EventHandler(this.btnSaveConfiguration_Click);
			// 
			// FormEnvelope
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(429, 346);
			this.ControlBox = false;
			this.Controls.Add(this.btnSaveConfiguration);
			this.Controls.Add(this.btnLoadConfiguration);
			this.Controls.Add(this.btnRestoreDefaults);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.numericUpDown6thHarmonic_dB);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.numericUpDown5thHarmonic_dB);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.numericUpDown4thHarmonic_dB);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.numericUpDown3rdHarmonic_dB);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.numericUpDown2ndHarmonic_dB);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.numericUpDown1stHarmonic_dB);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.numericUpDownDynamicRange);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.numericUpDownDecay);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.numericUpDownAttack);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormEnvelope";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Envelope...";
			this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAttack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDecay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDynamicRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1stHarmonic_dB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2ndHarmonic_dB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3rdHarmonic_dB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown4thHarmonic_dB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown5thHarmonic_dB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown6thHarmonic_dB)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}


		private Button btnCancel;
		private Button btnOk;
		private NumericUpDown numericUpDownAttack;
		private Label label1;
		private NumericUpDown numericUpDownDecay;
		private Label label2;
		private NumericUpDown numericUpDownDynamicRange;
		private Label label3;
		private NumericUpDown numericUpDown1stHarmonic_dB;
		private Label label4;
		private NumericUpDown numericUpDown2ndHarmonic_dB;
		private Label label5;
		private NumericUpDown numericUpDown3rdHarmonic_dB;
		private Label label6;
		private NumericUpDown numericUpDown4thHarmonic_dB;
		private Label label7;
		private NumericUpDown numericUpDown5thHarmonic_dB;
		private Label label8;
		private NumericUpDown numericUpDown6thHarmonic_dB;
		private Label label9;
		private Button btnRestoreDefaults;
		private Button btnLoadConfiguration;
		private Button btnSaveConfiguration;

		/// <summary>
		/// Nothing shown assigns components, so the null check in Dispose skips it.
		/// </summary>
		private System.ComponentModel.Container components = null;
	}
}
