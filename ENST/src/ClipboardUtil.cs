namespace ENST
{
    /// <summary>
    /// Class to process clipboard.
    /// </summary>
    /// 
    class ClipboardUtil : IClipboardUtil
    {
        /// <summary>
        /// Gets a clipboard character string. (Blank if there is no character string)
        /// </summary>
        /// <returns></returns>
        public string GetClipboardString()
        {
            string clipstr = "";
            if (Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.HasText)
            {
                // The read runs on the thread pool and Result waits for it there, so a read that
                // resumes on the calling (UI) thread cannot deadlock. If there is no text, the
                // method returns an empty string rather than null.
                clipstr = Task.Run(() => Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.GetTextAsync()).Result;
            }

            return clipstr;
        }

        /// <summary>
        /// Sets the character string value to the clipboard.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>false(abnormal) or true (normal)</returns>
        public bool SetClipboardString(string value)
        {
            bool ret = false;
            if (value != null)
            {
                // The write is not awaited, so this method returns before the clipboard is
                // updated. A true result only means the value was not null.
                Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(value);
                ret = true;
            }

            return ret;
        }
    }
}
