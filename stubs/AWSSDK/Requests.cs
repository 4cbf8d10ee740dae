// Stands in for the AWS SDK for .NET v1 (AWSSDK.dll), namespace Amazon.S3.Model: the request
// classes the Amazon connector builds, with their fluent With... calls. Each fills the matching AWSSDK.S3 3.7
// request (extern alias v3) that AmazonS3Client hands on.
extern alias v3;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using V3 = v3::Amazon.S3;
using V3Model = v3::Amazon.S3.Model;

namespace Amazon.S3.Model
{
    public class S3Request
    {
        internal Stream InputStream;

        public S3Request WithInputStream(Stream inputStream)
        {
            InputStream = inputStream;
            return this;
        }
    }

    public class ListObjectsRequest
    {
        internal readonly V3Model.ListObjectsRequest Real = new V3Model.ListObjectsRequest();

        public string BucketName { get => Real.BucketName; set => Real.BucketName = value; }
        public string Delimiter { get => Real.Delimiter; set => Real.Delimiter = value; }
        public string Marker { get => Real.Marker; set => Real.Marker = value; }
        public int MaxKeys { get => Real.MaxKeys; set => Real.MaxKeys = value; }

        public ListObjectsRequest WithBucketName(string bucketName) { BucketName = bucketName; return this; }
        public ListObjectsRequest WithPrefix(string prefix) { Real.Prefix = prefix; return this; }
        public ListObjectsRequest WithMaxKeys(int maxKeys) { MaxKeys = maxKeys; return this; }
    }

    public class PutBucketRequest
    {
        internal readonly V3Model.PutBucketRequest Real = new V3Model.PutBucketRequest();
        internal S3Region? Region;

        public PutBucketRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public PutBucketRequest WithBucketRegion(S3Region region) { Region = region; return this; }
    }

    public class DeleteBucketRequest
    {
        internal readonly V3Model.DeleteBucketRequest Real = new V3Model.DeleteBucketRequest();

        public DeleteBucketRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
    }

    public class GetObjectRequest
    {
        internal readonly V3Model.GetObjectRequest Real = new V3Model.GetObjectRequest();

        public GetObjectRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public GetObjectRequest WithKey(string key) { Real.Key = key; return this; }
        public GetObjectRequest WithByteRangeLong(long start, long end) { Real.ByteRange = new V3Model.ByteRange(start, end); return this; }

        /// <summary>
        /// 3.7 has no timeout of its own for a GET; the client's timeouts apply.
        /// </summary>
        public GetObjectRequest WithTimeout(int timeout) { return this; }
    }

    public class GetObjectMetadataRequest
    {
        internal readonly V3Model.GetObjectMetadataRequest Real = new V3Model.GetObjectMetadataRequest();

        public GetObjectMetadataRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public GetObjectMetadataRequest WithKey(string key) { Real.Key = key; return this; }
    }

    public class DeleteObjectRequest
    {
        internal readonly V3Model.DeleteObjectRequest Real = new V3Model.DeleteObjectRequest();

        public DeleteObjectRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public DeleteObjectRequest WithKey(string key) { Real.Key = key; return this; }
    }

    public class CopyObjectRequest
    {
        internal readonly V3Model.CopyObjectRequest Real = new V3Model.CopyObjectRequest();
        S3StorageClass _storageClass;
        S3MetadataDirective _directive;

        public string ContentType { get => Real.ContentType; set => Real.ContentType = value; }

        public S3StorageClass StorageClass
        {
            get => _storageClass;
            set
            {
                _storageClass = value;
                Real.StorageClass = value == S3StorageClass.ReducedRedundancy ? V3.S3StorageClass.ReducedRedundancy : V3.S3StorageClass.Standard;
            }
        }

        public S3MetadataDirective Directive
        {
            get => _directive;
            set
            {
                _directive = value;
                Real.MetadataDirective = value == S3MetadataDirective.REPLACE ? V3.S3MetadataDirective.REPLACE : V3.S3MetadataDirective.COPY;
            }
        }

