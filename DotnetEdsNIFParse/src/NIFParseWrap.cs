/*
 * Exposes a native container-parsing library to C# through P/Invoke declarations, with managed
 * overloads that move data between byte arrays or integers and unmanaged buffers from
 * Marshal.AllocHGlobal. Each helper allocates a buffer, calls the native entry point, copies
 * results back where it returns data, frees the buffer, and returns the native ErrorCode
 * unchanged. Native references are opaque IntPtr handles from the create and get calls, passed
 * back into the later calls that take an inRef. Containers and data fields are addressed by
 * ContainerID, and the EdsDataType sent with each read or write tells the native side how to treat
 * the buffer. The nested enums carry numeric codes shared with native code, so their values, not
 * their names, must stay fixed.
 */
using System;
using System.Runtime.InteropServices;

namespace DotnetEdsNIFParse
{
    public class NIFParseWrap
    {
        /// <summary>
        /// Every DllImport below resolves against this one path, a binary inside a framework
        /// bundle, so moving or renaming the library means changing only this constant.
        /// </summary>
        private const string IMPORT_LIB = "EdsNIFParse.framework/EdsNIFParse";


        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpRetain")]
        public extern static ErrorCode EdsCfpRetain(IntPtr inRef);
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpRelease")]
        public extern static ErrorCode EdsCfpRelease(IntPtr inRef);

        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpInitialize")]
        public extern static ErrorCode EdsCfpInitialize();
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpTerminate")]
        public extern static ErrorCode EdsCfpTerminate();

        /// <summary>
        /// The file is opened according to the disposition and access enums declared further down;
        /// outRef is only meaningful when EDS_ERR_OK comes back, so check the code before passing
        /// it on.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpCreateRef")]
        public extern static ErrorCode EdsCfpCreateRef(String inFileName, EdsFileCreateDisposition inCreateDisposition, EdsAccess inDesiredAccess, out IntPtr outRef);
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpCreateEmptyRef")]
        public extern static ErrorCode EdsCfpCreateEmptyRef(int version, out IntPtr outRef);
        /// <summary>
        /// Raw form taking an unmanaged pointer and an explicit byte count; the overload below
        /// builds both from a managed array.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpCreateRefFromUserBuffer")]
        public extern static ErrorCode EdsCfpCreateRefFromUserBuffer(IntPtr inUserBuffer, UInt32 inBufferSize, out IntPtr outParse);
        /// <summary>
        /// Copies inBytes into a fresh unmanaged block of the same length and hands that block to
        /// the native parser. A null array throws before any allocation. An empty array allocates
        /// zero bytes and passes a size of 0.
        /// </summary>
        public static ErrorCode EdsCfpCreateRefFromUserBuffer(Byte[] inBytes, out IntPtr outParse)
        {
            int size = inBytes.Length;
            IntPtr buf = Marshal.AllocHGlobal(size);
            Marshal.Copy(inBytes, 0, buf, size);
            ErrorCode ret = EdsCfpCreateRefFromUserBuffer(buf, (UInt32)size, out outParse);
            // The unmanaged copy is released as soon as the native call returns, so the ref in
            // outParse may not depend on that block staying alive after this method ends.
            Marshal.FreeHGlobal(buf);
            return ret;
        }

        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpReflectProperty")]
        public extern static ErrorCode EdsCfpReflectProperty(IntPtr inRef);

        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpSerialize")]
        public extern static ErrorCode EdsCfpSerialize(IntPtr inRef, IntPtr outBuffer, Int32 inSize);
        /// <summary>
        /// Reports how many bytes EdsCfpSerialize will need for the same ref; Serialize calls it
        /// first to size its buffer.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetSerializeSize")]
        public extern static ErrorCode EdsCfpGetSerializeSize(IntPtr inRef, out Int32 outSize);
        /// <summary>
        /// Two-step serialization: ask the native side for the size, allocate exactly that many
        /// bytes, let it fill them, then copy them into a managed array. For example, a reported
        /// size of 128 yields a 128-byte outBytes.
        /// </summary>
        public static ErrorCode Serialize(IntPtr inRef, out Byte[] outBytes)
        {
            // Set up front so every failure path, from either native call, leaves outBytes null
            // rather than unassigned.
            outBytes = null;

            ErrorCode err;
            err = EdsCfpGetSerializeSize(inRef, out int size);
            if(err == ErrorCode.EDS_ERR_OK)
            {
                // Only reached when the size query succeeded; the same size value is passed to
                // EdsCfpSerialize as the buffer capacity and reused for the managed copy.
                IntPtr buf = Marshal.AllocHGlobal(size);
                err = EdsCfpSerialize(inRef, buf, size);
                if(err == ErrorCode.EDS_ERR_OK)
                {
                    outBytes = new Byte[size];
                    Marshal.Copy(buf, outBytes, 0, size);
                }
                // Freed on both outcomes of EdsCfpSerialize, after any copy has finished reading
                // from it.
                Marshal.FreeHGlobal(buf);
            }
            return err;
        }

        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpCreateContainer")]
        public extern static ErrorCode EdsCfpCreateContainer(IntPtr inRef, ContainerID inId, out IntPtr outRef);
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpCreateContainerWithSubID")]
        public extern static ErrorCode EdsCfpCreateContainerWithSubID(IntPtr inRef, ContainerID inId, out IntPtr outRef, ContainerID subID);
        
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetContainer")]
        public extern static ErrorCode EdsCfpGetContainer(IntPtr inRef, ContainerID inId, out IntPtr outRef);
        /// <summary>
        /// Gives the number of descriptors for a ref, the natural value to pass as inNums to
        /// GetContainerDesc.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetContainerDescCount")]
        public extern static ErrorCode EdsCfpGetContainerDescCount(IntPtr inRef, out int outNum);
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetContainerDesc")]
        public extern static ErrorCode EdsCfpGetContainerDesc(IntPtr inRef, UInt32 inSize, IntPtr outBuffer);
        /// <summary>
        /// Reads inNums EdsContainerDesc records that the native side writes back to back into one
        /// unmanaged buffer, then converts each one into a managed struct. inNums is trusted as
        /// given; it is not checked against EdsCfpGetContainerDescCount here.
        /// </summary>
        public static ErrorCode GetContainerDesc(IntPtr inRef, int inNums, out EdsContainerDesc[] outDescs)
        {
            // This starting value is overwritten by the native call two statements later, so it is
            // never what the method returns.
            ErrorCode err = ErrorCode.EDS_ERR_CODE_;
            int descSize = Marshal.SizeOf(typeof(EdsContainerDesc));
            // Byte count sent to the native side. With the 12-byte struct layout (three 4-byte
            // fields), 3 descriptors give 36 bytes.
            int size = descSize * inNums;
            // Allocated before the native call, so on error outDescs is still an array of inNums
            // default-valued structs, not null. A negative inNums throws here.
            outDescs = new EdsContainerDesc[inNums];
            IntPtr buf = Marshal.AllocHGlobal(size);
            err = EdsCfpGetContainerDesc(inRef, (UInt32)size, buf);
            if (err == ErrorCode.EDS_ERR_OK)
            {
                for (int i = 0; i < inNums; i++)
                {
                    // Each record starts descSize bytes after the previous one: with 12-byte
                    // records, index 2 begins at offset 24.
                    IntPtr bufPtr = buf + descSize * i;
                    outDescs[i] = (EdsContainerDesc)Marshal.PtrToStructure(bufPtr, typeof(EdsContainerDesc));
                }
            }
            // Released after the loop because PtrToStructure reads straight from this block.
            Marshal.FreeHGlobal(buf);
            return err;
        }

        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetContainerAtIndex")]
        public extern static ErrorCode EdsCfpGetContainerAtIndex(IntPtr inRef, ContainerID inId, Int32 inIndex, out IntPtr outRef);
        
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpSetContainer")]
        public extern static ErrorCode EdsCfpSetContainer(IntPtr inRef, ContainerID inId, IntPtr inSetRef);
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpSetContainerAtIndex")]
        public extern static ErrorCode EdsCfpSetContainerAtIndex(IntPtr inRef, ContainerID inId, Int32 inIndex, IntPtr inSetRef);
        
