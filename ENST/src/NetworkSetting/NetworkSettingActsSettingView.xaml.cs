/*
 * Drives a settings panel with two pickers, one for primary acts and one for secondary acts, plus
 * edit, delete and release buttons, all bound to a NetworkSettingActsSettingViewModel. User
 * actions go to the view model for data changes, while this code-behind decides which buttons are
 * enabled or visible and whether the secondary form is shown. Opening the edit screen sets the
 * shared PageManager.Instance fields before pushing ActsEditMainPage, and the page's Disappearing
 * handler reloads the list when NextPage has been set back to PAGE_NETWORK. Selection changes also
 * tell the sibling NetworkSettingNwstSettingView, found by name through Parent, to refresh its
 * primary list.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using ENST;
using ENST.ActsEdit;
using DotnetEdsNIFParse;

namespace ENST.NetworkSetting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetworkSettingActsSettingView : ContentView
    {
        /// <summary>
        /// The single view model for this view; it holds the item lists and selections that the
        /// pickers bind to, and it performs every load, edit, delete and save.
        /// </summary>
        private NetworkSettingActsSettingViewModel vm = new NetworkSettingActsSettingViewModel();

        public NetworkSettingActsSettingView()
        {
            InitializeComponent();
            // The binding context must be set before the selection in InitSelect, so that setting
            // SelectedIndex writes through to vm.PrimarySelectedItem.
            this.BindingContext = vm;

            // Both pickers report every property change, not only selection changes, so the
            // secondary picker's enabled state is checked again after each one.
            PrimaryPicker.PropertyChanged += PrimaryPicker_CheckEnable;
            SecondaryPicker.PropertyChanged += SecondaryPicker_CheckEnable;

            // 初期表示の選択(=アクトの設定)
            InitSelect();
        }

        /// <summary>
        /// 初期表示の選択
        /// </summary>
        private void InitSelect()
        {
            // 一次アクト選択を初期化
            if ((vm.PrimarySelectedItem == null) && (vm.PrimaryItems.Count > 0))
            {
                // When nothing is selected and items exist, the first item is chosen; with an
                // empty list the picker stays unselected.
                PrimaryPicker.SelectedIndex = 0;
            }
            // 二次アクト（ボタン）
            if (vm.SecondarySelectedItem != null)
            {
                // An existing secondary selection opens the secondary form at start-up, which also
                // hides the button that reveals it.
                ShowSecondaryView();
            }
        }

        #region 操作時のイベント
        /// <summary>
        /// 一次アクト選択欄が入力されたら、二次アクトを切り替える
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrimaryPicker_CheckEnable(object? sender, PropertyChangedEventArgs e)
        {
            // A change on the primary picker can replace the secondary picker's ItemsSource, so
            // the same enable check runs for it.
            SecondaryPicker_CheckEnable(sender, e);
        }

        /// <summary>
        /// 二次アクトが0件の場合は操作対象を非表示に
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SecondaryPicker_CheckEnable(object? sender, PropertyChangedEventArgs e)
        {
            // When ItemsSource is null, IsEnabled is left as it was; otherwise the picker is
            // enabled only if it has at least one item.
            if (SecondaryPicker.ItemsSource != null)
            {
                if (SecondaryPicker.ItemsSource.Count > 0)
                {
                    SecondaryPicker.IsEnabled = true;
                }
                else
                {
                    SecondaryPicker.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// 二次アクト解除のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReleaseSecondary(object sender, EventArgs e)
        {
            // The reveal button comes back when data remains, or when the selected setting is
            // flagged isNotFtpData even if the data is empty.
            if (!vm.IsDataEmptyCheck() || DataManager.Instance.SettingDataStore.SelectedData.isNotFtpData)
            {
                SetSecondaryValidateButton(true);
            }
            SecondoryActs_Form.IsVisible = false;
            // The full-width label styles take back the space freed by hiding the secondary form;
            // ShowSecondaryView applies the half-width pair.
            PrimaryDescriptionTagActs.Style = App.Current.Resources["labelDescriptionTagFull"] as Style;
            PrimaryDescriptionDataActs.Style = App.Current.Resources["labelDescriptionDataFull"] as Style;
            vm.ReleaseSecondary();
        }

        /// <summary>
        /// 新規のアクト編集画面を開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEditNewData(object sender, EventArgs e)
        {
            // Selectを新規の節にする
            vm.EditNewActsData();

            // ページ情報を設定してPush
            PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_ACTS;
            // ActsEditMainPage reads these PageManager fields, so they must be set before the page
            // is built; IsActsSettingNew set to true marks a new entry.
            PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_NETWORK;
            PageManager.Instance.IsActsSettingNew = true;
            ActsEditMainPage page = new ActsEditMainPage();
            // The handler runs when the edit page goes away and reloads this view only if NextPage
            // was set back to PAGE_NETWORK.
            page.Disappearing += NextPage_Disappearing;
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// アクト情報を編集画面を開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEditPrimary(object sender, EventArgs e)
        {
            // Navigation happens only when the view model can record the current primary index; a
            // false result leaves the screen unchanged.
            if (vm.RememberPrimaryIndex())
            {
                // ページ情報を設定してPush
                PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_ACTS;
                PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_NETWORK;
                PageManager.Instance.IsActsSettingNew = false;
                ActsEditMainPage page = new ActsEditMainPage();
                page.Disappearing += NextPage_Disappearing;
                Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// アクト情報削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnDeletePrimary(object sender, EventArgs e)
        {
            if (vm.RememberPrimaryIndex())
            {
                // The selection is captured before the await, so the item named in the dialog is
                // the one that gets deleted.
                var selectedItem = vm.PrimarySelectedItem;
                if (selectedItem == null)
                {
                    return;
                }
                string name = selectedItem.Anme_ForDisp;
                if (await CommonMessageUtil.DisplayAlertDialog(
                    ENST.Resources.COMMON_Button_DeleteSetting,
                    ENST.Resources.NetworkSettingActs_Msg_DeleteSettingCinfirm + "\n " + name,
                    ENST.Resources.COMMON_Button_Delete,
                    ENST.Resources.COMMON_Button_Cancel))
                {
                    vm.DeletePrimaryItem(selectedItem);
                }

                // The empty check runs whether the user confirmed or cancelled; once nothing is
                // left, the edit, delete and reveal buttons are turned off.
                if (vm.IsDataEmptyCheck())
                {
                    SetPrimaryButtonEnable(false);
                    SetSecondaryValidateButton(false);
                }
            }
        }

        /// <summary>
        /// アクトの設定の編集欄を開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEditSecondary(object sender, EventArgs e)
        {
            if (vm.RememberSecondaryIndex())
            {
                // ページ情報を設定してPush
                PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_ACTS;
                PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_NETWORK;
                PageManager.Instance.IsActsSettingNew = false;
                ActsEditMainPage page = new ActsEditMainPage();
                // Editing a secondary entry uses a separate handler, which passes control to
                // NextPage_Disappearing only when the return target is the network page.
                page.Disappearing += NextPage_DisappearingForEditSecondary;
                Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// アクトの設定を削除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnDeleteSecondary(object sender, EventArgs e)
        {
            var selectedItem = vm.SecondarySelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            string name = selectedItem.Anme_ForDisp;
            if (await CommonMessageUtil.DisplayAlertDialog(
                ENST.Resources.COMMON_Button_DeleteSetting,
                ENST.Resources.NetworkSettingNwst_Msg_DeleteSettingCinfirm + "\n " + name,
                ENST.Resources.COMMON_Button_Delete,
                ENST.Resources.COMMON_Button_Cancel))
            {
                vm.DeleteSecondaryItem(selectedItem);
                // After a secondary item is deleted, its edit and delete buttons are disabled
                // until OnSelectSecondary sees a new selection.
                SetSecondaryButtonEnable(false);
            }
        }

        /// <summary>
        ///  一次アクトの選択を変更した場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelctPrimary(object sender, EventArgs e)
        {
            // The reveal button is shown only while the secondary form is hidden, because
            // ShowSecondaryView hides it whenever the form is open.
            if ((vm.PrimarySelectedItem != null) && (SecondoryActs_Form.IsVisible == false))
            {
                SetSecondaryValidateButton(true);
            }

            // The edit and delete buttons need a selection and a setting not flagged isNotFtpData;
            // for example, a selected item with isNotFtpData true leaves them disabled.
            if (vm.PrimarySelectedItem != null && DataManager.Instance.SettingDataStore.SelectedData.isNotFtpData == false)
            {
                SetPrimaryButtonEnable(true);
            }
            else
            {
                SetPrimaryButtonEnable(false);
            }


            if (vm.PrimarySelectedItem != null)
            {
                // NWSTのリストを更新させる
                var parent = this.Parent;
                if (parent != null)
                {
                    // The NWST view is a sibling under the same parent and is found by name; if it
                    // is not found, the null-conditional call skips the refresh.
                    var view = parent.FindByName<NetworkSettingNwstSettingView>("NetworkSettingNwstSettingView");
                    view?.UpdatePrimaryNwstList();
                }
            }
        }

        /// <summary>
        /// 二次アクトの選択を変更した場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectSecondary(object sender, EventArgs e)
        {
            if (vm.SecondarySelectedItem != null)
            {
                SetSecondaryButtonEnable(true);
            }
            else
            {
                SetSecondaryButtonEnable(false);
            }

            // Unlike a primary selection change, a secondary change refreshes the NWST list only
            // when the selected primary item is in FTP communication mode.
            if (vm.PrimarySelectedItem != null &&
                vm.PrimarySelectedItem.Mode == NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP)
            {
                // NWSTのリストを更新させる
                var parent = this.Parent;
                if (parent != null)
                {
                    var view = parent.FindByName<NetworkSettingNwstSettingView>("NetworkSettingNwstSettingView");
                    view?.UpdatePrimaryNwstList();
                }
            }
        }

        /// <summary>
        /// 二次アクト設定表示に切り替え
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnValidateSecondary(object sender, EventArgs e)
        {
            ShowSecondaryView();
        }

        /// <summary>
        /// 二次アクトを表示する
        /// </summary>
        private void ShowSecondaryView()
        {
            // The reveal button is hidden first, so the form and the button that opens it are
            // never both visible.
            SetSecondaryValidateButton(false);
            SecondoryActs_Form.IsVisible = true;
            SecondaryPicker.IsEnabled = true;
            // The half-width label styles leave room for the secondary form beside the primary
            // description.
            PrimaryDescriptionTagActs.Style = App.Current.Resources["labelDescriptionTagHalf"] as Style;
            PrimaryDescriptionDataActs.Style = App.Current.Resources["labelDescriptionDataHalf"] as Style;
        }

        /// <summary>
        /// ページが消える直前の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void NextPage_Disappearing(object? sender, EventArgs e)
        {
            // The edit page sets NextPage back to PAGE_NETWORK when returning here; any other
            // value means navigation moved elsewhere, and nothing is reloaded.
            if (PageManager.Instance.NextPage == PageManager.PAGE_TYPE.PAGE_NETWORK)
            {
                PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_NETWORK;
                vm.ReloadItemList();

                // After the reload, the edit and delete buttons follow the same rule as
                // OnSelctPrimary: data present and not flagged isNotFtpData.
                if (!vm.IsDataEmptyCheck() && !DataManager.Instance.SettingDataStore.SelectedData.isNotFtpData)
                {
                    SetPrimaryButtonEnable(true);
                }
                else
                {
                    SetPrimaryButtonEnable(false);
                }

                // The view model decides whether a secondary entry may be added, and the button
                // stays hidden while the form is already open.
                if (vm.IsShowValidateSecondaryButton() && SecondoryActs_Form.IsVisible == false)
                {
                    SetSecondaryValidateButton(true);
                }
                else
                {
                    SetSecondaryValidateButton(false);
                }

                // 以下の処理はこのページが起動したときのみ動作するが、起動している場合
                // このページはタブの一番目に設定されているため、子ページの選択肢が表示されず、更新する必要がなくなる
                // 逆に子が起動した場合、このページの更新をしたい
                if (sender != null)
                {
                    // 子ページはNWSTになる
                    var nwstPage = this.Parent.FindByName<NetworkSettingNwstSettingView>("NetworkSettingNwstSettingView");
                    // The NWST view is refreshed with a null sender; the sender check above skips
                    // this step for calls that pass a null sender.
                    nwstPage.NextPage_Disappearing(null, null);
                }
            }
        }

        /// <summary>
        /// ページが消える直前の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextPage_DisappearingForEditSecondary(object? sender, EventArgs e)
        {
            // This check stops the forwarding unless navigation is returning to the network page.
            if (PageManager.Instance.NextPage == PageManager.PAGE_TYPE.PAGE_NETWORK)
            {
                NextPage_Disappearing(sender, e);
            }
        }

        /// <summary>
        /// セーブ処理
        /// </summary>
        public void Save()
        {
            // Saving is left entirely to the view model; this method only gives outside callers a
            // way to reach it.
            vm.Save();
        }
        #endregion

        #region コンポーネント制御
        /// <summary>
        /// アクトボタンの有効設定
        /// </summary>
        /// <param name="isSetEnable"></param>
        private void SetPrimaryButtonEnable(bool isSetEnable)
        {
            if (isSetEnable == false)
            {
                // When called with false, the method first runs with true, so both buttons are set
                // to enabled and then to disabled; the final state always matches the argument.
                this.SetPrimaryButtonEnable(true);
            }

            // Edit and delete always share one enabled state because they act on the same selected
            // primary item.
            EditPrimary_Button.IsEnabled = isSetEnable;
            DeletePrimary_Button.IsEnabled = isSetEnable;
        }

        /// <summary>
        /// ネットワーク設定の有効設定
        /// </summary>
        /// <param name="isSetEnable"></param>
        private void SetSecondaryButtonEnable(bool isSetEnable)
        {
            if (isSetEnable == false)
            {
                // Same pattern as the primary version: a false argument passes through true first,
                // and both secondary buttons end up disabled.
                this.SetSecondaryButtonEnable(true);
            }

            EditSecondary_Button.IsEnabled = isSetEnable;
            DeleteSecondary_Button.IsEnabled = isSetEnable;
        }

        /// <summary>
        /// ネットワーク設定の追加ボタンの表示設定
        /// </summary>
        /// <param name="isVisible"></param>
        private void SetSecondaryValidateButton(bool isVisible)
        {
            // Only visibility is changed here; the button's enabled state is never touched in this
            // file.
            SecondaryValidateButton.IsVisible = isVisible;
        }
        #endregion
    }
}
