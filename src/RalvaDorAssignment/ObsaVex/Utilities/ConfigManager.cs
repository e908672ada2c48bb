/*
 * Exposes application settings through an interface. Each value is read from the injected
 * configuration every time its property is accessed, so nothing is cached.
 */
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

    public class ConfigManager : IConfigManager
    {
        private readonly IConfiguration _configuration;

        public ConfigManager(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Each key is the property's own name via nameof, so renaming a property changes which key
        /// is read. The ! only silences nullable warnings, and a missing key still returns null.
        /// </summary>
        public string SecretKey => _configuration[nameof(SecretKey)]!;
        /// <summary>
        /// GetValue&lt;int&gt; yields 0 when the key is absent and throws if the stored value
        /// cannot be converted to an int.
        /// </summary>
        public int TokenExpiryDays => _configuration.GetValue<int>(nameof(TokenExpiryDays));
        public string ScreenShotPaths => _configuration[nameof(ScreenShotPaths)]!;

        public string AWSAccessKey => _configuration[nameof(AWSAccessKey)]!;
        public string AWSSecretKey => _configuration[nameof(AWSSecretKey)]!;
        public string AWSBucketName => _configuration[nameof(AWSBucketName)]!;
        public string AWSRegion => _configuration[nameof(AWSRegion)]!;
        public string Message => _configuration[nameof(Message)]!;
        public int Duration => _configuration.GetValue<int>(nameof(Duration));

        public string EncryptionKey => _configuration[nameof(EncryptionKey)]!;
    }
}
