/*
 * Shows the sensor image from a HID device in a 640x480 preview dialog, and routes the tooling,
 * preview and calibration menu entries. button1_Click, which the tooling menu also reaches, saves
 * the exposure, switches to mode 2, opens the dialog and wires its buttons and scan timer. The OK
 * button restores that exposure, reopens the device, returns to mode 1 and restarts HID. Both
 * loaders send one 64-byte request per 80x60 tile and fill the tile from 80 grayscale reports of
 * 60 pixels. They use the form's LastPenX/LastPenY fields as tile origins and read shutteropen and
 * the exposure control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;
using System.Windows.Forms;

namespace ObdaNor
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Both loops run once (Y=120, X=240), so a single tile at (240,120)-(319,179), the centre
		/// of the frame, is fetched. Request byte 7 is then (240-4)&gt;&gt;2 = 59 and byte 8 is
		/// ((120-4)&gt;&gt;2 &amp; 0x7F)|0x80 = 29|128 = 157.
		/// </summary>
		private void LoadQuickPreviewFullShrunkImage()
		{
			int bytesRead = 0;
			uint bytesWritten = 0;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			int column = 0;
			int row = 0;
			int packetCount = 0;
			int pixelIndex = 0;
			Bitmap bitmap = new Bitmap(640, 480, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			// The bitmap is cleared to black because only the centre tile is ever drawn on it.
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.Clear(Color.Black);
			graphics.Dispose();
			Win32Api.OVERLAPPED overlapped = default(Win32Api.OVERLAPPED);
			overlapped.Offset = 0;
			overlapped.OffsetHigh = 0;
			for (LastPenY = 120; LastPenY < 180; LastPenY += 60)
			{
				for (LastPenX = 240; LastPenX < 320; LastPenX += 80)
				{
					request[0] = 4;
					// Byte 1 is 7 while shutteropen is set and 3 otherwise; byte 4 is 1 with the
					// AE box checked and 2 without.
					request[1] = (byte)(shutteropen ? 7 : 3);
					request[2] = byte.MaxValue;
					request[3] = 3;
					request[4] = (byte)(fullpreviewDialog.AEcheckBox.Checked ? 1 : 2);
					// Only the low 8 bits of the exposure are sent, so an exposure of 300 goes out
					// as 44.
					request[5] = (byte)(decimal.ToInt32(numeric_exposure.Value) & 0xFF);
					request[6] = 0;
					request[7] = (byte)((LastPenX - 4 >> 2) & 0xFF);
					request[8] = (byte)((LastPenY - 4 >> 2 & 0x7F) | 0x80);
					for (column = 9; column < 64; column++)
					{
						request[column] = 0;
					}
					Win32Api.WriteFile(OpenHIDHandle, request, 64, out bytesWritten, IntPtr.Zero);
					// column was used as the zero-fill index above, so it and row are reset before
					// they address pixels in the tile.
					column = 0;
					row = 0;
					// Only reports whose first byte is 4 count toward the 80 packets; any others
					// are read and dropped. 80 packets of 60 pixels give 4800 pixels, exactly one
					// 80x60 tile. A failed read ends the scan.
					for (packetCount = 0; packetCount < 80;)
					{
						if (!Win32Api.ReadFile(OpenHIDHandle, response, 64, out bytesRead, ref overlapped))
						{
							bitmap.Dispose();
							return;
						}
						if (response[0] == 4)
						{
							packetCount++;
							for (pixelIndex = 1; pixelIndex <= 60; pixelIndex++)
							{
								// Each payload byte becomes an opaque gray pixel. column wraps at
								// 80 and row advances, so 60 bytes per report fill rows in order.
								Color color = Color.FromArgb(byte.MaxValue, response[pixelIndex], response[pixelIndex], response[pixelIndex]);
								bitmap.SetPixel(column + LastPenX, row + LastPenY, color);
								column++;
								if (column == 80)
								{
									column = 0;
									row++;
								}
							}
						}
					}
					// The image is reassigned and refreshed after every tile, so the preview fills
					// in as tiles arrive. Each call makes a new image, and the one it replaces is
					// disposed.
					Image previousImage = fullpreviewDialog.pictureBox1.Image;
					fullpreviewDialog.pictureBox1.Image = bitmap;
					fullpreviewDialog.pictureBox1.Refresh();
					if (previousImage != null)
					{
						previousImage.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// The loops cover X = 0..560 step 80 and Y = 0..420 step 60, giving 8x8 = 64 tiles that
		/// fill the whole 640x480 bitmap. At origin 0 the shift gives -1, so byte 7 is 0xFF and
		/// byte 8 is (127|0x80) = 0xFF.
		/// </summary>
		private void LoadPreviewFullShrunkImage()
		{
			int bytesRead = 0;
			uint bytesWritten = 0;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			int column = 0;
			int row = 0;
			int packetCount = 0;
			int pixelIndex = 0;
			Bitmap bitmap = new Bitmap(640, 480, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Win32Api.OVERLAPPED overlapped = default(Win32Api.OVERLAPPED);
			overlapped.Offset = 0;
			overlapped.OffsetHigh = 0;
			for (LastPenY = 0; LastPenY < 480; LastPenY += 60)
			{
				for (LastPenX = 0; LastPenX < 640; LastPenX += 80)
				{
					request[0] = 4;
					request[1] = (byte)(shutteropen ? 7 : 3);
					request[2] = byte.MaxValue;
					request[3] = 3;
					request[4] = (byte)(fullpreviewDialog.AEcheckBox.Checked ? 1 : 2);
					request[5] = (byte)(decimal.ToInt32(numeric_exposure.Value) & 0xFF);
					request[6] = 0;
					request[7] = (byte)((LastPenX - 4 >> 2) & 0xFF);
					request[8] = (byte)((LastPenY - 4 >> 2 & 0x7F) | 0x80);
					for (column = 9; column < 64; column++)
					{
						request[column] = 0;
					}
					Win32Api.WriteFile(OpenHIDHandle, request, 64, out bytesWritten, IntPtr.Zero);
					column = 0;
					row = 0;
					for (packetCount = 0; packetCount < 80;)
					{
						if (!Win32Api.ReadFile(OpenHIDHandle, response, 64, out bytesRead, ref overlapped))
						{
							// A failed read leaves the scan after any tiles already drawn.
							return;
						}
						if (response[0] == 4)
						{
							packetCount++;
							for (pixelIndex = 1; pixelIndex <= 60; pixelIndex++)
							{
								Color color = Color.FromArgb(byte.MaxValue, response[pixelIndex], response[pixelIndex], response[pixelIndex]);
								bitmap.SetPixel(column + LastPenX, row + LastPenY, color);
								column++;
								if (column == 80)
								{
									column = 0;
									row++;
								}
							}
						}
					}
					// The same bitmap is assigned after every tile, and Refresh repaints it at
					// once so the picture grows tile by tile.
					fullpreviewDialog.pictureBox1.Image = bitmap;
					fullpreviewDialog.pictureBox1.Refresh();
				}
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			notifyIcon1.ContextMenuStrip.Enabled = false;
			// The exposure is kept here so the OK handler can put it back after the user changes
			// it in the preview.
			tempPreviewExposureValue = numeric_exposure.Value;
			b_IsPreviewOn = true;
			ModeSwitch(2);
			fullpreviewDialog = new FullPreviewForm();
			fullpreviewDialog.btn_Save.Click += Fullpreviewform_btn_Save_Click;
			fullpreviewDialog.btn_fullpreview.Click += Fullpreviewform_btn_Fullpreview_Click;
			fullpreviewDialog.btn_OK.Click += Fullpreviewform_btn_OK_Click;
			fullpreviewDialog.FormClosed += FullpreviewDialog_FormClosed;
			fullpreviewDialog.btn_OpenShutter.Click += Fullpreviewform_btn_OpenShutter_Click;
			fullpreviewDialog.btn_CloseShutter.Click += Fullpreviewform_btn_CloseShutter_Click;
			fullpreviewDialog.Scantimer.Tick += Scantimer_Tick;
			// Show is modeless, so the main form keeps running while the dialog and its timer are
			// open.
			fullpreviewDialog.Show();
		}

		private void Scantimer_Tick(object sender, EventArgs e)
		{
			if (fullpreviewDialog.QuickScancheckBox.Checked)
			{
				// The device is reopened before every quick scan. Start keeps the timer going, and
				// clearing the check box stops it at the next tick.
				ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);
				LoadQuickPreviewFullShrunkImage();
				fullpreviewDialog.Scantimer.Start();
			}
			else
			{
				fullpreviewDialog.Scantimer.Stop();
			}
		}

		private void Fullpreviewform_btn_OK_Click(object sender, EventArgs e)
		{
			// Clearing shutteropen makes later requests send 3 in byte 1.
			shutteropen = false;
			b_IsPreviewOn = false;
			numeric_exposure.Value = tempPreviewExposureValue;
			ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 2);
			ModeSwitch(1);
			fullpreviewDialog.Close();
			StartHID();
		}

		private void Fullpreviewform_btn_OpenShutter_Click(object sender, EventArgs e)
		{
			IRopen();
		}

		private void Fullpreviewform_btn_CloseShutter_Click(object sender, EventArgs e)
		{
			IRClose();
		}

		private void Fullpreviewform_btn_ModuleCalibration_Click(object sender, EventArgs e)
		{
		}

		private void Fullpreviewform_btn_Save_Click(object sender, EventArgs e)
		{
			DateTime now = DateTime.Now;
			// The date parts are not zero-padded, so month 3 and day 5 give "35" and names vary in
			// length.
			string fileName = now.Year.ToString() + now.Month.ToString() + now.Day.ToString() + now.Hour.ToString() + now.Minute.ToString();
			saveFileDialog1.FileName = fileName;
			saveFileDialog1.Filter = "PNG|*.png|BMP|*.bmp|Gif |*.gif|JPG|*.jpg";
			// Nothing is drawn or saved when the preview has no image or the dialog is cancelled.
			if (fullpreviewDialog.pictureBox1.Image != null && saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				if (fullpreviewDialog.AreacheckBox.Checked)
				{
					Pen pen = new Pen(Brushes.Yellow, 1f);
					// The yellow quadrilateral and red grid are drawn onto the displayed image
					// itself, so they show in the preview afterwards as well as in the file.
					Graphics graphics = Graphics.FromImage(fullpreviewDialog.pictureBox1.Image);
					graphics.DrawLine(pen, new Point(154, 135), new Point(457, 96));
					graphics.DrawLine(pen, new Point(457, 96), new Point(571, 308));
					graphics.DrawLine(pen, new Point(571, 308), new Point(52, 294));
					graphics.DrawLine(pen, new Point(52, 294), new Point(154, 135));
				}
				Pen pen2 = new Pen(Brushes.Red, 1f);
				Graphics graphics2 = Graphics.FromImage(fullpreviewDialog.pictureBox1.Image);
				// The vertical lines at 106, 213, 320, 427 and 534 split the 640-pixel width into
				// six parts, and the horizontals every 80 pixels split 480 rows into six.
				graphics2.DrawLine(pen2, new Point(320, 0), new Point(320, 640));
				graphics2.DrawLine(pen2, new Point(106, 0), new Point(106, 640));
				graphics2.DrawLine(pen2, new Point(213, 0), new Point(213, 640));
				graphics2.DrawLine(pen2, new Point(427, 0), new Point(427, 640));
				graphics2.DrawLine(pen2, new Point(534, 0), new Point(534, 640));
				for (int i = 80; i < 480; i += 80)
				{
					graphics2.DrawLine(pen2, new Point(0, i), new Point(640, i));
				}
				// The format follows the chosen filter: PNG, BMP, GIF or JPG.
				ImageFormat[] formats = { ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Gif, ImageFormat.Jpeg };
				// FilterIndex counts from 1, hence the -1 into formats.
				fullpreviewDialog.pictureBox1.Image.Save(saveFileDialog1.FileName, formats[saveFileDialog1.FilterIndex - 1]);
			}
		}

		private void button2_Click(object sender, EventArgs e)
		{
			PreviewWindow_Click(null, null);
		}

		private void mouseModeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Mouse mode and touch device are exclusive: each handler sets the flag and checks
			// only its own item.
			TouchDeviceFlag = false;
			mouseModeToolStripMenuItem.Checked = true;
			touchDeviceToolStripMenuItem.Checked = false;
		}

		private void touchDeviceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			TouchDeviceFlag = true;
			mouseModeToolStripMenuItem.Checked = false;
			touchDeviceToolStripMenuItem.Checked = true;
		}

		private void Menu_Tooling_Click(object sender, EventArgs e)
		{
			button1_Click(sender, e);
		}

		private void Menu_Module_Click(object sender, EventArgs e)
		{
		}

		public void UpdateToPreviewForm()
		{
			// Source points are divided by 8 for the preview; the float result truncates toward
			// zero, so 1000 becomes 125 and -12 becomes -1.
			PreviewForm.srcp0 = new Point((int)(SourcePointX[0] / 8f), (int)(srcY[0] / 8f));
			PreviewForm.srcp1 = new Point((int)(SourcePointX[1] / 8f), (int)(srcY[1] / 8f));
			PreviewForm.srcp2 = new Point((int)(SourcePointX[2] / 8f), (int)(srcY[2] / 8f));
			PreviewForm.srcp3 = new Point((int)(SourcePointX[3] / 8f), (int)(srcY[3] / 8f));
			// pts1 uses integer division, which also truncates toward zero.
			PreviewForm.Rsrcp0 = new Point(pts1[0].X / 8, pts1[0].Y / 8);
			PreviewForm.Rsrcp1 = new Point(pts1[1].X / 8, pts1[1].Y / 8);
			PreviewForm.Rsrcp2 = new Point(pts1[2].X / 8, pts1[2].Y / 8);
			PreviewForm.Rsrcp3 = new Point(pts1[3].X / 8, pts1[3].Y / 8);
		}

		private void RangecheckBox_CheckedChanged(object sender, EventArgs e)
		{
			PreviewForm.Showflag = RangecheckBox.Checked;
		}

		private void deviceCalibrationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The flag is set before Calibration_Click runs, so that handler sees it.
			ModuleCalibration = true;
			Calibration_Click(sender, e);
		}

		private void button3_Click(object sender, EventArgs e)
		{
			ModuleCalibration = true;
			Calibration_Click(sender, e);
		}

		/// <summary>
		/// Finds the bounding box of every point in p and appends its centre to centerPoint. p must
		/// hold at least one point, since p[0] is read first. For (10,20) and (30,5) the box is
		/// (10,5)-(30,20) and the centre is (20,12) after integer division.
		/// </summary>
		private void sortRectPoint(List<Point> p, int pointCount)
		{
			int minX = p[0].X;
			int minY = p[0].Y;
			int maxX = p[0].X;
			int maxY = p[0].Y;
			Point[] corners = new Point[4];
			for (int i = 1; i < p.Count; i++)
			{
				if (p[i].X > maxX)
				{
					maxX = p[i].X;
				}
				if (p[i].Y > maxY)
				{
					maxY = p[i].Y;
				}
				if (p[i].X < minX)
				{
					minX = p[i].X;
				}
				if (p[i].Y < minY)
				{
					minY = p[i].Y;
				}
			}
			// Corners go clockwise from the top-left: (minX,minY), (maxX,minY), (maxX,maxY),
			// (minX,maxY).
			corners[0] = new Point(minX, minY);
			corners[1] = new Point(maxX, minY);
			corners[2] = new Point(maxX, maxY);
			corners[3] = new Point(minX, maxY);
			centerPoint.Add(new Point((maxX + minX) / 2, (maxY + minY) / 2));
		}

		public delegate void HIDProcDelegate(byte[] buffer);
	}
}
