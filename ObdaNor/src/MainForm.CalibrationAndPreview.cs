/*
 * Handles a pen-input device's calibration, a live preview of its low-resolution sensor image, and
 * the tray-menu actions around them. In the manual calibration path, Calibration_Click builds a
 * full-screen form with a target picture and sets calibrationState to 1. After that,
 * calibrationstate stores each pen sample and advances the state, and doCalibration moves the
 * target and records the matching screen point. At state 5, doCalibration hands both four-point
 * sets to warper. loadCalibrationData and writePointToList fill the same SourcePointX/srcY arrays
 * from stored data or from detected centre points instead. During preview, a timer repeatedly
 * switches the device into image mode and redraws an 80 × 60 grey image from HID reports.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Drawing.Imaging;
using Microsoft.Win32;
using System.Management;

namespace ObdaNor
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Background read loop that never exits on its own. Each pass issues an overlapped
        /// ReadFile into one shared buffer, waits up to a second for it to complete, and then hands
        /// the buffer to ShowData on the UI thread. It expects OpenHIDHandle and OpenCapabilities
        /// to be set before it starts.
        /// </summary>
        void ReadDataThread()
        {
            int HidReadSuccessTimeout, dwRealySize;
            Win32Api.OVERLAPPED HIDOverlapped = new Win32Api.OVERLAPPED();
            // Manual-reset event (second argument true) that starts unsignalled, so it stays
            // signalled after a completed read until ResetEvent clears it.
            IntPtr readEvent = Win32Api.CreateEvent(IntPtr.Zero, true, false, string.Empty);
            HIDOverlapped.EventHandle = readEvent;
            HIDOverlapped.Offset = 0;
            HIDOverlapped.OffsetHigh = 0;

            // Sized to the device's input report length and reused on every pass, so a report is
            // only valid until the next ReadFile.
            byte[] dataBuffer = new byte[OpenCapabilities.InputReportByteLength];

            while (true)
            {
                Win32Api.ReadFile(OpenHIDHandle, dataBuffer, OpenCapabilities.InputReportByteLength, out dwRealySize, ref HIDOverlapped);
                // A return of 0 means the event was signalled within 1000 ms. On a timeout nothing
                // is delivered, and the loop resets the event and issues another read.
                HidReadSuccessTimeout = Win32Api.WaitForSingleObject(readEvent, 1000);

                if (HidReadSuccessTimeout == 0 && ShowData != null)
                {
                    try
                    {
                        // Invoke is synchronous, so the ShowData handler has finished with
                        // dataBuffer before the next ReadFile can refill it. Any exception it
                        // throws, for example once the form is gone, is swallowed and the loop
                        // continues.
                        this.Invoke(ShowData, dataBuffer);
                    }
                    catch (Exception)
                    {

                    }
                }
                // Without this reset, the manual-reset event would remain signalled and the next
                // wait would return at once, before the new read has finished.
                Win32Api.ResetEvent(readEvent);
            }
        }


        /// <summary>
        /// The checkbox's new state picks the action. The existence check and the registered value
        /// both use Application.ExecutablePath.
        /// </summary>
        private void StartUp_Click(object sender, EventArgs e)
        {
            string path = Application.ExecutablePath;
            Boolean IsExist = File.Exists(path);
            if (IsExist == false)
            {
                MessageBox.Show("Could Not found ObdaNor!");
                return;
            }

            RegistryKey R_local = Registry.CurrentUser;
            // Opened writable under the current user's Run key, so the program starts at that
            // user's logon. The value name is "ObdaNor".
            RegistryKey R_run = R_local.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);

            if (StartUp.Checked == true)// create start up registry
            {
                // An existing value is left untouched; the user only gets a message, so a stale
                // path is not overwritten.
                if (R_run.GetValue("ObdaNor") == null)
                {
                    R_run.SetValue("ObdaNor", Application.ExecutablePath, RegistryValueKind.ExpandString);
                    StartUp.Checked = true;
                }
                else
                {
                    MessageBox.Show("The entry already exists");
                }
            }
            else// delete start up registry
            {
                // Guarded because RegistryKey.DeleteValue(string) throws when the value is absent.
                if (R_run.GetValue("ObdaNor") != null)
                {
                    R_run.DeleteValue("ObdaNor");
                }
                StartUp.Checked = false;
            }
            R_run.Close();
        }
        #region Preview
        private void ExecuteLightPenIII_Click(object sender, EventArgs e)
        {
            
                // Looks in the current working directory, not in the executable's folder. The
                // process is then started from that same directory using the bare file name.
                string path = Directory.GetCurrentDirectory();
                path += "\\LightPenIII.exe";
                Boolean IsExist = File.Exists(path);
                if (IsExist == true)
                {
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.WorkingDirectory = System.IO.Directory.GetCurrentDirectory();
                    startInfo.FileName = "LightPenIII.exe";
                    System.Diagnostics.Process.Start(startInfo);
                }
                else
                {
                    MessageBox.Show("Could Not found LightPenIII ");
                }
        }
    

            
        #endregion

        #region Calibration
        /// <summary>
        /// 開啟校正介面
        /// </summary>

        private void Calibration_Click(object sender, EventArgs e)
        {
            IntPtr hwnd = Win32Api.FindWindow(null, "LightPenIII");
            // WM_HideToolBar is sent on entry. WM_ReStart is sent on Escape and on a finish outside
            // module calibration. If no window has this title, hwnd is zero and the message has no
            // target.
            Win32Api.SendMessage(hwnd, WM_HideToolBar, IntPtr.Zero, IntPtr.Zero);
                #region 校正介面設定
                // The cursor stays hidden for the whole calibration. It is shown again only on
                // Escape or when a calibration outside module mode finishes.
                Cursor.Hide();

                // A fresh form and target are created on every entry. CalibrationForm is a field
                // shared with doCalibration and CalibrationForm_KeyDown.
                CalibrationForm = new Form();
                target = new PictureBox();

                tween1 = new TweenLibrary();
                screenWidth = Screen.PrimaryScreen.Bounds.Width;
                screenHeight = Screen.PrimaryScreen.Bounds.Height;

                CalibrationForm.WindowState = FormWindowState.Maximized;
                CalibrationForm.FormBorderStyle = FormBorderStyle.None;

                Assembly myAssembly = Assembly.GetExecutingAssembly();
                Stream myStream = myAssembly.GetManifestResourceStream("ObdaNor.Res.target.png");
                Bitmap imgBitmap = new Bitmap(myStream);

                target.Height = imgBitmap.Size.Height;
                target.Width = imgBitmap.Size.Width;
                target.Image = imgBitmap;
                // Centres the target on the point calibrationMargin of the way in from the
                // top-left corner. For example, with a width of 1920, a margin of 0.1 and a
                // 64-pixel target, the left edge is 192 − 32 = 160.
                target.Location = new Point((int)(screenWidth * calibrationMargin) - target.Width / 2,
                (int)(screenHeight * calibrationMargin) - target.Height / 2);

                DisplayText = new Label();
                DisplayText.AutoSize = true;
                DisplayText.Font = MainForm.ChangeFontSize(DisplayText.Font, DisplayText.Font.Size * 2.0F);
                if (ModuleCalibration)
                {
                    DisplayText.Text = "<Device Calibration>:Please use the Light Pen to touch the target marks on the screen.";
                }
                else
                {
                    DisplayText.Text = Msg_Calibration;
                }
                DisplayText.Width = DisplayText.Text.Length * DisplayText.Font.Height;
                // The label shares the target's left edge and is centred vertically on the screen.
                DisplayText.Location = new Point((int)(screenWidth * calibrationMargin) - target.Width / 2, (int)(screenHeight / 2 - DisplayText.Size.Height / 2));

                CalibrationForm.Controls.Add(DisplayText);
                CalibrationForm.Controls.Add(target);

                CalibrationForm.KeyDown += new KeyEventHandler(CalibrationForm_KeyDown);
                CalibrationForm.Show();

                // After Show, the form is moved to the origin and sized to the working area of the
                // screen it landed on.
                Rectangle desktopRect = new Rectangle();
                desktopRect = Screen.GetWorkingArea(CalibrationForm);

                CalibrationForm.Left = 0;
                CalibrationForm.Top = 0;
                CalibrationForm.Size = new Size(desktopRect.Width, desktopRect.Height);
                #endregion

                // State 1 makes doCalibration record the top-left destination. target_Click has no
                // case for state 1, so the target stays where it was just placed.
                IntoCalibration = true;
                cursorControl = false;
                calibrationState = 1;

                doCalibration();

           
        }

        /// <summary>
        /// Appends a fixed four-corner polygon to path1, which checkPointInArea then tests against.
        /// Until this runs, path1 has no figure, so every point tests outside.
        /// </summary>
        public void AddcheckPointArea()
        {
            pts1[0].X = 50; pts1[0].Y = 1300;
            pts1[1].X = 616; pts1[1].Y = 336;
            pts1[2].X = 1916; pts1[2].Y = 223;
            pts1[3].X = 2505; pts1[3].Y = 1398;
           
            path1.AddPolygon(pts1);
        }

        public bool checkPointInArea(double xpoint, double ypoint)
        {
            Point flag = new Point();
            // Both coordinates are truncated toward zero before the test, so 10.9 is tested as 10.
            flag.X = (int)xpoint; ;
            flag.Y = (int)ypoint;
            if (path1.IsVisible(flag))
            {
                return true;
            }
            else
            {
               
                return false;
            }
        }

        /// <summary>
        /// Returns false when p lies closer than keyValue / 2 to any stored centre point. With zero
        /// or one stored points it returns true without checking. For example, with keyValue 40, a
        /// stored point (100,100) and p at (110,110), the distance is about 14.1, which is less
        /// than 20, so the result is false.
        /// </summary>
        private bool check_CenterPoints_Diatance(Point p)
        {
            bool flag = true;
            if (centerPoint.Count > 1)
            {
                for (int i = 0; i < centerPoint.Count; i++)
                {
                    double distance = Math.Sqrt(Math.Pow((p.X - centerPoint[i].X), 2) + Math.Pow((p.Y - centerPoint[i].Y), 2));
                    if (distance < keyValue / 2)
                    {
                        flag = false;
                        break;
                    }
                }
            }
            return flag;
        }
        /// <summary>
        /// Calibration Process
        /// </summary>
        public void doCalibration()
        {
            // Returns at once if no calibration form exists, for example when called before
            // Calibration_Click.
            if (CalibrationForm == null)
                return;

            float xTarget = 0;
            float yTarget = 0;

            // States 1–4 stand for the top-left, top-right, bottom-left and bottom-right targets.
            // Each state moves the target there and stores that screen point at index state − 1,
            // so both point arrays share this corner order. For example, at width 1920 and margin
            // 0.1, state 2 gives x = 1920 − 192 = 1728.
            switch (calibrationState)
            {
                default:
                    return;

                case 1:
                    xTarget = (int)(screenWidth * calibrationMargin);
                    yTarget = (int)(screenHeight * calibrationMargin);
                    target_Click();
                    dstX[calibrationState - 1] = xTarget;
                    dstY[calibrationState - 1] = yTarget;
                    break;

                case 2:
                    xTarget = screenWidth - (screenWidth * calibrationMargin);
                    yTarget = (int)(screenHeight * calibrationMargin);
                    target_Click();
                    dstX[calibrationState - 1] = xTarget;
                    dstY[calibrationState - 1] = yTarget;
                    break;

                case 3:
                    xTarget = (int)(screenWidth * calibrationMargin);
                    yTarget = screenHeight - (int)(screenHeight * calibrationMargin);
                    target_Click();
                    dstX[calibrationState - 1] = xTarget;
                    dstY[calibrationState - 1] = yTarget;
                    break;

                case 4:
                    xTarget = screenWidth - (int)(screenWidth * calibrationMargin);
                    yTarget = screenHeight - (int)(screenHeight * calibrationMargin);
                    target_Click();
                    dstX[calibrationState - 1] = xTarget;
                    dstY[calibrationState - 1] = yTarget;
                    break;
                case 5:

                    // This test reduces to srcY[0] > srcY[2]: the top-left target was reported
                    // lower on the sensor than the bottom-left target.
                    if (srcY[0] > (srcY[0] + srcY[2]) / 2)
                    {
                        frontceilingflag = true;
                    }
                    else
                    {
                        frontceilingflag = false;
                    }

                    IntPtr hwnd = Win32Api.FindWindow(null, "LightPenIII");
                    if (ModuleCalibration == false)
                    {
                        Win32Api.SendMessage(hwnd, WM_ReStart, IntPtr.Zero, IntPtr.Zero);
                    }
                    // Chooses the correction constants from the smaller sensor x of point 2
                    // (bottom-left) and point 1 (top-right).
                    if (SourcePointX[2] <= SourcePointX[1])
                    {
                        ChangeCorrectionK((int)SourcePointX[2]);
                    }
                    else
                    {
                        ChangeCorrectionK((int)SourcePointX[1]);
                    }

                    // DistanceWidth is edge 2–3 (bottom), DistanceHeight is edge 0–2 (left) and
                    // DistanceHeightd is edge 0–1 (top), all in sensor coordinates.
                    double DistanceWidth = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[3], 2) + Math.Pow(srcY[2] - srcY[3], 2));
                    double DistanceHeight = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[0], 2) + Math.Pow(srcY[2] - srcY[0], 2));
                    double DistanceHeightd = Math.Sqrt(Math.Pow(SourcePointX[0] - SourcePointX[1], 2) + Math.Pow(srcY[0] - srcY[1], 2));

                    WHRation = (float)(DistanceWidth / DistanceHeight);

                    // Both conditions together mean WHRation ≥ 2.3. temp is a trapezoid area, (top
                    // + bottom) / 2 × left edge. A ratio in [2, 2.3) or below 1.4 matches neither
                    // branch and keeps its raw value; for example, 1.5 takes the second branch and
                    // becomes 1 or 2.5.
                    if (WHRation >= 2.3 & WHRation >= 2)
                    {
                        double temp = (DistanceHeightd + DistanceWidth) * DistanceHeight / 2;

                        if (temp <= AreaCheckMax)
                        {

                            WHRation = (float)(1);
                        }
                        else
                        {

                            WHRation = (float)(2.5);
                        }
                    }
                    else if (WHRation >= 1.4 & WHRation < 2)
                    {
                        double temp = (DistanceHeightd + DistanceWidth) * DistanceHeight / 2;

                        if (temp <= AreaCheckMax)
                        {

                            WHRation = (float)(1);
                        }
                        else
                        {

                            WHRation = (float)(2.5);
                        }
                    }

                    // Destinations are the screen target centres and sources are the pen samples,
                    // both in corner order 0–3. computeWarp must run after both are set.
                    warper.setDestination(dstX[0], dstY[0], dstX[1], dstY[1], dstX[2], dstY[2], dstX[3], dstY[3]);

                    warper.setSource(SourcePointX[0], srcY[0], SourcePointX[1], srcY[1], SourcePointX[2], srcY[2], SourcePointX[3], srcY[3]);

                    warper.computeWarp();

                    // In module calibration the cursor stays hidden and nothing is saved. Instead,
                    // the samples become the srcXdefault/srcYdefault defaults and the image
                    // calibration step is opened.
                    CalibrationForm.Close();
                    CalibrationForm.Dispose();
                    if (ModuleCalibration == false)
                    {
                        Cursor.Show();
                        saveCalibrationData();
                        UpdateToPreviewForm();
                    }
                    // The returned percentage is not used here.
                    UpdateTrackingUtilization();
                    cursorControl = true;
                    IntoCalibration = false;

                    StartHID();

                    if (ModuleCalibration)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            srcXdefault[i] = SourcePointX[i];
                            srcYdefault[i] = srcY[i];
                        }
                        Menu_ImageCalibration_Click(null, null);
                    }
                    break;
            }
        }
        /// <summary>
        /// Handles one pen sample from LastPenX/LastPenY. The sample is stored for the current
        /// corner, the state advances only if the sample is far enough from the previous corner,
        /// and then doCalibration handles the new state. A rejected sample stays stored but is
        /// overwritten by the next touch at that corner.
        /// </summary>
        private void calibrationstate()
        {
            switch (calibrationState)
            {
                default:
                    return;

                case 1:
                    SourcePointX[calibrationState - 1] = LastPenX;
                    srcY[calibrationState - 1] = LastPenY;
                    calibrationState = 2;
                    doCalibration();
                    break;

                case 2:
                    SourcePointX[calibrationState - 1] = LastPenX;
                    srcY[calibrationState - 1] = LastPenY;

                    // The top-right sample must differ in x from the top-left one by more than a
                    // third of the screen width. For example, at a width of 1920 the difference
                    // must exceed 640.
                    if (Math.Abs(SourcePointX[calibrationState - 2] - SourcePointX[calibrationState - 1]) <= (float)screenWidth / 3)
                    {
                        return;
                    }

                    calibrationState = 3;
                    doCalibration();
                    break;

                case 3:
                    SourcePointX[calibrationState - 1] = LastPenX;
                    srcY[calibrationState - 1] = LastPenY;

                    // The bottom-left sample must differ in y from the top-right one by more than
                    // half the screen height, so more than 540 at a height of 1080.
                    if (Math.Abs(srcY[calibrationState - 2] - srcY[calibrationState - 1]) <= (float)screenHeight / 2)
                    {
                        return;
                    }

                    calibrationState = 4;
                    doCalibration();
                    break;

                case 4:
                    SourcePointX[calibrationState - 1] = LastPenX;
                    srcY[calibrationState - 1] = LastPenY;

                    // The bottom-right sample must differ in x from the bottom-left one by more
                    // than a third of the screen width.
                    if (Math.Abs(SourcePointX[calibrationState - 2] - SourcePointX[calibrationState - 1]) <= (float)screenWidth / 3)
                    {
                        return;
                    }

                    calibrationState = 5;
                    doCalibration();
                    break;
            }
        }
        /// <summary>
        /// 載入校正資料
        /// </summary>
        public void loadCalibrationData()
        {
            // After readFlash, the values in SourcePointX/srcY become the warp source. The
            // destinations are recomputed from the margin without the int truncation used in
            // doCalibration.
            readFlash();

            AddcheckPointArea();
            UpdateToPreviewForm();

            warper.setDestination(screenWidth * calibrationMargin, screenHeight * calibrationMargin, screenWidth * (1 - calibrationMargin), screenHeight * calibrationMargin,
                                    screenWidth * calibrationMargin, screenHeight * (1 - calibrationMargin), screenWidth * (1 - calibrationMargin), screenHeight * (1 - calibrationMargin));

            warper.setSource(SourcePointX[0], srcY[0], SourcePointX[1], srcY[1], SourcePointX[2], srcY[2], SourcePointX[3], srcY[3]);

            if (srcY[0] > (srcY[0] + srcY[2]) / 2)
            {
                frontceilingflag = true;
            }
            else
            {
                frontceilingflag = false;
            }

            double DistanceWidth = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[3], 2) + Math.Pow(srcY[2] - srcY[3], 2));
            double DistanceHeight = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[0], 2) + Math.Pow(srcY[2] - srcY[0], 2));

            WHRation = (float)(DistanceWidth / DistanceHeight);

            // Unlike doCalibration, there is no area check here: a ratio ≥ 2.3 or in [1.4, 2)
            // becomes 2.5, and any other ratio stays as computed.
            if (WHRation >= 2.3 & WHRation >= 2)
            {
                WHRation = (float)(2.5);
            }
            else if (WHRation >= 1.4 & WHRation < 2)
            {
                WHRation = (float)(2.5);
            }

            warper.computeWarp();
            cursorControl = true;
            // Called for consistency with the other paths, but its percentage is discarded.
            UpdateTrackingUtilization();

        }
        /// <summary>
        /// 儲存校正資料
        /// </summary>
        public void saveCalibrationData()
        {
            // Shows a small modal notice with its label centred horizontally, for example (200 −
            // 120) / 2 = 40 for a 120-pixel label. The flash write below runs only after the
            // dialog closes, because ShowDialog blocks.
            DetectInterfereForm detectform = new DetectInterfereForm();
            detectform.Text = Msg_CalibrationFinishTitle;
            detectform.timer1.Interval = 1000;
            detectform.Width = 200;
            detectform.Label_Warning.Text = Msg_CalibrationFinish;
            detectform.Label_Warning.Location = new Point((detectform.Width - detectform.Label_Warning.Width) / 2, detectform.Height / 3);
            detectform.ShowDialog();
            btn_writeFlash_Click(null, null);
                
        }


        private float UpdateTrackingUtilization()
        {
            // Usable area of a 2593 × 1953 grid after removing the margin on every side. For
            // example, with a margin of 0.1: 0.8 × 2593 × 0.8 × 1953 ≈ 3,241,043.
            float totalArea = (1 - 2 * calibrationMargin) * 2593 * (1 - 2 * calibrationMargin) * 1953;
            // Quadrilateral area as half the absolute cross product of its diagonals, 1→2 and 3→0
            // in corner order.
            float area = 0.5F * Math.Abs((SourcePointX[1] - SourcePointX[2]) * (srcY[0] - srcY[3]) - (SourcePointX[0] - SourcePointX[3]) * (srcY[1] - srcY[2]));
            float areaPercentage = (area / totalArea) * 100;

            return areaPercentage;
        }


        #region Calibration
        private void CalibrationForm_KeyDown(Object sender, KeyEventArgs e)
        {
            // Escape abandons the calibration without saving. Setting the state to 0 makes any
            // later calibrationstate or doCalibration call fall through to its default return.
            if ((Keys)e.KeyCode == Keys.Escape)
            {
                IntPtr hwnd = Win32Api.FindWindow(null, "LightPenIII");
                Win32Api.SendMessage(hwnd, WM_ReStart, IntPtr.Zero, IntPtr.Zero);
                Cursor.Show();
                CalibrationForm.Close();
                CalibrationForm.Dispose();
                cursorControl = true;
                IntoCalibration = false;

                // Reading restarts only when switching back to mode 1 succeeds.
                if (ModeSwitch(1))
                {
                    StartHID();
                }
                calibrationState = 0;
                ModuleCalibration = false;
            }
        }

        /// <summary>
        /// Slides the target over 60 steps, with "easeoutexpo" easing, to the corner for the
        /// current state. The position subtracts half the target size so the image is centred on
        /// the point. State 1 has no case, so the target stays where Calibration_Click placed it.
        /// </summary>
        private void target_Click()
        {
            if (pointcount < 4)
            {
                switch (calibrationState)
                {
                    case 2:
                        tween1.startTweenEvent(target, (int)(screenWidth - ((screenWidth * calibrationMargin) + target.Width / 2)), (int)(screenHeight * calibrationMargin) - target.Height / 2, "easeoutexpo", 60);
                        break;

                    case 3:
                        tween1.startTweenEvent(target, (int)(screenWidth * calibrationMargin - target.Width / 2), (int)(screenHeight - ((screenHeight * calibrationMargin) + target.Height / 2)), "easeoutexpo", 60);
                        break;

                    case 4:
                        tween1.startTweenEvent(target, (int)(screenWidth - ((screenWidth * calibrationMargin) + target.Width / 2)), (int)(screenHeight - ((screenHeight * calibrationMargin) + target.Height / 2)), "easeoutexpo", 60);
                        break;
                }
                if (pointcountrow == 2)
                {
                    pointcountrow = 0;
                    pointcountcol = pointcountcol + 1;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the same instance when font is null or already the requested size. Otherwise it
        /// builds a new font that is always bold, whatever the original style, and the caller owns
        /// the new font.
        /// </summary>
        public static Font ChangeFontSize(Font font, float fontSize)
        {
            if (font!=null)
            {
                    float temp = font.Size;
                    if (temp != fontSize)
                    {
                        font = new Font(font.Name, fontSize, FontStyle.Bold, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
                    }
                
            }
            return font;
        }

        #endregion

        #region Preview
        private void PreviewWindow_Click(object sender, EventArgs e)
        {
            // Disables the tray menu and saves the exposure value, which previewDialog_FormClosed
            // restores, before forcing the exposure to 23 for preview.
            notifyIcon1.ContextMenuStrip.Enabled = false;
            tempPreviewExposureValue = numeric_exposure.Value;
            numeric_exposure.Value = 23;

            b_IsPreviewOn = true;
            ModeSwitch(2);
            previewDialog = new PreviewForm();
            // When detectFlag is set, the detect button and warning are hidden and the form is
            // shortened by five button heights.
            if (detectFlag)
            {
                previewDialog.Msg_Detect.Visible = false;
                previewDialog.richTextBox_Warrning.Visible = false;
                previewDialog.Height = previewDialog.Height - previewDialog.btn_Exit.Height * 5;
                previewDialog.btn_Exit.Dock = DockStyle.Bottom;
            }
            previewDialog.Msg_Detect.Click += new EventHandler(previewform_btn_OK_Click);
            previewDialog.FormClosed += new FormClosedEventHandler(previewDialog_FormClosed);
            previewDialog.btn_Exit.Click += new EventHandler(previewform_btn_Exit_Click);
            // Mode 3 must be active before the first LoadShrunkImage reads image reports.
            ModeSwitch(3);

            LoadShrunkImage();

            // Runs at the WinForms Timer default interval, 100 ms. Each tick reopens the device
            // and requests mode 3 again before reading a frame.
            imagetimer = new System.Windows.Forms.Timer();
            imagetimer.Tick += new EventHandler(imagetimer_Tick);
            imagetimer.Enabled = true;
            imagetimer.Start();

            previewDialog.Show();

        }

        /// <summary>
        /// Stops the timer before reopening the device so that no tick runs mid-switch. Closing the
        /// dialog also raises previewDialog_FormClosed, which reopens the device and sets mode 1 a
        /// second time before StartHID runs.
        /// </summary>
        private void previewform_btn_OK_Click(Object sender, EventArgs e)
        {
            b_IsPreviewOn = false;

            imagetimer.Enabled = false;
            imagetimer.Stop();
            System.Threading.Thread.Sleep(0);
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);
            ModeSwitch(1);
            previewDialog.Close();
            StartHID();
        }


        /// <summary>
        /// Performs the same computation as DistortionCorrection below, using identical parameters
        /// and arithmetic.
        /// </summary>
        public void TestDistortionCorrection(int Swidth, int Sheight, int offsetx, int offsety, float disX, float disY, int N, ref float PreoriX, ref float PreoriY) //N for 0.01
        {
            int width = Swidth;
            int height = Sheight;
            int xa, xd;

            float xc;
            float xb;
            xa = offsetx;

            float ya;
            float yd;
            float yb;
            float yc;
            ya = offsety;
            xb = (float)0.5 * width;
            yb = (float)0.5 * height;
            double radiusSquared;

            double baseScale = ((float)(1 - (N * 0.01)));
            double radialScale = ((float)(N * 0.01 / Math.Pow(xb, 2)));
            xc = xa + xb;
            yc = ya + yb;

            xd = (int)(disX - xc);
            yd = (int)(disY - yc);


            radiusSquared = Math.Pow(xd, 2) + Math.Pow(yd, 2);


            double scale = baseScale + radialScale * (radiusSquared);


            double oriX = (double)xc + xd * scale;
            double oriY = (double)yc + yd * scale;

            PreoriX = (float)oriX;
            PreoriY = (float)oriY;
             
        }


        /// <summary>
        /// Applies a radial scale around the centre (offsetx + Swidth / 2, offsety + Sheight / 2).
        /// The scale is (1 − N/100) + (N/100)·r² / (Swidth/2)², and r is normalised by half the
        /// width even for y. For example, with width 2560 and N = 10, a point 640 right of centre
        /// gets a scale of 0.9 + 0.1 × 0.25 = 0.925 and moves to +592. A point at 1280 keeps a
        /// scale of 1.0.
        /// </summary>
        public void DistortionCorrection(int Swidth, int Sheight, int offsetx, int offsety, float disX, float disY, int N, ref float PreoriX, ref float PreoriY) //N for 0.01
        {
            int width = Swidth;
            int height = Sheight;
            int xa, xd;

            float xc;
            float xb;
            xa = offsetx;

            float ya;
            float yd;
            float yb;
            float yc;
            ya = offsety;
            xb = (float)0.5 * width;
            yb = (float)0.5 * height;
            double radiusSquared;

            double baseScale = ((float)(1- (N*0.01)));
            double radialScale = ((float)(N *0.01 / Math.Pow(xb, 2)));

            xc = xa + xb;
            yc = ya + yb;

            // The offsets from the centre are truncated to whole pixels before scaling.
            xd = (int)(disX - xc);
            yd = (int)(disY - yc);


            radiusSquared = Math.Pow(xd, 2) + Math.Pow(yd, 2);


            double scale =baseScale + radialScale * (radiusSquared);


            double oriX = (double)xc + xd * scale;
            double oriY = (double)yc + yd * scale;

            PreoriX = (float)oriX;
            PreoriY = (float)oriY;
        }

        /// <summary>
        /// Reopens the device and asks for image mode on every tick. If that works, one frame is
        /// redrawn. If it fails, the read thread is aborted and the application restarts, after an
        /// OK prompt when the device was flagged as on.
        /// </summary>
        void imagetimer_Tick(object sender, EventArgs e)
        {
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);
            if (ModeSwitch(3))
            {
                LoadShrunkImage();

            }
            else
            {
                if (Read_Write_Thread.IsAlive)
                    Read_Write_Thread.Abort();
                // The title check stops a second "USB Info." box from opening while one is still
                // shown, since timer ticks keep arriving during a modal message box.
                IntPtr hwnd = FindWindow(null, "USB Info.");

                if (hwnd == IntPtr.Zero && b_IsDeviceOn == true)
                {
                    DialogResult result = MessageBox.Show(USBErrorStr, "USB Info.", MessageBoxButtons.OK);
                    if (result == DialogResult.OK)
                    {
                        notifyIcon1.Visible = false;
                        Program.Run.Close();
                        // Restart launches a new instance, and Kill then ends this one at once
                        // instead of waiting for a normal shutdown.
                        Application.Restart();
                        System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                        currentProcess.Kill();
                    }
                }
                if (b_IsDeviceOn == false)
                {
                    notifyIcon1.Visible = false;
                    Program.Run.Close();
                    Application.Restart();
                    System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                    currentProcess.Kill();
                }
            }
        }
        /// <summary>
        /// Runs however the preview closes. It restores the exposure saved in PreviewWindow_Click,
        /// re-enables the tray menu and returns the device to mode 1.
        /// </summary>
        void previewDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            numeric_exposure.Value = tempPreviewExposureValue;
            b_IsPreviewOn = false;
            notifyIcon1.ContextMenuStrip.Enabled = true;

            imagetimer.Enabled = false;
            imagetimer.Stop();
            System.Threading.Thread.Sleep(0);
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);
            ModeSwitch(1);
        }


        /// <summary>
        /// Reads 64-byte reports until 80 of them have ID 4 and drops reports with any other ID
        /// without counting them. Each counted report carries 60 grey levels in bytes 1..60, so 80
        /// × 60 = 4800 samples fill an 80 × 60 image. A failed read ends it and the picture stays as
        /// it was.
        /// </summary>
        private void LoadShrunkImage()
        {
            int bRet = 0;
            byte[] HIDDataBuffer = new byte[64];
            int xpoint = 0;
            int ypoint = 59;
            int packetCount;

            Win32Api.OVERLAPPED ReadHIDOverlap = new Win32Api.OVERLAPPED();
            ReadHIDOverlap.Offset = 0;
            ReadHIDOverlap.OffsetHigh = 0;
            xpoint = 0;
            ypoint = 59;
            Color c;

            // Sized 81 × 61 so that the 2 × 2 block for a sample at x = 79 or y = 59 stays in
            // range. Later samples overwrite the overlapping half of earlier blocks.
            Bitmap bmp = new Bitmap(81, 61, PixelFormat.Format32bppArgb);
            packetCount = 0;
            while (packetCount < 80)
            {
                // Uses an overlapped structure without an event. Any false return discards the
                // partly drawn bitmap and leaves the current picture unchanged.
                if (!Win32Api.ReadFile(OpenHIDHandle, HIDDataBuffer, 64, out bRet, ref ReadHIDOverlap))
                {
                    bmp.Dispose();
                    return;
                }

                if (HIDDataBuffer[0] == 4)
                {
                    packetCount++;
                    for (int i = 1; i <=60; i++)
                    {
                        int gray = Convert.ToInt32(HIDDataBuffer[i]);
                            c = Color.FromArgb(255, gray, gray, gray);
                            bmp.SetPixel(xpoint, ypoint, c);
                            bmp.SetPixel(xpoint + 1, ypoint, c);
                            bmp.SetPixel(xpoint, ypoint + 1, c);
                            bmp.SetPixel(xpoint + 1, ypoint + 1, c);
                            xpoint++;
                            if (xpoint == 80)
                            {
                                // Rows are filled from y = 59 up to 0. After the last sample of
                                // packet 80, ypoint becomes −1, but nothing more is drawn.
                                xpoint = 0; ypoint--;

                            }
                    }
                }
            }
            // Rotate180FlipX equals a vertical flip, so the first row received, drawn at y = 59,
            // ends up at y = 1 near the top.
            bmp.RotateFlip(RotateFlipType.Rotate180FlipX); //window Mirror

            // The old image is disposed only after the box has switched to the new bitmap and
            // refreshed.
            Image previousImage = previewDialog.pictureBox1.Image;
            previewDialog.pictureBox1.Image = bmp;

            previewDialog.pictureBox1.Refresh();
            if (previousImage != null)
            {
                previousImage.Dispose();
            }
                        
        }


        #endregion

        private void previewform_btn_Exit_Click(object sender, EventArgs e)
        { 
            // Without detectFlag, Exit quits the whole process: Environment.Exit ends it there, so
            // the lines after it never run. With the flag set, only the preview closes and the
            // device returns to mode 1.
            if (!detectFlag)//此旗標為true表示為跳出錯誤診斷視窗
            {
                if (notifyIcon1.Icon != null)
                {
                    notifyIcon1.Visible = false;
                    notifyIcon1.Icon.Dispose();
                }

                HotKey.UnRegKey(this.Handle, 111);
                System.Environment.Exit(System.Environment.ExitCode);
                Application.Exit();
            }

            notifyIcon1.ContextMenuStrip.Enabled = true;
            imagetimer.Dispose();
            System.Threading.Thread.Sleep(0);
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);
            ModeSwitch(1);
            previewDialog.Close();
        }

        #region Menu About
        private void About_Click(object sender, EventArgs e)
        {
            contextMenuStrip1.Update();
            notifyIcon1.ContextMenuStrip.Enabled = false;

            // The tray menu stays disabled while the dialog is open and is re-enabled by the
            // dialog's OK button handler.
            About_Dlg about = new About_Dlg();
            about.btn_OK.Click += new EventHandler(btn_OK_Click);
            about.ShowDialog();
        }

        private void btn_OK_Click(Object sender, EventArgs e)
        {
            notifyIcon1.ContextMenuStrip.Enabled = true;

        }

        #endregion

        private void Exit_Click(Object sender, EventArgs e)
        {
            // Exiting is refused while any window titled "SP driver" exists.
            IntPtr hwnd = Win32Api.FindWindow(null, "SP driver");
            if (hwnd != IntPtr.Zero)
            {
                return;
            }

            notifyIcon1.Visible = false;
           
            HotKey.UnRegKey(this.Handle, 111);
            System.Environment.Exit(System.Environment.ExitCode);
            Application.Exit();
        }

        /// <summary>
        /// WinForms reads this property whenever the window handle is created, so the added styles
        /// apply to every handle this form gets.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams handleparam = base.CreateParams;
                handleparam.ExStyle |= WS_EX_NOACTIVATE;
                handleparam.ClassStyle = handleparam.ClassStyle | CP_NOCLOSE_BUTTON;
                return handleparam;
            }
        }

        private void contextMenuStrip1_MouseLeave(object sender, EventArgs e)
        {
        }

        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // NotifyIcon opens its context menu only on a right-click, so a left-click calls
                // the non-public ShowContextMenu method through reflection to get the same menu.
                MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(this.notifyIcon1, null);
            }
        }

        private void ImageCalibrationForm_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Pen p = new Pen(Color.White, 2);
            // Outlines the full screen size from the origin with a 2-pixel white pen, and the pen
            // is disposed after drawing.
            Rectangle InterfereArea = new Rectangle(0, 0, (int)screenWidth, (int)screenHeight);
            g.DrawRectangle(p, InterfereArea);
            p.Dispose();
        }

        /// <summary>
        /// Chooses one of four LeftK/RightK pairs by comparing XPosition with the integer midpoints
        /// 338, 391 and 430. Values ≤ 338 use index 0, 339–391 use 1, 392–430 use 2 and anything
        /// above uses 3. For example, 400 selects index 2.
        /// </summary>
        private void ChangeCorrectionK(int XPosition)
        {
            int[] XPoint = { 305, 372, 411, 449 };

            if (XPosition <= ((XPoint[0] + XPoint[1]) / 2))
            {
                ActiveLeftK = LeftK[0];
                ActiveRightK = RightK[0];
            }
            else if (XPosition > ((XPoint[0] + XPoint[1]) / 2) && XPosition <= ((XPoint[1] + XPoint[2]) / 2))
            {
                ActiveLeftK = LeftK[1];
                ActiveRightK = RightK[1];
            }
            else if (XPosition > ((XPoint[1] + XPoint[2]) / 2) && XPosition <= ((XPoint[2] + XPoint[3]) / 2))
            {
                ActiveLeftK = LeftK[2];
                ActiveRightK = RightK[2];
            }
            else if (XPosition > ((XPoint[2] + XPoint[3]) / 2))
            {
                ActiveLeftK = LeftK[3];
                ActiveRightK = RightK[3];
            }
            else
            {
                ActiveLeftK = LeftK[1];
                ActiveRightK = RightK[1];
            }
        }
        private void backSource()
        {
            // Rebuilds the three working images from their stored RGB data.
            _noPointSource = setResultRGB(_noPointRGBData);
            _PointSource = setResultRGB(_PointRGBData);
            result = setResultRGB(copyResultRGBData);
        }

        public void checkfrontceiling()
        {
            // 1280 is half of the 2560 width used by writePointToList. Element 2 is removed
            // afterwards, so the list must hold at least three points and ends one shorter.
            if (centerPoint[2].X > 1280)
            {
                frontceilingflag = true;
            }
            else
            {
                frontceilingflag = false;
            }
            centerPoint.RemoveAt(2);
        }
        /// <summary>
        /// Orders the detected centre points into a grid, corrects them for distortion, turns them
        /// into the warp source and saves the result. num is floor(√count). For example, four
        /// points become two rows of two, read left to right and top to bottom.
        /// </summary>
        private void writePointToList()
        {
            
            count = 0;
            num = (int)Math.Sqrt((double)centerPoint.Count);
            flagArr = new Point[num];
            // Bubble sort by ascending Y, so each consecutive run of num points forms one row.
            for (int p2 = 1; p2 <= centerPoint.Count - 1; p2++)
            {
                for (int q2 = 1; q2 <= centerPoint.Count - p2; q2++)
                {
                    if (centerPoint[q2].Y < centerPoint[q2 - 1].Y)
                    {
                        flagPoint = centerPoint[q2];
                        centerPoint[q2] = centerPoint[q2 - 1];
                        centerPoint[q2 - 1] = flagPoint;
                    }
                }
            }
            // Sorts each row of num points by X. If the count is not a perfect square, the last
            // count − num² points are sorted only by Y.
            while (count < num)
            {
                for (int i = 0; i < flagArr.Length; i++)
                {
                    flagArr[i] = centerPoint[num * count + i];
                }
                for (int p1 = 1; p1 <= flagArr.Length - 1; p1++)
                {
                    for (int q = 1; q <= flagArr.Length - p1; q++)
                    {
                        if (flagArr[q].X < flagArr[q - 1].X)
                        {
                            flagPoint = flagArr[q];
                            flagArr[q] = flagArr[q - 1];
                            flagArr[q - 1] = flagPoint;
                        }
                    }
                }
                for (int i = 0; i < num; i++)
                {
                    centerPoint[num * count + i] = flagArr[i];
                }
                count = count + 1;
            }
            doPointsModify();

            for (int i = 0; i < centerPoint.Count; i++)
            {

                if (i == 1)
                {
                    // The correction centre is x = 1280 and y = the mean Y of points 2 and 3. For
                    // example, Y values of 1200 and 1220 give an offset of 250 and a centre y of
                    // 1210. Point 1 uses AutoK2 and every other point uses AutoK.
                    DistortionCorrection(2560, 1920, 0, (centerPoint[2].Y + centerPoint[3].Y) / 2 - 960, centerPoint[i].X, centerPoint[i].Y, AutoK2, ref AutoX, ref AutoY);
                }
                else
                {
                    DistortionCorrection(2560, 1920, 0, (centerPoint[2].Y + centerPoint[3].Y) / 2 - 960, centerPoint[i].X, centerPoint[i].Y, AutoK, ref AutoX, ref AutoY);
                }
                SourcePointX[i] = Convert.ToInt32(AutoX);
                srcY[i] = Convert.ToInt32(AutoY);
            }
            AfterdoPointsModify();

            // Reverses the corner order by swapping 0↔3 and 1↔2.
            if (frontceilingflag == true)
            {
                srcXBuffer = SourcePointX[0];
                srcYBuffer = srcY[0];
                SourcePointX[0] = SourcePointX[3];
                srcY[0] = srcY[3];
                SourcePointX[3] = srcXBuffer;
                srcY[3] = srcYBuffer;
                srcXBuffer = SourcePointX[1];
                srcYBuffer = srcY[1];
                SourcePointX[1] = SourcePointX[2];
                srcY[1] = srcY[2];
                SourcePointX[2] = srcXBuffer;
                srcY[2] = srcYBuffer;
            }

            if (SourcePointX[2] <= SourcePointX[1])
            {
                ChangeCorrectionK((int)SourcePointX[2]);
            }
            else
            {
                ChangeCorrectionK((int)SourcePointX[1]);
            }
            // Only the source changes here; the warp keeps whatever destination was set last.
            this.warper.setSource(this.SourcePointX[0], this.srcY[0], this.SourcePointX[1], this.srcY[1], this.SourcePointX[2], this.srcY[2], this.SourcePointX[3], this.srcY[3]);
            this.warper.computeWarp();

            // Shows the modal completion notice and writes to flash before the preview is updated
            // and RedoCaliflag is cleared.
            saveCalibrationData();
            UpdateToPreviewForm();
            RedoCaliflag = false;
       }
    }
}
