/*
 * Lets the user act on camera WFT data held by a view model, which the page assigns and which
 * becomes the binding context. After an action, the result code is shown as an alert, and the view
 * closes unless the result lets the user retry. Closing disconnects through the view model, marks
 * the top page as next in PageManager, and pops the navigation stack.
 */
using System;
using Microsoft.Maui.Controls;

namespace ENST.CameraWftDatas;

public partial class CameraWftDatasMainView : ContentView
{
    private CameraWftDatasViewModel _vm;
    /// <summary>
    /// Setting this also makes the view model the binding context, so the page must assign it
    /// before bindings or any button handler can use it.
    /// </summary>
    public CameraWftDatasViewModel vm
    {
        get => _vm;
        set
        {
            _vm = value;
            BindingContext = _vm;
        }
    }

    public CameraWftDatasMainView()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Cancel runs no action but still goes through Close, so the view model disconnects.
    /// </summary>
    void OnCancel(object sender, EventArgs e)
    {
        Close();
    }
    /// <summary>
    /// Delete only calls DeleteSet and keeps the view open; no result is reported to the user.
    /// </summary>
    void OnDelete(object sender, EventArgs e)
    {
        _vm.DeleteSet();
    }

    async void OnAction(object sender, EventArgs e)
    {
        CameraWftDatasViewModel.ErrorWftDataAction error = await vm.Action();

        // Alerts are shown only once a Page ancestor is found; if the view sits in no Page, the
        // loop ends and the view closes with no message.
        for (Element parent = Parent; parent != null; parent = parent.Parent)
        {
            if (parent is Page page)
            {
                switch (error)
                {
                    case CameraWftDatasViewModel.ErrorWftDataAction.Success:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.CameraWftDatas_Msg_Success, ENST.Resources.COMMON_Button_OK);
                        break;
                    case CameraWftDatasViewModel.ErrorWftDataAction.CamNotConnect:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.CameraWftDatas_Msg_CamNotConnect, ENST.Resources.COMMON_Button_OK);
                        break;
                    case CameraWftDatasViewModel.ErrorWftDataAction.NotSelect:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.CameraWftDatas_Msg_NotSelect, ENST.Resources.COMMON_Button_OK);
                        break;
                    case CameraWftDatasViewModel.ErrorWftDataAction.CommandFail:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.CameraWftDatas_Msg_CommandFail, ENST.Resources.COMMON_Button_OK);
                        break;
                    case CameraWftDatasViewModel.ErrorWftDataAction.Index:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.CameraWftDatas_Msg_Index, ENST.Resources.COMMON_Button_OK);
                        break;
                    case CameraWftDatasViewModel.ErrorWftDataAction.InValid:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.COMMON_Msg_Setting_None, ENST.Resources.COMMON_Button_OK);
                        break;
                    case CameraWftDatasViewModel.ErrorWftDataAction.InValidData:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.COMMON_Msg_Data_Invalid, ENST.Resources.COMMON_Button_OK);
                        break;
                    case CameraWftDatasViewModel.ErrorWftDataAction.AlreadyExistData:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.TopFile_Msg_AlreadyRegisterd, ENST.Resources.COMMON_Button_OK);
                        break;
                    case CameraWftDatasViewModel.ErrorWftDataAction.IsSelect:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.COMMON_Msg_Error_Delete_UnderUsing, ENST.Resources.COMMON_Button_OK);
                        break;
                    // A cancelled write shows no dialog and, by the check below, leaves the view
                    // open.
                    case CameraWftDatasViewModel.ErrorWftDataAction.WriteCancel:
                        break;
                    default:
                        await CommonMessageUtil.DisplayAlertDialog(vm.ActionName, ENST.Resources.CameraWftDatas_Msg_Unknown, ENST.Resources.COMMON_Button_OK);
                        break;
                }

                // These results keep the view open so the user can retry; success and every other
                // failure close it. For example, NotSelect shows its message and stays, while
                // CommandFail shows its message and closes.
                if (error != CameraWftDatasViewModel.ErrorWftDataAction.CamNotConnect
                    && error != CameraWftDatasViewModel.ErrorWftDataAction.InValid
                    && error != CameraWftDatasViewModel.ErrorWftDataAction.NotSelect
                    && error != CameraWftDatasViewModel.ErrorWftDataAction.IsSelect
                    && error != CameraWftDatasViewModel.ErrorWftDataAction.WriteCancel
                )
                {
                    Close();
                }

                // Returning after the first Page ancestor makes the dialog and close happen once.
                return;
            }
        }
        Close();
    }

    /// <summary>
    /// Disconnect runs before navigation, and NextPage is set before the pop starts; PopAsync is
    /// not awaited, so Close returns before navigation finishes.
    /// </summary>
    void Close()
    {
        vm.Disconnect();
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_TOP;
        Navigation.PopAsync();
    }
}
