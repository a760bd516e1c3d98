/*
 * Computes the geometry for drawing an image rotated about a pivot and scaled into a destination
 * area, and draws it into 32-bit pixel buffers by backward mapping. The size and rectangle helpers
 * rotate the image's four corners with a GDI+ Matrix and take their bounding box, so callers can
 * find the area a rotated draw will touch. The ZendeLorImage overload of GetImageRotationRectAR
 * reads the image size and uses the centres of both areas as pivots. The two DrawImageFast methods
 * walk the clip's pixel range and map each pixel back through the inverse rotation in fixed point
 * scaled by 255. They copy the image pixel unless it is zero or equals a chosen transparent
 * colour.
 */
using System;
using System.Drawing;

namespace ZendeLor
{
    public class ZendeLorRotation
    {
        /// <summary>
        /// Returns the image's diagonal after adding 2 to each dimension, a square side large
        /// enough to hold the image at any angle; for 3x4, w=5, h=6, and sqrt(61)≈7.81 rounds to 8.
        /// </summary>
        public static int GetImageRotationSize(int Width, int Height)
        {
            double w = Width + 2;
            double h = Height + 2;
            return Convert.ToInt32(Math.Pow(h * h + w * w, 0.5));
        }

        /// <summary>
        /// Rotates one point about the origin (0,0), not about any pivot, with GDI+ conventions:
        /// Angle is in degrees and, with y pointing down, (10,0) at 90 becomes (0,10). Scale(1,1)
        /// leaves the matrix unchanged.
        /// </summary>
        public static PointF GetRotationPoint(float PosX, float PosY,
                                              float Angle)
        {
            PointF[]                 Points;
            System.Drawing.Drawing2D.Matrix myMatrix;

            myMatrix = new System.Drawing.Drawing2D.Matrix();
            myMatrix.Scale(1.0F, 1.0F);
            myMatrix.Rotate(Angle);

            Points    = new PointF[1];
            Points[0] = new PointF(PosX, PosY);
            myMatrix.TransformPoints(Points);
            myMatrix.Dispose();

            return Points[0];
        }

        /// <summary>
        /// Rotates the image's four corners about (ImageRotX, ImageRotY) and returns their bounding
        /// box size rounded to the nearest integer; the pivot moves the box but never changes its
        /// size, so a 100x50 image at 90 degrees gives 50x100.
        /// </summary>
        public static Size GetRotationSize(float ImageRotX, float ImageRotY,
                                           int ImageWidth, int ImageHeight,
                                           float Angle)
        {
            System.Drawing.Drawing2D.Matrix myMatrix;
            PointF[]                 Points;
            // l and t start at the lowest float and end as the largest X and Y, while r and b
            // start at the highest float and end as the smallest, so l is the right edge and r the
            // left.
            float                    l = float.MinValue, t = float.MinValue;
            float                    r = float.MaxValue, b = float.MaxValue;
            int                      i;
            float                    PosX, PosY;
            Size                     sValue;

            myMatrix = new System.Drawing.Drawing2D.Matrix();
            myMatrix.Scale(1.0F, 1.0F);
            myMatrix.RotateAt(Angle, new PointF(ImageRotX, ImageRotY));
            Points    = new PointF[4];
            Points[0] = new PointF(0, 0);
            Points[1] = new PointF(ImageWidth, 0);
            Points[2] = new PointF(0, ImageHeight);
            Points[3] = new PointF(ImageWidth, ImageHeight);
            myMatrix.TransformPoints(Points);
            myMatrix.Dispose();

            for(i = 0; i < 4; i++)
            {
                PosX = Points[i].X;
                PosY = Points[i].Y;

                if(l < PosX)
                {
                    l = PosX;
                }

                if(t < PosY)
                {
                    t = PosY;
                }

                if(r > PosX)
                {
                    r = PosX;
                }

                if(b > PosY)
                {
                    b = PosY;
                }
            }

            // Adding 0.5 before the truncating cast rounds the non-negative extents to the nearest
            // integer.
            sValue = new Size((Int32) (l - r + 0.5),
                              (Int32) (t - b + 0.5));

            return sValue;
        }

