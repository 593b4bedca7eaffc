using System.Text;
using DotnetEdsNIFParse;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST
{
    /// <summary>
    /// StoreDataのNetwork Data Format v2.0 Decoder版 Box用基本クラス
    /// </summary>
    [Serializable]
    public abstract class AbsBox : IStoreData
    {
        private Dictionary<DotnetEdsNIFParse.NIFParseWrap.ContainerID, object> deserializeDatas = new Dictionary<DotnetEdsNIFParse.NIFParseWrap.ContainerID, object>();
        private Dictionary<DotnetEdsNIFParse.NIFParseWrap.ContainerID, object> modifiedDatas = new Dictionary<DotnetEdsNIFParse.NIFParseWrap.ContainerID, object>();

        /// <summary>
        /// IDを指定して新たなデータセットする
        /// </summary>
        /// <param name="inId"></param>
        /// <param name="newData"></param>
        public void SetNewData(DotnetEdsNIFParse.NIFParseWrap.ContainerID inId, object newData)
        {
            lock (deserializeDatas)
            {
                if (deserializeDatas.ContainsKey(inId))
                {
                    deserializeDatas.Remove(inId);
                }
                deserializeDatas.Add(inId, newData);
            }
        }

        private bool _NeedsEncode = false;

        protected abstract string boxType { get; }

        protected bool isValid = false;

        protected int size = 0;

        protected string type = null;

        protected DotnetEdsNIFParse.NIFParseWrap.ContainerID containerId;

        protected bool NeedsEncode
        {
            get
            {
                bool isModify = _NeedsEncode;

                if (!_NeedsEncode)
                {
                    foreach (DotnetEdsNIFParse.NIFParseWrap.ContainerID id in deserializeDatas.Keys)
                    {
                        AbsBox box = deserializeDatas[id] as AbsBox;

                        if (box != null)
                        {
                            isModify = box.NeedsEncode;

                            if (isModify)
                            {
                                break;
                            }
                        }
                    }
                }

                return isModify;
            }
        }

        /// <summary>
        /// AbsBoxの新規クラスを生成する
        /// </summary>
        public AbsBox()
        {
            isValid = true;

            type = boxType;
        }

        /// <summary>
        /// ヘッダサイズ
        /// </summary>
        public int HeaderSize { get => 12; }

        /// <summary>
        /// バッグの正当正
        /// </summary>
        public bool IsValid { get => isValid; }

        /// <summary>
        /// バッグ全体からヘッダを差し引いたサイズ
        /// </summary>
        public int Size { get => size; }

        /// <summary>
        /// バッグ全体長
        /// </summary>
        public int RealDatasize { get => HeaderSize + size; }

        /// <summary>
        /// Bag ヘッダ部だけEncd
        /// </summary>
        /// <returns>Header部だけEncodeのByte配列</returns>
        public byte[] EncodeHeader()
        {
            //Size Block
            byte[] sizeBytes = BitConverter.GetBytes(size);

            byte[] typeBytes = Encoding.ASCII.GetBytes(type);  // Bagタイプを文字列からBye配列に変換

            //Size BlockとBag Type
            byte[] sizeAndType = sizeBytes.Concat(typeBytes).ToArray();

            //Byteが8-自身のBag type(文字列)の分欠落しているので、NULL文字で足す
            byte[] padding = new byte[8 - typeBytes.Length];

            //サイズとBag type長8になるようNULLコードをあわす
            return sizeAndType.Concat(padding).ToArray();
        }

        /// <summary>
        /// Header部だけDecodeして、内部のSizeとTypeに保持する
        /// </summary>
        /// <param name="inRawdata">Decodeしたい生データ</param>
        /// <returns></returns>
        protected int DecodeHeader(byte[] inRawdata, int inOffset)
        {
            //Offset位置よりSizeを取得して、Offsetを進める
            size = BitConverter.ToInt32(inRawdata, inOffset);
            inOffset += 4;

            //Offset位置よりタイプ文字列終端までのバッファサイズを取得して、Offsetをバッファサイズ分進める
            //ヌルが見つからない場合はSizeof(Type)分ポインタを進める
            int nullTermination = Array.IndexOf(inRawdata, (byte)0, inOffset, 8);
            if (nullTermination == -1)
            {
                nullTermination = inOffset + 8;
            }

            //Offset位置よりNULL位置までをASCIIとして取得
            type = Encoding.ASCII.GetString(inRawdata, inOffset, (nullTermination - inOffset));
            inOffset += 8;

            return inOffset;
        }

        /// <summary>
        /// 保持データからNetwork Data Format v2.0 データをエンコードする
        /// </summary>
        /// <param name="outBuffer"></param>
        /// <returns>エラーコード;成功時は０.</returns>
        protected NIFParseWrap.ErrorCode Serialize(out byte[] outBuffer)
        {
#if DEBUG
            System.Console.WriteLine("Serialize");
#endif
            outBuffer = null;

            nint serializeRef;

            //戻り値格納用
            NIFParseWrap.ErrorCode err = BuildParser(out serializeRef);

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                err = NIFParseWrap.Serialize(serializeRef, out outBuffer);
            }

            _NeedsEncode = false;

            return err;
        }

        /// <summary>
        /// 保持データからEndeConツラッパ用の構造体でビルドする;
        /// </summary>
        /// <param name="parseRef">生成したSerialize用構造体情報が格納される</param>
        /// <returns>エラーコード;成功時は０.</returns>
        private NIFParseWrap.ErrorCode BuildParser(out nint parseRef)
        {
#if DEBUG
            System.Console.WriteLine("EdsCfpCreateEmptyRef");
#endif
            //戻り値格納用
            NIFParseWrap.ErrorCode err = NIFParseWrap.EdsCfpCreateEmptyRef(0, out parseRef);

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK && parseRef != IntPtr.Zero)
            {
#if DEBUG
                System.Console.WriteLine("BuildBoxRef(" + this?.ToString() + ")");
#endif
                //Mainからビルドしていく
                err = BuildBoxRef(parseRef);
            }

            if (err != NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                parseRef = IntPtr.Zero;
            }
            else
            {
                _NeedsEncode = false;
            }

            return err;
        }

        /// <summary>
        /// 保持データからEndeConツラッパ用の構造体を作り終える
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <returns>エラーコード;成功時は０．</returns>
        protected NIFParseWrap.ErrorCode BuildBoxRef(nint inRef)
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err;

            int descCount;

            //内部の総要素数を取得する;以下、読み出し時に内部数が0の場合はスルーする
            err = NIFParseWrap.EdsCfpGetContainerDescCount(inRef, out descCount);

