/*
 * MxBuffer is a growable byte buffer over a MemoryStream with separate read and write offsets.
 * Every read or write first sets the stream position from its own offset, so the two cursors never
 * disturb each other. Values are stored with BitConverter in the host's byte order; strings are
 * stored as UTF-16 with a count prefix and a null terminator. MxNwkPacket puts a fixed header at
 * the front, 20 bytes for messages and 28 for requests and acks, and reads or writes its fields by
 * position. Payload follows the header, and SetPacketRealSize stamps the final length into the
 * first four bytes.
 */
using System;
using System.Threading;
using System.Text;
using System.IO;

namespace MxNetwork
{
    public class MxBuffer : IDisposable
    {
        /// <summary>
        /// Position where the next Write call lands. If it sits before the end, writes overwrite
        /// existing bytes instead of appending.
        /// </summary>
        protected Int32 m_dataWriteOffset;
        /// <summary>
        /// Position where the next Read call starts. Reads never go past m_data.Length.
        /// </summary>
        protected Int32 m_dataReadOffset;

        protected MemoryStream m_data = new MemoryStream();

        public MxBuffer()
        {

        }
        /// <summary>
        /// Sets only the capacity; Length stays 0, so every read fails until something is written.
        /// </summary>
        public MxBuffer(Int32 length)
        {
            m_data.Capacity = length;
        }

        /// <summary>
        /// Copies the bytes of v but not its offsets. Both offsets start at 0 here, so the next
        /// write overwrites from the front.
        /// </summary>
        public MxBuffer(MxBuffer v)
        {
            m_data.Write(v.m_data.ToArray(), 0, (Int32)v.m_data.Length);
        }

        public void ResetRead()
        {
            m_dataReadOffset = 0;
        }

        /// <summary>
        /// Rewinds only the offset; the stream keeps its length. Later writes overwrite in place,
        /// and old bytes past the new end remain.
        /// </summary>
        public void ResetWrite()
        {
            m_dataWriteOffset = 0;
        }

        public void ResetReadWrite()
        {
            m_dataWriteOffset = 0;
            m_dataReadOffset = 0;
        }

        // 写偏移管理
        public Int32 GetWriteOffset()
        {
            return m_dataWriteOffset;
        }
        /// <summary>
        /// Accepts any offset up to and including Length, where Length means append. A larger value
        /// returns false and leaves the offset unchanged.
        /// </summary>
        public Boolean SetWriteOffset(Int32 offset)
        {
            if (offset > m_data.Length)
            {
                return false;
            }
            m_dataWriteOffset = offset;
            return true;
        }

        /// <summary>
        /// Moves to Length so that the next write appends.
        /// </summary>
        public void SetWriteOffsetEnd()
        {
            m_dataWriteOffset = (Int32)m_data.Length;
        }

        /// <summary>
        /// Once the stream is closed, further reads and writes throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            m_data.Close();
        }

        /// <summary>
        /// Relative move, checked the same way as SetWriteOffset. Example: offset 10, Length 12, a
        /// move of +4 gives 14 and is rejected.
        /// </summary>
        public Boolean MoveWriteOffset(Int32 offset)
        {
            return SetWriteOffset((GetWriteOffset() + offset));
        }

        public void MoveWriteOffsetEnd(Int32 offset)
        {
            m_dataWriteOffset = (Int32)m_data.Length;
        }

        // 读偏移管理
        public Int32 GetReadOffset()
        {
            return m_dataReadOffset;
        }
        /// <summary>
        /// Same rule as SetWriteOffset: Length is allowed, anything beyond it is rejected.
        /// </summary>
        public Boolean SetReadOffset(Int32 offset)
        {
            if (offset > m_data.Length)
            {
                return false;
            }
            m_dataReadOffset = offset;
            return true;
        }
        public Boolean MoveReadOffset(Int32 offset)
        {
            return SetReadOffset((GetReadOffset() + offset));
        }
        public void MoveReadOffsetEnd(Int32 offset)
        {
            m_dataReadOffset = (Int32)m_data.Length;
        }

        // 大小管理
        public Int32 GetCapacity()
        {
            return m_data.Capacity;
        }
        public Int32 GetAllDataSize()
        {
            return (Int32)m_data.Length;
        }