        /// <summary>
        /// Raw read: the caller names the expected EdsDataType and the capacity of outData. The
        /// overloads below fix both for bytes, 32-bit and 64-bit values.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetContainerData")]
        public extern static ErrorCode EdsCfpGetContainerData(IntPtr inRef, ContainerID inId, EdsDataType inType, UInt32 inSize, IntPtr outData);
        /// <summary>
        /// The caller chooses the size by allocating inBytes. Its length is passed as the buffer
        /// size and, when the read succeeds, the whole length is copied back.
        /// </summary>
        public static ErrorCode EdsCfpGetContainerData(IntPtr inRef, ContainerID inId, ref Byte[] inBytes)
        {
            // A null array throws here; a zero-length array asks the native side for zero bytes of
            // BytesContainer data.
            int size = inBytes.Length;
            IntPtr buf = Marshal.AllocHGlobal(size);
            ErrorCode ret = EdsCfpGetContainerData(inRef, inId, EdsDataType.BytesContainer, (UInt32)size, buf);
            // On any error the caller's array is left as it was; its earlier contents are not
            // cleared.
            if (ret == ErrorCode.EDS_ERR_OK)
            {
                Marshal.Copy(buf, inBytes, 0, size);
            }
            Marshal.FreeHGlobal(buf);
            return ret;
        }
        /// <summary>
        /// Reads a UInt32Container value into a 4-byte buffer.
        /// </summary>
        public static ErrorCode EdsCfpGetContainerData(IntPtr inRef, ContainerID inId, out UInt32 outInt32Data)
        {
            int size = 4;
            IntPtr buf = Marshal.AllocHGlobal(size);
            ErrorCode ret = EdsCfpGetContainerData(inRef, inId, EdsDataType.UInt32Container, (UInt32)size, buf);
            // The value is read whatever code came back, so outInt32Data is only meaningful when
            // the result is EDS_ERR_OK. The cast reinterprets bits: a stored -1 becomes
            // 0xFFFFFFFF.
            outInt32Data = (UInt32)Marshal.ReadInt32(buf);
            Marshal.FreeHGlobal(buf);
            return ret;
        }
        /// <summary>
        /// Same pattern as the 32-bit reader with an 8-byte buffer and the UInt64Container type.
        /// </summary>
        public static ErrorCode EdsCfpGetContainerData(IntPtr inRef, ContainerID inId, out UInt64 outInt64Data)
        {
            int size = 8;
            IntPtr buf = Marshal.AllocHGlobal(size);
            ErrorCode ret = EdsCfpGetContainerData(inRef, inId, EdsDataType.UInt64Container, (UInt32)size, buf);
            // Like the 32-bit case, this is assigned regardless of the result, and the cast keeps
            // the bit pattern, so a stored -1 reads as 0xFFFFFFFFFFFFFFFF.
            outInt64Data = (UInt64)Marshal.ReadInt64(buf);
            Marshal.FreeHGlobal(buf);
            return ret;
        }

