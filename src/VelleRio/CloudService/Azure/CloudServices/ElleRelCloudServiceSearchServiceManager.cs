/*
 * Queries several Azure Search indexes and returns the matching documents as typed lists. One
 * shared instance, created lazily through Instance, builds a single key credential and endpoint in
 * its constructor and binds one SearchClient per index, plus an index admin client. Every search
 * method reuses these stored clients rather than creating its own. Each search builds
 * SearchOptions from a keyword and an interpolated OData filter, runs the query synchronously or
 * asynchronously, and copies each hit's document into a new list, dropping scores and highlights.
 * A static helper also percent-encodes a string byte by byte.
 */
using Azure;
using Azure.Search.Documents;
using Azure.Search.Documents.Indexes;
using Azure.Search.Documents.Indexes.Models;
using Azure.Search.Documents.Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading.Tasks;

namespace VelleRio.CloudService.Azure.CloudServices
{
    /// <summary>
    /// Search 서비스를 호출할 수 있는 매니져 클래스
    /// </summary>
    public class ElleRelCloudServiceSearchServiceManager
    {
        /// <summary>
        /// Index management client, separate from the per-index query clients below; it works on
        /// index definitions rather than on documents.
        /// </summary>
        private SearchIndexClient? adminClient = null;

        /// <summary>
        /// One query client per index; each is fixed to the index named by the matching string
        /// field below, and all are assigned once in the constructor.
        /// </summary>
        private SearchClient? _ssmproductinfotableName_srchclient = null;
        private SearchClient? _mdxinfotableName_srchclient = null;
        private SearchClient? _mhpinfotableName_srchclient = null;
        private SearchClient? _spotcollectiontableName_srchclient = null;
        private SearchClient? _smartkioskcollectiontableName_srchclient = null;

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory at most once, even under concurrent
        /// first access, so every caller of Instance shares the same clients.
        /// </summary>
        public static ElleRelCloudServiceSearchServiceManager Instance => instanceHolder.Value;

        static readonly Lazy<ElleRelCloudServiceSearchServiceManager> instanceHolder =
                        new Lazy<ElleRelCloudServiceSearchServiceManager>(() => { return new ElleRelCloudServiceSearchServiceManager();
            });

        /// <summary>
        /// Read by the constructor; field initializers run before the constructor body, so these
        /// values are already set when the clients are built.
        /// </summary>
        private string? serviceName = "your-search-service";
        private string? ssmproductinfotableName = "ssmproductinfotable-index";
        private string? mdxinfotableName = "microdocumentcontentlisttable-index";
        private string? mhpinfotableName = "microhomepagetable-index";
        private string? spotcollectiontableName = "microspotcollectiontable-index";
        private string? smartkioskcollectiontableName = "smartkioskcollectiontable-index";
        private string? apiKey = "<search-api-key>";

        public ElleRelCloudServiceSearchServiceManager()
        {
            // The endpoint is derived from serviceName as a host under search.windows.net, and all
            // six clients below point at it.
            Uri endpoint = new Uri("https://" + serviceName + ".search.windows.net/");

            // A single credential object is shared by the admin client and all five query clients.
            AzureKeyCredential credential = new AzureKeyCredential(apiKey);

            adminClient = new SearchIndexClient(endpoint, credential);

            _ssmproductinfotableName_srchclient = new SearchClient(endpoint, ssmproductinfotableName, credential); // ssmproductinfotable
            _mdxinfotableName_srchclient = new SearchClient(endpoint, mdxinfotableName, credential);
            _mhpinfotableName_srchclient = new SearchClient(endpoint, mhpinfotableName, credential);
            _spotcollectiontableName_srchclient = new SearchClient(endpoint, spotcollectiontableName, credential);
            _smartkioskcollectiontableName_srchclient = new SearchClient(endpoint, smartkioskcollectiontableName, credential);
        }

        /// <summary>
        /// Derives the index schema from the attributes on ProductInfoSearchData via FieldBuilder
        /// and attaches a suggester named "sg". It then synchronously creates the index, or updates
        /// an existing index of the same name.
        /// </summary>
        static void CreateIndex(string indexName, SearchIndexClient adminClient)
        {
            FieldBuilder builder = new FieldBuilder();
            var searchFields = builder.Build(typeof(ProductInfoSearchData));

            var definition = new SearchIndex(indexName, searchFields);

            var suggester = new SearchSuggester("sg", "HotelName", "Category", "Address/City", "Address/StateProvince");

            definition.Suggesters.Add(suggester);

            adminClient.CreateOrUpdateIndex(definition);
        }