        /// <summary>
        /// Finds the destination rectangle a rotated draw touches. The rotated image box is shifted
        /// so the image pivot sits at 0, scaled by Width/ImageWidth and Height/ImageHeight, and
        /// placed at the destination pivot (PosX+RotX, PosY+RotY). ImageWidth and ImageHeight are
        /// divisors and must be nonzero.
        /// </summary>
        public static Rectangle GetRotationRect(float RotX, float RotY,
                                                int PosX, int PosY,
                                                int Width, int Height,
                                                float ImageRotX, float ImageRotY,
                                                int ImageWidth, int ImageHeight,
                                                float Angle)
        {
            System.Drawing.Drawing2D.Matrix myMatrix;
            PointF[]                 Points;
            float                    l = float.MinValue, t = float.MinValue;
            float                    r = float.MaxValue, b = float.MaxValue;
            int                      i;
            float                    PosX1, PosY1;
            float                    fx, fy;
            Rectangle                rcValue;

            myMatrix = new System.Drawing.Drawing2D.Matrix();
            myMatrix.Scale(1.0F, 1.0F);
            myMatrix.RotateAt(Angle, new PointF(ImageRotX, ImageRotY));
            Points    = new PointF[4];
            Points[0] = new PointF(0, 0);
            Points[1] = new PointF(ImageWidth, 0);
            Points[2] = new PointF(0, ImageHeight);
            Points[3] = new PointF(ImageWidth, ImageHeight);
            myMatrix.TransformPoints(Points);
            myMatrix.Dispose();

            for(i = 0; i < 4; i++)
            {
                PosX1 = Points[i].X;
                PosY1 = Points[i].Y;

                if(l < PosX1)
                {
                    l = PosX1;
                }

                if(t < PosY1)
                {
                    t = PosY1;
                }

                if(r > PosX1)
                {
                    r = PosX1;
                }

                if(b > PosY1)
                {
                    b = PosY1;
                }
            }

            // Widening the box by half a pixel on each side covers pixels that the rotated corners
            // only partly reach.
            r -= 0.5f;
            b -= 0.5f;
            l += 0.5f;
            t += 0.5f;

            fx = Width;
            fy = Height;

            // The -1 on the origin and +3 on the size add a further margin, and the int casts
            // truncate toward zero. Example: a 10x10 image drawn into 20x20 at (0,0), with both
            // pivots at the centres and Angle 0, gives r=b=-0.5 and l=t=10.5, so X =
            // (-0.5-5)*2+10-1 = -2 and width = 11*2+3 = 25.
            rcValue = new Rectangle((int) ((r - ImageRotX) * fx / ImageWidth +
                                           RotX + PosX - 1),
                                    (int) ((b - ImageRotY) * fy / ImageHeight +
                                           RotY + PosY - 1),
                                    (int) ((l - r) * fx / ImageWidth + 3),
                                    (int) ((t - b) * fy / ImageHeight + 3));

            return rcValue;
        }

        /// <summary>
        /// Uses the centres of the destination area and of the image as pivots, so the image spins
        /// about its middle.
        /// </summary>
        public static Rectangle GetImageRotationRectAR(int PosX, int PosY,
                                                       int Width, int Height,
                                                       int ImageWidth,
                                                       int ImageHeight,
                                                       float Angle)
        {
            return GetRotationRect(Width * 0.5f, Height * 0.5f,
                                   PosX, PosY, Width, Height,
                                   ImageWidth * 0.5f, ImageHeight * 0.5f,
                                   ImageWidth, ImageHeight, Angle);
        }

        // Arguments: 绘图区大小
        public static unsafe Rectangle GetImageRotationRectAR(int PosX, int PosY,
                                                              int Width, int Height,
                                                              ZendeLorImage Image,
                                                              float Angle)
        {
            int         ImageWidth;
            int         ImageHeight;
            Rectangle   rcValue;

            // A missing image or pixel buffer yields an empty rectangle at (0,0) instead of an
            // error.
            if(Image == null || Image.pMem == null)
            {
                return new Rectangle();
            }

            ImageHeight = Image.MyHeight;
            ImageWidth  = Image.MyWidth;
            rcValue = GetRotationRect(Width * 0.5f, Height * 0.5f,
                                      PosX, PosY, Width, Height,
                                      ImageWidth * 0.5f, ImageHeight * 0.5f,
                                      ImageWidth, ImageHeight, Angle);

            return rcValue;
        }