        /// <summary>
        /// Reports the stored type of a field, which tells a caller whether the bytes, 32-bit or
        /// 64-bit reader matches it.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetContainerDataType")]
        public extern static ErrorCode EdsCfpGetContainerDataType(IntPtr inRef, ContainerID inId, out EdsDataType outType);
        /// <summary>
        /// The size reported here can set the length of the array given to the byte-array reader,
        /// because that reader uses the array length as its buffer size.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetContainerDataSize")]
        public extern static ErrorCode EdsCfpGetContainerDataSize(IntPtr inRef, ContainerID inId, out UInt32 outSize);

        /// <summary>
        /// Raw write: the caller supplies type, byte count and a pointer to the data; the overloads
        /// below build those from managed values.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpSetContainerData")]
        public extern static ErrorCode EdsCfpSetContainerData(IntPtr inRef, ContainerID inId, EdsDataType inType, UInt32 inSize, IntPtr inData);
        /// <summary>
        /// Booleans are not written as the Bool data type; they go through the UInt32 overload, so
        /// true is stored as 1 and false as 0 in a UInt32Container.
        /// </summary>
        public static ErrorCode EdsCfpSetContainerData(IntPtr inRef, ContainerID inId, Boolean inBool)
        {
            return EdsCfpSetContainerData(inRef, inId, inBool ? (UInt32)1 : (UInt32)0);
        }
        public static ErrorCode EdsCfpSetContainerData(IntPtr inRef, ContainerID inId, UInt32 inData)
        {
            int size = 4;
            IntPtr buf = Marshal.AllocHGlobal(size);
            // unchecked keeps the bit pattern for values above int.MaxValue: 0xFFFFFFFF is written
            // as -1, the same four 0xFF bytes.
            Marshal.WriteInt32(buf, unchecked((int)inData));
            ErrorCode ret = EdsCfpSetContainerData(inRef, inId, EdsDataType.UInt32Container, (UInt32)size, buf);
            Marshal.FreeHGlobal(buf);
            return ret;
        }
        public static ErrorCode EdsCfpSetContainerData(IntPtr inRef, ContainerID inId, UInt64 inData)
        {
            int size = 8;
            IntPtr buf = Marshal.AllocHGlobal(size);
            // unchecked cast for the same reason as the 32-bit writer: values above long.MaxValue
            // keep their exact 64-bit pattern.
            Marshal.WriteInt64(buf, unchecked((Int64)inData));
            ErrorCode ret = EdsCfpSetContainerData(inRef, inId, EdsDataType.UInt64Container, (UInt32)size, buf);
            Marshal.FreeHGlobal(buf);
            return ret;
        }

        /// <summary>
        /// Takes two caller-owned output buffers and no lengths, so each buffer must be at least as
        /// large as what the native side writes into it.
        /// </summary>
        [DllImport(IMPORT_LIB, EntryPoint = "EdsCfpGetAESKey")]
        public extern static ErrorCode EdsCfpGetAESKey(IntPtr outKey, IntPtr outIv);
        /// <summary>
        /// Both the key and the IV are fixed at 16 bytes. The loop bound lenKey relies on lenIv being
        /// the same length.
        /// </summary>
        public static ErrorCode GetAESKey(out Byte[] key, out Byte[] iv)
        {
            const int lenKey = 16;
            const int lenIv = 16;
            ErrorCode err = ErrorCode.EDS_ERR_OK;
            key = new Byte[lenKey];
            iv = new Byte[lenIv];

            IntPtr keyPtr = Marshal.AllocHGlobal(lenKey);
            IntPtr ivPtr = Marshal.AllocHGlobal(lenIv);

            // Both buffers are 16 bytes, matching lenKey and lenIv; nothing else tells the native
            // side their size.
            err = EdsCfpGetAESKey(keyPtr, ivPtr);

            // On an error the key and the IV stay all zeros.
            if (err == ErrorCode.EDS_ERR_OK)
            {
                for(int i = 0; i < lenKey; i++)
                {
                    key[i] = Marshal.ReadByte(keyPtr, i);
                    iv[i] = Marshal.ReadByte(ivPtr, i);
                }
            }

            // Both unmanaged buffers are freed on success and on error, after the byte-by-byte
            // copy has finished.
            Marshal.FreeHGlobal(keyPtr);
            Marshal.FreeHGlobal(ivPtr);

            return err;
        }

