namespace DravaRen.Helpers
{
    /// <summary>
    /// 휴대전화 번호 기반으로 처리되는 메세지 Helper
    /// </summary>
    public class MobileMessageContent
    {
        /// <summary>
        /// Plain data holder. No property is validated, and each starts as null.
        /// </summary>
        public string Guid { get; set; }
        public string PhonNumber { get; set; }
        public string UserName { get; set; }
        public string SMSMessageContent { get; set; }
    }
}
