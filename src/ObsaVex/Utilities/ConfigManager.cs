namespace ObsaVex.Utilities
{
    public interface IConfigManager
    {

        string SecretKey { get; }
        int TokenExpiryDays { get; }
        string ScreenShotPaths { get; }

        string AWSAccessKey { get; }
        string AWSSecretKey { get; }
        string AWSBucketName { get; }
        string AWSRegion { get; }
        string Message { get; }
        int Duration { get; }

        string EncryptionKey { get; }

    }
}
