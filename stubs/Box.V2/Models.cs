// Stand-in for Box's .NET SDK (Box.V2.Models): the items, requests and upload-session shapes of the Box REST API.
using System.Collections.Generic;

namespace Box.V2.Models
{
    /// <summary>
    /// This stub keeps only id, type and name; the SDK's item also carries fields such as size and
    /// timestamps.
    /// </summary>
    public class BoxItem
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
    }

    public sealed class BoxFolder : BoxItem
    {
    }

    public sealed class BoxFile : BoxItem
    {
        public BoxSharedLink SharedLink { get; set; }
    }

    public sealed class BoxSharedLink
    {
        public string Url { get; set; }
    }

    public sealed class BoxUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Login { get; set; }
    }

    public sealed class BoxCollection<T>
    {
        public int TotalCount { get; set; }
        public List<T> Entries { get; set; }
    }

    public class BoxItemRequest
    {
        public string Name { get; set; }
        public BoxRequestEntity Parent { get; set; }
    }

    public sealed class BoxFileRequest : BoxItemRequest
    {
    }

    public sealed class BoxFolderRequest : BoxItemRequest
    {
    }

    public sealed class BoxRequestEntity
    {
        public string Id { get; set; }
    }

    public enum BoxSharedLinkAccessType
    {
        /// <summary>
        /// This stub defines only the open level; the SDK's enum also has company and
        /// collaborators.
        /// </summary>
        open
    }

    public sealed class BoxSharedLinkRequest
    {
        public BoxSharedLinkAccessType? Access { get; set; }
    }

    public sealed class BoxFileUploadSessionRequest
    {
        public string FolderId { get; set; }
        public long FileSize { get; set; }
        public string FileName { get; set; }
    }

    public sealed class BoxFileUploadSession
    {
        public string Id { get; set; }
        public long PartSize { get; set; }
        public int TotalParts { get; set; }
        public BoxSessionEndpoint SessionEndpoints { get; set; }
    }

    public sealed class BoxSessionEndpoint
    {
        public string UploadPart { get; set; }
        public string Commit { get; set; }
    }

    public sealed class BoxUploadPartResponse
    {
        public BoxSessionPartInfo Part { get; set; }
    }

    public sealed class BoxSessionPartInfo
    {
        public string PartId { get; set; }
        public long Offset { get; set; }
        public long Size { get; set; }
        public string Sha1 { get; set; }
    }

    public sealed class BoxSessionParts
    {
        public BoxSessionParts(List<BoxSessionPartInfo> parts)
        {
            Parts = parts;
        }

        public List<BoxSessionPartInfo> Parts { get; }
    }
}
