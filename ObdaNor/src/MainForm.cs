/*
 * Part of the main tray form that drives a USB HID camera device for calibration and pointer
 * tracking. At startup it picks localized strings, sets the pointer mode from the OS version and
 * opens the device through StartHID, which starts the reader thread once a detection succeeds.
 * Auto calibration runs as a one-shot timer: it captures two frames over HID, analyses them in
 * ImageCalibration, then restores tracking through StartHID. The debug region reads and writes the
 * device flash, which holds threshold, exposure and four corner points. Device loss, or a resume
 * from sleep with a device present, restarts the whole application.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging; 
using System.Globalization;
using System.Resources;
using System.Management;
using System.Threading;
using System.Timers;
using Microsoft.Win32;
namespace ObdaNor
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region  image calibration

        /// <summary>
        /// Requests a 640x360 grayscale frame from the device one block at a time and paints it
        /// into _noPointBmp. Each block is one 64-byte command report followed by 80 input reports
        /// of 60 one-byte pixels, which gives 4800 = 80x60 pixels. LastPenX and LastPenY are class
        /// fields used as loop counters, so after the method they hold the last block's origin.
        /// Blocks in the top row or the rightmost column are still read to drain their reports but
        /// are not drawn, so those areas of _noPointBmp keep their earlier content.
        /// </summary>
        private void LoadFullShrunkImage2()
        {
            // temp counts matching reports for the current block, PackagePerLine_Block is the
            // column inside the block and LineInBlock the row; all three are reset before each
            // block request.
            int temp = 0, PackagePerLine_Block = 0, LineInBlock = 0;
            int NumberOfBytesRead;
            const byte emitonCmd = 0x04;
            UInt32 NumberOfBytesWritten;
            Byte[] outBuffer = new Byte[64];
            Byte[] inBuffer = new Byte[64];

            // One zeroed OVERLAPPED structure is passed by ref to every ReadFile in this method.
            Win32Api.OVERLAPPED vOverlapped;
            vOverlapped = new Win32Api.OVERLAPPED();
            vOverlapped.Offset = 0;
            vOverlapped.OffsetHigh = 0;

            for (LastPenY = 0; LastPenY < 360; LastPenY += 60)	// load the image block by block (80x60 pixels per block)
            {
                // Six block rows (Y 0..300) by eight block columns (X 0..560) give 48 requests in
                // all.
                for (LastPenX = 0; LastPenX < 640; LastPenX += 80)
                {
                    outBuffer[0] = emitonCmd; //命令碼
                    outBuffer[1] = 7;
                    outBuffer[2] = 255;
                    outBuffer[3] = 3;  //3:光  第幾次量測
                    outBuffer[4] = 2;  //interleave mode 2:神光 第幾張圖形
                    // Byte 5 takes one value for the first three block rows (Y 0, 60, 120) and
                    // another for the last three.
                    if (LastPenY >= 0 && LastPenY <= 120) { outBuffer[5] = 18; }
                    else { outBuffer[5] = 22; }
                    outBuffer[6] = 0;
                    // Subtraction binds tighter than the shift, so the origin minus 4 is divided
                    // by 4: X 80 gives 76>>2 = 19, and X 0 gives -1, which the mask turns into
                    // 255. Byte 8 does the same for Y, keeps 7 bits and sets the top bit, so Y 60
                    // gives 14|0x80 = 142.
                    outBuffer[7] = Convert.ToByte((LastPenX - 4 >> 2) & 0xFF);  //第幾個從左邊起算的圖樣  圖形指標
                    outBuffer[8] = Convert.ToByte(((LastPenY - 4 >> 2) & 0x7F) | 0x80);    //第幾個從上面起算的圖樣  圖形指標
                    for (int i = 9; i < 64; i++) outBuffer[i] = 0; // the other data is unusable

                    Win32Api.WriteFile(OpenHIDHandle, outBuffer, 64, out NumberOfBytesWritten, IntPtr.Zero);
                    // The counters are reset after the request, so each block starts filling from
                    // its own top-left corner.
                    PackagePerLine_Block = 0;
                    LineInBlock = 0;
                    temp = 0;

                    // read RGB from the parameters of a captured image
                    while (temp < 20 * 4)
                    {
                        // The loop ends after 80 reports whose first byte is the command code;
                        // reports with another first byte are read, left uncounted and dropped.
                        if (Win32Api.ReadFile(OpenHIDHandle, inBuffer, 64, out NumberOfBytesRead, ref vOverlapped)) // read a package
                        {
                            // Top-row and rightmost-column blocks advance the pixel counters
                            // exactly as drawn blocks do, so the report count stays the same, but
                            // nothing reaches the bitmap.
                            if (LastPenX == 560 || LastPenY == 0)
                            {
                                if (inBuffer[0] == emitonCmd)
                                {
                                    temp++;
                                    // 80 pixels make one block row, so after 80 reports of 60
                                    // pixels LineInBlock reaches 60, the block height.
                                    for (int pixel = 1; pixel <= 60; pixel++)
                                    {

                                        PackagePerLine_Block++;
                                        if (PackagePerLine_Block == 80)
                                        {
                                            PackagePerLine_Block = 0;
                                            LineInBlock++;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (inBuffer[0] == emitonCmd)
                                {
                                    temp++;
                                    for (int pixel = 1; pixel <= 60; pixel++)   // read rgb 
                                    {
                                        
                                        // Byte 0 is the command byte, so pixels are bytes 1..60;
                                        // each becomes an opaque gray with equal R, G and B.
                                        System.Drawing.Color color = System.Drawing.Color.FromArgb(255, inBuffer[pixel], inBuffer[pixel], inBuffer[pixel]);
                                        // Drawn pixels reach x = 480+79 = 559 and y = 300+59 =
                                        // 359, so _noPointBmp must be at least 560x360, or
                                        // SetPixel throws ArgumentOutOfRangeException.
                                        _noPointBmp.SetPixel(PackagePerLine_Block + LastPenX, LineInBlock + LastPenY, color);

                                        PackagePerLine_Block++;
                                        if (PackagePerLine_Block == 80) { PackagePerLine_Block = 0; LineInBlock++; }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A failed read is treated as a lost device. The reader thread is
                            // stopped, and unless a "USB Info." window already exists, the user is
                            // told and the program restarts itself. Otherwise the capture ends here.
                            if (Read_Write_Thread.IsAlive) { Read_Write_Thread.Abort(); }
                            // The title lookup keeps prompts from stacking: while the "USB Info."
                            // box is open, a second failing read returns without another message.
                            // The prompt also needs b_IsDeviceOn to be true.
                            IntPtr windowsHWND = FindWindow(null, "USB Info.");
                            if (windowsHWND == IntPtr.Zero && (b_IsDeviceOn == true))
                            {
                                Cursor.Show();
                                DialogResult result = MessageBox.Show(USBErrorStr, "USB Info.", MessageBoxButtons.OK);
                                if (result == DialogResult.OK)
                                {
                                    notifyIcon1.Visible = false;
                                    Program.Run.Close();

                                    // Restart launches a new instance; Kill then ends this process
                                    // at once, so no later code here or in the caller runs.
                                    Application.Restart();
                                    System.Diagnostics.Process _currProcess = System.Diagnostics.Process.GetCurrentProcess();
                                    _currProcess.Kill();
                                }
                            } 
                            // Reached when no prompt was shown: the partly filled bitmap stays as
                            // it is, and the caller goes on with it.
                            return;
                        }
                    }
                }
                    

            }
        }

        //實作圖像校正
        private void ImageCalibration()
        {
            // Compares the frames captured with and without the targets to locate the calibration
            // points; exactly five found centers count as success.
            const uint WM_CALIRECOVER = 0x8017;
            IntPtr lightPenIIIHandle = Win32Api.FindWindow(null, "LightPenIII");

            // The scaled sources and their RGB data are kept in fields rather than locals, so
            // later steps in this class can use them.
            _noPointSource = picSizeChanged(_noPointBmp, 4);
            _noPointRGBData = getRGBData(_noPointSource);
            _PointSource = picSizeChanged(_PointBmp, 4);
            _PointRGBData = getRGBData(_PointSource);
            if (_PointBmp != null && _noPointBmp != null)
            {
                // result is a blank bitmap the size of the unscaled _noPointBmp; resultRGBData and
                // copyResultRGBData both receive the value getRGBData returns for it.
                result = new Bitmap(_noPointBmp.Width, _noPointBmp.Height);

                resultRGBData = copyResultRGBData = getRGBData(result);
                // Integer division: a source 2560 wide gives 4, and any width below 640 gives 0.
                sizeProportion = _noPointSource.Width / 640;
                maxAnalysisValue = findValue(_noPointSource, _PointSource);
                // When analysisImage_v3 returns false, nothing else happens here: no message is
                // shown, the calibration form stays open and no recover message is sent.
                if (analysisImage_v3(_noPointSource, _PointSource))
                {
                    findCenterPoint_v2();

                    // Any center count other than five, more or fewer, takes the failure path.
                    if (centerPoint.Count == 5)
                    {
                        checkfrontceiling();
                        writePointToList();
                    }
                    else
                    {
                        // A module calibration gets a fixed English message and both flags are
                        // cleared. Otherwise the user is asked, and OK sets RedoCaliflag, which
                        // AutoCalibrationTimer_Tick uses to start Calibration_Click again.
                        if (ModuleCalibration == true)
                        {
                            Cursor.Show();
                            DialogResult dialogResult = MessageBox.Show("Device calibration is fail.", "Info.", MessageBoxButtons.OK);
                            ModuleCalibration = false;
                            RedoCaliflag = false;
                            Cursor.Hide();
                            Win32Api.SendMessage(lightPenIIIHandle, WM_CALIRECOVER, IntPtr.Zero, IntPtr.Zero);
                        }
                        else
                        {
                            Cursor.Show();
                            DialogResult dialogResult = MessageBox.Show(failStr, "Info.", MessageBoxButtons.OKCancel);
                            if (dialogResult == DialogResult.OK)
                            {
                                Cursor.Hide();
                                RedoCaliflag = true;
                            }
                            else { RedoCaliflag = false; Cursor.Hide(); Win32Api.SendMessage(lightPenIIIHandle, WM_CALIRECOVER, IntPtr.Zero, IntPtr.Zero); }
                        }
                    }
                    // Runs on both the success and the failure paths, closing the calibration form
                    // and sending the recover message to the "LightPenIII" window.
                    ImageCalibrationForm.Close();
                    ImageCalibrationForm.Dispose();
                    Win32Api.SendMessage(lightPenIIIHandle, WM_CALIRECOVER, IntPtr.Zero, IntPtr.Zero);
                }
            }
        }

        #endregion

        private void AutoCalibrationTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so a start produces one tick; the message boxes shown further down
            // pump messages and could otherwise let the tick run again.
            AutoCalibrationTimer.Enabled = false;
            AutoCalibrationTimer.Stop();

            // Centers left from an earlier run are cleared, so the five-center check in
            // ImageCalibration counts only this run's points.
            centerPoint.Clear();
            // The exposure value is saved before preview mode and IR are switched on.
            tempPreviewExposureValue = numeric_exposure.Value;
            b_IsPreviewOn = true;
            IRopen();

            //************** LED open and auto calibration *************//
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);
            // The device is reopened in mode 2 before each capture. LoadFullShrunkImage runs while
            // the five target controls are still on the calibration form; they are then removed,
            // and LoadFullShrunkImage2 fills _noPointBmp without them.
            LoadFullShrunkImage();
            ImageCalibrationForm.Controls.Remove(target);
            ImageCalibrationForm.Controls.Remove(target2);
            ImageCalibrationForm.Controls.Remove(target3);
            ImageCalibrationForm.Controls.Remove(target4);
            ImageCalibrationForm.Controls.Remove(target5);
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);

            LoadFullShrunkImage2();
            // IR is switched off only after both captures, before the frames are analysed.
            IRClose();

            ImageCalibration();
            //*************************************************//

            Cursor.Show();
            
            // Once ImageCalibration returns, the tray menu, tracking state and cursor control are
            // restored, and StartHID reopens the device for normal reading.
            notifyIcon1.ContextMenuStrip.Enabled = true;
            UpdateTrackingUtilization();
            cursorControl = true;
            IntoCalibration = false;
            StartHID();

            // State and centers are reset. If the user chose OK on the failure prompt, another
            // calibration starts at once.
            calibrationState = 0;
            centerPoint.Clear();
            backSource();
            if (RedoCaliflag)
            {
                Calibration_Click(null, null);
            }
        }
        #region windows information check
        private void ObdaNor_Load(object sender, EventArgs e)
        {
            // Whether a "Dual Pen White Board" window exists at load time sets MouseorPoint; this
            // method does not check it again.
            IntPtr whiteBoardHandle = FindWindow(null, "Dual Pen White Board");
            this.Hide();
            HotKey.RegKey(this.Handle, 111, HotKey.KeyModifiers.Ctrl, HotKey.Keys.Q); // Assign the hot key as Ctrl+Q

            // Only the primary screen's size is recorded.
            screenWidth = Screen.PrimaryScreen.Bounds.Width;
            screenHeight = Screen.PrimaryScreen.Bounds.Height;

            // SystemEvents events are static, so these handlers keep the form referenced until
            // they are removed.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

            // detectForm must exist before adjustCulture runs, because that method writes its
            // Label_Warning text.
            detectForm = new DetectInterfereForm();

            adjustCulture();
            // These menus stay disabled until StartHID finds a device and DetectDot succeeds.
            Menu_Calibration.Enabled = Menu_Preview.Enabled = Menu_ImageCalibration.Enabled = Menu_DeviceSetting.Enabled = false;

            if (whiteBoardHandle != IntPtr.Zero) { MouseorPoint = true; }
            else { MouseorPoint = false; }
            
            mouseModeToolStripMenuItem.Checked = true;
            touchDeviceToolStripMenuItem.Checked = false;
            // getOSLegacy's result is compared as a string: "XP" and "Vista" disable touch-device
            // mode, "8" forces touch mode and disables mouse mode, and any other value keeps the
            // mouse-mode default.
            if (OSver.getOSLegacy().ToString() == "XP" || OSver.getOSLegacy().ToString() == "Vista")
            {
                touchDeviceToolStripMenuItem.Enabled = false;
            }

            if (OSver.getOSLegacy().ToString() == "8")
            {
                mouseModeToolStripMenuItem.Enabled = false;
                mouseModeToolStripMenuItem.Checked = false;
                touchDeviceToolStripMenuItem.Checked = true;
                TouchDeviceFlag = true;
            }

            // StartHID runs last, so strings and menu states are set before detection can enable
            // menus or show detectForm.
            StartHID();
        }

        private void poolingTimer_Tick(object sender, EventArgs e)
        {
            // While the device is on, watches for a top-level window of class "screenClass". The
            // first tick that finds it focuses it and sends Ctrl+A once. PPTActive then blocks
            // repeats until a tick finds no such window or sees the device off, which re-arms it.
            IntPtr PPThWnd = Win32Api.FindWindow("screenClass", null);
            if (PPThWnd != IntPtr.Zero && (b_IsDeviceOn == true))
            {
                if (PPTActive != true)
                {
                    Win32Api.SetFocus((int)PPThWnd);
                    SendKeys.SendWait("^a");
                    PPTActive = true;
                }

            }
            else
            {
                PPTActive = false;
            }
        }

        /// <summary>
        /// Builds the resource base name "ObdaNor.Res.LangStr.&lt;code&gt;" from the first two
        /// letters of the culture name: "zh-CN" keeps its full name, "zh-HK" maps to zh-TW, "fr-CA"
        /// to fr and an unlisted "fi-FI" to en. A culture name shorter than two characters makes
        /// Substring throw.
        /// </summary>
        private void adjustCulture()
        {
            // Every switch branch overwrites this first value.
            string LanguageDLLFilename = "ObdaNor.Res.LangStr." + CultureInfo.CurrentCulture.Name;

            string LanguageCode = CultureInfo.CurrentCulture.Name.Substring(0, 2);
            switch (LanguageCode)
            {
                case "zh":
                    if (CultureInfo.CurrentCulture.Name == "zh-CN")
                    { LanguageDLLFilename = "ObdaNor.Res.LangStr." + CultureInfo.CurrentCulture.Name; }
                    else { LanguageDLLFilename = "ObdaNor.Res.LangStr.zh-TW"; }
                    break;
                case "en":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.en";
                    break;
                case "ja":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.ja";
                    break;
                case "fr":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.fr";
                    break;
                case "de":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.de";
                    break;
                case "es":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.es";
                    break;
                case "it":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.it";
                    break;
                case "ar":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.ar";
                    break;
                case "ko":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.ko";
                    break;
                case "pt":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.pt";
                    break;
                case "ru":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.ru";
                    break;
                case "th":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.th";
                    break;
                case "nl":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.nl";
                    break;
                case "sv":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.sv";
                    break;
                case "pl":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.pl";
                    break;
                case "uk":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.uk";
                    break;
                case "vi":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.vi";
                    break;
                case "tr":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.tr";
                    break;
                case "no":
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.no";
                    break;
                default:
                    LanguageDLLFilename = "ObdaNor.Res.LangStr.en";
                    break;
            }

            // The culture field is used here only by the fallback lookup of Msg_terminate.
            culture = CultureInfo.CurrentCulture;
            ResourceManager ResourceMgr = new ResourceManager(LanguageDLLFilename, typeof(MainForm).Assembly);
            // A missing resource file throws MissingManifestResourceException on the first
            // GetString, and a missing key returns null, so ToString throws; either way the catch
            // repeats the work with English. Keys read from Msg_terminate on have no ToString, so
            // a missing one leaves null text instead of falling back.
            try
            {
                detectForm.Label_Warning.Text = ResourceMgr.GetString("Msg_check_environment").ToString();
                Menu_Calibration.Text = ResourceMgr.GetString("Menu_Calibration").ToString();
                Menu_ImageCalibration.Text = ResourceMgr.GetString("Menu_AutoCalibration").ToString();
                AutoStr = ResourceMgr.GetString("Menu_AutoCalibrationInfo").ToString();
                resStr = ResourceMgr.GetString("Menu_ReCalibration").ToString();
                failStr = ResourceMgr.GetString("Menu_AutoCalibrationFail").ToString();
                USBErrorStr = ResourceMgr.GetString("Msg_Error").ToString();
                Menu_Preview.Text = ResourceMgr.GetString("Menu_Preview").ToString();
                Menu_About.Text = ResourceMgr.GetString("Menu_About").ToString();
                Menu_Exit.Text = ResourceMgr.GetString("Menu_Exit").ToString();

                Msg_terminate = ResourceMgr.GetString("Msg_terminate");
                Msg_Calibration = ResourceMgr.GetString("Msg_Calibration");
                Msg_CalibrationFinish = ResourceMgr.GetString("Msg_CalibrationFinish");
                Msg_CalibrationFinishTitle = ResourceMgr.GetString("Update_Setting_Message");
                Menu_DeviceSetting.Text = ResourceMgr.GetString("Msg_Setting");
                mouseModeToolStripMenuItem.Text = ResourceMgr.GetString("Msg_Mouse");
                touchDeviceToolStripMenuItem.Text = ResourceMgr.GetString("Msg_Touch");
                deviceCalibrationToolStripMenuItem.Text = ResourceMgr.GetString("Menu_DeviceCalibration");
            }
            catch
            {
                // The fallback has no try of its own, so an exception here propagates to
                // ObdaNor_Load. Values set before the failure are overwritten with the English
                // ones.
                ResourceMgr = new ResourceManager("ObdaNor.Res.LangStr.en", typeof(MainForm).Assembly);

                detectForm.Label_Warning.Text = ResourceMgr.GetString("Msg_check_environment").ToString();
                Menu_Calibration.Text = ResourceMgr.GetString("Menu_Calibration").ToString();
                Menu_ImageCalibration.Text = ResourceMgr.GetString("Menu_AutoCalibration").ToString();
                AutoStr = ResourceMgr.GetString("Menu_AutoCalibrationInfo").ToString();
                resStr = ResourceMgr.GetString("Menu_ReCalibration").ToString();
                failStr = ResourceMgr.GetString("Menu_AutoCalibrationFail").ToString();
                USBErrorStr = ResourceMgr.GetString("Msg_Error").ToString();
                Menu_Preview.Text = ResourceMgr.GetString("Menu_Preview").ToString();
                Menu_About.Text = ResourceMgr.GetString("Menu_About").ToString();
                Menu_Exit.Text = ResourceMgr.GetString("Menu_Exit").ToString();

                // Only this lookup passes a culture; the other GetString calls use the current UI
                // culture by default.
                Msg_terminate = ResourceMgr.GetString("Msg_terminate", culture);
                Msg_Calibration = ResourceMgr.GetString("Msg_Calibration");
                Msg_CalibrationFinish = ResourceMgr.GetString("Msg_CalibrationFinish");
                Msg_CalibrationFinishTitle = ResourceMgr.GetString("Update_Setting_Message");
                Menu_DeviceSetting.Text = ResourceMgr.GetString("Msg_Setting");
                mouseModeToolStripMenuItem.Text = ResourceMgr.GetString("Msg_Mouse");
                touchDeviceToolStripMenuItem.Text = ResourceMgr.GetString("Msg_Touch");
                deviceCalibrationToolStripMenuItem.Text = ResourceMgr.GetString("Menu_DeviceCalibration");

            }

        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Both handled reasons break without doing anything, and e.Cancel is not set, so the
            // session end goes ahead.
            switch (e.Reason)
            {
                case SessionEndReasons.SystemShutdown:


                    break;
                case SessionEndReasons.Logoff:

                    break;
            }
        }

        //between sleep mode and resume mode is good to see this EventHandler. 
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Suspend://省電
                    break;
                case PowerModes.Resume://記憶體重啟
                    // On resume the device list is rebuilt. VendorID 0, an empty type and access 0
                    // are the same listing arguments StartHID uses.
                    VID_List.Items.Clear();
                    VID_List.Text = string.Empty;
                    Win32Api.HIDD_ATTRIBUTES tempCompareDevice;
                    tempCompareDevice = new Win32Api.HIDD_ATTRIBUTES();
                    tempCompareDevice.VendorID = 0;
                    ListForHidDevice(tempCompareDevice, string.Empty, 0, OPEN_EXISTING, false, false, 0);
                    if (VID_List.Items.Count > 0)
                    {
                        VID_List.SelectedIndex = 0;
                        // The old icon is disposed before it is replaced, to release its handle.
                        // "Connect.ico" is an embedded resource found relative to this type's
                        // namespace.
                        if (notifyIcon1.Icon != null)
                        {
                            notifyIcon1.Icon.Dispose();
                        }

                        notifyIcon1.Icon = new Icon(this.GetType(), "Connect.ico");
                        // A device found after resume restarts the whole application; if none is
                        // found, nothing else happens.
                        btn_reload_Click(null, null);
                    }
                    break;
                case PowerModes.StatusChange://進入電源模式
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region debug hex
        private void readFlash()
        {
            // Runs only when VID_List already has entries. The first device is opened in mode 1,
            // unlike the mode 2 used by the other methods here.
            if (VID_List.Items.Count > 0)
            {
                VID_List.SelectedIndex = 0;
                ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 1);
                UInt32 NumberofBytesWritten = 0;
                Byte[] outBuffer = new Byte[64];
                Byte[] inBuffer = new Byte[64];
                int NumberOfBytesRead = 0;

                Win32Api.OVERLAPPED vOverlapped;
                vOverlapped = new Win32Api.OVERLAPPED();
                vOverlapped.Offset = 0;
                vOverlapped.OffsetHigh = 0;

                // The config report splits the threshold into a low byte and bits 8-9, so 600
                // (0x258) gives 0x58 and 2, and bits above 9 are lost. Exposure is forced to 26 in
                // the control before it is sent.
                outBuffer[0] = 4; //emiton
                outBuffer[1] = 128; //詢問報告旗標
                outBuffer[2] = Convert.ToByte(decimal.ToInt32(numeric_threshold.Value) & 0xFF);
                outBuffer[3] = Convert.ToByte((decimal.ToInt32(numeric_threshold.Value) & 0x300) >> 8);
                outBuffer[4] = Convert.ToByte(2);
                numeric_exposure.Value = 26;
                outBuffer[5] = Convert.ToByte(decimal.ToInt32(numeric_exposure.Value) & 0xFF);
                Win32Api.WriteFile(OpenHIDHandle, outBuffer, 64, out NumberofBytesWritten, IntPtr.Zero);

                System.Threading.Thread.Sleep(300);

                // Flash read request with the address from numericUpDownFlashAddr, low byte then
                // high byte: 300 gives 0x2C, 0x01.
                outBuffer[0] = 2;//回傳Feature
                outBuffer[1] = 1;//判別韌體flash(0x01)
                outBuffer[2] = Convert.ToByte(decimal.ToInt32(numericUpDownFlashAddr.Value) & 0xFF);
                outBuffer[3] = Convert.ToByte(decimal.ToInt32(numericUpDownFlashAddr.Value) >> 8 & 0xFF);

                Win32Api.WriteFile(OpenHIDHandle, outBuffer, 64, out NumberofBytesWritten, IntPtr.Zero);
                // Loops until a report whose first byte is 2 arrives; any other report is
                // discarded.
                while (inBuffer[0] != 2)
                {
                    Win32Api.ReadFile(OpenHIDHandle, inBuffer, 64, out NumberOfBytesRead, ref vOverlapped);
                    label_FlashData.Text = "";
                }

                //threshold value
                try
                {
                    // Values are little-endian pairs: bytes 3-4 of 0x58, 0x02 give 600. A value
                    // outside a control's Minimum..Maximum makes Value throw
                    // ArgumentOutOfRangeException, and the catch applies 512 and 23. On success,
                    // exposure still ends at 26.
                    numeric_threshold.Value = inBuffer[3] + inBuffer[4] * 256;
                    numeric_exposure.Value = inBuffer[5] + inBuffer[6] * 256;
                    numeric_exposure.Value = 26;
                }
                catch
                {
                    numeric_threshold.Value = 512;
                    numeric_exposure.Value = 23;
                }

                //show flash data on UI
                for (int i = 0; i < 20; i += 2)
                {
                    // Ten 16-bit values from bytes 3..22 are appended, each followed by three
                    // spaces.
                    label_FlashData.Text += (inBuffer[i + 3] + inBuffer[i + 4] * 256).ToString() + "   ";
                }

                System.Threading.Thread.Sleep(300);

                // Second request at the fixed address 32.
                outBuffer[0] = 2; // Feature
                outBuffer[1] = 1; // flash
                outBuffer[2] = Convert.ToByte(32 & 0xFF);
                outBuffer[3] = Convert.ToByte(0 >> 8 & 0xFF);

                Win32Api.WriteFile(OpenHIDHandle, outBuffer, 64, out NumberofBytesWritten, IntPtr.Zero);

                // Clearing byte 0 keeps the wait loop from exiting on the previous reply, which
                // also started with 2.
                inBuffer[0] = 0;
                while (inBuffer[0] != 2)
                {
                    Win32Api.ReadFile(OpenHIDHandle, inBuffer, 64, out NumberOfBytesRead, ref vOverlapped);
                }

                // Four points decoded as X, Y little-endian pairs from bytes 1..16.
                SourcePointX[0] = inBuffer[1] + inBuffer[2] * 256;
                srcY[0] = inBuffer[3] + inBuffer[4] * 256;
                SourcePointX[1] = inBuffer[5] + inBuffer[6] * 256;
                srcY[1] = inBuffer[7] + inBuffer[8] * 256;
                SourcePointX[2] = inBuffer[9] + inBuffer[10] * 256;
                srcY[2] = inBuffer[11] + inBuffer[12] * 256;
                SourcePointX[3] = inBuffer[13] + inBuffer[14] * 256;
                srcY[3] = inBuffer[15] + inBuffer[16] * 256;

                // The smaller X of points 1 and 2 goes to ChangeCorrectionK.
                if (SourcePointX[2] <= SourcePointX[1])
                {
                    ChangeCorrectionK((int)SourcePointX[2]);
                }
                else
                {
                    ChangeCorrectionK((int)SourcePointX[1]);
                }

                // WidthTemp is the distance from point 2 to point 3, HeightTemp from 2 to 0 and
                // UpWidthTemp from 0 to 1; WHRation is width over height.
                double WidthTemp = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[3], 2) + Math.Pow(srcY[2] - srcY[3], 2));
                double HeightTemp = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[0], 2) + Math.Pow(srcY[2] - srcY[0], 2));
                double UpWidthTemp = Math.Sqrt(Math.Pow(SourcePointX[0] - SourcePointX[1], 2) + Math.Pow(srcY[0] - srcY[1], 2));
                WHRation = (float)(WidthTemp / HeightTemp);
                // True when the ratio is 2.3 or more, or from 1.4 up to 2.0. For example, 1.5 and
                // 3.0 go on to the area check, while 1.2 and 2.1 keep their measured value.
                if (WHRation >= 2.3 && WHRation >= 2.0 || (WHRation >= 1.4 && WHRation < 2.0))
                {
                    // Trapezoid area, (top + bottom) * height / 2: widths 300 and 400 with height
                    // 200 give 70000. At or below AreaCheckMax the ratio becomes 1, above it 2.5.
                    double AreaCheck = (UpWidthTemp + WidthTemp) * HeightTemp / 2.0;
                    if (AreaCheck <= AreaCheckMax)
                    {
                        WHRation = 1;
                    }
                    else
                    {
                        WHRation = 2.5f;
                    }
                }

                Pt1_list.Text = "(" + SourcePointX[0] + "," + srcY[0] + ")";
                Pt2_list.Text = "(" + SourcePointX[1] + "," + srcY[1] + ")";
                Pt3_list.Text = "(" + SourcePointX[2] + "," + srcY[2] + ")";
                Pt4_list.Text = "(" + SourcePointX[3] + "," + srcY[3] + ")";
            }
        }

        private void btn_writeFlash_Click(object sender, EventArgs e)
        {
            // A listing pass first; the first device found is then opened in mode 2 for writing.
            ListForHidDevice(CompareDevice, string.Empty, 0, OPEN_EXISTING, false, false, 0);
            if (VID_List.Items.Count > 0)
            {
                VID_List.SelectedIndex = 0;
                ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);
                UInt32 NumberofBytesWritten = 0;
                Byte[] outBuffer = new Byte[64];
                Byte[] inBuffer = new Byte[64];
                int NumberOfBytesRead = 0;

                Win32Api.OVERLAPPED vOverlapped;
                vOverlapped = new Win32Api.OVERLAPPED();
                vOverlapped.Offset = 0;
                vOverlapped.OffsetHigh = 0;

                outBuffer[0] = 4; //emiton
                outBuffer[1] = 128; //詢問報告旗標
                outBuffer[2] = Convert.ToByte(decimal.ToInt32(numeric_threshold.Value) & 0xFF);
                outBuffer[3] = Convert.ToByte((decimal.ToInt32(numeric_threshold.Value) & 0x300) >> 8);
                outBuffer[4] = Convert.ToByte(2);
                outBuffer[5] = Convert.ToByte(decimal.ToInt32(numeric_exposure.Value) & 0xFF);
                Win32Api.WriteFile(OpenHIDHandle, outBuffer, 64, out NumberofBytesWritten, IntPtr.Zero);

                // Only bytes 0 and 1 change here; bytes 2..5 still hold the config values sent
                // just before.
                outBuffer[0] = 2;//回傳Feature
                outBuffer[1] = 2;//刷新寫入(0x02)
                Win32Api.WriteFile(OpenHIDHandle, outBuffer, 64, out NumberofBytesWritten, IntPtr.Zero);


                // Waits for a reply whose first byte is 2 before the data writes are sent.
                while (inBuffer[0] != 2)
                {
                    Win32Api.ReadFile(OpenHIDHandle, inBuffer, 64, out NumberOfBytesRead, ref vOverlapped);
                }



                // Block at the control's address: address low and high byte, then 4 and 0, then
                // threshold and exposure as 16-bit little-endian values.
                outBuffer[0] = 2;//回傳Feature
                outBuffer[1] = 0;//旗標(0x00)
                outBuffer[2] = Convert.ToByte(decimal.ToInt32(numericUpDownFlashAddr.Value) & 0xFF);
                outBuffer[3] = Convert.ToByte(decimal.ToInt32(numericUpDownFlashAddr.Value) >> 8 & 0xFF);
                outBuffer[4] = Convert.ToByte(4 & 0xFF);
                outBuffer[5] = Convert.ToByte(0 >> 8 & 0xFF);

                outBuffer[6] = Convert.ToByte(decimal.ToInt32(numeric_threshold.Value) & 0xFF);
                outBuffer[7] = Convert.ToByte(decimal.ToInt32(numeric_threshold.Value) >> 8 & 0xFF);
                outBuffer[8] = Convert.ToByte(decimal.ToInt32(numeric_exposure.Value) & 0xFF);
                outBuffer[9] = Convert.ToByte(decimal.ToInt32(numeric_exposure.Value) >> 8 & 0xFF);


                Win32Api.WriteFile(OpenHIDHandle, outBuffer, 64, out NumberofBytesWritten, IntPtr.Zero);
                // One report is read after each data write; its contents are not used.
                Win32Api.ReadFile(OpenHIDHandle, inBuffer, 64, out NumberOfBytesRead, ref vOverlapped);

                outBuffer[0] = 2;//回傳Feature
                outBuffer[1] = 0;//旗標(0x00)

                // Points are written at address 32 in the order X0, Y0 … X3, Y3, low byte first,
                // which is the order readFlash decodes them. Bits above 16 are lost.
                outBuffer[2] = Convert.ToByte(32 & 0xFF);
                outBuffer[3] = Convert.ToByte(0 >> 8 & 0xFF);

                outBuffer[4] = Convert.ToByte((int)SourcePointX[0] & 0xFF);
                outBuffer[5] = Convert.ToByte((int)SourcePointX[0] >> 8 & 0xFF);
                outBuffer[6] = Convert.ToByte((int)srcY[0] & 0xFF);
                outBuffer[7] = Convert.ToByte((int)srcY[0] >> 8 & 0xFF);
                outBuffer[8] = Convert.ToByte((int)SourcePointX[1] & 0xFF);
                outBuffer[9] = Convert.ToByte((int)SourcePointX[1] >> 8 & 0xFF);
                outBuffer[10] = Convert.ToByte((int)srcY[1] & 0xFF);
                outBuffer[11] = Convert.ToByte((int)srcY[1] >> 8 & 0xFF);
                outBuffer[12] = Convert.ToByte((int)SourcePointX[2] & 0xFF);
                outBuffer[13] = Convert.ToByte((int)SourcePointX[2] >> 8 & 0xFF);
                outBuffer[14] = Convert.ToByte((int)srcY[2] & 0xFF);
                outBuffer[15] = Convert.ToByte((int)srcY[2] >> 8 & 0xFF);
                outBuffer[16] = Convert.ToByte((int)SourcePointX[3] & 0xFF);
                outBuffer[17] = Convert.ToByte((int)SourcePointX[3] >> 8 & 0xFF);
                outBuffer[18] = Convert.ToByte((int)srcY[3] & 0xFF);
                outBuffer[19] = Convert.ToByte((int)srcY[3] >> 8 & 0xFF);



                Win32Api.WriteFile(OpenHIDHandle, outBuffer, 64, out NumberofBytesWritten, IntPtr.Zero);
                Win32Api.ReadFile(OpenHIDHandle, inBuffer, 64, out NumberOfBytesRead, ref vOverlapped);
            }
        }
        #endregion

        private void btn_reload_Click(object sender, EventArgs e)
        {
            // Also called from the resume handler. Restart starts a new instance, and Kill ends
            // this process at once.
            Program.Run.Close();
            Application.Restart();
            System.Diagnostics.Process _currProcess = System.Diagnostics.Process.GetCurrentProcess();
            _currProcess.Kill();
        }


        private void StartHID()
        {
            // Listing pass; VID_List, PID_List and SN_List are filled from it.
            ListForHidDevice(CompareDevice, string.Empty, 0, OPEN_EXISTING, false, false, 0);

            if (VID_List.Items.Count > 0)
            {
                // loadCalibrationData runs only on the first StartHID that finds a device;
                // readFlag keeps it from running again.
                if (readFlag != true)
                {
                    loadCalibrationData();
                }
                readFlag = true;
                b_HIDstart = true;
                VID_List.SelectedIndex = 0;
                ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2); // HID connection
                ModeSwitch(1); // Detection firmware 1 (2byte)
                ReconvertState(false);
                // Substring(2) drops a two-character prefix and the rest is parsed as hex:
                // "0x1A2B" gives 6699. Text shorter than two characters throws.
                CompareDevice.VendorID = Convert.ToUInt16(VID_List.Text.Substring(2), 16);
                CompareDevice.ProductID = Convert.ToUInt16(PID_List.Text.Substring(2), 16);
                CompareDevice.VersionNumber = Convert.ToUInt16(SN_List.Text.Substring(2), 16);

                // After a 500 ms pause the device is reopened and ModeSwitch(1) is sent again, now
                // with CompareDevice filled from the lists.
                Thread.Sleep(500);
                ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2); // HID connection
                ModeSwitch(1); // Detection firmware 1 (2byte)
                if (detectFlag != true)
                {
                    // If DetectDot fails, the preview opens and the method returns with detectFlag
                    // still false, so the next StartHID tries again; the calibrationState reset
                    // below is skipped.
                    if (!DetectDot())
                    {
                        PreviewWindow_Click(null, null);
                        return;
                    }
                    if (b_IsDeviceOn == false)
                    {
                        notifyIcon1.ContextMenuStrip.Enabled = true;
                        detectForm.Label_Warning.Height = detectForm.Height;
                        // The label is stretched to the form height, centered across and placed a
                        // third of the way down: form width 600 with label width 400 gives x =
                        // 100.
                        detectForm.Label_Warning.Location = new Point((detectForm.Width - detectForm.Label_Warning.Width) / 2, detectForm.Height / 3);

                        detectFlag = true;

                        if (detectForm.timer1.Enabled != true) { detectForm.Hide(); }
                        detectForm.timer1.Enabled = true;
                        detectForm.Show();
                        b_IsDeviceOn = true;
                    }
                    Menu_Calibration.Enabled = Menu_Preview.Enabled = Menu_ImageCalibration.Enabled = Menu_DeviceSetting.Enabled = true;
                    detectFlag = true;

                    // The reader thread is created only here, after a successful detection, and
                    // ShowData is assigned before it starts.
                    ShowData = new HIDProcDelegate(ShowHIDData);
                    Read_Write_Thread = new Thread(new ThreadStart(ReadDataThread));
                    Read_Write_Thread.Start();

                    System.Threading.Thread.Sleep(0);
                }

                //Setting calibration State to 0
                if (calibrationState >= 5) { calibrationState = 0; }
            }
        }

        private void doPointsModify()
        {
            // Uses the same geometry as readFlash, applied to the found centers, so centerPoint
            // needs at least four entries or indexing throws. In the ratio range, an area at or
            // below AreaCheckMax gives a ratio of 1 with AutoK2 = -2; a larger area gives 2.5 with
            // AutoK2 = -3. Outside the range, AutoK2 is -2 and the measured ratio stays.
            double temWidth = Math.Sqrt(Math.Pow(centerPoint[2].X - centerPoint[3].X, 2) + Math.Pow(centerPoint[2].Y - centerPoint[3].Y, 2));
            double temHeight = Math.Sqrt(Math.Pow(centerPoint[2].X - centerPoint[0].X, 2) + Math.Pow(centerPoint[2].Y - centerPoint[0].Y, 2));
            double temUpWidth = Math.Sqrt(Math.Pow(centerPoint[0].X - centerPoint[1].X, 2) + Math.Pow(centerPoint[0].Y - centerPoint[1].Y, 2));
            WHRation = (float)(temWidth / temHeight);
            double AreaCheck = (temUpWidth + temWidth) * temHeight / 2.0f;
            if (WHRation >= 2.3 && WHRation >= 2.0 || (WHRation >= 1.4 && WHRation < 2.0))
            {
                WHRation = 2.5f;
                if (AreaCheck <= AreaCheckMax)
                {
                    WHRation = 1;
                    AutoK2 = -2;
                }
                else
                {
                    WHRation = 2.5f;
                    AutoK2 = -3;
                }
            }
            else { AutoK2 = -2; }

        }
    }
}
