/*
 * Exercises the native configuration-tree API through NIFParseWrap and NIFParseUtil. The first
 * test builds a tree of Head, Data, Nset and array entries with create, set and attach calls, then
 * serializes it and parses the bytes back. It walks both trees into a path-to-string dictionary,
 * and the two dictionaries must match. The second test makes calls that must fail (wrong ids,
 * types, sizes and indexes, short buffers, malformed input) and checks each error code. Attach and
 * AttachAt release the caller's reference once the parent holds the child, so the tests release
 * only refs they still own.
 */
using System.Runtime.InteropServices;
using DotnetEdsNIFParse;
using Xunit;
using static DotnetEdsNIFParse.NIFParseWrap;
using static DotnetEdsNIFParse.NIFParseWrap.ContainerID;

namespace ENST.Tests;

/// <summary>
/// The parser layer (NIFParseWrap + NIFParseUtil over the native stand-in), driven the way
/// AbsBox drives it: build a tree, serialize it, parse the bytes and walk the descriptors back.
/// </summary>
public class ParserLayerTests
{
    private const ErrorCode OK = ErrorCode.EDS_ERR_OK;

    // The array counts the walker reads before each array, as AbsBox.Deserialize does.
    private static readonly Dictionary<ContainerID, ContainerID> CountOf = new()
    {
        [kEdsContainerID_Root_Data_Nset_Nwst] = kEdsDataID_Nset_nwnm,
        [kEdsContainerID_Root_Data_Nset_Acts] = kEdsDataID_Nset_acnm,
    };

    [Fact]
    public void TreeComesBackFromItsBytes()
    {
        // BuildTree hands back root with the caller's reference, which is released at the end of
        // the test.
        IntPtr root = BuildTree();
        // Walking the built tree gives the expected values, so the round trip is checked in full
        // rather than only for the values listed below.
        Dictionary<string, string> built = Walk(root, "");

        // The parsed tree is a second, independent tree with its own ref, and it needs its own
        // release.
        Assert.Equal(OK, NIFParseWrap.Serialize(root, out byte[] bytes));
        Assert.Equal(OK, EdsCfpCreateRefFromUserBuffer(bytes, out IntPtr parsed));
        Dictionary<string, string> read = Walk(parsed, "");

        // Comparing the two ToList results compares key/value pairs in the order the walks added
        // them, so a change in descriptor order would also fail.
        Assert.Equal(built.ToList(), read.ToList());
        Assert.Equal("2", read["Head/fver"]);
        Assert.Equal("設定 1", read["Data/Nset/snme"]);
        // acnm is the Acts count set in BuildTree, which Walk also uses through CountOf to know
        // how many items to read.
        Assert.Equal("2", read["Data/Nset/acnm"]);
        Assert.Equal("wireless", read["Data/Nset/Nwst[1]/nmme"]);
        Assert.Equal("True", read["Data/Nset/Nwst[1]/v6us"]);
        Assert.Equal("False", read["Data/Nset/Nwst[0]/v6us"]);
        Assert.Equal("wireless-ssid", read["Data/Nset/Nwst[1]/Wset/ssid"]);
        Assert.Equal("secret", read["Data/Nset/Nwst[1]/Wset/Wnab/ekey"]);
        // Walk renders byte fields with Convert.ToHexString, so the bytes 127, 0, 0, 1 become
        // "7F000001".
        Assert.Equal("7F000001", read["Data/Nset/Nwst[0]/Ipv4/ipad"]);
        // The wireless entry was built with an empty byte array, and it comes back as an empty hex
        // string.
        Assert.Equal("", read["Data/Nset/Nwst[1]/Ipv4/ipad"]);
        Assert.Equal("::ffff:127.0.0.1", read["Data/Nset/Nwst[1]/Ipv6/v6ad"]);
        Assert.Equal("True", read["Data/Nset/Nwst[1]/Ipv6/ivss"]);
        Assert.Equal("2", read["Data/Nset/Acts[0]/mode"]);
        Assert.Equal("1", read["Data/Nset/Acts[0]/Mode/ftpm"]);
        Assert.Equal("127.0.0.1", read["Data/Nset/Acts[0]/Mode/Ftfs/ftsn"]);
        Assert.Equal("21", read["Data/Nset/Acts[0]/Mode/Ftfs/fpop"]);
        // A Mode sub-slot that holds no container reads back as a zero ref, which Walk records as
        // "empty".
        Assert.Equal("empty", read["Data/Nset/Acts[0]/Mode/Fsfs"]);
        // 0x1_0000_0002 is 2^32 + 2 = 4294967298, so the high 32 bits survive only if the 64-bit
        // path is used end to end.
        Assert.Equal("4294967298", read["Data/Nset/Acts[1]/Mode/Simg/days"]);
        Assert.Equal("empty", read["Data/Nset/Acts[1]/Mode/Smhi"]);

        // The parsed tree writes the same bytes again.
        Assert.Equal(OK, NIFParseWrap.Serialize(parsed, out byte[] again));
        // A second serialization of the parsed tree must equal the first byte for byte, so parsing
        // keeps everything the serializer writes.
        Assert.Equal(bytes, again);
        Assert.Equal(OK, EdsCfpRelease(parsed));
        Assert.Equal(OK, EdsCfpRelease(root));
    }