        /// <summary>
        /// Queries the product index. SearchFilter.Create turns the interpolated filter into OData
        /// text and escapes its arguments as literals, so a value like a'b becomes 'a''b' instead
        /// of breaking the expression. With SearchMode.Any, a document matches when any term of the
        /// keyword matches, not only when all terms do.
        /// </summary>
        public async Task<List<ProductInfoSearchData>> ProductInfoSearchAsync(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<ProductInfoSearchData> resultList = new List<ProductInfoSearchData>();

            var options = new SearchOptions
            {
                Filter = SearchFilter.Create(filter),
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
            };

            // Awaiting the call yields a Response wrapper, which converts implicitly to its
            // SearchResults value.
            SearchResults<ProductInfoSearchData>? response = await _ssmproductinfotableName_srchclient.SearchAsync<ProductInfoSearchData>(keyword, options);

            foreach (SearchResult<ProductInfoSearchData> result in response.GetResults())
            {
                resultList.Add(result.Document);
            }

            return resultList;
        }

        /// <summary>
        /// Blocking counterpart of ProductInfoSearchAsync with the same options; it holds the
        /// calling thread until the service answers.
        /// </summary>
        public List<ProductInfoSearchData> ProductInfoSearch(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<ProductInfoSearchData> resultList = new List<ProductInfoSearchData>();

            var options = new SearchOptions
            {
                Filter = SearchFilter.Create(filter),
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
            };

            // .Value unwraps the Response; a failed request throws from Search before this point,
            // so no partial list is returned.
            SearchResults<ProductInfoSearchData>? response = _ssmproductinfotableName_srchclient.Search<ProductInfoSearchData>(keyword, options).Value;

            foreach (SearchResult<ProductInfoSearchData> result in response.GetResults())
            {
                resultList.Add(result.Document);
            }

            return resultList;
        }

        /// <summary>
        /// Same flow as the product search, run against the MDX index and deserialized into
        /// MDXItemSearchData.
        /// </summary>
        public async Task<List<MDXItemSearchData>> MDXInfoSearchAsync(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<MDXItemSearchData> resultList = new List<MDXItemSearchData>();

            var options = new SearchOptions
            {
                Filter = SearchFilter.Create(filter),
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
            };

            SearchResults<MDXItemSearchData>? response = await _mdxinfotableName_srchclient.SearchAsync<MDXItemSearchData>(keyword, options);

            foreach (SearchResult<MDXItemSearchData> result in response.GetResults())
            {
                resultList.Add(result.Document);
            }

            return resultList;
        }


        /// <summary>
        /// Differs from MDXInfoSearchAsync in two ways. QueryType Full parses the keyword as Lucene
        /// syntax, so wildcards and field-scoped terms work. Size asks the service for at most 50
        /// results.
        /// </summary>
        public List<MDXItemSearchData> MDXInfoSearch(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<MDXItemSearchData> resultList = new List<MDXItemSearchData>();

            var options = new SearchOptions
            {
                Filter = SearchFilter.Create(filter),
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
                QueryType = SearchQueryType.Full,
                 Size = 50,
            };

            SearchResults<MDXItemSearchData>? response = _mdxinfotableName_srchclient.Search<MDXItemSearchData>(keyword, options).Value;

            foreach (SearchResult<MDXItemSearchData> result in response.GetResults())
            {
                // Trace output uses the document's ToString and goes to any configured trace
                // listeners; it does not affect the returned list.
                Trace.WriteLine(result.Document);
                resultList.Add(result.Document);
            }

            return resultList;
        }


        /// <summary>
        /// Uses the same options as MDXInfoSearch (full Lucene syntax, at most 50 results), with
        /// hits deserialized into SpotPostingSearchData.
        /// </summary>
        public List<SpotPostingSearchData> SpotPostingSearch(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<SpotPostingSearchData> resultList = new List<SpotPostingSearchData>();

            var options = new SearchOptions
            {
                Filter = SearchFilter.Create(filter),
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
                QueryType = SearchQueryType.Full,
                Size = 50,
            };

            SearchResults<SpotPostingSearchData>? response = _mdxinfotableName_srchclient.Search<SpotPostingSearchData>(keyword, options).Value;

            foreach (SearchResult<SpotPostingSearchData> result in response.GetResults())
            {
                Trace.WriteLine(result.Document);
                resultList.Add(result.Document);
            }

            return resultList;
        }

