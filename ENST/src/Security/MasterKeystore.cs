/*
 * Lists three binary file kinds and declares an asynchronous port that gets, sets or deletes a
 * master key held as a byte array.
 */
using System.Threading.Tasks;

namespace ENST.Security
{
    /// <summary>ファイル種別</summary>
    internal enum BinFileKind
    {
        SettingData,
        NwstData,
        ActsData,
    }

    /// <summary>マスターキーを永続化ストアから削除・取得・保存するポート</summary>
    internal interface IMasterKeyStore
    {
        Task<byte[]> GetAsync();
        Task SetAsync(byte[] masterKey);
        Task DeleteAsync();
    }
}
