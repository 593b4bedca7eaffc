/*
 * Keeps the program's lists of SettingData, ActsBox and NwstBox entries, each in a generic store
 * that tracks one selected index and whether the selected entry was just added. DataManager holds
 * one store per type in a replaceable static instance, along with separate NsetBox and NwstBox
 * slots for saved and edited copies and an error value. Callers pick an entry with Select or
 * SelectNewData, replace it with Save, drop it with Remove, or roll back a fresh one with Cancel.
 * The duplicate checks read the matching store on DataManager.Instance, so they depend on that
 * singleton's lists. ENSTError wraps one code from a fixed enumeration.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ENST
{
    [Serializable]
    public class IDataStore<T> where T : IStoreData
    {
        /// <summary>
        /// Starts at 0, so once the first entry is in the list it counts as selected even without a
        /// Select call.
        /// </summary>
        private int selectedIndex = 0;

        /// <summary>
        /// Set only by SelectNewData when its entry was added rather than found. Cancel reads it to
        /// remove that entry, and Save clears it.
        /// </summary>
        private bool isNewCreated = false;

        public int SelectedIndex { get { return selectedIndex; } }

        /// <summary>
        /// True only when DataList holds no entries; it says nothing about the selection.
        /// </summary>
        public bool IsDataEmpty
        {
            get
            {
                if (DataList.Count == 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns null (default) when the index is -1 or past the end, e.g. index 3 with 2
        /// entries.
        /// </summary>
        public T SelectedData
        {
            get
            {
                if (selectedIndex >= 0 && DataList.Count > selectedIndex)
                {
                    return DataList[selectedIndex];
                }
                else
                {
                    return default(T);
                }
            }
        }

        private ObservableCollection<T> dataList = new ObservableCollection<T>();
        public ObservableCollection<T> DataList
        {
            get
            {
                return dataList;
            }
        }

        /// <summary>
        /// Private and reached only through Select(T). It puts the entry at index 0 and skips null
        /// or anything IsDataExist matches by Id or content. It does not move selectedIndex, so the
        /// previously selected entry shifts down by one while the index stays the same.
        /// </summary>
        bool Add(T inData)
        {
            bool result = false;
            if (inData != null && IsDataExist(inData) == false)
            {
                dataList.Insert(0, inData);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Removes the selected entry and clears the selection to -1. It returns false and leaves
        /// the index alone when nothing is selected or the selected entry is no longer found by
        /// IsDataExist.
        /// </summary>
        public bool Remove()
        {
            bool result = false;
            if (SelectedData != null && IsDataExist(SelectedData))
            {
                result = true;
                dataList.Remove(SelectedData);
            }
            if (result)
            {
                selectedIndex = -1;
            }
            return result;
        }

        /// <summary>
        /// Replaces the selected entry in place. Inserting at selectedIndex pushes the old entry to
        /// selectedIndex + 1, which is then removed, so the index now points at replaceData. For
        /// example, with index 2 in [a,b,c,d], the insert gives [a,b,x,c,d] and removing index 3
        /// gives [a,b,x,d]. The new-entry flag is cleared first, even when nothing is selected and
        /// false is returned, so a saved new entry survives a later Cancel.
        /// </summary>
        public bool Save(T replaceData)
        {
            bool result = false;
            isNewCreated = false;
            if (SelectedData != null)
            {
                dataList.Insert(selectedIndex, replaceData);
                dataList.RemoveAt(selectedIndex + 1);
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Leaves nothing selected.
        /// </summary>
        public void UnSelect()
        {
            selectedIndex = -1;
        }

        /// <summary>
        /// Rolls back a SelectNewData that was not saved. It removes the selected entry only if it
        /// was newly added, which also clears the selection; an existing entry stays in the list
        /// and stays selected.
        /// </summary>
        public void Cancel()
        {
            if (SelectedData != null)
            {
                if (isNewCreated)
                {
                    Remove();
                }
                isNewCreated = false;
            }
        }

        /// <summary>
        /// Finds the first entry whose Id equals id, reading Id from SettingData, ActsBox or
        /// NwstBox by exact runtime type. When nothing matches, the selection is left as it was,
        /// and the result still reports whether anything is selected afterwards, not whether id was
        /// found.
        /// </summary>
        public bool Select(Guid id)
        {
            bool result = false;
            int index = -1;
            foreach (T box in dataList)
            {
                Guid target = Guid.Empty;
                if (box.GetType() == typeof(SettingData))
                {
                    SettingData data = box as SettingData;
                    if (data != null)
                    {
                        target = data.Id;
                    }
                }
                else if (box.GetType() == typeof(ActsBox))
                {
                    ActsBox data = box as ActsBox;
                    if (data != null)
                    {
                        target = data.Id;
                    }
                }
                else if (box.GetType() == typeof(NwstBox))
                {
                    NwstBox data = box as NwstBox;
                    if (data != null)
                    {
                        target = data.Id;
                    }
                }
                if (target.Equals(id))
                {
                    index = DataList.IndexOf(box);
                    break;
                }
            }
            if (index != -1)
            {
                // Another entry selected: Cancel no longer removes anything.
                isNewCreated = isNewCreated && index == selectedIndex;
                selectedIndex = index;
            }

            // Runs for whatever is selected now, so a failed lookup still calls Select() again on
            // an earlier SettingData selection.
            if (SelectedData != null)
            {
                result = true;
                SettingData? data = SelectedData as SettingData;
                if (data != null)
                {
                    data.Select();
                }
            }
            return result;
        }

        /// <summary>
        /// Selects by position; an out-of-range index, e.g. 5 with 5 entries, changes nothing, and
        /// the result then reflects the earlier selection. Each in-range call writes a type tag and
        /// the new index to the console.
        /// </summary>
        public bool Select(int inIndex)
        {
            bool result = false;
            if (inIndex >= 0 && DataList.Count > inIndex)
            {
                isNewCreated = isNewCreated && inIndex == selectedIndex;
                selectedIndex = inIndex;
                if (SelectedData != null)
                {
                    if (SelectedData is SettingData)
                    {
                        Console.Write("[SettingData] ");
                    }
                    if (SelectedData is ActsBox)
                    {
                        Console.Write("[ActsBox] ");
                    }
                    if (SelectedData is NwstBox)
                    {
                        Console.Write("[NwstBox] ");
                    }
                    Console.WriteLine("SelectIndexChanged(index) : " + selectedIndex);
                }
            }

            if (SelectedData != null)
            {
                result = true;
                SettingData? data = SelectedData as SettingData;
                if (data != null)
                {
                    data.Select();
                }
            }
            return result;
        }

        /// <summary>
        /// Selects the stored entry that IsSameEntry matches with inObject. If none exists, it adds
        /// inObject at index 0 and selects it through Select(0). Null returns false, because Add
        /// rejects it.
        /// </summary>
        public bool Select(T inObject)
        {
            bool result = false;
            if (inObject != null && IsDataExist(inObject))
            {
                // The entry found may be another object with the same Id or content.
                int index = dataList.IndexOf(dataList.FirstOrDefault(data => IsSameEntry(data, inObject)));
                isNewCreated = isNewCreated && index == selectedIndex;
                selectedIndex = index;

                result = true;
                if (SelectedData != null)
                {
                    if (SelectedData is SettingData)
                    {
                        Console.Write("[SettingData] ");
                    }
                    if (SelectedData is ActsBox)
                    {
                        Console.Write("[ActsBox] ");
                    }
                    if (SelectedData is NwstBox)
                    {
                        Console.Write("[NwstBox] ");
                    }
                    Console.WriteLine("SelectIndexChanged(object) : " + selectedIndex);
                }

                // Here Select() goes to inObject, not to SelectedData, and only when its exact
                // type is SettingData.
                if (inObject.GetType() == typeof(SettingData))
                {
                    SettingData? data = inObject as SettingData;
                    if (data != null)
                    {
                        data.Select();
                    }
                }
            }
            else
            {
                // Add inserts at 0, so Select(0) picks the entry just added, logs it and calls
                // Select() on it if it is a SettingData.
                result = Add(inObject);
                if (result)
                {
                    result = Select(0);
                }
            }
            return result;
        }

        /// <summary>
        /// Marks the entry as new once it is added and selected, so a later Cancel removes it again;
        /// an entry already in the list is only selected.
        /// </summary>
        public bool SelectNewData(T inObject)
        {
            // Existence must be checked before Select, because Select adds a missing entry, after
            // which IsDataExist would report it. The assignment below also overwrites the flag
            // that Select(0) set inside.
            bool isNew = !IsDataExist(inObject);
            bool result = Select(inObject);
            isNewCreated = isNew && result;
            return result;
        }

        /// <summary>
        /// True if the two entries count as the same in IsDataExist: an equal Id or matching content.
        /// </summary>
        static bool IsSameEntry(T inData, T inObject)
        {
            // Both values must match the same case type; mixed types fall through to false. It
            // compares only the two given entries and does not read DataManager's stores.
            return (inData, inObject) switch
            {
                (SettingData data, SettingData param) => data.Id == param.Id || DataBox.IsMatchBox(param.NifData.Data, data.NifData.Data),
                (ActsBox data, ActsBox param) => data.Id == param.Id || ActsBox.IsMatchBox(param, data),
                (NwstBox data, NwstBox param) => data.Id == param.Id || NwstBox.IsMatchBox(param, data),
                _ => false,
            };
        }

        /// <summary>
        /// Dispatches on the exact runtime type to the typed overloads below; null, other types and
        /// subclasses give false.
        /// </summary>
        public bool IsDataExist(T inObject)
        {
            if (inObject == null)
            {
                return false;
            }
            if (inObject.GetType() == typeof(SettingData))
            {
                SettingData? param = inObject as SettingData;
                if (param != null)
                {
                    return IsDataExist(param);
                }
            }
            else if (inObject.GetType() == typeof(ActsBox))
            {
                ActsBox? param = inObject as ActsBox;
                if (param != null)
                {
                    return IsDataExist(param);
                }
            }
            else if (inObject.GetType() == typeof(NwstBox))
            {
                NwstBox? param = inObject as NwstBox;
                if (param != null)
                {
                    return IsDataExist(param);
                }
            }
            return false;
        }

        /// <summary>
        /// Reports a match if any entry in DataManager.Instance.SettingDataStore has the same Id,
        /// compared as strings, or NIF data that DataBox.IsMatchBox matches; for each entry the Id
        /// is checked first. The entries are copied to an array first, so the loop runs over a
        /// snapshot. The array is sized from this store's count, and that count equals the source's
        /// count when this store is the singleton's own SettingDataStore.
        /// </summary>
        bool IsDataExist(SettingData inObject)
        {
            if (inObject == null)
            {
                return false;
            }

            SettingData[] entries = new SettingData[dataList.Count];
            DataManager.Instance.SettingDataStore.dataList.CopyTo(entries, 0);
            foreach (SettingData data in entries)
            {
                if (data != null)
                {
                    if (data.Id.ToString().Equals(inObject.Id.ToString()))
                    {
                        return true;
                    }
                }
                if (DataBox.IsMatchBox(inObject.NifData.Data, data.NifData.Data))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same check for ActsBox entries, read from DataManager.Instance.ActsBoxDataStore, with
        /// content compared by ActsBox.IsMatchBox(inObject, entry).
        /// </summary>
        bool IsDataExist(ActsBox inObject)
        {
            if (inObject == null)
            {
                return false;
            }

            ActsBox[] entries = new ActsBox[dataList.Count];
            DataManager.Instance.ActsBoxDataStore.dataList.CopyTo(entries, 0);
            foreach (ActsBox data in entries)
            {
                if (data != null)
                {
                    if (data.Id.ToString().Equals(inObject.Id.ToString()))
                    {
                        return true;
                    }
                }
                if (ActsBox.IsMatchBox(inObject, data))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same check for NwstBox entries, read from DataManager.Instance.NwstBoxDataStore, with
        /// content compared by NwstBox.IsMatchBox(inObject, entry).
        /// </summary>
        bool IsDataExist(NwstBox inObject)
        {
            if (inObject == null)
            {
                return false;
            }

            NwstBox[] entries = new NwstBox[dataList.Count];
            DataManager.Instance.NwstBoxDataStore.dataList.CopyTo(entries, 0);
            foreach (NwstBox data in entries)
            {
                if (data != null)
                {
                    if (data.Id.ToString().Equals(inObject.Id.ToString()))
                    {
                        return true;
                    }
                }
                if (NwstBox.IsMatchBox(inObject, data))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Process-wide holder of the three stores and the edit slots. Instance can be replaced, and
    /// the IsDataExist checks in IDataStore read whichever instance is current.
    /// </summary>
    [Serializable]
    public class DataManager
    {
        private static DataManager instance = new DataManager();

        public static DataManager Instance { get { return instance; } set { instance = value; } }

        private DataManager() { }

        IDataStore<SettingData> settingDataStore = new IDataStore<SettingData>();
        public IDataStore<SettingData> SettingDataStore
        {
            get
            {
                return settingDataStore;
            }
        }

        private NsetBox? savedNsetBoxData;

        /// <summary>
        /// The setter stores a new NsetBox built from the assigned value, and null clears the slot;
        /// the getter hands out that stored object.
        /// </summary>
        public NsetBox? SavedNset
        {
            set
            {
                if (value != null)
                {
                    savedNsetBoxData = new NsetBox(value);
                }
                else
                {
                    savedNsetBoxData = null;
                }
            }
            get
            {
                return savedNsetBoxData;
            }
        }

        private NsetBox? editingNset;
        /// <summary>
        /// Works like SavedNset but in its own slot; each assignment builds a new NsetBox, so the
        /// edited and saved values are separate objects.
        /// </summary>
        public NsetBox? EditingNset
        {
            set
            {
                if (value != null)
                {
                    editingNset = new NsetBox(value);
                }
                else
                {
                    editingNset = null;
                }
            }
            get
            {
                return editingNset;
            }
        }

        IDataStore<NwstBox> nwstBoxDataStore = new IDataStore<NwstBox>();
        public IDataStore<NwstBox> NwstBoxDataStore
        {
            get
            {
                return nwstBoxDataStore;
            }
        }

        private NwstBox? editingNwst;
        /// <summary>
        /// The setter builds a new NwstBox from value; until the first assignment the getter
        /// returns null.
        /// </summary>
        public NwstBox EditingNwst
        {
            set
            {
                editingNwst = new NwstBox(value);
            }
            get
            {
                return editingNwst;
            }
        }

        IDataStore<ActsBox> actsBoxDataStore = new IDataStore<ActsBox>();
        public IDataStore<ActsBox> ActsBoxDataStore
        {
            get
            {
                return actsBoxDataStore;
            }
        }

        /// <summary>
        /// Starts as ENST_ERROR_OK until another ENSTError is assigned.
        /// </summary>
        private ENSTError error = new ENSTError(ENSTError.ERROR_CODE.ENST_ERROR_OK);
        public ENSTError initializeDataError
        {
            get
            {
                return error;
            }
            set
            {
                error = value;
            }
        }
    }

    /// <summary>
    /// Mutable holder for one ERROR_CODE; the parameterless constructor leaves it at ENST_ERROR_OK.
    /// </summary>
    public class ENSTError
    {
        /// <summary>
        /// Each member has a fixed integer from 0 to 12, so casting between int and this enum keeps
        /// a stable mapping.
        /// </summary>
        public enum ERROR_CODE : int
        {
            ENST_ERROR_OK = 0,
            ENST_ERROR_COMMON_PARAMETER_CHECK_NG = 1,
            ENST_ERROR_PASSWORD_TWOBYTE = 2,
            ENST_ERROR_APP_REQUIRE_UPDATE = 3,
            ENST_ERROR_APP_REQUIRE_CHANGE_MOVIEMODE = 4,
            ENST_ERROR_WIRELESS_SETTING_NOT_SET = 5,
            ENST_ERROR_FILE_CANCEL = 6,
            ENST_ERROR_FILE_PERMISSION_ERROR = 7,
            ENST_ERROR_FILE_EXCEPTION = 8,
            ENST_ERROR_FILE_INVALID_DATA = 9,
            ENST_ERROR_FILE_ALREADY_EXIST_SAME_DATA = 10,
            ENST_ERROR_FILE_INVALID_EXTENTION = 11,
            ENST_ERROR_OS_NOT_SUPPORT_FUNC = 12,
        }
        private ERROR_CODE error = ERROR_CODE.ENST_ERROR_OK;

        public ENSTError()
        {

        }

        public ENSTError(ERROR_CODE code)
        {
            error = code;
        }
        public ERROR_CODE ErrorCode { get { return error; } set { error = value; } }
    }
}
