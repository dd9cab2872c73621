/*
 * Static helpers for requests: size, type label and SHA-256 hash of a file for uploads, splitting
 * a file into byte chunks, picking a MAC address from the local adapters, converting times to and
 * from offset strings, and percent-encoding and decoding text. The methods share no state and can
 * be called in any order; URLDecoding uses the private IsHexChar helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Talmero.Core
{
    public static class TalmeroNetworkUtils
    {
        /// <summary>
        /// Returns the length in bytes as a decimal string, and "0" when the path does not exist
        /// rather than failing.
        /// </summary>
        public static string GetFileSize(string filePath)
        {
            long fileSize = 0;
            if (File.Exists(filePath))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                fileSize = fileInfo.Length;
            }
            return fileSize.ToString();
        }

        public static string GetFileMIME(string fileName)
        {
            // Only the lower-cased last extension is matched, so "scan.STL" maps like "scan.stl"
            // and "a.tar.gz" is looked up as ".gz"; an unlisted extension returns null.
            string extension = Path.GetExtension(fileName).ToLower();

            switch (extension)
            {
                case ".stl":
                    return "model/stl";
                case ".obj":
                    return "model/obj";
                case ".ply":
                    return "model/ply";
                case ".jpg":
                case ".jpeg":
                    return "model/jpeg";
                case ".png":
                    return "model/png";
                case ".gz":
                    return "model/gzip";
                case ".wk":
                case ".zip":
                    return "model/zip";
            }
            return null;
        }


        public static string GetFileHash(string src)
        {
            // The whole file is streamed through SHA-256, and each of the 32 hash bytes becomes
            // two lowercase hex digits, giving a 64-character string; a missing file gives null.
            if (File.Exists(src))
            {
                using (var fileStream = File.OpenRead(src))
                {
                    using (var sha256 = SHA256.Create())
                    {
                        var hashBytes = sha256.ComputeHash(fileStream);
                        var sb = new StringBuilder();
                        foreach (var b in hashBytes) sb.Append(b.ToString("x2"));
                        return sb.ToString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 사용 가능한 실제 네트워크 어댑터의 MAC 주소를 반환합니다.
        /// 가상 어댑터 및 ARP로 노출되지 않는 인터페이스는 제외합니다.
        /// </summary>
        public static string GetValidMacAddress()
        {
            try
            {
                // 네트워크 어댑터 중 "가상"/루프백/비ARP 항목 필터링
                foreach (var n in NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n =>
                        n.OperationalStatus == OperationalStatus.Up &&
                        n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        n.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                        n.NetworkInterfaceType != NetworkInterfaceType.Unknown &&
                        (n.Description?.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) ?? -1) < 0 &&
                        (n.Description?.IndexOf("VMware", StringComparison.OrdinalIgnoreCase) ?? -1) < 0 &&
                        (n.Description?.IndexOf("Hyper-V", StringComparison.OrdinalIgnoreCase) ?? -1) < 0 &&
                        (n.Description?.IndexOf("Bluetooth", StringComparison.OrdinalIgnoreCase) ?? -1) < 0)
                    .OrderByDescending(n => n.Speed)) // 가능하면 속도순 정렬
                {
                    // Adapters are tried fastest first, and the first one whose address has at
                    // least six bytes and passes the checks below is returned.
                    var bytes = n.GetPhysicalAddress()?.GetAddressBytes();
                    if (bytes != null && bytes.Length >= 6)
                    {
                        // 유효하고 멀티캐스트/브로드캐스트 아닌 MAC
                        bool allZero = bytes.All(b => b == 0x00);
                        bool allFF = bytes.All(b => b == 0xFF);
                        // The lowest bit of the first byte marks a group address, so an address
                        // whose first byte is odd is skipped, as are all-zero and all-FF
                        // addresses.
                        bool isMulticast = (bytes[0] & 0x01) != 0;
                        if (!allZero && !allFF && !isMulticast)
                        {
                            // Each byte becomes two uppercase hex digits joined by colons, so six
                            // bytes give a 17-character string.
                            return string.Join(":", bytes.Select(b => b.ToString("X2")));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the adapter query is logged and swallowed, so callers get an
                // empty string both on failure and when no adapter qualifies.
                TalmeroDebug.LogWarning($"MAC 조회 실패: {ex.Message}");
            }
            return string.Empty;
        }


        /// <summary>
        /// DateTime? 값을 서버에 맞는 문자열로 변환
        /// ?는 null 님들을 위해~
        /// </summary>
        /// <param name="dateTime">변환할 시간 (nullable)</param>
        /// <param name="utc">UTC로 변환할지 여부</param>
        /// <returns>ISO 8601 문자열 (예: 2025-01-01T10:00:00+00:00)</returns>
        public static string ConvertToServerTime(DateTime? dateTime, bool utc = true)
        {
            if (dateTime == null)
                return "";

            if (utc)
            {
                // The cast to DateTimeOffset treats a Utc-kind value as offset zero and any other
                // kind as local time, so 10:00 on a +09:00 machine is written as 01:00 with
                // +00:00.
                DateTimeOffset utcTime = TimeZoneInfo.ConvertTime((DateTimeOffset)dateTime.Value, TimeZoneInfo.Utc);
                return utcTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
            }
            else
            {
                // 로컬 타임 그대로 반환
                return ((DateTimeOffset)dateTime.Value).ToString("yyyy-MM-ddTHH:mm:sszzz"); // zzz = 오프셋 (+09:00 등)
            }
        }

        public static DateTime? ConvertToLocalTime(string utcString, bool local = true)
        {
            // A null or empty string gives null; any other text that DateTimeOffset.Parse cannot
            // read throws a FormatException to the caller.
            if (string.IsNullOrEmpty(utcString)) return null;

            // 1. 문자열을 DateTimeOffset으로 파싱
            DateTimeOffset utcTime = DateTimeOffset.Parse(utcString);

            // 2. 로컬 시간으로 변환
            if (local)
            {
                // The instant is moved into this machine's zone, so 01:00+00:00 comes back as
                // 10:00 on a +09:00 machine, as a Local-kind DateTime.
                DateTimeOffset localTime = TimeZoneInfo.ConvertTime(utcTime, TimeZoneInfo.Local);
                return localTime.LocalDateTime;
            }
            // Without the local flag the clock time is kept as written, with no time-zone
            // conversion, so a date such as a birth date stays on its day.
            return utcTime.DateTime;
        }

        /// <summary>
        /// 문자열 URL 인코딩
        /// </summary>
        public static string URLEncoding(string text)
        {
            if (text == null) return null;

            StringBuilder encodedText = new StringBuilder();
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(text); // 문자열 → UTF-8 바이트 배열

            foreach (byte b in utf8Bytes)
            {
                // Each UTF-8 byte is tested on its own, so a multi-byte character never matches
                // the unreserved set and becomes several escapes: "é" gives %C3%A9 and a space
                // gives %20.
                char c = (char)b;

                // 안전한 ASCII 문자는 그대로 추가
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')
                    || c == '-' || c == '_' || c == '.' || c == '~')
                {
                    encodedText.Append(c);
                }
                else
                {
                    // 그 외는 %XX 형식으로 인코딩
                    encodedText.Append('%');
                    encodedText.Append(b.ToString("X2")); // 대문자 16진수
                }
            }

            return encodedText.ToString();
        }

        /// <summary>
        /// 문자열 URL 디코딩
        /// </summary>
        public static string URLDecoding(string text)
        {
            if (text == null) return null;

            List<byte> bytes = new List<byte>();
            int i = 0;

            while (i < text.Length)
            {
                char c = text[i];

                // A '%' followed by two hex digits becomes one raw byte; anything else, including
                // a lone '%', is copied as its own UTF-8 bytes.
                if (c == '%' && i + 2 < text.Length && IsHexChar(text[i + 1]) && IsHexChar(text[i + 2]))
                {
                    // % + 16진수 2자리를 바이트로 변환
                    string hex = text.Substring(i + 1, 2);
                    bytes.Add(Convert.ToByte(hex, 16));
                    i += 3; // '%', HH 두 글자 건너뜀
                }
                else
                {
                    // 일반 ASCII 문자나 % 인코딩되지 않은 문자 처리
                    foreach (byte b in Encoding.UTF8.GetBytes(c.ToString()))
                    {
                        bytes.Add(b);
                    }
                    i++;
                }
            }

            // Bytes are collected first and decoded together, so escapes such as %C3%A9 that form
            // one multi-byte character come back as that single character.
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static bool IsHexChar(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
        }

        /// <summary>
        /// 파일을 part로 나누어 반환
        /// </summary>
        public static List<byte[]> SplitFile(string filepath, int partsize)
        {
            // The capacity of 50 only presizes the list; files with more parts still grow it.
            List<byte[]> fileParts = new List<byte[]>(50);
            int bytesRead;

            using (FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            {
                do
                {
                    byte[] buffer = new byte[partsize];
                    // Each pass reads up to partsize bytes into a fresh array, so a 250-byte file
                    // with partsize 100 gives parts of 100, 100 and 50 bytes, and an empty file
                    // gives an empty list.
                    bytesRead = fileStream.Read(buffer, 0, partsize); // 실제 읽은 바이트 수 반환

                    if (bytesRead > 0)
                    {
                        if (bytesRead < partsize)
                        {
                            Array.Resize(ref buffer, bytesRead); // 마지막 파트 크기 조정
                        }

                        fileParts.Add(buffer);
                    }

                } while (bytesRead > 0);
            }

            return fileParts;
        }
    }
}
