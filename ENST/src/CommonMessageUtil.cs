using CommunityToolkit.Maui.Views;

namespace ENST
{
    /// <summary>
    /// Display confirmation message
    /// </summary>
    /// 
    public class CommonMessageUtil
    {
        /// <summary>
        /// Display dialog.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Text message</param>
        /// <returns></returns>
        public static async Task DisplayAlertDialog(string title, string message, string cancel)
        {
            // Nonfunctional control screen.
            Application.Current.MainPage.IsEnabled = false;

            // Execution processing.

            // Popup window
            var alertDialog = new AlertDialogPopup(title, message, cancel, null);
            // The popup size comes from its own content height, clamped to the page by
            // CreateAlertPopupSize.
            alertDialog.Size = CreateAlertPopupSize(alertDialog.GetPopupHeight());

            // The page stays disabled until the popup closes, so no input reaches it while the
            // dialog is open.
            await Application.Current.MainPage.ShowPopupAsync(alertDialog);

            // Controlled screen function recovery
            Application.Current.MainPage.IsEnabled = true;
        }

        /// <summary>
        /// Display confirmation dialog.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Text message</param>
        /// <param name="accept">Caption of OK button</param>
        /// <param name="cancel">Caption of Cancel button</param>
        /// <returns>true(OK button) or false(Cancel button)</returns>
        public static async Task<bool> DisplayAlertDialog(string title, string message, string accept, string cancel)
        {
            // Nonfunctional control screen.
            Application.Current.MainPage.IsEnabled = false;

            // Execution processing.

            // Popup window
            var alertDialog = new AlertDialogPopup(title, message, accept, cancel);
            alertDialog.Size = CreateAlertPopupSize(alertDialog.GetPopupHeight());

            // The popup result is null if it closes without a button choice, and that is treated
            // the same as Cancel.
            var okRet = await Application.Current.MainPage.ShowPopupAsync(alertDialog) as bool?;
            bool ret = okRet ?? false;

            // Controlled screen function recovery
            Application.Current.MainPage.IsEnabled = true;

            return ret;
        }

        /// <summary>
        /// Create alert popup size.
        /// </summary>
        /// <param name="desiredHeight">Content height.</param>
        /// <returns>Popup size.</returns>
        private static Microsoft.Maui.Graphics.Size CreateAlertPopupSize(double desiredHeight)
        {
            double pageWidth = Application.Current.MainPage.Width;
            double pageHeight = Application.Current.MainPage.Height;
            // Width keeps a 20-unit margin on each side, held between 320 and 420. For a page
            // width of 1000 the width is 420, for 380 it is 340, and for 300 it is 320. Before
            // layout the width is 0 or less, so 420 is used.
            double width = pageWidth > 0
                ? Math.Min(420.0, Math.Max(320.0, pageWidth - 40.0))
                : 420.0;
            // Height is capped at the page height minus 40, but never below 180. For a page height
            // of 600 the cap is 560. With no page height, the desired height is used unchanged.
            double maxHeight = pageHeight > 0
                ? Math.Max(180.0, pageHeight - 40.0)
                : desiredHeight;
            return new Microsoft.Maui.Graphics.Size(width,
                                                    Math.Min(desiredHeight, maxHeight));
        }

        /// <summary>
        /// Display action sheet .
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="cancel">Caption of Cancel button</param>
        /// <param name="destruction">Caption of «Delete»button</param>
        /// <param name="buttons">Caption of «Other»button List</param>
        /// <returns></returns>
        public static async Task<string?> DisplayActionSheetDialog(string title, string cancel, string destruction, params string[] buttons)
        {
            var actionSheetPopup = new ActionSheetPopup(title,
                cancel, destruction);

            // 選択肢をもとにシートの高さ、サイズを設定する
            if (!actionSheetPopup.SetupParamList(buttons))
            {
                // paramListの設定に失敗した場合は、表示せずにnullを返す。
                return null;
            }

            // If SetupParamList fails, the method returns null before any size is set and the
            // sheet is never shown.
            double listHeight = actionSheetPopup.GetHeight();
            double maxHeight = Application.Current.MainPage.Height - 30;
            // The sheet is never taller than the page minus 30. For a page height of 500 and a
            // list height of 700, the height is 470.
            double height = Math.Min(listHeight, maxHeight);
            actionSheetPopup.Size = new Microsoft.Maui.Graphics.Size(320, height);

            // This returns the chosen caption, or null if the popup closes without one.
            return await Application.Current.MainPage.ShowPopupAsync(actionSheetPopup) as string;
        }

        /// <summary>
        /// Display action sheet .
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="cancel">Caption of Cancel button</param>
        /// <param name="destruction">Caption of «Delete»button</param>
        /// <param name="buttons">Caption of «Other»button List</param>
        /// <returns></returns>
        public static async Task<string?> DisplayActionSheetNormalDialog(string title, string cancel, string destruction, params string[] buttons)
        {
            try
            {
                // Nonfunctional control screen.
                Application.Current.MainPage.IsEnabled = false;

                // DisplayActionSheet returns the caption of the button that was tapped. Any
                // exception gives null, which callers cannot tell apart from a dismissed sheet.
                string? ret = await Application.Current.MainPage.DisplayActionSheet(title, cancel, destruction, buttons);

                // Controlled screen function recovery
                Application.Current.MainPage.IsEnabled = true;

                return ret;
            }
            catch (Exception)
            {
                // Controlled screen function recovery
                Application.Current.MainPage.IsEnabled = true;
                return null;
            }
        }

        /// <summary>
        /// Display prompt dialog.
        /// The entry strings can be check by the returned value when you enter it in the application.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Text message</param>
        /// <returns></returns>
        public static async Task<string?> DisplayPromptDialog(string title, string message)
        {
            // Nonfunctional control screen.
            Application.Current.MainPage.IsEnabled = false;

            string? ret = await Application.Current.MainPage.DisplayPromptAsync(
                title,
                message);

            // Controlled screen function recovery
            Application.Current.MainPage.IsEnabled = true;

            return ret;
        }
    }
}