        /// <summary>
        /// Result codes shared with the native library. Zero is success; the remaining values group
        /// into a block of general codes, a few small ones, and a set of single-bit domain values.
        /// </summary>
        public enum ErrorCode
        {
            EDS_ERR_OK = 0,
            EDS_ERR_TYPE_MISMATCH = 0x0000FF01,
            /// <summary>
            /// Members without a value count up from the previous one, so this is 0xFF02,
            /// EDS_ERR_EMPTY is 0xFF03, and EDS_ERR_NOT_INITIALIZED ends the run at 0xFF0D.
            /// Inserting a member here would shift every later code in the run.
            /// </summary>
            EDS_ERR_SIZE,
            EDS_ERR_EMPTY,
            EDS_ERR_TYPE_MISMATCH_1,
            EDS_ERR_TYPE_MISMATCH_2,
            EDS_ERR_TYPE_MISMATCH_3,
            EDS_ERR_TYPE_MISMATCH_4,
            EDS_ERR_TYPE_MISMATCH_5,
            EDS_ERR_TYPE_MISMATCH_6,
            EDS_ERR_ALREADY_INITIALIZED,
            EDS_ERR_OBJECT_NOT_FOUND,
            EDS_ERR_NOT_EXIST_OBJECT,
            EDS_ERR_NOT_INITIALIZED,
            /// <summary>
            /// Explicit small values outside the 0xFF01 run; their position in the list has no
            /// effect on their numbers.
            /// </summary>
            EDS_ERR_NOT_SUPPORTED = 0x00000007,
            EDS_ERR_INVALID_PARAMETER = 0x00000060,

            /// <summary>
            /// The largest general code, 0xFFFF; GetContainerDesc uses it as its starting value
            /// before the native call replaces it.
            /// </summary>
            EDS_ERR_CODE_ = 0x0000FFFF,

            /// <summary>
            /// Each domain value is a single bit above 0xFFFF (0x10000, 0x20000, 0x40000 and so on
            /// up to 0x10000000), so none of them equals any general code.
            /// </summary>
            EDS_ERR_DOMAIN_ = 0x00010000,
            EDS_ERR_DOMAIN_ReadUInt32 = 0x00020000,
            EDS_ERR_DOMAIN_ReadUInt64 = 0x00040000,
            EDS_ERR_DOMAIN_ReadBytes = 0x00080000,
            EDS_ERR_DOMAIN_Deserialize = 0x00100000,
            EDS_ERR_DOMAIN_CEdsContainer_HEAD = 0x00200000,
            EDS_ERR_DOMAIN_CEdsContainer_DATA = 0x00400000,
            EDS_ERR_DOMAIN_CEdsContainer_NWST = 0x00800000,
            EDS_ERR_DOMAIN_CEdsContainer_WSET = 0x01000000,
            EDS_ERR_DOMAIN_CEdsContainer_NSET = 0x02000000,
            EDS_ERR_DOMAIN_CEdsContainer_ACTS = 0x04000000,
            EDS_ERR_DOMAIN_CEdsContainer = 0x08000000,
            EDS_ERR_DOMAIN_CEdsParse = 0x10000000,
        }

        /// <summary>
        /// Type tags sent with every container read and write. The underlying type is uint,
        /// matching the native parameter.
        /// </summary>
        public enum EdsDataType : uint
        {
            Unknown = 0,
            Bool = 1,
            /// <summary>
            /// Implicit, so String is 2, one more than Bool.
            /// </summary>
            String,
            Int8 = 3,
            /// <summary>
            /// Members are listed out of numeric order, and 5 has no name. Those with explicit
            /// values keep them if moved; implicit ones always follow the line above them.
            /// </summary>
            UInt8 = 6,
            Int16 = 4,
            UInt16 = 7,
            Int32 = 8,
            /// <summary>
            /// Implicit run after Int32 = 8: UInt32 is 9, Int64 is 10 and UInt64 is 11. Double then
            /// follows Float as 13.
            /// </summary>
            UInt32,
            Int64,
            UInt64,
            Float = 12,
            Double,
            ByteBlock = 14,

            Rational = 20,
            Point,
            Rect,
            Time,

            /// <summary>
            /// Array tags run from 30 (Bool_Array) to 37 (Rational_Array) by implicit counting, so
            /// their order here sets their values.
            /// </summary>
            Bool_Array = 30,
            Int8_Array,
            Int16_Array,
            Int32_Array,
            UInt8_Array,
            UInt16_Array,
            UInt32_Array,
            Rational_Array,

            /// <summary>
            /// Counting up from 101 gives BytesContainer 107, UInt32Container 108 and
            /// UInt64Container 109, the three tags the typed helpers above send.
            /// </summary>
            FocusInfo = 101,
            PictureStyleDesc,
            MainContainer,
            MainContainer_Array,
            BoolContainer,
            StringContainer,
            BytesContainer,
            UInt32Container,
            UInt64Container,
        }

        // EdsAccess
        public enum EdsAccess : uint
        {
            /// <summary>
            /// Access mode for EdsCfpCreateRef.
            /// </summary>
            Read = 0x00000000,
            Write = 0x00000001,
            ReadWrite = 0x00000002,
            /// <summary>
            /// 0xffffffff is only valid because the underlying type is uint.
            /// </summary>
            Error = 0xffffffff,
        }


        /// <summary>
        /// A mutable public static, not a const, so any code can change it at run time for every
        /// user of this class.
        /// </summary>
        public static uint ContainerVersionTest = 9999;

