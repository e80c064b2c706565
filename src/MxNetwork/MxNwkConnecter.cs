/*
 * Opens an outgoing TCP connection asynchronously and, once it succeeds, wraps the socket in an
 * MxNwkChannel. Create parses the address, builds an IPv4 socket and posts BeginConnect.
 * ConnectEnd runs on completion, records the state change and calls CreateChannel. CreateChannel
 * copies the local and remote identities into the channel description, starts receiving, sends a
 * first message with the local type and ID, and hands the channel to the network manager's
 * temporary list. Failed connects are retried on the same endpoint until a counter reaches ten,
 * and then the connecter observer is told.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace MxNetwork
{
    public class MxNwkConnecter : IDisposable
    {

        /// <summary>
        /// Created once in the constructor, so every BeginConnect, retries included, passes the
        /// same callback delegate.
        /// </summary>
        readonly AsyncCallback m_onConnected;

        /// <summary>
        /// Carries the endpoint through BeginConnect so that a failed attempt can be retried with
        /// the same address.
        /// </summary>
        internal class AsyncState
        {
            public readonly IPEndPoint ip;
            public AsyncState(IPEndPoint ip)
            {
                this.ip = ip;
            }
        }

        /// <summary>
        /// Values for m_procConnectState; ConnectEnd sets CNT_CLOSED after a successful connect.
        /// </summary>
        public const int CNT_RUNNING = 0x00000000;
        public const int CNT_REQUEST_CLOSE = 0x00000001;
        public const int CNT_CLOSED = 0x00000002;
        public const int CNT_MAX = 0x00000003;

        /// <summary>
        /// Values for m_connectState and m_connectStatePrev; ConnectEnd sets CS_CONNECT once
        /// EndConnect succeeds.
        /// </summary>
        public const int CS_NONE = 0x00000000;
        public const int CS_CONNECT = 0x00000001;
        public const int CS_DISCONNECT = 0x00000002;
        public const int CS_FAILD = 0x00000003;
        public const int CS_MAX = 0x00000004;

        // 连接者定义 
        protected MxNwkConnecterDesc m_Desc;
        protected MxNwkObsConnecter m_ObsConnecter;
        protected MxNwkObsChannel m_ObsChannel;

        protected Int32 m_ChannelHandle;
        protected Boolean m_IsReconnect;
        protected Socket m_sockConnecter;

        /// <summary>
        /// Updated with Interlocked.Exchange because ConnectEnd runs on an I/O completion thread,
        /// not on the thread that called Create.
        /// </summary>
        protected Int32 m_connectState;
        protected Int32 m_connectStatePrev;

        protected Int32 m_procConnectState;
        protected Int32 m_procWorkerState;
        /// <summary>
        /// Counts failed attempts since the last success or the last reported failure, and is reset
        /// to 0 in both cases.
        /// </summary>
        public Int32 m_reconnectTimes;

        public MxNwkConnecter()
        {
            m_onConnected = ConnectEnd;
        }

        /// <summary>
        /// IPAddress.Parse throws FormatException on a malformed m_IP before any socket exists, and
        /// the socket is IPv4 only. The method returns true as soon as the connect is posted;
        /// success or failure is known only later, in ConnectEnd.
        /// </summary>
        public virtual Boolean Create(MxNwkConnecterDesc Desc, MxNwkObsConnecter ObsConnecter, MxNwkObsChannel ObsChannel, Boolean IsReconnect)
        {
            m_Desc = Desc;
            m_ObsConnecter = ObsConnecter;
            m_ObsChannel = ObsChannel;
            m_IsReconnect = IsReconnect;

            IPAddress ip = IPAddress.Parse(m_Desc.m_IP);
            IPEndPoint ep = new IPEndPoint(ip, m_Desc.m_Port);

            //打开一个Socket，并指定地址族类型 为：IP协议，套接字类型 ：是字节流，传输协议：TCP
            m_sockConnecter = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            //开始执行异步连接
            PostConnect(ep);

            return true;
        }

        void ConnectEnd(IAsyncResult asyncResult)
        {
            var state = asyncResult.AsyncState as AsyncState;
            try
            {
                // The field is read once into a local because Dispose sets it to null. Null here
                // means the connecter was disposed, so the completion is ignored.
                Socket sock = m_sockConnecter;
                if (sock == null)
                {
                    return;
                }
                // Throws SocketException if the connect failed, which sends control to the retry
                // branch below.
                sock.EndConnect(asyncResult);

                SetConnectState(CS_CONNECT);
                SetConnectProcState(CNT_CLOSED);

                // The channel gets a fresh handle from the manager, and Remote holds only the
                // configured IP string.
                MxNwkChannelDesc cDesc = new MxNwkChannelDesc();
                cDesc.hChannel = MxNetworkManager.GetInstance().AssignChannelHandle();
                cDesc.Sock = sock;
                cDesc.Remote = new MxNwkAddressIP(m_Desc.m_IP);
                CreateChannel(cDesc);

                // Reset after success so that a later failure starts a fresh count of attempts.
                m_reconnectTimes = 0;

            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
                // Example: the first connect fails, the count becomes 1 and a retry is posted.
                // Failures two to nine retry the same way. The tenth failure makes the count 10,
                // so OnConnectFailed is called and the count returns to 0: ten attempts in all.
                m_reconnectTimes++;
                if (m_reconnectTimes < 10)
                {
                    PostConnect(state.ip);
                    Console.WriteLine("Reconnect, IP:{0}!", state.ip.ToString());
                }
                else
                {
                    m_ObsConnecter.OnConnectFailed();
                    m_reconnectTimes = 0;
                }
            }
        }

        /// <summary>
        /// Every attempt, first or retry, goes through here, with the endpoint stored in AsyncState
        /// for ConnectEnd.
        /// </summary>
        void PostConnect(IPEndPoint EndPoint)
        {
            m_sockConnecter.BeginConnect(EndPoint, m_onConnected, new AsyncState(EndPoint));
        }

        /// <summary>
        /// The socket is closed before the field is cleared. A late ConnectEnd therefore either
        /// sees null and returns, or has EndConnect throw ObjectDisposedException, which is
        /// swallowed.
        /// </summary>
        public void Dispose()
        {
            if (m_sockConnecter != null)
            {
                m_sockConnecter.Close();
                m_sockConnecter = null;
            }
        }

        /// <summary>
        /// Returns false at the first step that fails; only a failed Create disposes the new
        /// channel.
        /// </summary>
        private Boolean CreateChannel(MxNwkChannelDesc pDesc)
        {
            MxNwkChannel pChl = new MxNwkChannel();
            pDesc.IsEncrypt = m_Desc.m_IsEncrypt;
            pDesc.LocalType = m_Desc.m_LocalType;
            pDesc.LocalID = m_Desc.m_LocalID;
            pDesc.RemoteType = m_Desc.m_RemoteType;
            pDesc.RemoteID = m_Desc.m_RemoteID;
            pDesc.IsClient = true;

            // 时间
            TimeSpan curTime = new TimeSpan(DateTime.Now.Ticks);
            // Counts seconds from DateTime's zero point in local time, not from the Unix epoch:
            // the tick count divided by 10,000,000.
            pDesc.CreateTimeSec = (long)curTime.TotalSeconds;

            // Links the channel back to the connecter handle held by the observer.
            pDesc.ConnectorID = m_ObsConnecter.Handle;

            if (!pChl.Create(pDesc, m_ObsChannel))
            {
                pChl.Dispose();
                return false;
            }
            // Remembers which channel this connecter produced.
            m_ChannelHandle = pDesc.hChannel;

            // The channel's first receive is posted before the handshake message is sent.
            if (!pChl.FirstRecv())
            {
                return false;
            }

            // 发送本地类型和ID
            MxNwkPacket msgSend = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_MESSAGE);
            // Handshake: a message packet with ID 1 whose payload is the local type followed by
            // the local ID, written after the 20-byte message header.
            msgSend.SetPacketID(1);
            msgSend.Write(pDesc.LocalType);
            msgSend.Write(pDesc.LocalID);

            if (!pChl.SendMsg(msgSend))
            {
                return false;
            }

            // 临时管理
            MxNetworkManager.GetInstance().AddTmpChannel(pChl);

            return true;
        }

        public Int32 GetConnectState()
        {
            return m_connectState;
        }

        /// <summary>
        /// Sets the current and previous state to the same value, so no transition is recorded.
        /// </summary>
        public void ResetAllConnectState(Int32 state)
        {
            System.Threading.Interlocked.Exchange(ref m_connectStatePrev, state);
            System.Threading.Interlocked.Exchange(ref m_connectState, state);
        }

        /// <summary>
        /// Moves the current state into m_connectStatePrev first. The two exchanges are separate
        /// steps, not one atomic update.
        /// </summary>
        public void SetConnectState(Int32 state)
        {
            System.Threading.Interlocked.Exchange(ref m_connectStatePrev, m_connectState);
            System.Threading.Interlocked.Exchange(ref m_connectState, state);
        }

        public Int32 GetConnectProcState()
        {
            return m_procConnectState;
        }

        public void SetConnectProcState(Int32 state)
        {
            System.Threading.Interlocked.Exchange(ref m_procConnectState, state);
        }
    }
}