        /// <summary>
        /// Backward-maps each destination pixel in the clip range to the image and skips image
        /// pixels equal to zero. Width, Height, ImageWidth and ImageHeight set the scale from
        /// destination to image space, while the image's own MyWidth and MyHeight bound the
        /// sampling. A Width or Height of zero throws DivideByZeroException once a row or pixel is
        /// computed.
        /// </summary>
        public static unsafe void DrawImageFastInside(ZendeLorClip Clip, float RotX, float RotY, Int32 PosX, Int32 PosY, Int32 Width, Int32 Height,
                                                      ZendeLorImage Image, float ImageRotX, float ImageRotY, Int32 ImageWidth, Int32 ImageHeight,
                                                      float Angle)
        {
            if(Image == null || Image.pMem == null || Clip.pMem == null)
            {
                return;
            }

            long      i, j;
            long      ClipXb, ClipXe, ClipYe, ClipMemWidth, sx2, sy2;
            long      ImageMemWidth;
            uint      Pixel;
            uint*     ClipGraph;
            uint*     ClipGraph1;
            uint*     ImageGraph;
            long      ImageWidth1, ImageHeight1;
            long      ClipWidth, ClipHeight;
            float[]   Multi;
            long      PosX1, PosY1;
            long      x1, y1;
            long      sx, sy, sx1, sy1;
            long      OffsetX, OffsetY;

            System.Drawing.Drawing2D.Matrix myMatrix;

            myMatrix = new System.Drawing.Drawing2D.Matrix();
            myMatrix.Scale(1.0F, 1.0F);
            // Translate with Append, then Rotate (which prepends by default), yields a matrix
            // whose rotation part is the plain rotation and whose offset elements Multi[4] and
            // Multi[5] are ImageRotX and ImageRotY.
            myMatrix.Translate(ImageRotX, ImageRotY, System.Drawing.Drawing2D.MatrixOrder.Append);
            myMatrix.Rotate(Angle);
            Multi = myMatrix.Elements;
            myMatrix.Dispose();

            // Every coordinate in the loop is scaled by 255, so the destination pivot p becomes
            // p*255 here.
            PosY1 = (long) (((double) PosY + RotY) * 255);
            PosX1 = (long) (((double) PosX + RotX) * 255);

            // Below, Multi[1] is paired with y and Multi[2] with x. This applies the transpose of
            // the rotation, which for a rotation is its inverse, so destination points are turned
            // by -Angle back into image space.
            sx1 = (long) (Multi[0] * 255.0);
            sy1 = (long) (Multi[1] * 255.0);
            sx2 = (long) (Multi[2] * 255.0);
            sy2 = (long) (Multi[3] * 255.0);
            // Subtracting the negated scaled offset adds ImageRotX*255 plus 128, moving results
            // from pivot-relative to image coordinates.
            OffsetX = 128 - (long) (Multi[4] * -255.0);
            ClipXb = Clip.MyXb;
            ClipXe = Clip.MyXe;
            ClipYe = Clip.MyYe;
            ClipMemWidth = Clip.MyMemWidth;
            ImageMemWidth = Image.MyMemWidth;
            ClipGraph = Clip.pMem;
            ImageGraph = Image.pMem;
            // Bounds in the same 1/255 units as sx and sy, so the checks below keep sx/255 within
            // [0, MyWidth) and sy/255 within [0, MyHeight).
            ImageWidth1 = Image.MyWidth * 255L;
            ImageHeight1 = Image.MyHeight * 255L;
            OffsetY = 128 - (long) (Multi[5] * -255.0);

            ClipWidth = Width;
            ClipHeight = Height;

            // 采样矩阵计算
            for(j = Clip.MyYb; j < ClipYe; j++)
            {
                // 行地址计算
                ClipGraph1 = ClipGraph + j * ClipMemWidth;
                // Row j's offset from the destination pivot, in 1/255 units, converted to image
                // scale; it depends only on j, so it is computed once per row.
                y1 = (j * 255 - PosY1) * ImageHeight / ClipHeight;

                for(i = ClipXb; i < ClipXe; i++)
                {
                    x1 = (i * 255 - PosX1) * ImageWidth / ClipWidth;
                    // Each product carries two factors of 255, and the divide by 255 that follows
                    // brings sx and sy back to a single factor.
                    sx = x1 * sx1 + y1 * sy1;
                    sy = x1 * sx2 + y1 * sy2;

                    // 图片采样计算
                    sx = sx / 255 + OffsetX;
                    sy = sy / 255 + OffsetY;

                    // Destination pixels that map outside the image are left unchanged.
                    if(sx < 0 || sy < 0)
                    {
                        continue;
                    }

                    if(sx >= ImageWidth1)
                    {
                        continue;
                    }

                    if(sy >= ImageHeight1)
                    {
                        continue;
                    }

                    // 读取图片像素
                    Pixel = ImageGraph[sx / 255 + sy / 255 * ImageMemWidth];

                    // A zero pixel counts as transparent here, so only nonzero image pixels
                    // overwrite the clip; both buffers are addressed with their own MyMemWidth row
                    // stride.
                    if(Pixel != 0)
                    {
                        ClipGraph1[i] = Pixel;
                    }
                }
            }

        }

