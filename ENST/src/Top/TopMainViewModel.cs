/*
 * Backs the top page's list of communication settings held in DataManager's setting store. Items
 * returns the store's own collection after giving duplicate display names numbered suffixes, and
 * SelectedItem, Delete, ReloadItemList and EditNewData forward to the store and raise
 * notifications so bindings refresh. ItemsCountLabel and ReloadItemList read Items, so each read
 * also runs the suffix pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;

namespace ENST.Top
{
    internal class TopMainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Taken from DataManager in Initialize at construction; selection, removal and new-data
        /// calls go through it, while Items reads DataManager directly.
        /// </summary>
        protected IDataStore<SettingData> settingDataDataStore;
        //フォーカスをとるための無理やりな措置
        private Picker? _networkSettingViewPicker;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string inName)
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(inName);
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, args);
            }
        }

        public TopMainViewModel()
        {

            Initialize();
        }
        protected void Initialize()
        {

            settingDataDataStore = DataManager.Instance.SettingDataStore;
        }

        public Picker? NetworkSettingViewPicker
        {
            get { return _networkSettingViewPicker; }
            set
            {
                _networkSettingViewPicker = value;
                NotifyPropertyChanged("NetworkSettingViewPicker");
            }
        }

        /// <summary>
        /// 通信設定ファイル名リスト
        /// </summary>
        public ObservableCollection<SettingData> Items
        {
            get 
            {
                // Items is the store's own DataList, so suffixes written here and the Clear in
                // ReloadItemList act on the store itself.
                ObservableCollection<SettingData> items = DataManager.Instance.SettingDataStore.DataList;

                // Same suffix scheme as the camera list, but the number is stored in
                // Nset.SnmeSubName of the earlier duplicate and parsed from that field, not from
                // the display name; items without Nset are compared but never renamed.
                if(items.Count >= 2)
                {
                    for (var i = items.Count - 1; i >= 0; i--)
                    {
                        int seqNo = 1;
                        for (var j = i - 1; j >= 0; j--)
                        {
                            if (items[i].Name_ForDisp.Equals(items[j].Name_ForDisp))
                            {
                                string subName = "";
                                if (items[j].NifData != null && items[j].NifData.Data != null && items[j].NifData.Data.Nset != null){
                                    subName = items[j].NifData.Data.Nset.SnmeSubName;
                                  }
                                int start = subName.IndexOf('~');  // 通信設定名の後に付いた連番抽出用
                                int end = subName.LastIndexOf('~');

                                // Tildes can only come from a subName read from Nset, so the chain
                                // written below is non-null here. For "~(1)~" start is 0 and end
                                // 4, so num is 1 and the new value is "~(2)~".
                                if (start != -1 && end != -1)
                                {
                                    // 既設定番号から「～」内の数字を抽出
                                    int inStart = start + 2;
                                    int inEnd = end - 2;
                                    int num = int.Parse(subName.Substring(inStart, inEnd - inStart + 1));

                                    // 通信設定名と前回登録された番号を取得
                                    String nameStr = subName.Substring(0, start);

                                    // 新規Switch名 = 通信設定名 + "~(" + ( 抽出値 + 1 ) + ")~"
                                    String newStr = nameStr + "~(" + (num + 1).ToString() + ")~";

                                    items[j].NifData.Data.Nset.SnmeSubName = newStr;
                                }
                                else if (items[j].NifData?.Data?.Nset != null)
                                {
                                    // An empty subName becomes "~(1)~", then "~(2)~" for the next
                                    // earlier duplicate of the same i.
                                    items[j].NifData.Data.Nset.SnmeSubName = subName + "~(" + seqNo.ToString() + ")~";
                                    seqNo++;
                                }
                                
                            }
                        }
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// 選択している通信設定ファイル
        /// </summary>
        public SettingData SelectedItem
        {
            get { return settingDataDataStore.SelectedData; }
            set
            {
                // The store applies the selection; the notification makes bindings re-read
                // SelectedItem from the store.
                settingDataDataStore.Select(value);
                NotifyPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// 通信設定一覧の括弧付数
        /// </summary>
        public String ItemsCountLabel
        {
            // Gives e.g. "(3)" for three settings; reading Items runs the suffix pass first.
            get { return "(" + Items.Count.ToString() + ")"; }
        }

        /// <summary>
        /// ENSTのバージョン情報
        /// </summary>
        public String EnstVersion
        {
            get
            {
                String buildTime = AppInfo.Current.BuildString;       // ビルド時刻取得
                Version version = (typeof(TopMainViewModel).Assembly.GetName().Version);    // バージョン取得
                // Version is printed in its dotted form, and the build part comes from
                // AppInfo.BuildString.
                return string.Format("Ver.{0} (Build:{1})",version,  buildTime); //表示文字列作成
            }
        }

        /// <summary>
        /// 通信設定を削除する
        /// </summary>
        public void Delete()
        {
            // Only ItemsCountLabel is notified here.
            settingDataDataStore.Remove();
            NotifyPropertyChanged("ItemsCountLabel");
        }

        /// <summary>
        /// 選択しているデータを編集する。
        /// </summary>
        public void EditData()
        {
        }

        /// <summary>
        /// 通信設定一覧を再読み込みする。
        /// </summary>
        public void ReloadItemList()
        {
            ObservableCollection<SettingData> itemList = new ObservableCollection<SettingData>();
            int selectIndex = 0;
            // The copy, the index lookup and the clear all act on the store's DataList, so
            // clearing and re-adding the same objects makes the collection raise reset and add
            // notifications to its observers.
            foreach (SettingData tmp in Items)
            {
                itemList.Add(tmp);
            }
            // The copy keeps DataList's order, so the index stays valid after re-adding; it is -1
            // when SelectedItem is not in the list.
            selectIndex = itemList.IndexOf(SelectedItem);
            Items.Clear();
            foreach (SettingData item in itemList)
            {
                Items.Add(item);
            }
            // 元選択項番の有効性確認後、有効なら充て、無効なら先頭項番を充てる
            if (selectIndex != -1)
            {
                SelectedItem = settingDataDataStore.DataList[selectIndex];
            }
            else if (settingDataDataStore.DataList.Count > 0)
            {
                // With an empty list the selection is left unchanged.
                SelectedItem = settingDataDataStore.DataList[0];
            }
            NotifyPropertyChanged("Items");
            NotifyPropertyChanged("SelectedItem");
            NotifyPropertyChanged("ItemsCountLabel");

        }

        /// <summary>
        /// 通信設定新規作成:新規作成を選択したときのイベント
        /// </summary>
        public void EditNewData()
        {
            //      数値部分は時分秒
            // スイッチ名はSET_数値部分

            SettingData newData = new SettingData();
            // The name is "SET_" plus the local time, e.g. SET_14:05:09 at 14:05:09.
            String timeString = System.DateTime.Now.ToString("HH:mm:ss");

            newData.Name = "SET_" + timeString;
            // The new item is handed to SelectNewData and is not added to Items here.
            settingDataDataStore.SelectNewData(newData);

            NotifyPropertyChanged("SelectedItem");     //  この画面の更新
        }
    }
}
