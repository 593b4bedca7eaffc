using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ENST.NetworkSetting
{
    /// <summary>
    /// The transfer settings offered for the network set being edited (the set's own ones that the
    /// transfer-setting list does not hold, then that list) and the chosen primary and secondary.
    /// Nothing reaches the set before Save.
    /// </summary>
    class NetworkSettingActsSettingViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string inName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(inName));
        }

        private IDataStore<ActsBox> actsBoxDataStore = DataManager.Instance.ActsBoxDataStore;
        private List<ActsBox> ownItems;

        public NetworkSettingActsSettingViewModel()
        {
            List<ActsBox> acts = DataManager.Instance.EditingNset.ActsBox;
            ownItems = acts.Where(box => Find(actsBoxDataStore.DataList, box) == null).ToList();
            LoadItems(acts.FirstOrDefault(), acts.Skip(1).FirstOrDefault());
        }

        public ObservableCollection<ActsBox> PrimaryItems { get; private set; }

        public string PrimaryItemsCountLabel
        {
            get { return "(" + PrimaryItems.Count + ")"; }
        }

        private ActsBox primarySelectedItem;
        public ActsBox PrimarySelectedItem
        {
            get { return primarySelectedItem; }
            set
            {
                // A new secondary list makes its picker pick again by index, so the secondary is
                // kept aside and set back afterwards; it is dropped when it became the primary.
                ActsBox secondary = secondarySelectedItem == value ? null : secondarySelectedItem;
                primarySelectedItem = value;
                NotifyPropertyChanged(nameof(PrimarySelectedItem));
                NotifyPropertyChanged(nameof(SecondaryItems));
                SecondarySelectedItem = secondary;
            }
        }

        /// <summary>
        /// Every offered transfer setting but the primary.
        /// </summary>
        public List<ActsBox> SecondaryItems
        {
            get { return PrimaryItems.Where(box => box != primarySelectedItem).ToList(); }
        }

        private ActsBox secondarySelectedItem;
        public ActsBox SecondarySelectedItem
        {
            get { return secondarySelectedItem; }
            set
            {
                secondarySelectedItem = value;
                NotifyPropertyChanged(nameof(SecondarySelectedItem));
            }
        }

        /// <summary>
        /// Rebuilds the lists and selects again the given entries (an edited entry is found by its
        /// Id); with no primary left, the first entry becomes the primary.
        /// </summary>
        private void LoadItems(ActsBox inPrimary, ActsBox inSecondary)
        {
            List<ActsBox> items = ownItems.Where(box => Find(actsBoxDataStore.DataList, box) == null).ToList();
            items.AddRange(actsBoxDataStore.DataList);
            PrimaryItems = new ObservableCollection<ActsBox>(items);
            NotifyPropertyChanged(nameof(PrimaryItems));
            NotifyPropertyChanged(nameof(PrimaryItemsCountLabel));
            secondarySelectedItem = Find(items, inSecondary);
            PrimarySelectedItem = Find(items, inPrimary) ?? items.FirstOrDefault();
        }

        private static ActsBox Find(IEnumerable<ActsBox> inItems, ActsBox inBox)
        {
            if (inBox == null)
            {
                return null;
            }
            return inItems.FirstOrDefault(box => box.Id == inBox.Id) ?? inItems.FirstOrDefault(box => ActsBox.IsMatchBox(box, inBox));
        }

        public void ReloadItemList()
        {
            LoadItems(primarySelectedItem, secondarySelectedItem);
        }

        public bool IsDataEmptyCheck()
        {
            return PrimaryItems.Count == 0;
        }

        public bool IsShowValidateSecondaryButton()
        {
            return primarySelectedItem != null;
        }

        public void ReleaseSecondary()
        {
            SecondarySelectedItem = null;
        }

        /// <summary>
        /// Selects the primary in the transfer-setting list for the editor or a delete.
        /// </summary>
        public bool RememberPrimaryIndex()
        {
            return SelectForEdit(primarySelectedItem);
        }

        public bool RememberSecondaryIndex()
        {
            return SelectForEdit(secondarySelectedItem);
        }

        /// <summary>
        /// A set's own entry that the list lacks is added as a new entry, so cancelling the editor
        /// removes it again; one left from an earlier call (a delete not confirmed) is dropped first.
        /// </summary>
        private bool SelectForEdit(ActsBox inBox)
        {
            actsBoxDataStore.Cancel();
            return inBox != null && actsBoxDataStore.SelectNewData(inBox);
        }

        /// <summary>
        /// A new entry, named after the time of day as the wizard names it, selected for the editor;
        /// cancelling the editor removes it again.
        /// </summary>
        public void EditNewActsData()
        {
            ActsBox box = new ActsBox();
            box.Anme = "Act_" + DateTime.Now.ToString("HH:mm:ss");
            actsBoxDataStore.SelectNewData(box);
        }

        public void DeletePrimaryItem(ActsBox inItem)
        {
            Delete(inItem);
            LoadItems(null, secondarySelectedItem);
        }

        public void DeleteSecondaryItem(ActsBox inItem)
        {
            Delete(inItem);
            LoadItems(primarySelectedItem, null);
        }

        private void Delete(ActsBox inItem)
        {
            // A set's own entry that RememberPrimaryIndex added for this delete is taken out again.
            actsBoxDataStore.Cancel();
            if (actsBoxDataStore.IsDataExist(inItem) && actsBoxDataStore.Select(inItem))
            {
                actsBoxDataStore.Remove();
            }
            ownItems.Remove(inItem);
        }

        /// <summary>
        /// The set being edited gets the primary, then the secondary.
        /// </summary>
        public void Save()
        {
            List<ActsBox> acts = DataManager.Instance.EditingNset.ActsBox;
            acts.Clear();
            foreach (ActsBox box in new[] { primarySelectedItem, secondarySelectedItem })
            {
                if (box != null)
                {
                    acts.Add(new ActsBox(box));
                }
            }
        }
    }
}
