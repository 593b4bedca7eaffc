using System.Globalization;

namespace ENST
{
    /// <summary>
    /// Contract for reading the current thread culture and switching the default culture so
    /// resources load in that language.
    /// </summary>
    public interface ILocalize
    {
        //
        // Zusammenfassung:
        //     現在のスレッドに設定されているカルチャを示す System.Globalization.CultureInfo
        //     オブジェクトを返します。
        //
        // 戻り値:
        //     System.Globalization.CultureInfo オブジェクト。
        CultureInfo GetCurrentCultureInfo();
        //
        // Zusammenfassung:
        //     指定された System.Globalization.CultureInfo に応じて、リソースのローカリゼーションが実行されるように、現在のスレッドの既定のカルチャを設定します。
        //
        // パラメーター:
        //   cl:
        //     ローカリゼーションするスレッドの System.Globalization.CultureInfo。
        void SetLocale(CultureInfo cl);
    }
}
