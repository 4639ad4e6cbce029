namespace ObdaNor
{
    partial class FullPreviewForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.AEcheckBox = new System.Windows.Forms.CheckBox();
            this.QuickScancheckBox = new System.Windows.Forms.CheckBox();
            this.AreacheckBox = new System.Windows.Forms.CheckBox();
            this.btn_fullpreview = new System.Windows.Forms.Button();
            this.btn_Save = new System.Windows.Forms.Button();
            this.btn_OpenShutter = new System.Windows.Forms.Button();
            this.btn_CloseShutter = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.Scantimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Black;
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(640, 480);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // AEcheckBox
            // 
            this.AEcheckBox.AutoSize = true;
            this.AEcheckBox.Location = new System.Drawing.Point(668, 12);
            this.AEcheckBox.Name = "AEcheckBox";
            this.AEcheckBox.Size = new System.Drawing.Size(40, 17);
            this.AEcheckBox.TabIndex = 1;
            this.AEcheckBox.Text = "AE";
            this.AEcheckBox.UseVisualStyleBackColor = true;
            // 
            // QuickScancheckBox
            // 
            this.QuickScancheckBox.AutoSize = true;
            this.QuickScancheckBox.Location = new System.Drawing.Point(668, 35);
            this.QuickScancheckBox.Name = "QuickScancheckBox";
            this.QuickScancheckBox.Size = new System.Drawing.Size(79, 17);
            this.QuickScancheckBox.TabIndex = 2;
            this.QuickScancheckBox.Text = "Quick scan";
            this.QuickScancheckBox.UseVisualStyleBackColor = true;
            // 
            // AreacheckBox
            // 
            this.AreacheckBox.AutoSize = true;
            this.AreacheckBox.Location = new System.Drawing.Point(668, 58);
            this.AreacheckBox.Name = "AreacheckBox";
            this.AreacheckBox.Size = new System.Drawing.Size(48, 17);
            this.AreacheckBox.TabIndex = 3;
            this.AreacheckBox.Text = "Area";
            this.AreacheckBox.UseVisualStyleBackColor = true;
            // 
            // btn_fullpreview
            // 
            this.btn_fullpreview.Location = new System.Drawing.Point(668, 90);
            this.btn_fullpreview.Name = "btn_fullpreview";
            this.btn_fullpreview.Size = new System.Drawing.Size(100, 23);
            this.btn_fullpreview.TabIndex = 4;
            this.btn_fullpreview.Text = "Scan";
            this.btn_fullpreview.UseVisualStyleBackColor = true;
            // 
            // btn_Save
            // 
            this.btn_Save.Location = new System.Drawing.Point(668, 119);
            this.btn_Save.Name = "btn_Save";
            this.btn_Save.Size = new System.Drawing.Size(100, 23);
            this.btn_Save.TabIndex = 5;
            this.btn_Save.Text = "Save";
            this.btn_Save.UseVisualStyleBackColor = true;
            // 
            // btn_OpenShutter
            // 
            this.btn_OpenShutter.Location = new System.Drawing.Point(668, 158);
            this.btn_OpenShutter.Name = "btn_OpenShutter";
            this.btn_OpenShutter.Size = new System.Drawing.Size(100, 23);
            this.btn_OpenShutter.TabIndex = 6;
            this.btn_OpenShutter.Text = "Open shutter";
            this.btn_OpenShutter.UseVisualStyleBackColor = true;
            // 
            // btn_CloseShutter
            // 
            this.btn_CloseShutter.Location = new System.Drawing.Point(668, 187);
            this.btn_CloseShutter.Name = "btn_CloseShutter";
            this.btn_CloseShutter.Size = new System.Drawing.Size(100, 23);
            this.btn_CloseShutter.TabIndex = 7;
            this.btn_CloseShutter.Text = "Close shutter";
            this.btn_CloseShutter.UseVisualStyleBackColor = true;
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(668, 469);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(100, 23);
            this.btn_OK.TabIndex = 8;
            this.btn_OK.Text = "OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            // 
            // Scantimer
            // 
            this.Scantimer.Interval = 100;
            // 
            // FullPreviewForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(780, 504);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_CloseShutter);
            this.Controls.Add(this.btn_OpenShutter);
            this.Controls.Add(this.btn_Save);
            this.Controls.Add(this.btn_fullpreview);
            this.Controls.Add(this.AreacheckBox);
            this.Controls.Add(this.QuickScancheckBox);
            this.Controls.Add(this.AEcheckBox);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FullPreviewForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Full preview";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.PictureBox pictureBox1;
        public System.Windows.Forms.CheckBox AEcheckBox;
        public System.Windows.Forms.CheckBox QuickScancheckBox;
        public System.Windows.Forms.CheckBox AreacheckBox;
        public System.Windows.Forms.Button btn_fullpreview;
        public System.Windows.Forms.Button btn_Save;
        public System.Windows.Forms.Button btn_OpenShutter;
        public System.Windows.Forms.Button btn_CloseShutter;
        public System.Windows.Forms.Button btn_OK;
        public System.Windows.Forms.Timer Scantimer;
    }
}