    [Fact]
    public void CallsTheCallersCheckGiveErrors()
    {
        // In this test the containers are created under their parents but never attached; each one
        // is released separately at the end.
        Assert.Equal(OK, EdsCfpCreateEmptyRef(0, out IntPtr root));
        IntPtr head = Make(root, kEdsContainerID_Root_Head);
        IntPtr data = Make(root, kEdsContainerID_Root_Data);
        IntPtr nset = Make(data, kEdsContainerID_Root_Data_Nset);
        // Nwst can be created under Nset only, so asking root for it gives OBJECT_NOT_FOUND.
        Assert.Equal(ErrorCode.EDS_ERR_OBJECT_NOT_FOUND, EdsCfpCreateContainer(root, kEdsContainerID_Root_Data_Nset_Nwst, out _));

        // Wrong id, wrong type, wrong size.
        Assert.Equal(ErrorCode.EDS_ERR_OBJECT_NOT_FOUND, NIFParseUtil.SetUInt32Data(head, kEdsDataID_Nset_smtd, 1));
        Assert.Equal(ErrorCode.EDS_ERR_OBJECT_NOT_FOUND, NIFParseUtil.GetStringData(nset, kEdsDataID_Head_fver, out _));
        // fver is a UInt32 field, so string and 64-bit setters are both refused with
        // TYPE_MISMATCH.
        Assert.Equal(ErrorCode.EDS_ERR_TYPE_MISMATCH, NIFParseUtil.SetStringData(head, kEdsDataID_Head_fver, "1"));
        Assert.Equal(ErrorCode.EDS_ERR_TYPE_MISMATCH, NIFParseUtil.SetUInt64Data(head, kEdsDataID_Head_fver, 1));
        // A Head container does not fit the Data slot, even though both are containers.
        Assert.Equal(ErrorCode.EDS_ERR_TYPE_MISMATCH, EdsCfpSetContainer(root, kEdsContainerID_Root_Data, head));
        IntPtr buf = Marshal.AllocHGlobal(8);
        // A size of 8 for this UInt32 field is refused, which shows the native side checks the
        // exact size and not just a lower bound.
        Assert.Equal(ErrorCode.EDS_ERR_SIZE, EdsCfpGetContainerData(head, kEdsDataID_Head_fver, EdsDataType.UInt32Container, 8, buf));
        Marshal.FreeHGlobal(buf);

        // Index out of range; an Acts whose Mode slot was never set gives OK and no ref.
        IntPtr acts = Make(nset, kEdsContainerID_Root_Data_Nset_Acts);
        // In this test index 1 is out of range while index 0 is accepted.
        Assert.Equal(ErrorCode.EDS_ERR_NOT_EXIST_OBJECT, EdsCfpSetContainerAtIndex(nset, kEdsContainerID_Root_Data_Nset_Acts, 1, acts));
        Assert.Equal(OK, EdsCfpSetContainerAtIndex(nset, kEdsContainerID_Root_Data_Nset_Acts, 0, acts));
        Assert.Equal(ErrorCode.EDS_ERR_NOT_EXIST_OBJECT, EdsCfpGetContainerAtIndex(nset, kEdsContainerID_Root_Data_Nset_Acts, 1, out _));
        // An unset Mode slot gives OK with a zero ref, not an error.
        Assert.Equal(OK, EdsCfpGetContainer(acts, kEdsContainerID_Root_Data_Nset_Acts_Mode, out IntPtr mode));
        Assert.Equal(IntPtr.Zero, mode);
        // Ftfs is not accepted as a sub-shape id for the Mode slot.
        Assert.NotEqual(OK, EdsCfpCreateContainerWithSubID(acts, kEdsContainerID_Root_Data_Nset_Acts_Mode, out _, kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs));

        // Buffers that are too small.
        Assert.Equal(ErrorCode.EDS_ERR_SIZE, NIFParseWrap.GetContainerDesc(root, 1, out _));
        Assert.Equal(OK, NIFParseWrap.Serialize(root, out byte[] bytes));
        IntPtr small = Marshal.AllocHGlobal(bytes.Length);
        // A buffer one byte shorter than the serialized length is refused, so the whole output
        // must fit.
        Assert.Equal(ErrorCode.EDS_ERR_SIZE, EdsCfpSerialize(root, small, bytes.Length - 1));
        Marshal.FreeHGlobal(small);

        // Bytes that are not a serialized tree: random, behind a right header, every truncation,
        // trailing junk, a bad slot id.
        var random = new Random(7);
        byte[] noise = new byte[200];
        random.NextBytes(noise);
        byte[] badId = (byte[])bytes.Clone();
        // A single changed byte in otherwise valid bytes must be refused.
        badId[12] = 2;
        var bad = new List<byte[]> { noise, bytes[..8].Concat(noise).ToArray(), bytes.Append((byte)0).ToArray(), badId };
        // Every proper prefix of the valid bytes is added, from the empty array up to one byte
        // short.
        for (int length = 0; length < bytes.Length; length++)
        {
            bad.Add(bytes[..length]);
        }
        foreach (byte[] b in bad)
        {
            Assert.NotEqual(OK, EdsCfpCreateRefFromUserBuffer(b, out IntPtr r));
            // A failed parse must also leave the out ref zero, so there is nothing to release.
            Assert.Equal(IntPtr.Zero, r);
        }
        // The error code for noise is masked to show that it carries the Deserialize domain bits.
        Assert.Equal(ErrorCode.EDS_ERR_DOMAIN_Deserialize, EdsCfpCreateRefFromUserBuffer(noise, out _) & ErrorCode.EDS_ERR_DOMAIN_Deserialize);

        // Each created ref is released, children before root.
        Assert.Equal(OK, EdsCfpRelease(acts));
        Assert.Equal(OK, EdsCfpRelease(nset));
        Assert.Equal(OK, EdsCfpRelease(data));
        Assert.Equal(OK, EdsCfpRelease(head));
        Assert.Equal(OK, EdsCfpRelease(root));
    }

