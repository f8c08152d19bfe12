/*
 * Two behavior-free data holders: one carries five strings for a single previewed cell change, the
 * other pairs a file name and path with a replacement count.
 */
namespace SeldaRen
{
    /// <summary>预览修改项</summary>
    public class ReplacePreviewItem
    {
        public string 文件名 { get; set; }
        public string Sheet名 { get; set; }
        public string 列名 { get; set; }
        public string 原值 { get; set; }
        public string 新值 { get; set; }
    }

    public class ReplaceResultItem
    {
        public string 文件名 { get; set; }
        public string FilePath { get; set; }
        public int ReplaceCount { get; set; }
    }
}
