using System;

namespace AlvoNoCalibratorCSLibrary
{
    /// <summary>
    /// Perspective warp (3x3 homography) that maps a source quadrilateral, the calibration points
    /// seen by the camera, onto a destination quadrilateral on the screen. Corners are always
    /// given in the order top-left, top-right, bottom-left, bottom-right.
    /// </summary>
    public class Warper
    {
        private float[] srcX = new float[4];
        private float[] srcY = new float[4];
        private float[] dstX = new float[4];
        private float[] dstY = new float[4];

        // Row-major 3x3 matrix; identity until computeWarp succeeds.
        private double[] matrix = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

        /// <summary>
        /// Sets the screen corners: top-left, top-right, bottom-left, bottom-right.
        /// </summary>
        public void setDestination(float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3)
        {
            dstX[0] = x0; dstY[0] = y0;
            dstX[1] = x1; dstY[1] = y1;
            dstX[2] = x2; dstY[2] = y2;
            dstX[3] = x3; dstY[3] = y3;
        }

        /// <summary>
        /// Sets the camera corners: top-left, top-right, bottom-left, bottom-right.
        /// </summary>
        public void setSource(float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3)
        {
            srcX[0] = x0; srcY[0] = y0;
            srcX[1] = x1; srcY[1] = y1;
            srcX[2] = x2; srcY[2] = y2;
            srcX[3] = x3; srcY[3] = y3;
        }

        /// <summary>
        /// Computes the matrix from the current source and destination:
        /// (square to destination) * inverse(square to source).
        /// If either quadrilateral is degenerate the warp falls back to the identity.
        /// </summary>
        public void computeWarp()
        {
            double[] squareToSrc = squareToQuad(srcX, srcY);
            double[] squareToDst = squareToQuad(dstX, dstY);
            double[] srcToSquare = squareToSrc == null ? null : invert(squareToSrc);

            if (squareToDst == null || srcToSquare == null)
            {
                matrix = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                return;
            }
            matrix = multiply(squareToDst, srcToSquare);
        }

        /// <summary>
        /// Maps a camera point to the screen. A point on the vanishing line (w = 0) has no image;
        /// dstX and dstY are then left unchanged.
        /// </summary>
        public void warp(float srcX, float srcY, ref float dstX, ref float dstY)
        {
            double[] m = matrix;
            double w = m[6] * srcX + m[7] * srcY + m[8];
            if (w == 0)
            {
                return;
            }
            dstX = (float)((m[0] * srcX + m[1] * srcY + m[2]) / w);
            dstY = (float)((m[3] * srcX + m[4] * srcY + m[5]) / w);
        }

        /// <summary>
        /// Matrix that maps the unit square onto the quad: (0,0) to top-left, (1,0) to top-right,
        /// (0,1) to bottom-left, (1,1) to bottom-right (Heckbert, 1989). Null if degenerate.
        /// </summary>
        private static double[] squareToQuad(float[] x, float[] y)
        {
            // Walk the corners around the square: top-left, top-right, bottom-right, bottom-left.
            double x0 = x[0], y0 = y[0];
            double x1 = x[1], y1 = y[1];
            double x2 = x[3], y2 = y[3];
            double x3 = x[2], y3 = y[2];

            double dx1 = x1 - x2, dy1 = y1 - y2;
            double dx2 = x3 - x2, dy2 = y3 - y2;
            double dx3 = x0 - x1 + x2 - x3, dy3 = y0 - y1 + y2 - y3;

            double den = dx1 * dy2 - dx2 * dy1;
            if (den == 0)
            {
                return null;
            }
            // g and h are zero when the quad is a parallelogram (affine case).
            double g = (dx3 * dy2 - dx2 * dy3) / den;
            double h = (dx1 * dy3 - dx3 * dy1) / den;

            return new double[]
            {
                x1 - x0 + g * x1, x3 - x0 + h * x3, x0,
                y1 - y0 + g * y1, y3 - y0 + h * y3, y0,
                g,                h,                1
            };
        }

        /// <summary>
        /// Inverse of a 3x3 matrix by its adjugate. Null if singular.
        /// </summary>
        private static double[] invert(double[] m)
        {
            double a = m[4] * m[8] - m[5] * m[7];
            double b = m[5] * m[6] - m[3] * m[8];
            double c = m[3] * m[7] - m[4] * m[6];
            double det = m[0] * a + m[1] * b + m[2] * c;
            if (det == 0)
            {
                return null;
            }
            return new double[]
            {
                a / det, (m[2] * m[7] - m[1] * m[8]) / det, (m[1] * m[5] - m[2] * m[4]) / det,
                b / det, (m[0] * m[8] - m[2] * m[6]) / det, (m[2] * m[3] - m[0] * m[5]) / det,
                c / det, (m[1] * m[6] - m[0] * m[7]) / det, (m[0] * m[4] - m[1] * m[3]) / det
            };
        }

        /// <summary>
        /// Product p * q of two 3x3 matrices.
        /// </summary>
        private static double[] multiply(double[] p, double[] q)
        {
            double[] r = new double[9];
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    r[row * 3 + col] = p[row * 3] * q[col] + p[row * 3 + 1] * q[3 + col] + p[row * 3 + 2] * q[6 + col];
                }
            }
            return r;
        }
    }
}