        // 写数据
        public void WriteData(Byte[] pData)
        {
            // Writing past Length extends the stream; writing before it overwrites in place.
            m_data.Position = m_dataWriteOffset;
            m_data.Write(pData, 0, pData.Length);
            m_dataWriteOffset += pData.Length;
        }

        /// <summary>
        /// Here offset indexes into pData, not into the buffer.
        /// </summary>
        public void WriteData(Byte[] pData, Int32 offset, Int32 length)
        {
            m_data.Position = m_dataWriteOffset;
            m_data.Write(pData, offset, length);
            m_dataWriteOffset += length;
        }

        /// <summary>
        /// Takes the first length bytes of pData.
        /// </summary>
        public void WriteData(Byte[] pData, Int32 length)
        {
            m_data.Position = m_dataWriteOffset;
            m_data.Write(pData, 0, length);
            m_dataWriteOffset += length;
        }

        // 读数据
        public SByte ReadInt8()
        {
            // Every fixed-size read follows this pattern. If fewer than length bytes remain, it
            // returns 0 (false for booleans) and leaves the read offset where it was, so a short
            // buffer and a stored zero look the same. Example: Length 10, offset 7, ReadInt32
            // needs 4; 11 > 10, so it returns 0 and the offset stays 7.
            Int32 length = 1;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return (SByte)aRet[0];
        }

        public Byte ReadUInt8()
        {
            Int32 length = 1;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return aRet[0];
        }

        public Int16 ReadInt16()
        {
            Int32 length = 2;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return BitConverter.ToInt16(aRet, 0);
        }

        public UInt16 ReadUInt16()
        {
            Int32 length = 2;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return BitConverter.ToUInt16(aRet, 0);
        }

        public Int32 ReadInt32()
        {
            Int32 length = 4;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return BitConverter.ToInt32(aRet, 0);
        }

        public UInt32 ReadUInt32()
        {
            Int32 length = 4;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return BitConverter.ToUInt32(aRet, 0);
        }

        /// <summary>
        /// Reads at an absolute position without moving the read offset. It checks only that Pos is
        /// not past Length; with fewer than 4 bytes after Pos, the missing bytes stay zero in the
        /// result.
        /// </summary>
        public UInt32 ReadUInt32ByPos(Int32 Pos)
        {
            Int32 length = 4;
            if (Pos > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = Pos;
            m_data.Read(aRet, 0, length);
            return BitConverter.ToUInt32(aRet, 0);
        }

        public Int64 ReadInt64()
        {
            Int32 length = 8;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return BitConverter.ToInt64(aRet, 0);
        }

        public UInt64 ReadUInt64()
        {
            Int32 length = 8;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return BitConverter.ToUInt64(aRet, 0);
        }

        public Single ReadFloat()
        {
            Int32 length = 4;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return BitConverter.ToSingle(aRet, 0);
        }

        public Double ReadDouble()
        {
            Int32 length = 8;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return 0;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            return BitConverter.ToDouble(aRet, 0);
        }

        public Boolean ReadBoolean()
        {
            Int32 length = 1;
            if (m_dataReadOffset + length > m_data.Length)
            {
                return false;
            }
            Byte[] aRet = new Byte[length];
            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length);
            m_dataReadOffset += length;
            // Any nonzero byte reads as true.
            return BitConverter.ToBoolean(aRet, 0);
        }

        /// <summary>
        /// Reads the layout that Write(String) produces: a 4-byte count of UTF-16 units including
        /// the terminator, then count*2 bytes.
        /// </summary>
        public String ReadString()
        {
            Int32 count = ReadInt32();
            // The count is already consumed at this point, even when an empty string is returned.
            if (count <= 0) return String.Empty;

            // Rejects counts that would run past the end. For example, 6 bytes left allows a count
            // of at most 3.
            if (count > (m_data.Length - m_dataReadOffset) / 2)
            {
                return String.Empty;
            }
            // Decodes all but the 2 terminator bytes, then steps over those as well. Example: "ab"
            // has count 3 and length 6; 4 bytes are decoded and the offset moves by 6. An empty
            // string has count 1 and decodes 0 bytes.
            Int32 length = count * 2;
            Byte[] aRet = new Byte[length - 2];

            m_data.Position = m_dataReadOffset;
            m_data.Read(aRet, 0, length - 2);
            m_dataReadOffset += length;
            return Encoding.Unicode.GetString(aRet);
        }

