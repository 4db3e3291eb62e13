/*
 * Makes a thumbnail by redrawing the image bicubically onto a smaller bitmap. Any failure is
 * reported as a message instead of thrown.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Dornelor
{
    public static class ImageHelper
    {
        /// <summary>
        /// 生成宽为 size 像素、等比缩放的缩略图，格式同原图
        /// </summary>
        /// <returns>成功返回空串，失败返回错误信息</returns>
        public static string CreateThumbnailImage(string srcPath, string thumbPath, int size)
        {
            try
            {
                using (Image src = Image.FromFile(srcPath))
                using (Bitmap thumb = new Bitmap(size, src.Height * size / src.Width))
                {
                    using (Graphics g = Graphics.FromImage(thumb))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(src, 0, 0, thumb.Width, thumb.Height);
                    }
                    // RawFormat saves the thumbnail in the source's own format, so a JPEG stays a
                    // JPEG.
                    thumb.Save(thumbPath, src.RawFormat);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
