namespace ENST
{
    /// <summary>
    /// Marks what an IDataStore can hold: SettingData and the boxes.
    /// </summary>
    public interface IStoreData
    {
    }
}
