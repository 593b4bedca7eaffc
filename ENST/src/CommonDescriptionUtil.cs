using System.Text;

namespace ENST
{
    /// <summary>
    /// 設定作成MLテキスト情報統合
    /// </summary>
    /// 
    public class CommonDescriptionUtil
    {
        /// <summary>
        ///  Specifies the level and convert tag string.
        /// </summary>
        /// <param name="tagList">Tag name list</param>
        /// <param name="indent">number of level</param>
        /// <returns></returns>
        public static string ConvertTagString(List<string> tagList, int indent)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (string tagName in tagList)
            {
                // Each tag gets its own line with the same indent. With indent 2 and ["A","B"] the
                // result is "  [A]\n  [B]\n". An empty list gives "".
                for (int i = 0; i < indent; i++)
                {
                    stringBuilder.Append(" ");
                }

                stringBuilder.Append("[");
                stringBuilder.Append(tagName);
                stringBuilder.Append("]");
                stringBuilder.AppendLine();
            } 

            return stringBuilder.ToString(); ;
        }

        /// <summary>
        /// Convert data string.
        /// </summary>
        /// <param name="dataList">Conversion member list</param>
        /// <returns></returns>
        public static string ConvertDataString(List<string> dataList)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (string buffString in dataList)
            {
                // Each item ends with a newline, including the last one.
                stringBuilder.AppendLine(buffString);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Convert section string.
        /// </summary>
        /// <param name="inStr">データ</param>
        /// <param name="isParagraph">false:<Member> true:--- <Member> ---</param>
        /// <returns></returns>
        public static string ConvertSectionString(string inStr, bool isParagraph)
        {
            string buffString = "";

            if(isParagraph)
            {
                // For "Host", a paragraph gives "--- <Host> ---" and a member gives "  <Host>"
                // with two leading spaces.
                buffString = "--- <" + inStr + "> ---";
            }
            else
            {
                buffString = "  <" + inStr + ">";
            }

            return buffString;
        }
    }
}
