/*
 * Start-up tests: each builds a Rig with or without a device, calibration flash, a visible spot,
 * open windows or a culture, then checks the tray icon, menu enable states, the reader thread, the
 * hot key and the corner warping. Calibrated is the shared flash image that the other test classes
 * also reuse.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlvoNoCalibratorCSLibrary;
using Microsoft.Win32;
using Xunit;

namespace ObdaNor.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Corners in camera units, in the order Pt1 to Pt4: (900,600), (1700,600), (900,1100),
        /// (1700,1100).
        /// </summary>
        public static readonly byte[] Calibrated = Rig.Corners(900, 600, 1700, 600, 900, 1100, 1700, 1100);

        [Fact]
        public void StartFindsTheDeviceReadsItsCalibrationAndStartsTheReader()
        {
            using (Rig rig = new Rig(flash: Calibrated))
            {
                Assert.True(rig.Get<NotifyIcon>("notifyIcon1").Visible);
                Assert.True(new[] { "Menu_Calibration", "Menu_Preview", "Menu_ImageCalibration", "Menu_DeviceSetting" }.All(m => rig.Menu(m).Enabled));
                Assert.Equal("(1700,600)", rig.Get<Label>("Pt2_list").Text);
                // The reader thread field is read by reflection; it exists and runs only when a
                // calibrated device was found.
                Assert.True(rig.Get<Thread>("Read_Write_Thread").IsAlive);
                Assert.Contains("RegisterHotKey id=111 mod=2 vk=81", rig.Log());
                // The corners read from flash map onto the calibration targets.
                float x = 0, y = 0;
                // Camera (1700,600) is the second corner, so it must warp to the target inset a
                // tenth of the screen from the top right.
                rig.Get<Warper>("warper").warp(1700, 600, ref x, ref y);
                // A precision of 0 compares after rounding to whole pixels.
                Assert.Equal(Screen.PrimaryScreen.Bounds.Width * 0.9, x, 0);
                Assert.Equal(Screen.PrimaryScreen.Bounds.Height * 0.1, y, 0);
            }
        }

        [Fact]
        public void StartIsRefusedWhileAnotherInstanceHoldsTheMutex()
        {
            // Mono keeps named mutexes inside one process, so the other instance is this one.
            bool created;
            using (Mutex other = new Mutex(true, "ObdaNor", out created))
            {
                Assert.True(created);
                // The entry point is called with no arguments; it must return without opening any
                // form because the mutex is taken.
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
                Assert.Empty(System.Windows.Forms.Application.OpenForms);
                // Releasing inside the using block lets later tests in the same process create the
                // mutex again.
                other.ReleaseMutex();
            }
        }

        [Fact]
        public void StartWithoutDeviceLeavesTheDeviceMenusDisabled()
        {
            using (Rig rig = new Rig(device: false))
            {
                Assert.DoesNotContain(new[] { "Menu_Calibration", "Menu_Preview", "Menu_ImageCalibration", "Menu_DeviceSetting" }, m => rig.Menu(m).Enabled);
                // With no device the reader thread is never created, so the field stays null.
                Assert.Null(rig.Get<Thread>("Read_Write_Thread"));
                Assert.True(rig.Menu("Menu_About").Enabled);
            }
        }

        [Fact]
        public void SpotInViewAtStartOpensThePreviewWithItsWarning()
        {
            // The pen line puts a spot in view at start, inside the calibrated area.
            using (Rig rig = new Rig(flash: Calibrated, pen: "1200 800\n"))
            {
                PreviewForm preview = rig.Get<PreviewForm>("previewDialog");
                Assert.NotNull(preview);
                Assert.True(preview.Visible && preview.Msg_Detect.Visible && preview.richTextBox_Warrning.Visible);
                // While the spot warning is up the reader thread is not started.
                Assert.Null(rig.Get<Thread>("Read_Write_Thread"));
            }
        }

        [Theory]
        [InlineData("es-ES", "Acerca de")]
        [InlineData("ko-KR", "정보")]
        [InlineData("th-TH", "ตัว")]
        [InlineData("en-US", "About")]
        [InlineData("de-DE", "About")]
        public void MenusTakeTheUsersLanguageAndFallBackToEnglish(string culture, string about)
        {
            using (Rig rig = new Rig(flash: Calibrated, culture: culture))
            {
                Assert.Equal(about, rig.Menu("Menu_About").Text);
                // Every culture must still give the device setting menu some text.
                Assert.False(string.IsNullOrEmpty(rig.Menu("Menu_DeviceSetting").Text));
            }
        }

        [Fact]
        public void SlideShowWindowGetsCtrlAOnce()
        {
            using (Rig rig = new Rig(windows: "screenClass", flash: Calibrated))
            {
                // Waits up to 3000 ms for the first focus, then pumps a further 2500 ms so that a
                // repeated focus would show up in the log.
                Assert.True(rig.Until(() => rig.Log("SetFocus").Length > 0, 3000));
                rig.Pump(2500);
                Assert.Single(rig.Log("SetFocus"));
            }
        }

        [Fact]
        public void ExitIsRefusedWhileTheSpDriverWindowExists()
        {
            using (Rig rig = new Rig(windows: "SP driver", flash: Calibrated))
            {
                rig.Menu("Menu_Exit").PerformClick();
                // The icon stays visible and the hot key stays registered, which shows that exit
                // did not go ahead.
                Assert.True(rig.Get<NotifyIcon>("notifyIcon1").Visible);
                Assert.Empty(rig.Log("UnregisterHotKey"));
            }
        }

        [Fact]
        public void ResumeRebuildsTheDeviceList()
        {
            using (Rig rig = new Rig(flash: Calibrated))
            {
                Assert.Single(rig.Get<ComboBox>("VID_List").Items);
                // The device went away while the machine slept: the list is rebuilt empty and
                // nothing restarts.
                Environment.SetEnvironmentVariable("STUB_NODEVICE", "1");
                // The handler is private and tied to system events, so it is called by name with a
                // Resume argument.
                rig.Call("SystemEvents_PowerModeChanged", null, new PowerModeChangedEventArgs(PowerModes.Resume));
                Assert.Empty(rig.Get<ComboBox>("VID_List").Items);
            }
        }
    }
}
