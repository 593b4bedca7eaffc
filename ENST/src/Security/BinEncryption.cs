using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ENST.Security
{
    /// <summary>
    /// Encryption of the saved data files. v2 files are a container of their own: a magic, the
    /// file kind, a nonce, a tag and the AES-GCM ciphertext under a master key made on first use
    /// and kept in the key store. v1 files are plain AES-CBC under the parser's key and IV.
    /// </summary>
    internal static class BinEncryption
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("ENSTBIN2");
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int HeaderSize = 8 + 1 + NonceSize + TagSize;

        internal static IMasterKeyStore KeyStore { get; set; } = new SecureStorageMasterKeyStore();

        public static bool IsV2Container(byte[] inData)
        {
            return inData != null && inData.Length >= HeaderSize && inData.AsSpan(0, Magic.Length).SequenceEqual(Magic);
        }

        public static async Task<byte[]> EncryptAsync(BinFileKind inKind, byte[] inPlain)
        {
            byte[] key = await KeyStore.GetAsync().ConfigureAwait(false);
            if (key == null)
            {
                key = RandomNumberGenerator.GetBytes(32);
                await KeyStore.SetAsync(key).ConfigureAwait(false);
            }
            byte[] output = new byte[HeaderSize + inPlain.Length];
            Magic.CopyTo(output, 0);
            output[Magic.Length] = (byte)inKind;
            Span<byte> nonce = output.AsSpan(Magic.Length + 1, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(key, TagSize))
            {
                aes.Encrypt(nonce, inPlain, output.AsSpan(HeaderSize), output.AsSpan(Magic.Length + 1 + NonceSize, TagSize), output.AsSpan(0, Magic.Length + 1));
            }
            return output;
        }

        /// <summary>
        /// Gives null when the data is damaged, of another kind, or the key does not fit.
        /// </summary>
        public static async Task<byte[]> DecryptAsync(BinFileKind inKind, byte[] inData)
        {
            byte[] key = await KeyStore.GetAsync().ConfigureAwait(false);
            if (key == null || !IsV2Container(inData) || inData[Magic.Length] != (byte)inKind)
            {
                return null;
            }
            byte[] plain = new byte[inData.Length - HeaderSize];
            try
            {
                using (var aes = new AesGcm(key, TagSize))
                {
                    aes.Decrypt(inData.AsSpan(Magic.Length + 1, NonceSize), inData.AsSpan(HeaderSize), inData.AsSpan(Magic.Length + 1 + NonceSize, TagSize), plain, inData.AsSpan(0, Magic.Length + 1));
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
            return plain;
        }

        /// <summary>
        /// Reads a v1 file; null when it does not decrypt.
        /// </summary>
        public static byte[] DecryptData(Stream inStream, byte[] inKey, byte[] inIv)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = inKey;
                    aes.IV = inIv;
                    using (var decryptor = new CryptoStream(inStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var output = new MemoryStream())
                    {
                        decryptor.CopyTo(output);
                        return output.ToArray();
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Keeps the master key in the platform's secure storage.
    /// </summary>
    internal class SecureStorageMasterKeyStore : IMasterKeyStore
    {
        private const string KeyName = "ENST.MasterKey";

        public async Task<byte[]> GetAsync()
        {
            string value = await SecureStorage.Default.GetAsync(KeyName).ConfigureAwait(false);
            return string.IsNullOrEmpty(value) ? null : Convert.FromBase64String(value);
        }

        public Task SetAsync(byte[] masterKey)
        {
            return SecureStorage.Default.SetAsync(KeyName, Convert.ToBase64String(masterKey));
        }

        public Task DeleteAsync()
        {
            SecureStorage.Default.Remove(KeyName);
            return Task.CompletedTask;
        }
    }
}
