using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlvoNoCalibratorCSLibrary;
using Xunit;

namespace ObdaNor.Tests
{
    public class CalibrationTests
    {
        /// <summary>
        /// Screen size in pixels, against which the expected target positions are worked out.
        /// </summary>
        static readonly float W = Screen.PrimaryScreen.Bounds.Width, H = Screen.PrimaryScreen.Bounds.Height;
        // Where the five auto-calibration targets show in the 2560x1920 camera image: the four
        // corners, then the middle-left target, which lies third from the top.
        static readonly Point[] Spots = { new Point(720, 520), new Point(1820, 500), new Point(920, 860), new Point(670, 1260), new Point(1920, 1300) };

        /// <summary>A 640x480 camera frame with a bright 10x10 square on each spot.</summary>
        static string Frame(Rig rig, string name, params Point[] spots)
        {
            // Spots are in 2560x1920 camera pixels and the frame is a quarter of that, so each is
            // divided by 4. Spots[0] (720,520) becomes the square x 175..184, y 125..134.
            byte[] pixels = new byte[640 * 480];
            foreach (Point s in spots)
            {
                for (int y = s.Y / 4 - 5; y < s.Y / 4 + 5; y++)
                {
                    for (int x = s.X / 4 - 5; x < s.X / 4 + 5; x++)
                    {
                        // Row-major: one byte per pixel, 640 to a row.
                        pixels[y * 640 + x] = 255;
                    }
                }
            }
            return rig.Frame(name, pixels);
        }

        static Rig WithFrames(bool targetsSeen)
        {
            Rig rig = new Rig(flash: StartTests.Calibrated);
            // The comma-separated frames are the image with the targets, then one without. With no
            // targets both frames are black.
            Environment.SetEnvironmentVariable("STUB_FRAMES", Frame(rig, "shown.pgm", targetsSeen ? Spots : new Point[0]) + "," + Frame(rig, "hidden.pgm"));
            rig.Stroke("1300 850", "up");
            return rig;
        }

        static int[] FlashCorners(Rig rig)
        {
            // Only the last write at address 32 counts, since the corners may be written more than
            // once.
            string line = rig.Log("WriteFile flash write addr=32").Last();
            string hex = line.Substring(line.IndexOf("bytes=") + 6);
            // Each value is two bytes, low byte first, so the two hex pairs are swapped. "5802"
            // gives 0x0258 = 600. Eight values are four x,y corners.
            return Enumerable.Range(0, 8).Select(i => Convert.ToInt32(hex.Substring(4 * i + 2, 2) + hex.Substring(4 * i, 2), 16)).ToArray();
        }

        static void Tap(Rig rig, int x, int y)
        {
            rig.Stroke(x + " " + y, "up");
        }

        [Fact]
        public void FourPointCalibrationFollowsTheTapsAndStoresTheWarp()
        {
            using (Rig rig = new Rig(flash: StartTests.Calibrated))
            {
                rig.Stroke("1300 850", "up");
                rig.Menu("Menu_Calibration").PerformClick();
                PictureBox target = rig.Get<PictureBox>("target");
                // Location is the top-left, so half the target's size is taken off the centre at
                // 10% of the screen.
                Assert.Equal(new Point((int)(W * 0.1f) - target.Width / 2, (int)(H * 0.1f) - target.Height / 2), target.Location);
                Tap(rig, 600, 500);
                // A second tap too close to the first is refused; the target still waits there.
                Tap(rig, 700, 520);
                // The state is still 2 because only the first tap was taken.
                Assert.Equal(2, rig.Get<int>("calibrationState"));
                // The target moves on only after a pause.
                rig.Pump(1500);
                // The second target sits 10% in from the right edge.
                Assert.Equal(new Point((int)(W - (W * 0.1f + target.Width / 2)), (int)(H * 0.1f) - target.Height / 2), target.Location);
                bool noticeShown = false;
                // The notice must appear during the last taps and be gone by the end.
                rig.OnWindow(f => noticeShown = f is DetectInterfereForm);
                Tap(rig, 1900, 480);
                Tap(rig, 650, 1300);
                Tap(rig, 1950, 1320);
                Assert.True(noticeShown);
                Assert.Empty(Application.OpenForms.OfType<DetectInterfereForm>().Where(f => f.Visible));
                // Taps are stored in the order they were asked for, in camera coordinates.
                Assert.Equal(new[] { 600, 500, 1900, 480, 650, 1300, 1950, 1320 }, FlashCorners(rig));
                float x = 0, y = 0;
                // The third tapped point must map onto the bottom-left target, to one decimal
                // place.
                rig.Get<Warper>("warper").warp(650, 1300, ref x, ref y);
                Assert.Equal((int)(W * 0.1f), x, 1);
                Assert.Equal(H - (int)(H * 0.1f), y, 1);
                Assert.False(rig.Get<bool>("IntoCalibration"));
            }
        }

