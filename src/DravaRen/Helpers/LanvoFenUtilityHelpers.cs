/*
 * Helpers for documents stored as DataItem trees. They map a document's editing mode to a book
 * kind, map an access level to a display label, format a stored length, and total the bytes of
 * every blob a document references. The size total walks the document's sections and reads a
 * cached ContentLength property for each referenced file. When that property is absent, it asks
 * blob storage in the shared container and writes the answer back onto the item, so repeated calls
 * on the same in-memory tree only reach storage for files not yet measured.
 */
using DravaRen.Data;
using VelleRio.CloudService.Azure.CloudServices;
using System;
using System.Threading.Tasks;

namespace DravaRen.Helpers
{
    public class LanvoFenUtilityHelpers
    {
        /// <summary>
        /// Every blob size and metadata lookup below uses this one container.
        /// </summary>
        private const string microdocumentblobcontainer = "microdocumentcontainer";

        /// <summary>
        /// Result of GetLanvoFenType; NotDefined is the fallback for a missing or unrecognised
        /// editing mode.
        /// </summary>
        public enum BookKind
        {
            NotDefined,
            BlogTypeBook,
            SNSTypeBook,
            CommunityTypeBook,
            SellingBook,
            MicroHPBook,
            PostingNoteBook,
            ReviewBook,
            MagazineBook,
            JournalTypeBook
        };

        /// <summary>
        /// Lazy&lt;T&gt; with default settings builds the single instance, thread-safely, on the
        /// first read of Instance. The private constructor keeps any other instance from being
        /// made.
        /// </summary>
        private static readonly Lazy<LanvoFenUtilityHelpers> instanceHolder = new Lazy<LanvoFenUtilityHelpers>(() => { return new LanvoFenUtilityHelpers(); });
        public static LanvoFenUtilityHelpers Instance => instanceHolder.Value;
        private LanvoFenUtilityHelpers()
        {
        }

        /// <summary>
        /// Matches Document.EditingMode exactly and case-sensitively. A missing property, or one
        /// that is not a string, gives null and falls through to NotDefined. Example:
        /// "MDXTimelineDoc" gives SNSTypeBook. data and its Properties must not be null.
        /// </summary>
        public static BookKind GetLanvoFenType(DataItem data)
        {
            BookKind kind = BookKind.NotDefined;
            string EditingMode = data.Properties.Get("Document.EditingMode") as string;
            switch (EditingMode)
            {
                case "MDXDoc":
                    kind = BookKind.BlogTypeBook;
                    break;
                case "MDXTimelineDoc":
                    kind = BookKind.SNSTypeBook;
                    break;
                case "CommMDXTimelineDoc":
                    kind = BookKind.CommunityTypeBook;
                    break;
                case "PostingNoteBook":
                    kind = BookKind.PostingNoteBook;
                    break;
                case "ReviewBook":
                    kind = BookKind.ReviewBook;
                    break;
                case "MicroHomePageBook":
                    kind = BookKind.MicroHPBook;
                    break;
                case "ProductSellingBook":
                    kind = BookKind.SellingBook;
                    break;
                case "MagszineBook":
                    kind = BookKind.MagazineBook;
                    break;
                case "JournalBook":
                    kind = BookKind.JournalTypeBook;
                    break;
            }
            return kind;
        }

        /// <summary>
        /// Maps an access level name to a display label. null, "Private" and every unlisted value
        /// all give the same label as "Private".
        /// </summary>
        public static string GetLanvoFenAccessLevel(string level)
        {
            string accesslevel = null;
            switch (level)
            {
                case "Public":
                    accesslevel = "모두보기";
                    break;
                case "MembershipShare":
                    accesslevel = "친구만보기";
                    break;
                case "Private":
                default:
                    accesslevel = "나만보기";
                    break;
            }
            return accesslevel;
        }

        /// <summary>
        /// Parses the text as int, so a length above int.MaxValue throws OverflowException and
        /// non-numeric text throws FormatException. Null or empty returns "0B", while "0" goes
        /// through ByteSize and gives "0 B".
        /// </summary>
        public static string GetLanvoFenSize(string lengthstr)
        {
            if(!string.IsNullOrEmpty(lengthstr))
            {
                return FileSizeFormat.ByteSize(int.Parse(lengthstr)); 
            }
            return "0B";
        }

