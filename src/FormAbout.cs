/*
 * Shows a fixed, always-on-top dialog of labels, an image from the form's resources and an OK
 * button whose DialogResult closes it. The constructor disposes the form if layout setup throws.
 */
namespace MIDISynth
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class FormAbout : Form
    {
        private Label label1;
        private Label label2;
        private Button btnOk;
        private Label label3;
        private PictureBox pictureBox1;
        private Label label4;
        private System.ComponentModel.Container components;

        /// <summary>
        /// If InitializeComponent throws, bSucceeded stays false and the finally block disposes the
        /// partly built form before the exception propagates.
        /// </summary>
        public FormAbout()
        {
            bool bSucceeded = false;

            try
            {
                InitializeComponent();
                bSucceeded = true;
            }
            finally
            {
                if (!bSucceeded)
                    Dispose(true);
            }
        }

        void DisposeComponents()
        {
            if (components != null)
                components.Dispose();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager =
                new System.ComponentModel.ComponentResourceManager(typeof(FormAbout));
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            btnOk = new System.Windows.Forms.Button();
            label3 = new System.Windows.Forms.Label();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            label4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(102, 31);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(125, 13);
            label1.TabIndex = 0;
            label1.Text = "MIDISynth - Version 1.78";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(102, 96);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(132, 13);
            label2.TabIndex = 1;
            label2.Text = "Demo only - Not for resale!";
            // 
            // btnOk
            // 
            btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOk.Location = new System.Drawing.Point(271, 113);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(75, 23);
            btnOk.TabIndex = 2;
            btnOk.Text = "Ok";
            btnOk.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(102, 74);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(127, 13);
            label3.TabIndex = 3;
            label3.Text = "https://synthvendor.example";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = (Image)componentResourceManager.GetObject("pictureBox1.Image");
            pictureBox1.Location = new Point(12, 5);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(46, 43);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 4;
            pictureBox1.TabStop = false;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(102, 53);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(173, 13);
            label4.TabIndex = 5;
            label4.Text = "Copyright (C) 2018 - Jane Doe ";
            // 
            // FormAbout
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(358, 146);
            ControlBox = false;
            Controls.Add(label4);
            Controls.Add(pictureBox1);
            Controls.Add(label3);
            Controls.Add(btnOk);
            Controls.Add(label2);
            Controls.Add(label1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormAbout";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "About...";
            TopMost = true;
            Load += new System.EventHandler(FormAbout_Load);
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        private void FormAbout_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A throw from DisposeComponents still reaches base.Dispose through finally; with
        /// disposing false, only the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
