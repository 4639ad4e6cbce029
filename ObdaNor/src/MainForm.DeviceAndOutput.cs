/*
 * Drives the pen camera device and passes its output to the rest of the system.
 * AfterdoPointsModify measures the four corner points held in SourcePointX and srcY. In
 * calibration it records offsets against the default corners and moves the points back; otherwise
 * it picks WHRation and AutoK2 from the shape. DetectDot and ModeSwitch read and write raw HID
 * reports through OpenHIDHandle, and btn_update_Click lists the device again before choosing a
 * mode. A timer tick injects a right click, and the two Send methods pass point coordinates to
 * another window as WM_COPYDATA text.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObdaNor
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Reads the corner arrays and works in one of two ways, chosen by ModuleCalibration: a
		/// single calibration pass that writes offsets and labels, or a classification pass that
		/// only sets WHRation and AutoK2.
		/// </summary>
		private void AfterdoPointsModify()
		{
			if (ModuleCalibration)
			{
				// Edge lengths between corners: width is 2-3, height is 2-0 and upWidth is 0-1.
				// WHRation is width over height.
				double width = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[3], 2.0) + Math.Pow(srcY[2] - srcY[3], 2.0));
				double height = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[0], 2.0) + Math.Pow(srcY[2] - srcY[0], 2.0));
				double upWidth = Math.Sqrt(Math.Pow(SourcePointX[0] - SourcePointX[1], 2.0) + Math.Pow(srcY[0] - srcY[1], 2.0));
				WHRation = (float)(width / height);
				// Trapezoid area of the two widths and the height. For edges of 250 and 250 and a
				// height of 100, the ratio is 2.5 and the area is (250+250)*100/2 = 25000.
				double areaCheck = (upWidth + width) * height / 2.0;
				// The branch is taken for ratios of at least 2.3 or from 1.4 up to just under 2.0.
				// A width of 300 over a height of 100 (ratio 3.0) enters it, while 210 over 100
				// (ratio 2.1) falls to the else branch. A zero height gives an infinite ratio,
				// which enters; zero width and height give NaN, which fails every comparison.
				if ((WHRation >= 2.3 && WHRation >= 2.0) || (WHRation >= 1.4 && WHRation < 2.0))
				{
					// Without frontceilingflag each corner is compared with the default of the
					// same index.
					if (!frontceilingflag)
					{
						srcXoffset[0] = (int)(SourcePointX[0] - srcXdefault[0]);
						srcYoffset[0] = (int)(srcY[0] - srcYdefault[0]);
						srcXoffset[1] = (int)(SourcePointX[1] - srcXdefault[1]);
						srcYoffset[1] = (int)(srcY[1] - srcYdefault[1]);
						srcXoffset[2] = (int)(SourcePointX[2] - srcXdefault[2]);
						srcYoffset[2] = (int)(srcY[2] - srcYdefault[2]);
						srcXoffset[3] = (int)(SourcePointX[3] - srcXdefault[3]);
						srcYoffset[3] = (int)(srcY[3] - srcYdefault[3]);
					}
					else
					{
						// With frontceilingflag the pairing is reversed: corner 0 is compared with
						// default 3, corner 1 with 2, and so on.
						srcXoffset[0] = (int)(SourcePointX[0] - srcXdefault[3]);
						srcYoffset[0] = (int)(srcY[0] - srcYdefault[3]);
						srcXoffset[1] = (int)(SourcePointX[1] - srcXdefault[2]);
						srcYoffset[1] = (int)(srcY[1] - srcYdefault[2]);
						srcXoffset[2] = (int)(SourcePointX[2] - srcXdefault[1]);
						srcYoffset[2] = (int)(srcY[2] - srcYdefault[1]);
						srcXoffset[3] = (int)(SourcePointX[3] - srcXdefault[0]);
						srcYoffset[3] = (int)(srcY[3] - srcYdefault[0]);
					}
					// Once the offsets are stored, the raw ratio is replaced by 1 or 2.5 depending
					// on the trapezoid area.
					if (areaCheck <= AreaCheckMax)
					{
						WHRation = 1f;
					}
					else
					{
						WHRation = 2.5f;
					}
					// Subtracting each stored offset moves every corner onto its paired default,
					// apart from the truncation done by the int casts.
					SourcePointX[0] = (int)SourcePointX[0] - srcXoffset[0];
					srcY[0] = (int)srcY[0] - srcYoffset[0];
					SourcePointX[1] = (int)SourcePointX[1] - srcXoffset[1];
					srcY[1] = (int)srcY[1] - srcYoffset[1];
					SourcePointX[2] = (int)SourcePointX[2] - srcXoffset[2];
					srcY[2] = (int)srcY[2] - srcYoffset[2];
					SourcePointX[3] = (int)SourcePointX[3] - srcXoffset[3];
					srcY[3] = (int)srcY[3] - srcYoffset[3];
				}
				else
				{
					// Outside the ratio band the offsets go into the XgaPointOffset arrays rather
					// than srcXoffset and srcYoffset, and WHRation keeps its raw value.
					if (!frontceilingflag)
					{
						XgaPointOffsetX[0] = (int)(SourcePointX[0] - srcXdefault[0]);
						XgaPointOffsetY[0] = (int)(srcY[0] - srcYdefault[0]);
						XgaPointOffsetX[1] = (int)(SourcePointX[1] - srcXdefault[1]);
						XgaPointOffsetY[1] = (int)(srcY[1] - srcYdefault[1]);
						XgaPointOffsetX[2] = (int)(SourcePointX[2] - srcXdefault[2]);
						XgaPointOffsetY[2] = (int)(srcY[2] - srcYdefault[2]);
						XgaPointOffsetX[3] = (int)(SourcePointX[3] - srcXdefault[3]);
						XgaPointOffsetY[3] = (int)(srcY[3] - srcYdefault[3]);
					}
					else
					{
						XgaPointOffsetX[0] = (int)(SourcePointX[0] - srcXdefault[3]);
						XgaPointOffsetY[0] = (int)(srcY[0] - srcYdefault[3]);
						XgaPointOffsetX[1] = (int)(SourcePointX[1] - srcXdefault[2]);
						XgaPointOffsetY[1] = (int)(srcY[1] - srcYdefault[2]);
						XgaPointOffsetX[2] = (int)(SourcePointX[2] - srcXdefault[1]);
						XgaPointOffsetY[2] = (int)(srcY[2] - srcYdefault[1]);
						XgaPointOffsetX[3] = (int)(SourcePointX[3] - srcXdefault[0]);
						XgaPointOffsetY[3] = (int)(srcY[3] - srcYdefault[0]);
					}
					SourcePointX[0] = (int)SourcePointX[0] - XgaPointOffsetX[0];
					srcY[0] = (int)srcY[0] - XgaPointOffsetY[0];
					SourcePointX[1] = (int)SourcePointX[1] - XgaPointOffsetX[1];
					srcY[1] = (int)srcY[1] - XgaPointOffsetY[1];
					SourcePointX[2] = (int)SourcePointX[2] - XgaPointOffsetX[2];
					srcY[2] = (int)srcY[2] - XgaPointOffsetY[2];
					SourcePointX[3] = (int)SourcePointX[3] - XgaPointOffsetX[3];
					srcY[3] = (int)srcY[3] - XgaPointOffsetY[3];
				}
				// Clearing the flag here makes calibration run once; later calls take the
				// classification path.
				ModuleCalibration = false;
				// Both offset sets are shown, but each call updates only one of them, so the other
				// set of labels keeps its earlier values.
				label21.Text = "(" + srcXoffset[0] + "," + srcYoffset[0] + ")";
				label22.Text = "(" + srcXoffset[1] + "," + srcYoffset[1] + ")";
				label23.Text = "(" + srcXoffset[2] + "," + srcYoffset[2] + ")";
				label24.Text = "(" + srcXoffset[3] + "," + srcYoffset[3] + ")";
				label19.Text = "(" + XgaPointOffsetX[0] + "," + XgaPointOffsetY[0] + ")";
				label20.Text = "(" + XgaPointOffsetX[1] + "," + XgaPointOffsetY[1] + ")";
				label25.Text = "(" + XgaPointOffsetX[2] + "," + XgaPointOffsetY[2] + ")";
				label26.Text = "(" + XgaPointOffsetX[3] + "," + XgaPointOffsetY[3] + ")";
				Cursor.Show();
			}
			else
			{
				double width = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[3], 2.0) + Math.Pow(srcY[2] - srcY[3], 2.0));
				double height = Math.Sqrt(Math.Pow(SourcePointX[2] - SourcePointX[0], 2.0) + Math.Pow(srcY[2] - srcY[0], 2.0));
				double upWidth = Math.Sqrt(Math.Pow(SourcePointX[0] - SourcePointX[1], 2.0) + Math.Pow(srcY[0] - srcY[1], 2.0));
				WHRation = (float)(width / height);
				double areaCheck = (upWidth + width) * height / 2.0;
				// Same band test as in calibration. A small area gives WHRation 1 and AutoK2 -2, a
				// large area gives 2.5 and -3, and ratios outside the band give AutoK2 -2 and keep
				// the raw ratio.
				if ((WHRation >= 2.3 && WHRation >= 2.0) || (WHRation >= 1.4 && WHRation < 2.0))
				{
					WHRation = 2.5f;
					if (areaCheck <= AreaCheckMax)
					{
						WHRation = 1f;
						AutoK2 = -2;
					}
					else
					{
						WHRation = 2.5f;
						AutoK2 = -3;
					}
				}
				else
				{
					AutoK2 = -2;
				}
			}
		}

		/// <summary>
		/// Reads one input report from offset 0. Returns false only when the report starts with 1
		/// and its third byte is nonzero; any other report returns true. An input report length of
		/// zero would make the first index throw.
		/// </summary>
		public bool DetectDot()
		{
			Win32Api.OVERLAPPED overlapped = default(Win32Api.OVERLAPPED);
			overlapped.Offset = 0u;
			overlapped.OffsetHigh = 0u;
			byte[] report = new byte[OpenCapabilities.InputReportByteLength];
			Win32Api.ReadFile(OpenHIDHandle, report, OpenCapabilities.InputReportByteLength, out int _, ref overlapped);
			if (report[0] == 1)
			{
				if (report[2] > 0)
				{
					return false;
				}
				return true;
			}
			return true;
		}

		/// <summary>
		/// Builds a 64-byte output report with 4 in its first byte. Modes 1 to 4 set the second
		/// byte; any other mode leaves it 0. Returns WriteFile's success flag.
		/// </summary>
		public bool ModeSwitch(int mode)
		{
			uint bytesWritten = 0u;
			byte[] report = new byte[64];
			report[0] = 4;
			switch (mode)
			{
			case 1:
				report[1] = 32;
				break;
			case 2:
				report[1] = 1;
				break;
			case 3:
				report[1] = 3;
				break;
			case 4:
				report[1] = 36;
				break;
			}
			// The threshold is split across two bytes: low byte, then bits 8 and 9. For example,
			// 600 gives 88 and 2, so values above 1023 lose their upper bits.
			report[2] = (byte)((int)numeric_threshold.Value & 255);
			report[3] = (byte)(((int)numeric_threshold.Value & 768) >> 8);
			report[4] = 2;
			report[5] = (byte)((int)numeric_exposure.Value & 255);
			return Win32Api.WriteFile(OpenHIDHandle, report, 64, out bytesWritten, IntPtr.Zero);
		}

		/// <summary>
		/// Both paths list and open the device in the same way; only the mode written afterwards
		/// differs, 1 with preview off and 2 with preview on.
		/// </summary>
		private void btn_update_Click()
		{
			if (!b_IsPreviewOn)
			{
				ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, blockingFlag: false, mouseMove: false, 2);
				ModeSwitch(1);
				return;
			}
			ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, blockingFlag: false, mouseMove: false, 2);
			ModeSwitch(2);
		}

		private void XP_RKey_timer_Tick(object sender, EventArgs e)
		{
			if (cursorControl && buttonDown)
			{
				// A 1×1 topmost form whose background matches its transparency key is shown and
				// then disposed at once, so it never shows as a visible window.
				Form form = new Form();
				form.BackColor = form.TransparencyKey = Color.FromName("Control");
				form.FormBorderStyle = FormBorderStyle.None;
				form.Width = form.Height = 1;
				form.TopMost = true;
				form.Show();
				form.Dispose();
				// The flags 8 and 16 are the Win32 right-button down and up events. With dx and dy
				// of 0 and no move flag, the click lands at the current cursor position.
				INPUT[] inputs = new INPUT[2];
				inputs[0].type = INPUT_MOUSE;
				inputs[0].mi.dx = 0;
				inputs[0].mi.dy = 0;
				inputs[0].mi.mouseData = 0u;
				inputs[0].mi.dwFlags = 8u;
				inputs[0].mi.time = 0u;
				inputs[0].mi.dwExtraInfo = IntPtr.Zero;
				inputs[1].type = INPUT_MOUSE;
				inputs[1].mi.dx = 0;
				inputs[1].mi.dy = 0;
				inputs[1].mi.mouseData = 0u;
				inputs[1].mi.dwFlags = 16u;
				inputs[1].mi.time = 0u;
				inputs[1].mi.dwExtraInfo = IntPtr.Zero;
				Win32Api.SendInput(2u, inputs, Marshal.SizeOf(inputs[0]));
				// Clearing buttonDown makes the click fire once per press rather than on every
				// tick.
				RKeyFlag = true;
				buttonDown = false;
			}
		}

		/// <summary>
		/// Formats the point as text, for example "1,120,45" for (120, 45), and sends it as
		/// WM_COPYDATA (message 74) to the window found by its title.
		/// </summary>
		public void SendLightPoint(Point Newpoint)
		{
			string s = "1," + Newpoint.X + "," + Newpoint.Y;
			IntPtr text = Marshal.StringToHGlobalAnsi(s);
			IntPtr whiteBoard = FindWindow(null, "Dual Pen White Board");
			COPYDATASTRUCT copyData = default(COPYDATASTRUCT);
			copyData.dwData = IntPtr.Zero;
			// The ANSI copy takes one byte per character for these digits and commas, so the
			// string length is the byte count; no terminating zero is included.
			copyData.cbData = s.Length;
			copyData.lpData = text;
			Win32Api.SendMessage(whiteBoard, 74u, 0u, ref copyData);
			// SendMessage returns only after the receiver has handled the message, so the buffer
			// is released after it has been read.
			Marshal.FreeHGlobal(text);
		}

		public void SendDualLightPoint(Point Newpoint, Point Newpoint2)
		{
			// The leading 2 marks a two-point message; (10, 20) and (30, 40) give "2,10,20,30,40",
			// a length of 13.
			string s = "2," + Newpoint.X + "," + Newpoint.Y + "," + Newpoint2.X + "," + Newpoint2.Y;
			IntPtr text = Marshal.StringToHGlobalAnsi(s);
			IntPtr whiteBoard = FindWindow(null, "Dual Pen White Board");
			COPYDATASTRUCT copyData = default(COPYDATASTRUCT);
			copyData.dwData = IntPtr.Zero;
			copyData.cbData = s.Length;
			copyData.lpData = text;
			Win32Api.SendMessage(whiteBoard, 74u, 0u, ref copyData);
			Marshal.FreeHGlobal(text);
		}
	}
}
