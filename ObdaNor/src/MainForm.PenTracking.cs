/*
 * Turns each multi-touch input report into pointer output for the rest of the system. ShowHIDData
 * decodes up to five finger positions and keeps at most two that checkPointInArea accepts. It maps
 * them through warper.warp and, when WHRation is at least 2.3, through a corner-band correction
 * interpolated from TestDistortionCorrection samples. With TouchDeviceFlag set the points become
 * absolute-position output reports written to OpenHIDHandle; with it clear they move the system
 * cursor and press the left button through SendInput; with MouseorPoint set, either path hands
 * them to SendLightPoint or SendDualLightPoint instead. Fields kept on MainForm between reports
 * (cursorControl, touchDown, buttonDown, oldPenCount, the last points, the ePoint histories and
 * the edge flags) decide whether a report opens a contact, moves it or ends it, so calls must come
 * one at a time, in report order, on the thread that owns listBox2 and notifyIcon1.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices; // for DLLImport
using System.Security.Permissions;
using System.Threading;
using System.Diagnostics; // for StackTrace
using System.Reflection; // for MethodBase
using System.Security.AccessControl; // for FileSystemRights
using System.Management;
using System.IO;

using Microsoft.Win32; // for RegistryKey and related enumerations
using AlvoNoCalibratorCSLibrary;
using WindowsHookSample;

namespace ObdaNor
{
    public partial class MainForm : Form
    {
        #region 接收HID裝置回傳的資料判讀，來決定與PenMount Monitor連線的訊號

        /// <summary>
        /// Handles one input report held in buffer. Work happens only when the byte at
        /// FINGER_STATE_INDEX equals HID_REPORTID_MTOUCH; TouchDeviceFlag then picks the
        /// output-report path or the SendInput path, and any other report is ignored. buffer is
        /// edited in place: its count byte is overwritten with the filtered pen count, and later
        /// steps may lower it again to 1 or 0. Early returns on the edge tests leave the log,
        /// oldPenCount and the last-point fields untouched for that report.
        /// </summary>
        public void ShowHIDData(byte[] buffer)
        {
            // display gathers this report's log text. previous is a local that starts empty on
            // every call, so the previous != display tests below pass whenever display holds any
            // text.
            string display = string.Empty, previous = string.Empty;
            // tmp only receives the written-byte count from each WriteFile call.
            uint tmp = 0;
            // One output report is reused for every write in this call. It is sized from
            // OpenCapabilities.OutputReportByteLength and starts all zero. The code writes indices
            // up to 16, so that length must be at least 17. Bytes a branch doesn't set keep zero
            // or whatever an earlier build in the same call left there. For that reason some
            // builds below rewrite bytes 2, 3 and 5 while others leave them as they are.
            byte[] penmountMonitor = new byte[OpenCapabilities.OutputReportByteLength];

            // Working coordinates for the first pen. They start as the raw position, are passed by
            // ref to warper.warp, and may then be replaced by the band correction and by the edge
            // handling. As floats, sub-pixel results survive until they are scaled or converted
            // for output.
            float warpedX = 0, warpedY = 0;
            // Working coordinates for the second pen, filled only when two points are kept. With
            // one pen they stay 0 until the move branch lifts any value at or below 0 to 1, and
            // that value is what warpedX3 and warpedY3 then copy.
            float warpedX2 = 0, warpedY2 = 0;

            #region//Local variable
            // One slot per finger field in the report. All five are decoded even when fewer
            // fingers are reported, but the filter loop examines only as many as the reported
            // count.
            Point[] screenPoint = new Point[5];
            // Accepted points in acceptance order. The filter loop stops once two are kept, so
            // only slots 0 and 1 ever matter to the code below.
            Point[] realPoint = new Point[5];
            // Number of kept points, from 0 to 2; it becomes the filtered count written back into
            // buffer.
            byte realPointCount = 0;

            #endregion
            // Touch-device path, taken only when TouchDeviceFlag is set. Positions go out as
            // absolute output reports written to OpenHIDHandle, or, with MouseorPoint set, to
            // SendLightPoint and SendDualLightPoint instead.
            if (buffer[(int)g_HID_Report_Descriptor.FINGER_STATE_INDEX] == (byte)g_HID_Report_Descriptor.HID_REPORTID_MTOUCH && TouchDeviceFlag)
            {
                // The tray icon is replaced on every matching report. A new icon is loaded from
                // the embedded Connect.ico resource, and the old one is disposed only after
                // notifyIcon1 points at its replacement, so the control never shows a disposed
                // icon.
                Icon previousIcon = notifyIcon1.Icon;
                notifyIcon1.Icon = new Icon(GetType(), "Connect.ico");
                previousIcon.Dispose();
                // With a reported count of zero the decoding and filtering are skipped.
                // realPointCount stays 0 and the count byte keeps its 0, so the dispatch below
                // goes straight to the lift branch. The zero-point up report just below is built
                // only when fingers were reported but none survived filtering.
                if (buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] > 0)
                {
                    // Each coordinate is a 16-bit little-endian value: the low byte plus the high
                    // byte shifted left by eight. Example: low 0x2C and high 0x01 give 44 + 256 =
                    // 300. The bytes are widened to int before the shift, so results run from 0 to
                    // 65535 and are never negative.
                    screenPoint[0].X = buffer[(int)g_HID_Report_Descriptor.FINGER1_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER1_X_HIGH_INDEX] << 8);
                    screenPoint[0].Y = buffer[(int)g_HID_Report_Descriptor.FINGER1_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER1_Y_HIGH_INDEX] << 8);
                    screenPoint[1].X = buffer[(int)g_HID_Report_Descriptor.FINGER2_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER2_X_HIGH_INDEX] << 8);
                    screenPoint[1].Y = buffer[(int)g_HID_Report_Descriptor.FINGER2_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER2_Y_HIGH_INDEX] << 8);
                    screenPoint[2].X = buffer[(int)g_HID_Report_Descriptor.FINGER3_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER3_X_HIGH_INDEX] << 8);
                    screenPoint[2].Y = buffer[(int)g_HID_Report_Descriptor.FINGER3_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER3_Y_HIGH_INDEX] << 8);
                    screenPoint[3].X = buffer[(int)g_HID_Report_Descriptor.FINGER4_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER4_X_HIGH_INDEX] << 8);
                    screenPoint[3].Y = buffer[(int)g_HID_Report_Descriptor.FINGER4_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER4_Y_HIGH_INDEX] << 8);
                    screenPoint[4].X = buffer[(int)g_HID_Report_Descriptor.FINGER5_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER5_X_HIGH_INDEX] << 8);
                    screenPoint[4].Y = buffer[(int)g_HID_Report_Descriptor.FINGER5_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER5_Y_HIGH_INDEX] << 8);
                    #region//Check point is in area and eliminate same point
                    // Walks the fingers in report order, up to the count the device reported; with
                    // five screenPoint slots that count must not exceed five. A finger that
                    // checkPointInArea accepts is copied into the next free realPoint slot. The
                    // slot is claimed (realPointCount advanced) only when this is the first kept
                    // point or it lies more than 25 pixels from the last kept point. A too-close
                    // candidate sits in the unclaimed slot until the next candidate overwrites it.
                    for (int i = 0; i < Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]); i++)
                    {

                        if (checkPointInArea(screenPoint[i].X, screenPoint[i].Y))
                        {
                            realPoint[realPointCount].X = screenPoint[i].X;
                            realPoint[realPointCount].Y = screenPoint[i].Y;
                            screenPoint[i].X = 0;
                            screenPoint[i].Y = 0;
                            if (realPointCount == 0)
                            {
                                realPointCount++;
                            }
                            else
                            {
                                // Squared distance to the previously kept point, compared with 625
                                // so no square root is needed: 625 is 25 squared. Example: kept
                                // (100,100) and candidate (115,120) give 225 + 400 = 625, which is
                                // not greater, so the candidate is treated as the same finger and
                                // dropped. A candidate at (130,100) gives 900 and becomes the
                                // second point.
                                double dis = Math.Pow(realPoint[realPointCount].X - realPoint[realPointCount - 1].X, 2) + Math.Pow(realPoint[realPointCount].Y - realPoint[realPointCount - 1].Y, 2);
                                if (dis > 625)
                                {
                                    realPointCount++;
                                }
                            }
                        }
                        // Only two pens are tracked. Once two points are kept, the remaining
                        // fingers are not examined, even if they lie inside the area.
                        if (realPointCount >= 2)
                        {
                            break;
                        }

                    }
                    #endregion
                    // The filtered count replaces the device count in buffer, so later tests of
                    // the FINGER_COUNT_INDEX byte see the filtered value. Example: three fingers
                    // reported, one outside the area and the other two 10 pixels apart, leave a
                    // count of 1.
                    buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] = realPointCount;
                    // Fingers were reported but none were kept. An up report is built at
                    // lastPoint, the first-pen position stored by the last move report, so the
                    // contact ends where it was last shown. Because the count byte is now 0, the
                    // dispatch below also enters the lift branch, which may write a second up
                    // report for this same input.
                    if (realPointCount == 0)
                    {//When real point count = 0
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.REPORT_INDEX] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.BUTTON_INDEX] = (byte)0;//button
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.TOUCH_MODE_INDEX] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP;//touch mode
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.CONTACTID_INDEX] = 0;//Touch up mode has not contact ID
                        // Pixels are scaled to a 0 to 32768 range and split into low and high
                        // bytes. Example with screenWidth 1920: X 960 becomes 960 * 32768 / 1920 =
                        // 16384 = 0x4000, so the low byte is 0x00 and the high byte 0x40. An X
                        // equal to screenWidth gives 32768 = 0x8000, high byte 0x80. Every scaled
                        // coordinate written below uses this same formula, with screenHeight for
                        // Y.
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.X_LOW_INDEX] = (byte)((int)(lastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.X_HIGH_INDEX] = (byte)(((int)(lastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.Y_LOW_INDEX] = (byte)((int)(lastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.Y_HIGH_INDEX] = (byte)(((int)(lastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                        // The report carries one contact; the pen ID on the next line is fixed.
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.FINGERCOUNT_INDEX] = (byte)1;
                        penmountMonitor[(int)g_PenMountMonitorReport_Descriptor.PENID_INDEX] = 2;//Default pen id = 2
                        // Output reports are written only when MouseorPoint is false. With it set,
                        // this up report is built and never sent.
                        if (!MouseorPoint)
                        {
                            Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                        }
                    }
                }
                #region //Dispatch packet to different parameter - 20130812
                // Dispatch on the filtered count: one pen, two or more pens, or 0 for the lift
                // branch at the end. A count that the jump filters later set to 0 does not return
                // here; it only changes what the count tests further down see in this call.
                if (buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] > 0)
                {
                    #region//Single point
                    if (buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] == 1)
                    {
                        // LastPenX and LastPenY keep the unwarped position, which the log shows
                        // when ori_CheckBox is checked. warpedX and warpedY are seeded with the
                        // same values before warp writes its output into them.
                        LastPenX = realPoint[0].X;
                        LastPenY = realPoint[0].Y;
                        warpedX = LastPenX;
                        warpedY = LastPenY;
                        // warper.warp receives the raw position and writes its result through the
                        // ref arguments; every later step of this report works on that output.
                        warper.warp((float)LastPenX, (float)LastPenY, ref warpedX, ref warpedY);

                        // Band correction, applied only when WHRation is at least 2.3; below that
                        // the warp output is used unchanged. frontceilingflag picks which three
                        // screen regions are corrected. When it is false, those are the right band
                        // above a URRange-scaled limit and the lower parts of the left and right
                        // bands. Tests run in order and the first match wins, so a point meeting
                        // two tests gets only the first correction.
                        if (!frontceilingflag)
                        {
                            if (WHRation >= 2.3)
                            {
                                // Upper part of the right band. The band is a strip screenWidth *
                                // calibrationMargin wide along the right edge. Example with
                                // screenWidth 1000, screenHeight 600 and calibrationMargin 0.1: x
                                // must be at least 900, and y at most 600 - URRange * 60, which is
                                // 480 when URRange is 2. Both X and Y are corrected here, using
                                // K3.
                                if ((warpedX >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY <= ((int)screenHeight - (URRange * (screenHeight * calibrationMargin)))))
                                {
                                    // Three K3 samples set up a linear correction across the band.
                                    // The first, taken at the band's inner bottom corner
                                    // (screenWidth minus the band width, screenHeight minus one
                                    // margin height), gives base offsets: how far
                                    // TestDistortionCorrection moves that fixed corner. Those
                                    // offsets are subtracted from the next two samples, so a point
                                    // exactly at that corner comes out unshifted.
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)screenHeight - screenHeight * calibrationMargin, K3, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);
                                    offsetYPoint4 = oriY - (screenHeight - screenHeight * calibrationMargin);

                                    // Second sample, at the screen's right edge and the current Y.
                                    // After the base offset is removed, it is the position the far
                                    // side of the band maps to.
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, K3, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                    offsetYPoint4Max = oriY - offsetYPoint4;

                                    // Third sample, at the band's inner edge and the current Y
                                    // truncated to a whole pixel. After the base offset is
                                    // removed, it is the position the near side of the band maps
                                    // to.
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)warpedY, K3, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                    // Linear interpolation between the inner-edge (Min) and
                                    // outer-edge (Max) results, weighted by how far X has moved
                                    // into the band. Example: a band 100 pixels wide starting at
                                    // 900 and warpedX 950 give a fraction of 0.5, so the result
                                    // lies halfway between Min and Max. At warpedX 900 Min is used
                                    // unchanged, and at 1000 Max.
                                    CorrectYPoint = offsetYPoint4Min + (offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - screenWidth * calibrationMargin));
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX = CorrectXPoint;
                                    // Y is then pulled up by OffsetMax times the fraction across
                                    // the band, measured from the already corrected X rather than
                                    // the input X. Example: OffsetMax 20 and a corrected X halfway
                                    // into the band subtract 10 pixels; at the inner edge nothing
                                    // is subtracted. Math.Abs keeps the term non-negative if the
                                    // corrected X falls left of the band.
                                    warpedY = CorrectYPoint - OffsetMax * Math.Abs(((warpedX) - (screenWidth - screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                }
                                else if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (2 * (screenHeight * calibrationMargin)))))
                                {
                                    // Base offset from a sample at the band's inner bottom corner
                                    // (x equal to the band width, y one margin height above the
                                    // bottom). Only its X part is kept, because this region leaves
                                    // Y alone.
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;

                                    // Max is sampled at the band's inner edge and Min at the
                                    // screen's left edge (x = 0), both at the current Y, and both
                                    // have the base offset removed.
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Max = oriX - offsetXPoint3;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                    // This band starts at x = 0, so the fraction is simply warpedX
                                    // divided by the band width. Example: a band 100 pixels wide
                                    // and warpedX 25 give 0.25, a quarter of the way from the
                                    // left-edge result to the inner-edge result. Y stays as warp
                                    // produced it.
                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX;
                                    warpedX = CorrectXPoint;
                                }
                                else if ((warpedX >= (int)(screenWidth - screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (3 * (screenHeight * calibrationMargin)))))
                                {
                                    // Same three-sample scheme as the upper-right region but with
                                    // ActiveRightK: base offset at the band's inner bottom corner,
                                    // then Max at the right edge and Min at the inner edge, both
                                    // at the current Y.
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)warpedY, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    // The fraction is measured from the band's inner edge, as in
                                    // the upper-right case, but no OffsetMax term follows, so only
                                    // X moves.
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX = CorrectXPoint;
                                }
                            }
                        }
                        else
                        {
                            // With frontceilingflag set the regions mirror left to right. The K3
                            // region with a Y term moves to the lower part of the left band,
                            // limited by CURRange, and the two X-only regions cover the upper
                            // parts of the left and right bands. The same 2.3 gate and first-match
                            // order apply.
                            if (WHRation >= 2.3)
                            {
                                // Lower part of the left band, scaled by CURRange. Example with
                                // screenHeight 600, calibrationMargin 0.1 and CURRange 2: y must
                                // be at least 480. Both X and Y are corrected, using K3.
                                if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (CURRange * (screenHeight * calibrationMargin)))))
                                {
                                    // Base offset from the band's inner bottom corner, with both X
                                    // and Y kept. Max is then sampled at the band's inner edge and
                                    // Min at x = 0, the reverse of the right-hand K3 case, because
                                    // this band starts at the screen's left edge.
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - screenWidth * calibrationMargin;
                                    offsetYPoint4 = oriY - (screenHeight - screenHeight * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, K3, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                    offsetYPoint4Max = oriY - offsetYPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, K3, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                    // The interpolation fraction is warpedX over the band width: 0
                                    // at the screen's left edge and 1 at the band's inner edge.
                                    // Example: a band 100 wide and warpedX 40 take 40 percent of
                                    // the step from Min to Max, for both coordinates.
                                    CorrectYPoint = offsetYPoint4Min + (offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * warpedX;
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * warpedX;
                                    warpedX = CorrectXPoint;
                                    // Y is pushed down by OffsetMax scaled by how far the
                                    // corrected X sits from the band's inner edge: the full
                                    // OffsetMax at x = 0 and nothing at the inner edge. Example:
                                    // OffsetMax 20, a band 100 wide and a corrected X of 25 add 20
                                    // * 75 / 100 = 15 pixels.
                                    warpedY = CorrectYPoint + OffsetMax * Math.Abs((warpedX - (screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                }
                                else if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY <= (3 * (screenHeight * calibrationMargin))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Max = oriX - offsetXPoint3;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX;
                                    warpedX = CorrectXPoint;
                                }
                                else if ((warpedX >= (int)(screenWidth - screenWidth * calibrationMargin)) && (warpedY <= (2 * (screenHeight * calibrationMargin))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)warpedY, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX = CorrectXPoint;
                                }
                            }
                        }

                        // ePoint keeps the single-pen history for the jump test just below.
                        // Convert.ToInt32 rounds to the nearest integer, sending halves to the
                        // even value, so 10.5 stores 10 and 11.5 stores 12. The log lines instead
                        // truncate with an int cast.
                        ePoint.Add(new Point(Convert.ToInt32(warpedX), Convert.ToInt32(warpedY)));
                        // The log shows the raw position when ori_CheckBox is checked and the
                        // warped, corrected one otherwise; the count shown is the filtered count.
                        if (ori_CheckBox.Checked)
                        {
                            display += (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) & 0xFF).ToString()
                                        + " points = x1:" + LastPenX.ToString() + " y1:" + LastPenY.ToString();
                        }
                        else
                        {
                            display += (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) & 0xFF).ToString()
                                        + " points = x1:" + ((int)warpedX).ToString() + " y1:" + ((int)warpedY).ToString();
                        }

                        // newPenCount starts as the filtered count. The move branch compares it
                        // with oldPenCount, the count from the last logged report, to detect a
                        // change in the number of pens.
                        newPenCount = Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]);
                        // Jump test: if X or Y moved more than 100 pixels since the previous
                        // single-pen report, the count byte and newPenCount are forced to 0 for
                        // the rest of this call. Example: previous (400,300) and current (520,310)
                        // give an X jump of 120. The jumped point stays in the history, so the
                        // next report is measured from it.
                        if (ePoint.Count > 1 && (Math.Abs(ePoint[ePoint.Count - 2].X - ePoint[ePoint.Count - 1].X) > 100 || Math.Abs(ePoint[ePoint.Count - 2].Y - ePoint[ePoint.Count - 1].Y) > 100))
                        {
                            buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] = 0;
                            newPenCount = buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX];
                        }
                        // Trims the history to its newest entry, so each report is compared only
                        // with the one before it and the list holds at most two points.
                        if (ePoint.Count > 1)
                        {
                            ePoint.RemoveRange(0, ePoint.Count - 1);
                        }
                    }
                    #endregion
                    #region//Dual point
                    else if (buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] >= 2)
                    {
                        // Two pens: realPoint slot 0 becomes the first pen and slot 1 the second.
                        // Their raw positions are kept in LastPenX, LastPenY, x2 and y2 for the
                        // log.
                        LastPenX = realPoint[0].X;
                        LastPenY = realPoint[0].Y;
                        x2 = realPoint[1].X;
                        y2 = realPoint[1].Y;
                        warpedX = LastPenX;
                        warpedY = LastPenY;
                        warpedX2 = x2;
                        warpedY2 = y2;
                        // The first pen is warped, then corrected with exactly the region rules
                        // used for a single pen.
                        warper.warp((float)LastPenX, (float)LastPenY, ref warpedX, ref warpedY);

                        if (!frontceilingflag)
                        {
                            if (WHRation >= 2.3)
                            {
                                // Same upper-right K3 test as for a single pen, with URRange
                                // setting how far down the region reaches.
                                if ((warpedX >= (int)(screenWidth - screenWidth * calibrationMargin)) && (warpedY <= ((int)screenHeight - URRange * (screenHeight * calibrationMargin))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)screenHeight - screenHeight * calibrationMargin, K3, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);
                                    offsetYPoint4 = oriY - (screenHeight - screenHeight * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, K3, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                    offsetYPoint4Max = oriY - offsetYPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)warpedY, K3, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                    CorrectYPoint = offsetYPoint4Min + (offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - screenWidth * calibrationMargin));
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX = CorrectXPoint;
                                    warpedY = CorrectYPoint - OffsetMax * Math.Abs(((warpedX) - (screenWidth - screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                }
                                else if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (2 * (screenHeight * calibrationMargin)))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Max = oriX - offsetXPoint3;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX;
                                    warpedX = CorrectXPoint;
                                }
                                else if ((warpedX >= (int)(screenWidth - screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (3 * (screenHeight * calibrationMargin)))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)warpedY, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX = CorrectXPoint;
                                }
                            }
                        }
                        else
                        {
                            if (WHRation >= 2.3)
                            {
                                // Mirrored K3 region for the first of two pens, at the lower part
                                // of the left band limited by CURRange.
                                if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (CURRange * (screenHeight * calibrationMargin)))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, K3, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - screenWidth * calibrationMargin;
                                    offsetYPoint4 = oriY - (screenHeight - screenHeight * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, K3, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                    offsetYPoint4Max = oriY - offsetYPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, K3, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                    CorrectYPoint = offsetYPoint4Min + (offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * warpedX;
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * warpedX;
                                    warpedX = CorrectXPoint;
                                    warpedY = CorrectYPoint + OffsetMax * Math.Abs((warpedX - (screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                }
                                else if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY <= (3 * (screenHeight * calibrationMargin))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Max = oriX - offsetXPoint3;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX;
                                    warpedX = CorrectXPoint;
                                }
                                else if ((warpedX >= (int)(screenWidth - screenWidth * calibrationMargin)) && (warpedY <= (2 * (screenHeight * calibrationMargin))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)warpedY, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX = CorrectXPoint;
                                }
                            }
                        }
                        // The second pen gets its own warp and the same region tests and
                        // corrections, computed from its own coordinates. The shared offset and
                        // Correct fields are overwritten in the process, so afterward they hold
                        // second-pen values.
                        warper.warp((float)x2, (float)y2, ref warpedX2, ref warpedY2);
                        if (!frontceilingflag)
                        {
                            if (WHRation >= 2.3)
                            {
                                // Upper-right K3 region for the second pen; the result goes into
                                // warpedX2 and warpedY2 only.
                                if ((warpedX2 >= (int)(screenWidth - screenWidth * calibrationMargin)) && (warpedY2 <= ((int)screenHeight - URRange * (screenHeight * calibrationMargin))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)screenHeight - screenHeight * calibrationMargin, K3, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);
                                    offsetYPoint4 = oriY - (screenHeight - screenHeight * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, K3, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                    offsetYPoint4Max = oriY - offsetYPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)warpedY2, K3, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                    CorrectYPoint = offsetYPoint4Min + (offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - screenWidth * calibrationMargin));
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX2 = CorrectXPoint;
                                    warpedY2 = CorrectYPoint - OffsetMax * Math.Abs(((warpedX2) - (screenWidth - screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                }
                                else if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 >= ((int)screenHeight - (2 * (screenHeight * calibrationMargin)))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Max = oriX - offsetXPoint3;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX2;
                                    warpedX2 = CorrectXPoint;
                                }
                                else if ((warpedX2 >= (int)(screenWidth - screenWidth * calibrationMargin)) && (warpedY2 >= ((int)screenHeight - (3 * (screenHeight * calibrationMargin)))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - screenWidth * calibrationMargin), (int)warpedY2, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX2 = CorrectXPoint;
                                }
                            }
                        }
                        else
                        {
                            if (WHRation >= 2.3)
                            {
                                // Mirrored K3 region for the second pen; the Y term again adds
                                // OffsetMax scaled by the distance from the band's inner edge.
                                if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 >= ((int)screenHeight - (CURRange * (screenHeight * calibrationMargin)))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, K3, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - screenWidth * calibrationMargin;
                                    offsetYPoint4 = oriY - (screenHeight - screenHeight * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, K3, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                    offsetYPoint4Max = oriY - offsetYPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, K3, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                    CorrectYPoint = offsetYPoint4Min + (offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * warpedX2;
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * warpedX2;
                                    warpedX2 = CorrectXPoint;
                                    warpedY2 = CorrectYPoint + OffsetMax * Math.Abs((warpedX2 - (screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                }
                                else if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 <= (3 * (screenHeight * calibrationMargin))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Max = oriX - offsetXPoint3;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX2;
                                    warpedX2 = CorrectXPoint;
                                }
                                else if ((warpedX2 >= (int)(screenWidth - screenWidth * calibrationMargin)) && (warpedY2 <= (2 * (screenHeight * calibrationMargin))))
                                {
                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)screenHeight - screenHeight * calibrationMargin, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4 = oriX - (screenWidth - screenWidth * calibrationMargin);

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Max = oriX - offsetXPoint4;

                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth - screenWidth * calibrationMargin, (int)warpedY2, ActiveRightK, ref oriX, ref oriY);
                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                    CorrectXPoint = offsetXPoint4Min + (offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - screenWidth * calibrationMargin));
                                    warpedX2 = CorrectXPoint;
                                }
                            }
                        }

                        // Two points within 5 pixels of each other in both axes after correction
                        // count as one pen. The count drops to 1, the log is prefixed 'filter ',
                        // and the ordering and jump checks are skipped. Example: (300,200) and
                        // (303,198) merge, but (300,200) and (305,200) don't, because 5 is not
                        // below 5.
                        if (Math.Abs(warpedX2 - warpedX) < (int)5 && Math.Abs(warpedY2 - warpedY) < (int)5)
                        {
                            buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] = 1;
                            newPenCount = Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]);
                            display += "filter ";
                            if (ori_CheckBox.Checked)
                            {
                                display += (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) & 0xFF).ToString()
                                            + " points = x1:" + LastPenX.ToString() + " y1:" + LastPenY.ToString();
                            }
                            else
                            {
                                display += (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) & 0xFF).ToString()
                                            + " points = x1:" + ((int)warpedX).ToString() + " y1:" + ((int)warpedY).ToString();
                            }
                        }
                        else
                        {
                            newPenCount = Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]);
                            // Ordering at the start of a contact. touchDown is false only between
                            // a lift and the next first-contact report, so this runs on a two-pen
                            // report that opens a contact with a count different from the last
                            // logged one. The pen nearer p1DownLastPoint, the anchor stored when a
                            // previous contact began, is made pen 1.
                            if (false == touchDown && newPenCount != oldPenCount)
                            {
                                double distance1 = Math.Sqrt(Math.Pow(warpedX - p1DownLastPoint.X, 2) + Math.Pow(warpedY - p1DownLastPoint.Y, 2));
                                double distance2 = Math.Sqrt(Math.Pow(warpedX2 - p1DownLastPoint.X, 2) + Math.Pow(warpedY2 - p1DownLastPoint.Y, 2));
                                // Swaps when the second pen is nearer the anchor. The raw values
                                // swap too, so the log and LastPenX and LastPenY follow the
                                // reordered pens; x2 and y2 are assigned through Convert.ToInt32.
                                if (distance1 > distance2)
                                {
                                    float xTmp = warpedX;
                                    warpedX = warpedX2;
                                    warpedX2 = xTmp;
                                    float yTmp = warpedY;
                                    warpedY = warpedY2;
                                    warpedY2 = yTmp;
                                    xTmp = LastPenX;
                                    LastPenX = x2;
                                    x2 = Convert.ToInt32(xTmp);
                                    yTmp = LastPenY;
                                    LastPenY = y2;
                                    y2 = Convert.ToInt32(yTmp);
                                    display += "change1,";
                                }
                            }
                            else if (true == touchDown && newPenCount == oldPenCount)
                            {
                                double distance1 = Math.Sqrt(Math.Pow(warpedX - p1LastPoint.X, 2) + Math.Pow(warpedY - p1LastPoint.Y, 2));
                                double distance2 = Math.Sqrt(Math.Pow(warpedX - p2LastPoint.X, 2) + Math.Pow(warpedY - p2LastPoint.Y, 2));
                                if (distance1 > distance2)
                                {
                                    float xTmp = warpedX;
                                    warpedX = warpedX2;
                                    warpedX2 = xTmp;
                                    float yTmp = warpedY;
                                    warpedY = warpedY2;
                                    warpedY2 = yTmp;
                                    xTmp = LastPenX;
                                    LastPenX = x2;
                                    x2 = Convert.ToInt32(xTmp);
                                    yTmp = LastPenY;
                                    LastPenY = y2;
                                    y2 = Convert.ToInt32(yTmp);
                                    display += "change2,";
                                }
                            }
                            // Two-pen histories, one list per pen. Like ePoint, they are trimmed
                            // to their newest entry at the end of this block.
                            ePoint1.Add(new Point(Convert.ToInt32(warpedX), Convert.ToInt32(warpedY)));
                            ePoint2.Add(new Point(Convert.ToInt32(warpedX2), Convert.ToInt32(warpedY2)));
                            if (ePoint1.Count > 1 && ePoint2.Count > 1)
                            {
                                // When both pens jumped more than 100 pixels in X or Y, the jump
                                // is taken to mean the pens swapped order. Positions swap and the
                                // newest history entries are replaced with the swapped pair, so
                                // the checks that follow measure the new order.
                                if ((Math.Abs(ePoint1[ePoint1.Count - 2].X - ePoint1[ePoint1.Count - 1].X) > 100 ||
                                     Math.Abs(ePoint1[ePoint1.Count - 2].Y - ePoint1[ePoint1.Count - 1].Y) > 100) &&
                                    (Math.Abs(ePoint2[ePoint2.Count - 2].X - ePoint2[ePoint2.Count - 1].X) > 100 ||
                                     Math.Abs(ePoint2[ePoint2.Count - 2].Y - ePoint2[ePoint2.Count - 1].Y) > 100))
                                {
                                    float xTmp = warpedX;
                                    warpedX = warpedX2;
                                    warpedX2 = xTmp;
                                    float yTmp = warpedY;
                                    warpedY = warpedY2;
                                    warpedY2 = yTmp;
                                    xTmp = LastPenX;
                                    LastPenX = x2;
                                    x2 = Convert.ToInt32(xTmp);
                                    yTmp = LastPenY;
                                    LastPenY = y2;
                                    y2 = Convert.ToInt32(yTmp);
                                    ePoint1.RemoveAt(ePoint1.Count - 1);
                                    ePoint2.RemoveAt(ePoint2.Count - 1);
                                    ePoint1.Add(new Point(Convert.ToInt32(warpedX), Convert.ToInt32(warpedY)));
                                    ePoint2.Add(new Point(Convert.ToInt32(warpedX2), Convert.ToInt32(warpedY2)));
                                    display += "change3,";
                                }
                                // After any swap, a pen that still jumped more than 100 pixels in
                                // either axis forces the count byte and newPenCount to 0 for the
                                // rest of this call. A jump by either pen alone is enough.
                                if (Math.Abs(ePoint1[ePoint1.Count - 2].X - ePoint1[ePoint1.Count - 1].X) > 100 ||
                                    Math.Abs(ePoint1[ePoint1.Count - 2].Y - ePoint1[ePoint1.Count - 1].Y) > 100)
                                {
                                    buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] = 0;
                                    newPenCount = buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX];
                                }
                                if (Math.Abs(ePoint2[ePoint2.Count - 2].X - ePoint2[ePoint2.Count - 1].X) > 100 ||
                                    Math.Abs(ePoint2[ePoint2.Count - 2].Y - ePoint2[ePoint2.Count - 1].Y) > 100)
                                {
                                    buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] = 0;
                                    newPenCount = buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX];
                                }
                            }
                            // Log line for two pens, raw or corrected depending on ori_CheckBox,
                            // with any 'change' markers already added in front of it.
                            if (ori_CheckBox.Checked)
                            {
                                display += (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) & 0xFF).ToString()
                                            + " points = x1:" + LastPenX.ToString() + " y1:" + LastPenY.ToString()
                                            + " point2= x2:" + x2.ToString() + " y2:" + y2.ToString();
                            }
                            else
                            {
                                display += (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) & 0xFF).ToString()
                                            + " points = x1:" + ((int)warpedX).ToString() + " y1:" + ((int)warpedY).ToString()
                                            + " point2= x2:" + ((int)warpedX2).ToString() + " y2:" + ((int)warpedY2).ToString();
                            }
                        }
                        // Trimming runs on every two-pen report, including the merged case, so the
                        // next report is compared with this one.
                        if (ePoint1.Count > 1)
                        {
                            ePoint1.RemoveRange(0, ePoint1.Count - 1);
                        }
                        if (ePoint2.Count > 1)
                        {
                            ePoint2.RemoveRange(0, ePoint2.Count - 1);
                        }
                    }
                    #endregion
                    #region//End of dul-point
                    // The output steps run only when display changed. Since previous starts empty,
                    // that means whenever a log line was built.
                    if (previous != display)
                    {
                        // During calibration, and before cursorControl is set, the report is
                        // handed to calibrationstate and nothing is sent. During calibration with
                        // cursorControl already true, neither branch runs, but the report is still
                        // logged below.
                        if ((IntoCalibration) && !cursorControl)
                        {//Bkank now
                            calibrationstate();
                        }
                        else if (!IntoCalibration)
                        {
                            // First report of a contact (cursorControl false): the edge check,
                            // then a down report. Later reports of the same contact take the move
                            // branch.
                            if (!cursorControl)
                            {
                                // Edge flags are cleared on every first-contact report. A point at
                                // or beyond a screen edge sets one flag, checked in the order
                                // right, left, bottom, top. It then returns without sending
                                // anything or raising cursorControl, so the next report is again
                                // treated as first contact. If the flag is still set at lift, the
                                // lift branch sends a side message instead of an up report.
                                RightSideFlag = LeftSideFlag = TopSideFlag = BottomSideFlag = false;
                                if (warpedX >= screenWidth)
                                {
                                    warpedX = screenWidth;
                                    RightSideFlag = true;
                                    return;
                                }
                                else if (warpedX <= 0)
                                {
                                    warpedX = 0;
                                    LeftSideFlag = true;
                                    return;
                                }
                                else if (warpedY >= screenHeight)
                                {
                                    warpedY = screenHeight;
                                    BottomSideFlag = true;
                                    return;
                                }
                                else if (warpedY <= 0)
                                {
                                    warpedY = 0;
                                    TopSideFlag = true;
                                    return;
                                }
                                // One-pen down report: the report ID, zero button bytes, touch
                                // mode down in byte 4 and scaled X and Y in bytes 6 to 9. Byte 16
                                // holds 1 here and 2 in the two-pen reports.
                                if (buffer[2] == 1)
                                {
                                    //Notify Penmount Monitor HID driver mouse button down event
                                    penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                    penmountMonitor[1] = 0;//button
                                    penmountMonitor[2] = 0;
                                    penmountMonitor[3] = 0;
                                    penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                    penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                    penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                    penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);
                                    penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                    // BitConverter uses the machine's byte order, which is low
                                    // byte first on little-endian hardware. Bytes 10 and 11
                                    // therefore hold pixel X and bytes 12 and 13 pixel Y, each cut
                                    // to its low 16 bits. Example: X 1500.6 rounds to 1501 =
                                    // 0x05DD, giving byte 10 = 0xDD and byte 11 = 0x05.
                                    byte[] xBytes = BitConverter.GetBytes(Convert.ToInt32(warpedX));
                                    byte[] yBytes = BitConverter.GetBytes(Convert.ToInt32(warpedY));
                                    penmountMonitor[10] = xBytes[0];
                                    penmountMonitor[11] = xBytes[1];
                                    penmountMonitor[12] = yBytes[0];
                                    penmountMonitor[13] = yBytes[1];
                                    penmountMonitor[16] = 1;
                                }
                                // Two-pen down report. The first contact is laid out as in the
                                // one-pen case. The second contact takes bytes 10 to 15: its touch
                                // mode in byte 10, byte 11 set to 1, and scaled X and Y in bytes
                                // 12 to 15. Byte 16 is set to 2.
                                if (buffer[2] == 2)
                                {
                                    // 2011-2-17 Added to Penmount Monitor
                                    // Init map point
                                    penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                    penmountMonitor[1] = 0;//button
                                    penmountMonitor[2] = 0;
                                    penmountMonitor[3] = 0;
                                    penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                    penmountMonitor[5] = 0;
                                    penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                    penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                    penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);
                                    penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                    // Enable map point
                                    penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN);
                                    penmountMonitor[11] = (int)1;
                                    penmountMonitor[12] = (byte)((int)(warpedX2 * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                    penmountMonitor[13] = (byte)(((int)(warpedX2 * (32768f / screenWidth)) & 0xFF00) >> 8);
                                    penmountMonitor[14] = (byte)((int)(warpedY2 * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                    penmountMonitor[15] = (byte)(((int)(warpedY2 * (32768f / screenHeight)) & 0xFF00) >> 8);
                                    penmountMonitor[16] = 2;
                                }
                                // The down report is written only when MouseorPoint is false; in
                                // that mode the light-point calls below are used instead.
                                if (!MouseorPoint)
                                {
                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                }

                                warpedX3 = warpedX2;
                                warpedY3 = warpedY2; // this is for lineWidth post-op
                                // From here on the contact is tracked, and the next report goes to
                                // the move branch.
                                cursorControl = true;

                                // With MouseorPoint set, the positions go to SendDualLightPoint
                                // for two pens or SendLightPoint for one, as truncated whole
                                // pixels.
                                if (MouseorPoint)//Using touch output.xx
                                {
                                    if (buffer[2] >= 2)
                                    {
                                        Point pri = new Point((int)warpedX, (int)warpedY);
                                        Point sec = new Point((int)warpedX2, (int)warpedY2);
                                        SendDualLightPoint(pri, sec);
                                    }
                                    else
                                    {
                                        Point prm = new Point((int)warpedX, (int)warpedY);
                                        SendLightPoint(prm);
                                    }
                                }

                                // touchDown stays true until the lift branch, which keeps the
                                // first-contact ordering test off for the rest of this contact.
                                touchDown = true;

                                // Store first touch coordinate for next generation of touch input
                                if (buffer[2] == 1)
                                {
                                    // Anchors used to order the pens when the next contact starts.
                                    p1DownLastPoint = new Point(Convert.ToInt32(warpedX), Convert.ToInt32(warpedY));
                                }
                                else if (buffer[2] == 2)
                                {
                                    p1DownLastPoint = new Point(Convert.ToInt32(warpedX), Convert.ToInt32(warpedY));
                                    p2DownLastPoint = new Point(Convert.ToInt32(warpedX2), Convert.ToInt32(warpedY2));
                                }
                            }
                            else
                            {
                                //2011-06-09
                                if (warpedX <= 0)
                                {
                                    warpedX = 1;
                                }
                                if (warpedY <= 0)
                                {
                                    warpedY = 1;
                                }

                                if (warpedX2 <= 0)
                                {
                                    warpedX2 = 1;
                                }
                                if (warpedY2 <= 0)
                                {
                                    warpedY2 = 1;
                                }

                                if (buffer[2] == 1)
                                {
                                    // The pen count changed to one while the contact was active.
                                    // The receiver first gets a two-pen down and a two-pen up at
                                    // the last known pair, p1LastPoint and p2LastPoint, which ends
                                    // both contacts. The remaining pen is then matched to
                                    // whichever last point is nearer.
                                    if (touchDown && (newPenCount != oldPenCount))
                                    {

                                        //Notify Penmount Monitor HID driver last points down event
                                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                        penmountMonitor[1] = 0;//button
                                        penmountMonitor[2] = 0;
                                        penmountMonitor[3] = 0;
                                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                        penmountMonitor[5] = 0;
                                        penmountMonitor[6] = (byte)((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[7] = (byte)(((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[8] = (byte)((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                        penmountMonitor[9] = (byte)(((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN);
                                        penmountMonitor[11] = (int)1;
                                        penmountMonitor[12] = (byte)((int)(p2LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[13] = (byte)(((int)(p2LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[14] = (byte)((int)(p2LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                        penmountMonitor[15] = (byte)(((int)(p2LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[16] = 2;
                                        if (!MouseorPoint)
                                        {
                                            Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                        }
                                        //Notify Penmount Monitor HID driver last points up event
                                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                        penmountMonitor[1] = 0;//button
                                        penmountMonitor[2] = 0;
                                        penmountMonitor[3] = 0;
                                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP;//touch mode
                                        penmountMonitor[5] = 0;
                                        penmountMonitor[6] = (byte)((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[7] = (byte)(((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[8] = (byte)((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                        penmountMonitor[9] = (byte)(((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP);
                                        penmountMonitor[11] = (int)1;
                                        penmountMonitor[12] = (byte)((int)(p2LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[13] = (byte)(((int)(p2LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[14] = (byte)((int)(p2LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                        penmountMonitor[15] = (byte)(((int)(p2LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[16] = 2;
                                        if (!MouseorPoint)
                                        {
                                            Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                        }

                                        // Distances from the remaining pen to the two last points.
                                        // If the nearer one is under 100 pixels, a down report is
                                        // sent at its last position, followed by one at the
                                        // current position. When the distances are equal or the
                                        // nearer one is 100 or more, nothing more is built here,
                                        // and the shared write after these branches sends the
                                        // two-pen up report again.
                                        double d1 = Math.Sqrt(Math.Pow(warpedX - p1LastPoint.X, 2) + Math.Pow(warpedY - p1LastPoint.Y, 2));
                                        double d2 = Math.Sqrt(Math.Pow(warpedX - p2LastPoint.X, 2) + Math.Pow(warpedY - p2LastPoint.Y, 2));
                                        if (d1 < d2)
                                        {
                                            // Example: d1 40 and d2 300 choose p1LastPoint; d1 120
                                            // and d2 300 send no re-down because 120 is not under
                                            // 100.
                                            if (d1 < 100)
                                            {
                                                penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                                penmountMonitor[1] = 0;//button
                                                penmountMonitor[2] = 0;
                                                penmountMonitor[3] = 0;
                                                penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                                penmountMonitor[6] = (byte)((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                                penmountMonitor[7] = (byte)(((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[8] = (byte)((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                                penmountMonitor[9] = (byte)(((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                // Bytes 10 to 13 carry the last point's pixel values
                                                // in the machine's byte order, low byte first on
                                                // little-endian hardware, as in the one-pen down
                                                // report.
                                                byte[] xBytes = BitConverter.GetBytes(Convert.ToInt32(p1LastPoint.X));
                                                byte[] yBytes = BitConverter.GetBytes(Convert.ToInt32(p1LastPoint.Y));
                                                penmountMonitor[10] = xBytes[0];
                                                penmountMonitor[11] = xBytes[1];
                                                penmountMonitor[12] = yBytes[0];
                                                penmountMonitor[13] = yBytes[1];
                                                penmountMonitor[16] = 1;

                                                if (!MouseorPoint)
                                                {
                                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                                }

                                                // Second report of the pair: down at the current
                                                // corrected position, so the contact resumes from
                                                // the last point to where the pen now is. The shared
                                                // write below sends this report once more.
                                                penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                                penmountMonitor[1] = 0;//button
                                                penmountMonitor[2] = 0;
                                                penmountMonitor[3] = 0;
                                                penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                                penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                                penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                                penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                xBytes = BitConverter.GetBytes(Convert.ToInt32(warpedX));
                                                yBytes = BitConverter.GetBytes(Convert.ToInt32(warpedY));
                                                penmountMonitor[10] = xBytes[0];
                                                penmountMonitor[11] = xBytes[1];
                                                penmountMonitor[12] = yBytes[0];
                                                penmountMonitor[13] = yBytes[1];
                                                penmountMonitor[16] = 1;
                                                if (!MouseorPoint)
                                                {
                                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                                }
                                            }
                                        }
                                        else if (d2 < d1)
                                        {
                                            // Mirror of the case above for the second last point:
                                            // down at p2LastPoint, then down at the current
                                            // position.
                                            if (d2 < 100)
                                            {
                                                penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                                penmountMonitor[1] = 0;//button
                                                penmountMonitor[2] = 0;
                                                penmountMonitor[3] = 0;
                                                penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                                penmountMonitor[6] = (byte)((int)(p2LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                                penmountMonitor[7] = (byte)(((int)(p2LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[8] = (byte)((int)(p2LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                                penmountMonitor[9] = (byte)(((int)(p2LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                byte[] xBytes = BitConverter.GetBytes(Convert.ToInt32(p2LastPoint.X));
                                                byte[] yBytes = BitConverter.GetBytes(Convert.ToInt32(p2LastPoint.Y));
                                                penmountMonitor[10] = xBytes[0];
                                                penmountMonitor[11] = xBytes[1];
                                                penmountMonitor[12] = yBytes[0];
                                                penmountMonitor[13] = yBytes[1];
                                                penmountMonitor[16] = 1;
                                                if (!MouseorPoint)
                                                {
                                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                                }

                                                penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                                penmountMonitor[1] = 0;//button
                                                penmountMonitor[2] = 0;
                                                penmountMonitor[3] = 0;
                                                penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                                penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                                penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                                penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                xBytes = BitConverter.GetBytes(Convert.ToInt32(warpedX));
                                                yBytes = BitConverter.GetBytes(Convert.ToInt32(warpedY));
                                                penmountMonitor[10] = xBytes[0];
                                                penmountMonitor[11] = xBytes[1];
                                                penmountMonitor[12] = yBytes[0];
                                                penmountMonitor[13] = yBytes[1];
                                                penmountMonitor[16] = 1;
                                                if (!MouseorPoint)
                                                {
                                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Notify Penmount Monitor HID driver mouse move event
                                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                        // Plain one-pen move, used when the pen count matches the
                                        // last report: down mode at the current position, pixel
                                        // bytes in 10 to 13, byte 16 set to 1. It is written by
                                        // the shared write after these branches.
                                        penmountMonitor[1] = 0;//button
                                        penmountMonitor[2] = 0;
                                        penmountMonitor[3] = 0;
                                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                        penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                        penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        byte[] xBytes = BitConverter.GetBytes(Convert.ToInt32(warpedX));
                                        byte[] yBytes = BitConverter.GetBytes(Convert.ToInt32(warpedY));
                                        penmountMonitor[10] = xBytes[0];
                                        penmountMonitor[11] = xBytes[1];
                                        penmountMonitor[12] = yBytes[0];
                                        penmountMonitor[13] = yBytes[1];
                                        penmountMonitor[16] = 1;
                                    }
                                }
                                if (buffer[2] == 2)
                                {
                                    // The count went from one to two during a contact. The
                                    // single-pen history is cleared, and the receiver is told the
                                    // first contact went down and up at p1LastPoint. It is then
                                    // told that both contacts are up at the current pair, after
                                    // which the new pen nearer p1LastPoint continues the old
                                    // contact.
                                    if (touchDown && (newPenCount != oldPenCount))
                                    {
                                        ePoint.Clear();//Clear e-point queue
                                        //Notify Penmount Monitor HID driver first point down event
                                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                        penmountMonitor[1] = 0;//button
                                        penmountMonitor[2] = 0;
                                        penmountMonitor[3] = 0;
                                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                        penmountMonitor[6] = (byte)((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[7] = (byte)(((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[8] = (byte)((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                        penmountMonitor[9] = (byte)(((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[16] = 1;
                                        if (!MouseorPoint)
                                        {
                                            Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                        }
                                        //Notify Penmount Monitor HID driver first point up event
                                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                        penmountMonitor[1] = 0;//button
                                        penmountMonitor[2] = 0;
                                        penmountMonitor[3] = 0;
                                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP;//touch mode
                                        penmountMonitor[6] = (byte)((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[7] = (byte)(((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[8] = (byte)((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                        penmountMonitor[9] = (byte)(((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[16] = 1;
                                        if (!MouseorPoint)
                                        {
                                            Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                        }
                                        //Notify Penmount Monitor HID driver both points up event
                                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                        penmountMonitor[1] = 0;//button
                                        penmountMonitor[2] = 0;
                                        penmountMonitor[3] = 0;
                                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP;//touch mode
                                        penmountMonitor[5] = 0;
                                        penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);
                                        penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP);
                                        penmountMonitor[11] = 1;
                                        penmountMonitor[12] = (byte)((int)(warpedX2 * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[13] = (byte)(((int)(warpedX2 * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[14] = (byte)((int)(warpedY2 * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                                        penmountMonitor[15] = (byte)(((int)(warpedY2 * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[16] = 2;
                                        if (!MouseorPoint)
                                        {
                                            Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                        }

                                        // Which new pen continues the single pen: the distance
                                        // from each to p1LastPoint, accepted only under 100
                                        // pixels. Equal distances, or both pens too far, leave the
                                        // two-pen up report to be sent again by the shared write.
                                        double d1 = Math.Sqrt(Math.Pow(warpedX - p1LastPoint.X, 2) + Math.Pow(warpedY - p1LastPoint.Y, 2));
                                        double d2 = Math.Sqrt(Math.Pow(warpedX2 - p1LastPoint.X, 2) + Math.Pow(warpedY2 - p1LastPoint.Y, 2));
                                        if (d1 < d2)
                                        {
                                            // Pen 1 continues. A report with contact one down at
                                            // p1LastPoint and contact two up at the second pen's
                                            // position is sent first, then a report with both
                                            // contacts down at their current positions.
                                            if (d1 < 100)
                                            {
                                                penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                                penmountMonitor[1] = 0;//button
                                                penmountMonitor[2] = 0;
                                                penmountMonitor[3] = 0;
                                                penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                                penmountMonitor[5] = 0;
                                                penmountMonitor[6] = (byte)((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                                penmountMonitor[7] = (byte)(((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[8] = (byte)((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF);
                                                penmountMonitor[9] = (byte)(((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP);
                                                penmountMonitor[11] = (int)1;
                                                penmountMonitor[12] = (byte)((int)(warpedX2 * (32768f / screenWidth)) & 0xFF);
                                                penmountMonitor[13] = (byte)(((int)(warpedX2 * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[14] = (byte)((int)(warpedY2 * (32768f / screenHeight)) & 0xFF);
                                                penmountMonitor[15] = (byte)(((int)(warpedY2 * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                penmountMonitor[16] = (int)2;
                                                if (!MouseorPoint)
                                                {
                                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                                }

                                                penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                                penmountMonitor[1] = 0;//button
                                                penmountMonitor[2] = 0;
                                                penmountMonitor[3] = 0;
                                                penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                                penmountMonitor[5] = 0;
                                                penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                                penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);
                                                penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN);
                                                penmountMonitor[11] = (int)1;
                                                penmountMonitor[12] = (byte)((int)(warpedX2 * (32768f / screenWidth)) & 0xFF);
                                                penmountMonitor[13] = (byte)(((int)(warpedX2 * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[14] = (byte)((int)(warpedY2 * (32768f / screenHeight)) & 0xFF);
                                                penmountMonitor[15] = (byte)(((int)(warpedY2 * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                penmountMonitor[16] = (int)2;
                                                if (!MouseorPoint)
                                                {
                                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                                }
                                            }
                                        }
                                        else if (d2 < d1)
                                        {
                                            // Pen 2 continues. A report with contact one up at the
                                            // first pen's position and contact two down at
                                            // p1LastPoint is sent first, then both contacts down
                                            // at their current positions. The pens are not
                                            // swapped, so contact one stays the first pen.
                                            if (d2 < 100)
                                            {
                                                penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                                penmountMonitor[1] = 0;//button
                                                penmountMonitor[2] = 0;
                                                penmountMonitor[3] = 0;
                                                penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP;//touch mode
                                                penmountMonitor[5] = 0;
                                                penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                                penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);
                                                penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN);
                                                penmountMonitor[11] = (int)1;
                                                penmountMonitor[12] = (byte)((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF);
                                                penmountMonitor[13] = (byte)(((int)(p1LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[14] = (byte)((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF);
                                                penmountMonitor[15] = (byte)(((int)(p1LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                penmountMonitor[16] = (int)2;
                                                if (!MouseorPoint)
                                                {
                                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                                }

                                                penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                                penmountMonitor[1] = 0;//button
                                                penmountMonitor[2] = 0;
                                                penmountMonitor[3] = 0;
                                                penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                                penmountMonitor[5] = 0;
                                                penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                                penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);
                                                penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN);
                                                penmountMonitor[11] = (int)1;
                                                penmountMonitor[12] = (byte)((int)(warpedX2 * (32768f / screenWidth)) & 0xFF);
                                                penmountMonitor[13] = (byte)(((int)(warpedX2 * (32768f / screenWidth)) & 0xFF00) >> 8);
                                                penmountMonitor[14] = (byte)((int)(warpedY2 * (32768f / screenHeight)) & 0xFF);
                                                penmountMonitor[15] = (byte)(((int)(warpedY2 * (32768f / screenHeight)) & 0xFF00) >> 8);
                                                penmountMonitor[16] = (int)2;
                                                if (!MouseorPoint)
                                                {
                                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Notify Penmount Monitor HID driver mouse move event
                                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                                        // Plain two-pen move, used when the pen count matches the
                                        // last report: both contacts down at their current
                                        // positions, byte 16 set to 2. It is sent by the shared
                                        // write below.
                                        penmountMonitor[1] = 0;//button
                                        penmountMonitor[2] = 0;
                                        penmountMonitor[3] = 0;
                                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN;//touch mode
                                        penmountMonitor[5] = 0;
                                        penmountMonitor[6] = (byte)((int)(warpedX * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                                        penmountMonitor[7] = (byte)(((int)(warpedX * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[8] = (byte)((int)(warpedY * (32768f / screenHeight)) & 0xFF);
                                        penmountMonitor[9] = (byte)(((int)(warpedY * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_DOWN);
                                        penmountMonitor[11] = (int)1;
                                        penmountMonitor[12] = (byte)((int)(warpedX2 * (32768f / screenWidth)) & 0xFF);
                                        penmountMonitor[13] = (byte)(((int)(warpedX2 * (32768f / screenWidth)) & 0xFF00) >> 8);
                                        penmountMonitor[14] = (byte)((int)(warpedY2 * (32768f / screenHeight)) & 0xFF);
                                        penmountMonitor[15] = (byte)(((int)(warpedY2 * (32768f / screenHeight)) & 0xFF00) >> 8);
                                        penmountMonitor[16] = (int)2;
                                    }
                                }
                                // lastPoint keeps the first pen's corrected position from the
                                // latest move report; the up reports for a lift or a zero-point
                                // input are placed there.
                                lastPoint.X = warpedX;
                                lastPoint.Y = warpedY;
                                // Shared write for the move branch. It sends whatever report was
                                // built last above: the plain move, or the last report of a
                                // count-change sequence a second time. When neither count test
                                // matched, it sends the zero-filled array.
                                if (!MouseorPoint)
                                {
                                    Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                                }

                                warpedX3 = warpedX2;
                                warpedY3 = warpedY2;  // this is for lineWidth post-op

                                // Light-point output for MouseorPoint mode, as on the
                                // first-contact branch.
                                if (MouseorPoint)//Using touch output //xx
                                {
                                    if (buffer[2] >= 2)
                                    {
                                        Point pri = new Point((int)warpedX, (int)warpedY);
                                        Point sec = new Point((int)warpedX2, (int)warpedY2);
                                        SendDualLightPoint(pri, sec);
                                    }
                                    else
                                    {
                                        Point prm = new Point((int)warpedX, (int)warpedY);
                                        SendLightPoint(prm);
                                    }
                                }
                            }
                        }// else if (!IntoCalibration)
                        previous = display;

                        // list box auto refresh
                        if (listBox2.Items.Count >= 200)
                        {
                            // Once 200 entries have built up, the box is emptied before inserting.
                            // The new entry then gets the prefix 0000, and the list never grows
                            // past 200 lines.
                            listBox2.Items.Clear();
                            display = (string.Format("{0:0000}    ", listBox2.Items.Count) + display);
                            listBox2.Items.Insert(0, display);
                        }
                        else
                        {
                            // The prefix is the entry count before insertion, in four digits: with
                            // 37 entries the new top line starts '0037'. Inserting at index 0
                            // keeps the newest entry first.
                            display = (string.Format("{0:0000}    ", listBox2.Items.Count) + display);
                            listBox2.Items.Insert(0, display);
                        }

                        // State for the next report. oldPenCount comes from buffer[2], and the
                        // last points from the final corrected positions after any swaps, so the
                        // next report's ordering and count-change tests compare against what was
                        // just handled. Only counts of 1 and 2 update the points.
                        oldPenCount = Convert.ToInt32(buffer[2]);
                        if (buffer[2] == 1)
                        {
                            // Stored through Convert.ToInt32, so half-pixel values round to even
                            // rather than truncating.
                            p1LastPoint = new Point(Convert.ToInt32(warpedX), Convert.ToInt32(warpedY));
                        }
                        else if (buffer[2] == 2)
                        {
                            p1LastPoint = new Point(Convert.ToInt32(warpedX), Convert.ToInt32(warpedY));
                            p2LastPoint = new Point(Convert.ToInt32(warpedX2), Convert.ToInt32(warpedY2));
                        }
                    }
                    #endregion
                }
                else
                {
                    #region//Finger was lifted
                    // Lift branch for the touch-device path, entered when the filtered count is 0.
                    // Histories and touchDown are reset first, so the next contact starts with the
                    // first-contact ordering test and an empty jump history.
                    touchDown = false;
                    ePoint.Clear();
                    ePoint1.Clear();
                    ePoint2.Clear();
                    // warpedX3 and warpedY3 return to 0 between contacts.
                    warpedX3 = 0;
                    warpedY3 = 0;

                    // Both windows are looked up by title on every lift, and each side message
                    // goes to both handles.
                    IntPtr lightPenIIIHandle = Win32Api.FindWindow(null, "LightPenIII");
                    IntPtr lightPenLiteHandle = Win32Api.FindWindow(null, "LightPen3_Lite");

                    // An edge flag left by the last first-contact report becomes a side message
                    // instead of an up report, and the method returns. cursorControl is already
                    // false here, because the edge return happens before it is raised. A right or
                    // left flag is honored only while the top and bottom flags are clear, and the
                    // other way round.
                    if (RightSideFlag && !TopSideFlag && !BottomSideFlag)
                    {
                        Win32Api.SendMessage(lightPenLiteHandle, WM_RIGHTSIDE, IntPtr.Zero, IntPtr.Zero);
                        Win32Api.SendMessage(lightPenIIIHandle, WM_RIGHTSIDE, IntPtr.Zero, IntPtr.Zero);
                        RightSideFlag = false;
                        return;
                    }
                    else if (LeftSideFlag && !TopSideFlag && !BottomSideFlag)
                    {
                        Win32Api.SendMessage(lightPenIIIHandle, WM_LEFTSIDE, IntPtr.Zero, IntPtr.Zero);
                        Win32Api.SendMessage(lightPenLiteHandle, WM_LEFTSIDE, IntPtr.Zero, IntPtr.Zero);
                        LeftSideFlag = false;
                        return;
                    }
                    else if (TopSideFlag && !RightSideFlag && !LeftSideFlag)
                    {
                        Win32Api.SendMessage(lightPenIIIHandle, WM_TOPSIDE, IntPtr.Zero, IntPtr.Zero);
                        Win32Api.SendMessage(lightPenLiteHandle, WM_TOPSIDE, IntPtr.Zero, IntPtr.Zero);
                        TopSideFlag = false;
                        return;
                    }
                    else if (BottomSideFlag && !RightSideFlag && !LeftSideFlag)
                    {
                        Win32Api.SendMessage(lightPenIIIHandle, WM_BOTTOMSIDE, IntPtr.Zero, IntPtr.Zero);
                        Win32Api.SendMessage(lightPenLiteHandle, WM_BOTTOMSIDE, IntPtr.Zero, IntPtr.Zero);
                        BottomSideFlag = false;
                        return;
                    }
                    else
                    {
                        // No edge: every flag is cleared and the up report follows.
                        RightSideFlag = LeftSideFlag = TopSideFlag = BottomSideFlag = false;
                    }

                    // Up report for a contact that last had one pen, placed at lastPoint, with its
                    // pixel values in bytes 10 to 13.
                    if (oldPenCount == 1)
                    {
                        //Notify Penmount Monitor HID driver touch up event
                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                        penmountMonitor[1] = 0;//button
                        penmountMonitor[2] = 0;
                        penmountMonitor[3] = 0;
                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP;//touch mode
                        penmountMonitor[6] = (byte)((int)(lastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                        penmountMonitor[7] = (byte)(((int)(lastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                        penmountMonitor[8] = (byte)((int)(lastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                        penmountMonitor[9] = (byte)(((int)(lastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                        byte[] xBytes = BitConverter.GetBytes(Convert.ToInt32(lastPoint.X));
                        byte[] yBytes = BitConverter.GetBytes(Convert.ToInt32(lastPoint.Y));
                        penmountMonitor[10] = xBytes[0];
                        penmountMonitor[11] = xBytes[1];
                        penmountMonitor[12] = yBytes[0];
                        penmountMonitor[13] = yBytes[1];
                        penmountMonitor[16] = 1;
                    }
                    // Up report for a contact that last had two pens: contact one at lastPoint and
                    // contact two at p2LastPoint. When oldPenCount is neither 1 nor 2, nothing is
                    // built here. The array then keeps the zero-point up report if one was built
                    // for this input, and zeros otherwise.
                    if (oldPenCount == 2)
                    {
                        //Notify Penmount Monitor HID driver both points up event
                        penmountMonitor[0] = (int)g_PenMountMonitorReport_Descriptor.HID_REPORTID_ABS;//Penmount monitor report ID
                        penmountMonitor[1] = 0;//button
                        penmountMonitor[4] = (int)g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP;//touch mode
                        penmountMonitor[5] = 0;
                        penmountMonitor[6] = (byte)((int)(lastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                        penmountMonitor[7] = (byte)(((int)(lastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                        penmountMonitor[8] = (byte)((int)(lastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                        penmountMonitor[9] = (byte)(((int)(lastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                        penmountMonitor[10] = (byte)(g_PenMountMonitorReport_Descriptor.HID_TOUCH_MODE_UP);
                        penmountMonitor[11] = (int)1;
                        penmountMonitor[12] = (byte)((int)(p2LastPoint.X * (32768f / screenWidth)) & 0xFF);//X axis, LSB in low level
                        penmountMonitor[13] = (byte)(((int)(p2LastPoint.X * (32768f / screenWidth)) & 0xFF00) >> 8);
                        penmountMonitor[14] = (byte)((int)(p2LastPoint.Y * (32768f / screenHeight)) & 0xFF);//Ymax = 32767
                        penmountMonitor[15] = (byte)(((int)(p2LastPoint.Y * (32768f / screenHeight)) & 0xFF00) >> 8);
                        penmountMonitor[16] = 2;
                    }
                    // Writes the up report. In MouseorPoint mode, WM_AP goes to the window found
                    // by title instead.
                    if (!MouseorPoint)
                    {
                        Win32Api.WriteFile(OpenHIDHandle, penmountMonitor, OpenCapabilities.OutputReportByteLength, out tmp, IntPtr.Zero);
                    }
                    else
                    {
                        IntPtr whiteBoardHandle = FindWindow(null, "Dual Pen White Board");
                        SendMessage(whiteBoardHandle, WM_AP, IntPtr.Zero, IntPtr.Zero);
                    }
                    // cursorControl false makes the next kept point a first-contact report again.
                    cursorControl = false;
                    #endregion
                }
                #endregion
            }
            else if ((buffer[(int)g_HID_Report_Descriptor.FINGER_STATE_INDEX] == (byte)g_HID_Report_Descriptor.HID_REPORTID_MTOUCH) && !TouchDeviceFlag)
            {
                #region//Use touch pad as mouse device
                // Mouse path, taken when TouchDeviceFlag is clear: points move the system cursor
                // and press the left button through SendInput. The tray icon is swapped exactly as
                // on the touch-device path.
                Icon previousIcon = notifyIcon1.Icon;
                notifyIcon1.Icon = new Icon(GetType(), "Connect.ico");
                previousIcon.Dispose();
                if (buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] > 0)
                {
                    // Same 16-bit little-endian decoding of all five finger slots as on the
                    // touch-device path.
                    screenPoint[0].X = buffer[(int)g_HID_Report_Descriptor.FINGER1_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER1_X_HIGH_INDEX] << 8);
                    screenPoint[0].Y = buffer[(int)g_HID_Report_Descriptor.FINGER1_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER1_Y_HIGH_INDEX] << 8);
                    screenPoint[1].X = buffer[(int)g_HID_Report_Descriptor.FINGER2_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER2_X_HIGH_INDEX] << 8);
                    screenPoint[1].Y = buffer[(int)g_HID_Report_Descriptor.FINGER2_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER2_Y_HIGH_INDEX] << 8);
                    screenPoint[2].X = buffer[(int)g_HID_Report_Descriptor.FINGER3_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER3_X_HIGH_INDEX] << 8);
                    screenPoint[2].Y = buffer[(int)g_HID_Report_Descriptor.FINGER3_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER3_Y_HIGH_INDEX] << 8);
                    screenPoint[3].X = buffer[(int)g_HID_Report_Descriptor.FINGER4_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER4_X_HIGH_INDEX] << 8);
                    screenPoint[3].Y = buffer[(int)g_HID_Report_Descriptor.FINGER4_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER4_Y_HIGH_INDEX] << 8);
                    screenPoint[4].X = buffer[(int)g_HID_Report_Descriptor.FINGER5_X_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER5_X_HIGH_INDEX] << 8);
                    screenPoint[4].Y = buffer[(int)g_HID_Report_Descriptor.FINGER5_Y_LOW_INDEX] + (buffer[(int)g_HID_Report_Descriptor.FINGER5_Y_HIGH_INDEX] << 8);

                    #region //Check point is in area and eliminate same point
                    // Unlike the touch-device path there is no 25-pixel test: every finger that
                    // checkPointInArea accepts is kept, up to two. Near-identical pairs are
                    // handled later by the 5-pixel test after warping.
                    for (int i = 0; i < Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]); i++)
                    {
                        if (checkPointInArea(screenPoint[i].X, screenPoint[i].Y))
                        {
                            realPoint[realPointCount].X = screenPoint[i].X;
                            realPoint[realPointCount].Y = screenPoint[i].Y;
                            screenPoint[i].X = 0;
                            screenPoint[i].Y = 0;
                            realPointCount++;
                        }
                        if (realPointCount >= 2)
                        {
                            break;
                        }
                    }
                    #endregion
                    // The filtered count goes into buffer[2], and later tests on this path read
                    // that byte for the pen count.
                    buffer[2] = realPointCount;
                    // No finger passed the area test. If the button is held and the cursor is
                    // under control, a left-up is sent and the flags are cleared. That keeps the
                    // release branch below from sending a second release for this same report.
                    if (realPointCount == 0)
                    {//When real point count = 0
                        // Without MOUSEEVENTF_MOVE, dx and dy are not used, so the release
                        // happens wherever the cursor already is.
                        INPUT[] TouchMode_Up = new INPUT[1];
                        TouchMode_Up[0].type = INPUT_MOUSE;
                        TouchMode_Up[0].mi.dx = (int)MouselastPoint.X;//2011-06-17  //2011-07-01
                        TouchMode_Up[0].mi.dy = (int)MouselastPoint.Y;//2011-06-17
                        TouchMode_Up[0].mi.mouseData = 0;
                        TouchMode_Up[0].mi.dwFlags = (uint)Win32Api.MOUSEEVENTF_LEFTUP;
                        TouchMode_Up[0].mi.time = 0;
                        TouchMode_Up[0].mi.dwExtraInfo = (IntPtr)0;
                        if (!MouseorPoint)
                        {
                            if (buttonDown && cursorControl)
                            {
                                // SendInput gets the element count and the size of one INPUT
                                // structure, as the Win32 call requires.
                                Win32Api.SendInput(1, TouchMode_Up, System.Runtime.InteropServices.Marshal.SizeOf(TouchMode_Up[0]));
                                cursorControl = false;
                                buttonDown = false;
                                RKeyFlag = false;
                            }
                        }
                    }
                }

                // Kept points continue here; a count of 0 goes to the release branch at the end.
                if (buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] > 0)
                {
                    LastPenX = realPoint[0].X;
                    LastPenY = realPoint[0].Y;
                    // The second pen is warped only when two points were kept; otherwise warpedX2
                    // and warpedY2 stay 0.
                    if (buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] >= 2)
                    {
                        x2 = realPoint[1].X;
                        y2 = realPoint[1].Y;
                        warpedX2 = x2;
                        warpedY2 = y2;
                        warper.warp((float)x2, (float)y2, ref warpedX2, ref warpedY2);
                    }
                    warpedX = LastPenX;
                    warpedY = LastPenY;
                    warper.warp((float)LastPenX, (float)LastPenY, ref warpedX, ref warpedY);


                    // Log line: the byte at index 1, the count, and the warped first-pen position,
                    // taken before any band correction or clamping. The spacing is fixed text, not
                    // aligned columns.
                    display += (Convert.ToInt32(buffer[1]) & 0xFF).ToString()
                                + "                 "
                                + (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) & 0xFF).ToString()
                                + "                 " + ((int)warpedX).ToString()
                                + "         " + ((int)warpedY).ToString()
                                + "   ";

                    if (buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] >= 2)
                    {
                        display = display + ((int)warpedX2).ToString()
                                    + "         " + ((int)warpedY2).ToString()
                                    + "   ";
                        // Two pens within 5 pixels of each other in both axes after warping count
                        // as one: the count drops to 1 and 'filter' is appended. Example:
                        // (500,400) and (504,403) merge, but (500,400) and (505,400) don't,
                        // because 5 is not below 5.
                        if (Math.Abs(warpedX2 - warpedX) < (int)5 && Math.Abs(warpedY2 - warpedY) < (int)5)
                        {
                            buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX] = 1;
                            display = display + "filter";
                        }
                    }

                    if (previous != display)
                    {//Use to judge position was changed or not
                        if ((IntoCalibration) && !cursorControl)
                        {//Bkank now
                            calibrationstate();
                        }
                        else if (!IntoCalibration)
                        {
                            // wPx and wPy record the warp output before the edge tests and band
                            // correction on this path.
                            wPx = warpedX;
                            wPy = warpedY;
                            // First report of a contact. An edge hit sets one flag and buttonDown,
                            // then returns without sending any input, so the release branch sees
                            // buttonDown and turns the flag into a side message. Here the edge
                            // tests run on uncorrected positions, because this path applies the
                            // band correction afterward.
                            if (!cursorControl)
                            {
                                RightSideFlag = LeftSideFlag = TopSideFlag = BottomSideFlag = false;
                                if (warpedX >= screenWidth)
                                {
                                    warpedX = screenWidth;
                                    RightSideFlag = true;
                                    buttonDown = true;
                                    return;
                                }
                                else if (warpedX <= 0)
                                {
                                    warpedX = 0;
                                    LeftSideFlag = true;
                                    buttonDown = true;
                                    return;
                                }
                                else if (warpedY >= screenHeight)
                                {
                                    warpedY = screenHeight;
                                    BottomSideFlag = true;
                                    buttonDown = true;
                                    return;
                                }
                                else if (warpedY <= 0)
                                {
                                    warpedY = 0;
                                    TopSideFlag = true;
                                    buttonDown = true;
                                    return;
                                }

                                // Two inputs are sent together: an absolute move to the corrected
                                // position, then a left-button press at that spot.
                                INPUT[] MouseDown = new INPUT[2];
                                MouseDown[0].type = INPUT_MOUSE;
                                MouseDown[0].mi.mouseData = 0;
                                // Band correction for the first pen with the same region rules as
                                // the touch-device path, applied before the move coordinates are
                                // computed.
                                if (!frontceilingflag)
                                {
                                    if (WHRation >= 2.3)
                                    {
                                        if ((warpedX >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY <= ((int)screenHeight - (URRange * (screenHeight * calibrationMargin)))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                            offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                            offsetYPoint4 = oriY - (screenHeight - (screenHeight * calibrationMargin));

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, K3, ref oriX, ref oriY);
                                            offsetXPoint4Max = oriX - offsetXPoint4;
                                            offsetYPoint4Max = oriY - offsetYPoint4;

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY, K3, ref oriX, ref oriY);
                                            offsetXPoint4Min = oriX - offsetXPoint4;
                                            offsetYPoint4Min = oriY - offsetYPoint4;
                                            CorrectYPoint = offsetYPoint4Min + ((offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - (screenWidth * calibrationMargin))));

                                            CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - (screenWidth * calibrationMargin))));
                                            warpedX = CorrectXPoint;
                                            warpedY = CorrectYPoint - OffsetMax * Math.Abs(((warpedX) - (screenWidth - (screenWidth * calibrationMargin))) / (screenWidth * calibrationMargin));
                                        }
                                        else if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (2 * (screenHeight * calibrationMargin)))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3 = oriX - screenWidth * calibrationMargin;

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3Max = oriX - offsetXPoint3;

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3Min = oriX - offsetXPoint3;
                                            CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX;
                                            warpedX = CorrectXPoint;
                                        }
                                        else if ((warpedX >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY >= ((int)screenHeight - (3 * (screenHeight * calibrationMargin)))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4Max = oriX - offsetXPoint4;

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY, ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4Min = oriX - offsetXPoint4;
                                            CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - (screenWidth * calibrationMargin))));
                                            warpedX = CorrectXPoint;
                                        }
                                    }
                                }
                                else
                                {
                                    if (WHRation >= 2.3)
                                    {
                                        if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (CURRange * (screenHeight * calibrationMargin)))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                            offsetXPoint4 = oriX - screenWidth * calibrationMargin;
                                            offsetYPoint4 = oriY - (screenHeight - (screenHeight * calibrationMargin));

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, K3, ref oriX, ref oriY);
                                            offsetXPoint4Max = oriX - offsetXPoint4;
                                            offsetYPoint4Max = oriY - offsetYPoint4;

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, K3, ref oriX, ref oriY);
                                            offsetXPoint4Min = oriX - offsetXPoint4;
                                            offsetYPoint4Min = oriY - offsetYPoint4;
                                            CorrectYPoint = offsetYPoint4Min + ((offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * warpedX);

                                            CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * warpedX);
                                            warpedX = CorrectXPoint;
                                            warpedY = CorrectYPoint + OffsetMax * Math.Abs((warpedX - (screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                        }
                                        else if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY <= (3 * (screenHeight * calibrationMargin))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3 = oriX - screenWidth * calibrationMargin;

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3Max = oriX - offsetXPoint3;

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3Min = oriX - offsetXPoint3;
                                            CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX;
                                            warpedX = CorrectXPoint;
                                        }
                                        else if ((warpedX >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY <= (2 * (screenHeight * calibrationMargin))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4Max = oriX - offsetXPoint4;

                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY, ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4Min = oriX - offsetXPoint4;
                                            CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - (screenWidth * calibrationMargin))));
                                            warpedX = CorrectXPoint;
                                        }
                                    }
                                }
                                // Absolute SendInput coordinates run from 0 to 65535 across the
                                // primary screen. Example with screenWidth 1920: X 960 gives 960 *
                                // 65535 / 1920 = 32767.5, which the int cast truncates to 32767.
                                MouseDown[0].mi.dx = (int)(warpedX * 65535f / screenWidth);
                                MouseDown[0].mi.dy = (int)(warpedY * 65535f / screenHeight);
                                MouseDown[0].mi.dwFlags = (uint)(Win32Api.MOUSEEVENTF_MOVE | Win32Api.MOUSEEVENTF_ABSOLUTE);
                                MouseDown[0].mi.time = 0;
                                MouseDown[0].mi.dwExtraInfo = (IntPtr)0;

                                MouseDown[1].type = INPUT_MOUSE;
                                MouseDown[1].mi.dx = 0;
                                MouseDown[1].mi.dy = 0;
                                MouseDown[1].mi.mouseData = 0;
                                // The press carries no position of its own; it lands where the
                                // first input moved the cursor.
                                MouseDown[1].mi.dwFlags = (uint)Win32Api.MOUSEEVENTF_LEFTDOWN;
                                MouseDown[1].mi.time = 0;
                                MouseDown[1].mi.dwExtraInfo = (IntPtr)0;
                                if (!MouseorPoint)
                                {
                                    // The press is sent only for exactly one pen. A two-pen first
                                    // contact sends nothing, yet still sets cursorControl and
                                    // buttonDown below, so the next reports take the move branch.
                                    // A later single pen there is only moved, not pressed, unless
                                    // isMouseStopDown is set.
                                    if (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) == 1)
                                    {
                                        // Both inputs go in one SendInput call, so no other input
                                        // is interleaved between the move and the press.
                                        Win32Api.SendInput(2, MouseDown, System.Runtime.InteropServices.Marshal.SizeOf(MouseDown[0]));
                                        // MouselastPoint records where the press happened; the
                                        // zero-point release above fills its dx and dy from it.
                                        MouselastPoint.X = warpedX;
                                        MouselastPoint.Y = warpedY;
                                    }
                                }
                                cursorControl = true;
                                buttonDown = true;

                                // In MouseorPoint mode the second pen, if any, is corrected here
                                // with the same region rules. Both pens then go to
                                // SendDualLightPoint, or the first pen alone to SendLightPoint.
                                if (MouseorPoint)//Using touch output.xx
                                {
                                    if (buffer[2] >= 2)
                                    {
                                        if (!frontceilingflag)
                                        {
                                            if (WHRation >= 2.3)
                                            {
                                                if ((warpedX2 >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY2 <= ((int)screenHeight - (URRange * (screenHeight * calibrationMargin)))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                                    offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                                    offsetYPoint4 = oriY - (screenHeight - (screenHeight * calibrationMargin));

                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, K3, ref oriX, ref oriY);
                                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                                    offsetYPoint4Max = oriY - offsetYPoint4;

                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY2, K3, ref oriX, ref oriY);
                                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                                    CorrectYPoint = offsetYPoint4Min + ((offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - (screenWidth * calibrationMargin))));

                                                    CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - (screenWidth * calibrationMargin))));
                                                    warpedX2 = CorrectXPoint;
                                                    warpedY2 = CorrectYPoint - OffsetMax * Math.Abs(((warpedX2) - (screenWidth - (screenWidth * calibrationMargin))) / (screenWidth * calibrationMargin));
                                                }
                                                else if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 >= ((int)screenHeight - (2 * (screenHeight * calibrationMargin)))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3Max = oriX - offsetXPoint3;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX2;
                                                    warpedX2 = CorrectXPoint;
                                                }
                                                else if ((warpedX2 >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY2 >= ((int)screenHeight - (3 * (screenHeight * calibrationMargin)))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY2, ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                                    CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - (screenWidth * calibrationMargin))));
                                                    warpedX2 = CorrectXPoint;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (WHRation >= 2.3)
                                            {
                                                if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 >= ((int)screenHeight - (CURRange * (screenHeight * calibrationMargin)))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                                    offsetXPoint4 = oriX - screenWidth * calibrationMargin;
                                                    offsetYPoint4 = oriY - (screenHeight - (screenHeight * calibrationMargin));
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, K3, ref oriX, ref oriY);
                                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                                    offsetYPoint4Max = oriY - offsetYPoint4;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, K3, ref oriX, ref oriY);
                                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                                    CorrectYPoint = offsetYPoint4Min + ((offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * warpedX2);
                                                    CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * warpedX2);
                                                    warpedX2 = CorrectXPoint;
                                                    warpedY2 = CorrectYPoint + OffsetMax * Math.Abs((warpedX2 - (screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                                }
                                                else if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 <= (3 * (screenHeight * calibrationMargin))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3Max = oriX - offsetXPoint3;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX2;
                                                    warpedX2 = CorrectXPoint;
                                                }
                                                else if ((warpedX2 >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY2 <= (2 * (screenHeight * calibrationMargin))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY2, ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                                    CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - (screenWidth * calibrationMargin))));
                                                    warpedX2 = CorrectXPoint;
                                                }
                                            }
                                        }
                                        // Light-point positions are truncated to whole pixels by
                                        // the int casts.
                                        Point pri = new Point((int)warpedX, (int)warpedY);
                                        Point sec = new Point((int)warpedX2, (int)warpedY2);
                                        SendDualLightPoint(pri, sec);
                                    }
                                    else
                                    {
                                        Point prm = new Point((int)warpedX, (int)warpedY);
                                        SendLightPoint(prm);
                                    }
                                }
                            }
                            else
                            {
                                // Move branch for an ongoing contact. isMousemove is set here and
                                // cleared in the release branch.
                                isMousemove = true;
                                INPUT[] MouseMove = new INPUT[1];
                                MouseMove[0].type = INPUT_MOUSE;
                                MouseMove[0].mi.mouseData = 0;
                                // Each report is corrected afresh from the warp output, with the
                                // same region rules as the first-contact branch.
                                if (!frontceilingflag)
                                {
                                    if (WHRation >= 2.3)
                                    {
                                        if ((warpedX >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY <= ((int)screenHeight - (URRange * (screenHeight * calibrationMargin)))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                            offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                            offsetYPoint4 = oriY - (screenHeight - (screenHeight * calibrationMargin));
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, K3, ref oriX, ref oriY);
                                            offsetXPoint4Max = oriX - offsetXPoint4;
                                            offsetYPoint4Max = oriY - offsetYPoint4;
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY, K3, ref oriX, ref oriY);
                                            offsetXPoint4Min = oriX - offsetXPoint4;
                                            offsetYPoint4Min = oriY - offsetYPoint4;
                                            CorrectYPoint = offsetYPoint4Min + ((offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - (screenWidth * calibrationMargin))));
                                            CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - (screenWidth * calibrationMargin))));
                                            warpedX = CorrectXPoint;
                                            warpedY = CorrectYPoint - OffsetMax * Math.Abs(((warpedX) - (screenWidth - (screenWidth * calibrationMargin))) / (screenWidth * calibrationMargin));
                                        }
                                        else if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (2 * (screenHeight * calibrationMargin)))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3 = oriX - screenWidth * calibrationMargin;
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3Max = oriX - offsetXPoint3;
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3Min = oriX - offsetXPoint3;
                                            CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX;
                                            warpedX = CorrectXPoint;
                                        }
                                        else if ((warpedX >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY >= ((int)screenHeight - (3 * (screenHeight * calibrationMargin)))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4Max = oriX - offsetXPoint4;
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY, ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4Min = oriX - offsetXPoint4;
                                            CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - (screenWidth * calibrationMargin))));
                                            warpedX = CorrectXPoint;
                                        }
                                    }
                                }
                                else
                                {
                                    if (WHRation >= 2.3)
                                    {
                                        if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY >= ((int)screenHeight - (CURRange * (screenHeight * calibrationMargin)))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                            offsetXPoint4 = oriX - screenWidth * calibrationMargin;
                                            offsetYPoint4 = oriY - (screenHeight - (screenHeight * calibrationMargin));
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, K3, ref oriX, ref oriY);
                                            offsetXPoint4Max = oriX - offsetXPoint4;
                                            offsetYPoint4Max = oriY - offsetYPoint4;
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, K3, ref oriX, ref oriY);
                                            offsetXPoint4Min = oriX - offsetXPoint4;
                                            offsetYPoint4Min = oriY - offsetYPoint4;
                                            CorrectYPoint = offsetYPoint4Min + ((offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * warpedX);
                                            CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * warpedX);
                                            warpedX = CorrectXPoint;
                                            warpedY = CorrectYPoint + OffsetMax * Math.Abs((warpedX - (screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                        }
                                        else if ((warpedX <= (int)(screenWidth * calibrationMargin)) && (warpedY <= (3 * (screenHeight * calibrationMargin))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3 = oriX - screenWidth * calibrationMargin;
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY, ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3Max = oriX - offsetXPoint3;
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY, ActiveLeftK, ref oriX, ref oriY);
                                            offsetXPoint3Min = oriX - offsetXPoint3;
                                            CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX;
                                            warpedX = CorrectXPoint;
                                        }
                                        else if ((warpedX >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY <= (2 * (screenHeight * calibrationMargin))))
                                        {
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY, ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4Max = oriX - offsetXPoint4;
                                            TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY, ActiveRightK, ref oriX, ref oriY);
                                            offsetXPoint4Min = oriX - offsetXPoint4;
                                            CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX - (screenWidth - (screenWidth * calibrationMargin))));
                                            warpedX = CorrectXPoint;
                                        }
                                    }
                                }
                                // Target of the plain move, scaled to the 0 to 65535 range as for
                                // the press.
                                MouseMove[0].mi.dx = (int)(warpedX * 65535f / screenWidth);
                                MouseMove[0].mi.dy = (int)(warpedY * 65535f / screenHeight);

                                // Dwell check: while the cursor stays within 5 pixels of RKeyPoint
                                // in both axes, XP_RKey_timer keeps running. A larger move stops
                                // it and makes the current position the new anchor. Example:
                                // anchor (500,300) and cursor (503,296) keep the timer running;
                                // (507,300) stops it and moves the anchor to (507,300).
                                if ((Math.Abs(RKeyPoint.X - warpedX) <= 5) && (Math.Abs(RKeyPoint.Y - warpedY) <= 5))
                                {
                                    XP_RKey_timer.Enabled = true;
                                    XP_RKey_timer.Start();
                                }
                                else
                                {
                                    XP_RKey_timer.Enabled = false;
                                    XP_RKey_timer.Stop();

                                    RKeyPoint.X = warpedX;
                                    RKeyPoint.Y = warpedY;
                                }

                                MouseMove[0].mi.dwFlags = (uint)(Win32Api.MOUSEEVENTF_MOVE | Win32Api.MOUSEEVENTF_ABSOLUTE);
                                MouseMove[0].mi.time = 0;
                                MouseMove[0].mi.dwExtraInfo = (IntPtr)0;
                                // Output depends on the pen count, which is 1 or 2 here. With one
                                // pen a plain move is sent, unless a second pen earlier released
                                // the button (isMouseStopDown); in that case a move plus a left
                                // press resumes the drag and the flag is cleared. With two pens a
                                // left release is sent and isMouseStopDown is set.
                                if (!MouseorPoint)
                                {
                                    if (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) == 1)
                                    {
                                        if (isMouseStopDown)
                                        {
                                            INPUT[] mouseEventXpDrag = new INPUT[2];
                                            mouseEventXpDrag[0].type = INPUT_MOUSE;
                                            mouseEventXpDrag[0].mi.mouseData = 0;
                                            mouseEventXpDrag[0].mi.dx = (int)(warpedX * 65535f / screenWidth);
                                            mouseEventXpDrag[0].mi.dy = (int)(warpedY * 65535f / screenHeight);
                                            mouseEventXpDrag[0].mi.dwFlags = (uint)(Win32Api.MOUSEEVENTF_MOVE | Win32Api.MOUSEEVENTF_ABSOLUTE);
                                            mouseEventXpDrag[0].mi.time = 0;
                                            mouseEventXpDrag[0].mi.dwExtraInfo = (IntPtr)0;

                                            mouseEventXpDrag[1].type = INPUT_MOUSE;
                                            mouseEventXpDrag[1].mi.dx = 0;
                                            mouseEventXpDrag[1].mi.dy = 0;
                                            mouseEventXpDrag[1].mi.mouseData = 0;
                                            mouseEventXpDrag[1].mi.dwFlags = (uint)(Win32Api.MOUSEEVENTF_LEFTDOWN);
                                            mouseEventXpDrag[1].mi.time = 0;
                                            mouseEventXpDrag[1].mi.dwExtraInfo = (IntPtr)0;

                                            // Move and press go in one call, so the press lands
                                            // exactly at the new position.
                                            Win32Api.SendInput(2, mouseEventXpDrag, System.Runtime.InteropServices.Marshal.SizeOf(mouseEventXpDrag[0]));
                                            isMouseStopDown = false;
                                        }
                                        else
                                        {
                                            Win32Api.SendInput(1, MouseMove, System.Runtime.InteropServices.Marshal.SizeOf(MouseMove[0]));
                                        }
                                    }
                                    else if (Convert.ToInt32(buffer[(int)g_HID_Report_Descriptor.FINGER_COUNT_INDEX]) == 2)
                                    {
                                        INPUT[] mouseEventXp = new INPUT[1];
                                        mouseEventXp[0].type = INPUT_MOUSE;
                                        mouseEventXp[0].mi.dx = 0;
                                        mouseEventXp[0].mi.dy = 0;
                                        mouseEventXp[0].mi.mouseData = 0;
                                        mouseEventXp[0].mi.dwFlags = (uint)Win32Api.MOUSEEVENTF_LEFTUP;
                                        mouseEventXp[0].mi.time = 0;
                                        mouseEventXp[0].mi.dwExtraInfo = (IntPtr)0;
                                        // The release is sent again on every two-pen report while
                                        // both pens stay down, and isMouseStopDown stays true
                                        // until one pen remains.
                                        Win32Api.SendInput(1, mouseEventXp, System.Runtime.InteropServices.Marshal.SizeOf(mouseEventXp[0]));
                                        isMouseStopDown = true;
                                    }
                                }
                                // buttonDown is set on every move report, so the release branch
                                // runs after any contact that reached this branch, even one that
                                // only sent two-pen releases.
                                buttonDown = true;
                                // MouseorPoint mode: the second pen is corrected and both pens go
                                // to the light-point calls, as on the first-contact branch.
                                if (MouseorPoint)//Using touch output....xx
                                {
                                    if (buffer[2] >= 2)
                                    {
                                        if (!frontceilingflag)
                                        {
                                            if (WHRation >= 2.3)
                                            {
                                                if ((warpedX2 >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY2 <= ((int)screenHeight - (URRange * (screenHeight * calibrationMargin)))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                                    offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                                    offsetYPoint4 = oriY - (screenHeight - (screenHeight * calibrationMargin));
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, K3, ref oriX, ref oriY);
                                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                                    offsetYPoint4Max = oriY - offsetYPoint4;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY2, K3, ref oriX, ref oriY);
                                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                                    CorrectYPoint = offsetYPoint4Min + ((offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - (screenWidth * calibrationMargin))));
                                                    CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - (screenWidth * calibrationMargin))));
                                                    warpedX2 = CorrectXPoint;
                                                    warpedY2 = CorrectYPoint - OffsetMax * Math.Abs(((warpedX2) - (screenWidth - (screenWidth * calibrationMargin))) / (screenWidth * calibrationMargin));
                                                }
                                                else if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 >= ((int)screenHeight - (2 * (screenHeight * calibrationMargin)))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3Max = oriX - offsetXPoint3;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX2;
                                                    warpedX2 = CorrectXPoint;
                                                }
                                                else if ((warpedX2 >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY2 >= ((int)screenHeight - (3 * (screenHeight * calibrationMargin)))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY2, ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                                    CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - (screenWidth * calibrationMargin))));
                                                    warpedX2 = CorrectXPoint;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (WHRation >= 2.3)
                                            {
                                                if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 >= ((int)screenHeight - (CURRange * (screenHeight * calibrationMargin)))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), K3, ref oriX, ref oriY);
                                                    offsetXPoint4 = oriX - screenWidth * calibrationMargin;
                                                    offsetYPoint4 = oriY - (screenHeight - (screenHeight * calibrationMargin));
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, K3, ref oriX, ref oriY);
                                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                                    offsetYPoint4Max = oriY - offsetYPoint4;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, K3, ref oriX, ref oriY);
                                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                                    offsetYPoint4Min = oriY - offsetYPoint4;
                                                    CorrectYPoint = offsetYPoint4Min + ((offsetYPoint4Max - offsetYPoint4Min) / (screenWidth * calibrationMargin) * warpedX2);
                                                    CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * warpedX2);
                                                    warpedX2 = CorrectXPoint;
                                                    warpedY2 = CorrectYPoint + OffsetMax * Math.Abs((warpedX2 - (screenWidth * calibrationMargin)) / (screenWidth * calibrationMargin));
                                                }
                                                else if ((warpedX2 <= (int)(screenWidth * calibrationMargin)) && (warpedY2 <= (3 * (screenHeight * calibrationMargin))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, (int)screenHeight - (screenHeight * calibrationMargin), ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3 = oriX - screenWidth * calibrationMargin;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth * calibrationMargin, warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3Max = oriX - offsetXPoint3;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, 0, (int)warpedY2, ActiveLeftK, ref oriX, ref oriY);
                                                    offsetXPoint3Min = oriX - offsetXPoint3;
                                                    CorrectXPoint = offsetXPoint3Min + (offsetXPoint3Max - offsetXPoint3Min) / (screenWidth * calibrationMargin) * warpedX2;
                                                    warpedX2 = CorrectXPoint;
                                                }
                                                else if ((warpedX2 >= (int)(screenWidth - (screenWidth * calibrationMargin))) && (warpedY2 <= (2 * (screenHeight * calibrationMargin))))
                                                {
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)screenHeight - (screenHeight * calibrationMargin), ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4 = oriX - (screenWidth - (screenWidth * calibrationMargin));
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, screenWidth, warpedY2, ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4Max = oriX - offsetXPoint4;
                                                    TestDistortionCorrection((int)screenWidth, (int)screenHeight, 0, 0, (screenWidth - (screenWidth * calibrationMargin)), (int)warpedY2, ActiveRightK, ref oriX, ref oriY);
                                                    offsetXPoint4Min = oriX - offsetXPoint4;
                                                    CorrectXPoint = offsetXPoint4Min + ((offsetXPoint4Max - offsetXPoint4Min) / (screenWidth * calibrationMargin) * (warpedX2 - (screenWidth - (screenWidth * calibrationMargin))));
                                                    warpedX2 = CorrectXPoint;
                                                }
                                            }
                                        }
                                        Point pri = new Point((int)warpedX, (int)warpedY);
                                        Point sec = new Point((int)warpedX2, (int)warpedY2);
                                        SendDualLightPoint(pri, sec);
                                    }
                                    else
                                    {
                                        Point prm = new Point((int)warpedX, (int)warpedY);
                                        SendLightPoint(prm);
                                    }
                                }
                            }
                        }

                        previous = display;

                        // list box auto refresh
                        if (listBox2.Items.Count >= 200)
                        {
                            // Same 200-entry limit and four-digit prefix as on the touch-device
                            // path.
                            listBox2.Items.Clear();
                            display = (string.Format("{0:0000}    ", listBox2.Items.Count) + display);
                            listBox2.Items.Insert(0, display);
                        }
                        else
                        {
                            // The prefix is the entry count before insertion; the newest entry
                            // goes on top.
                            display = (string.Format("{0:0000}    ", listBox2.Items.Count) + display);
                            listBox2.Items.Insert(0, display);
                        }
                    }
                }
                else
                {
                    #region//Outside of area or finger was lifted
                    // Release branch for the mouse path, reached when no point was kept. It acts
                    // only when buttonDown is set. WindowsHookSample.MouseHook.Enabled is switched
                    // off and isMousemove cleared before anything else.
                    if (buttonDown)
                    {
                        WindowsHookSample.MouseHook.Enabled = false;
                        isMousemove = false;

                        // Both windows are looked up by title, and each side message goes to both
                        // handles.
                        IntPtr lightPenIIIHandle = FindWindow(null, "LightPenIII");
                        IntPtr lightPenLiteHandle = FindWindow(null, "LightPen3_Lite");

                        // An edge flag from the first-contact report becomes a side message.
                        // buttonDown is cleared without sending a release, since that report
                        // returned before any press was sent.
                        if (RightSideFlag && !TopSideFlag && !BottomSideFlag)
                        {
                            SendMessage(lightPenIIIHandle, WM_RIGHTSIDE, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(lightPenLiteHandle, WM_RIGHTSIDE, IntPtr.Zero, IntPtr.Zero);
                            RightSideFlag = false;
                            buttonDown = false;
                            return;
                        }
                        else if (LeftSideFlag && !TopSideFlag && !BottomSideFlag)
                        {
                            SendMessage(lightPenIIIHandle, WM_LEFTSIDE, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(lightPenLiteHandle, WM_LEFTSIDE, IntPtr.Zero, IntPtr.Zero);
                            LeftSideFlag = false;
                            buttonDown = false;
                            return;
                        }
                        else if (TopSideFlag && !RightSideFlag && !LeftSideFlag)
                        {
                            SendMessage(lightPenIIIHandle, WM_TOPSIDE, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(lightPenLiteHandle, WM_TOPSIDE, IntPtr.Zero, IntPtr.Zero);
                            TopSideFlag = false;
                            buttonDown = false;
                            return;
                        }
                        else if (BottomSideFlag && !RightSideFlag && !LeftSideFlag)
                        {
                            SendMessage(lightPenIIIHandle, WM_BOTTOMSIDE, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(lightPenLiteHandle, WM_BOTTOMSIDE, IntPtr.Zero, IntPtr.Zero);
                            BottomSideFlag = false;
                            buttonDown = false;
                            return;
                        }
                        else
                        {
                            // No edge: every flag is cleared and the left release follows.
                            RightSideFlag = LeftSideFlag = TopSideFlag = BottomSideFlag = false;
                        }
                        // Left release without MOUSEEVENTF_MOVE, so it happens at the cursor's
                        // current position; dx and dy are 0 and not used.
                        INPUT[] MouseUp = new INPUT[1];
                        MouseUp[0].type = INPUT_MOUSE;
                        MouseUp[0].mi.dx = 0;
                        MouseUp[0].mi.dy = 0;
                        MouseUp[0].mi.mouseData = 0;
                        MouseUp[0].mi.dwFlags = (uint)Win32Api.MOUSEEVENTF_LEFTUP;
                        MouseUp[0].mi.time = 0;
                        MouseUp[0].mi.dwExtraInfo = (IntPtr)0;

                        // In MouseorPoint mode no release is sent, but the flags below are still
                        // cleared.
                        if (!MouseorPoint)
                        {
                            Win32Api.SendInput(1, MouseUp, System.Runtime.InteropServices.Marshal.SizeOf(MouseUp[0]));
                        }
                        // Reset so the next kept point is treated as first contact and the release
                        // is not repeated on the next empty report.
                        cursorControl = false;
                        buttonDown = false;
                        RKeyFlag = false;
                    }
                    else if (MouseorPoint)//Using touch output.xx
                    {
                        IntPtr whiteBoardHandle = FindWindow(null, "Dual Pen White Board");
                        SendMessage(whiteBoardHandle, WM_AP, IntPtr.Zero, IntPtr.Zero);
                    }
                    #endregion
                }
                #endregion
            }
        }
        #endregion
    }
}