        /// <summary>
        /// Container IDs and data IDs share one implicit numbering from 0 in declaration order.
        /// Adding, removing or reordering any member shifts every later value and breaks agreement
        /// with the native side.
        /// </summary>
        public enum ContainerID
        {
            /// <summary>
            /// Counting from here, the container IDs run to
            /// kEdsContainerID_Root_Data_Nset_Acts_Isst_Isif at 25.
            /// </summary>
            kEdsContainerID_Uknown = 0,
            kEdsContainerID_Root_Head,
            kEdsContainerID_Root_Data,
            kEdsContainerID_Root_Data_Nset,
            kEdsContainerID_Root_Data_Nset_Nwst,
            kEdsContainerID_Root_Data_Nset_Nwst_Wset,
            kEdsContainerID_Root_Data_Nset_Nwst_Wset_Wnab,
            kEdsContainerID_Root_Data_Nset_Nwst_Ipv4,
            kEdsContainerID_Root_Data_Nset_Nwst_Ipv6,
            kEdsContainerID_Root_Data_Nset_Acts,
            kEdsContainerID_Root_Data_Nset_Acts_Mode,
            kEdsContainerID_Root_Data_Nset_Acts_Ftst,
            kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs,
            kEdsContainerID_Root_Data_Nset_Acts_Ftst_Fsfs,
            kEdsContainerID_Root_Data_Nset_Acts_Ftst_Sffs,
            kEdsContainerID_Root_Data_Nset_Acts_Pcst,
            kEdsContainerID_Root_Data_Nset_Acts_Pcst_Pchi,
            kEdsContainerID_Root_Data_Nset_Acts_Spst,
            kEdsContainerID_Root_Data_Nset_Acts_Spst_Smhi,
            kEdsContainerID_Root_Data_Nset_Acts_Spst_Simg,
            kEdsContainerID_Root_Data_Nset_Acts_Prst,
            kEdsContainerID_Root_Data_Nset_Acts_Prst_Prhi,
            kEdsContainerID_Root_Data_Nset_Acts_Past,
            kEdsContainerID_Root_Data_Nset_Acts_Past_Pahi,
            kEdsContainerID_Root_Data_Nset_Acts_Isst,
            kEdsContainerID_Root_Data_Nset_Acts_Isst_Isif,

            /// <summary>
            /// First data ID, 26, directly after the last container ID.
            /// </summary>
            kEdsDataID_Head_fver,
            kEdsDataID_Head_ofcn,
            kEdsDataID_Head_ofcy,
            kEdsDataID_Head_mdid,
            kEdsDataID_Head_chsm,

            // kEdsContainerID_Root_Data_Nset
            kEdsDataID_Nset_snme,
            kEdsDataID_Nset_smtd,
            kEdsDataID_Nset_nwnm,
            kEdsDataID_Nset_acnm,
            kEdsDataID_Nset_dbga,
            // kEdsContainerID_Root_Data_Nset_Nwst
            kEdsDataID_Nwst_nmme,
            kEdsDataID_Nwst_nmtd,
            kEdsDataID_Nwst_v6us,
            // kEdsContainerID_Root_Data_Nset_Nwst_Wset
            kEdsDataID_Wset_ctyp,
            kEdsDataID_Wset_ssid,
            kEdsDataID_Wset_nwch,
            kEdsDataID_Wset_wnau,
            // kEdsContainerID_Root_Data_Nset_Nwst_Wset_Wnab
            kEdsDataID_Wnab_crtp,
            kEdsDataID_Wnab_ewki,
            kEdsDataID_Wnab_ekct,
            kEdsDataID_Wnab_ekey,
            // kEdsContainerID_Root_Data_Nset_Nwst_Ipv4
            kEdsDataID_Ipv4_ipat,
            kEdsDataID_Ipv4_ipad,
            kEdsDataID_Ipv4_sbnm,
            kEdsDataID_Ipv4_gwad,
            kEdsDataID_Ipv4_pdns,
            kEdsDataID_Ipv4_sdns,
            kEdsDataID_Ipv4_dnss,
            // kEdsContainerID_Root_Data_Nset_Nwst_Ipv6
            kEdsDataID_Ipv6_ivss,
            kEdsDataID_Ipv6_ivd6,
            kEdsDataID_Ipv6_ivms,
            kEdsDataID_Ipv6_v6ad,
            kEdsDataID_Ipv6_v6pf,
            kEdsDataID_Ipv6_v6gw,
            kEdsDataID_Ipv6_v6pd,
            kEdsDataID_Ipv6_v6sd,
            kEdsDataID_Ipv6_6dss,
            kEdsDataID_Ipv6_dbga,
            kEdsDataID_Ipv6_dbgb,
            kEdsDataID_Ipv6_dbgc,
            // kEdsContainerID_Root_Data_Nset_Acts
            kEdsDataID_Acts_anme,
            kEdsDataID_Acts_mode,
            // kEdsContainerID_Root_Data_Nset_Acts_Ftst
            kEdsDataID_Ftst_ftpm,
            // kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs
            kEdsDataID_Ftfs_ftad,
            kEdsDataID_Ftfs_ftsn,
            kEdsDataID_Ftfs_ftun,
            kEdsDataID_Ftfs_ftup,
            kEdsDataID_Ftfs_ftfp,
            kEdsDataID_Ftfs_fpop,
            kEdsDataID_Ftfs_fttm,
            kEdsDataID_Ftfs_ftop,
            kEdsDataID_Ftfs_ftsp,
            kEdsDataID_Ftfs_fpss,
            kEdsDataID_Ftfs_fpsa,
            kEdsDataID_Ftfs_fpsn,
            kEdsDataID_Ftfs_fpsp,
            // kEdsContainerID_Root_Data_Nset_Acts_Ftst_Fsfs
            kEdsDataID_Fsfs_fsts,
            kEdsDataID_Fsfs_fsdc,
            // kEdsContainerID_Root_Data_Nset_Acts_Ftst_Sffs
            kEdsDataID_Sffs_sfvr,
            kEdsDataID_Sffs_sfun,
            kEdsDataID_Sffs_sfpw,

