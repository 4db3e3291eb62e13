/*
 * Carries the result of one upload. It holds the stored, original and thumbnail names, the URL,
 * width, image flag and extension, and the attachment GUID the file belongs to. A status and a
 * message report how the upload went.
 */
namespace Model
{
    /// <summary>
    /// 文件临时上传记录
    /// </summary>
    public class FileURL
    {
        public int id { get; set; }

        public string currname { get; set; }

        public string origname { get; set; }

        public string thuname { get; set; }

        public string url { get; set; }

        public int width { get; set; }

        public int isimg { get; set; }

        public string ext { get; set; }

        public string affixguid { get; set; }
        /// <summary>
        /// 上传成功与否
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 上传失败原因
        /// </summary>
        public string msg { get; set; }
    }
}