        [Fact]
        public void EscapeAbortsTheCalibration()
        {
            using (Rig rig = new Rig(flash: StartTests.Calibrated))
            {
                rig.Menu("Menu_Calibration").PerformClick();
                Form calibration = rig.Get<Form>("CalibrationForm");
                rig.Call("CalibrationForm_KeyDown", calibration, new KeyEventArgs(Keys.Escape));
                Assert.True(calibration.IsDisposed);
                Assert.Equal(0, rig.Get<int>("calibrationState"));
                // A tap after the abort must not reach the flash.
                Tap(rig, 600, 500);
                Assert.Empty(rig.Log("WriteFile flash write"));
            }
        }

        [Fact]
        public void AutoCalibrationFindsTheFiveTargetsAndStoresTheCorners()
        {
            using (Rig rig = WithFrames(true))
            {
                rig.AnswerMessage(DialogResult.OK);
                rig.Menu("Menu_ImageCalibration").PerformClick();
                // Capturing and searching the frames can take long, hence 30 s.
                Assert.True(rig.Until(() => rig.Log("WriteFile flash write addr=32").Length > 0, 30000));
                int[] corners = FlashCorners(rig);
                // Spots[2] is the middle-left target, not a corner.
                Point[] expected = { Spots[0], Spots[1], Spots[3], Spots[4] };
                for (int i = 0; i < 4; i++)
                {
                    // The second corner takes the stronger lens correction (AutoK2).
                    int slack = i == 1 ? 60 : 12;
                    Assert.InRange(corners[2 * i], expected[i].X - slack, expected[i].X + slack);
                    Assert.InRange(corners[2 * i + 1], expected[i].Y - slack, expected[i].Y + slack);
                }
                Assert.True(rig.Until(() => rig.Get<Form>("ImageCalibrationForm").IsDisposed));
                Assert.True(rig.Menu("Menu_Calibration").Enabled);
            }
        }

        [Fact]
        public void AutoCalibrationWithoutTargetsReportsTheFailureAndOkRetries()
        {
            using (Rig rig = WithFrames(false))
            {
                System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
                rig.AnswerMessage(DialogResult.OK);
                // Both handlers accept any message box and the earlier one wins. The first box (OK
                // to start) keeps no text; only the failure box is recorded.
                rig.AnswerMessage(DialogResult.OK, texts);
                rig.Menu("Menu_ImageCalibration").PerformClick();
                Assert.True(rig.Until(() => texts.Count > 0, 30000));
                Assert.StartsWith("Auto calibration failed.", texts[0]);
                // OK on the failure falls back to the four-point calibration.
                Assert.True(rig.Until(() => rig.Get<int>("calibrationState") == 1));
                Assert.True(rig.Get<Form>("CalibrationForm").Visible);
                Assert.Empty(rig.Log("WriteFile flash write"));
            }
        }

        [Fact]
        public void StarRemovalJudgesEachTileOnItsOwn()
        {
            using (Rig rig = new Rig(flash: StartTests.Calibrated))
            {
                Bitmap image = new Bitmap(160, 120);
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, 42, 42, 40, 40);
                }
                rig.Set("result", image);
                rig.Call("eatSuperStar");
                // The spot's left edge fills three of the five columns of its tiles: kept, however
                // dark the tiles before them.
                Bitmap result = rig.Get<Bitmap>("result");
                // Column 42 is the spot's left edge and must stay white on every row of the spot.
                Assert.All(Enumerable.Range(42, 40), y => Assert.Equal(255, result.GetPixel(42, y).R));
            }
        }

        [Fact]
        public void DeviceCalibrationTapsThenAutoCalibratesAndShowsTheOffsets()
        {
            using (Rig rig = WithFrames(true))
            {
                rig.Menu("deviceCalibrationToolStripMenuItem").PerformClick();
                Assert.True(rig.Get<bool>("ModuleCalibration"));
                rig.AnswerMessage(DialogResult.OK);
                Tap(rig, 700, 500);
                Tap(rig, 1800, 480);
                Tap(rig, 650, 1240);
                Tap(rig, 1900, 1280);
                Assert.True(rig.Until(() => rig.Log("WriteFile flash write addr=32").Length > 0, 30000));
                string[] labels = Enumerable.Range(19, 8).Select(n => rig.Get<Label>("label" + n).Text).ToArray();
                Assert.All(labels, text => Assert.Matches(@"^\(-?\d+,-?\d+\)$", text));
                // The taps lie away from the detected spots, so some offset must be non-zero.
                Assert.Contains(labels, text => text != "(0,0)");
            }
        }
    }
}