            // kEdsContainerID_Root_Data_Nset_Acts_Pcst_Pchi
            kEdsDataID_Pchi_uuid,
            kEdsDataID_Pchi_fdnm,
            kEdsDataID_Pchi_dmad,
            // kEdsContainerID_Root_Data_Nset_Acts_Spst_Smhi
            kEdsDataID_Smhi_suid,
            kEdsDataID_Smhi_sfnm,
            kEdsDataID_Smhi_sdma,
            // kEdsContainerID_Root_Data_Nset_Acts_Spst_Simg
            kEdsDataID_Simg_swim,
            kEdsDataID_Simg_days,
            kEdsDataID_Simg_rtng,
            kEdsDataID_Simg_hsim,
            kEdsDataID_Simg_heim,

            // kEdsContainerID_Root_Data_Nset_Acts_Prst_Prhi
            kEdsDataID_Prhi_puid,
            kEdsDataID_Prhi_pfnm,
            kEdsDataID_Prhi_pdma,
            // kEdsContainerID_Root_Data_Nset_Acts_Past_Pahi
            kEdsDataID_Pahi_auid,
            kEdsDataID_Pahi_afnm,
            kEdsDataID_Pahi_adma,
            // kEdsContainerID_Root_Data_Nset_Acts_Isst_Isif
            kEdsDataID_Isif_fmat,
            kEdsDataID_Isif_btrt,
            kEdsDataID_Isif_rslt,
            kEdsDataID_Isif_achn,
            kEdsDataID_Isif_ispr,
            kEdsDataID_Isif_dipa,
            kEdsDataID_Isif_dpno,
            kEdsDataID_Isif_fecp,
            kEdsDataID_Isif_fitv,
        }

        /// <summary>
        /// Creation mode for EdsCfpCreateRef; all values are explicit, from 0 to 4.
        /// </summary>
        public enum EdsFileCreateDisposition : uint
        {
            CreateNew = 0x00000000,
            CreateAlways = 0x00000001,
            OpenExisting = 0x00000002,
            OpenAlways = 0x00000003,
            TruncateExsisting = 0x00000004,
        }

        // coremodel/network_info.h

        // NETWORK_COMMUNICATION_MODE_BROWSERREMOTE NEW
        public enum NETWORK_COMMUNICATION_MODE_N : uint
        {
            /// <summary>
            /// Values are not contiguous (0x1, 0x2, 0x7, then 0x11 upward), so code must compare
            /// against members instead of doing arithmetic on them.
            /// </summary>
            NETWORK_COMMUNICATION_MODE_PTP_PC = 0x1,
            NETWORK_COMMUNICATION_MODE_FTP = 0x2,
            NETWORK_COMMUNICATION_MODE_PTP_MOBILE = 0x7,
            NETWORK_COMMUNICATION_MODE_BROWSERREMOTE = 0x11,
            // Used by the app only; the native header has no such value.
            NETWORK_COMMUNICATION_MODE_USB_STORAGE = 0x12,
            NETWORK_COMMUNICATION_MODE_CAMERA_AP = 0x13,
            NETWORK_COMMUNICATION_MODE_SERVER_DOWNLOAD = 0x14,
            NETWORK_COMMUNICATION_MODE_INFRASTRUCTURE = 0x15
        }

        // NETWORK_IP_ADDRESSING_AUTO_IP NEW
        public enum NETWORK_IP_ADDRESSING_N
        {
            /// <summary>
            /// Explicit values 0 to 7 with 0 as the invalid marker, a pattern most of the following
            /// enums share.
            /// </summary>
            NETWORK_IP_ADDRESSING_INVALID = 0,
            NETWORK_IP_ADDRESSING_DHCP_CLIENT = 1,
            NETWORK_IP_ADDRESSING_DHCP_SERVER_AUTO = 2,
            NETWORK_IP_ADDRESSING_DHCP_SERVER_MANUAL = 3,
            NETWORK_IP_ADDRESSING_AUTO_IP = 4,
            NETWORK_IP_ADDRESSING_MANUAL = 5,
            // Used by the app only; the native header has no such value.
            NETWORK_IP_ADDRESSING_AUTO_IP_UNMATCH_TCPIP_V6 = 6,
            NETWORK_IP_ADDRESSING_IPV6_MANUAL = 7,
        }

        // NETWORK_DNS_SETTING NEW
        public enum NETWORK_DNS_SETTING_N
        {
            /// <summary>
            /// 0 marks an invalid setting; the usable choices start at 1.
            /// </summary>
            NETWORK_DNS_SETTING_INVALID = 0,
            NETWORK_DNS_SETTING_NO_USE = 1,
            NETWORK_DNS_SETTING_MANUAL = 2,
            NETWORK_DNS_SETTING_AUTO = 3
        }

