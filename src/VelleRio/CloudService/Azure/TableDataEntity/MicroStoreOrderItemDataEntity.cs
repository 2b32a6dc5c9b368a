using Azure;
using Azure.Data.Tables;
using System;

namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// MicroStore Order Item 정보를 Storage에 입력하기 위한 Entity 스키마
    /// </summary>
    public class MicroStoreOrderItemDataEntity : ITableEntity
    {
        /// <summary>
        /// 테이블 보안용으로 사용하는 Order Guid
        /// </summary>
        public string PartitionKey { get; set; }
        /// <summary>
        /// Table Row Key
        /// </summary>
        public string RowKey { get; set; }
        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTimeOffset? Timestamp { get; set; }
        /// <summary>
        /// ETag
        /// </summary>
        public ETag ETag { get; set; }
        /// <summary>
        /// Required by the table client for reads.
        /// </summary>
        public MicroStoreOrderItemDataEntity()
        {
        }
        /// <summary>
        /// Order items are partitioned by order guid, so every line of one order is read with one
        /// partition query.
        /// </summary>
        public MicroStoreOrderItemDataEntity(string guid, string orderguid)
        {
            this.PartitionKey = orderguid;
            this.RowKey = guid;
            // Every date below starts at the same UTC instant. A non-default date therefore shows
            // nothing about shipping, cancellation, settlement or gift acceptance; the state
            // fields must be used for that.
            this.OrderDate = DateTime.UtcNow;
            this.OrderCancelDate = DateTime.UtcNow;
            this.OrderCompleteDate = DateTime.UtcNow;
            this.ShippingStartDate = DateTime.UtcNow;
            this.ShippingCancelDate = DateTime.UtcNow;
            this.ShippingCompleteDate = DateTime.UtcNow;
            this.SellerPaymentCompleteDate = DateTime.UtcNow;
            this.GiftAcceptedDate = DateTime.UtcNow;
        }
        /// <summary>
        ///   결제 시작
        ///   결제 성공
        ///   결제 실패
        ///   결제 취소(환불 시작)
        ///   결제 취소 실패
        ///   결제 환불 처리중
        ///   결제 환불 실패
        /// </summary>
        public string OrderPaymentState { get; set; }

        /// <summary>
        /// Order 일자
        /// </summary>
        public DateTime OrderDate { get; set; }
        /// <summary>
        /// Order 취소 일자
        /// </summary>
        public DateTime OrderCancelDate { get; set; }

        /// <summary>
        /// Order 완료 일자
        /// </summary>
        public DateTime OrderCompleteDate { get; set; }

        /// <summary>
        /// 배송 시작 일자
        /// </summary>
        public DateTime ShippingStartDate { get; set; }

        /// <summary>
        /// 배송 취소 일자
        /// </summary>
        public DateTime ShippingCancelDate { get; set; }

        /// <summary>
        /// 배송 완료 일자
        /// </summary>
        public DateTime ShippingCompleteDate { get; set; }


        /// <summary>
        /// 구매자(Buyer User Guid)
        /// </summary>
        public string BuyerGuid { get; set; }


        /// <summary>
        /// 구매자(Buyer)
        /// </summary>
        public string BuyerID { get; set; }

        /// <summary>
        /// 판매 Item Guid
        /// </summary>
        public string SellingBookItemGuid { get; set; }

        /// <summary>
        /// Goods ItemSellerUserID
        /// </summary>
        public string MerchandiseItemSellerUserID { get; set; }

        /// <summary>
        /// Goods ItemSellerUserGuid
        /// </summary>
        public string MerchandiseItemSellerUserGuid { get; set; }


        /// <summary>
        /// 상품명
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 상품 설명
        /// </summary>
        public string ProductDescription { get; set; }

        /// <summary>
        /// 상품 코드
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 바코드
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 상품 옵션
        /// </summary>
        public string ProductOption { get; set; }

        /// <summary>
        /// Order ID
        /// </summary>
        public string OrderID { get; set; }

        /// <summary>
        /// 상품 수량
        /// </summary>
        public string Amount { get; set; }

        /// <summary>
        /// 상품 가격
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// 가격
        /// </summary>
        public string TotalPrice { get; set; }

        /// <summary>
        /// 부가세
        /// </summary>
        public string TotalPriceVat { get; set; }

        /// <summary>
        /// 배송 비용
        /// </summary>
        public string ShippingCost { get; set; }

        /// <summary>
        /// 배송 주소
        /// </summary>
        public string DeliveryAddress { get; set; }
        /// <summary>
        /// 배송지 zipcode
        /// </summary>
        public string DeliveryZipCode { get; set; }


        /// <summary>
        /// 수취인
        /// </summary>
        public string Payee { get; set; }

        /// <summary>
        /// 수취인 연락처
        /// </summary>
        public string Contact { get; set; }

        /// <summary>
        /// 고객 요청 사항
        /// </summary>
        public string CustomMsg { get; set; }

        /// <summary>
        /// Order kind - Normal, Preview, Gift, Auction, Promotion, Event
        /// </summary>
        public string OrderKind { get; set; }


        /// <summary>
        /// Order 상태
        /// </summary>
        public string OrderState { get; set; }

        /// <summary>
        ///  - 배송 시작
        ///  - 배송 성공
        ///  - 배송 실패
        ///  - 배송 취소(환불 시작)
        ///  - 배송 취소 실패
        ///  - 배송 환불 처리중
        ///  - 배송 환불 실패
        /// </summary>
        public string ShippingState { get; set; }

        /// <summary>
        /// 배송 코드
        /// </summary>
        public string ShippingInvoiceCode { get; set; }

        /// <summary>
        /// 배송 택배사  코드
        /// </summary>
        public string ShippingComanyCode { get; set; }

        /// <summary>
        /// 판매자에게 정산 완료
        /// </summary>
        public string SellerPaymentState { get; set; }

        /// <summary>
        /// 판매자에게 정산 완료 날짜
        /// </summary>
        public DateTime SellerPaymentCompleteDate { get; set; }

        /// <summary>
        /// Microdocument Guid for posting
        /// </summary>
        public string PostingGuid { get; set; }

        #region Cancel product Info
        /// <summary>
        /// 취소 거래 고유번호
        /// </summary>
        public string CancelTID { get; set; }

        /// <summary>
        /// 취소 일련번호
        /// </summary>
        public string CancelNum { get; set; }

        /// <summary>
        /// 취소 사유
        /// </summary>
        public string CancelReason { get; set; }

        #endregion

        #region gift icou set.
        /// <summary>
        /// octet-stream(full), micro-data(본인 정보 변경 혹은 애플리케이션 데이타), micro-contents(콘텐츠코드), micro-coupon(쿠폰코드), have only micro-contents+micro-coupon
        /// micro-contents : content 배송 (MicroCode, OctetStream, Micro-Data, Micro-Code) 
        /// </summary>
        public string GiftMode { get; set; }

        /// <summary>
        /// Gift 인증할 경우의 기준 날짜
        /// </summary>
        public DateTime GiftAcceptedDate { get; set; }

        /// <summary>
        /// Gift Accept User Guid
        /// </summary>
        public string GifAcceptorGuid { get; set; }

        /// <summary>
        /// Gift Accept User ID
        /// </summary>
        public string GifAcceptorID { get; set; }

        /// <summary>
        /// Gift가 스마트 기기에 수취확인 단계일때 보여주는 정보(구매자정보 + 선물 주신 분 정보)
        /// </summary>
        public string GifMessage { get; set; }

        #endregion
    }
}
