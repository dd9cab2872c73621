using System;
using System.Text;
using System.Security.Cryptography;

namespace Talmero.Core
{
    /// <summary>
    /// 암호화 및 복호화 작업을 담당하는 유틸리티 클래스입니다.
    /// </summary>
    public static class EncryptionUtils
    {
        // AES-256에 필요한 상수 정의
        private const int AES_KEY_SIZE = 32; // 256비트 = 32바이트
        private const int AES_IV_SIZE = 16;  // AES는 항상 16바이트 IV를 사용

        /// <summary>
        /// AES-256 암호화/복호화를 위한 Key와 IV의 길이를 검증합니다.
        /// </summary>
        /// <param name="key">검증할 키 문자열</param>
        /// <param name="iv">검증할 IV 문자열</param>
        /// <exception cref="ArgumentNullException">Key 또는 IV가 null이거나 빈 문자열인 경우</exception>
        /// <exception cref="ArgumentException">Key 또는 IV의 길이가 정확하지 않은 경우</exception>
        private static void ValidateAES256KeyAndIV(string key, string iv)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key), "Key는 null이거나 비어있을 수 없습니다.");
            }

            if (string.IsNullOrEmpty(iv))
            {
                throw new ArgumentNullException(nameof(iv), "IV는 null이거나 비어있을 수 없습니다.");
            }

            // Length is checked in UTF-8 bytes, not characters. 32 ASCII characters pass, but 32
            // characters that include one two-byte character give 33 bytes and throw.
            var keyByteCount = Encoding.UTF8.GetByteCount(key);
            if (keyByteCount != AES_KEY_SIZE)
            {
                throw new ArgumentException($"Key는 {AES_KEY_SIZE}바이트여야 합니다. (현재: {keyByteCount}바이트)", nameof(key));
            }

            var ivByteCount = Encoding.UTF8.GetByteCount(iv);
            if (ivByteCount != AES_IV_SIZE)
            {
                throw new ArgumentException($"IV는 {AES_IV_SIZE}바이트여야 합니다. (현재: {ivByteCount}바이트)", nameof(iv));
            }
        }

        /// <summary>
        /// AES-256 암호화/복호화를 위한 바이트 배열 Key와 IV의 길이를 검증합니다.
        /// </summary>
        /// <param name="key">검증할 키 바이트 배열</param>
        /// <param name="iv">검증할 IV 바이트 배열</param>
        /// <exception cref="ArgumentNullException">Key 또는 IV가 null인 경우</exception>
        /// <exception cref="ArgumentException">Key 또는 IV의 길이가 정확하지 않은 경우</exception>
        private static void ValidateAES256KeyAndIV(byte[] key, byte[] iv)
        {
            // A null array throws ArgumentException, not ArgumentNullException, and the message
            // shows "null" in place of the length.
            if (key == null || key.Length != AES_KEY_SIZE)
            {
                throw new ArgumentException($"Key는 {AES_KEY_SIZE}바이트여야 합니다. (현재: {key?.Length.ToString() ?? "null"}바이트)", nameof(key));
            }

            if (iv == null || iv.Length != AES_IV_SIZE)
            {
                throw new ArgumentException($"IV는 {AES_IV_SIZE}바이트여야 합니다. (현재: {iv?.Length.ToString() ?? "null"}바이트)", nameof(iv));
            }
        }

        /// <summary>
        /// 16진수 문자열을 바이트 배열로 변환합니다.
        /// </summary>
        /// <param name="hex">변환할 16진수 문자열 (예: "48656c6c6f" → "Hello")</param>
        /// <returns>변환된 바이트 배열</returns>
        /// <exception cref="ArgumentNullException">hex가 null이거나 비어있는 경우</exception>
        /// <exception cref="ArgumentException">hex의 길이가 홀수이거나 유효하지 않은 16진수 문자열인 경우</exception>
        public static byte[] FromHexString(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                throw new ArgumentNullException(nameof(hex), "hex 문자열은 null이거나 비어있을 수 없습니다.");
            }

            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("hex 문자열의 길이는 짝수여야 합니다.", nameof(hex));
            }

            // Each byte takes two hex digits, so "48656c6c6f" (10 characters) gives 5 bytes. The
            // shifts halve the length and double the index.
            byte[] result = new byte[hex.Length >> 1];
            for (int i = 0; i < result.Length; i++)
            {
                // A pair that is not hex makes Convert.ToByte throw FormatException.
                result[i] = Convert.ToByte(hex.Substring(i << 1, 2), 16);
            }
            return result;
        }

        /// <summary>
        /// AES-256 암호화 알고리즘을 사용하여 문자열을 암호화합니다.
        /// </summary>
        /// <param name="plainText">암호화할 원본 문자열</param>
        /// <param name="key">암호화 키 (32바이트 문자열, AES-256)</param>
        /// <param name="iv">초기화 벡터 (16바이트 문자열, AES 표준)</param>
        /// <returns>Base64로 인코딩된 암호화된 문자열</returns>
        /// <exception cref="ArgumentNullException">plainText, Key 또는 IV가 null이거나 빈 문자열인 경우</exception>
        /// <exception cref="ArgumentException">Key 또는 IV의 길이가 정확하지 않은 경우</exception>
        public static string EncryptAES256(string plainText, string key, string iv)
        {
            // The strings are validated before encoding so that errors name the string parameters.
            // The byte-array overload then checks the encoded arrays again.
            ValidateAES256KeyAndIV(key, iv);
            
            return EncryptAES256(plainText, Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv));
        }

        /// <summary>
        /// AES-256 암호화 알고리즘을 사용하여 문자열을 암호화합니다.
        /// </summary>
        /// <param name="plainText">암호화할 원본 문자열</param>
        /// <param name="key">암호화 키 (32바이트, AES-256)</param>
        /// <param name="iv">초기화 벡터 (16바이트, AES 표준)</param>
        /// <returns>Base64로 인코딩된 암호화된 문자열</returns>
        /// <exception cref="ArgumentNullException">plainText가 null이거나 빈 문자열인 경우</exception>
        /// <exception cref="ArgumentException">Key 또는 IV가 null이거나 길이가 정확하지 않은 경우</exception>
        public static string EncryptAES256(string plainText, byte[] key, byte[] iv)
        {
            // Empty plaintext is rejected, so an empty string can never round-trip through these
            // methods.
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException(nameof(plainText), "암호화할 텍스트는 null이거나 비어있을 수 없습니다.");
            }

            ValidateAES256KeyAndIV(key, iv);

            // Aes.Create defaults to CBC with PKCS7 padding, and a 32-byte key selects AES-256.
            // The output is the UTF-8 length rounded up to the next multiple of 16: 5 bytes give
            // 16, and 16 bytes give 32.
            using var aes = Aes.Create();
            aes.Key = key;
            aes.IV = iv;

            var encryptor = aes.CreateEncryptor();
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
        }
        
        /// <summary>
        /// AES-256 암호화 알고리즘을 사용하여 Base64로 인코딩된 문자열을 복호화합니다.
        /// </summary>
        /// <param name="cipherText">암호화된 Base64 문자열</param>
        /// <param name="key">암호화에 사용된 키 (32바이트 문자열, AES-256)</param>
        /// <param name="iv">암호화에 사용된 초기화 벡터 (16바이트 문자열, AES 표준)</param>
        /// <returns>원본 문자열</returns>
        /// <exception cref="ArgumentNullException">cipherText, Key 또는 IV가 null이거나 빈 문자열인 경우</exception>
        /// <exception cref="ArgumentException">Key 또는 IV의 길이가 정확하지 않은 경우</exception>
        /// <exception cref="CryptographicException">복호화에 실패한 경우 (잘못된 키 또는 IV)</exception>
        public static string DecryptAES256(string cipherText, string key, string iv)
        {
            ValidateAES256KeyAndIV(key, iv);

            return DecryptAES256(cipherText, Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv));
        }

        /// <summary>
        /// AES-256 암호화 알고리즘을 사용하여 Base64로 인코딩된 문자열을 복호화합니다.
        /// </summary>
        /// <param name="cipherText">암호화된 Base64 문자열</param>
        /// <param name="key">암호화에 사용된 키 (32바이트, AES-256)</param>
        /// <param name="iv">암호화에 사용된 초기화 벡터 (16바이트, AES 표준)</param>
        /// <returns>원본 문자열</returns>
        /// <exception cref="ArgumentNullException">cipherText가 null이거나 빈 문자열인 경우</exception>
        /// <exception cref="ArgumentException">Key 또는 IV가 null이거나 길이가 정확하지 않은 경우</exception>
        /// <exception cref="CryptographicException">복호화에 실패한 경우 (잘못된 키 또는 IV)</exception>
        public static string DecryptAES256(string cipherText, byte[] key, byte[] iv)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException(nameof(cipherText), "복호화할 텍스트는 null이거나 비어있을 수 없습니다.");
            }

            ValidateAES256KeyAndIV(key, iv);

            try
            {
                using var aes = Aes.Create();
                aes.Key = key;
                aes.IV = iv;

                var decryptor = aes.CreateDecryptor();
                // Decoding happens inside the try so that malformed Base64 is reported as
                // ArgumentException through the FormatException handler.
                byte[] buffer = Convert.FromBase64String(cipherText);
                // Wrong key or IV bytes usually surface here as a padding failure. In CBC the IV
                // only affects the first block, so a wrong IV with multi-block ciphertext can
                // return altered text without throwing.
                byte[] plainBytes = decryptor.TransformFinalBlock(buffer, 0, buffer.Length);
                
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (FormatException)
            {
                throw new ArgumentException("cipherText가 올바른 Base64 형식이 아닙니다.", nameof(cipherText));
            }
            catch (CryptographicException ex)
            {
                // Every CryptographicException from this block lands here, including ciphertext
                // whose length is not a multiple of 16. The original exception is kept as the
                // inner exception.
                throw new CryptographicException("복호화 실패 - Key 또는 IV가 암호화 시와 다릅니다.", ex);
            }
        }
    }
}