        // NETWORK_PROXY_SERVER
        public enum NETWORK_PROXY_SERVER_N
        {
            /// <summary>
            /// Same shape as the DNS enum: 0 invalid, then no-use and use.
            /// </summary>
            NETWORK_PROXY_SERVER_INVALID = 0,
            NETWORK_PROXY_SERVER_NO_USE = 1,
            NETWORK_PROXY_SERVER_USE = 2
        }

        // NETWORK_AUTHENTICATION NEW
        public enum NETWORK_AUTHENTICATION_N : uint
        {
            /// <summary>
            /// Values jump from 10 to 17, and the last two sit at 0x10000001 and 0x10000002, far
            /// from the rest.
            /// </summary>
            NETWORK_AUTHENTICATION_INVALID = 0,
            NETWORK_AUTHENTICATION_OPEN = 1,
            NETWORK_AUTHENTICATION_SHARED = 2,
            NETWORK_AUTHENTICATION_WPA_PSK = 3,
            NETWORK_AUTHENTICATION_WPA = 4,
            NETWORK_AUTHENTICATION_WPA_NONE = 5,
            NETWORK_AUTHENTICATION_WPA2_PSK = 6,
            NETWORK_AUTHENTICATION_WPA_WPA2_PSK = 7,
            NETWORK_AUTHENTICATION_WPA_EAP = 8,
            NETWORK_AUTHENTICATION_WPA2_EAP = 9,
            NETWORK_AUTHENTICATION_WPA_WPA2_EAP = 10,
            NETWORK_AUTHENTICATION_WPA3_EAP_192BIT = 17,
            // Used by the app only; the native header has no such value.
            NETWORK_AUTHENTICATION_WAPI = 18,
            NETWORK_AUTHENTICATION_GUEST = 19,
            NETWORK_AUTHENTICATION_OPEN_NONE = 0x10000001,
            NETWORK_AUTHENTICATION_ENHANCEDOPEN = 0x10000002
        }

        // NETWORK_ENCRYPTION NEW
        public enum NETWORK_ENCRYPTION_N : uint
        {
            /// <summary>
            /// Explicit values 0 to 5; a value outside them still casts to this enum without error,
            /// since C# does not check enum ranges.
            /// </summary>
            NETWORK_ENCRYPTION_INVALID = 0,
            NETWORK_ENCRYPTION_NONE = 1,
            NETWORK_ENCRYPTION_WEP = 2,
            NETWORK_ENCRYPTION_TKIP = 3,
            NETWORK_ENCRYPTION_AES = 4,
            NETWORK_ENCRYPTION_TKIP_AES_MIXED = 5
        }

        // NETWORK_KEY_CHAR_TYPE NEW
        public enum NETWORK_KEY_CHAR_TYPE_N : uint
        {
            /// <summary>
            /// Each member name states a key length or range; the numeric value is only an index
            /// from 0 to 6.
            /// </summary>
            NETWORK_KEY_CHAR_TYPE_INVALID = 0,
            NETWORK_KEY_CHAR_TYPE_HEX_10 = 1,
            NETWORK_KEY_CHAR_TYPE_HEX_26 = 2,
            NETWORK_KEY_CHAR_TYPE_ASCII_5 = 3,
            NETWORK_KEY_CHAR_TYPE_ASCII_13 = 4,
            NETWORK_KEY_CHAR_TYPE_HEX_64 = 5,
            NETWORK_KEY_CHAR_TYPE_ASCII_8_TO_63 = 6
        }

        // NETWORK_WIRELESS_CONNECTION NEW
        public enum NETWORK_WIRELESS_CONNECTION_N : uint
        {
            /// <summary>
            /// Explicit values 0 to 4, with 0 as invalid.
            /// </summary>
            NETWORK_WIRELESS_CONNECTION_INVALID = 0,
            NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE = 1,
            NETWORK_WIRELESS_CONNECTION_MICRO_AP_AUTO = 2,
            NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL = 3,
            // Used by the app only; the native header has no such value.
            NETWORK_WIRELESS_CONNECTION_SHARE = 4,
        }

        // NETWORK_FTPS_MODE NEW
        public enum NETWORK_FTPS_MODE_N
        {
            /// <summary>
            /// Explicit values 0 to 5 with no gaps.
            /// </summary>
            NETWORK_FTPS_MODE_INVALID = 0,
            NETWORK_FTPS_MODE_FTP = 1,
            NETWORK_FTPS_MODE_FTPS = 2,
            NETWORK_FTPS_MODE_SFTP = 3,
            // Used by the app only; the native header has no such value.
            NETWORK_FTPS_MODE_IMPLICIT = 4,
            NETWORK_FTPS_MODE_ACTIVE = 5
        }

        // NETWORK_FTPS_TRUST NEW
        public enum NETWORK_FTPS_TRUST_N
        {
            /// <summary>
            /// Three-state value: 0 invalid, 1 false, 2 true, so it does not map directly to a
            /// bool.
            /// </summary>
            NETWORK_FTPS_TRUST_INVALID = 0,
            NETWORK_FTPS_TRUST_FALSE = 1,
            NETWORK_FTPS_TRUST_TRUE = 2
        }