        /// <summary>
        /// Same mapping and bounds as DrawImageFastInside, except that the skipped pixel value is
        /// the TransparentColor argument instead of zero.
        /// </summary>
        public static unsafe void DrawImageFastTransparent(ZendeLorClip Clip, float RotX, float RotY, Int32 PosX, Int32 PosY, Int32 Width, Int32 Height,
                                                           ZendeLorImage Image, float ImageRotX, float ImageRotY, Int32 ImageWidth, Int32 ImageHeight,
                                                           float Angle, UInt32 TransparentColor)
        {
            if(Image == null || Image.pMem == null || Clip.pMem == null)
            {
                return;
            }

            long      i, j;
            long      ClipXb, ClipXe, ClipYe, ClipMemWidth, sx2, sy2;
            long      ImageMemWidth;
            uint      Pixel;
            uint*     ClipGraph;
            uint*     ClipGraph1;
            uint*     ImageGraph;
            long      ImageWidth1, ImageHeight1;
            long      ClipWidth, ClipHeight;
            float[]   Multi;
            long      PosX1, PosY1;
            long      x1, y1;
            long      sx, sy, sx1, sy1;
            long      OffsetX, OffsetY;

            System.Drawing.Drawing2D.Matrix myMatrix;

            myMatrix = new System.Drawing.Drawing2D.Matrix();
            myMatrix.Scale(1.0F, 1.0F);
            myMatrix.Translate(ImageRotX, ImageRotY, System.Drawing.Drawing2D.MatrixOrder.Append);
            myMatrix.Rotate(Angle);
            Multi = myMatrix.Elements;
            myMatrix.Dispose();

            PosY1 = (long) (((double) PosY + RotY) * 255);
            PosX1 = (long) (((double) PosX + RotX) * 255);

            sx1 = (long) (Multi[0] * 255.0);
            sy1 = (long) (Multi[1] * 255.0);
            sx2 = (long) (Multi[2] * 255.0);
            sy2 = (long) (Multi[3] * 255.0);
            OffsetX = 128 - (long) (Multi[4] * -255.0);
            ClipXb = Clip.MyXb;
            ClipXe = Clip.MyXe;
            ClipYe = Clip.MyYe;
            ClipMemWidth = Clip.MyMemWidth;
            ImageMemWidth = Image.MyMemWidth;
            ClipGraph = Clip.pMem;
            ImageGraph = Image.pMem;
            ImageWidth1 = Image.MyWidth * 255L;
            ImageHeight1 = Image.MyHeight * 255L;
            OffsetY = 128 - (long) (Multi[5] * -255.0);

            ClipWidth = Width;
            ClipHeight = Height;

            // 采样矩阵计算
            for(j = Clip.MyYb; j < ClipYe; j++)
            {
                // 行地址计算
                ClipGraph1 = ClipGraph + j * ClipMemWidth;
                y1 = (j * 255 - PosY1) * ImageHeight / ClipHeight;

                for(i = ClipXb; i < ClipXe; i++)
                {
                    x1 = (i * 255 - PosX1) * ImageWidth / ClipWidth;
                    sx = x1 * sx1 + y1 * sy1;
                    sy = x1 * sx2 + y1 * sy2;

                    // 图片采样计算
                    sx = sx / 255 + OffsetX;
                    sy = sy / 255 + OffsetY;

                    if(sx < 0 || sy < 0)
                    {
                        continue;
                    }

                    if(sx >= ImageWidth1)
                    {
                        continue;
                    }

                    if(sy >= ImageHeight1)
                    {
                        continue;
                    }

                    // 读取图片像素
                    Pixel = ImageGraph[sx / 255 + sy / 255 * ImageMemWidth];

                    // The comparison is on the whole 32-bit value, so a pixel is copied unless all
                    // of its bits match TransparentColor.
                    if(Pixel != TransparentColor)
                    {
                        ClipGraph1[i] = Pixel;
                    }
                }
            }
        }
    }

}
