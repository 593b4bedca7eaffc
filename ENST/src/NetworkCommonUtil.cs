/*
 * Validates text that users enter for network settings (IPv4 and IPv6 addresses, prefix lengths,
 * ports, Wi-Fi passwords, folder names and paths) and converts addresses and names between byte
 * arrays and strings. Every member is static, and the only shared state is the public length
 * fields that the password checks read on each call. The password checks rely on
 * CheckAsciiNormalStr and CheckHexStr, and the folder checks rely on the private character checks
 * CheckFolderStr and CheckFolderPathStr. Methods that catch exceptions turn them into a failure
 * value (false, null, -1 or ""), except IsOneByteChar and the two folder checks, which return
 * true.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Text;
using DotnetEdsNIFParse;

namespace ENST
{
    /// <summary>
    /// Network共通情報統合
    /// </summary>
    /// 
    public class NetworkCommonUtil
    {
        /// <summary>
        /// These are the accepted password lengths. WEP takes 5 or 13 printable characters or 10 or
        /// 26 hex digits, TKIP/AES mixed takes 8 to 63 printable characters or 64 hex digits, and
        /// AES takes exactly 8 printable characters. The fields are public and writable, so an
        /// assignment anywhere changes every later password check.
        /// </summary>
        public static int WEP_STR_PASS_LENGTH_5 = 5;
        public static int WEP_STR_PASS_LENGTH_13 = 13;
        public static int WEP_HEX_PASS_LENGTH_10 = 10;
        public static int WEP_HEX_PASS_LENGTH_26 = 26;
        public static int TKIP_AES_HEX_PASS_LENGTH_64 = 64;
        public static int TKIP_AES_STR_PASS_LENGTH_MIN = 8;
        public static int TKIP_AES_STR_PASS_LENGTH_MAX = 63;
        public static int AES_STR_PASS_LENGTH = 8;

        /// <summary>
        /// Convert Friendly Name To Str.
        /// </summary>
        /// <param name="friendlyNameByte">int8_t array friendlyName[NETWORK_FRINEDLY_NAME_LENGTH]</param>
        /// <returns></returns>
        public static string ConvertFriendlyNameToStr(Byte[]? friendlyNameByte)
        {
            // A null array gives an empty string, not null.
            string str = "";

            if (friendlyNameByte != null)
            {
                // Encoding.Unicode decodes the bytes as UTF-16 little-endian, two bytes per
                // character. Trailing zero bytes become '\0' characters, which are trimmed next.
                // For example, 'A',0,'B',0,0,0 decodes to "AB\0" and then becomes "AB".
                str = Encoding.Unicode.GetString(friendlyNameByte);
                str = str.TrimEnd('\0');
            }

            return str;
        }

        /// <summary>
        /// Convert IPv4 string To Byte.
        /// </summary>
        /// <param name="inStr">IPaddress of 1.0.0.0 format</param>
        /// <returns></returns>
        public static Byte[]? ConvertIPv4StrToByte(string inStr)
        {
            try
            {
                // Fewer than four dot-separated parts makes the index access throw, and a
                // non-numeric part makes int.Parse throw; both end in the catch and return null.
                // Parts after the fourth are never read, so "1.2.3.4.5" gives {1,2,3,4}.
                string[] ipList = inStr.Split('.');
                List<int> intList = new List<int>();
                intList.Add(int.Parse(ipList[0]));
                intList.Add(int.Parse(ipList[1]));
                intList.Add(int.Parse(ipList[2]));
                intList.Add(int.Parse(ipList[3]));

                foreach (int buff in intList)
                {
                    if (buff < 0 || buff > 255)
                    {
                        return null;
                    }
                }

                // The parts are parsed a second time here, and the values equal the ones already
                // range-checked above.
                return new Byte[] { (Byte)int.Parse(ipList[0]), (Byte)int.Parse(ipList[1]), (Byte)int.Parse(ipList[2]), (Byte)int.Parse(ipList[3]) };
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }
        /// <summary>
        /// Convert IPv4 Byte To string.
        /// </summary>
        /// <param name="inByte">IPaddress of uint8[4] format</param>
        /// <returns></returns>
        public static string ConvertIPv4ByteToStr(Byte[] inByte)
        {
            string retStr = "";

            for (int i = 0; i < inByte.Length; i++)
            {
                retStr += inByte[i].ToString();
                if (i != (inByte.Length -1))
                {
                    retStr += ".";
                }
            }

            return retStr;
        }

        /// <summary>
        /// Check And Parse IPv4 string.
        /// </summary>
        /// <param name="inStr">IP address</param>
        /// <returns></returns>
        public static string CheckAndParseIPv4StrForSFTP(string inStr)
        {
            try
            {
                IPAddress? ipAddress;
                if (IPAddress.TryParse(inStr, out ipAddress))
                {
                    string[] octets = ipAddress.ToString().Split('.');
                    if(octets.Length == 4)
                    {
                        int firstOctet = int.Parse(octets[0]);
                        // Only a first octet from 1 to 223 is accepted, which rejects 0.x.x.x and
                        // every address from 224 upward. The normalized string is returned, not
                        // the raw input, and any failure gives "" rather than null.
                        if (firstOctet >= 1 && firstOctet <= 223)
                        {
                            // 適切な形式で入力された！
                            return ipAddress.ToString();
                        }
                    }

                    return "";
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
                return "";
            }

            // This is reached when TryParse fails.
            return "";
        }

        /// <summary>
        /// Check IPv6 Str.
        /// </summary>
        /// <param name="inStr">IP address</param>
        /// <returns></returns>
        public static bool CheckIPv6Str(string inStr)
        {
            try
            {
                // 39 is the length of the longest plain IPv6 text: eight groups of four hex digits
                // plus seven colons (8*4+7). Longer input is refused before parsing.
                if(inStr.Length > 39)
                {
                    return false;
                }

                IPAddress? ipAddress;
                if(IPAddress.TryParse(inStr, out ipAddress))
                {
                    // TryParse also succeeds for IPv4 text, so this address-family test is what
                    // limits a true result to IPv6.
                    if(ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Convert IPv6 Network Prefix Length.
        /// </summary>
        /// <param name="inStr">Network prefix length string</param>
        /// <returns></returns>
        public static int ConvertIPv6NetworkPrefixLength(string inStr)
        {
            try
            {
                int buff = int.Parse(inStr);
                // Returns the number itself for 1 to 128 and -1 for anything else, including 0 and
                // text that cannot be parsed, so callers test for -1 instead of catching.
                if(buff >= 1 && buff <= 128)
                {
                    return buff;
                }
                else
                {
                    return -1;
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                return -1;
            }
        }

        /// <summary>
        /// Check Hex Str.
        /// </summary>
        /// <param name="inStr">Hexadecimal string</param>
        /// <returns></returns>
        public static bool CheckHexStr(string inStr)
        {

            try
            {
                // Null or empty text does not count as hex. Uri.IsHexDigit accepts only 0-9, a-f
                // and A-F.
                if (string.IsNullOrEmpty(inStr))
                {
                    return false;
                }

                foreach (char buffChar in inStr)
                {
                    if (!Uri.IsHexDigit(buffChar))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Check Port Number Str.
        /// </summary>
        /// <param name="inStr">Port number string</param>
        /// <returns></returns>
        public static string? CheckPortNumberStr(string inStr)
        {
            try
            {
                if (inStr == null)
                {
                    return null;
                }

                // int.Parse throws on non-numeric text or text outside the int range, and the
                // catch turns that into null. The returned string is formatted from the number, so
                // "0080" comes back as "80"; callers should use the returned value, not their
                // input.
                int buff = int.Parse(inStr);
                if (buff >= 0 && buff <= 65535)
                {
                    return buff.ToString();
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Ascii normal str.
        /// </summary>
        /// <param name="inStr">アスキー文字列</param>
        /// <returns></returns>
        public static bool CheckAsciiNormalStr(string inStr)
        {
            // [ -~] covers printable ASCII from space (0x20) to tilde (0x7E), and + needs at least
            // one character, so an empty string fails. Inside that range, ^, `, |, ~ and the
            // backslash are refused next. Null is not checked here; the password checks test for
            // null before calling.
            if (new Regex(@"^[ -~]+$").IsMatch(inStr))
            {
                if (new Regex("[\\^`|~]").IsMatch(inStr))
                {
                    return false;
                }
                if (inStr.Contains("\\"))
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Ascii normal str No Space.
        /// </summary>
        /// <param name="inStr">アスキー文字列</param>
        /// <returns></returns>
        public static bool CheckAsciiNormalStrNoSpace(string inStr)
        {
            // Same rules as CheckAsciiNormalStr, except the range starts at '!' (0x21), so a space
            // anywhere fails.
            if (new Regex(@"^[!-~]+$").IsMatch(inStr))
            {
                if (new Regex("[\\^`|~]").IsMatch(inStr))
                {
                    return false;
                }
                if (inStr.Contains("\\"))
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Check Pass wordWEP.
        /// </summary>
        /// <param name="inStr">WEP password</param>
        /// <returns></returns>
        public static bool CheckPasswordWEP(string inStr)
        {
            bool ret = false;

            if (inStr == null)
            {
                return ret;
            }

            // The length decides the format before the content is checked. Lengths 5 and 13 must
            // be printable per CheckAsciiNormalStr, and lengths 10 and 26 must be all hex. So
            // "abcdefghij" is false although it is printable, and any other length is false.
            int length = inStr.Length;
            //WEP-strength password
            if (length == WEP_STR_PASS_LENGTH_5 || length == WEP_STR_PASS_LENGTH_13)
            {
                //Character string
                if (CheckAsciiNormalStr(inStr))
                {
                    ret = true;
                }
            }
            // WEPpassword of hexadecimal number
            else if (length == WEP_HEX_PASS_LENGTH_10 || length == WEP_HEX_PASS_LENGTH_26)
            {
                // Hexadecimal number
                if (CheckHexStr(inStr))
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Check Pass word TKIP/AES mixed.
        /// </summary>
        /// <param name="inStr">TKIP/AES mixed password</param>
        /// <returns></returns>
        public static bool CheckPasswordTKIP_AES_Mixed(string inStr)
        {
            bool ret = false;

            if (inStr == null)
            {
                return ret;
            }

            // Lengths 8 to 63 are checked as printable text and exactly 64 as hex digits. A
            // 64-character printable string that is not all hex is therefore false.
            int length = inStr.Length;
            //TKIP/AES Mixture password
            if (length >= TKIP_AES_STR_PASS_LENGTH_MIN && length <= TKIP_AES_STR_PASS_LENGTH_MAX)
            {
                //Character string
                if (CheckAsciiNormalStr(inStr))
                {
                    ret = true;
                }
            }
            // password of hexadecimal number
            else if (length == TKIP_AES_HEX_PASS_LENGTH_64)
            {
                // Hexadecimal number
                if (CheckHexStr(inStr))
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Check PasswordAES.
        /// </summary>
        /// <param name="inStr">AES passwd</param>
        /// <returns></returns>
        public static bool CheckPasswordAES(string inStr)
        {
            bool ret = false;

            if (inStr == null)
            {
                return ret;
            }

            // Only exactly 8 printable characters pass; no hex form is accepted.
            int length = inStr.Length;
            //AES password
            if (length == AES_STR_PASS_LENGTH)
            {
                //Character string
                if (CheckAsciiNormalStr(inStr))
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// IsOneByteChar
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public static bool IsOneByteChar(string inStr)
        {
            try
            {
                // Compares the encoded byte count with the character count. Under Shift-JIS, a
                // character that encodes to two bytes makes the counts differ, so "ab" gives true
                // and any double-byte character gives false. If getting the encoding or encoding
                // throws, the catch returns true.
                if (Encoding.GetEncoding("Shift-JIS").GetBytes(inStr).Length == inStr.Length)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
                return true;
            }
        }

        /// <summary>
        /// Check folder name.
        /// </summary>
        /// <returns></returns>
        public static bool CheckFolderName(string inStr)
        {

            try
            {
                // ファイル名が未入力
                if (string.IsNullOrEmpty(inStr))
                {
                    return false;
                }

                // .. は不可
                if (inStr.Equals(".."))
                {
                    return false;
                }

                // 使用可能文字の判定
                if(!CheckFolderStr(inStr))
                {
                    return false;
                }

                //Check the length
                if (inStr.Length >= 128)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
                return true;
            }
        }

        /// <summary>
        /// Check folder path.
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public static bool CheckFolderPath(string inStr)
        {
            try
            {
                // ファイル名が未入力
                if (string.IsNullOrEmpty(inStr))
                {
                    return false;
                }

                // Splitting on '/' gives empty segments for a leading, trailing or doubled slash,
                // and these are not refused; only "." and ".." segments are. For example,
                // "DCIM/../x" fails, while "/DCIM/" passes this loop.
                string[] buffArr =  inStr.Split('/');
                foreach(string buff in buffArr)
                {
                    // 各フォルダー名では . 、.. は不可
                    if (buff == ".." || buff == ".")
                    {
                        return false;
                    }
                }

                // 使用可能文字の判定
                if (!CheckFolderPathStr(inStr))
                {
                    return false;
                }

                //Check the length
                if (inStr.Length >= 128)
                {
                    return false;
                }

                return true;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
                return true;
            }
        }

        /// <summary>
        /// 使用可能なChannel一覧を取得
        /// </summary>
        /// <param name="isWFT"></param>
        /// <returns></returns>
        public static List<int> ChannelList(bool isWFT)
        {
            List<int> channelList = new List<int>();
            // The WFT branch lists channels 0 to 13, then 36, 40, 44 and 48, then 149 to 165 in
            // steps of 4, for 23 entries. The other branch lists 0 to 11 plus 36 to 48, for 16
            // entries. Both start at 0. ChannelStringList uses different sets, so the two methods
            // must be edited separately.
            if (isWFT)
            {
                for (int i = 0; i <= 13; i++)
                {
                    channelList.Add(i);
                }
                channelList.Add(36);
                channelList.Add(40);
                channelList.Add(44);
                channelList.Add(48);
                channelList.Add(149);
                channelList.Add(153);
                channelList.Add(157);
                channelList.Add(161);
                channelList.Add(165);
            }
            else
            {
                for (int i = 0; i <= 11; i++)
                {
                    channelList.Add(i);
                }
                channelList.Add(36);
                channelList.Add(40);
                channelList.Add(44);
                channelList.Add(48);
            }
            return channelList;
        }

        public static List<string> ChannelStringList(bool isWFT)
        {
            List<string> channelList = new List<string>();
            // The sets differ from ChannelList. The WFT branch adds 52 to 64 and 100 to 140,
            // giving 38 entries, and the non-WFT branch also includes 149 to 165, giving 21
            // entries. The values are plain decimal strings.
            if (isWFT)
            {
                for (int i = 0; i <= 13; i++)
                {
                    channelList.Add(i.ToString());
                }
                channelList.Add(36.ToString());
                channelList.Add(40.ToString());
                channelList.Add(44.ToString());
                channelList.Add(48.ToString());
                channelList.Add(52.ToString());
                channelList.Add(56.ToString());
                channelList.Add(60.ToString());
                channelList.Add(64.ToString());
                channelList.Add(100.ToString());
                channelList.Add(104.ToString());
                channelList.Add(108.ToString());
                channelList.Add(112.ToString());
                channelList.Add(116.ToString());
                channelList.Add(120.ToString());
                channelList.Add(124.ToString());
                channelList.Add(128.ToString());
                channelList.Add(132.ToString());
                channelList.Add(136.ToString());
                channelList.Add(140.ToString());
                channelList.Add(149.ToString());
                channelList.Add(153.ToString());
                channelList.Add(157.ToString());
                channelList.Add(161.ToString());
                channelList.Add(165.ToString());
            }
            else
            {
                for (int i = 0; i <= 11; i++)
                {
                    channelList.Add(i.ToString());
                }
                channelList.Add(36.ToString());
                channelList.Add(40.ToString());
                channelList.Add(44.ToString());
                channelList.Add(48.ToString());
                channelList.Add(149.ToString());
                channelList.Add(153.ToString());
                channelList.Add(157.ToString());
                channelList.Add(161.ToString());
                channelList.Add(165.ToString());
            }
            return channelList;
        }

        /// <summary>
        /// 使用可能なKey Index一覧を取得
        /// </summary>
        /// <returns></returns>
        public static List<int> KeyIndexList()
        {
            List<int> keyIndexList = new List<int>();
            // Key indices run from 1 to 4, not from 0 to 3.
            for (int i = 1; i <= 4; i++)
            {
                keyIndexList.Add(i);
            }
            return keyIndexList;
        }

        /// <summary>
        /// Check Folder Str.
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        private static bool CheckFolderStr(string inStr)
        {
            // ファイル名が未入力
            if (inStr.Equals(""))
            {
                return false;
            }

            for (int i = 0; i < inStr.Length; i++)
            {
                // Each character is matched on its own as a one-character string. The leading ^
                // anchors only the first alternative, but with a single character the pattern
                // works as a character set. Digits, ASCII letters, '-', '_', parentheses, '[' and
                // the remaining bracket alternative pass, and anything else, such as '.', fails.
                // Only the later branch allows a space, so a name cannot start with one.
                string buffStr = new string(inStr[i], 1);
                if (i == 0)
                {
                    if (!(new Regex("^[0-9]|[A-Z]|[a-z]|[-]|[_]|[(]|[)]|[[]|[]]").IsMatch(buffStr)))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!(new Regex("^[ ]|[0-9]|[A-Z]|[a-z]|[-]|[_]|[(]|[)]|[[]|[]]").IsMatch(buffStr)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Check Folder Path Str.
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        private static bool CheckFolderPathStr(string inStr)
        {
            // ファイル名が未入力
            if (inStr.Equals(""))
            {
                return false;
            }

            for (int i = 0; i < inStr.Length; i++)
            {
                string buffStr = new string(inStr[i], 1);
                // Uses the same per-character matching as CheckFolderStr, with space and '/' added
                // and no special rule for the first character.
                if (!(new Regex("^[0-9]|[A-Z]|[a-z]|[-]|[_]|[(]|[)]|[[]|[]]|[ ]|[/]").IsMatch(buffStr)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check match byte.
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <returns></returns>
        public static bool IsMatchByte(byte[] data1, byte[] data2)
        {
            // Two null arrays compare as false, not as equal. Otherwise the result is true only
            // for equal lengths and identical bytes at every index, so two empty arrays are equal.
            if(data1 == null || data2 == null)
            {
                return false;
            }

            if (data1.Length != data2.Length)
            {
                return false;
            }

            for (int i = 0; i < data1.Length; i++) 
            {
                if(data1[i] != data2[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
