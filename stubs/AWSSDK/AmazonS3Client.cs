// Stands in for the AWS SDK for .NET v1 (AWSSDK.dll), namespace Amazon.S3: the S3 client, its
// config and its exception, with only the members the Amazon connector calls. Each call is handed on to the
// AWSSDK.S3 3.7 package (extern alias v3).
extern alias v3;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using Amazon.S3.Model;
using Amazon.S3.Util;
using V3 = v3::Amazon.S3;
using V3Model = v3::Amazon.S3.Model;
using V3Runtime = v3::Amazon.Runtime;

namespace Amazon.S3
{
    public enum Protocol { HTTP, HTTPS }

    public class AmazonS3Config
    {
        internal Protocol CommunicationProtocol = Protocol.HTTPS;

        public AmazonS3Config WithCommunicationProtocol(Protocol protocol)
        {
            CommunicationProtocol = protocol;
            return this;
        }
    }

    public class AmazonS3Exception : Exception
    {
        public AmazonS3Exception() { }

        internal AmazonS3Exception(string message, string errorCode, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// This stub's exception carries only a message and ErrorCode, while the SDK's
        /// AmazonS3Exception also exposes StatusCode and RequestId.
        /// </summary>
        public string ErrorCode { get; private set; }
    }

    /// <summary>
    /// Talks to the service at s3.amazonaws.com (us-east-1), over http when the config's protocol
    /// is HTTP.
    /// </summary>
    public class AmazonS3Client
    {
        readonly V3.AmazonS3Client _s3;
        readonly Protocol _protocol;

        public AmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey, AmazonS3Config config)
        {
            _protocol = config.CommunicationProtocol;
            _s3 = new V3.AmazonS3Client(awsAccessKeyId, awsSecretAccessKey, new V3.AmazonS3Config
            {
                RegionEndpoint = v3::Amazon.RegionEndpoint.USEast1,
                UseHttp = _protocol == Protocol.HTTP
            });
        }

        public ListBucketsResponse ListBuckets()
        {
            return Call(() => new ListBucketsResponse(_s3.ListBuckets()));
        }

        public ListObjectsResponse ListObjects(ListObjectsRequest request)
        {
            return Call(() => new ListObjectsResponse(_s3.ListObjects(request.Real), request.BucketName));
        }

        public void PutBucket(PutBucketRequest request)
        {
            string location = AmazonS3Util.LocationConstraint(request.Region);
            if (location != null)
            {
                request.Real.UseClientRegion = false;
                request.Real.BucketRegionName = location;
            }
            Call(() => _s3.PutBucket(request.Real));
        }

        public void DeleteBucket(DeleteBucketRequest request)
        {
            Call(() => _s3.DeleteBucket(request.Real));
        }

        public GetObjectResponse GetObject(GetObjectRequest request)
        {
            return Call(() => new GetObjectResponse(_s3.GetObject(request.Real)));
        }

        /// <summary>
        /// Headers holds the HTTP headers of the HEAD reply as they came.
        /// </summary>
        public GetObjectMetadataResponse GetObjectMetadata(GetObjectMetadataRequest request)
        {
            var headers = new NameValueCollection();
            V3Runtime.ResponseEventHandler keep = (sender, e) =>
            {
                var args = e as V3Runtime.WebServiceResponseEventArgs;
                if (args != null && args.Request == request.Real && args.ResponseHeaders != null)
                    foreach (KeyValuePair<string, string> header in args.ResponseHeaders)
                        headers[header.Key] = header.Value;
            };
            _s3.AfterResponseEvent += keep;
            try
            {
                Call(() => _s3.GetObjectMetadata(request.Real));
            }
            finally
            {
                _s3.AfterResponseEvent -= keep;
            }
            return new GetObjectMetadataResponse(headers);
        }

        public DeleteObjectResponse DeleteObject(DeleteObjectRequest request)
        {
            return Call(() => { _s3.DeleteObject(request.Real); return new DeleteObjectResponse(); });
        }

        public void CopyObject(CopyObjectRequest request)
        {
            Call(() => _s3.CopyObject(request.Real));
        }

        public InitiateMultipartUploadResponse InitiateMultipartUpload(InitiateMultipartUploadRequest request)
        {
            return Call(() => new InitiateMultipartUploadResponse(_s3.InitiateMultipartUpload(request.Real)));
        }

