using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST
{
    /// <summary>
    /// A network set: its name, its network profiles (Nwst) and its transfer settings (Acts).
    /// </summary>
    public class NsetBox : AbsBox
    {
        protected override string boxType => "NSET";

        public NsetBox()
        {
            SetNewData(ContainerID.kEdsDataID_Nset_snme, "");
            SetNewData(ContainerID.kEdsDataID_Nset_smtd, (uint)NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_INVALID);
            SetNewData(ContainerID.kEdsDataID_Nset_nwnm, 0u);
            SetNewData(ContainerID.kEdsDataID_Nset_acnm, 0u);
            SetNewData(ContainerID.kEdsDataID_Nset_dbga, 0u);
            SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst, new List<NwstBox>());
            SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts, new List<ActsBox>());
        }

        /// <summary>
        /// A deep copy; a null source gives an empty set.
        /// </summary>
        public NsetBox(NsetBox inSource) : this()
        {
            if (inSource == null)
            {
                return;
            }
            CopyFrom(inSource);
            SnmeSubName = inSource.SnmeSubName;
        }

        public string Snme
        {
            get => GetStringData(ContainerID.kEdsDataID_Nset_snme) ?? "";
            set => SetNewData(ContainerID.kEdsDataID_Nset_snme, value ?? "");
        }

        /// <summary>
        /// Suffix that tells apart settings shown with the same name; not stored in the file.
        /// </summary>
        public string SnmeSubName { get; set; } = "";

        public NETWORK_AVAILABLE_TRANS_METHOD_N Smtd
        {
            get => (NETWORK_AVAILABLE_TRANS_METHOD_N)GetUInt32Data(ContainerID.kEdsDataID_Nset_smtd);
            set => SetNewData(ContainerID.kEdsDataID_Nset_smtd, (uint)value);
        }

        public uint Nwnm
        {
            get => GetUInt32Data(ContainerID.kEdsDataID_Nset_nwnm);
            set => SetNewData(ContainerID.kEdsDataID_Nset_nwnm, value);
        }

        public uint Acnm
        {
            get => GetUInt32Data(ContainerID.kEdsDataID_Nset_acnm);
            set => SetNewData(ContainerID.kEdsDataID_Nset_acnm, value);
        }

        public List<NwstBox> NwstBox
        {
            get => (List<NwstBox>)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst, typeof(List<NwstBox>));
        }

        public List<ActsBox> ActsBox
        {
            get => (List<ActsBox>)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts, typeof(List<ActsBox>));
        }

        public int GetNwstNum() => NwstBox.Count;

        public int GetAcnmNum() => ActsBox.Count;

        /// <summary>
        /// Makes the given transfer setting the set's only one (null leaves none).
        /// </summary>
        public void SetActs(ActsBox inActs)
        {
            ActsBox.Clear();
            if (inActs != null)
            {
                ActsBox.Add(new ActsBox(inActs));
            }
            Acnm = (uint)GetAcnmNum();
        }

        /// <summary>
        /// Makes the given network profile the set's only one (null leaves none); the set's
        /// transfer method follows the profile.
        /// </summary>
        public void SetNwst(NwstBox inNwst)
        {
            NwstBox.Clear();
            if (inNwst != null)
            {
                NwstBox.Add(new NwstBox(inNwst));
                Smtd = inNwst.Nmtd;
            }
            Nwnm = (uint)GetNwstNum();
        }

        internal List<(string, string)> Items(bool inRaw = false)
        {
            var items = new List<(string, string)> { (Resources.NetworkSetting_Label_NSET_name, Snme) };
            foreach (ActsBox acts in ActsBox)
            {
                items.AddRange(acts.Items(inRaw));
            }
            foreach (NwstBox nwst in NwstBox)
            {
                items.AddRange(nwst.Items(inRaw));
            }
            return items;
        }

        public override string Description { get => ToString(Items()); }

        public string DescriptionTag { get => BoxText.Tags(Items()); }

        public string DescriptionData { get => BoxText.Values(Items()); }

        public static bool IsMatchBox(NsetBox inBox1, NsetBox inBox2)
        {
            return inBox1 != null && inBox2 != null && inBox1.ToString(inBox1.Items(true)) == inBox2.ToString(inBox2.Items(true));
        }
    }

    /// <summary>
    /// Splits label/value lines into the two columns the screens show side by side.
    /// </summary>
    internal static class BoxText
    {
        public static string Tags(List<(string, string)> inItems)
        {
            return CommonDescriptionUtil.ConvertDataString(inItems.Select(item => item.Item1).ToList());
        }

        public static string Values(List<(string, string)> inItems)
        {
            return CommonDescriptionUtil.ConvertDataString(inItems.Select(item => item.Item2 ?? "").ToList());
        }

        public static string Section(string inName)
        {
            return CommonDescriptionUtil.ConvertSectionString(inName, true);
        }
    }
}