        // 写数据
        public void Write(SByte v)
        {
            Byte[] data = new Byte[1];
            data[0] = (Byte)v;
            m_data.Position = m_dataWriteOffset;
            m_data.Write(data, 0, 1);
            m_dataWriteOffset += 1;
        }

        public void Write(Byte v)
        {
            Byte[] data = new Byte[1];
            data[0] = v;
            m_data.Position = m_dataWriteOffset;
            m_data.Write(data, 0, 1);
            m_dataWriteOffset += 1;
        }

        /// <summary>
        /// Each numeric Write goes through BitConverter, so multi-byte values use the host's byte
        /// order, matching the Read methods on the same kind of host.
        /// </summary>
        public void Write(Int16 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        public void Write(UInt16 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        public void Write(Int32 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        public void Write(UInt32 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        public void Write(Int64 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        public void Write(UInt64 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        public void Write(Single v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        public void Write(Double v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        public void Write(Boolean v)
        {
            // BitConverter writes a bool as a single byte, 1 or 0.
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            m_dataWriteOffset += bytes.Length;
        }

        /// <summary>
        /// Layout: an Int32 count equal to the UTF-16 byte length / 2 + 1, then the encoded units,
        /// then two zero bytes. Example: "ab" gives count 3, 4 bytes, then 0, 0, for 10 bytes in
        /// all.
        /// </summary>
        public void Write(String v)
        {
            Byte[] bytes = Encoding.Unicode.GetBytes(v);
            Write(bytes.GetLength(0) / 2 + 1);
            m_data.Position = m_dataWriteOffset;
            m_data.Write(bytes, 0, bytes.Length);
            // The terminator is written straight to the stream, so the offset is advanced for it
            // by hand below.
            m_data.WriteByte(0);
            m_data.WriteByte(0);
            m_dataWriteOffset += bytes.Length + 2;
        }

        /// <summary>
        /// GetBuffer returns the stream's internal array, which may be longer than the data. Only
        /// the first GetAllDataSize bytes are valid, and a write that grows the stream past its
        /// capacity replaces the array.
        /// </summary>
        public Byte[] GetData()
        {
            return m_data.GetBuffer();
        }
    }

    public class MxNwkPacket : MxBuffer
    {
        // Flag 标示
        public enum MxNwkPacketFlag : Int32
        {
            NPF_HAS_ID = 0x00000001,
            NPF_HAS_ORDER = 0x00000002,
            NPF_HAS_TS = 0x00000004,
            /// <summary>
            /// SetPacketEncryptFlag and GetPacketEncryptFlag work on this bit, 0x8.
            /// </summary>
            NPF_IS_ENCRYPT = 0x00000008,
            NPF_MAX = 0x00000009,
        }

        /// <summary>
        /// Seven 4-byte fields: size, flag word, ID, user ID, character ID, token and result.
        /// </summary>
        public const Int32 _HeadSize = 28;
        /// <summary>
        /// Messages end after the character ID and have no token or result.
        /// </summary>
        public const Int32 _HeadSizeForMsg = 20;

        /// <summary>
        /// The packet type is stored in byte 7, the last byte of this 4-byte flag word, so the
        /// flags and the type share one word.
        /// </summary>
        public const Int32 _FlagPos = 4;
        public const Int32 _IDPos = 8;               // ID或Order
        public const Int32 _UserIDPos = 12;
        public const Int32 _CharacterIDPos = 16;
        /// <summary>
        /// Token and result exist only in request and ack headers; in a message these bytes are
        /// already payload.
        /// </summary>
        public const Int32 _TokenPos = 20;
        public const Int32 _ResultPos = 24;

        public const Int32 _DataPos = 28;
        public const Int32 _DataPosForMsg = 20;
        public const Int32 _MaxSize = 0x1000000;     // largest accepted packet (16 MB); a longer size drops the connection

        // packet type
        public enum MxNwkPacketType : Int32
        {
            NPT_DEFAULT = 0x00000000,
            NPT_MESSAGE = 0x00000001,
            NPT_REQUEST = 0x00000002,
            NPT_ACK = 0x00000003,
            NPT_MAX,
        };

        // game server packet ids; each equals the NetProtocol key its reply is parsed under
        public enum SvrPacketIDs : Int32
        {
            ID_AVATAR_GATHER_STORAGE = 0x6400004A, // EVENT_MGS_GET_GATHERSTORAGE_TO_TRIBE
            ID_AVATAR_GATHER_ALL_STORAGE = 0x6400004B, // EVENT_MGS_GET_ALLGATHERSTORAGE_TO_TRIBE
            ID_BUY_GOODS = 0x6400004C, // EVENT_MGS_FINISH_GOODS_PURCHASE
            ID_BUY_GOODS_DIAMOND = 0x6400004D, // EVENT_MGS_FINISH_GOODS_PURCHASEWITHDIAMOND
            ID_USE_STORAGE_AND_DIAMOND = 0x6400004E, // EVENT_MGS_USE_TRIBE_STORAGEWITHDIAMOND
            ID_PK_OTHER_TRIBE = 0x6400004F, // EVENT_MGS_GET_TRIBE_TO_PK
            ID_USE_BUILDING_STORAGE = 0x64000050, // EVENT_MGS_USE_BUILDINGINST_STORAGE
            ID_REMOVE_PRODUCT_QUEUE = 0x64000051, // EVENT_MGS_REMOVE_REDUCEITEMPRODUCEQUEUE
            ID_WARRIOR_PRODUCE_COUNT = 0x64000052, // EVENT_MGS_ADD_AVATARINSTPRODUCEDCOUNT
            ID_COMBAT_INST_CREATE = 0x64000053, // EVENT_MGS_CREATE_COMBATINST
            ID_COMBAT_INST_FINISH = 0x64000054, // EVENT_MGS_FINISH_COMBATINST
            ID_COMBAT_INST_GET = 0x64000055, // EVENT_MGS_GET_COMBATINST
            ID_ACTION_INST_CREATE = 0x64000056, // EVENT_MGS_CREATE_ACTIONINST
            ID_ACTION_INST_GET = 0x64000057, // EVENT_MGS_GET_ACTIONINST
            ID_TRIBE_NAME_CHANGE = 0x64000058, // EVENT_MGS_CHANGE_TRIBEINSTNAME
            ID_COMBAT_SET_DEFAULT_WARRIORS = 0x6400005A, // EVENT_MGS_UPDATE_COMBAT_AVATARINSTS
            ID_TASK_INST_FINISH = 0x6400005B, // EVENT_MGS_FINISH_TASKINST
            ID_TASK_INST_GET_BY_ID = 0x6400005C, // EVENT_MGS_GET_TASKINST
            ID_MISSION_INST_CREATE = 0x6400005D, // EVENT_MGS_CREATE_MISSIONINST
            ID_MISSION_INST_GET_BY_ID = 0x6400005E, // EVENT_MGS_GET_MISSIONINST
            ID_MISSION_ADD_FIN_COUNT = 0x6400005F, // EVENT_MGS_ADD_MISSIONINST_FINISHCOUNT
            ID_MISSION_CHANGE_STEPS = 0x64000060, // EVENT_MGS_CHANGE_MISSIONINSTSTEP
            ID_MISSION_GET_REWARD = 0x64000061, // EVENT_MGS_GET_MISSIONINSTREWARD
            ID_FARM_INST_WEED = 0x64000062, // EVENT_MGS_DO_FARMINSTWEEDS
            ID_AVATAR_INST_STUDY_SKILL = 0x64000063, // EVENT_MGS_STUDY_AVATARINSTSKILL
            ID_AVATAR_INST_FORGET_SKILL = 0x64000064, // EVENT_MGS_FORGET_AVATARINSTSKILL
            ID_AVATAR_INST_RESET_SKILL_TREE = 0x64000065, // EVENT_MGS_RESET_AVATARINSTSKILLTREE
        }

        /// <summary>
        /// These fields are not part of the bytes: the remote identity, the channel ID and ReqEvent
        /// live only on this object.
        /// </summary>
        MxNwkAddressIP RemoteIP;
        UInt32 RemoteType;
        UInt32 RemoteID;

        Int32 ChannelID;

        public AutoResetEvent ReqEvent;
        /// <summary>
        /// Leaves the buffer empty. On a buffer shorter than the header, the header getters return
        /// 0 for missing bytes, because the read leaves the zeroed array as it was.
        /// </summary>
        public MxNwkPacket()
        {

        }

        /// <summary>
        /// Writes a zeroed header of the size for this type, which also puts the write offset at
        /// the start of the payload, then stamps the type byte. For NPT_DEFAULT no header is
        /// written: setting the type at position 7 grows the stream to 8 zeroed bytes while the
        /// write offset stays at 0.
        /// </summary>
        public MxNwkPacket(MxNwkPacketType packetType)
        {
            switch (packetType)
            {
                case MxNwkPacketType.NPT_MESSAGE:
                    {
                        Byte[] bHead = new Byte[20];
                        for (int i = 0; i < 20; i++)
                        {
                            bHead[i] = 0;
                        }
                        WriteData(bHead);
                    }
                    break;
                case MxNwkPacketType.NPT_REQUEST:
                    {
                        Byte[] bHead = new Byte[28];
                        for (int i = 0; i < 28; i++)
                        {
                            bHead[i] = 0;
                        }
                        WriteData(bHead);
                    }
                    break;
                case MxNwkPacketType.NPT_ACK:
                    {
                        Byte[] bHead = new Byte[28];
                        for (int i = 0; i < 28; i++)
                        {
                            bHead[i] = 0;
                        }
                        WriteData(bHead);
                    }
                    break;
            }

            SetPacketType((Byte)packetType);
        }

        /// <summary>
        /// Returns the whole word, type byte included; on a little-endian host the type is its most
        /// significant byte.
        /// </summary>
        public UInt32 GetPacketFlag()
        {
            Int32 length = 4;
            Byte[] aRet = new Byte[length];
            m_data.Position = _FlagPos;
            m_data.Read(aRet, 0, length);
            return BitConverter.ToUInt32(aRet, 0);
        }

        /// <summary>
        /// Holds an ID or an order number; the connecter's handshake sets it to 1.
        /// </summary>
        public UInt32 GetPacketID()
        {
            Int32 length = 4;
            Byte[] aRet = new Byte[length];
            m_data.Position = _IDPos;
            m_data.Read(aRet, 0, length);
            return BitConverter.ToUInt32(aRet, 0);
        }

        /// <summary>
        /// Header setters write in place at fixed positions and leave the read and write offsets
        /// alone. Each Read or Write call resets Position from its own offset, so the two never
        /// clash.
        /// </summary>
        public void SetPacketID(UInt32 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = _IDPos;
            m_data.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Byte 7 holds the type; see _FlagPos.
        /// </summary>
        public Byte GetPacketType()
        {
            Byte[] aRet = new Byte[1];
            m_data.Position = 7;
            m_data.Read(aRet, 0, 1);
            return aRet[0];
        }

        public void SetPacketType(Byte v)
        {
            Byte[] bytes = new Byte[1];
            bytes[0] = v;
            m_data.Position = 7;
            m_data.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// User ID and character ID are present in every packet type, messages included.
        /// </summary>
        public Int32 GetPacketUserID()
        {
            Int32 length = 4;
            Byte[] aRet = new Byte[length];
            m_data.Position = _UserIDPos;
            m_data.Read(aRet, 0, length);
            return BitConverter.ToInt32(aRet, 0);
        }

        public void SetPacketUserID(Int32 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = _UserIDPos;
            m_data.Write(bytes, 0, bytes.Length);
        }

        public Int32 GetPacketCharacterID()
        {
            Int32 length = 4;
            Byte[] aRet = new Byte[length];
            m_data.Position = _CharacterIDPos;
            m_data.Read(aRet, 0, length);
            return BitConverter.ToInt32(aRet, 0);
        }

        public void SetPacketCharacterID(Int32 v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = _CharacterIDPos;
            m_data.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Message packets have no token field, so -1 is returned instead of reading payload bytes.
        /// </summary>
        public Int32 GetPacketToken()
        {
            if (GetPacketType() == (Byte)MxNwkPacketType.NPT_MESSAGE)
            {
                return -1;
            }

            Int32 length = 4;
            Byte[] aRet = new Byte[length];
            m_data.Position = _TokenPos;
            m_data.Read(aRet, 0, length);
            return BitConverter.ToInt32(aRet, 0);
        }

        /// <summary>
        /// Ignored for message packets, where these bytes belong to the payload.
        /// </summary>
        public void SetPacketToken(Int32 v)
        {
            if (GetPacketType() == (Byte)MxNwkPacketType.NPT_MESSAGE)
            {
                return;
            }

            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = _TokenPos;
            m_data.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The channel ID is kept only on the object, not in the header.
        /// </summary>
        public Int32 GetPacketChannelID()
        {
            return ChannelID;
        }

        public void SetPacketChannelID(Int32 v)
        {
            ChannelID = v;
        }

        /// <summary>
        /// Returns 0 for message packets, which have no result field.
        /// </summary>
        public UInt32 GetPacketResult()
        {
            if (GetPacketType() == (Byte)MxNwkPacketType.NPT_MESSAGE)
            {
                return 0;
            }

            Int32 length = 4;
            Byte[] aRet = new Byte[length];
            m_data.Position = _ResultPos;
            m_data.Read(aRet, 0, length);
            return BitConverter.ToUInt32(aRet, 0);
        }

        public void SetPacketResult(UInt32 v)
        {
            if (GetPacketType() == (Byte)MxNwkPacketType.NPT_MESSAGE)
            {
                return;
            }

            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = _ResultPos;
            m_data.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads and rewrites the whole flag word, which keeps the other bits and the type byte.
        /// Example: a word of 0x01000000 with v true becomes 0x01000008; clearing ANDs with
        /// 0xFFFFFFF7 and drops only bit 0x8.
        /// </summary>
        public void SetPacketEncryptFlag(Boolean v)
        {
            UInt32 flag = GetPacketFlag();
            if (v)
            {
                flag |= 0x00000008;
            }
            else
            {
                flag &= 0xFFFFFFF7;
            }
            SetPacketFlag(flag);
        }

        /// <summary>
        /// True when bit 0x8 is set, whatever the other bits are.
        /// </summary>
        public Boolean GetPacketEncryptFlag()
        {
            UInt32 flag = GetPacketFlag();
            if ((flag & 0x00000008) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetRemoteType(UInt32 v)
        {
            RemoteType = v;
        }

        public UInt32 GetRemoteType()
        {
            return RemoteType;
        }

        public void SetRemoteID(UInt32 v)
        {
            RemoteID = v;
        }

        public UInt32 GetRemoteID()
        {
            return RemoteID;
        }

        public void SetRemoteIP(MxNwkAddressIP v)
        {
            RemoteIP = v;
        }

        public MxNwkAddressIP GetRemoteIP()
        {
            return RemoteIP;
        }

        /// <summary>
        /// Writes the current total length, header included, into bytes 0 to 3. Call it after the
        /// last payload write, because later writes grow the length again. Example: a message with
        /// 8 payload bytes stores 28.
        /// </summary>
        public void SetPacketRealSize()
        {
            Byte[] bytes = BitConverter.GetBytes(GetRealSize());
            m_data.Position = 0;
            m_data.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Returns the stored size field, which differs from GetRealSize if the data changed after
        /// SetPacketRealSize.
        /// </summary>
        public UInt32 GetPacketRealSize()
        {
            Int32 length = 4;
            Byte[] aRet = new Byte[length];
            m_data.Position = 0;
            m_data.Read(aRet, 0, length);
            return BitConverter.ToUInt32(aRet, 0);
        }

        public UInt32 GetRealSize()
        {
            return (UInt32)m_data.Length;
        }

        /// <summary>
        /// Payload length is the total length minus this type's header size. Example: a 28-byte
        /// message gives 8.
        /// </summary>
        public UInt32 GetRealDataSize()
        {
            return (UInt32)(m_data.Length - GetDataPos());
        }

        /// <summary>
        /// Default and unknown types count as having no header, so the whole buffer is treated as
        /// data.
        /// </summary>
        public UInt32 GetDataPos()
        {
            switch ((MxNwkPacketType)GetPacketType())
            {
                case MxNwkPacketType.NPT_MESSAGE:
                    {
                        return _DataPosForMsg;
                    }
                case MxNwkPacketType.NPT_REQUEST:
                    {
                        return _DataPos;
                    }
                case MxNwkPacketType.NPT_ACK:
                    {
                        return _DataPos;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Private, so callers change flags only through SetPacketEncryptFlag.
        /// </summary>
        void SetPacketFlag(uint v)
        {
            Byte[] bytes = BitConverter.GetBytes(v);
            m_data.Position = _FlagPos;
            m_data.Write(bytes, 0, bytes.Length);
        }
    };
}