        public UploadPartResponse UploadPart(UploadPartRequest request)
        {
            request.Real.InputStream = request.InputStream;
            return Call(() => new UploadPartResponse(_s3.UploadPart(request.Real)));
        }

        public void CompleteMultipartUpload(CompleteMultipartUploadRequest request)
        {
            Call(() => _s3.CompleteMultipartUpload(request.Real));
        }

        public void AbortMultipartUpload(AbortMultipartUploadRequest request)
        {
            Call(() => _s3.AbortMultipartUpload(request.Real));
        }

        public ListMultipartUploadsResponse ListMultipartUploads(ListMultipartUploadsRequest request)
        {
            return Call(() => new ListMultipartUploadsResponse(_s3.ListMultipartUploads(request.Real)));
        }

        public ListPartsResponse ListParts(ListPartsRequest request)
        {
            return Call(() => new ListPartsResponse(_s3.ListParts(request.Real)));
        }

        public GetACLResponse GetACL(GetACLRequest request)
        {
            return Call(() => new GetACLResponse(_s3.GetACL(request.Real)));
        }

        public void SetACL(SetACLRequest request)
        {
            Call(() => _s3.PutACL(new V3Model.PutACLRequest
            {
                BucketName = request.BucketName,
                Key = string.IsNullOrEmpty(request.Key) ? null : request.Key,
                AccessControlList = request.ACL.ToV3()
            }));
        }

        public GetBucketPolicyResponse GetBucketPolicy(GetBucketPolicyRequest request)
        {
            return Call(() => new GetBucketPolicyResponse(_s3.GetBucketPolicy(request.Real)));
        }

        public void PutBucketPolicy(PutBucketPolicyRequest request)
        {
            Call(() => _s3.PutBucketPolicy(request.Real));
        }

        public void DeleteBucketPolicy(DeleteBucketPolicyRequest request)
        {
            Call(() => _s3.DeleteBucketPolicy(request.Real));
        }

        public GetBucketLoggingResponse GetBucketLogging(GetBucketLoggingRequest request)
        {
            return Call(() => new GetBucketLoggingResponse(_s3.GetBucketLogging(request.Real)));
        }

        public void EnableBucketLogging(EnableBucketLoggingRequest request)
        {
            Call(() => _s3.PutBucketLogging(request.Real));
        }

        /// <summary>
        /// An empty logging status turns logging off.
        /// </summary>
        public void DisableBucketLogging(DisableBucketLoggingRequest request)
        {
            Call(() => _s3.PutBucketLogging(new V3Model.PutBucketLoggingRequest
            {
                BucketName = request.BucketName,
                LoggingConfig = new V3Model.S3BucketLoggingConfig()
            }));
        }

        public GetBucketLocationResponse GetBucketLocation(GetBucketLocationRequest request)
        {
            return Call(() => new GetBucketLocationResponse(_s3.GetBucketLocation(request.Real)));
        }

        public GetBucketVersioningResponse GetBucketVersioning(GetBucketVersioningRequest request)
        {
            return Call(() => new GetBucketVersioningResponse(_s3.GetBucketVersioning(request.Real)));
        }

        /// <summary>
        /// The address uses the client's protocol.
        /// </summary>
        public string GetPreSignedURL(GetPreSignedUrlRequest request)
        {
            request.Real.Protocol = _protocol == Protocol.HTTP ? V3.Protocol.HTTP : V3.Protocol.HTTPS;
            return Call(() => _s3.GetPreSignedURL(request.Real));
        }

        /// <summary>
        /// Service errors come out as AmazonS3Exception with the service's error code, and so does
        /// a request whose input stream is closed under it (a paused or cancelled part upload). A
        /// request that got no reply comes out as its WebException.
        /// </summary>
        static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (V3Runtime.AmazonServiceException ex) when (ex.ErrorCode == null && ex.InnerException is WebException)
            {
                throw ex.InnerException;
            }
            catch (V3Runtime.AmazonServiceException ex)
            {
                throw new AmazonS3Exception(ex.Message, ex.ErrorCode, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new AmazonS3Exception(ex.Message, null, ex);
            }
        }
    }
}
