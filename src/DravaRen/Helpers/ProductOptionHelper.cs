/*
 * Pricing and text helpers for product options stored as DataItem trees, whose prices are integer
 * strings in properties. The VAT helpers treat a sale price as tax-inclusive at one eleventh,
 * which corresponds to a 10% rate on the net amount. Three builders render option children as
 * bracketed text in different layouts. The last pair serializes a product inside a named root
 * DataItem and deserializes JSON to pull out the child named ProductOptions.
 */
using DravaRen.Data;
using System.Text;

namespace DravaRen.Helpers
{
    public class ProductOptionHelper
    {
        /// <summary>
        /// An inclusive price P equals net × 1.1, so the tax share is P / 11. For example, 11000
        /// gives 1000.
        /// </summary>
        public static double GetProductOptionVATPrice(double saleprice)
        {
            return saleprice / 11;
        }

        /// <summary>
        /// Net amount after removing the tax share: 11000 − 1000 = 10000.
        /// </summary>
        public static double GetRealProductPrice(double saleprice)
        {
            return saleprice - (saleprice / 11);
        }

        public static double GetProductOptionTotalPrice(DataItem data, int count)
        {
            double totalprice = 0;
            if (data != null)
            {
                foreach (DataItem item in data.Items)
                {
                    // Price must parse as an integer. A missing or decimal value makes int.Parse
                    // throw. Example: options at 500 and 1000 with count 3 give (500 + 1000) × 3 =
                    // 4500.
                    int optionprice = int.Parse(item.Properties.Get("Price") as string);
                    totalprice += optionprice;
                }
            }
            return totalprice * count;
        }

        public static string GetProductOptionString(DataItem data)
        {
            StringBuilder resultstr = new StringBuilder();
            if (data != null)
            {
                foreach (DataItem item in data.Items)
                {
                    // Flat layout, one bracket per child, e.g. "[Size: L-500] ", including the
                    // trailing space.
                    resultstr.Append($"[{(item.Properties.Get("OptionGroup") as string)}: {(item.Properties.Get("OptionName") as string)}-{(item.Properties.Get("Price") as string)}] ");
                }
            }
            return resultstr.ToString();
        }

        public static string GetProductOptionDisplayString(DataItem data)
        {
            StringBuilder resultstr = new StringBuilder();
            if (data != null)
            {
                foreach (DataItem item in data.Items)
                {
                    resultstr.Append($"[{(item.Properties.Get("OptionGroup") as string)}: ");
                    // Nested layout: each child is a group whose own Items are listed inside that
                    // group's single bracket, each with the 원 suffix.
                    foreach (DataItem optionitem in item.Items)
                    {
                        resultstr.Append($"{(optionitem.Properties.Get("OptionName") as string)}- {(optionitem.Properties.Get("Price") as string)} 원 ");
                    }
                    resultstr.Append($"]");
                }
            }
            return resultstr.ToString();
        }

        public static string GetProductOptionResultDisplayString(DataItem data)
        {
            StringBuilder resultstr = new StringBuilder();
            if (data != null)
            {
                foreach (DataItem item in data.Items)
                {
                    // Flat layout with the 원 suffix and no space between brackets.
                    resultstr.Append($"[{(item.Properties.Get("OptionGroup") as string)}: {(item.Properties.Get("OptionName") as string)}- {(item.Properties.Get("Price") as string)} 원]");
                }
            }
            return resultstr.ToString();
        }

        public static double GetProductPrice(DataItem data, int count)
        {
            double singleprice = 0;
            if (data != null)
            {
                // Only the SpeicalPrice property counts. When it is absent or not positive, the
                // result is 0 whatever the count. "12000" with count 2 gives 24000, and a
                // non-integer string throws.
                double price = data.Properties.Get("SpeicalPrice") != null ? int.Parse(data.Properties.Get("SpeicalPrice") as string) : 0;
                if (price > 0)
                {
                    singleprice = price;
                }
            }
            return singleprice * count;
        }

        /// <summary>
        /// 상품에 대한 직렬화 목적의 데이터 문서 구축 처리
        /// </summary>
        /// <param name="data">상품 처리 DataItem</param>
        /// <returns></returns>
        public static string BuildProductJsonDataString(DataItem data)
        {
            DataItem jsonDataItem = new DataItem();
            // The wrapper gets a new GUID on every call, so serializing the same product twice
            // yields different JSON.
            jsonDataItem.Guid = Guid.NewGuid().ToString().ToUpper();
            jsonDataItem.Name = "ProductDataInfo";
            jsonDataItem.Items.Add(data);
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
            string jsonvalue = Newtonsoft.Json.JsonConvert.SerializeObject(jsonDataItem, settings);
            return jsonvalue;
        }

        /// <summary>
        /// 상품에 대한 직렬화 목적의 데이터를 역직렬화한다.
        /// </summary>
        /// <param name="jsondata"></param>
        /// <returns></returns>
        public static DataItem ExtractProductJsonDataItem(string jsondata)
        {
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
            // If the JSON is the literal null, item is null and the next line throws.
            DataItem item = Newtonsoft.Json.JsonConvert.DeserializeObject<DataItem>(jsondata, settings);
            DataItem resultitem = item.GetDataItemByName("ProductOptions");
            return resultitem;
        }
    }
}
