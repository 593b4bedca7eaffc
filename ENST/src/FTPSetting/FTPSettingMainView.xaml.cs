/*
 * Drives an FTP, FTPS and SFTP settings form. Picker and entry handlers show or hide input
 * sections, reset the values of hidden sections and validate entries through one shared view
 * model, which is also the binding context. The refer button starts a background task that reads
 * the server name, credentials, mode and port from that view model and connects through the
 * FtpManager singleton. The task lets the user walk the server's folders in repeated action-sheet
 * dialogs, asking about an FTPS certificate override or an SFTP host key on the way, and writes
 * the picked path back to the view model. Every dialog and control change from the background task
 * is sent to the main thread, and two flags guard against re-entry and against resets during
 * construction.
 */
using DotnetEdsNIFParse;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

using Application = Microsoft.Maui.Controls.Application;

namespace ENST.FTPSetting;

/// <summary>
/// FTP設定View
/// </summary>
/// <summary class="ja">
/// FTP設定View
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FTPSettingMainView : ContentView
{
    /// <summary>
    /// Single view model shared by the bindings and every handler; the background folder browse
    /// reads its inputs from it and writes the chosen path back to it.
    /// </summary>
    FtpSettingViewModel vm = new FtpSettingViewModel();
    /// <summary>
    /// True from the moment a browse starts until its finally block has restored the UI; it is set
    /// on the main thread and cleared on the background task.
    /// </summary>
    private bool onFtpConnecting = false;
    /// <summary>
    /// True while the constructor runs, so picker handlers raised before it finishes skip the Reset
    /// calls on the view model.
    /// </summary>
    private bool onInitializing = true;

    private string ENST_Resources_COMMON_Button_Decide = "Decide";
    private string ENST_Resources_COMMON_Button_UpFolder = "Above folder";
    private string ENST_Resources_FTPSetting_Select_CreateNewFolder = "Create new folder";

    public FTPSettingMainView()
    {
        InitializeComponent();

        // Bindings resolve against vm from here on; the flag is cleared only after this, so
        // handlers fired during InitializeComponent or this assignment leave the view model's
        // values in place.
        BindingContext = vm;

        onInitializing = false;
        vm.EnableInheritedPasswordInvalidation();
    }

    #region public method
    /// <summary>
    /// Saving and cancelling are handed entirely to the view model; the view keeps only UI flags of
    /// its own.
    /// </summary>
    public void OnSave()
    {
        vm.Save();
    }

    public void OnCancel()
    {
        vm.Cancel();
    }
    #endregion public method

    #region private method
    /// <summary>
    /// Click handler for the refer button. The flag and the disabled button together block a second
    /// browse while one is running; both are restored only by the finally block in AccessFTPServer.
    /// </summary>
    private void OnReferFtpServer(object sender, EventArgs e)
    {
        // 二重実行を防止
        if (!onFtpConnecting)
        {
            onFtpConnecting = true;
            FTP_Refer_Button.IsEnabled = false;
            // The browse runs on a thread-pool task whose handle is discarded, so this handler
            // returns at once and the UI stays responsive.
            ChangeActivityIndicatorState(true);

            // FTPサーバーアクセス処理開始
            _ = Task.Run(AccessFTPServer);
        }
    }

    /// <summary>
    /// Runs off the UI thread. FTP and FTPS share one loop that starts at "/" and works with full
    /// paths; SFTP first confirms the host key and then browses relative to a user root taken from
    /// the first listing. Each pass builds fresh parameters, lists the current folder, adds a
    /// create-folder entry and shows a picker: Decide ends the loop, Up trims the path, the create
    /// entry makes a folder and a folder name descends into it.
    /// </summary>
    async Task AccessFTPServer()
    {
        // Set only after the user accepts the SFTP host key; its fingerprint is passed on every
        // later SFTP listing.
        FtpManager.SftpHostKeyInfo approvedHostKeyInfo = null;

        _ = Application.Current.MainPage;
        FtpManager ftpManager = FtpManager.Instance;
        string serverName = vm.InputFTPServerName;
        // These inputs are read once, but the FTP loop rereads the port, passive and trust
        // settings and the certificate path from the view model on each pass.
        NIFParseWrap.NETWORK_FTPS_MODE_N mode = vm.SelectedFtpm.Value;

        try
        {
            if (mode == NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTP
                || mode == NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTPS)
            {
                string userName = vm.InputFtpUserName;
                string password = vm.InputFtpUserPass;
                // Starts false and is switched on only after the user accepts the certificate
                // warning; it then stays on for the rest of this browse, so the warning is asked
                // at most once per refer click.
                bool allowInvalidFtpsCertificateForThisConnection = false;

                // パスを保持する変数
                string searchPath = "/";

                // Set only by Decide; every other way out of the loop leaves it false, so nothing
                // is written back to the view model.
                bool selectFinish = false;

                // サーバーのフォルダを参照してパス取得
                while (!selectFinish)
                {
                    // Parameters are rebuilt on each pass so that the current searchPath and a
                    // newly accepted certificate override go with every listing.
                    FtpManager.FtpParam param = new FtpManager.FtpParam();
                    param.serverName = serverName;
                    param.userName = userName;
                    param.password = password;
                    param.ftpMode = mode;
                    param.searchPath = searchPath;

                    if (vm.SelectedFttm.Value == NIFParseWrap.NETWORK_FTP_MODE_N.NETWORK_FTP_MODE_PASSIVE)
                    {
                        param.usePassive = true;
                    }
                    else
                    {
                        param.usePassive = false;
                    }

                    if (mode == NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTPS)
                    {
                        // A certificate path is sent only when the server is not trusted and a
                        // path was entered; with trust on, any stored path is ignored.
                        param.isTrust = vm.SelectedFsts.Value == NIFParseWrap.NETWORK_FTPS_TRUST_N.NETWORK_FTPS_TRUST_TRUE;
                        param.allowInvalidFtpsCertificateForThisConnection = allowInvalidFtpsCertificateForThisConnection;

                        // CertPathの設定
                        if (!param.isTrust && !string.IsNullOrWhiteSpace(vm.CertFilePath))
                        {
                            param.certPath = vm.CertFilePath;
                        }
                    }

                    // Portの値をintに変換
                    if (NetworkCommonUtil.CheckPortNumberStr(vm.InputFTPServerPort) != null)
                    {
                        // A non-null result from CheckPortNumberStr is taken to mean the string is
                        // a valid port. On failure the loop breaks with selectFinish false, so the
                        // browse ends without a result.
                        param.port = int.Parse(vm.InputFTPServerPort);
                    }
                    else
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_InvalidPortNumber, "", ENST.Resources.COMMON_Button_OK);
                        });
                        break;
                    }

                    // ポート番号が正しくない場合は、サーバーからフォルダはとれない、エラー終了
                    if (param.port != 20 && param.port != 21)
                    {
                        // Only 20 and 21 are accepted for FTP and FTPS; any other port, such as
                        // 2121, ends the browse with the folder-list error. This alert is queued
                        // without being awaited, so the browse finishes without waiting for the
                        // user to dismiss it.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_NoGetFolderList, "", ENST.Resources.COMMON_Button_OK);
                            });
                        });
                        break;
                    }

                    FtpManager.FtpServerResult folderList = ftpManager.GetFtpFolderList(param);

                    // A null result and an unsuccessful one are handled alike. For FTPS, a message
                    // that begins with the certificate-failure prefix gets one offer to override:
                    // on Yes the same folder is listed again with the override on, on No the
                    // browse ends.
                    if (folderList == null || !folderList.Success)
                    {
                        if (mode == NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTPS
                            && IsFtpsCertificateValidationFailure(folderList?.Message)
                            && !allowInvalidFtpsCertificateForThisConnection)
                        {
                            bool confirmed = await ConfirmFtpsTrustOverrideAsync();
                            if (!confirmed) //ユーザーが同意しない場合
                            {
                                break;
                            }

                            allowInvalidFtpsCertificateForThisConnection = true;
                            continue;
                        }

                        // Any other failure ends the browse, including a repeat certificate
                        // failure after the override; the alert shows the server's message, or ""
                        // when the result is null.
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            if (PageManager.Instance.CurrentPage == PageManager.PAGE_TYPE.PAGE_ACTS) // 参照画面は非表示の場合があるので、ACTS画面がアクティブの場合のみ表示する。
                            {
                                await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_NoGetFolderList, folderList?.Message ?? "", ENST.Resources.COMMON_Button_OK);
                            }
                        });
                        break;
                    }

                    // 新規作成用の項目を追加
                    folderList.ItemList.Add("<" + ENST.Resources.FTPSetting_Select_CreateNewFolder + ">");

                    // フォルダを選択するダイアログを表示
                    // 決定ボタン以外は、フォルダ名を表示する
                    string title = ENST.Resources.FTPSetting_Msg_SelectingFolder + "\n [" + searchPath + "]";

                    // The picker items are the listed names plus the create entry, and Decide and
                    // Up are the dialog's two extra buttons. The returned text is compared with
                    // those same resource strings to tell the choices apart; a null return is
                    // treated as cancel and ends the browse.
                    string result = "";

                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        result = await CommonMessageUtil.DisplayActionSheetDialog(title, ENST.Resources.COMMON_Button_Decide, ENST.Resources.COMMON_Button_UpFolder, folderList.ItemList.ToArray());
                    });

                    // キャンセルは対象外
                    if (result == null)
                    {
                        break;
                    }

                    // 「選択」の場合はループ終了
                    if (result.Equals(ENST.Resources.COMMON_Button_Decide))
                    {
                        selectFinish = true;
                    }
                    // 「上のフォルダ」の場合は、技術パスを変更してループ継続
                    else if (result.Equals(ENST.Resources.COMMON_Button_UpFolder))
                    {
                        // At the root "/" Up only shows an alert and the same folder is listed
                        // again. Otherwise the last segment is cut: "/a/b" has its last '/' at
                        // index 2 and becomes "/a"; "/a" has it at 0, and the index <= 0 case
                        // turns that back into "/".
                        if (searchPath.Equals("/"))
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_NoUpperFolder, "", ENST.Resources.COMMON_Button_OK);
                            });
                        }
                        else
                        {
                            int index = searchPath.LastIndexOf('/');
                            if (index <= 0)
                            {
                                searchPath = "/";
                            }
                            else
                            {
                                searchPath = searchPath.Remove(index);
                            }
                        }
                    }
                    // 「<新規フォルダを作成する>」の場合は、フォルダの名前を入力するダイアログを表示し、入力されたフォルダ名でフォルダを作成する
                    else if (result.Equals("<" + ENST.Resources.FTPSetting_Select_CreateNewFolder + ">"))
                    {
                        // An empty or cancelled prompt does nothing; in every case the loop then
                        // lists the same folder again.
                        string inputResult = null;
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            inputResult = await CommonMessageUtil.DisplayPromptDialog(ENST.Resources.FTPSetting_Msg_NewFolderName, ENST.Resources.FTPSetting_Msg_PleaseInputNewFolderName);
                        });

                        if (inputResult != null && !inputResult.Equals(""))
                        {
                            // The FTP branch passes only the bare name, together with param, whose
                            // searchPath is the current folder; the SFTP branch passes a full path
                            // instead.
                            if (NetworkCommonUtil.CheckFolderName(inputResult))
                            {
                                // フォルダを作成する
                                ftpManager.CreateFolderOnServer(inputResult, param);
                            }
                            else
                            {
                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_InvalidFolderName, "", ENST.Resources.COMMON_Button_OK);
                                });
                            }
                        }
                    }
                    // フォルダを選択された場合は、現在のパスに選択されたフォルダ名を加えてループ継続
                    else
                    {
                        // Descending from "/" avoids a double slash: picking "docs" at "/" gives
                        // "/docs", and picking "logs" there gives "/docs/logs".
                        if (searchPath.Equals("/"))
                        {
                            searchPath = "/" + result;
                        }
                        else
                        {
                            searchPath = searchPath + "/" + result;
                        }
                        
                        await Task.Delay(50);
                    }

                }
                if (selectFinish)
                {
                    string folderPath = searchPath;

                    if (folderPath.Equals(""))
                    {
                        folderPath = "/";
                    }

                    // 文字数を確認
                    if (folderPath.Length > 128)
                    {
                        // Paths over 128 characters show an alert and leave the view model
                        // unchanged.
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_InvalidFolderPath, "", ENST.Resources.COMMON_Button_OK);
                        });
                    }
                    // 選択結果反映
                    else
                    {
                        // Writes the path and then runs the same validation that the folder entry
                        // runs when it loses focus.
                        vm.InputFtpFolderPath = folderPath;
                        vm.CheckAndSetFTPFolderPath();
                    }
                }
            }
            else
            {
                // SFTP reads its own credential fields rather than the FTP ones. Each failure
                // below returns directly, which still passes through the finally block.
                string userName = vm.InputSFTPUserName;
                string password = vm.InputSFTPUserPassword;

                FtpManager.FtpParam param = new FtpManager.FtpParam();
                param.userName = userName;
                param.password = password;
                param.ftpMode = mode;

                // サーバーネームはipの文字列に変換
                string parsedIP = NetworkCommonUtil.CheckAndParseIPv4StrForSFTP(serverName);
                // The host name must convert to an IPv4 string; an empty result is treated as
                // failure and ends the browse with the folder-list error.
                if (!parsedIP.Equals(""))
                {
                    param.serverName = parsedIP;
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_NoGetFolderList, "", ENST.Resources.COMMON_Button_OK);
                    });
                    return;
                }


                // Portの値をintに変換
                if (NetworkCommonUtil.CheckPortNumberStr(vm.InputFTPServerPort) != null)
                {
                    param.port = int.Parse(vm.InputFTPServerPort);
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_InvalidPortNumber, "", ENST.Resources.COMMON_Button_OK);
                    });
                    return;
                }

                // ポート番号が正しくない場合は、サーバーからフォルダはとれない、エラー終了
                if (param.port != 22)
                {
                    // SFTP accepts port 22 only; unlike the FTP branch, this alert is awaited
                    // before returning.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_NoGetFolderList, "", ENST.Resources.COMMON_Button_OK);
                    });
                    return;
                }

                // The host key is fetched and shown before any listing. No ends the browse, and
                // any exception while fetching or showing the key is reported with its message.
                try
                {
                    // 3/4 要件反映し、ホストキーによるユーザー確認を追加する
                    FtpManager.SftpHostKeyInfo hostKeyInfo = ftpManager.GetSftpHostKeyInfo(param);
                    bool hostKeyConfirmed = await ConfirmSftpHostKeyAsync(hostKeyInfo);
                    if (!hostKeyConfirmed)
                    {
                        return;
                    }

                    approvedHostKeyInfo = hostKeyInfo;
                }
                catch (Exception ex)
                {
                    // 3/4 要件反映し、ホストキー表示不可時にエラー表示
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_NoGetFolderList, ex.Message, ENST.Resources.COMMON_Button_OK);
                    });
                    return;
                }

                // パスを保持する変数
                bool userRootPathTaken = false;
                // The first listing is sent with an empty path. Once the root is taken, both
                // strings hold absolute paths, and the final result is made relative to
                // userRootPath.
                string searchPath = "";
                string userRootPath = "";

                bool selectFinish = false;

                // サーバーのフォルダを参照してパス取得
                while (!selectFinish)
                {
                    FtpManager.FtpParam sftpParam = new FtpManager.FtpParam();
                    sftpParam.serverName = param.serverName;
                    sftpParam.userName = userName;
                    sftpParam.password = password;
                    sftpParam.ftpMode = mode;
                    sftpParam.port = param.port;
                    sftpParam.searchPath = searchPath;
                    // Every listing carries the SHA-256 fingerprint the user accepted above.
                    sftpParam.approvedSftpHostKeyFingerprint = approvedHostKeyInfo.Sha256Fingerprint;

                    FtpManager.FtpServerResult folderList = ftpManager.GetFtpFolderList(sftpParam);

                    // Unlike FTP there is no retry: any failed listing shows the message and ends
                    // the browse.
                    if (folderList == null || !folderList.Success)
                    {
                        string errorMessage = folderList?.Message ?? "";
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_NoGetFolderList, errorMessage, ENST.Resources.COMMON_Button_OK);
                        });
                        return;
                    }

                    // userRootPathTaken is set here and never cleared, so the user root is taken
                    // only once, from the first item of the first listing that has one; until then
                    // the root is the user's home, shown as "".
                    if (!userRootPathTaken && folderList.ItemList.Count > 0)
                    {
                        // 上位フォルダへ移動しようとした場合のために保持しておく
                        // userNameの部分まで削る
                        int lastIndex = folderList.ItemList[0].LastIndexOf('/');
                        // Items are full paths, so cutting at the last '/' leaves their parent:
                        // "/home/user/docs" gives "/home/user".
                        userRootPath = folderList.ItemList[0].Remove(lastIndex);

                        // serchPathに大項目のフォルダ名を保持する
                        searchPath = userRootPath;
                        userRootPathTaken = true;
                    }

                    // 項目名からパス部分を削除して、項目名だけにする
                    List<string> dest = new List<string>();
                    // Each item is expected to start with searchPath plus '/', and that many
                    // characters are cut off. With searchPath "/home/user" (length 10),
                    // "/home/user/docs" loses 11 characters and becomes "docs". The length is read
                    // after the root is set, so the first listing is stripped the same way.
                    int removeLength = searchPath.Length;
                    foreach (string folderName in from item in folderList.ItemList
                                         let removed = item.Remove(0, removeLength + 1)
                                         select removed)
                    {
                        dest.Add(folderName);
                    }

                    // 書き直し
                    folderList.ItemList = dest;

                    // 新規作成用の項目を追加
                    folderList.ItemList.Add("<" + ENST.Resources.FTPSetting_Select_CreateNewFolder + ">");

                    // フォルダを選択するダイアログを表示
                    string title = ENST.Resources.FTPSetting_Msg_SelectingFolder + "\n [" + searchPath + "]";

                    // As in the FTP loop, Decide and Up are told apart from folder names by
                    // comparing with their resource strings, and a null return ends the browse.
                    string result = "";

                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        result = await CommonMessageUtil.DisplayActionSheetDialog(title, ENST.Resources.COMMON_Button_Decide, ENST.Resources.COMMON_Button_UpFolder, folderList.ItemList.ToArray());
                    });

                    // キャンセルは対象外
                    if (result == null)
                    {
                        return;
                    }

                    // 「選択」の場合はループ終了
                    if (result.Equals(ENST.Resources.COMMON_Button_Decide))
                    {
                        selectFinish = true;
                    }
                    // 「上のフォルダ」の場合は、技術パスを変更してループ継続
                    else if (result.Equals(ENST.Resources.COMMON_Button_UpFolder))
                    {
                        // Up is refused at the user root, so browsing never goes above it.
                        // Elsewhere the last segment is cut, so "/home/user/docs" becomes
                        // "/home/user".
                        if (searchPath.Equals("") || searchPath.Equals(userRootPath))
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_NoUpperFolder, "", ENST.Resources.COMMON_Button_OK);
                            });
                        }
                        else
                        {
                            int index = searchPath.LastIndexOf('/');
                            searchPath = searchPath.Remove(index);
                        }
                    }
                    // 「<新規フォルダを作成する>」の場合は、フォルダの名前を入力するダイアログを表示し、入力されたフォルダ名でフォルダを作成する
                    else if (result.Equals("<" + ENST.Resources.FTPSetting_Select_CreateNewFolder + ">"))
                    {
                        string inputResult = null;
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            inputResult = await CommonMessageUtil.DisplayPromptDialog(ENST.Resources.FTPSetting_Msg_NewFolderName, ENST.Resources.FTPSetting_Msg_PleaseInputNewFolderName);
                        });

                        if (inputResult != null && !inputResult.Equals(""))
                        {
                            if (NetworkCommonUtil.CheckFolderName(inputResult))
                            {
                                // フォルダを作成する
                                string createFolderPath = searchPath + "/" + inputResult;
                                // SFTP creates the folder by full path, such as
                                // "/home/user/docs/new", built from the absolute searchPath.
                                ftpManager.CreateFolderOnServer(createFolderPath, sftpParam);
                            }
                            else
                            {
                                await MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_InvalidFolderName, "", ENST.Resources.COMMON_Button_OK);
                                });
                            }
                        }
                    }
                    // フォルダを選択された場合は、現在のパスに選択されたフォルダ名を加えてループ継続
                    else
                    {
                        // A folder can only be picked from a non-empty listing, by which point the
                        // root has been taken, so picking "docs" under "/home/user" gives
                        // "/home/user/docs".
                        searchPath = searchPath + "/" + result;
                    }

                }

                // 3/4 SFTPは/*の*の部分の文字列を作ってFTMLに格納するので、rootPath部分を削る
                int pathBegin = userRootPath.Length;
                // Only Decide reaches here. The user root is cut off so the stored path is
                // relative to it: "/home/user/docs/a" with root "/home/user" gives "/docs/a", and
                // the root itself gives "", which becomes "/".
                searchPath = searchPath.Substring(pathBegin);

                if (searchPath.Equals(""))
                {
                    searchPath = "/";
                }

                // 文字数を確認
                if (searchPath.Length > 128)
                {
                    // The 128-character limit is checked on the path after the root is removed;
                    // longer paths are refused and not written back.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.FTPSetting_Msg_InvalidFolderPath, "", ENST.Resources.COMMON_Button_OK);
                    });
                }
                // 選択結果反映
                else
                {
                    vm.InputFtpFolderPath = searchPath;
                    vm.CheckAndSetFTPFolderPath();
                }
            }
        }
        finally
        {
            // Runs on every exit, including breaks, returns and exceptions. The indicator and
            // button are restored on the main thread, and that work is awaited before the flag is
            // cleared; the flag check ignores a click that comes in that short gap.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                ChangeActivityIndicatorState(false);
                FTP_Refer_Button.IsEnabled = true;
            });
            onFtpConnecting = false;
        }
    }

    /// <summary>
    /// Recognises a certificate failure only by the exact, case-sensitive start of the message
    /// text; null, empty or whitespace messages never match, so a change to that message text stops
    /// the override prompt from appearing.
    /// </summary>
    bool IsFtpsCertificateValidationFailure(string message)
    {
        return !string.IsNullOrWhiteSpace(message)
            && message.StartsWith("FTPS certificate validation failed:", StringComparison.Ordinal);
    }

    /// <summary>
    /// Yes/No warning shown on the main thread; the alert's bool is returned, and true lets the FTP
    /// loop retry with the override on.
    /// </summary>
    Task<bool> ConfirmFtpsTrustOverrideAsync()
    {
        return MainThread.InvokeOnMainThreadAsync(async () =>
        {
            return await CommonMessageUtil.DisplayAlertDialog(
                ENST.Resources.COMMON_Msg_Warning,
                ENST.Resources.FTPSetting_Msg_FtpsTrustOverrideConfirm,
                ENST.Resources.COMMON_Button_Yes,
                ENST.Resources.COMMON_Button_No);
        });
    }

    /// <summary>
    /// Builds and shows the fingerprint warning on the main thread; the Yes/No result is returned
    /// as it is, and AccessFTPServer goes on only when it is true.
    /// </summary>
    Task<bool> ConfirmSftpHostKeyAsync(FtpManager.SftpHostKeyInfo hostKeyInfo)
    {
        return MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // 3/4 不正ホスト警告modalはHTML/MAUI UI構造制約で大きなUI置き換え等は行わず、MAUIのDisplayAlert等で対応する
            string hostKeyMessage = CreateSftpHostKeyMessage(hostKeyInfo);
            return await CommonMessageUtil.DisplayAlertDialog(
                ENST.Resources.COMMON_Msg_Warning,
                hostKeyMessage,
                ENST.Resources.COMMON_Button_Yes,
                ENST.Resources.COMMON_Button_No);
        });
    }

    /// <summary>
    /// The fingerprint is wrapped every 32 characters so it breaks into even lines inside the
    /// alert; a null fingerprint is joined as empty text.
    /// </summary>
    string CreateSftpHostKeyMessage(FtpManager.SftpHostKeyInfo hostKeyInfo)
    {
        return ENST.Resources.FTPSetting_Msg_SftpCheckServerFingerprint + "\n" +
            WrapAlertText(hostKeyInfo.Sha256Fingerprint, 32) + "\n" +
            ENST.Resources.FTPSetting_Msg_TrustServerAndConnect;
    }

    /// <summary>
    /// Splits text into chunkSize pieces joined by '\n'. Null, empty text or text no longer than
    /// chunkSize comes back unchanged. For 44 characters and chunkSize 32 the loop runs at i = 0
    /// and i = 32, giving 32 characters, a newline and the last 12.
    /// </summary>
    static string WrapAlertText(string text, int chunkSize)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= chunkSize)
        {
            return text;
        }

        // Capacity is the text length plus one slot per full chunk, which covers every newline
        // added: 44 / 32 = 1 slot for the single break.
        StringBuilder builder = new StringBuilder(text.Length + text.Length / chunkSize);
        for (int i = 0; i < text.Length; i += chunkSize)
        {
            if (i > 0)
            {
                builder.Append('\n');
            }

            int length = Math.Min(chunkSize, text.Length - i);
            builder.Append(text, i, length);
        }

        return builder.ToString();
    }

    private void ChangeActivityIndicatorState(bool isRunning)
    {
        if (isRunning)
        {
            FTP_ActivityIndicator.IsRunning = true;
            FTP_ActivityIndicator.IsVisible = true;
        }
        else
        {
            FTP_ActivityIndicator.IsRunning = false;
            FTP_ActivityIndicator.IsVisible = false;
        }
    }

    /// <summary>
    /// Opens the certificate file picker. Only a successful pick changes CertFilePath; a cancel
    /// leaves it as it was, and any other error shows the read-file alert.
    /// </summary>
    private async void OnReferCertFile(object sender, EventArgs e)
    {
        // ファイルパス取得
        FileManager fileManager = new FileManager();

        FileManager.FMReturn filepathresult = await fileManager.FilepathForCert(null);

        switch (filepathresult.error.ErrorCode)
        {
            case ENSTError.ERROR_CODE.ENST_ERROR_OK:
                // 選択結果反映
                vm.CertFilePath = filepathresult.selectedPath;
                break;
            case ENSTError.ERROR_CODE.ENST_ERROR_FILE_CANCEL:
                break;
            default:
                await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.TopFile_Msg_ReadFileErr, "", ENST.Resources.COMMON_Button_OK);
                break;
        }
    }

    /// <summary>
    /// Anonymous login is detected by comparing the selected item's Name with the resource string.
    /// The user name and password fields are hidden or shown together.
    /// </summary>
    private void Picker_LoginMethodChanged(object sender, EventArgs e)
    {
        if (vm.SelectedLoginMethod.Name.Equals(ENST.Resources.FTPSetting_Choice_Annonymous))
        {
            FTP_UserName_Form.IsVisible = false;
            FTP_UserPass_Form.IsVisible = false;
        }
        else
        {
            FTP_UserName_Form.IsVisible = true;
            FTP_UserPass_Form.IsVisible = true;
        }

        // モード切替時の値のリセットを行う(初期化時は行わない)
        if (!onInitializing)
        {
            // User name and password are cleared on every login-method change after construction,
            // in either direction.
            vm.ResetFTPUserSetting();
        }
    }

    /// <summary>
    /// Shows only the sections that apply to the selected mode and, after construction, resets the
    /// values of the sections it hides. FTP drops FTPS and SFTP values, FTPS drops proxy and SFTP
    /// values, and SFTP drops passive, user, proxy and FTPS values. The port is reset on any mode
    /// change, which matches AccessFTPServer accepting 20 or 21 for FTP and FTPS but only 22 for
    /// SFTP.
    /// </summary>
    private void Picker_FtpModeChanged(object sender, EventArgs e)
    {
        switch (vm.SelectedFtpm.Value)
        {
            case NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTP:
                FTP_PassiveMode_Form.IsVisible = true;
                FTP_UserSetting_Form.IsVisible = true;
                FTP_ProxySetting_Form.IsVisible = true;
                FTPS_TrustConfirm_Form.IsVisible = false;

                if (!onInitializing)
                {
                    // モード切替時の値のリセットを行う(初期化時は行わない)
                    vm.ResetFTPSSetting();
                }

                SFTP_UserName_Form.IsVisible = false;
                SFTP_UserPass_Form.IsVisible = false;

                if (!onInitializing)
                {
                    // モード切替時の値のリセットを行う(初期化時は行わない)
                    vm.ResetSFTPSetting();
                }
                break;

            case NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTPS:
                FTP_PassiveMode_Form.IsVisible = true;
                FTP_UserSetting_Form.IsVisible = true;
                FTP_ProxySetting_Form.IsVisible = false;

                if (!onInitializing)
                {
                    // モード切替時の値のリセットを行う(初期化時は行わない)
                    vm.ResetFTPProxySetting();
                }

                FTPS_TrustConfirm_Form.IsVisible = true;

                SFTP_UserName_Form.IsVisible = false;
                SFTP_UserPass_Form.IsVisible = false;

                if (!onInitializing)
                {
                    // モード切替時の値のリセットを行う(初期化時は行わない)
                    vm.ResetSFTPSetting();
                }
                break;

            case NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_SFTP:
                FTP_PassiveMode_Form.IsVisible = false;
                if (!onInitializing)
                {
                    // モード切替時の値のリセットを行う(初期化時は行わない)
                    vm.ResetFTPPassiveMode();
                }

                FTP_UserSetting_Form.IsVisible = false;
                if (!onInitializing)
                {
                    // モード切替時の値のリセットを行う(初期化時は行わない)
                    vm.ResetFTPUserSetting();
                }

                FTP_ProxySetting_Form.IsVisible = false;
                if (!onInitializing)
                {
                    // モード切替時の値のリセットを行う(初期化時は行わない)
                    vm.ResetFTPProxySetting();
                }

                FTPS_TrustConfirm_Form.IsVisible = false;
                if (!onInitializing)
                {
                    // モード切替時の値のリセットを行う(初期化時は行わない)
                    vm.ResetFTPSSetting();
                }

                SFTP_UserName_Form.IsVisible = true;
                SFTP_UserPass_Form.IsVisible = true;
                break;

        }

        if (!onInitializing)
        {
            // モード切替時の値のリセットを行う(初期化時は行わない)
            vm.ResetPortSetting();
        }
    }

    /// <summary>
    /// Certificate controls are shown only when the server is not trusted, matching
    /// AccessFTPServer, which sends CertFilePath only in that case.
    /// </summary>
    private void Picker_FtpsTrustChanged(object sender, EventArgs e)
    {
        switch (vm.SelectedFsts.Value)
        {
            // 信頼しない
            case NIFParseWrap.NETWORK_FTPS_TRUST_N.NETWORK_FTPS_TRUST_FALSE:

                FTPS_CertReferButton.IsVisible = true;
                FTPS_CertFileName.IsVisible = true;

                break;
            // 信頼する
            case NIFParseWrap.NETWORK_FTPS_TRUST_N.NETWORK_FTPS_TRUST_TRUE:

                FTPS_CertReferButton.IsVisible = false;
                FTPS_CertFileName.IsVisible = false;

                break;
        }
    }

    /// <summary>
    /// Turning the proxy off also clears its values. This reset has no onInitializing check, so it
    /// also runs for events raised during construction.
    /// </summary>
    private void OnSelectFtpProxySetting(object sender, EventArgs e)
    {
        if (vm.SelectedFpss.Value == NIFParseWrap.NETWORK_PROXY_SERVER_N.NETWORK_PROXY_SERVER_USE)
        {
            FTP_ProxyServerName_Form.IsVisible = true;
            FTP_ProxyPortNumber_Form.IsVisible = true;
        }
        else
        {
            FTP_ProxyServerName_Form.IsVisible = false;
            FTP_ProxyPortNumber_Form.IsVisible = false;
            vm.ResetFTPProxySetting();
        }
    }
    /// <summary>
    /// One Unfocused handler serves every entry. The sender is matched by StyleId against each
    /// named entry, and the view model's CheckAndSet method for that field runs; an entry that
    /// matches none of them is ignored.
    /// </summary>
    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        Entry ? entry = sender as Entry;
        if (entry == null)
        {
            return;
        }
        if (entry.StyleId.Equals(SFTPUserName_Entry.StyleId)) {
            vm.CheckAndSetSFTPUserName();
        } else if(entry.StyleId.Equals(SFTPUserPass_Entry.StyleId)) {
            vm.CheckAndSetSFTPUserPass();
        } else if (entry.StyleId.Equals(FTPServerName_Entry.StyleId))
        {
            vm.CheckAndSetFTPServerName();
        }
        else if (entry.StyleId.Equals(FTPServerPort_Entry.StyleId))
        {
            vm.CheckAndSetFTPServerPort();
        }
        else if (entry.StyleId.Equals(FTPFolderPath_Entry.StyleId))
        {
            vm.CheckAndSetFTPFolderPath();
        }
        else if (entry.StyleId.Equals(FTPUserName_Entry.StyleId))
        {
            vm.CheckAndSetFTPUserName();
        }
        else if (entry.StyleId.Equals(FTPUserPass_Entry.StyleId))
        {
            vm.CheckAndSetFTPUserPass();
        }
        else if (entry.StyleId.Equals(FTPProxyServerName_Entry.StyleId))
        {
            vm.CheckAndSetFTPProxyServerName();
        }
        else if (entry.StyleId.Equals(FTPProxyPortNumber_Entry.StyleId))
        {
            vm.CheckAndSetFTPProxyPortNumber();
        }
    }

    #endregion private method

}
