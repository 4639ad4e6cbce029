namespace ObdaNor
{
    partial class PreviewForm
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
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Msg_Detect = new System.Windows.Forms.Label();
            this.richTextBox_Warrning = new System.Windows.Forms.RichTextBox();
            this.btn_Exit = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Black;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(640, 480);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // Msg_Detect
            // 
            this.Msg_Detect.AutoSize = true;
            this.Msg_Detect.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Msg_Detect.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
            this.Msg_Detect.ForeColor = System.Drawing.Color.Red;
            this.Msg_Detect.Location = new System.Drawing.Point(12, 500);
            this.Msg_Detect.Name = "Msg_Detect";
            this.Msg_Detect.Size = new System.Drawing.Size(330, 16);
            this.Msg_Detect.TabIndex = 1;
            this.Msg_Detect.Text = "Interference detected! Click here to detect again.";
            // 
            // richTextBox_Warrning
            // 
            this.richTextBox_Warrning.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox_Warrning.Location = new System.Drawing.Point(12, 522);
            this.richTextBox_Warrning.Name = "richTextBox_Warrning";
            this.richTextBox_Warrning.ReadOnly = true;
            this.richTextBox_Warrning.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTextBox_Warrning.Size = new System.Drawing.Size(640, 80);
            this.richTextBox_Warrning.TabIndex = 2;
            this.richTextBox_Warrning.TabStop = false;
            this.richTextBox_Warrning.Text = "A bright spot or other infrared interference is in the camera's view (see the picture above). " +
    "Remove or cover the light source, such as sunlight, a lamp or a reflective surface, " +
    "then click the red message to detect again. Exit closes the program.";
            // 
            // btn_Exit
            // 
            this.btn_Exit.Location = new System.Drawing.Point(577, 610);
            this.btn_Exit.Name = "btn_Exit";
            this.btn_Exit.Size = new System.Drawing.Size(75, 23);
            this.btn_Exit.TabIndex = 3;
            this.btn_Exit.Text = "Exit";
            this.btn_Exit.UseVisualStyleBackColor = true;
            // 
            // PreviewForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(664, 645);
            this.Controls.Add(this.btn_Exit);
            this.Controls.Add(this.richTextBox_Warrning);
            this.Controls.Add(this.Msg_Detect);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "PreviewForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Preview";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.PictureBox pictureBox1;
        public System.Windows.Forms.Label Msg_Detect;
        public System.Windows.Forms.RichTextBox richTextBox_Warrning;
        public System.Windows.Forms.Button btn_Exit;
    }
}
