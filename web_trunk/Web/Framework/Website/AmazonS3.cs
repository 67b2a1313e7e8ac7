using System.Net;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace web_trunk.Web.Framework.Website;

// the S3 store of the avatar images: the AWSSDK.S3 client, pointed by Settings (S3ServiceUrl, path-style
// addressing, S3AccessKey/S3SecretKey) at the S3 server that holds the "assets" bucket
public static class AmazonS3
{
    private static readonly Lazy<AmazonS3Client> Client = new(() => new AmazonS3Client(
        new BasicAWSCredentials(Settings.S3AccessKey, Settings.S3SecretKey),
        new AmazonS3Config
        {
            ServiceURL = Settings.S3ServiceUrl,
            ForcePathStyle = true,
            RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
            ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
        }));

    // the object's metadata, or null when the bucket holds no such object
    public static async Task<GetObjectMetadataResponse> GetObjectMetadataAsync(string bucketName, string key)
    {
        try
        {
            return await Client.Value.GetObjectMetadataAsync(bucketName, key);
        }
        catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public static Task<DeleteObjectResponse> DeleteObjectAsync(string bucketName, string key) => Client.Value.DeleteObjectAsync(bucketName, key);

    // sent whole (not aws-chunked), which every S3 server stores as sent
    public static Task<PutObjectResponse> PutObjectAsync(PutObjectRequest request)
    {
        request.UseChunkEncoding = false;
        return Client.Value.PutObjectAsync(request);
    }
}
