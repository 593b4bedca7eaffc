/*
 * Runs a two-step wizard that builds a network setting: step 1 picks or creates an Acts entry,
 * step 2 picks or creates an Nwst entry, and step 0 asks for a name and saves. The view model's
 * StepNum drives the flow, and UpdateView redraws the buttons, labels and preview from it after
 * each change. The create and select buttons push an edit or list page and hook its Disappearing
 * event. That handler reads CurrentPage and the cancel flags on the shared PageManager singleton
 * to decide whether the pick is copied into DataManager's EditingNset and the step advances.
 * Before each push, NextPage and ParentPage are set; on return, CurrentPage is reset to the wizard
 * and NextPage to none.
 */
using System;
using Microsoft.Maui.Controls;

namespace ENST.NetworkSettingWizard;

public partial class NetworkSettingWizardMainView : ContentView
{
    /// <summary>
    /// True while an Acts created through this wizard is pending; Back and Exit at step 2 then call
    /// ActsBoxDataStore.Remove() and clear it.
    /// </summary>
    private bool isCreateActsSetting = false;
    /// <summary>
    /// Holds StepNum (1 = Acts, 2 = Nwst, 0 = finish) and the preview texts; it is also the binding
    /// context, so the XAML and this code share one instance.
    /// </summary>
    private SettingDataSelectViewModel vm = new SettingDataSelectViewModel();


    public NetworkSettingWizardMainView()
    {
        InitializeComponent();
        BindingContext = vm;

        // Runs after BindingContext is set, so the first layout already matches vm's starting
        // StepNum.
        UpdateView();
    }

    private void OnClickedNewCreate(object sender, EventArgs e)
    {
        // Only steps 1 and 2 push a page; at step 0 UpdateView hides the create button and the
        // default case does nothing.
        switch (vm.StepNum)
        {
            // ActsBox作成ボタンが押された場合
            case 1:
                // The new Acts is made on the data side before the edit page opens, and
                // IsActsSettingNew marks it as a new entry.
                vm.CreateNewActsSetting();
                // Set before the push so that a later Back or Exit knows this Acts was created in
                // this wizard. A cancel on the edit page clears it again.
                isCreateActsSetting = true;

                PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_ACTS; // 遷移先WizardページをACTSに変更する
                PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_WIZARD; // 戻り先ページを通常のActs編集ページにしておく。(SettingDataSelectページからInbox)
                PageManager.Instance.IsActsSettingNew = true; // Actsの新規作成であることを示しておく

                ContentPage page1 = new ActsEdit.ActsEditMainPage();
                page1.Disappearing += NewCreate_Disappearing;
                // The push is not awaited; the wizard resumes in NewCreate_Disappearing, not after
                // this call.
                Navigation.PushAsync(page1);

                break;

            case 2:
                // Same flow as step 1 for Nwst, but no flag is kept, so nothing in this view
                // removes a newly made Nwst on Back or Exit.
                vm.CreateNewNwstSetting();

                PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NWST; // 遷移先WizardページをNWSTに変更する
                PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_WIZARD; // 戻り先ページを通常のNWST編集ページにしておく。(SettingDataSelectページからInbox)
                PageManager.Instance.IsNwstSettingNew = true; // Nwstの新規作成であることを示しておく

                ContentPage page2 = new NwstSetting.NwstSettingMainPage();
                page2.Disappearing += NewCreate_Disappearing;
                Navigation.PushAsync(page2);

                break;
            default:
                break;

        }

    }

