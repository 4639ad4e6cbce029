/*
 * Tracking tests: each starts a calibrated Rig, feeds camera strokes through rig.Stroke and reads
 * back what the program sent. Mouse mode is checked through logged SendInput calls and touch mode
 * through WriteFile report lines. Messages to named windows are checked in the same log. Report
 * and Input turn log lines back into numbers so that positions and flags can be compared.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObdaNor.Tests
{
    public class TrackingTests
    {
        // Camera (1300, 850) is the middle of the calibrated corners: the screen's middle.
        const string Middle = "1300 850";

        /// <summary>
        /// Parses the hex after the first '=' two characters at a time, so "report=03ff" gives
        /// {0x03, 0xFF}; an odd trailing character is dropped.
        /// </summary>
        static byte[] Report(string line)
        {
            string hex = line.Substring(line.IndexOf('=') + 1);
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>
        /// Takes fields by position from a line such as "SendInput type=0 flags=0x8 dx=0 dy=0": the
        /// text after "flags=0x" is read as hex and the texts after "dx=" and "dy=" as decimals,
        /// giving {8, 0, 0}.
        /// </summary>
        static int[] Input(string line)
        {
            string[] f = line.Split(' ');
            return new[] { Convert.ToInt32(f[2].Substring(8), 16), int.Parse(f[3].Substring(3)), int.Parse(f[4].Substring(3)) };
        }

        /// <summary>The first stroke after start only moves: start leaves cursor control set.</summary>
        static Rig Started(string windows = "")
        {
            // Every test that uses this helper disposes the returned Rig.
            Rig rig = new Rig(windows: windows, flash: StartTests.Calibrated);
            rig.Stroke(Middle, "up");
            return rig;
        }

        [Fact]
        public void MouseModeMovesPressesAndReleasesAtTheWarpedPoint()
        {
            using (Rig rig = Started())
            {
                int before = rig.Log("SendInput").Length;
                rig.Stroke(Middle, "1310 855", "up");
                int[][] inputs = rig.Log("SendInput").Skip(before).Select(Input).ToArray();
                // In Win32 terms: absolute move, left down, absolute move, left up; the press and
                // the release each follow a move to the point.
                Assert.Equal(new[] { 0x8001, 0x2, 0x8001, 0x4 }, inputs.Select(i => i[0]));
                // The press lands on the middle of the screen (0..65535 on each axis).
                Assert.InRange(inputs[0][1], 32768 - 200, 32768 + 200);
                Assert.InRange(inputs[0][2], 32768 - 200, 32768 + 200);
                Assert.NotEmpty(rig.Get<ListBox>("listBox2").Items);
            }
        }

        [Fact]
        public void LongPressGivesARightClick()
        {
            using (Rig rig = Started())
            {
                // Holding one spot for 1500 ms must turn into a right button down (0x8) and up
                // (0x10) with no movement.
                rig.Stroke(Middle, Middle, "wait 1500", "up");
                Assert.Contains("SendInput type=0 flags=0x8 dx=0 dy=0", rig.Log());
                Assert.Contains("SendInput type=0 flags=0x10 dx=0 dy=0", rig.Log());
            }
        }

        [Fact]
        public void SpotsOutsideTheTrackingAreaAreIgnored()
        {
            using (Rig rig = Started())
            {
                int before = rig.Log("SendInput").Length;
                // Camera (20,20) lies far outside the calibrated corners, so no input may be sent
                // at all.
                rig.Stroke("20 20", "up");
                Assert.Equal(before, rig.Log("SendInput").Length);
            }
        }

        [Fact]
        public void CeilingMountedMouseOutputTakesEachSidesCorrectionLikeTouchOutput()
        {
            using (Rig rig = Started())
            {
                float width = Screen.PrimaryScreen.Bounds.Width;
                // These private fields are set by reflection to switch on the ceiling-mount
                // correction with opposite corrections for the left and right sides.
                rig.Set("frontceilingflag", true);
                rig.Set("WHRation", 2.5f);
                rig.Set("ActiveLeftK", 60);
                rig.Set("ActiveRightK", -60);
                // Camera (860, 650) lies in the left upper band, (1720, 630) in the right one.
                foreach (string spot in new[] { "860 650", "1720 630" })
                {
                    // The mode is set again on each pass because the previous pass ended in mouse
                    // mode.
                    rig.Menu("touchDeviceToolStripMenuItem").PerformClick();
                    int reports = rig.Log("WriteFile report=").Length;
                    rig.Stroke(spot, "up");
                    byte[] touch = rig.Log("WriteFile report=").Skip(reports).Select(Report).First();
                    rig.Menu("mouseModeToolStripMenuItem").PerformClick();
                    int inputs = rig.Log("SendInput").Length;
                    rig.Stroke(spot, "up");
                    int[] mouse = Input(rig.Log("SendInput").Skip(inputs).First());
                    // Touch X is little-endian in bytes 6 and 7 on a 0 to 32768 scale, while mouse
                    // X is on 0 to 65535; both are scaled to pixels and must agree within one
                    // pixel.
                    float touchX = (touch[6] | touch[7] << 8) * width / 32768f;
                    Assert.InRange(mouse[1] * width / 65535f, touchX - 1, touchX + 1);
                }
            }
        }

        [Fact]
        public void TouchModeWritesTouchReportsForOneAndTwoPens()
        {
            using (Rig rig = Started())
            {
                rig.Menu("touchDeviceToolStripMenuItem").PerformClick();
                rig.Stroke(Middle, "1310 855", "up");
                byte[][] one = rig.Log("WriteFile report=").Select(Report).ToArray();
                Assert.NotEmpty(one);
                Assert.True(one.All(r => r[0] == 3));
                // Byte 16 holds the number of pens in the report: 1 here and 2 for the two-pen
                // stroke below.
                Assert.Equal(1, one[0][16]);
                Assert.Equal(1, one[0][4]);
                Assert.Equal(0, one.Last()[4]);
                // Four numbers on a stroke line put two spots in view at once.
                rig.Stroke("1300 850 1500 700", "1305 852 1505 702", "up");
                Assert.Contains(rig.Log("WriteFile report=").Skip(one.Length).Select(Report), r => r[16] == 2);
                // Only looks at SendInput entries after the first two in the whole log; touch
                // output must add none.
                Assert.Empty(rig.Log("SendInput").Skip(2));
            }
        }

        [Fact]
        public void ModeMenusSwitchTheChecksAndTheOutput()
        {
            using (Rig rig = Started())
            {
                rig.Menu("touchDeviceToolStripMenuItem").PerformClick();
                Assert.True(rig.Menu("touchDeviceToolStripMenuItem").Checked);
                Assert.False(rig.Menu("mouseModeToolStripMenuItem").Checked);
                rig.Menu("mouseModeToolStripMenuItem").PerformClick();
                Assert.True(rig.Menu("mouseModeToolStripMenuItem").Checked);
                Assert.False(rig.Menu("touchDeviceToolStripMenuItem").Checked);
                int before = rig.Log("SendInput").Length;
                rig.Stroke(Middle, "up");
                Assert.True(rig.Log("SendInput").Length > before);
                // The whole log is searched, so touch reports must not have been written at any
                // time since start.
                Assert.Empty(rig.Log("WriteFile report="));
            }
        }

        [Fact]
        public void StrokeLeavingTheRightEdgeTellsTheLightPenWindows()
        {
            using (Rig rig = Started("LightPenIII;LightPen3_Lite"))
            {
                // Camera X 1850 and 1860 lie right of the calibrated right edge at 1700.
                rig.Stroke("1850 850", "1860 850", "up");
                Assert.Contains("SendMessage to=\"LightPenIII\" msg=1111", rig.Log());
                Assert.Contains("SendMessage to=\"LightPen3_Lite\" msg=1111", rig.Log());
                // Camera X 700 lies left of the left edge at 900; only LightPenIII is checked for
                // message 1112.
                rig.Stroke("700 850", "up");
                Assert.Contains("SendMessage to=\"LightPenIII\" msg=1112", rig.Log());
            }
        }

        [Fact]
        public void WhiteboardGetsTheLightPointsAndTheirEnd()
        {
            using (Rig rig = Started("Dual Pen White Board"))
            {
                rig.Stroke(Middle, "up", "1300 850 1500 700", "up");
                // The text prefixes start with 1 and 2 for the one-pen and two-pen strokes, and
                // both carry the same values after the comma.
                Assert.NotEmpty(rig.Log("SendMessage to=\"Dual Pen White Board\" msg=74 text=\"1,512,38"));
                Assert.NotEmpty(rig.Log("SendMessage to=\"Dual Pen White Board\" msg=74 text=\"2,512,38"));
                // In touch mode the end of a stroke goes to it as WM_AP.
                rig.Menu("touchDeviceToolStripMenuItem").PerformClick();
                rig.Stroke(Middle, "up");
                Assert.NotEmpty(rig.Log("SendMessage to=\"Dual Pen White Board\" msg=32776"));
                // Touch reports and SendInput calls are both absent while this window exists.
                Assert.Empty(rig.Log("WriteFile report="));
                Assert.Empty(rig.Log("SendInput"));
            }
        }
    }
}
