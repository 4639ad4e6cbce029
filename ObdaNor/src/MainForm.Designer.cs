namespace ObdaNor
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Menu_Calibration = new System.Windows.Forms.ToolStripMenuItem();
            this.Menu_ImageCalibration = new System.Windows.Forms.ToolStripMenuItem();
            this.Menu_Preview = new System.Windows.Forms.ToolStripMenuItem();
            this.Menu_DeviceSetting = new System.Windows.Forms.ToolStripMenuItem();
            this.mouseModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.touchDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceCalibrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Menu_Tooling = new System.Windows.Forms.ToolStripMenuItem();
            this.Menu_About = new System.Windows.Forms.ToolStripMenuItem();
            this.Menu_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.AutoCalibrationTimer = new System.Windows.Forms.Timer(this.components);
            this.poolingTimer = new System.Windows.Forms.Timer(this.components);
            this.XP_RKey_timer = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.VID_List = new System.Windows.Forms.ComboBox();
            this.PID_List = new System.Windows.Forms.ComboBox();
            this.SN_List = new System.Windows.Forms.ComboBox();
            this.DeviceType_List = new System.Windows.Forms.ComboBox();
            this.numeric_threshold = new System.Windows.Forms.NumericUpDown();
            this.numeric_exposure = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownFlashAddr = new System.Windows.Forms.NumericUpDown();
            this.label_FlashData = new System.Windows.Forms.Label();
            this.Pt1_list = new System.Windows.Forms.Label();
            this.Pt2_list = new System.Windows.Forms.Label();
            this.Pt3_list = new System.Windows.Forms.Label();
            this.Pt4_list = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.StartUp = new System.Windows.Forms.CheckBox();
            this.RangecheckBox = new System.Windows.Forms.CheckBox();
            this.ori_CheckBox = new System.Windows.Forms.CheckBox();
            this.btn_writeFlash = new System.Windows.Forms.Button();
            this.btn_reload = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.btn_LightPenIII = new System.Windows.Forms.Button();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_threshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_exposure)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFlashAddr)).BeginInit();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = new System.Drawing.Icon(this.GetType(), "Connect.ico");
            this.notifyIcon1.Text = "ObdaNor";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Menu_Calibration,
            this.Menu_ImageCalibration,
            this.Menu_Preview,
            this.Menu_DeviceSetting,
            this.Menu_About,
            this.Menu_Exit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.MouseLeave += new System.EventHandler(this.contextMenuStrip1_MouseLeave);
            // 
            // Menu_Calibration
            // 
            this.Menu_Calibration.Name = "Menu_Calibration";
            this.Menu_Calibration.Text = "Calibration";
            this.Menu_Calibration.Click += new System.EventHandler(this.Calibration_Click);
            // 
            // Menu_ImageCalibration
            // 
            this.Menu_ImageCalibration.Name = "Menu_ImageCalibration";
            this.Menu_ImageCalibration.Text = "Auto Calibration";
            this.Menu_ImageCalibration.Click += new System.EventHandler(this.Menu_ImageCalibration_Click);
            // 
            // Menu_Preview
            // 
            this.Menu_Preview.Name = "Menu_Preview";
            this.Menu_Preview.Text = "Preview";
            this.Menu_Preview.Click += new System.EventHandler(this.PreviewWindow_Click);
            // 
            // Menu_DeviceSetting
            // 
            this.Menu_DeviceSetting.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mouseModeToolStripMenuItem,
            this.touchDeviceToolStripMenuItem,
            this.deviceCalibrationToolStripMenuItem,
            this.Menu_Tooling});
            this.Menu_DeviceSetting.Name = "Menu_DeviceSetting";
            this.Menu_DeviceSetting.Text = "Settings";
            // 
            // mouseModeToolStripMenuItem
            // 
            this.mouseModeToolStripMenuItem.Name = "mouseModeToolStripMenuItem";
            this.mouseModeToolStripMenuItem.Text = "Mouse Mode";
            this.mouseModeToolStripMenuItem.Click += new System.EventHandler(this.mouseModeToolStripMenuItem_Click);
            // 
            // touchDeviceToolStripMenuItem
            // 
            this.touchDeviceToolStripMenuItem.Name = "touchDeviceToolStripMenuItem";
            this.touchDeviceToolStripMenuItem.Text = "Touch Mode";
            this.touchDeviceToolStripMenuItem.Click += new System.EventHandler(this.touchDeviceToolStripMenuItem_Click);
            // 
            // deviceCalibrationToolStripMenuItem
            // 
            this.deviceCalibrationToolStripMenuItem.Name = "deviceCalibrationToolStripMenuItem";
            this.deviceCalibrationToolStripMenuItem.Text = "Device Calibration";
            this.deviceCalibrationToolStripMenuItem.Click += new System.EventHandler(this.deviceCalibrationToolStripMenuItem_Click);
            // 
            // Menu_Tooling
            // 
            this.Menu_Tooling.Name = "Menu_Tooling";
            this.Menu_Tooling.Text = "Tooling";
            this.Menu_Tooling.Click += new System.EventHandler(this.Menu_Tooling_Click);
            // 
            // Menu_About
            // 
            this.Menu_About.Name = "Menu_About";
            this.Menu_About.Text = "About";
            this.Menu_About.Click += new System.EventHandler(this.About_Click);
            // 
            // Menu_Exit
            // 
            this.Menu_Exit.Name = "Menu_Exit";
            this.Menu_Exit.Text = "Exit";
            this.Menu_Exit.Click += new System.EventHandler(this.Exit_Click);
            // 
            // AutoCalibrationTimer: a one-shot that gives the five targets a second on screen
            // before the first capture.
            // 
            this.AutoCalibrationTimer.Interval = 1000;
            this.AutoCalibrationTimer.Tick += new System.EventHandler(this.AutoCalibrationTimer_Tick);
            // 
            // poolingTimer
            // 
            this.poolingTimer.Enabled = true;
            this.poolingTimer.Interval = 1000;
            this.poolingTimer.Tick += new System.EventHandler(this.poolingTimer_Tick);
            // 
            // XP_RKey_timer: how long the pen must stay in place for a right-click.
            // 
            this.XP_RKey_timer.Interval = 1000;
            this.XP_RKey_timer.Tick += new System.EventHandler(this.XP_RKey_timer_Tick);
            // 
            // labels of the device and settings fields
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Text = "VID";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Text = "PID";
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 69);
            this.label3.Text = "Version";
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 96);
            this.label4.Text = "Device";
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(330, 15);
            this.label5.Text = "Threshold";
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(330, 42);
            this.label6.Text = "Exposure";
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(330, 69);
            this.label7.Text = "Flash address";
            // 
            // VID_List, PID_List, SN_List, DeviceType_List
            // 
            this.VID_List.Location = new System.Drawing.Point(80, 12);
            this.VID_List.Name = "VID_List";
            this.VID_List.Size = new System.Drawing.Size(120, 21);
            this.PID_List.Location = new System.Drawing.Point(80, 39);
            this.PID_List.Name = "PID_List";
            this.PID_List.Size = new System.Drawing.Size(120, 21);
            this.SN_List.Location = new System.Drawing.Point(80, 66);
            this.SN_List.Name = "SN_List";
            this.SN_List.Size = new System.Drawing.Size(120, 21);
            this.DeviceType_List.Location = new System.Drawing.Point(80, 93);
            this.DeviceType_List.Name = "DeviceType_List";
            this.DeviceType_List.Size = new System.Drawing.Size(230, 21);
            // 
            // numeric_threshold: ten bits go to the device.
            // 
            this.numeric_threshold.Location = new System.Drawing.Point(430, 12);
            this.numeric_threshold.Maximum = new decimal(new int[] { 1023, 0, 0, 0 });
            this.numeric_threshold.Name = "numeric_threshold";
            this.numeric_threshold.Size = new System.Drawing.Size(80, 20);
            this.numeric_threshold.Value = new decimal(new int[] { 512, 0, 0, 0 });
            // 
            // numeric_exposure: one byte goes to the device.
            // 
            this.numeric_exposure.Location = new System.Drawing.Point(430, 39);
            this.numeric_exposure.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numeric_exposure.Name = "numeric_exposure";
            this.numeric_exposure.Size = new System.Drawing.Size(80, 20);
            this.numeric_exposure.Value = new decimal(new int[] { 23, 0, 0, 0 });
            // 
            // numericUpDownFlashAddr: a 16-bit address.
            // 
            this.numericUpDownFlashAddr.Location = new System.Drawing.Point(430, 66);
            this.numericUpDownFlashAddr.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numericUpDownFlashAddr.Name = "numericUpDownFlashAddr";
            this.numericUpDownFlashAddr.Size = new System.Drawing.Size(80, 20);
            // 
            // btn_writeFlash
            // 
            this.btn_writeFlash.Location = new System.Drawing.Point(520, 10);
            this.btn_writeFlash.Name = "btn_writeFlash";
            this.btn_writeFlash.Size = new System.Drawing.Size(100, 23);
            this.btn_writeFlash.Text = "Write flash";
            this.btn_writeFlash.Click += new System.EventHandler(this.btn_writeFlash_Click);
            // 
            // btn_reload
            // 
            this.btn_reload.Location = new System.Drawing.Point(520, 37);
            this.btn_reload.Name = "btn_reload";
            this.btn_reload.Size = new System.Drawing.Size(100, 23);
            this.btn_reload.Text = "Reload";
            this.btn_reload.Click += new System.EventHandler(this.btn_reload_Click);
            // 
            // label_FlashData
            // 
            this.label_FlashData.AutoSize = true;
            this.label_FlashData.Location = new System.Drawing.Point(330, 96);
            this.label_FlashData.Name = "label_FlashData";
            // 
            // Pt1_list .. Pt4_list: the calibrated corners
            // 
            this.Pt1_list.AutoSize = true;
            this.Pt1_list.Location = new System.Drawing.Point(12, 130);
            this.Pt1_list.Name = "Pt1_list";
            this.Pt2_list.AutoSize = true;
            this.Pt2_list.Location = new System.Drawing.Point(170, 130);
            this.Pt2_list.Name = "Pt2_list";
            this.Pt3_list.AutoSize = true;
            this.Pt3_list.Location = new System.Drawing.Point(12, 150);
            this.Pt3_list.Name = "Pt3_list";
            this.Pt4_list.AutoSize = true;
            this.Pt4_list.Location = new System.Drawing.Point(170, 150);
            this.Pt4_list.Name = "Pt4_list";
            // 
            // label19 .. label26: the corner offsets of device calibration
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(330, 130);
            this.label19.Name = "label19";
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(400, 130);
            this.label20.Name = "label20";
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(470, 130);
            this.label25.Name = "label25";
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(540, 130);
            this.label26.Name = "label26";
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(330, 150);
            this.label21.Name = "label21";
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(400, 150);
            this.label22.Name = "label22";
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(470, 150);
            this.label23.Name = "label23";
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(540, 150);
            this.label24.Name = "label24";
            // 
            // StartUp
            // 
            this.StartUp.AutoSize = true;
            this.StartUp.Location = new System.Drawing.Point(12, 178);
            this.StartUp.Name = "StartUp";
            this.StartUp.Text = "Start at log-on";
            this.StartUp.Click += new System.EventHandler(this.StartUp_Click);
            // 
            // RangecheckBox
            // 
            this.RangecheckBox.AutoSize = true;
            this.RangecheckBox.Location = new System.Drawing.Point(140, 178);
            this.RangecheckBox.Name = "RangecheckBox";
            this.RangecheckBox.Text = "Show range";
            this.RangecheckBox.CheckedChanged += new System.EventHandler(this.RangecheckBox_CheckedChanged);
            // 
            // ori_CheckBox
            // 
            this.ori_CheckBox.AutoSize = true;
            this.ori_CheckBox.Location = new System.Drawing.Point(260, 178);
            this.ori_CheckBox.Name = "ori_CheckBox";
            this.ori_CheckBox.Text = "Camera points";
            // 
            // button1 (tooling), button2 (preview), button3 (device calibration), btn_LightPenIII
            // 
            this.button1.Location = new System.Drawing.Point(12, 205);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(140, 23);
            this.button1.Text = "Tooling";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button2.Location = new System.Drawing.Point(160, 205);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(140, 23);
            this.button2.Text = "Preview";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.button3.Location = new System.Drawing.Point(308, 205);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(140, 23);
            this.button3.Text = "Device calibration";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            this.btn_LightPenIII.Location = new System.Drawing.Point(456, 205);
            this.btn_LightPenIII.Name = "btn_LightPenIII";
            this.btn_LightPenIII.Size = new System.Drawing.Size(140, 23);
            this.btn_LightPenIII.Text = "LightPenIII";
            this.btn_LightPenIII.Click += new System.EventHandler(this.ExecuteLightPenIII_Click);
            // 
            // listBox2: the pen reports, newest first
            // 
            this.listBox2.Location = new System.Drawing.Point(12, 238);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(608, 225);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(632, 475);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.VID_List);
            this.Controls.Add(this.PID_List);
            this.Controls.Add(this.SN_List);
            this.Controls.Add(this.DeviceType_List);
            this.Controls.Add(this.numeric_threshold);
            this.Controls.Add(this.numeric_exposure);
            this.Controls.Add(this.numericUpDownFlashAddr);
            this.Controls.Add(this.btn_writeFlash);
            this.Controls.Add(this.btn_reload);
            this.Controls.Add(this.label_FlashData);
            this.Controls.Add(this.Pt1_list);
            this.Controls.Add(this.Pt2_list);
            this.Controls.Add(this.Pt3_list);
            this.Controls.Add(this.Pt4_list);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.label20);
            this.Controls.Add(this.label21);
            this.Controls.Add(this.label22);
            this.Controls.Add(this.label23);
            this.Controls.Add(this.label24);
            this.Controls.Add(this.label25);
            this.Controls.Add(this.label26);
            this.Controls.Add(this.StartUp);
            this.Controls.Add(this.RangecheckBox);
            this.Controls.Add(this.ori_CheckBox);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.btn_LightPenIII);
            this.Controls.Add(this.listBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "ObdaNor";
            this.Load += new System.EventHandler(this.ObdaNor_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numeric_threshold)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_exposure)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFlashAddr)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem Menu_Calibration;
        private System.Windows.Forms.ToolStripMenuItem Menu_ImageCalibration;
        private System.Windows.Forms.ToolStripMenuItem Menu_Preview;
        private System.Windows.Forms.ToolStripMenuItem Menu_DeviceSetting;
        private System.Windows.Forms.ToolStripMenuItem mouseModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem touchDeviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deviceCalibrationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Menu_Tooling;
        private System.Windows.Forms.ToolStripMenuItem Menu_About;
        private System.Windows.Forms.ToolStripMenuItem Menu_Exit;
        private System.Windows.Forms.Timer AutoCalibrationTimer;
        private System.Windows.Forms.Timer poolingTimer;
        private System.Windows.Forms.Timer XP_RKey_timer;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox VID_List;
        private System.Windows.Forms.ComboBox PID_List;
        private System.Windows.Forms.ComboBox SN_List;
        private System.Windows.Forms.ComboBox DeviceType_List;
        private System.Windows.Forms.NumericUpDown numeric_threshold;
        private System.Windows.Forms.NumericUpDown numeric_exposure;
        private System.Windows.Forms.NumericUpDown numericUpDownFlashAddr;
        private System.Windows.Forms.Label label_FlashData;
        private System.Windows.Forms.Label Pt1_list;
        private System.Windows.Forms.Label Pt2_list;
        private System.Windows.Forms.Label Pt3_list;
        private System.Windows.Forms.Label Pt4_list;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.ListBox listBox2;
        private System.Windows.Forms.CheckBox StartUp;
        private System.Windows.Forms.CheckBox RangecheckBox;
        private System.Windows.Forms.CheckBox ori_CheckBox;
        private System.Windows.Forms.Button btn_writeFlash;
        private System.Windows.Forms.Button btn_reload;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button btn_LightPenIII;
    }
}