    /// <summary>
    /// Resumes the wizard once a create page goes away, reading the CurrentPage and cancel flag
    /// that page left on PageManager. For example, a saved Acts (CurrentPage PAGE_ACTS,
    /// IsActsSettingCancel false) is copied from ActsBoxDataStore.SelectedData into EditingNset,
    /// and StepNum goes from 1 to 2. Any other CurrentPage value changes no step, but PageManager
    /// is still reset and the view redrawn.
    /// </summary>
    private void NewCreate_Disappearing(object? sender, EventArgs e)
    {
        // 新規作成後選択して戻ってきた場合
        switch (PageManager.Instance.CurrentPage)
        {
            case PageManager.PAGE_TYPE.PAGE_ACTS: // 遷移元Pageの判別
                // キャンセルの場合
                if (PageManager.Instance.IsActsSettingCancel)
                {
                    // The edit page has removed the new Acts itself; a later Back or Exit must not
                    // remove the one picked from the list instead.
                    isCreateActsSetting = false;
                    vm.StepNum = 1; // 保留中のActsのキャンセルなのでなにもしない
                }
                else // 作成・保存の場合
                {
                    DataManager.Instance.EditingNset.SetActs(DataManager.Instance.ActsBoxDataStore.SelectedData); // ActsをNsetに反映しておく
                    vm.StepNum = 2; // Nwst選択ステップに移動する
                }
                break;

            case PageManager.PAGE_TYPE.PAGE_NWST:
                // キャンセルの場合
                if (PageManager.Instance.IsNwstSettingCancel)
                {
                    vm.StepNum = 2; // 保留中のNwstのキャンセルなのでなにもしない
                }
                else // 作成・保存の場合
                {
                    DataManager.Instance.EditingNset.SetNwst(DataManager.Instance.NwstBoxDataStore.SelectedData); // NwstをNsetに反映しておく
                    // A saved Nwst completes both picks, so step 0 shows the name entry and the
                    // Complete button.
                    vm.StepNum = 0; //　完了ステップに移動する
                }
                break;
        }

        // This reset runs for every outcome, including cancel, so the next push starts from
        // PAGE_WIZARD with no pending target.
        PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_WIZARD; //　遷移先Pageを変更する
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE; //　次回遷移先Pageを初期化する

        UpdateView();
    }