#if DEBUG
            System.Console.WriteLine(err.ToString() + ":EdsCfpGetContainerDescCount:" + descCount.ToString());
#endif

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK && descCount != 0)
            {

                //内部構造情報を格納する配列
                NIFParseWrap.EdsContainerDesc[] descs;

                //シリアライズ対象（メインコンテナ）に含まれる各要素に対し、該当データがあるか走査し、当該データがあれば格納する
                err = NIFParseWrap.GetContainerDesc(inRef, descCount, out descs);

#if DEBUG
                System.Console.WriteLine(err.ToString() + ":GetContainerDesc:" + descs.Length.ToString());
#endif

                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                {

                    // 内部情報に含まれる各要素
                    foreach (NIFParseWrap.EdsContainerDesc desc in descs)
                    {
                        // 結果格納用変数の初期化;NIFParseWrap.ErrorCode.EDS_ERR_CODE_をセット
                        err = NIFParseWrap.ErrorCode.EDS_ERR_CODE_;

                        //要素に格納されているタイプによってシリアライズ方法を変更
                        if (deserializeDatas.ContainsKey(desc.id))
                        {
                            switch (desc.type)
                            {
                                case DotnetEdsNIFParse.NIFParseWrap.EdsDataType.BoolContainer:
                                    err = NIFParseUtil.SetBoolData(inRef, desc.id, (bool)deserializeDatas[desc.id]);
#if DEBUG
                                    System.Console.WriteLine(err.ToString() + ":SetBoolData:" + desc.id.ToString() + ":" + (bool)deserializeDatas[desc.id]);
#endif
                                    break;
                                case DotnetEdsNIFParse.NIFParseWrap.EdsDataType.UInt32Container:
                                    uint count = 0;

                                    //NwstBox内部のWset、ActsBox内部のActs個数を取得
                                    if (desc.id == ContainerID.kEdsDataID_Nset_nwnm)
                                    {
                                        count = (uint)((List<NwstBox>)deserializeDatas[ContainerID.kEdsContainerID_Root_Data_Nset_Nwst]).Count;
                                    }
                                    else if (desc.id == ContainerID.kEdsDataID_Nset_acnm)
                                    {
                                        count = (uint)((List<ActsBox>)deserializeDatas[ContainerID.kEdsContainerID_Root_Data_Nset_Acts]).Count;
                                    }
                                    else
                                    {
                                        count = (uint)deserializeDatas[desc.id];
                                    }
                                    err = NIFParseUtil.SetUInt32Data(inRef, desc.id, count);
#if DEBUG
                                    System.Console.WriteLine(err.ToString() + ":SetUInt32Data:" + desc.id.ToString() + ":" + count);
#endif
                                    break;
                                case DotnetEdsNIFParse.NIFParseWrap.EdsDataType.UInt64Container:
                                    err = NIFParseUtil.SetUInt64Data(inRef, desc.id, (ulong)deserializeDatas[desc.id]);
#if DEBUG
                                    System.Console.WriteLine(err.ToString() + ":SetUInt64Data:" + desc.id.ToString() + ":" + (ulong)deserializeDatas[desc.id]);
#endif
                                    break;
                                case DotnetEdsNIFParse.NIFParseWrap.EdsDataType.BytesContainer:
                                    err = NIFParseUtil.SetByteData(inRef, desc.id, (byte[])deserializeDatas[desc.id]);
#if DEBUG
                                    System.Console.WriteLine(err.ToString() + ":SetByteData:" + desc.id.ToString() + ":" + ((byte[])deserializeDatas[desc.id])?.ToString());
#endif
                                    break;
                                case DotnetEdsNIFParse.NIFParseWrap.EdsDataType.StringContainer:
                                    err = NIFParseUtil.SetStringData(inRef, desc.id, (string)deserializeDatas[desc.id]);
#if DEBUG
                                    System.Console.WriteLine(err.ToString() + ":SetStringData:" + desc.id.ToString());
#endif
                                    break;
                                case DotnetEdsNIFParse.NIFParseWrap.EdsDataType.MainContainer:
                                    NIFParseWrap.ContainerID subId = 0;
                                    bool skipFlag = false;

                                    if (desc.id == ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Mode)
                                    {
                                        ActsBox box = this as ActsBox;
                                        if (box != null)
                                        {
                                            subId = box.SubContainerId;
                                            if (box.Mode == NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_BROWSERREMOTE)
                                            {
                                                skipFlag = true;
                                            }
                                        }
                                    }

                                    if (!skipFlag)
                                    {
                                        //コンテナのラッパ用構造体を生成してのコンテナ作成
                                        err = SetMainContainer(inRef, desc.id, (AbsBox)deserializeDatas[desc.id], subId);
#if DEBUG
                                        System.Console.WriteLine(err.ToString() + ":SetMainContainer:" + subId.ToString() + ":" + ((AbsBox)deserializeDatas[desc.id]).GetType()?.ToString());
#endif
                                    }
                                    else
                                    {
#if DEBUG
                                        System.Console.WriteLine("BrowserRemote -> skip create MainContainer");
#endif
                                        err = NIFParseWrap.ErrorCode.EDS_ERR_OK;
                                    }
                                    break;
                                case DotnetEdsNIFParse.NIFParseWrap.EdsDataType.MainContainer_Array:
                                    //コンテナ配列
                                    switch (desc.id)
                                    {
                                        case ContainerID.kEdsContainerID_Root_Data_Nset_Nwst:
                                            //NwstBox配列のラッパ用構造体を生成してのコンテナ作成
                                            List<NwstBox> nwsts = (List<NwstBox>)deserializeDatas[desc.id];
                                            err = NIFParseWrap.ErrorCode.EDS_ERR_OK;
                                            foreach (NwstBox box in nwsts)
                                            {
                                                err = SetMainContainer(inRef, desc.id, nwsts.IndexOf(box), box);
#if DEBUG
                                                System.Console.WriteLine(err.ToString() + ":SetMainContainer(" + nwsts.IndexOf(box) + "):" + desc.id.ToString() + ":" + box.GetType()?.ToString());
#endif
                                                if (err != NIFParseWrap.ErrorCode.EDS_ERR_OK)
                                                {
                                                    break;
                                                }
                                            }
                                            break;
                                        case ContainerID.kEdsContainerID_Root_Data_Nset_Acts:
                                            //ActsBox配列のラッパ用構造体を生成してのコンテナ作成
                                            List<ActsBox> actsList = (List<ActsBox>)deserializeDatas[desc.id];
                                            err = NIFParseWrap.ErrorCode.EDS_ERR_OK;
                                            foreach (ActsBox box in actsList)
                                            {
                                                err = SetMainContainer(inRef, desc.id, actsList.IndexOf(box), box);
#if DEBUG
                                                System.Console.WriteLine(err.ToString() + ":SetMainContainer(" + actsList.IndexOf(box) + "):" + desc.id.ToString() + ":" + box.GetType()?.ToString());
#endif
                                                if (err != NIFParseWrap.ErrorCode.EDS_ERR_OK)
                                                {
                                                    break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                default:
                                    System.Console.WriteLine("Unknown Type:" + desc.id.ToString() + ":" + desc.type.ToString());
                                    break;
                            }

                            if (err != NIFParseWrap.ErrorCode.EDS_ERR_OK)
                            {
                                break;
                            }
                        }
                        else
                        {
                            System.Console.WriteLine("Deserialize Data not contain key ( " + desc.id.ToString() + " )");
                            err = NIFParseWrap.ErrorCode.EDS_ERR_OK;
                        }
                    }
                }
            }

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                _NeedsEncode = false;
            }

            return err;
        }

        /// <summary>
        /// Mainコンテナの内部にコンテナを追加する
        /// </summary>
        /// <param name="inRef">追加対象のMainコンテナへの参照</param>
        /// <param name="inId">追加対象のMainコンテナ内部のコンテナ設定用ID</param>
        /// <param name="inBox">追加対象のデータの参照</param>
        /// <returns>エラー情報</returns>
        protected NIFParseWrap.ErrorCode SetMainContainer(nint inRef, NIFParseWrap.ContainerID inId, AbsBox inBox, NIFParseWrap.ContainerID subId)
        {
            NIFParseWrap.ErrorCode err = NIFParseWrap.ErrorCode.EDS_ERR_OK;

            if (inBox != null)
            {
                nint poRef;

                if (subId != 0)
                {
                    err = NIFParseWrap.EdsCfpCreateContainerWithSubID(inRef, inId, out poRef, subId);
#if DEBUG
                    System.Console.WriteLine(err.ToString() + ":EdsCfpCreateContainerWithSubID:" + inId.ToString() + "(subId: " + subId.ToString() + ")");
#endif
                }
                else
                {
                    err = NIFParseWrap.EdsCfpCreateContainer(inRef, inId, out poRef);
#if DEBUG
                    System.Console.WriteLine(err.ToString() + ":EdsCfpCreateContainer:" + inId.ToString());
#endif
                }

                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                {
#if DEBUG
                    System.Console.WriteLine("BuildBoxRef -> " + inBox.ToString());
#endif
                    err = inBox.BuildBoxRef(poRef);

                    if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                    {
                        if (subId != 0)
                        {
                            err = NIFParseWrap.EdsCfpSetContainer(inRef, subId, poRef);
                        }
                        else
                        {
                            err = NIFParseWrap.EdsCfpSetContainer(inRef, inId, poRef);
                        }
#if DEBUG
                        System.Console.WriteLine(err.ToString() + ":EdsCfpSetContainer:" + inId.ToString());
#endif
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Mainコンテナの内部にコンテナの配列順でコンテナを追加する
        /// </summary>
        /// <param name="inRef">追加対象のMainコンテナへの参照</param>
        /// <param name="inId">追加対象のMainコンテナ内部のコンテナ設定用ID</param>
        /// <param name="inBox">追加対象のデータの参照</param>
        /// <returns>エラー情報</returns>
        protected NIFParseWrap.ErrorCode SetMainContainer(nint inRef, NIFParseWrap.ContainerID inId, int inIndex, AbsBox inBox)
        {
            NIFParseWrap.ErrorCode err = NIFParseWrap.ErrorCode.EDS_ERR_OK;

            if (inBox != null)
            {
                nint poRef;

                err = NIFParseWrap.EdsCfpCreateContainer(inRef, inId, out poRef);
#if DEBUG
                System.Console.WriteLine(err.ToString() + ":EdsCfpCreateContainer:" + inId.ToString());
#endif

                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                {
#if DEBUG
                    System.Console.WriteLine("BuildBoxRef -> " + inBox.ToString());
#endif
                    err = inBox.BuildBoxRef(poRef);

                    if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                    {
                        err = NIFParseWrap.EdsCfpSetContainerAtIndex(inRef, inId, inIndex, poRef);
#if DEBUG
                        System.Console.WriteLine(err.ToString() + ":EdsCfpSetContainerAtIndex(" + inIndex.ToString() + "):" + inId.ToString());
#endif
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// EndeConツラッパ用の構造体からデータを取り出して保持する
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <returns>エラーコード;成功時は０．</returns>
        public NIFParseWrap.ErrorCode Deserialize(nint inRef)
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err;

            int descCount;

            //内部の総要素数を取得する;以下、読み出し時に内部数が0の場合はスルーする
            err = NIFParseWrap.EdsCfpGetContainerDescCount(inRef, out descCount);

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK && descCount != 0)
            {
                //内部構造情報を格納する配列
                NIFParseWrap.EdsContainerDesc[] descs;

                //シリアライズ対象（メインコンテナ）に含まれる各要素に対し、該当データがあるか走査し、当該データがあれば格納する
                err = NIFParseWrap.GetContainerDesc(inRef, descCount, out descs);

                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                {
                    // 内部情報に含まれる各要素
                    foreach (NIFParseWrap.EdsContainerDesc desc in descs)
                    {
                        // 結果格納用変数の初期化;NIFParseWrap.ErrorCode.EDS_ERR_CODE_をセット
                        err = NIFParseWrap.ErrorCode.EDS_ERR_CODE_;

                        //要素に格納されているタイプによってデシリアライズ方法を変更
                        switch (desc.type)
                        {
                            case NIFParseWrap.EdsDataType.BoolContainer:
                                //比較的単純な型の取得
                                err = DeserializeBool(inRef, desc.id);
                                break;
                            case NIFParseWrap.EdsDataType.UInt32Container:
                                err = DeserializeUInt32(inRef, desc.id);
                                break;
                            case NIFParseWrap.EdsDataType.UInt64Container:
                                err = DeserializeUInt64(inRef, desc.id);
                                break;
                            case NIFParseWrap.EdsDataType.BytesContainer:
                                err = DeserializeBytes(inRef, desc.id);
                                break;
                            case NIFParseWrap.EdsDataType.StringContainer:
                                err = DeserializeString(inRef, desc.id);
                                break;
                            case NIFParseWrap.EdsDataType.MainContainer:
                                //単数のコンテナ型を取得するときはこっちを使用
                                err = DeserializeContainer(inRef, desc.id);

                                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                                {
                                    //Read後に保存対象となるメモリ内部通信設定情報のNsetBoxについては、データを保持しておく
                                    if(GetType() != typeof(ActsBox) && GetType() != typeof(NwstBox) && GetType() == typeof(NsetBox))
                                    {
                                        DataManager.Instance.SavedNset = this as NsetBox;
                                    }
                                }
                                break;
                            case NIFParseWrap.EdsDataType.MainContainer_Array:
                                //コンテナ配列の取得はこっち
                                //現状の所、ネットワークステータス：NwstBoxの配列と、
                                //複数通信設定：ActsBoxだけっぽい

                                switch (desc.id)
                                {
                                    case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Nwst:

                                        //NwstBox配列は、NwstBoxの台数を個数とする形で取得
                                        err = DeserializeContainerArray<NwstBox>(inRef, desc.id, GetUInt32Data(ContainerID.kEdsDataID_Nset_nwnm));
                                        break;
                                    case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts:

                                        //ActsBox配列は、ActsBoxの台数を個数とする形で取得
                                        err = DeserializeContainerArray<ActsBox>(inRef, desc.id, GetUInt32Data(ContainerID.kEdsDataID_Nset_acnm));
                                        break;
                                }
                                break;
                        }

                        if (err != NIFParseWrap.ErrorCode.EDS_ERR_OK)
                        {
                            //異常が起きているなら保持データはクリアする
                            deserializeDatas.Clear();
                            break;
                        }
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// InRefで表されるコンテナから、IDがinIdである要素を取り出す;取り出すタイプはString型
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <param name="inId">コンテナのID</param>
        /// <returns>エラーコード;成功時は０．</returns>
        protected NIFParseWrap.ErrorCode DeserializeString(nint inRef, NIFParseWrap.ContainerID inId)
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err;

            string tmp;

            err = NIFParseUtil.GetStringData(inRef, inId, out tmp);

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                SetNewData(inId, tmp);
            }

            return err;
        }

        /// <summary>
        /// InRefで表されるコンテナから、IDがinIdである要素を取り出す;取り出すタイプはByte配列型
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <param name="inId">コンテナのID</param>
        /// <returns>エラーコード;成功時は０．</returns>
        protected NIFParseWrap.ErrorCode DeserializeBytes(nint inRef, NIFParseWrap.ContainerID inId)
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err;

            byte[] tmp;

            err = NIFParseUtil.GetByteData(inRef, inId, out tmp);

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                SetNewData(inId, tmp);
            }

            return err;
        }

        /// <summary>
        /// InRefで表されるコンテナから、IDがinIdである要素を取り出す;取り出すタイプはBool型
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <param name="inId">コンテナのID</param>
        /// <returns>エラーコード;成功時は０．</returns>
        protected NIFParseWrap.ErrorCode DeserializeBool(nint inRef, NIFParseWrap.ContainerID inId)
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err;

            bool tmp;

            err = NIFParseUtil.GetBoolData(inRef, inId, out tmp);

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                SetNewData(inId, tmp);
            }

            return err;
        }

        /// <summary>
        /// InRefで表されるコンテナから、IDがinIdである要素を取り出す;取り出すタイプはUInt64型
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <param name="inId">コンテナのID</param>
        /// <returns>エラーコード;成功時は０．</returns>
        protected NIFParseWrap.ErrorCode DeserializeUInt64(nint inRef, NIFParseWrap.ContainerID inId)
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err;

            UInt64 tmp;

            err = NIFParseUtil.GetUInt64Data(inRef, inId, out tmp);

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                SetNewData(inId, tmp);
            }

            return err;
        }

        /// <summary>
        /// InRefで表されるコンテナから、IDがinIdである要素を取り出す;取り出すタイプはUInt32型
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <param name="inId">コンテナのID</param>
        /// <returns>エラーコード;成功時は０．</returns>
        protected NIFParseWrap.ErrorCode DeserializeUInt32(nint inRef, NIFParseWrap.ContainerID inId)
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err;

            UInt32 tmp;

            err = NIFParseUtil.GetUInt32Data(inRef, inId, out tmp);

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                SetNewData(inId, tmp);
            }

            return err;
        }

        /// <summary>
        /// inIDからデータ種別を割り出し、Boxのインスタンスを生成して返す
        /// </summary>
        /// <param name="inId">EndeConツラッパ用の構造体のコンテナのID</param>
        /// <returns>生成したAbsBoxインスタンス;対応していないIDの場合はNULL</returns>
        protected AbsBox CreateBox(NIFParseWrap.ContainerID inId)
        {
            AbsBox box = null;

            switch (inId)
            {
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Head:
                    box = new HeadBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data:
                    box = new DataBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset:
                    box = new NsetBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Nwst:
                    box = new NwstBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Wset:
                    box = new WsetBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Wset_Wnab:
                    box = new WnabBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Ipv4:
                    box = new Ipv4Box();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Ipv6:
                    box = new Ipv6Box();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts:
                    box = new ActsBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Mode:
                    ActsBox actsBox = this as ActsBox;
                    if (actsBox != null)
                    {
                        switch (actsBox.SubContainerId)
                        {
                            case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst:
                                box = new ActsModeContainer(NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP);
                                break;
                            case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Pcst:
                                box = new ActsModeContainer(NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_PC);
                                break;
                            case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Spst:
                                box = new ActsModeContainer(NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_MOBILE);
                                break;
                            default:
                                box = new ActsModeContainer(NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_BROWSERREMOTE);
                                break;
                        }
                    }
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs:
                    box = new FtfsBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Fsfs:
                    box = new FsfsBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Sffs:
                    box = new SffsBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Pcst_Pchi:
                    box = new PchiBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Spst_Smhi:
                    box = new SmhiBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Spst_Simg:
                    box = new SimgBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Prst_Prhi:
                    box = new PrhiBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Past_Pahi:
                    box = new PahiBox();
                    break;
                case NIFParseWrap.ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Isst_Isif:
                    box = new IsifBox();
                    break;
            }

            return box;
        }

        /// <summary>
        /// InRefで表されるコンテナから、IDがinIdである要素を取り出す;取り出すタイプはコンテナ型
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <param name="inId">コンテナのID</param>
        /// <returns>エラーコード;成功時は０．</returns>
        protected NIFParseWrap.ErrorCode DeserializeContainer(nint inRef, NIFParseWrap.ContainerID inId)
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err = NIFParseWrap.ErrorCode.EDS_ERR_OK;

            AbsBox tmpBox = CreateBox(inId);

            if (tmpBox != null)
            {
                nint outRef;

                err = NIFParseWrap.EdsCfpGetContainer(inRef, inId, out outRef);

                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK && outRef != IntPtr.Zero)
                {
                    //コンテナ内部にアクセスしに行く
                    err = tmpBox.Deserialize(outRef);

                    if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                    {
                        SetNewData(inId, tmpBox);
                    }
                }
                else if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK && inId == ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Mode && tmpBox.boxType == "BROWSER_REMOTE")
                {
                    //BrowserRemoteでコンテナが返ってこない場合はスルーするために特殊ケース
                    SetNewData(inId, tmpBox);
                }
            }

            return err;
        }

        /// <summary>
        /// InRefで表されるコンテナから、IDがinIdである要素を取り出す;取り出すタイプはコンテナ配列型
        /// </summary>
        /// <param name="inRef">EndeConツラッパ用の構造体への参照</param>
        /// <param name="inId">コンテナのID</param>
        /// <returns>エラーコード;成功時は０．</returns>
        protected NIFParseWrap.ErrorCode DeserializeContainerArray<T>(nint inRef, NIFParseWrap.ContainerID inId, UInt32 inNums) where T : AbsBox, new()
        {
            //戻り値格納用
            NIFParseWrap.ErrorCode err = NIFParseWrap.ErrorCode.EDS_ERR_OK;

            List<T> tmpList = new List<T>();

            for (int i = 0; i < inNums; i++)
            {
                T tmpBox = new T();
                nint outRef;

                err = NIFParseWrap.EdsCfpGetContainerAtIndex(inRef, inId, i, out outRef);

                if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                {
                    //コンテナ内部にアクセスしに行く
                    err = tmpBox.Deserialize(outRef);

                    if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
                    {
                        tmpList.Add(tmpBox);
                    }
                }

                if (err != NIFParseWrap.ErrorCode.EDS_ERR_OK)
                {
                    break;
                }
            }

            if (err == NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                SetNewData(inId, tmpList);
            }

            return err;
        }

        /// <summary>
        /// 保持しているデータを指定した型で出力する;InIDとInTypeが提供するデータと合致しない場合はNULLを返す
        /// </summary>
        /// <param name="inId">コンテナのID</param>
        /// <param name="inType">データの型</param>
        /// <returns>データ情報</returns>
        protected object GetDeserializedData(NIFParseWrap.ContainerID inId, Type inType)
        {
            object outData = null;
            Dictionary<NIFParseWrap.ContainerID, object> datas = null;

            if(modifiedDatas.ContainsKey(inId))
            {
                datas = modifiedDatas;
            }
            else if(deserializeDatas.ContainsKey(inId))
            {
                datas = deserializeDatas;
            }

            if(datas != null)
            {
                lock (datas)
                {
                    if (datas.ContainsKey(inId))
                    {
                        outData = datas[inId];

                        //取り出してきたデータが指定した型と合致していなければここで確定でNullをいれる
                        if (outData != null && outData.GetType() != inType)
                        {
                            outData = null;
                        }
                    }
                }
            }

            return outData;
        }

        /// <summary>
        /// 指定したIDのString型のデータを取得する;保持するString上限値は999;それを超えたデータの場合はNULLを返す
        /// </summary>
        /// <param name="inId">コンテナのID</param>
        /// <returns>データ情報</returns>
        protected string GetStringData(NIFParseWrap.ContainerID inId)
        {
            return GetStringData(inId, 999);
        }

        /// <summary>
        /// 指定したIDのString型のデータを取得する;保持するString上限値は引数で指定;それを超えたデータの場合はNULLを返す
        /// </summary>
        /// <param name="inId">コンテナのID</param>
        /// <param name="inMaxLength">String上限値</param>
        /// <returns>データ情報</returns>
        protected string GetStringData(NIFParseWrap.ContainerID inId, int inMaxLength)
        {
            string tmp = null;
            tmp = (string)GetDeserializedData(inId, typeof(string));

            if (tmp != null && tmp.Length > inMaxLength)
            {
                tmp = null;
            }

            return tmp;
        }

        /// <summary>
        /// 指定したIDのUInt32型のデータを取得する
        /// </summary>
        /// <param name="inId">コンテナのID</param>
        /// <returns>データ情報</returns>
        protected uint GetUInt32Data(NIFParseWrap.ContainerID inId)
        {
            uint outData = 0;

            object tmp = GetDeserializedData(inId, typeof(UInt32));
            if (tmp != null)
            {
                outData = (uint)tmp;
            }

            return outData;
        }

        /// <summary>
        /// 指定したIDのUInt64型のデータを取得する
        /// </summary>
        /// <param name="inId">コンテナのID</param>
        /// <returns>データ情報</returns>
        protected ulong GetUInt64Data(NIFParseWrap.ContainerID inId)
        {
            ulong outData = 0;

            object tmp = GetDeserializedData(inId, typeof(UInt64));
            if (tmp != null)
            {
                outData = (ulong)tmp;
            }

            return outData;
        }

        /// <summary>
        /// 指定したIDのByte配列型のデータを取得する
        /// </summary>
        /// <param name="inId">コンテナのID</param>
        /// <returns>データ情報</returns>
        protected byte[] GetBytesData(NIFParseWrap.ContainerID inId)
        {
            return (byte[])GetDeserializedData(inId, typeof(byte[]));
        }

        /// <summary>
        /// 指定したIDのBool型のデータを取得する
        /// </summary>
        /// <param name="inId">コンテナのID</param>
        /// <returns>データ情報</returns>
        protected bool GetBoolData(NIFParseWrap.ContainerID inId)
        {
            bool outData = false;

            object tmp = GetDeserializedData(inId, typeof(bool));

            if (tmp != null)
            {
                outData = (bool)tmp;
            }

            return outData;
        }

        /// <summary>
        /// 項目名と値の組を一行ずつの文字列に整形する
        /// </summary>
        /// <param name="inList"></param>
        /// <returns></returns>
        protected string ToString(List<(string, string)> inList)
        {
            StringBuilder sb = new StringBuilder();

            foreach ((string, string) str in inList)
            {
                sb.Append(str.Item1);
                if (str.Item2 != null)
                {
                    sb.Append(" : ");
                    sb.Append(str.Item2);
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// 別のBoxが保持するデータを深くコピーして保持する
        /// </summary>
        /// <param name="inSource">コピー元</param>
        protected void CopyFrom(AbsBox inSource)
        {
            foreach (KeyValuePair<DotnetEdsNIFParse.NIFParseWrap.ContainerID, object> pair in inSource.deserializeDatas)
            {
                SetNewData(pair.Key, CopyData(pair.Value));
            }
        }

        private static object CopyData(object inData)
        {
            switch (inData)
            {
                case AbsBox box:
                    AbsBox copy = (AbsBox)box.MemberwiseClone();
                    copy.deserializeDatas = new Dictionary<DotnetEdsNIFParse.NIFParseWrap.ContainerID, object>();
                    copy.modifiedDatas = new Dictionary<DotnetEdsNIFParse.NIFParseWrap.ContainerID, object>();
                    copy.CopyFrom(box);
                    return copy;
                case byte[] bytes:
                    return bytes.Clone();
                case System.Collections.IList list:
                    System.Collections.IList listCopy = (System.Collections.IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyData(item));
                    }
                    return listCopy;
                default:
                    return inData;
            }
        }

        /// <summary>
        /// 自身の型を表示する
        /// </summary>
        public virtual string Description { get => type; }

    }
}