    /// <summary>
    /// Builds root with Head (fver 2) and Data → Nset, which holds two Nwst entries and two Acts
    /// entries. Each child is filled before it is attached and released, and root is returned for
    /// the caller to release.
    /// </summary>
    private static IntPtr BuildTree()
    {
        Assert.Equal(OK, EdsCfpCreateEmptyRef(0, out IntPtr root));
        IntPtr head = Make(root, kEdsContainerID_Root_Head);
        Assert.Equal(OK, NIFParseUtil.SetUInt32Data(head, kEdsDataID_Head_fver, 2));
        Attach(root, kEdsContainerID_Root_Head, head);

        IntPtr data = Make(root, kEdsContainerID_Root_Data);
        IntPtr nset = Make(data, kEdsContainerID_Root_Data_Nset);
        Assert.Equal(OK, NIFParseUtil.SetStringData(nset, kEdsDataID_Nset_snme, "設定 1"));
        // nwnm and acnm must equal the number of entries attached at indexes 0 and 1, since Walk
        // reads exactly that many items.
        Assert.Equal(OK, NIFParseUtil.SetUInt32Data(nset, kEdsDataID_Nset_nwnm, 2));
        Assert.Equal(OK, NIFParseUtil.SetUInt32Data(nset, kEdsDataID_Nset_acnm, 2));
        AttachAt(nset, kEdsContainerID_Root_Data_Nset_Nwst, 0, Nwst(nset, "wired", false, new byte[] { 127, 0, 0, 1 }));
        AttachAt(nset, kEdsContainerID_Root_Data_Nset_Nwst, 1, Nwst(nset, "wireless", true, Array.Empty<byte>()));

        // An FTP site: the Mode slot holds Ftst, set by its sub-shape id as AbsBox does.
        IntPtr ftp = Make(nset, kEdsContainerID_Root_Data_Nset_Acts);
        Assert.Equal(OK, NIFParseUtil.SetStringData(ftp, kEdsDataID_Acts_anme, "ftp site"));
        Assert.Equal(OK, NIFParseUtil.SetUInt32Data(ftp, kEdsDataID_Acts_mode, (uint)NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP));
        // Passing a sub-id makes the Mode slot's content an Ftst container.
        IntPtr ftst = Make(ftp, kEdsContainerID_Root_Data_Nset_Acts_Mode, kEdsContainerID_Root_Data_Nset_Acts_Ftst);
        Assert.Equal(OK, NIFParseUtil.SetUInt32Data(ftst, kEdsDataID_Ftst_ftpm, 1));
        IntPtr ftfs = Make(ftst, kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs);
        Assert.Equal(OK, NIFParseUtil.SetByteData(ftfs, kEdsDataID_Ftfs_ftad, new byte[] { 127, 0, 0, 1 }));
        Assert.Equal(OK, NIFParseUtil.SetStringData(ftfs, kEdsDataID_Ftfs_ftsn, "127.0.0.1"));
        Assert.Equal(OK, NIFParseUtil.SetStringData(ftfs, kEdsDataID_Ftfs_ftun, "user"));
        Assert.Equal(OK, NIFParseUtil.SetUInt32Data(ftfs, kEdsDataID_Ftfs_fpop, 21));
        Attach(ftst, kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs, ftfs);
        Attach(ftp, kEdsContainerID_Root_Data_Nset_Acts_Ftst, ftst);
        AttachAt(nset, kEdsContainerID_Root_Data_Nset_Acts, 0, ftp);

        // Another site whose Mode slot holds Spst with a 64-bit value.
        IntPtr other = Make(nset, kEdsContainerID_Root_Data_Nset_Acts);
        Assert.Equal(OK, NIFParseUtil.SetUInt32Data(other, kEdsDataID_Acts_mode, (uint)NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_MOBILE));
        // This Mode slot holds Spst; its Simg field carries a value above 32 bits.
        IntPtr spst = Make(other, kEdsContainerID_Root_Data_Nset_Acts_Mode, kEdsContainerID_Root_Data_Nset_Acts_Spst);
        IntPtr simg = Make(spst, kEdsContainerID_Root_Data_Nset_Acts_Spst_Simg);
        Assert.Equal(OK, NIFParseUtil.SetUInt64Data(simg, kEdsDataID_Simg_days, 0x1_0000_0002UL));
        Attach(spst, kEdsContainerID_Root_Data_Nset_Acts_Spst_Simg, simg);
        Attach(other, kEdsContainerID_Root_Data_Nset_Acts_Mode, spst);
        AttachAt(nset, kEdsContainerID_Root_Data_Nset_Acts, 1, other);

        // Nset and Data are attached after all their children, so the whole subtree is complete
        // when it joins root.
        Attach(data, kEdsContainerID_Root_Data_Nset, nset);
        Attach(root, kEdsContainerID_Root_Data, data);
        return root;
    }