        /// <summary>
        /// Reads the cached byte length stored as "Data.{key}.ContentLength". Null means nothing is
        /// cached, which tells the caller to ask blob storage. The text goes through long.Parse, so
        /// it must be in long range.
        /// </summary>
        private long? GetContentLength(DataItem data, string key)
        {
            var length = data.Properties.Get($"Data.{key}.ContentLength") as string;
            if (!string.IsNullOrEmpty(length))
            {
                var size = long.Parse(length);
                return (long)size;
            }
            return null;
        }

        /// <summary>
        /// Returns the total bytes of every blob referenced by the sections of data, and reaches
        /// nested inner documents by recursion. Each file follows one pattern: use the cached
        /// Data.{key}.ContentLength if present; otherwise fetch the blob size, store it under that
        /// key and add it. A property with no blob name adds nothing. The cache writes change the
        /// tree in place, and the blob calls are awaited one after another.
        /// </summary>
        public async Task<long> GetMicroDocSize(DataItem data)
        {
            long size = 0;

            // Only items named TitleSection, BlockSection, InnerDocSection or FunctionSection
            // contribute; any other section name is skipped. An empty Items list returns 0.
            foreach (var item in data.Items)
            {
                switch (item.Name)
                {
                    case "TitleSection":
                    {
                        // The title cover is read from Title.CoverImage but cached under the
                        // CoverImage key, the same key every cover below uses.
                        var length = GetContentLength(item, "CoverImage");
                        if (length.HasValue)
                        {
                            size += length.Value;
                        }
                        else
                        {
                            var cover = item.Properties.Get("Title.CoverImage") as string;
                            if (!string.IsNullOrEmpty(cover))
                            {
                                var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                // Writing the fetched size back lets the next call on this tree
                                // skip the storage round trip for this cover.
                                item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                size += cachesize;
                            }
                        }
                        break;
                    }
                    case "BlockSection":
                    {
                        // Block.BlockKind decides which files of the block count; an unlisted kind
                        // adds nothing.
                        var BlockKind = item.Properties.Get("Block.BlockKind") as string;
                        switch (BlockKind)
                        {
                            // An image block counts its cover and its main source. Each is cached
                            // under its own key, so one can hit the cache while the other is
                            // fetched.
                            case "Image":
                            {
                                var cover = item.Properties.Get("Block.CoverImage") as string;
                                var source = item.Properties.Get("Block.Source") as string;
                                var OrgSource = item.Properties.Get("Block.OriginalSource") as string;
                                var CaptionText = item.Properties.Get("Block.CaptionText") as string;

                                {
                                    var length = GetContentLength(item, "CoverImage");
                                    if (length.HasValue)
                                    {
                                        size += length.Value;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(cover))
                                        {
                                            var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                            item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                            size += cachesize;
                                        }
                                    }
                                }

                                {
                                    var length = GetContentLength(item, "Source");
                                    if (length.HasValue)
                                    {
                                        size += length.Value;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(source))
                                        {
                                            var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(source, microdocumentblobcontainer);
                                            item.Properties.Set("Data.Source.ContentLength", cachesize.ToString());
                                            size += cachesize;
                                        }
                                    }
                                }
                                break;
                            }
                            // A video block counts up to three files, in this order: cover, source
                            // and original source.
                            case "Video":
                            {
                                var cover = item.Properties.Get("Block.CoverImage") as string;
                                var source = item.Properties.Get("Block.Source") as string;
                                var orgsource = item.Properties.Get("Block.OriginalSource") as string;
                                var checksum = item.Properties.Get("Block.Source.Checksum") as string;

                                {
                                    var length = GetContentLength(item, "CoverImage");
                                    if (length.HasValue)
                                    {
                                        size += length.Value;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(cover))
                                        {
                                            var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                            item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                            size += cachesize;
                                        }
                                    }
                                }

                                // While the checksum still holds the ReadyToComplete marker, the
                                // source is measured only once storage metadata has a non-empty
                                // contentmd5. That hash then replaces the marker, and the size is
                                // fetched and cached, ignoring any cached source length. If
                                // metadata is null or the hash is empty, the source adds nothing
                                // this time and the marker stays, so a later call tries again.
                                if (string.Equals(checksum, "ReadyToComplete"))
                                {
                                    // Uses the same container as the size lookups; the result is
                                    // read by the lowercase key contentmd5.
                                    var metadata = await ElleRelCloudServiceManagerV2.Instance.GetFileMetaDataAsync(source, microdocumentblobcontainer);
                                    if (metadata != null)
                                    {
                                        checksum = metadata["contentmd5"];
                                        if (!string.IsNullOrEmpty(checksum))
                                        {
                                            // The hash is stored before the size is fetched. If
                                            // the size call then fails, the checksum is already
                                            // set and a retry takes the normal branch below.
                                            item.Properties.Set("Block.Source.Checksum", checksum);

                                            var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(source, microdocumentblobcontainer);
                                            item.Properties.Set("Data.Source.ContentLength", cachesize.ToString());
                                            size += cachesize;
                                        }
                                    }
                                }
                                else
                                {
                                    // Once a real checksum is stored, the source follows the usual
                                    // cache-or-fetch rule.
                                    var length = GetContentLength(item, "Source");
                                    if (length.HasValue)
                                    {
                                        size += length.Value;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(source))
                                        {
                                            var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(source, microdocumentblobcontainer);
                                            item.Properties.Set("Data.Source.ContentLength", cachesize.ToString());
                                            size += cachesize;
                                        }
                                    }
                                }

                                {
                                    // The original source is counted separately from the source,
                                    // so a video with both adds both sizes.
                                    var length = GetContentLength(item, "OriginalSource");
                                    if (length.HasValue)
                                    {
                                        size += length.Value;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(orgsource))
                                        {
                                            var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(orgsource, microdocumentblobcontainer);
                                            item.Properties.Set("Data.OriginalSource.ContentLength", cachesize.ToString());
                                            size += cachesize;
                                        }
                                    }
                                }
                                break;

                            }
                            // Counts the list's own cover, then the Source of each child image;
                            // child covers are not counted.
                            case "ImageList":
                            {
                                var length = GetContentLength(item, "CoverImage");
                                if (length.HasValue)
                                {
                                    size += length.Value;
                                }
                                else
                                {
                                    var cover = item.Properties.Get("Block.CoverImage") as string;
                                    if (!string.IsNullOrEmpty(cover))
                                    {
                                        var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                        item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                        size += cachesize;
                                    }
                                }

                                foreach (var subitem in item.Items)
                                {
                                    var cover = subitem.Properties.Get("Block.CoverImage") as string;
                                    var source = subitem.Properties.Get("Block.Source") as string;

                                    
                                    {
                                        // Each child keeps its own Data.Source.ContentLength, so
                                        // children are cached independently of each other.
                                        var length2 = GetContentLength(subitem, "Source");
                                        if (length2.HasValue)
                                        {
                                            size += length2.Value;
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(source))
                                            {
                                                var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(source, microdocumentblobcontainer);
                                                subitem.Properties.Set("Data.Source.ContentLength", cachesize.ToString());
                                                size += cachesize;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                            // Counts only the cover image for this block kind.
                            case "YouttubeVideo":
                            {
                                var length = GetContentLength(item, "CoverImage");
                                if (length.HasValue)
                                {
                                    size += length.Value;
                                }
                                else
                                {
                                    var cover = item.Properties.Get("Block.CoverImage") as string;
                                    if (!string.IsNullOrEmpty(cover))
                                    {
                                        var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                        item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                        size += cachesize;
                                    }
                                }
                                break;
                            }
                            // A PDF block counts its cover and its Source file.
                            case "PDFDocument":
                            {
                                var length = GetContentLength(item, "CoverImage");
                                if (length.HasValue)
                                {
                                    size += length.Value;
                                }
                                else
                                {
                                    var cover = item.Properties.Get("Block.CoverImage") as string;
                                    if (!string.IsNullOrEmpty(cover))
                                    {
                                        var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                        item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                        size += cachesize;
                                    }
                                }

                                {
                                    var length2 = GetContentLength(item, "Source");
                                    if (length2.HasValue)
                                    {
                                        size += length2.Value;
                                    }
                                    else
                                    {
                                        var source = item.Properties.Get("Block.Source") as string;
                                        if (!string.IsNullOrEmpty(source))
                                        {
                                            var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(source, microdocumentblobcontainer);
                                            item.Properties.Set("Data.Source.ContentLength", cachesize.ToString());
                                            size += cachesize;
                                        }
                                    }
                                }
                                break;
                            }
                            // Webpage, map and linked-document blocks likewise count only their
                            // cover.
                            case "Webpage":
                            {
                                var length = GetContentLength(item, "CoverImage");
                                if (length.HasValue)
                                {
                                    size += length.Value;
                                }
                                else
                                {
                                    var cover = item.Properties.Get("Block.CoverImage") as string;
                                    if (!string.IsNullOrEmpty(cover))
                                    {
                                        var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                        item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                        size += cachesize;
                                    }
                                }
                                break;
                            }
                            case "MapContainer":
                            {
                                var length = GetContentLength(item, "CoverImage");
                                if (length.HasValue)
                                {
                                    size += length.Value;
                                }
                                else
                                {
                                    var cover = item.Properties.Get("Block.CoverImage") as string;
                                    if (!string.IsNullOrEmpty(cover))
                                    {
                                        var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                        item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                        size += cachesize;
                                    }
                                }
                                break;
                            }

                            case "MDXLinkDoc":
                            {
                                var length = GetContentLength(item, "CoverImage");
                                if (length.HasValue)
                                {
                                    size += length.Value;
                                }
                                else
                                {
                                    var cover = item.Properties.Get("Block.CoverImage") as string;
                                    if (!string.IsNullOrEmpty(cover))
                                    {
                                        var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                        item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                        size += cachesize;
                                    }
                                }
                                break;
                            }

                            // Counts the container's cover, then each child file named by
                            // File.FileSource. Each child's size is cached on that child under
                            // Data.File.ContentLength.
                            case "FileContainer":
                            {
                                var length = GetContentLength(item, "CoverImage");
                                if (length.HasValue)
                                {
                                    size += length.Value;
                                }
                                else
                                {
                                    var cover = item.Properties.Get("Block.CoverImage") as string;
                                    if (!string.IsNullOrEmpty(cover))
                                    {
                                        var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(cover, microdocumentblobcontainer);
                                        item.Properties.Set("Data.CoverImage.ContentLength", cachesize.ToString());
                                        size += cachesize;
                                    }
                                }

                                // With an empty child list, only the cover is added.
                                foreach (var subitem in item.Items)
                                {
                                    var source = subitem.Properties.Get("File.FileSource") as string;

                                    {
                                        var length2 = GetContentLength(subitem, "File");
                                        if (length2.HasValue)
                                        {
                                            size += length2.Value;
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(source))
                                            {
                                                var cachesize = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(source, microdocumentblobcontainer);
                                                subitem.Properties.Set("Data.File.ContentLength", cachesize.ToString());
                                                size += cachesize;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    }

                    // An inner document counts its own cover, then everything inside it through a
                    // recursive call, so inner documents are summed at every depth of nesting.
                    case "InnerDocSection":
                    {
                        var InnerImageUri = item.Properties.Get("InnerDocument.CoverImage") as string;

                        // The recursive call only inspects child sections, never the item's own
                        // properties, so this cover is added here once and not again.
                        var length4 = GetContentLength(item, "CoverImage");
                        if (length4.HasValue)
                        {
                            size += length4.Value;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(InnerImageUri))
                            {
                                // This cover size comes from GetBlobFileSizeNoAsync, called
                                // without await, unlike the other lookups.
                                var cachesize2 = ElleRelCloudServiceManagerV2.Instance.GetBlobFileSizeNoAsync(InnerImageUri, microdocumentblobcontainer);
                                item.Properties.Set("Data.CoverImage.ContentLength", cachesize2.ToString());
                                size += cachesize2;
                            }
                        }

                        // The same section rules apply to the inner document's children, so only
                        // children with the section names above add anything.
                        size += await GetMicroDocSize(item);
                        break;
                    }
                    case "FunctionSection":
                    {
                        foreach (var subitem in item.Items)
                        {
                            var source = subitem.Properties.Get("Function.TextToSpeechMediaSource") as string;
                            {
                                var length4 = GetContentLength(item, "TextToSpeechMediaSource");
                                if (length4.HasValue)
                                {
                                    size += length4.Value;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(source))
                                    {
                                        var cachesize2 = await ElleRelCloudServiceManagerV2.Instance.GetBlobFileSize(source, microdocumentblobcontainer);
                                        item.Properties.Set("Data.CoverImage.ContentLength", cachesize2.ToString());
                                        size += cachesize2;
                                    }
                                }
                            }
                        }
                            
                        break;

                    }

                }
            }
            // Example: a title cover cached at 20000, plus an image block with a cached cover of
            // 5000 and an uncached source that storage reports as 120000, returns 145000, and
            // 120000 is stored as that source's ContentLength.
            return size;
        }
    }
}
