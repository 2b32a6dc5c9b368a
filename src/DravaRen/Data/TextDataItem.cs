using System;

namespace DravaRen.Data
{
    /// <summary>
    /// A DataItem that also carries a text body and a remark.
    /// </summary>
    [Serializable] public class TextDataItem : DataItem
    {
        public string BodyTextData { get; set; }
        public string RemarkText { get; set; }
    }
}
