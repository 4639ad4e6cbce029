/*
 * Compares two same-sized bitmaps byte by byte, either grading how much they differ (findValue) or
 * thresholding the difference into a black and white mask held in the shared `result` bitmap
 * (analysisImage_v3). eatSuperStar and findCenterPoint_v2 both read `result` into the shared
 * resultRGBData array, change the array and write it back through setResultRGB, so they see
 * whatever mask was stored last. findCenterPoint_v2 finds white blobs in that mask, blacks each
 * one out so the scan does not find it again, and counts the centres that pass two checks. The
 * calibration menu builds a borderless full-screen form with five target images and starts
 * AutoCalibrationTimer; Escape or IRClose puts the device back into mode 1. The preview handlers
 * reopen the HID device and request a grid of tiles, with the request bytes depending on
 * shutteropen and the dialog's settings.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.IO;
using System.Management;
using System.Windows.Forms;

namespace ObdaNor
{
    public partial class MainForm : Form
    {
        #region Image_Process
        /// <summary>
        /// Scans the search window of the mask in `result` row by row for white pixels. For each
        /// one it measures a vertical run down from it, then a horizontal span across the middle of
        /// that run. A blob is accepted only when both spans reach maxValue. An accepted blob is
        /// erased from resultRGBData and its centre is checked. The scan stops early once more than
        /// five centres have passed.
        /// </summary>
        private void findCenterPoint_v2()
        {
            // The counter restarts on every call, so it counts only the centres found in this
            // pass.
            totalCenterPoint = 0;
            // Works on an int array copy of the mask, indexed [x, y, channel], instead of locking
            // the bitmap for each pixel.
            resultRGBData = getRGBData(result);
            int blackDot;
            for (int searchY = 0; searchY < maxYSearch; searchY++)
                for (int searchX = minXSearch; searchX < maxXSearch; searchX++)
                {
                    // The spans and the start flag are reset for every pixel, so no measurement
                    // carries over from the previous candidate.
                    maxX = 0;
                    maxY = 0;
                    blackDot = 0;
                    isStartXValue = false;
                    // A pixel counts as white only when all three channels are 255.
                    // analysisImage_v3 thresholds each channel on its own, so a pixel such as
                    // (255, 0, 255) counts as dark here.
                    if (resultRGBData[searchX, searchY, 0] == 255 && resultRGBData[searchX, searchY, 1] == 255 && resultRGBData[searchX, searchY, 2] == 255)
                    {
                        startPoint = new Point(searchX, searchY);
                        
                        //垂直找点
                        movY = startPoint.Y;
                        // Walks down at most keyValue rows. blackDot counts the non-white pixels,
                        // and more than 10 of them end the walk, so a column with short dark
                        // breaks still measures as one spot. endPoint is left on the last white
                        // row, which is at least the start pixel.
                        while (movY < startPoint.Y + keyValue && movY < _noPointSource.Height)
                        {
                            if (resultRGBData[searchX, movY, 0] == 255 && resultRGBData[searchX, movY, 1] == 255 && resultRGBData[searchX, movY, 2] == 255)
                            {
                                maxY = maxY + 1;
                                endPoint = new Point(searchX, movY);
                            }
                            else
                                blackDot++;
                            if (blackDot > 10)
                                break;
                            movY++;
                        }

                        //水平找點
                        movX = startPoint.X - keyValue / 2;
                        // The horizontal window is keyValue wide and centred on the start column.
                        // It is clamped to the image on both sides and, unlike the vertical walk,
                        // it never stops early on dark pixels.
                        while (movX < startPoint.X + keyValue / 2 && movX >= 0 && movX < (_noPointSource.Width))
                        {
                            // Samples the row halfway down the vertical run. maxX counts every
                            // white pixel in the window, not one unbroken run, and endXPoint ends
                            // on the last white pixel found.
                            if (resultRGBData[movX, (startPoint.Y + endPoint.Y) / 2, 0] == 255 && resultRGBData[movX, (startPoint.Y + endPoint.Y) / 2, 1] == 255 && resultRGBData[movX, (startPoint.Y + endPoint.Y) / 2, 2] == 255)
                            {
                                // startX keeps the first white column met while moving right,
                                // giving the left edge of the span.
                                if (isStartXValue != true)
                                {
                                    startX = movX;
                                    isStartXValue = true;
                                }
                                maxX = maxX + 1;
                                endXPoint = new Point(movX, (startPoint.Y + endPoint.Y) / 2);
                            }
                            movX++;
                        }
                        // Blobs must be at least 10 pixels in each direction when maxAnalysisValue
                        // is 5 or 7, and 20 pixels otherwise.
                        if (maxAnalysisValue == 5 || maxAnalysisValue == 7)
                            maxValue = 10;
                        else
                            maxValue = 20;
                        // When the middle row holds no white pixel, maxX stays 0 and the candidate
                        // is rejected, so values of startX and endXPoint left over from an earlier
                        // pixel are never used.
                        if (maxX >= maxValue && maxY >= maxValue)
                        {
                            #region 刪除雜點
                            // Gathers every white pixel in a box 200 pixels wide, centred on the
                            // start column and running 150 rows down from the start row. The box
                            // edges are not clamped to the image.
                            int noiseRange = 100;
                            List<Point> noiseRangeData = new List<Point>();
                            for (int x = startPoint.X - noiseRange; x < startPoint.X + noiseRange; x++)
                            {
                                for (int y = startPoint.Y; y < startPoint.Y + noiseRange * 1.5; y++)
                                {
                                    if (resultRGBData[x, y, 0] == 255 && resultRGBData[x, y, 1] == 255 && resultRGBData[x, y, 2] == 255)
                                    {
                                        noiseRangeData.Add(new Point(x, y));
                                    }
                                }
                            }
                            sortRectPoint(noiseRangeData, totalCenterPoint);
                            #endregion
                            #region 反轉矩區域
                            // Blacks out the blob plus a margin of maxValue on the left, right and
                            // bottom. For example, with startX 100, endXPoint.X 121, startPoint.Y
                            // 50, endPoint.Y 70 and maxValue 20, it clears columns 80 to 140 and
                            // rows 50 to 89. Later scanning then skips the blob.
                            for (int x = startX - maxValue; x < endXPoint.X + maxValue; x++)
                            {
                                for (int y = startPoint.Y; y < endPoint.Y + maxValue; y++)
                                {
                                    // Keeps writes inside the array. Column 0 is excluded by the
                                    // strict x > 0 test, and y needs no lower check because it
                                    // starts at the blob's own row.
                                    if (x > 0 && x < (_noPointSource.Width) && y < _noPointSource.Height)
                                    {
                                        resultRGBData[x, y, 0] = 0;
                                        resultRGBData[x, y, 1] = 0;
                                        resultRGBData[x, y, 2] = 0;
                                    }
                                }
                            }
                            #endregion
                            // Writes the erased mask back into `result` after every accepted blob,
                            // so `result` and resultRGBData stay in step.
                            result = setResultRGB(resultRGBData);
                            // The centre is the integer midpoint of each span. For example, startX
                            // 100 and endXPoint.X 121 give 221 / 2 = 110.
                            centerX = Convert.ToInt32(((startX + endXPoint.X) / 2).ToString("0"));
                            centerY = Convert.ToInt32(((startPoint.Y + endPoint.Y) / 2).ToString("0"));
                            // A blob counts as a centre only when both checks pass. It has already
                            // been erased either way, so a rejected blob is not measured again.
                            if (checkPointInArea(centerX, centerY) && check_CenterPoints_Diatance(new Point(Convert.ToInt32(centerX), Convert.ToInt32(centerY))))
                            {
                                totalCenterPoint++;
                            }
                        }
                    }
                    // This break leaves only the inner column loop. Each later row still tests its
                    // first column, then breaks again.
                    if (totalCenterPoint > 5)
                        break;
                }
        }
        /// <summary>
        /// Turns an int array indexed [x, y, channel] back into a new 24-bit bitmap that the caller
        /// owns. Each value is cast to byte, so only its low 8 bits are kept.
        /// </summary>
        private unsafe Bitmap setResultRGB(int[,,] rgbData)
        {
            //建立空白 焦片
            int width = rgbData.GetLength(0);
            int height = rgbData.GetLength(1);
            // The array's first two dimensions set the width and height, so the output matches
            // whatever array was passed in.
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            //鎖定一個位圖數據
            System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            //Stride圖片一行資料,遞增值       
            int stride = bmpData.Stride;
            //Scan0用來儲存像素位置
            IntPtr Scan0 = bmpData.Scan0;
            //寬度*3
            int bufwidth = bitmap.Width * 3;
            //遞增值-實際寬度
            int ptr2step = stride - bufwidth;
            //unsafe轉換pointer指標
            byte* ptr = (byte*)(void*)Scan0;
            // Format24bppRgb stores each pixel in blue, green, red byte order. That is why channel
            // 2 is written first and channel 0 last.
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    *(ptr) = (byte)rgbData[j, i, 2];
                    ptr++;
                    *(ptr) = (byte)rgbData[j, i, 1];
                    ptr++;
                    *(ptr) = (byte)rgbData[j, i, 0];
                    ptr++;
                }
                // Each row is padded up to a multiple of 4 bytes. For example, a width of 641
                // needs 1923 bytes but has a stride of 1924, so one padding byte is skipped at the
                // end of each row.
                ptr = ptr + ptr2step;
            }
            //解除圖片鎖定
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }
        /// <summary>
        /// Grades how strongly two bitmaps differ and returns a value derived from that grade. It
        /// counts differing bytes at seven thresholds, checks how evenly those counts fall off,
        /// then combines the step where they level out with a noise offset and adds 60. Both
        /// bitmaps are read with the first one's width, height and stride, so they must be the same
        /// size.
        /// </summary>
        private unsafe int findValue(Bitmap bimage1, Bitmap bimage2)
        {
            //鎖定一個位圖數據
            System.Drawing.Imaging.BitmapData bitmapData1 = bimage1.LockBits(
                new System.Drawing.Rectangle(0, 0, bimage1.Width, bimage1.Height),
                 System.Drawing.Imaging.ImageLockMode.ReadWrite,
                 System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bitmapData2 = bimage2.LockBits(
            new System.Drawing.Rectangle(0, 0, bimage2.Width, bimage2.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly,
            System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            //Stride圖片一行資料,遞增值       
            int stride = bitmapData1.Stride;

            //Scan0用來儲存像素位置
            IntPtr Scan0_1 = bitmapData1.Scan0;
            IntPtr Scan0_2 = bitmapData2.Scan0;
            //寬度*3
            int bufwidth = bimage1.Width * 3;

            //遞增值-實際寬度
            int ptr2step = stride - bufwidth;

            int height = bimage1.Height;
            // count[0] to count[6] hold the number of bytes whose difference is above 1, 5, 10,
            // 15, 20, 25 and 30. A byte above 30 is counted in all seven, so the counts never
            // increase from one slot to the next.
            double[] count = new double[7];

            //unsafe轉換pointer指標
            byte* ptr1 = (byte*)(void*)Scan0_1;
            byte* ptr2 = (byte*)(void*)Scan0_2;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < bufwidth; j++)
                {
                    // Each colour byte is compared on its own, so a single pixel can add up to 3
                    // to each count.
                    if (Math.Abs(*ptr1 - *ptr2) > 1) count[0] += 1;
                    if (Math.Abs(*ptr1 - *ptr2) > 5) count[1] += 1;
                    if (Math.Abs(*ptr1 - *ptr2) > 10) count[2] += 1;
                    if (Math.Abs(*ptr1 - *ptr2) > 15) count[3] += 1;
                    if (Math.Abs(*ptr1 - *ptr2) > 20) count[4] += 1;
                    if (Math.Abs(*ptr1 - *ptr2) > 25) count[5] += 1;
                    if (Math.Abs(*ptr1 - *ptr2) > 30) count[6] += 1;

                    ptr1++;
                    ptr2++;
                }
                // Both pointers skip the same padding, which is taken from the first bitmap's
                // stride.
                ptr1 += ptr2step;
                ptr2 += ptr2step;
            }
            bimage1.UnlockBits(bitmapData1);
            bimage2.UnlockBits(bitmapData2);

            // GetUpperBound(0) of count is 6, so only ratio[1] to ratio[5] are filled, each as
            // count[i] / count[i+1]. A ratio stays 0 when its divisor is 0, and ratio[0] is always
            // 0.
            double[] ratio = new double[6];
            for (int i = 1; i < count.GetUpperBound(0); i++)
            {
                if (count[i + 1] != 0)
                {
                    ratio[i] = count[i] / count[i + 1];
                }
            }

            // The flag stays true only when no two neighbouring ratios from ratio[1] to ratio[5]
            // differ by more than 1.5, meaning the counts fall off evenly.
            bool quadratic = true; //判斷比值是否會上下更換
            double diff = 0;
            for (int i = 1; i < ratio.GetUpperBound(0); i++)
            {
                diff = Math.Abs(ratio[i] - ratio[i + 1]);
                if (diff > 1.5)
                {
                    quadratic = false;
                    break;
                }
            }
            int noise;
            // noise becomes 100 only when more than ten million bytes differ by more than 1 and
            // the fall-off is even. Otherwise it is 0.
            if (count[0] > 10000000 && quadratic != false) { noise = 100; }
            else { noise = 0; };
            double diff2;
            int k = 1;
            int smoothLikeFlag = 0;
            int result = 25;
            // Counts the neighbouring pairs from count[1] onward whose difference is under 30000.
            // The loop stops once two such pairs are found or when k reaches 4. k therefore always
            // ends at 2, 3 or 4, because the counter cannot reach 2 while k is still 1.
            for (; k < count.GetUpperBound(0); k++)
            {
                diff2 = Math.Abs(count[k] - count[k + 1]);
                if (diff2 < 30000) smoothLikeFlag++; //判別有幾筆差異小於30000
                if (smoothLikeFlag == 2 || k == 4) break; //當三個值非常接近時(檢查6個數值)或是數值大於30(k最大值為6筆)即中斷檢查
            }
            int temp = 0;
            // Applies only when some byte differs by more than 30 and count[0] is over 250 times
            // count[6]. The adjustment is 5 when k is 3 and 3 otherwise.
            if (count[6] != 0)
            {
                if ((k != 3) && ((count[0] / count[6]) > 250)) //判斷只在光重疊點在5,10出現呈線性關係時細微調整
                    temp += 3;//只有當落在36時才會出現這狀況

                if ((k == 3) && ((count[0] / count[6]) > 250))
                    temp += 5;//只有當落在36時才會出現這狀況
            }

            // Example: noise 0, k 3 and temp 5 give 15 - 5 = 10. noise 100 and k 4 give 120. When
            // noise is 100, temp is not applied.
            if (noise == 0)
            {
                result = noise + 5 * k - temp;
            }
            else if (noise == 100)
            {
                result = noise + 5 * k;
            }
            // When noise is 0 and no byte differs by more than 30, this overrides the value
            // computed above with 5.
            if (noise == 0 && count[6] == 0)
            {
                result = 5;
            }

            // The offset turns the grade into a pixel value. For example, 10 becomes 70, 120
            // becomes 180 and the override 5 becomes 65.
            result = result + 60;
            if (result <= 255)
                return result;  //轉換為像素值

            else
                return result % 255;  //轉換為像素值

        }
        /// <summary>
        /// Thresholds the difference between two same-sized bitmaps into the first bitmap in place,
        /// then stores that bitmap as `result`. The caller's bimage1 is overwritten and becomes the
        /// same object as `result`. The method always returns true.
        /// </summary>
        public unsafe bool analysisImage_v3(Bitmap bimage1, Bitmap bimage2)
        {
            //鎖定一個位圖數據
            System.Drawing.Imaging.BitmapData bitmapData1 = bimage1.LockBits(new System.Drawing.Rectangle(0, 0, bimage1.Width, bimage1.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bitmapData2 = bimage2.LockBits(
            new System.Drawing.Rectangle(0, 0, bimage2.Width, bimage2.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly,
            System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            //Stride圖片一行資料,遞增值       
            int stride = bitmapData1.Stride;

            //Scan0用來儲存像素位置
            IntPtr Scan0_1 = bitmapData1.Scan0;
            IntPtr Scan0_2 = bitmapData2.Scan0;
            //寬度*3
            int bufwidth = bimage1.Width * 3;

            //遞增值-實際寬度
            int ptr2step = stride - bufwidth;

            int height = bimage1.Height;
            //unsafe轉換pointer指標
            byte* ptr1 = (byte*)(void*)Scan0_1;
            byte* ptr2 = (byte*)(void*)Scan0_2;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < bufwidth; j++)
                {
                    // Each colour byte is thresholded on its own: 0 when it differs from the
                    // second image by less than maxAnalysisValue, 255 otherwise. For example, with
                    // maxAnalysisValue 20, a difference of 19 gives 0 and a difference of 20 gives
                    // 255.
                    int diff = Math.Abs(*ptr1 - *ptr2);

                    if (diff < maxAnalysisValue) *ptr1 = 0;
                    else *ptr1 = 255;

                    ptr1++;
                    ptr2++;
                }
                ptr1 += ptr2step;
                ptr2 += ptr2step;
            }
            bimage1.UnlockBits(bitmapData1);
            bimage2.UnlockBits(bitmapData2);

            // `result` points at bimage1 itself, not a copy, so later changes through either name
            // affect the same bitmap.
            result = bimage1;
            return true;
        }

        /// <summary>
        /// Returns a new bitmap scaled by iSize with high-quality interpolation, and leaves
        /// originBmp unchanged. The caller owns the result and must dispose it.
        /// </summary>
        public Bitmap picSizeChanged(Bitmap originBmp, double iSize)
        {
            // Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
            // number. For example, 640 at 0.25 gives 160. A factor that rounds either size to 0
            // makes the Bitmap constructor throw.
            int newWidth = Convert.ToInt32(originBmp.Width * iSize); //計算出被縮放後的高與寬
            int newHeight = Convert.ToInt32(originBmp.Height * iSize);

            // Bitmap(width, height) uses the default 32-bit ARGB format, unlike the 24-bit bitmaps
            // built elsewhere in this class.
            Bitmap retMap = new Bitmap(newWidth, newHeight); //建立縮放後的輸出Bitmap
            Graphics retG = Graphics.FromImage(retMap);
            //===設定retG的各項屬性來達到最好的縮放品質
            retG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            retG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            retG.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            retG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            //===開始把originBmp縮放繪製到retMap上
            retG.DrawImage(originBmp, new System.Drawing.Rectangle(0, 0, newWidth, newHeight), new System.Drawing.Rectangle(0, 0, originBmp.Width, originBmp.Height), GraphicsUnit.Pixel);

            retG.Dispose();

            return retMap;
        }
        /// <summary>
        /// Copies a bitmap into an array indexed [x, y, channel] with red at 0, green at 1 and blue
        /// at 2. This is the inverse of setResultRGB. Locking the bitmap as Format24bppRgb makes
        /// GDI+ convert other formats, so any alpha channel is dropped.
        /// </summary>
        public unsafe int[,,] getRGBData(Bitmap bimage)
        {
            //鎖定一個位圖數據
            System.Drawing.Imaging.BitmapData bitmapData = bimage.LockBits(new System.Drawing.Rectangle(0, 0, bimage.Width, bimage.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            //Stride圖片一行資料,遞增值       
            int stride = bitmapData.Stride;

            //Scan0用來儲存像素位置
            IntPtr Scan0 = bitmapData.Scan0;
            //寬度*3
            int bufwidth = bimage.Width * 3;

            //遞增值-實際寬度
            int ptr2step = stride - bufwidth;
            int height = bimage.Height;
            int width = bimage.Width;
            // x comes first, so callers index the array [column, row, channel].
            int[,,] out_array = new int[width, height, 3];
            //unsafe轉換pointer指標
            byte* ptr = (byte*)(void*)Scan0;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // The memory order is blue, green, red, so the first byte of each pixel goes
                    // into channel 2.
                    out_array[j, i, 2] = *(ptr);
                    ptr++;
                    out_array[j, i, 1] = *(ptr);
                    ptr++;
                    out_array[j, i, 0] = *(ptr);
                    ptr++;
                }
                ptr = ptr + ptr2step;
            }
            bimage.UnlockBits(bitmapData);
            return out_array;
        }
        /// <summary>
        /// Removes scattered white specks from `result`. It steps across the mask in blocks of
        /// starNum pixels and clears any block where dark pixels outnumber white ones by more than
        /// starSize. It works on resultRGBData and writes the result back to `result` at the end.
        /// </summary>
        private void eatSuperStar()
        {
            resultRGBData = getRGBData(result);
            int whiteDot = 0;
            int blackDot = 0;
            int starNums = starNum;
            // The step is starNum, so starNum must be positive; with 0 neither x nor y would
            // advance. Starting at 1 lets each window begin one pixel earlier, at index 0.
            for (int y = 1; y <= result.Height; y = y + starNums)
            {
                for (int x = 1; x <= result.Width; x = x + starNums)
                {
                    whiteDot = blackDot = 0;
                    // Each window spans columns x-1 to x+starNums-1 and rows y-1 to y+starNums, so
                    // it is starNums wide and starNums+2 tall. Neighbouring windows therefore
                    // overlap by two rows.
                    for (int new_y = y - 1; new_y <= y + starNums && new_y < result.Height; new_y++)
                    {
                        for (int new_x = x - 1; new_x < x + starNums && new_x < result.Width; new_x++)
                        {
                            if (resultRGBData[new_x, new_y, 0] == 255 && resultRGBData[new_x, new_y, 1] == 255 && resultRGBData[new_x, new_y, 2] == 255)
                            {
                                whiteDot += 1;
                            }
                            else
                            {
                                blackDot += 1;
                            }
                        }
                    }
                    // The division is integer division. For example, with starNum 4 and starSize
                    // 5, a window of 24 pixels with 2 white gives 22 / 2 = 11 and is cleared,
                    // while one with 4 white gives 20 / 4 = 5 and is kept. Windows with no white
                    // pixel are skipped, which also avoids dividing by zero.
                    if (whiteDot != 0 && (blackDot / whiteDot) > starSize) //星點去除
                    {
                        for (int new_y = y - 1; new_y <= y + starNums && new_y < result.Height; new_y++)
                        {
                            for (int new_x = x - 1; new_x < x + starNums && new_x < result.Width; new_x++)
                            {
                                resultRGBData[new_x, new_y, 0] = resultRGBData[new_x, new_y, 1] = resultRGBData[new_x, new_y, 2] = 0;
                            }
                        }
                    }
                }
            }
            // The cleared mask replaces `result`, so a later findCenterPoint_v2 call sees the
            // specks removed.
            result = setResultRGB(resultRGBData);
        }
        #endregion
        #region ImageCalibration
        /// <summary>
        /// Escape is the only key handled. It closes the calibration form and puts the tray menu,
        /// cursor and device back into normal use. Any other key is ignored.
        /// </summary>
        private void ImageCalibrationForm_KeyDown(object sender, KeyEventArgs e)
        {
            switch ((int)e.KeyCode)
            {
                case (int)Keys.Escape:
                    // The tray menu is re-enabled first because it was disabled when the
                    // calibration form was built.
                    notifyIcon1.ContextMenuStrip.Enabled = true;
                    Cursor.Show();
                    ImageCalibrationForm.Close();
                    // The form is created again on each menu click, so it is disposed here rather
                    // than kept for reuse.
                    ImageCalibrationForm.Dispose();
                    cursorControl = true;
                    IntoCalibration = false;
                    // HID input is restarted before IRClose sends the device back to mode 1.
                    StartHID();
                    calibrationState = 0;
                    IRClose();
                    break;
            }
        }
        /// <summary>
        /// Clears shutteropen and IntoCalibration, reopens the HID device handle and switches the
        /// device to mode 1. PreLoadPreviewFullShrunkImage reads shutteropen when it builds its
        /// requests.
        /// </summary>
        public void IRClose()
        {
            shutteropen = false;
            IntoCalibration = false;

            // The device list is searched again so that ModeSwitch goes to a handle that was just
            // opened.
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 0x02);
            
            ModeSwitch(1);
        }
        /// <summary>
        /// Does the opposite of IRClose: it sets both flags, reopens the device and switches it to
        /// mode 4.
        /// </summary>
        public void IRopen()
        {
            shutteropen = true;
            IntoCalibration = true;
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 0x02);
            ModeSwitch(4);
        }
        /// <summary>
        /// Builds the full-screen calibration form and starts AutoCalibrationTimer. The two
        /// branches build the same form; they differ only in the dialog shown first. With
        /// ModuleCalibration set, the dialog offers only OK. Otherwise it offers OK and Cancel, and
        /// Cancel leaves everything unchanged.
        /// </summary>
        private void Menu_ImageCalibration_Click(object sender, EventArgs e)
        {
            if (ModuleCalibration)
            {
                DialogResult result = MessageBox.Show(AutoStr, "Info.", MessageBoxButtons.OK);
                if (result == DialogResult.OK)
                {
                    #region 顯示用的form
                    Rectangle bounds = new Rectangle();
                    bool b_DualScreen = false;
                    // A topmost, borderless, black form is created on each click, and it is
                    // disposed again when Escape is pressed.
                    ImageCalibrationForm = new Form();
                    ImageCalibrationForm.TopMost = true;
                    // The tray menu stays disabled until the Escape handler turns it back on.
                    notifyIcon1.ContextMenuStrip.Enabled = false;
                    IntoCalibration = true;
                    cursorControl = false;
                    target = new PictureBox();
                    target2 = new PictureBox();
                    target3 = new PictureBox();
                    target4 = new PictureBox();
                    target5 = new PictureBox();// 大光打點

                    if (b_DualScreen)
                    {
                        foreach (Screen var in Screen.AllScreens)
                        {
                            if (!var.Primary)
                            {
                                screenWidth = var.Bounds.Width;
                                screenHeight = var.Bounds.Height;
                            }
                        }
                    }
                    else
                    {
                        // The target positions below are fractions of these primary-screen sizes.
                        screenWidth = Screen.PrimaryScreen.Bounds.Width;
                        screenHeight = Screen.PrimaryScreen.Bounds.Height;
                    }
                    ImageCalibrationForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    ImageCalibrationForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                    ImageCalibrationForm.BackColor = System.Drawing.Color.Black;
                    #region resource image
                    // Each target loads the same embedded image into a separate Bitmap, so each
                    // PictureBox has its own image object.
                    System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

                    Stream myStream = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image = new Bitmap(myStream);

                    Stream myStream2 = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image2 = new Bitmap(myStream2);

                    Stream myStream3 = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image3 = new Bitmap(myStream3);

                    Stream myStream4 = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image4 = new Bitmap(myStream4);

                    Stream myStream5 = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image5 = new Bitmap(myStream5);
                    target.Height = target_image.Size.Height;
                    target.Width = target_image.Size.Width;
                    target.Image = target_image;

                    target2.Height = target_image2.Size.Height;
                    target2.Width = target_image2.Size.Width;
                    target2.Image = target_image2;

                    target3.Height = target_image3.Size.Height;
                    target3.Width = target_image3.Size.Width;
                    target3.Image = target_image3;

                    target4.Height = target_image4.Size.Height;
                    target4.Width = target_image4.Size.Width;
                    target4.Image = target_image4;

                    target5.Height = target_image5.Size.Height;
                    target5.Width = target_image5.Size.Width;
                    target5.Image = target_image5;

                    #endregion
                    // The first target is centred on the point calibrationMargin of the way in
                    // from the top-left corner. For example, on a 1920x1080 screen with a margin
                    // of 0.1 and a 100x100 image, its centre is at (192, 108) and its top-left
                    // corner at (142, 58).
                    target.Location = new System.Drawing.Point((int)(screenWidth * calibrationMargin) - target.Width / 2, (int)(screenHeight * (calibrationMargin)) - target.Height / 2);
                    // The second target mirrors the first across the vertical centre line. With
                    // the same numbers its corner is at 1920 - (192 + 50) = 1678.
                    target2.Location = new System.Drawing.Point((int)((screenWidth) - ((screenWidth * calibrationMargin) + (target2.Width / 2))), (int)(screenHeight * (calibrationMargin)) - target2.Height / 2);
                    target3.Location = new System.Drawing.Point((int)(screenWidth * calibrationMargin - target3.Width / 2), (int)((screenHeight) - ((screenHeight * calibrationMargin) + (target3.Height / 2))));
                    // The third and fourth targets mirror the top pair to the bottom, at y = 1080
                    // - (108 + 50) = 922. The fifth target is centred at a quarter of the width
                    // and half the height, which gives (430, 490) in the example.
                    target4.Location = new System.Drawing.Point((int)((screenWidth) - ((screenWidth * calibrationMargin) + (target4.Width / 2))), (int)((screenHeight) - ((screenHeight * calibrationMargin) + (target4.Height / 2))));
                    // 大光打點
                    target5.Location = new System.Drawing.Point((int)(screenWidth - (screenWidth * 0.75 + target5.Width / 2)), (int)((screenHeight) - (screenHeight * 0.5 + target5.Height / 2)));

                    // The label is set up with twice the default font size and is placed 40 pixels
                    // from the left, centred vertically. It is not added to the form's controls
                    // here.
                    DisplayText = new Label();
                    DisplayText.AutoSize = true;
                    DisplayText.Font = ChangeFontSize(DisplayText.Font, DisplayText.Font.Size * 2f);
                    DisplayText.BackColor = Color.White;
                    DisplayText.Text = "Processing...";
                    DisplayText.Width = DisplayText.Text.Length * DisplayText.Font.Height;
                    DisplayText.Location = new System.Drawing.Point(40, (int)(screenHeight / 2f - DisplayText.Size.Height / 2));
                    ImageCalibrationForm.Controls.Add(target);
                    ImageCalibrationForm.Controls.Add(target2);
                    ImageCalibrationForm.Controls.Add(target3);
                    ImageCalibrationForm.Controls.Add(target4);
                    ImageCalibrationForm.Controls.Add(target5);
                    ImageCalibrationForm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ImageCalibrationForm_KeyDown);
                    ImageCalibrationForm.Paint += new PaintEventHandler(ImageCalibrationForm_Paint);
                    // The form is shown before its bounds are set, because
                    // Screen.GetWorkingArea(form) measures the screen that the form is currently
                    // on.
                    ImageCalibrationForm.Show();
                    if (b_DualScreen)
                    {
                        foreach (Screen var in Screen.AllScreens)
                        {
                            if (!var.Primary)
                            {
                                ImageCalibrationForm.Left = Screen.PrimaryScreen.Bounds.Width;
                                bounds = Screen.GetWorkingArea(ImageCalibrationForm);
                            }
                        }
                    }
                    else
                    {
                        // The form is moved to the top-left, sized to the working area and then
                        // maximised, so it covers the whole screen.
                        bounds = Screen.GetWorkingArea(ImageCalibrationForm);
                        ImageCalibrationForm.Left = 0;
                    }
                    ImageCalibrationForm.Top = 0;
                    ImageCalibrationForm.Size = new Size(bounds.Width, bounds.Height);
                    ImageCalibrationForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                    #endregion

                    // The cursor stays hidden until the Escape handler shows it again.
                    Cursor.Hide();
                    // Closes another top-level window, looked up by its exact title, by sending it
                    // WM_CLOSE.
                    IntPtr lightPenIIIHandle = Win32Api.FindWindow(null, "LightPenIII");


                    Win32Api.SendMessage(lightPenIIIHandle, (uint)Win32Api.WindowMsg.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

                    // The timer is started last, so the form, targets and flags are all in place
                    // before its first tick.
                    AutoCalibrationTimer.Start();
                    
                }
            }
            else
            {
                // The same setup as above, reached only after the user confirms with OK.
                DialogResult result = MessageBox.Show(AutoStr, "Info.", MessageBoxButtons.OKCancel);
                if (result == DialogResult.OK)
                {
                    #region 顯示用的form
                    Rectangle bounds = new Rectangle();
                    bool b_DualScreen = false;
                    ImageCalibrationForm = new Form();
                    ImageCalibrationForm.TopMost = true;
                    notifyIcon1.ContextMenuStrip.Enabled = false;
                    IntoCalibration = true;
                    cursorControl = false;
                    target = new PictureBox();
                    target2 = new PictureBox();
                    target3 = new PictureBox();
                    target4 = new PictureBox();
                    target5 = new PictureBox(); // 大光打點

                    if (b_DualScreen)
                    {
                        foreach (Screen var in Screen.AllScreens)
                        {
                            if (!var.Primary)
                            {
                                screenWidth = var.Bounds.Width;
                                screenHeight = var.Bounds.Height;
                            }
                        }
                    }
                    else
                    {
                        screenWidth = Screen.PrimaryScreen.Bounds.Width;
                        screenHeight = Screen.PrimaryScreen.Bounds.Height;
                    }
                    ImageCalibrationForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    ImageCalibrationForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                    ImageCalibrationForm.BackColor = System.Drawing.Color.Black;
                    #region resource image
                    System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

                    Stream myStream = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image = new Bitmap(myStream);
                    Stream myStream2 = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image2 = new Bitmap(myStream2);

                    Stream myStream3 = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image3 = new Bitmap(myStream3);

                    Stream myStream4 = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image4 = new Bitmap(myStream4);

                    Stream myStream5 = myAssembly.GetManifestResourceStream("ObdaNor.Res.targrt100x100.png");
                    Bitmap target_image5 = new Bitmap(myStream5);

                    target.Height = target_image.Size.Height;
                    target.Width = target_image.Size.Width;
                    target.Image = target_image;

                    target2.Height = target_image2.Size.Height;
                    target2.Width = target_image2.Size.Width;
                    target2.Image = target_image2;

                    target3.Height = target_image3.Size.Height;
                    target3.Width = target_image3.Size.Width;
                    target3.Image = target_image3;

                    target4.Height = target_image4.Size.Height;
                    target4.Width = target_image4.Size.Width;
                    target4.Image = target_image4;

                    target5.Height = target_image5.Size.Height;
                    target5.Width = target_image5.Size.Width;
                    target5.Image = target_image5;
                    #endregion
                    target.Location = new System.Drawing.Point((int)(screenWidth * calibrationMargin) - target.Width / 2, (int)(screenHeight * (calibrationMargin)) - target.Height / 2);
                    target2.Location = new System.Drawing.Point((int)((screenWidth) - ((screenWidth * calibrationMargin) + (target2.Width / 2))), (int)(screenHeight * (calibrationMargin)) - target2.Height / 2);
                    target3.Location = new System.Drawing.Point((int)(screenWidth * calibrationMargin - target3.Width / 2), (int)((screenHeight) - ((screenHeight * calibrationMargin) + (target3.Height / 2))));
                    target4.Location = new System.Drawing.Point((int)((screenWidth) - ((screenWidth * calibrationMargin) + (target4.Width / 2))), (int)((screenHeight) - ((screenHeight * calibrationMargin) + (target4.Height / 2))));
                    // 大光打點
                    target5.Location = new System.Drawing.Point((int)(screenWidth - (screenWidth * 0.75 + target5.Width / 2)), (int)((screenHeight) - (screenHeight * 0.5 + target5.Height / 2)));

                    DisplayText = new Label();
                    DisplayText.AutoSize = true;
                    DisplayText.Font = ChangeFontSize(DisplayText.Font, DisplayText.Font.Size * 2f);
                    DisplayText.BackColor = Color.White;
                    DisplayText.Text = "Processing...";
                    DisplayText.Width = DisplayText.Text.Length * DisplayText.Font.Height;
                    DisplayText.Location = new System.Drawing.Point(40, (int)(screenHeight / 2f - DisplayText.Size.Height / 2));
                    ImageCalibrationForm.Controls.Add(target);
                    ImageCalibrationForm.Controls.Add(target2);
                    ImageCalibrationForm.Controls.Add(target3);
                    ImageCalibrationForm.Controls.Add(target4);
                    ImageCalibrationForm.Controls.Add(target5);
                    ImageCalibrationForm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ImageCalibrationForm_KeyDown);
                    ImageCalibrationForm.Paint += new PaintEventHandler(ImageCalibrationForm_Paint);
                    ImageCalibrationForm.Show();
                    if (b_DualScreen)
                    {
                        foreach (Screen var in Screen.AllScreens)
                        {
                            if (!var.Primary)
                            {
                                ImageCalibrationForm.Left = Screen.PrimaryScreen.Bounds.Width;
                                bounds = Screen.GetWorkingArea(ImageCalibrationForm);
                            }
                        }
                    }
                    else
                    {
                        bounds = Screen.GetWorkingArea(ImageCalibrationForm);
                        ImageCalibrationForm.Left = 0;
                    }
                    ImageCalibrationForm.Top = 0;
                    ImageCalibrationForm.Size = new Size(bounds.Width, bounds.Height);
                    ImageCalibrationForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                    #endregion

                    Cursor.Hide();
                    IntPtr lightPenIIIHandle = Win32Api.FindWindow(null, "LightPenIII");
                    Win32Api.SendMessage(lightPenIIIHandle, (uint)Win32Api.WindowMsg.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

                    AutoCalibrationTimer.Start();
                }
            }
        }
        #endregion

        #region IRpreview
        /// <summary>
        /// When the preview dialog closes, restores the exposure value saved before the preview,
        /// clears the preview flag and re-enables the tray menu. It then puts the device back into
        /// mode 1, just as IRClose does, but leaves shutteropen and IntoCalibration unchanged.
        /// </summary>
        private void FullpreviewDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            numeric_exposure.Value = tempPreviewExposureValue;
            b_IsPreviewOn = false;
            notifyIcon1.ContextMenuStrip.Enabled = true;
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 0x02);
            ModeSwitch(1);
        }

        /// <summary>
        /// Reopens the device and runs the preload pass before loading the preview image. Quick
        /// scan also starts the dialog's Scantimer.
        /// </summary>
        private void Fullpreviewform_btn_Fullpreview_Click(object sender, EventArgs e)
        {
            ListForHidDevice(CompareDevice, DeviceType_List.Text, GENERIC_WRITE | GENERIC_READ, OPEN_EXISTING, false, false, 0x02);
            // The preload runs first in both modes, so both loads begin after the same tile
            // requests.
            PreLoadPreviewFullShrunkImage();
            if (fullpreviewDialog.QuickScancheckBox.Checked)
            {
                LoadQuickPreviewFullShrunkImage();
                fullpreviewDialog.Scantimer.Start();
                
            }
            else
            {
                LoadPreviewFullShrunkImage();
            }
        }
        /// <summary>
        /// Sends one 64-byte request per tile for a 2 by 2 grid, with X at 0 and 80 and Y at 0 and
        /// 60, then reads 80 reports for each tile. LastPenX and LastPenY are fields, so the loops
        /// leave them at 160 and 120.
        /// </summary>
        private void PreLoadPreviewFullShrunkImage()
        {
            uint count = 0;
            int result = 0;
            byte[] buf = new byte[64];
            byte[] recv = new byte[64];
            int buf_index;
            int HListPoint;
            int XlistPoint;
            int XlistNum;

            Win32Api.OVERLAPPED ol;
            ol = new Win32Api.OVERLAPPED();
            ol.Offset = 0;
            ol.OffsetHigh = 0;
            // 480 / 4 = 120 with a step of 60 gives Y at 0 and 60; 640 / 4 = 160 with a step of 80
            // gives X at 0 and 80. That makes four requests in all.
            for (LastPenY = 0; LastPenY < 480 / 4; LastPenY += 60)
            {
                for (LastPenX = 0; LastPenX < 640 / 4; LastPenX += 80)
                {
                    // The first byte is 0x04, the same value that the read loop below accepts in
                    // replies.
                    buf[0] = 0x04;
                    // The mode byte follows shutteropen, which IRopen sets and IRClose clears.
                    buf[1] = shutteropen ? (byte)0x07 : (byte)0x03;
                    buf[2] = 0xff;
                    buf[3] = 0x03;
                    // 0x01 when the dialog's AE box is checked and 0x02 otherwise.
                    buf[4] = (fullpreviewDialog.AEcheckBox.Checked) ? (byte)0x01 : (byte)0x02;
                    // Only the low 8 bits of the exposure are sent. For example, 300 is sent as
                    // 44.
                    buf[5] = (byte)(decimal.ToInt32(numeric_exposure.Value) & 0xff);
                    buf[6] = (byte)0x00;
                    // The shift is arithmetic. For example, X 80 gives 76 >> 2 = 19 (0x13), while
                    // X 0 gives -4 >> 2 = -1, which is masked to 0xFF.
                    buf[7] = (byte)(((LastPenX - 4) >> 2) & 0xff);
                    // Y uses 7 bits with the top bit always set. For example, Y 60 gives 14 | 0x80
                    // = 0x8E, and Y 0 gives 0x7F | 0x80 = 0xFF.
                    buf[8] = (byte)((((LastPenY - 4) >> 2) & 0x7f) | 0x80);
                    // Clears bytes 9 to 63 before each write, so the rest of the 64-byte report is
                    // always zero.
                    for (buf_index = 9; buf_index < 64; buf_index++)
                        buf[buf_index] = (byte)0x00;
                    Win32Api.WriteFile(OpenHIDHandle, buf, 64, out count, IntPtr.Zero);
                    buf_index = 0;
                    HListPoint = 0;
                    XlistPoint = 0;
                    XlistNum = 0;
                    // Blocks until 80 reports starting with 0x04 arrive; any other report is
                    // skipped without counting, and a failed read ends the scan.
                    while (XlistNum < 80)
                    {
                        if (!Win32Api.ReadFile(OpenHIDHandle, recv, 64, out result, ref ol))
                        {
                            return;
                        }
                        // Each accepted report stands for 60 positions. 80 reports advance
                        // buf_index 4800 times, and it wraps at 80 into HListPoint, which matches
                        // the 80 by 60 tile size.
                        if (recv[0] == 0x04)
                        {
                            XlistNum += 1;
                            for (int m = 0; m < 60; m++)
                            {
                                buf_index += 1;
                                if (buf_index == 80)
                                {
                                    buf_index = 0;
                                    HListPoint += 1;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