        public CopyObjectRequest WithSourceBucket(string sourceBucket) { Real.SourceBucket = sourceBucket; return this; }
        public CopyObjectRequest WithSourceKey(string sourceKey) { Real.SourceKey = sourceKey; return this; }
        public CopyObjectRequest WithDestinationBucket(string destinationBucket) { Real.DestinationBucket = destinationBucket; return this; }
        public CopyObjectRequest WithDestinationKey(string destinationKey) { Real.DestinationKey = destinationKey; return this; }

        /// <summary>
        /// Each header is sent with the copy as it is named; a storage class given here replaces
        /// the StorageClass set before.
        /// </summary>
        public void AddHeaders(NameValueCollection headers)
        {
            foreach (string name in headers.Keys)
            {
                if (string.Equals(name, "x-amz-storage-class", StringComparison.OrdinalIgnoreCase))
                    Real.StorageClass = new V3.S3StorageClass(headers[name]);
                else
                    Real.Headers[name] = headers[name];
            }
        }
    }

    public class InitiateMultipartUploadRequest
    {
        internal readonly V3Model.InitiateMultipartUploadRequest Real = new V3Model.InitiateMultipartUploadRequest();

        public InitiateMultipartUploadRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public InitiateMultipartUploadRequest WithKey(string key) { Real.Key = key; return this; }
    }

    /// <summary>
    /// A part is PartSize bytes (or what is left) read from the input stream where it stands, or
    /// from FilePosition in the file at FilePath.
    /// </summary>
    public class UploadPartRequest : S3Request
    {
        internal readonly V3Model.UploadPartRequest Real = new V3Model.UploadPartRequest();

        public UploadPartRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public UploadPartRequest WithKey(string key) { Real.Key = key; return this; }
        public UploadPartRequest WithUploadId(string uploadId) { Real.UploadId = uploadId; return this; }
        public UploadPartRequest WithPartNumber(int partNumber) { Real.PartNumber = partNumber; return this; }
        public UploadPartRequest WithPartSize(long partSize) { Real.PartSize = partSize; return this; }
        public UploadPartRequest WithFilePosition(long filePosition) { Real.FilePosition = filePosition; return this; }
        public UploadPartRequest WithFilePath(string filePath) { Real.FilePath = filePath; return this; }
        public UploadPartRequest WithTimeout(int timeout) { Real.Timeout = TimeSpan.FromMilliseconds(timeout); return this; }

        /// <summary>
        /// The handler gets the bytes of this part sent so far.
        /// </summary>
        public UploadPartRequest WithSubscriber(EventHandler<UploadPartProgressArgs> subscriber)
        {
            Real.StreamTransferProgress += (sender, e) => subscriber(this, new UploadPartProgressArgs(e.TransferredBytes));
            return this;
        }
    }

    public class CompleteMultipartUploadRequest
    {
        internal readonly V3Model.CompleteMultipartUploadRequest Real = new V3Model.CompleteMultipartUploadRequest();

        public CompleteMultipartUploadRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public CompleteMultipartUploadRequest WithKey(string key) { Real.Key = key; return this; }
        public CompleteMultipartUploadRequest WithUploadId(string uploadId) { Real.UploadId = uploadId; return this; }

        public CompleteMultipartUploadRequest WithPartETags(IEnumerable<UploadPartResponse> responses)
        {
            foreach (UploadPartResponse response in responses)
                Real.AddPartETags(new V3Model.PartETag(response.PartNumber, response.ETag));
            return this;
        }

        public CompleteMultipartUploadRequest WithPartETags(params PartETag[] partETags)
        {
            foreach (PartETag partETag in partETags)
                Real.AddPartETags(new V3Model.PartETag(partETag.PartNumber, partETag.ETag));
            return this;
        }
    }

    public class AbortMultipartUploadRequest
    {
        internal readonly V3Model.AbortMultipartUploadRequest Real = new V3Model.AbortMultipartUploadRequest();

        public AbortMultipartUploadRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public AbortMultipartUploadRequest WithKey(string key) { Real.Key = key; return this; }
        public AbortMultipartUploadRequest WithUploadId(string uploadId) { Real.UploadId = uploadId; return this; }
    }

