/*
 * Defines the document shapes for several Azure AI Search indexes, one class per indexed entity.
 * Attributes from Azure.Search.Documents.Indexes mark each property's role in the index schema.
 * Each class has exactly one string key field. Other fields are made filterable so queries can
 * narrow results, and title and description text gets a language-specific Lucene analyzer for
 * full-text matching.
 */
using Azure.Search.Documents;
using Azure.Search.Documents.Indexes;
using Azure.Search.Documents.Indexes.Models;
using Newtonsoft.Json;
using Azure;
using Azure.Search.Documents.Models;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public class MDXItemSearchData
    {
        /// <summary>
        /// As the key, RowKey identifies each document, so an upload with an existing RowKey
        /// targets that entry instead of adding a second one.
        /// </summary>
        [SearchableField(IsKey = true, IsFilterable = true,IsSortable =true)]
        public string RowKey { get; set; }

        /// <summary>
        /// Filterable as well as searchable, so a filter such as AccessLevel eq 'x' can restrict
        /// results before ranking.
        /// </summary>
        [SearchableField(IsFilterable = true)]
        public string AccessLevel { get; set; }

        [SearchableField(IsFilterable = true)]
        public string PartitionKey { get; set; }

        // Field with en.lucene analyzer
        [SearchableField(AnalyzerName = "en.lucene")]
        public string TitleText { get; set; }

        // Field with fr.lucene analyzer
        [SearchableField(AnalyzerName = "fr.lucene")]
        public string AbstractText { get; set; }
    }
    public class MHPItemSearchData
    {
        [SearchableField(IsKey = true, IsFilterable = true, IsSortable = true)]
        public string RowKey { get; set; }

        [SearchableField(IsFilterable = true)]
        public string PartitionKey { get; set; }

        /// <summary>
        /// Filterable so results can be limited to entries linked to one MicroDocumentGuid value.
        /// </summary>
        [SearchableField(IsFilterable = true)]
        public string MicroDocumentGuid { get; set; }

        // Field with en.lucene analyzer
        [SearchableField(AnalyzerName = "en.lucene")]
        public string TitleText { get; set; }

        // Field with fr.lucene analyzer
        [SearchableField(AnalyzerName = "fr.lucene")]
        public string AbstractText { get; set; }
    }

    public class ProductInfoSearchData
    {
        /// <summary>
        /// SimpleField keeps Key out of full-text search while it still serves as the unique
        /// document identifier and can be used in filters.
        /// </summary>
        [SimpleField(IsKey = true, IsFilterable = true)]
        public string Key { get; set; }
        /// <summary>
        /// RowKey is not the key here, so two documents may share a RowKey as long as their Key
        /// values differ.
        /// </summary>
        [SearchableField(IsSortable =true)]
        public string RowKey { get; set; }

        [SearchableField(AnalyzerName = "en.lucene")]
        public string ProductName { get; set; }

        [SearchableField(AnalyzerName = "fr.lucene")]
        public string ProductDescription { get; set; }
    }

    public class SpotPostingSearchData
    {
        [SearchableField(IsKey = true, IsFilterable = true, IsSortable = true)]
        public string RowKey { get; set; }

        [SearchableField(IsFilterable = true)]
        public string PartitionKey { get; set; }

        /// <summary>
        /// SpotKind, SpotPostingKind and AccessMode are filterable, so queries can combine them,
        /// for example with and, to narrow postings.
        /// </summary>
        [SearchableField(IsFilterable = true)]
        public string SpotKind { get; set; }

        [SearchableField(IsFilterable = true)]
        public string SpotPostingKind { get; set; }

        [SearchableField(IsFilterable = true)]
        public string AccessMode { get; set; }

        [SearchableField(AnalyzerName = "en.lucene")]
        public string CollectionTitle { get; set; }

        [SearchableField(AnalyzerName = "fr.lucene")]
        public string CollectionDescription { get; set; }

    }

    public class SpotCollectionSearchData
    {
        [SearchableField(IsKey = true, IsFilterable = true, IsSortable = true)]
        public string RowKey { get; set; }

        [SearchableField(IsFilterable = true)]
        public string PartitionKey { get; set; }
      
        [SearchableField(IsFilterable = true)]
        public string CollectionOwner { get; set; }

        [SearchableField(IsFilterable = true)]
        public string BizModelKind { get; set; }

        [SearchableField(AnalyzerName = "en.lucene")]
        public string CollectionTitle { get; set; }

        [SearchableField(AnalyzerName = "fr.lucene")]
        public string CollectionDescription { get; set; }

        /// <summary>
        /// SpotCategory uses the same French analyzer as the description, so its text is tokenized
        /// and stemmed with French rules.
        /// </summary>
        [SearchableField(AnalyzerName = "fr.lucene")]
        public string SpotCategory { get; set; }

    }

    public class SmartKioskCollectionSearchData
    {
        [SearchableField(IsKey = true, IsFilterable = true, IsSortable = true)]
        public string RowKey { get; set; }

        [SearchableField(IsFilterable = true)]
        public string PartitionKey { get; set; }

        /// <summary>
        /// Index field names follow property names by default, so queries must use KIoskName
        /// exactly as spelled.
        /// </summary>
        [SearchableField(AnalyzerName = "en.lucene")]
        public string KIoskName { get; set; }

        [SearchableField(AnalyzerName = "fr.lucene")]
        public string KioskDescription { get; set; }

    }
}
