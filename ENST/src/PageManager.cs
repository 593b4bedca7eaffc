namespace ENST
{
    /// <summary>
    /// Which page is shown, which one it opens and which one opened it, and how the transfer
    /// setting and network profile editors were opened and left.
    /// </summary>
    public class PageManager
    {
        public enum PAGE_TYPE
        {
            PAGE_NONE = 0,
            PAGE_TOP,
            PAGE_WIZARD,
            PAGE_NETWORK,
            PAGE_ACTS,
            PAGE_NWST,
            PAGE_TCPIP,
            PAGE_WIRELESS,
            PAGE_SELECT_ACTS,
            PAGE_SELECT_NWST,
            PAGE_CAMWFT,
            PAGE_CAMMAC,
        }

        public static PageManager Instance { get; } = new PageManager();

        private PageManager()
        {
        }

        public PAGE_TYPE CurrentPage { get; set; }

        public PAGE_TYPE NextPage { get; set; }

        public PAGE_TYPE ParentPage { get; set; }

        public bool IsActsSettingNew { get; set; }

        public bool IsActsSettingCancel { get; set; }

        public bool IsNwstSettingNew { get; set; }

        public bool IsNwstSettingCancel { get; set; }
    }
}