        // NETWORK_FTPS_DATA NEW
        public enum NETWORK_FTPS_DATA_N
        {
            /// <summary>
            /// 0 invalid, then plain and cipher.
            /// </summary>
            NETWORK_FTPS_DATA_INVALID = 0,
            NETWORK_FTPS_DATA_PLAIN = 1,
            NETWORK_FTPS_DATA_CIPHER = 2
        }

        // NETWORK_FTP_MODE NEW
        public enum NETWORK_FTP_MODE_N
        {
            /// <summary>
            /// Same 0/1/2 layout as the FTPS data enum.
            /// </summary>
            NETWORK_FTP_MODE_INVALID = 0,
            NETWORK_FTP_MODE_ACTIVE = 1,
            NETWORK_FTP_MODE_PASSIVE = 2
        }

        // NETWORK_FTP_PATH_OPTION NEW
        public enum NETWORK_FTP_PATH_OPTION_N
        {
            /// <summary>
            /// OFF is 1 and ON is 2, so 0 here means invalid, not off.
            /// </summary>
            NETWORK_FTP_PATH_OPTION_INVALID = 0,
            NETWORK_FTP_PATH_OPTION_OFF = 1,
            NETWORK_FTP_PATH_OPTION_ON = 2
        }

        // NETWORK_FTP_OPTION NEW
        public enum NETWORK_FTP_OPTION_N
        {
            /// <summary>
            /// Same 0/1/2 layout as the path option enum.
            /// </summary>
            NETWORK_FTP_OPTION_INVALID = 0,
            NETWORK_FTP_OPTION_OFF = 1,
            NETWORK_FTP_OPTION_ON = 2
        }

        // NETWORK_SFTP_MODE NEW
        public enum NETWORK_SFTP_MODE_N
        {
            /// <summary>
            /// 0 invalid, then explicit and implicit.
            /// </summary>
            NETWORK_SFTP_MODE_INVALID = 0,
            NETWORK_SFTP_MODE_EXPLICIT = 1,
            NETWORK_SFTP_MODE_IMPLICIT = 2
        }

        // NETWORK_SFTP_SSH_VERSION NEW
        public enum NETWORK_SFTP_SSH_VERSION_N
        {
            /// <summary>
            /// The value equals the version number for 1 and 2.
            /// </summary>
            NETWORK_SFTP_SSH_VERSION_INVALID = 0,
            NETWORK_SFTP_SSH_VERSION_1 = 1,
            NETWORK_SFTP_SSH_VERSION_2 = 2
        }

        //                      NETWORK_AVAILABLE_TRANS_METHOD NEW
        public enum NETWORK_AVAILABLE_TRANS_METHOD_N
        {
            /// <summary>
            /// Each member is a distinct single bit, so values can be combined, but the enum has no
            /// Flags attribute: ETHER | BUILT_IN_WIRELESS is 3, which ToString prints as "3".
            /// </summary>
            NETWORK_AVAILABLE_TRANS_METHOD_INVALID = 0,
            NETWORK_AVAILABLE_TRANS_METHOD_ETHER = 1,
            NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS = 2,
            NETWORK_AVAILABLE_TRANS_METHOD_WFT_WIRELESS = 4,
            NETWORK_AVAILABLE_TRANS_METHOD_EXTERNAL_IF = 8,
            // Used by the app only; the native header has no such value.
            NETWORK_AVAILABLE_TRANS_METHOD_ETHER_WIRELESS_BONDING = 0x10,
            NETWORK_AVAILABLE_TRANS_METHOD_WIRELESS_AP = 0x20,
            NETWORK_AVAILABLE_TRANS_METHOD_FTPS_ACT = 0x40
        }

        // NETWORK_SHOWIMAGE NEW
        public enum NETWORK_SHOWIMAGE_N
        {
            /// <summary>
            /// Values 0 to 3, starting with ALL at 0 instead of an invalid marker.
            /// </summary>
            NETWORK_SHOWIMAGE_ALL = 0,
            NETWORK_SHOWIMAGE_DAY = 1,
            NETWORK_SHOWIMAGE_RATING = 2,
            NETWORK_SHOWIMAGE_NUMBER = 3
        }

        // NETWORK_SHOWIMAGE_RATING NEW
        public enum NETWORK_SHOWIMAGE_RATING_N
        {
            /// <summary>
            /// LV1 to LV5 equal their level numbers, OFF is 0 and ALL is 6.
            /// </summary>
            NETWORK_SHOWIMAGE_RATING_OFF = 0,
            NETWORK_SHOWIMAGE_RATING_LV1 = 1,
            NETWORK_SHOWIMAGE_RATING_LV2 = 2,
            NETWORK_SHOWIMAGE_RATING_LV3 = 3,
            NETWORK_SHOWIMAGE_RATING_LV4 = 4,
            NETWORK_SHOWIMAGE_RATING_LV5 = 5,
            NETWORK_SHOWIMAGE_RATING_ALL = 6
        }

        // end of coremodel/network_info.h


        // transsrc/CRC.h

        public struct EdsContainerDesc
        {
            /// <summary>
            /// Fields are laid out in declaration order, as Marshal.SizeOf and PtrToStructure read
            /// them in GetContainerDesc; with two 4-byte enums and a UInt32 each record is 12
            /// bytes. Reordering or resizing a field changes how every record in the native buffer
            /// is read.
            /// </summary>
            public ContainerID id;
            public UInt32 size;
            public EdsDataType type;
        }

        // end of transsrc/CRC.h
    }
}