        /// <summary>
        /// Same flow as the product search, run against the MHP index.
        /// </summary>
        public async Task<List<MHPItemSearchData>> MHPInfoSearchAsync(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<MHPItemSearchData> resultList = new List<MHPItemSearchData>();

            var options = new SearchOptions
            {
                Filter = SearchFilter.Create(filter),
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
            };

            SearchResults<MHPItemSearchData>? response = await _mhpinfotableName_srchclient.SearchAsync<MHPItemSearchData>(keyword, options);

            foreach (SearchResult<MHPItemSearchData> result in response.GetResults())
            {
                resultList.Add(result.Document);
            }

            return resultList;
        }

        /// <summary>
        /// Blocking version of MHPInfoSearchAsync; it also traces each hit before adding it to the
        /// list.
        /// </summary>
        public List<MHPItemSearchData> MHPInfoSearch(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<MHPItemSearchData> resultList = new List<MHPItemSearchData>();

            var options = new SearchOptions
            {
                Filter = SearchFilter.Create(filter),
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
            };

            SearchResults<MHPItemSearchData>? response = _mhpinfotableName_srchclient.Search<MHPItemSearchData>(keyword, options).Value;

            foreach (SearchResult<MHPItemSearchData> result in response.GetResults())
            {
                Trace.WriteLine(result.Document);
                resultList.Add(result.Document);
            }

            return resultList;
        }


        /// <summary>
        /// Unlike the searches above, a null filter is accepted here: it leaves Filter null, so
        /// results are limited only by the keyword. Despite the missing Async suffix, this returns
        /// a Task and must be awaited.
        /// </summary>
        public async Task<List<SpotCollectionSearchData>> SpotCollectionSearch(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<SpotCollectionSearchData> resultList = new List<SpotCollectionSearchData>();

            var options = new SearchOptions
            {
                Filter = filter != null ? SearchFilter.Create(filter) : null,
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
            };

            SearchResults<SpotCollectionSearchData>? response = await _spotcollectiontableName_srchclient.SearchAsync<SpotCollectionSearchData>(keyword, options);

            foreach (SearchResult<SpotCollectionSearchData> result in response.GetResults())
            {
                Trace.WriteLine(result.Document);
                resultList.Add(result.Document);
            }

            return resultList;
        }

        /// <summary>
        /// Same shape as SpotCollectionSearch, including null-filter handling, but queries the
        /// smart kiosk index.
        /// </summary>
        public async Task<List<SmartKioskCollectionSearchData>> SmartKioskCollectionSearch(string keyword /* 검색어 */, FormattableString filter /* 검색필터 */)
        {
            List<SmartKioskCollectionSearchData> resultList = new List<SmartKioskCollectionSearchData>();

            var options = new SearchOptions
            {
                Filter = filter != null ? SearchFilter.Create(filter) : null,
                IncludeTotalCount = true,
                SearchMode = SearchMode.Any,
            };

            SearchResults<SmartKioskCollectionSearchData>? response = await _smartkioskcollectiontableName_srchclient.SearchAsync<SmartKioskCollectionSearchData>(keyword, options);

            foreach (SearchResult<SmartKioskCollectionSearchData> result in response.GetResults())
            {
                Trace.WriteLine(result.Document);
                resultList.Add(result.Document);
            }

            return resultList;
        }

        /// <summary>
        /// Converts the string to bytes with code page 51949 and appends each byte as '%' plus its
        /// hexadecimal form. For example, bytes 0xB0 0xA1 become "%b0%a1".
        /// </summary>
        public static string EncodingByEuckr(string s)
        {
            byte[] b = Encoding.GetEncoding(51949).GetBytes(s);
            string s2 = "";
            foreach (byte x in b)
            {
                // Convert.ToString with base 16 gives lowercase digits without a 0x prefix.
                string s1 = Convert.ToString(x, 16);
                s2 += "%" + s1;
            }

            // An empty input produces no bytes, so the result is an empty string.
            return Convert.ToString(s2);
        }
    }
}
