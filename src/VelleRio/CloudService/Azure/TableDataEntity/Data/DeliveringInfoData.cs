namespace VelleRio.CloudService.Azure.TableDataEntity.Data
{
    /// <summary>
    /// Plain data holder, not a table entity; it carries no keys or ETag of its own.
    /// </summary>
    public class DeliveringInfoData
    {
        public string ZipCode { get; set; } //우편번호

        public string Address { get; set; } //주소

        public string AddressDetail { get; set; }// 주소상세

        public string Payee { get; set; } // 수취인

        public string PayeeContact { get; set; } // 수취인 연락처

        public string OrderMessage { get; set; } // 배송메세지

        public string OrderOption { get; set; } // 옵션

        /// <summary>
        /// Longitude kept as text; GPSY carries latitude.
        /// </summary>
        public string GPSX { get; set; } //gps x  lng

        public string GPSY { get; set; } //gps Y lat
    }
}