    /// <summary>
    /// Builds one Nwst entry with Wset → Wnab, Ipv4 and Ipv6 children. name feeds nmme and the ssid
    /// ("wired-ssid"), v6 feeds both v6us and ivss, and ip feeds the Ipv4 bytes. The returned ref
    /// is owned by the caller.
    /// </summary>
    private static IntPtr Nwst(IntPtr nset, string name, bool v6, byte[] ip)
    {
        IntPtr nwst = Make(nset, kEdsContainerID_Root_Data_Nset_Nwst);
        Assert.Equal(OK, NIFParseUtil.SetStringData(nwst, kEdsDataID_Nwst_nmme, name));
        Assert.Equal(OK, NIFParseUtil.SetBoolData(nwst, kEdsDataID_Nwst_v6us, v6));
        IntPtr wset = Make(nwst, kEdsContainerID_Root_Data_Nset_Nwst_Wset);
        Assert.Equal(OK, NIFParseUtil.SetStringData(wset, kEdsDataID_Wset_ssid, name + "-ssid"));
        IntPtr wnab = Make(wset, kEdsContainerID_Root_Data_Nset_Nwst_Wset_Wnab);
        Assert.Equal(OK, NIFParseUtil.SetStringData(wnab, kEdsDataID_Wnab_ekey, "secret"));
        Attach(wset, kEdsContainerID_Root_Data_Nset_Nwst_Wset_Wnab, wnab);
        Attach(nwst, kEdsContainerID_Root_Data_Nset_Nwst_Wset, wset);
        IntPtr ipv4 = Make(nwst, kEdsContainerID_Root_Data_Nset_Nwst_Ipv4);
        Assert.Equal(OK, NIFParseUtil.SetByteData(ipv4, kEdsDataID_Ipv4_ipad, ip));
        Attach(nwst, kEdsContainerID_Root_Data_Nset_Nwst_Ipv4, ipv4);
        IntPtr ipv6 = Make(nwst, kEdsContainerID_Root_Data_Nset_Nwst_Ipv6);
        Assert.Equal(OK, NIFParseUtil.SetBoolData(ipv6, kEdsDataID_Ipv6_ivss, v6));
        Assert.Equal(OK, NIFParseUtil.SetStringData(ipv6, kEdsDataID_Ipv6_v6ad, "::ffff:127.0.0.1"));
        Attach(nwst, kEdsContainerID_Root_Data_Nset_Nwst_Ipv6, ipv6);
        return nwst;
    }

