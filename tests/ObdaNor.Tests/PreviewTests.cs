using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObdaNor.Tests
{
    public class PreviewTests
    {
        /// <summary>A camera frame whose left half is bright.</summary>
        static Rig WithHalfBrightFrame()
        {
            Rig rig = new Rig(flash: StartTests.Calibrated);
            byte[] pixels = new byte[640 * 480];
            for (int i = 0; i < pixels.Length; i++)
            {
                // Columns 0..319 are 200, the rest 0.
                pixels[i] = (byte)(i % 640 < 320 ? 200 : 0);
            }
            Environment.SetEnvironmentVariable("STUB_FRAMES", rig.Frame("half.pgm", pixels));
            return rig;
        }

        [Fact]
        public void PreviewShowsTheCameraPictureUntilExit()
        {
            using (Rig rig = WithHalfBrightFrame())
            {
                rig.Menu("Menu_Preview").PerformClick();
                PreviewForm preview = rig.Get<PreviewForm>("previewDialog");
                Assert.True(preview.Visible);
                Assert.False(preview.Msg_Detect.Visible);
                // More than two mode 3 writes show the preview timer has ticked repeatedly.
                Assert.True(rig.Until(() => rig.Log().Count(l => l == "WriteFile mode=3") > 2));
                Bitmap picture = (Bitmap)preview.pictureBox1.Image;
                // The preview picture is 81x61. x 10 lies in its bright half, x 70 in its dark
                // half.
                Assert.Equal(new Size(81, 61), picture.Size);
                Assert.Equal(200, picture.GetPixel(10, 30).R);
                Assert.Equal(0, picture.GetPixel(70, 30).R);
                preview.btn_Exit.PerformClick();
                // Closing completes only once messages run.
                rig.Pump(300);
                Assert.True(preview.IsDisposed);
                // Leaving the preview must end on mode 32.
                Assert.Equal("WriteFile mode=32", rig.Log("WriteFile mode=").Last());
                Assert.True(rig.Get<NotifyIcon>("notifyIcon1").ContextMenuStrip.Enabled);
                // Closed by its close box instead, the preview gives the tray menu back too.
                rig.Menu("Menu_Preview").PerformClick();
                // Close() stands for the close box, taking the path that skips the Exit button.
                rig.Get<PreviewForm>("previewDialog").Close();
                Assert.True(rig.Get<NotifyIcon>("notifyIcon1").ContextMenuStrip.Enabled);
            }
        }

        [Fact]
        public void ScansEndWhenTheDeviceStopsAnswering()
        {
            // The "USB Info." window is open already, so a failed capture asks for no restart.
            using (Rig rig = new Rig(windows: "USB Info.", flash: StartTests.Calibrated))
            {
                rig.Menu("Menu_Preview").PerformClick();
                rig.Get<Button>("button1").PerformClick();
                // The device vanishes only after the preview has started, so each scan meets a
                // lost device midway.
                Environment.SetEnvironmentVariable("STUB_NODEVICE", "1");
                // The preview's tick, the tooling's scans and the auto calibration's capture.
                foreach (string scan in new[] { "LoadShrunkImage", "PreLoadPreviewFullShrunkImage", "LoadPreviewFullShrunkImage", "LoadQuickPreviewFullShrunkImage", "LoadFullShrunkImage2" })
                {
                    // Each scan runs on its own thread so a hang can be cut off after 5 s instead
                    // of blocking the test run.
                    Thread worker = new Thread(() => rig.Call(scan)) { IsBackground = true };
                    worker.Start();
                    bool ended = worker.Join(5000);
                    if (!ended)
                    {
                        worker.Abort();
                    }
                    Assert.True(ended, scan + " never ends");
                }
            }
        }

        [Fact]
        public void ToolingScansTheFullPictureAndSavesItWithTheGrid()
        {
            using (Rig rig = WithHalfBrightFrame())
            {
                rig.Menu("Menu_Tooling").PerformClick();
                FullPreviewForm tooling = rig.Get<FullPreviewForm>("fullpreviewDialog");
                tooling.btn_OpenShutter.PerformClick();
                Assert.Equal("WriteFile mode=36", rig.Log("WriteFile mode=").Last());
                tooling.btn_fullpreview.PerformClick();
                Assert.Equal(64 + 4, rig.Log("WriteFile block").Length);
                Bitmap picture = (Bitmap)tooling.pictureBox1.Image;
                // The full scan is 640 wide: x 100 falls in the bright half, x 500 in the dark
                // half.
                Assert.Equal(200, picture.GetPixel(100, 400).R);
                Assert.Equal(0, picture.GetPixel(500, 400).R);

                tooling.QuickScancheckBox.Checked = true;
                tooling.btn_fullpreview.PerformClick();
                Assert.True(tooling.Scantimer.Enabled);
                // Two requests for the same block show the timer scanned more than once.
                Assert.True(rig.Until(() => rig.Log("WriteFile block x=240 y=120").Length >= 2));
                // Unchecked, so the next click makes one plain scan for saving.
                tooling.QuickScancheckBox.Checked = false;

                tooling.btn_fullpreview.PerformClick();
                string saved = Path.Combine(rig.Dir, "scan.png");
                SaveFileDialog dialog = rig.Get<SaveFileDialog>("saveFileDialog1");
                // The save dialog's file name box and Save button are private FileDialog fields,
                // reached by reflection.
                rig.OnWindow(f =>
                {
                    if (f.GetType().Name != "DialogForm")
                    {
                        return false;
                    }
                    const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic;
                    ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", any).GetValue(dialog)).Text = saved;
                    ((Button)typeof(FileDialog).GetField("openSaveButton", any).GetValue(dialog)).PerformClick();
                    return true;
                });
                tooling.btn_Save.PerformClick();
                using (Bitmap file = new Bitmap(saved))
                {
                    Color grid = file.GetPixel(320, 10);
                    // The saved file carries a red grid line over the picture.
                    Assert.Equal(new[] { 255, 0, 0 }, new int[] { grid.R, grid.G, grid.B });
                    // The grid leaves this dark pixel untouched.
                    Assert.Equal(0, file.GetPixel(500, 410).R);
                }

                tooling.btn_CloseShutter.PerformClick();
                tooling.btn_OK.PerformClick();
                Assert.True(tooling.IsDisposed);
                Assert.Equal("WriteFile mode=32", rig.Log("WriteFile mode=").Last());
            }
        }
    }
}