    /// <summary>
    /// Opens the list page for the current step and passes the list type to its constructor; the
    /// result is read in SelectPage_Disappearing.
    /// </summary>
    private void OnClickedSelect(object sender, EventArgs e)
    {
        switch (vm.StepNum)
        {
            // ActsBox選択ボタンが押された場合
            case 1:
                PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_SELECT_ACTS; // 遷移先WizardページをACTSに変更する
                PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_WIZARD; // 戻り先ページを通常のActs編集ページにしておく。(SettingDataSelectページからInbox)
                ContentPage page1 = new SettingDataSelect.SettingDataSelectMainPage(PageManager.PAGE_TYPE.PAGE_SELECT_ACTS);
                page1.Disappearing += SelectPage_Disappearing;
                Navigation.PushAsync(page1);

                break;

            case 2:

                PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_SELECT_NWST; // 遷移先WizardページをNWSTに変更する
                PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_WIZARD; // 戻り先ページを通常のNWST編集ページにしておく。(SettingDataSelectページからInbox)
                ContentPage page2 = new SettingDataSelect.SettingDataSelectMainPage(PageManager.PAGE_TYPE.PAGE_SELECT_NWST);
                page2.Disappearing += SelectPage_Disappearing;
                Navigation.PushAsync(page2);

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Mirrors NewCreate_Disappearing for the list pages and is keyed on PAGE_SELECT_ACTS and
    /// PAGE_SELECT_NWST. A pick moves from step 1 to 2 or from step 2 to 0, and a cancel keeps the
    /// current step.
    /// </summary>
    private void SelectPage_Disappearing(object? sender, EventArgs e)
    {
        // Acts一覧で新規作成後選択して戻ってきた場合
        switch (PageManager.Instance.CurrentPage)
        {
            case PageManager.PAGE_TYPE.PAGE_SELECT_ACTS: // 遷移先PageがACTSだった場合

                if (PageManager.Instance.IsActsSettingCancel) // キャンセルの場合
                {
                    vm.StepNum = 1; // 保留中のActsのキャンセルなのでなにもしない
                }
                else
                {
                    DataManager.Instance.EditingNset.SetActs(DataManager.Instance.ActsBoxDataStore.SelectedData); // ActsをNsetに反映しておく
                    vm.StepNum = 2; // Nwst選択ステップに移動する
                }
                break;

            case PageManager.PAGE_TYPE.PAGE_SELECT_NWST: // 遷移先PageがNWSTだった場合

                if (PageManager.Instance.IsNwstSettingCancel) // キャンセルの場合
                {
                    vm.StepNum = 2; // 保留中のNwstのキャンセルなのでなにもしない
                }
                else
                {
                    DataManager.Instance.EditingNset.SetNwst(DataManager.Instance.NwstBoxDataStore.SelectedData); // NwstをNsetに反映しておく
                    vm.StepNum = 0; //　完了ステップに移動する
                }
                break;
        }

        PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_WIZARD; //　遷移先Pageを変更する
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;
        UpdateView();
    }

    private async void OnLeftBtnClicked(object sender, EventArgs e)
    {
        // Only step 2 goes back; UpdateView hides this button at steps 1 and 0, and those cases do
        // nothing.
        switch (vm.StepNum)
        {
            // ActsStep
            case 1:
                break;

            // NwstStep
            case 2:
                //　戻れるのはActsStepのStep

                if (await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.Wizard_Button_BackToPreStep, ENST.Resources.Wizard_Msg_Alert_BackToStep, ENST.Resources.COMMON_Button_OK, ENST.Resources.COMMON_Button_Cancel))
                {
                    // 直前にActsの新規作成を行っていた場合Actsを全削除する
                    if (isCreateActsSetting)
                    {
                        // Removes the Acts made in this wizard before returning to step 1. The
                        // flag is then cleared so that a later Back or Exit does not remove again.
                        DataManager.Instance.ActsBoxDataStore.Remove();
                        isCreateActsSetting = false;
                    }

                    // Only the Acts half of EditingNset is cleared, and the picked Nwst stays. The
                    // null check skips this reset when no Nset is being edited.
                    NsetBox EditingNset = DataManager.Instance.EditingNset;
                    if (EditingNset != null)
                    {
                        EditingNset.SetActs(null);
                    }

                    vm.StepNum = 1;

                    UpdateView();
                }

                break;

            // Finish Step
            case 0:
                //　戻れるのはNwst選択Stepのみ

                break;
        }

    }
    private async void OnRightBtnClicked(object sender, EventArgs e)
    {
        // At step 1 Exit leaves at once with no dialog; at step 2 it first asks for confirmation
        // and reuses the back-step alert message.
        switch (vm.StepNum)
        {
            // ActsStep
            case 1:
                // The setting store is cancelled before SavedNset and EditingNset are nulled, and
                // then the wizard page is popped.
                DataManager.Instance.SettingDataStore.Cancel();
                DataManager.Instance.SavedNset = null;
                DataManager.Instance.EditingNset = null;
                EndWizardPage();
                break;

            // NwstStep
            case 2:
                if (await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.Wizard_Button_ExitNoSave, ENST.Resources.Wizard_Msg_Alert_BackToStep,
                        ENST.Resources.COMMON_Button_OK, ENST.Resources.COMMON_Button_Cancel))
                {
                    DataManager.Instance.SettingDataStore.Cancel();

                    // 直前にActsの新規作成を行っていた場合Actsを全削除する
                    if (isCreateActsSetting)
                    {
                        DataManager.Instance.ActsBoxDataStore.Remove();
                        isCreateActsSetting = false;
                    }

                    DataManager.Instance.SavedNset = null;
                    DataManager.Instance.EditingNset = null;
                    EndWizardPage();
                }

                break;

            // Finish Step
            case 0:
                break;
        }
    }
    private void OnClickedComplete(object sender, EventArgs e)
    {
        // vm.CheckData() gates the save; a failed check leaves the wizard open and saves nothing.
        if (vm.CheckData())
        {
            // Takes the current picks from the stores, not from EditingNset. The setting's Nset is
            // overwritten only when the Acts, the Nwst and the setting are all present.
            ActsBox TempActs = DataManager.Instance.ActsBoxDataStore.SelectedData;
            NwstBox TempNwst = DataManager.Instance.NwstBoxDataStore.SelectedData;
            SettingData SelectedSetting = DataManager.Instance.SettingDataStore.SelectedData;

            if (TempActs != null && TempNwst != null && SelectedSetting != null)
            {
                SelectedSetting.NifData.Data.Nset.SetActs(TempActs);
                SelectedSetting.NifData.Data.Nset.SetNwst(TempNwst);
            }

            // The name typed at step 0 is taken from vm.InputNSETName.
            SelectedSetting.Name = vm.InputNSETName;

            DataManager.Instance.SettingDataStore.Save(SelectedSetting);

            EndWizardPage();
        }

    }