    private static IntPtr Make(IntPtr parent, ContainerID id, ContainerID subId = 0)
    {
        IntPtr r;
        // A subId of 0 means no sub-shape and chooses plain creation; any other value goes through
        // the WithSubID call.
        Assert.Equal(OK, subId == 0 ? EdsCfpCreateContainer(parent, id, out r) : EdsCfpCreateContainerWithSubID(parent, id, out r, subId));
        return r;
    }

    // The parent keeps the child, so the caller's reference is dropped at once.
    private static void Attach(IntPtr parent, ContainerID id, IntPtr child)
    {
        Assert.Equal(OK, EdsCfpSetContainer(parent, id, child));
        Assert.Equal(OK, EdsCfpRelease(child));
    }

    /// <summary>
    /// The same ownership rule as Attach, applied to one slot of an array.
    /// </summary>
    private static void AttachAt(IntPtr parent, ContainerID id, int index, IntPtr child)
    {
        Assert.Equal(OK, EdsCfpSetContainerAtIndex(parent, id, index, child));
        Assert.Equal(OK, EdsCfpRelease(child));
    }

    /// <summary>Every value under inRef by path ("Data/Nset/Nwst[1]/nmme"), read through its descriptors.</summary>
    private static Dictionary<string, string> Walk(IntPtr inRef, string path, Dictionary<string, string> values = null)
    {
        // The one dictionary is passed down the recursion, so nested values land in the same map.
        values ??= new Dictionary<string, string>();
        // The descriptor count comes first and sizes the array; a smaller count would give
        // EDS_ERR_SIZE.
        Assert.Equal(OK, EdsCfpGetContainerDescCount(inRef, out int num));
        Assert.Equal(OK, NIFParseWrap.GetContainerDesc(inRef, num, out EdsContainerDesc[] descs));
        foreach (EdsContainerDesc desc in descs)
        {
            // The key adds the last underscore part of the enum name to the path, so
            // kEdsDataID_Nwst_nmme under "Data/Nset/Nwst[1]/" gives "Data/Nset/Nwst[1]/nmme".
            string key = path + desc.id.ToString().Split('_')[^1];
            switch (desc.type)
            {
                case EdsDataType.BoolContainer:
                    Assert.Equal(OK, NIFParseUtil.GetBoolData(inRef, desc.id, out bool b));
                    values[key] = b.ToString();
                    break;
                case EdsDataType.UInt32Container:
                    Assert.Equal(OK, NIFParseUtil.GetUInt32Data(inRef, desc.id, out uint u));
                    values[key] = u.ToString();
                    break;
                case EdsDataType.UInt64Container:
                    Assert.Equal(OK, NIFParseUtil.GetUInt64Data(inRef, desc.id, out ulong l));
                    values[key] = l.ToString();
                    break;
                case EdsDataType.BytesContainer:
                    Assert.Equal(OK, NIFParseUtil.GetByteData(inRef, desc.id, out byte[] bytes));
                    // For byte fields the descriptor size is the raw length.
                    Assert.Equal((uint)bytes.Length, desc.size);
                    values[key] = Convert.ToHexString(bytes);
                    break;
                case EdsDataType.StringContainer:
                    Assert.Equal(OK, NIFParseUtil.GetStringData(inRef, desc.id, out string s));
                    // For strings the size is the UTF-8 byte count plus one terminator, so "設定 1"
                    // gives 3 + 3 + 1 + 1 + 1 = 9.
                    Assert.Equal((uint)System.Text.Encoding.UTF8.GetByteCount(s) + 1, desc.size);
                    values[key] = s;
                    break;
                case EdsDataType.MainContainer:
                    Assert.Equal(OK, EdsCfpGetContainer(inRef, desc.id, out IntPtr child));
                    // A slot with no container set is recorded as "empty" instead of being walked.
                    if (child == IntPtr.Zero)
                    {
                        values[key] = "empty";
                    }
                    else
                    {
                        Walk(child, key + "/", values);
                        Assert.Equal(OK, EdsCfpRelease(child));
                    }
                    break;
                case EdsDataType.MainContainer_Array:
                    // Array descriptors give no item count, so the count is read from the sibling
                    // UInt32 field named in CountOf; an array id missing from CountOf throws
                    // KeyNotFoundException.
                    Assert.Equal(OK, NIFParseUtil.GetUInt32Data(inRef, CountOf[desc.id], out uint count));
                    for (int i = 0; i < count; i++)
                    {
                        Assert.Equal(OK, EdsCfpGetContainerAtIndex(inRef, desc.id, i, out IntPtr item));
                        Walk(item, key + "[" + i + "]/", values);
                        Assert.Equal(OK, EdsCfpRelease(item));
                    }
                    break;
                default:
                    // Any other descriptor type fails the test, so a new type must get its own
                    // case here.
                    Assert.Fail("unexpected type " + desc.type + " of " + desc.id);
                    break;
            }
        }
        return values;
    }
}
