// Stands in for the AWS SDK for .NET v1 (AWSSDK.dll), namespace Amazon.S3.Model: the responses and
// the listed items that the Amazon connector reads, filled from the AWSSDK.S3 3.7 replies (extern alias v3).
extern alias v3;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Amazon.S3.Util;
using V3Model = v3::Amazon.S3.Model;

namespace Amazon.S3.Model
{
    public class S3Response : IDisposable
    {
        readonly IDisposable _real;

        internal S3Response(IDisposable real, Stream responseStream)
        {
            _real = real;
            ResponseStream = responseStream;
        }

        public Stream ResponseStream { get; private set; }

        public void Dispose()
        {
            if (_real != null)
                _real.Dispose();
        }
    }

    public class Owner
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }

        internal static Owner From(V3Model.Owner owner)
        {
            return owner == null ? null : new Owner { Id = owner.Id, DisplayName = owner.DisplayName };
        }
    }

    public class S3Bucket
    {
        public string BucketName { get; internal set; }
        public string CreationDate { get; internal set; }
    }

    public class ListBucketsResponse
    {
        internal ListBucketsResponse(V3Model.ListBucketsResponse response)
        {
            Buckets = new List<S3Bucket>();
            foreach (V3Model.S3Bucket bucket in response.Buckets ?? new List<V3Model.S3Bucket>())
                Buckets.Add(new S3Bucket { BucketName = bucket.BucketName, CreationDate = AmazonS3Util.FormatDate(bucket.CreationDate) });
        }

        public List<S3Bucket> Buckets { get; private set; }
    }

    public class S3Object
    {
        public string BucketName { get; internal set; }
        public string Key { get; internal set; }
        public long Size { get; internal set; }
        public string LastModified { get; internal set; }
        public string StorageClass { get; internal set; }
        public Owner Owner { get; internal set; }
    }

    public class ListObjectsResponse
    {
        internal ListObjectsResponse(V3Model.ListObjectsResponse response, string bucketName)
        {
            IsTruncated = response.IsTruncated;
            NextMarker = response.NextMarker;
            S3Objects = new List<S3Object>();
            foreach (V3Model.S3Object item in response.S3Objects ?? new List<V3Model.S3Object>())
                S3Objects.Add(new S3Object
                {
                    BucketName = bucketName,
                    Key = item.Key,
                    Size = item.Size,
                    LastModified = AmazonS3Util.FormatDate(item.LastModified),
                    StorageClass = item.StorageClass == null ? null : item.StorageClass.Value,
                    Owner = Owner.From(item.Owner)
                });
        }

        public List<S3Object> S3Objects { get; private set; }
        public bool IsTruncated { get; private set; }
        public string NextMarker { get; private set; }
    }

    /// <summary>
    /// Metadata holds the object's x-amz-meta-* headers by their full names.
    /// </summary>
    public class GetObjectResponse : S3Response
    {
        internal GetObjectResponse(V3Model.GetObjectResponse response) : base(response, response.ResponseStream)
        {
            ContentLength = response.ContentLength;
            Metadata = new NameValueCollection();
            foreach (string name in response.Metadata.Keys)
                Metadata[name] = response.Metadata[name];
        }

        public long ContentLength { get; private set; }
        public NameValueCollection Metadata { get; private set; }
    }

    /// <summary>
    /// A delete's reply has no body, so ResponseStream is null.
    /// </summary>
    public class DeleteObjectResponse : S3Response
    {
        internal DeleteObjectResponse() : base(null, null) { }
    }

    public class GetObjectMetadataResponse
    {
        internal GetObjectMetadataResponse(NameValueCollection headers)
        {
            Headers = headers;
        }

        public NameValueCollection Headers { get; private set; }
    }

    public class InitiateMultipartUploadResponse
    {
        internal InitiateMultipartUploadResponse(V3Model.InitiateMultipartUploadResponse response)
        {
            UploadId = response.UploadId;
        }

        public string UploadId { get; private set; }
    }

    public class UploadPartResponse
    {
        internal UploadPartResponse(V3Model.UploadPartResponse response)
        {
            PartNumber = response.PartNumber;
            ETag = response.ETag;
        }

        internal int PartNumber;
        public string ETag { get; private set; }
    }

    public class UploadPartProgressArgs : EventArgs
    {
        internal UploadPartProgressArgs(long transferredBytes)
        {
            TransferredBytes = transferredBytes;
        }

        public long TransferredBytes { get; private set; }
    }

    public class PartETag
    {
        public PartETag(int partNumber, string eTag)
        {
            PartNumber = partNumber;
            ETag = eTag;
        }

        public int PartNumber { get; private set; }
        public string ETag { get; private set; }
    }

    public class PartDetail : PartETag
    {
        internal PartDetail(int partNumber, string eTag) : base(partNumber, eTag) { }
    }

    public class ListPartsResponse
    {
        internal ListPartsResponse(V3Model.ListPartsResponse response)
        {
            IsTruncated = response.IsTruncated;
            NextPartNumberMarker = response.NextPartNumberMarker;
            Parts = new List<PartDetail>();
            foreach (V3Model.PartDetail part in response.Parts ?? new List<V3Model.PartDetail>())
                Parts.Add(new PartDetail(part.PartNumber, part.ETag));
        }

        public List<PartDetail> Parts { get; private set; }
        public bool IsTruncated { get; private set; }
        public int NextPartNumberMarker { get; private set; }
    }

    public class MultipartUpload
    {
        public string Key { get; internal set; }
        public string UploadId { get; internal set; }
    }

    public class ListMultipartUploadsResponse
    {
        internal ListMultipartUploadsResponse(V3Model.ListMultipartUploadsResponse response)
        {
            MultipartUploads = new List<MultipartUpload>();
            foreach (V3Model.MultipartUpload upload in response.MultipartUploads ?? new List<V3Model.MultipartUpload>())
                MultipartUploads.Add(new MultipartUpload { Key = upload.Key, UploadId = upload.UploadId });
        }

        public List<MultipartUpload> MultipartUploads { get; private set; }
    }

    public class GetACLResponse : S3Response
    {
        internal GetACLResponse(V3Model.GetACLResponse response) : base(null, null)
        {
            AccessControlList = S3AccessControlList.From(response.AccessControlList);
        }

        public GetACLResponse() : base(null, null) { }

        public S3AccessControlList AccessControlList { get; private set; }
    }

    public class GetBucketPolicyResponse
    {
        internal GetBucketPolicyResponse(V3Model.GetBucketPolicyResponse response)
        {
            Policy = response.Policy;
        }

        public string Policy { get; private set; }
    }

    public class GetBucketLoggingResponse
    {
        internal GetBucketLoggingResponse(V3Model.GetBucketLoggingResponse response)
        {
            BucketLoggingConfig = S3BucketLoggingConfig.From(response.BucketLoggingConfig);
        }

        public S3BucketLoggingConfig BucketLoggingConfig { get; private set; }
    }

    public class GetBucketLocationResponse
    {
        internal GetBucketLocationResponse(V3Model.GetBucketLocationResponse response)
        {
            Location = response.Location == null ? "" : response.Location.Value;
        }

        public string Location { get; private set; }
    }

    public class S3BucketVersioningConfig
    {
        public string Status { get; internal set; }
    }

    public class GetBucketVersioningResponse
    {
        internal GetBucketVersioningResponse(V3Model.GetBucketVersioningResponse response)
        {
            VersioningConfig = new S3BucketVersioningConfig
            {
                Status = response.VersioningConfig == null || response.VersioningConfig.Status == null ? "Off" : response.VersioningConfig.Status.Value
            };
        }

        public S3BucketVersioningConfig VersioningConfig { get; private set; }
    }
}
