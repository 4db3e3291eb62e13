namespace Dornelor
{
    /// <summary>
    /// OpenXML 图片尺寸换算
    /// </summary>
    public static class ImageExtent
    {
        /// <summary>
        /// EMU 转像素（914400 EMU = 1 英寸 = 96 像素）
        /// </summary>
        public static double EMU_TO_PX(long emu)
        {
            // 9525 = 914400 / 96, so 952500 EMU gives 100 px.
            return emu / 9525.0;
        }
    }
}
