/*
 * Static wrappers around remote endpoints. Each HTTP method builds a RestSharp client for one
 * fixed URL and puts its arguments in the query string, except translation, which sends a
 * form-encoded body. It awaits the call, traces the success flag and body, then returns the body
 * raw, parsed as JSON or deserialized into entities. Any non-success status yields null, so
 * callers must treat null as failure. Only the translation, language-conversion and recent-list
 * methods catch exceptions and turn them into null; the others let transport and parse errors
 * reach the caller. CreateLog skips HTTP and saves through the shared cloud service manager.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using RestSharp;
using System.Diagnostics;
using System.Dynamic;

namespace DravaRen.Helpers
{
    public class MicroPlatformHelper
    {
        /// <summary>
        /// 네이버 번역 서비스를 불러온다.
        /// </summary>
        /// <param name="source">src 구문</param>
        /// <param name="target">대상 언어</param>
        /// <param name="ttstext">번역할 대상 텍스트</param>
        /// <returns></returns>
        public static async Task<string> GetNaverTranslationService(string source, string target, string ttstext)
        {
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.TypeNameHandling = TypeNameHandling.Auto;
                settings.MissingMemberHandling = MissingMemberHandling.Ignore;

                var client = new RestClient("https://naveropenapi.apigw.ntruss.com/nmt/v1/translation");
                // The API key pair travels as query parameters, not headers. The first is added
                // with encoding turned off, so its value is sent exactly as written.
                var request = new RestRequest().AddQueryParameter("X-NCP-APIGW-API-KEY-ID", "YOUR_NAVER_API_KEY_ID", false)
                                                .AddQueryParameter("X-NCP-APIGW-API-KEY", "YOUR_NAVER_API_KEY");
                request.Method = Method.Post;
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("Accept", "application/json");
                // The form body is assembled by hand. Only the text is percent-escaped, with null
                // becoming empty, while source and target are inserted raw, so they must already
                // be URL-safe.
                request.AddStringBody($"source={source}&target={target}&text={Uri.EscapeDataString(ttstext ?? string.Empty)}", DataFormat.Binary);

                var response = await client.PostAsync(request);
                Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
                // Comparing with true makes a null response count as failure instead of throwing
                // here.
                if (response?.IsSuccessStatusCode == true)
                {
                    // The body is read dynamically. If a success response lacks
                    // message.result.translatedText, indexing through the missing node throws, and
                    // the catch below turns that into null.
                    dynamic des = JObject.Parse(response?.Content);
                    return des["message"]["result"]["translatedText"];
                }
                return null;
            }
            catch (Exception ex)
            {
                // Only stack traces are logged, not the exception message. Execution then falls
                // through to return null.
                Trace.WriteLine($"GetNaverTranslationService  = {ex.StackTrace} {ex.InnerException?.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Sends the GUID to the converter endpoint and hands back the response body unparsed on
        /// success.
        /// </summary>
        public static async Task<string> DoLangConv(string guid)
        {
            try
            {
                var client = new RestClient("https://service.example/api/converter/langconv");
                var request = new RestRequest()
                                   .AddQueryParameter("guid", guid);
                request.Method = Method.Get;
                var response = await client.GetAsync(request);
                Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
                if (response?.IsSuccessStatusCode == true)
                {
                    return response?.Content;
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GetRecentPublicLanvoFenList  = {ex.StackTrace} {ex.InnerException?.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// 최근 공개 문서 목록 데이터를 불러온다.
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<MicroDocumentItemDataEntity>> GetRecentPublicLanvoFenList(int index, int count)
        {
            try
            {
                // Index and count are forwarded unchecked as paging parameters.
                var client = new RestClient("https://service.example/api/lanvofen/list/recent");
                var request = new RestRequest()
                                   .AddQueryParameter("index", index)
                                   .AddQueryParameter("count", count);
                request.Method = Method.Get;
                var response = await client.GetAsync(request);
                Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
                if (response?.IsSuccessStatusCode == true)
                {
                    // The body must be a JSON array of document items. Malformed JSON throws into
                    // the catch and becomes null.
                    return JsonConvert.DeserializeObject<IEnumerable<MicroDocumentItemDataEntity>>(response?.Content);
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GetRecentPublicLanvoFenList  = {ex.StackTrace} {ex.InnerException?.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Has no try/catch, so network or JSON errors propagate to the caller. The four arguments
        /// go out as query parameters unchanged.
        /// </summary>
        public static async Task<ExpandoObject> GetNiceAPIBankAccountHolderInfo(string acct_gb, string bnk_cd, string acct_no, string name)
        {
            var client = new RestClient("https://service.example/api/utility/bankinfo/validation");
            var request = new RestRequest()
                               .AddQueryParameter("acct_gb", acct_gb)
                               .AddQueryParameter("bnk_cd", bnk_cd)
                               .AddQueryParameter("acct_no", acct_no)
                               .AddQueryParameter("name", name);
            request.Method = Method.Get;
            request.AddHeader("Accept", "application/json");
            var response = await client.GetAsync(request);
            Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
            if (response?.IsSuccessStatusCode == true)
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                // Deserializing to ExpandoObject exposes each JSON property as a dynamic member,
                // so callers read fields by name without a typed model.
                return JsonConvert.DeserializeObject<ExpandoObject>(response?.Content, settings);
            }
            return null;
        }

        /// <summary>
        /// 멤버십 탈퇴를 위한 조치
        /// </summary>
        /// <param name="userguid"></param>
        /// <returns></returns>
        public static async Task<string> MembershipWidthdraw(string userguid)
        {
            var client = new RestClient("https://service.example/api/users/usermembershipwithdrawal");
            // The GUID is added with encoding turned off, so it must already be URL-safe.
            var request = new RestRequest()
                                .AddQueryParameter("userguid", userguid, false);
            // A POST with no body; the only data is the query-string GUID.
            request.Method = Method.Post;
            request.AddHeader("Accept", "application/x-www-form-urlencoded");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            var response = await client.PostAsync(request);
            Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
            if (response?.IsSuccessStatusCode == true)
            {
                return response.Content;
            }
            return null;
        }

        /// <summary>
        /// 마이크로코드 상점의 홈패이지 마이크로코드를 불러온다.
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetMHPMicroCode(string address)
        {
            // The address is sent as an encoded query parameter, and a success body is returned as
            // plain text.
            var client = new RestClient("https://service.example/api/qncode/mhpcodebyaddress");
            var request = new RestRequest()
                                .AddQueryParameter("address", address);
            request.Method = Method.Get;
            request.AddHeader("Accept", "application/x-www-form-urlencoded");
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            var response = await client.GetAsync(request);
            Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
            if (response?.IsSuccessStatusCode == true)
            {
                return response.Content;
            }
            return null;
        }

        /// <summary>
        /// 판매자에게 주문 관련 알림을 보낸다.
        /// </summary>
        /// <param name="touserguid"></param>
        /// <param name="fromuserguid"></param>
        /// <param name="orderguid"></param>
        /// <param name="orderitemguid"></param>
        /// <returns></returns>
        public static async Task<string> SendNotificationTOSeller(string touserguid, string fromuserguid, string orderguid, string orderitemguid)
        {
            // All four GUIDs ride in the query string of a bodiless POST; a success body is
            // returned raw.
            var client = new RestClient("https://service.example/api/notification/notiftoseller");
            var request = new RestRequest()
                                .AddQueryParameter("touserguid", touserguid)
                                .AddQueryParameter("fromuserguid", fromuserguid)
                                .AddQueryParameter("orderguid", orderguid)
                                .AddQueryParameter("orderitemguid", orderitemguid);

            request.Method = Method.Post;
            var response = await client.PostAsync(request);
            Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
            if (response?.IsSuccessStatusCode == true)
            {
                return response.Content;
            }
            return null;
        }

        /// <summary>
        /// 로그를 남긴다.
        /// </summary>
        /// <param name="userguid"></param>
        /// <param name="kind"></param>
        /// <param name="targetobject"></param>
        /// <param name="action"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static async Task<bool> CreateLog(string userguid, string kind, string targetobject, string action, string content)
        {
            // Each call builds a new entity around a freshly generated upper-case GUID and the
            // given user GUID.
            LogItemEntity log = new LogItemEntity(Guid.NewGuid().ToString().ToUpper(), userguid);
            log.Kind = kind;
            log.Action = action;
            log.TargetObject = targetobject;
            log.Content = content;
            // The bool is whatever the shared manager's save reports. Its exceptions are not
            // caught here.
            return await ElleRelCloudServiceManagerV2.Instance.SaveLogItemEntity(log);
        }
    }
}