    public class ListMultipartUploadsRequest
    {
        internal readonly V3Model.ListMultipartUploadsRequest Real = new V3Model.ListMultipartUploadsRequest();

        public ListMultipartUploadsRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public ListMultipartUploadsRequest WithPrefix(string prefix) { Real.Prefix = prefix; return this; }
    }

    public class ListPartsRequest
    {
        internal readonly V3Model.ListPartsRequest Real = new V3Model.ListPartsRequest();

        public string PartNumberMarker { get => Real.PartNumberMarker; set => Real.PartNumberMarker = value; }

        public ListPartsRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public ListPartsRequest WithKey(string key) { Real.Key = key; return this; }
        public ListPartsRequest WithUploadId(string uploadId) { Real.UploadId = uploadId; return this; }
    }

    /// <summary>
    /// An empty key asks for the bucket's ACL.
    /// </summary>
    public class GetACLRequest
    {
        internal readonly V3Model.GetACLRequest Real = new V3Model.GetACLRequest();

        public GetACLRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public GetACLRequest WithKey(string key) { Real.Key = string.IsNullOrEmpty(key) ? null : key; return this; }
    }

    /// <summary>
    /// Without a key it sets the bucket's ACL.
    /// </summary>
    public class SetACLRequest
    {
        internal string BucketName, Key;
        internal S3AccessControlList ACL;

        public SetACLRequest WithBucketName(string bucketName) { BucketName = bucketName; return this; }
        public SetACLRequest WithKey(string key) { Key = key; return this; }
        public SetACLRequest WithACL(S3AccessControlList acl) { ACL = acl; return this; }
    }

    public class GetBucketPolicyRequest
    {
        internal readonly V3Model.GetBucketPolicyRequest Real = new V3Model.GetBucketPolicyRequest();

        public GetBucketPolicyRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
    }

    public class PutBucketPolicyRequest
    {
        internal readonly V3Model.PutBucketPolicyRequest Real = new V3Model.PutBucketPolicyRequest();

        public PutBucketPolicyRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public PutBucketPolicyRequest WithPolicy(string policy) { Real.Policy = policy; return this; }
    }

    public class DeleteBucketPolicyRequest
    {
        internal readonly V3Model.DeleteBucketPolicyRequest Real = new V3Model.DeleteBucketPolicyRequest();

        public DeleteBucketPolicyRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
    }

    public class GetBucketLoggingRequest
    {
        internal readonly V3Model.GetBucketLoggingRequest Real = new V3Model.GetBucketLoggingRequest();

        public GetBucketLoggingRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
    }

    public class EnableBucketLoggingRequest
    {
        internal readonly V3Model.PutBucketLoggingRequest Real = new V3Model.PutBucketLoggingRequest();

        public EnableBucketLoggingRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }

        public EnableBucketLoggingRequest WithLoggingConfig(S3BucketLoggingConfig loggingConfig)
        {
            Real.LoggingConfig = new V3Model.S3BucketLoggingConfig
            {
                TargetBucketName = loggingConfig.TargetBucketName,
                TargetPrefix = loggingConfig.TargetPrefix
            };
            return this;
        }
    }

    public class DisableBucketLoggingRequest
    {
        public string BucketName { get; set; }
    }

    public class GetBucketLocationRequest
    {
        internal readonly V3Model.GetBucketLocationRequest Real = new V3Model.GetBucketLocationRequest();

        public GetBucketLocationRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
    }

    public class GetBucketVersioningRequest
    {
        internal readonly V3Model.GetBucketVersioningRequest Real = new V3Model.GetBucketVersioningRequest();

        public GetBucketVersioningRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
    }

    /// <summary>
    /// Without a key it is the bucket's address.
    /// </summary>
    public class GetPreSignedUrlRequest
    {
        internal readonly V3Model.GetPreSignedUrlRequest Real = new V3Model.GetPreSignedUrlRequest();

        public GetPreSignedUrlRequest WithBucketName(string bucketName) { Real.BucketName = bucketName; return this; }
        public GetPreSignedUrlRequest WithKey(string key) { Real.Key = key; return this; }
        public GetPreSignedUrlRequest WithExpires(DateTime expires) { Real.Expires = expires; return this; }
    }
}
