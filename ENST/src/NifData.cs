/*
 * Holds one setting file as a tree of boxes: the root keeps a header box and a data box, and the
 * data box keeps the network set that the editing screens work on. Deserialize parses into a
 * separate root and copies the header and data across only when parsing succeeds and a network set
 * is present. Name and the description getters read through Data and Nset and give empty strings
 * when either is missing, and SerializedData turns the tree back into bytes.
 */
using DotnetEdsNIFParse;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST
{
    /// <summary>
    /// One whole setting file: the root of the parser's tree, holding the header and the data box.
    /// </summary>
    public class NifData : AbsBox
    {
        protected override string boxType => "ROOT";

        public NifData()
        {
            // A new root starts with a default header and a data box that already holds an empty
            // network set.
            SetNewData(ContainerID.kEdsContainerID_Root_Head, new HeadBox());
            SetNewData(ContainerID.kEdsContainerID_Root_Data, new DataBox());
        }

        public DataBox Data { get => (DataBox)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data, typeof(DataBox)); }

        /// <summary>
        /// Parses a serialized setting; on failure the data held so far stays as it was.
        /// </summary>
        public ErrorCode Deserialize(byte[] inData)
        {
            // Null and empty input both return EDS_ERR_EMPTY without reaching the parser.
            if (inData == null || inData.Length == 0)
            {
                return ErrorCode.EDS_ERR_EMPTY;
            }
            ErrorCode err = EdsCfpCreateRefFromUserBuffer(inData, out IntPtr parseRef);
            if (err == ErrorCode.EDS_ERR_OK)
            {
                // Parsing goes into a fresh root, so a parse that fails part way never touches
                // this root's header or data.
                NifData parsed = new NifData();
                err = parsed.Deserialize(parseRef);
                // The parser reference is released after every successful create, before the
                // result is checked.
                EdsCfpRelease(parseRef);
                // Bytes that parse but yield no data box or no network set count as a failure with
                // EDS_ERR_NOT_EXIST_OBJECT.
                if (err == ErrorCode.EDS_ERR_OK && parsed.Data?.Nset == null)
                {
                    err = ErrorCode.EDS_ERR_NOT_EXIST_OBJECT;
                }
                if (err == ErrorCode.EDS_ERR_OK)
                {
                    // A parsed file without a header gets a default one, so the root always keeps
                    // a header.
                    SetNewData(ContainerID.kEdsContainerID_Root_Head, parsed.GetDeserializedData(ContainerID.kEdsContainerID_Root_Head, typeof(HeadBox)) ?? new HeadBox());
                    SetNewData(ContainerID.kEdsContainerID_Root_Data, parsed.Data);
                }
            }
            return err;
        }

        public byte[] SerializedData
        {
            get
            {
                Serialize(out byte[] bytes);
                return bytes;
            }
        }

        public string Name
        {
            get => Data?.Nset?.Snme ?? "";
            // With no network set the new name is dropped without an error.
            set { if (Data?.Nset != null) Data.Nset.Snme = value; }
        }

        public string Name_forDisp
        {
            get
            {
                string name = Name;
                // An unnamed set shows as the no-name text in parentheses, and the sub name is
                // appended in both cases.
                if (name.Equals(""))
                {
                    name = "(" + Resources.COMMON_Picker_Setting_NoName + ")";
                }
                return name + (Data?.Nset?.SnmeSubName ?? "");
            }
        }

        public override string Description { get => Data?.Nset?.Description ?? ""; }

        public string DescriptionTag { get => Data?.Nset?.DescriptionTag ?? ""; }

        public string DescriptionData { get => Data?.Nset?.DescriptionData ?? ""; }

        /// <summary>
        /// Makes this setting's network set the one the editing screens start from.
        /// </summary>
        public void PrepareDataBox()
        {
            // With no data box or no network set, SavedNset becomes null.
            DataManager.Instance.SavedNset = Data?.Nset;
        }
    }

    /// <summary>
    /// The file header.
    /// </summary>
    public class HeadBox : AbsBox
    {
        protected override string boxType => "HEAD";

        public HeadBox()
        {
            // A new header carries fver 2 and zero in its other four fields.
            SetNewData(ContainerID.kEdsDataID_Head_fver, 2u);
            SetNewData(ContainerID.kEdsDataID_Head_ofcn, 0u);
            SetNewData(ContainerID.kEdsDataID_Head_ofcy, 0u);
            SetNewData(ContainerID.kEdsDataID_Head_mdid, 0u);
            SetNewData(ContainerID.kEdsDataID_Head_chsm, 0u);
        }
    }

    /// <summary>
    /// The data part of a setting: its network set.
    /// </summary>
    public class DataBox : AbsBox
    {
        protected override string boxType => "DATA";

        public DataBox()
        {
            SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset, new NsetBox());
        }

        public NsetBox Nset
        {
            get => (NsetBox)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset, typeof(NsetBox));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset, value);
        }

        public static bool IsMatchBox(DataBox inBox1, DataBox inBox2)
        {
            // False when either side is null, including when both are; otherwise the two network
            // sets decide.
            return inBox1 != null && inBox2 != null && NsetBox.IsMatchBox(inBox1.Nset, inBox2.Nset);
        }
    }
}