    /// <summary>
    /// Redraws the page for vm.StepNum, so callers change StepNum first and call this after. Steps
    /// 1 and 2 differ in step text, in which selectable-data check is used, and in whether Back
    /// shows. Step 0 swaps the create and select buttons for Complete and the name entry.
    /// Btn_Complete and BoxView_1 are set only at step 0, so at steps 1 and 2 they keep their
    /// current state.
    /// </summary>
    void UpdateView()
    {
        switch (vm.StepNum)
        {
            case 1:
                STEP_LABEL.Text = ENST.Resources.Wizard_Label_Step + " (1 / 2)";
                STEP_NAME.Text = ENST.Resources.NetworkSettingActs_Label_ActsSetting;
                Btn_NewCreate.IsVisible = true;
                Btn_Select.IsVisible = true;
                // Select ends up enabled only when the Acts list has selectable data; otherwise
                // the user can only create one.
                if (vm.IsExistSelectableActsData())
                {
                    Btn_Select.IsEnabled = true;
                }
                else
                {
                    Btn_Select.IsEnabled = true;
                    Btn_Select.IsEnabled = false;
                }
                Btn_Left.IsVisible = false;
                Btn_Right.IsVisible = true;
                Btn_Right.Text = ENST.Resources.Wizard_Button_ExitNoSave;
                StackLayout_NSET_input.IsVisible = false;

                Label_PreviewTitle.Text = ENST.Resources.Wizard_Label_SettingUnderCreating;

                break;

            case 2:
                STEP_LABEL.Text = ENST.Resources.Wizard_Label_Step + " (2 / 2)";
                STEP_NAME.Text = ENST.Resources.NetworkSettingNwst_Label_NwstSetting;
                Btn_NewCreate.IsVisible = true;
                Btn_Select.IsVisible = true;
                if (vm.IsExistSelectableNwstData())
                {
                    Btn_Select.IsEnabled = true;
                }
                else
                {
                    Btn_Select.IsEnabled = true;
                    Btn_Select.IsEnabled = false;
                }
                Btn_Left.IsVisible = true;
                Btn_Left.Text = ENST.Resources.Wizard_Button_BackToPreStep;
                Btn_Right.IsVisible = true;
                Btn_Right.Text = ENST.Resources.Wizard_Button_ExitNoSave;
                StackLayout_NSET_input.IsVisible = false;

                Label_PreviewTitle.Text = ENST.Resources.Wizard_Label_SettingUnderCreating;
                break;

            case 0:
                STEP_LABEL.Text = ENST.Resources.Wizard_Label_Step + " " + ENST.Resources.Wizard_Label_Complete;
                STEP_NAME.Text = ENST.Resources.Wizard_Msg_Complete;
                Btn_NewCreate.IsVisible = false;
                Btn_Select.IsVisible = false;
                Btn_Complete.IsVisible = true;
                BoxView_1.IsVisible = false;
                Btn_Left.IsVisible = false;
                Btn_Right.IsVisible = false;
                StackLayout_NSET_input.IsVisible = true;

                Label_PreviewTitle.Text = ENST.Resources.Wizard_Label_SettingFinish;
                break;
        }

        // Runs on every redraw, so the preview is rebuilt after each pick, cancel or back step.
        UpdateSettingPreview();
    }

    /* ActsとNwstの設定プレビュー画面の更新を行う */
    void UpdateSettingPreview()
    {
        // The Acts tag and data are shown only when both are non-empty. If either is empty, the
        // tag line shows the not-set label and the data line is blanked; for example, a filled tag
        // with empty data shows just the not-set label.
        String TempActsDescriptionTag = vm.GetActsBoxDescriptionTag();
        String TempActsDescriptionData = vm.GetActsBoxDescriptionData();

        if (!TempActsDescriptionTag.Equals("") && !TempActsDescriptionData.Equals(""))
        {
            Label_ActsDescriptionTag.Text = vm.GetActsBoxDescriptionTag();
            Label_ActsDescriptionData.Text = vm.GetActsBoxDescriptionData();
        }
        else
        {
            Label_ActsDescriptionTag.Text = ENST.Resources.COMMON_Label_NotSet; //　未選択メッセージを表示する
            Label_ActsDescriptionData.Text = "";
        }

        // The same both-or-nothing rule applies to the Nwst pair.
        String TempNwstDescriptionTag = vm.GetNwstBoxDescriptionTag();
        String TempNwstDescriptionData = vm.GetNwstBoxDescriptionData();

        if (!TempNwstDescriptionTag.Equals("") && !TempNwstDescriptionData.Equals(""))
        {
            Label_NwstDescriptionTag.Text = vm.GetNwstBoxDescriptionTag();
            Label_NwstDescriptionData.Text = vm.GetNwstBoxDescriptionData();
        }
        else
        {
            Label_NwstDescriptionTag.Text = ENST.Resources.COMMON_Label_NotSet; // 未選択メッセージを表示する
            Label_NwstDescriptionData.Text = "";
        }
    }
    /// <summary>
    /// Shared exit for Exit and Complete: it marks PAGE_TOP as NextPage on PageManager and then
    /// pops the wizard from the navigation stack.
    /// </summary>
    private void EndWizardPage()
    {

        // 次の遷移先を指定する
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_TOP;
        Navigation.PopAsync();
    }

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        Entry entry = (Entry)sender;
        if (null == entry)
            return;

        // Only the name entry, matched by StyleId, triggers the name check; other entries wired to
        // this handler are ignored.
        if (entry.StyleId.Equals(NSET_Name_Entry.StyleId))
        {
            vm.CheckAndSetNSETName();
        }

    }
}
