/*
 * Wraps one socket, exchanging length-prefixed packets through asynchronous receive and send
 * calls. Each receive completion appends bytes to a per-channel cache, cuts out every complete
 * frame, and issues the next receive only once the cache has been processed, so at most one
 * receive is outstanding. Until a packet with ID 1 arrives the channel stays uninitialized; that
 * packet completes the handshake and moves the channel from the manager's temporary list into its
 * channel map. After that, frames go to the channel observer's OnRecvPacket. Socket errors and
 * peer closes remove the channel from the manager and dispose it, and disposal closes the socket
 * and reports OnDisConnected.
 */
using System;
using System.Threading;
using System.Net.Sockets;
 
namespace MxNetwork
{
/// <summary>
/// Connection data shared by reference: the channel keeps this object, and GetChannelDesc returns
/// it without copying.
/// </summary>
public	class	MxNwkChannelDesc
	{
		public	MxNwkAddressIP	Local;				// 本地的IP地址
		public	MxNwkAddressIP	Remote;				// 远端的IP地址

		public	uint	SizeRecvBuffer;				// 系统接收缓冲大小
		public	int	hChannel;					// CMxNwkChannel 句柄
		public	int	hListener;					// 在 CMxNwkListener 声明的句柄
		public	bool	IsEncrypt;					// 是否加密传输
		public	uint	LocalType;					// 接收端的模块类型，方便传输时使用回调函数得到接收端的exe模块类型
		public	uint	LocalID;					    // 接收端服务器的ID号，方便传输时使用回调函数得到接收端的ID

		public	uint	RemoteType;					// 发送端的模块类型，方便传输时使用回调函数得到发送端的exe模块类型
		public	uint	RemoteID;					// 发送端服务器的ID号，方便传输时使用回调函数得到发送端的ID

		public	MxNwkConnecter	ConnectorID;    // 链接者ID

		public	bool	IsClient;					// 是否是Client
		/// <summary>
		/// Compared in UpdateTmpChannels with seconds derived from DateTime.Now ticks, so it must
		/// use those units.
		/// </summary>
		public	long	CreateTimeSec;				// 临时的链接，参与临时链接的管理。创建的时间

		/// <summary>
		/// Holds a ChannelProcessState value as an int so it can be changed with
		/// Interlocked.Exchange.
		/// </summary>
		public	int	State;						// 通道状态

		//枚举值表示通道当前正在进行的操作
		public enum ChannelProcessState
		{
			CPS_UNINIT,						//还没有初始化
			CPS_EXCHANGE_ENCRYPE_KEY,		//正在交换加密密钥
			CPS_HASINIT,					//已经完成初始化
			PS_MAX							//非法的操作
		};

		public System.Net.Sockets.Socket Sock;

		public	MxNwkChannelDesc()
		{
			hChannel = -1;
			hListener = -1;
			IsEncrypt = false;
			LocalType = 0;
			LocalID = 0;
			RemoteType = 0;
			RemoteID = 0;
			IsClient = false;
			CreateTimeSec = 0;
			State = (int)ChannelProcessState.CPS_UNINIT;

			ConnectorID = null;
		}

		/// <summary>
		/// Copies every field except the socket, which stays null, and the connecter, which is
		/// reset to null.
		/// </summary>
		public MxNwkChannelDesc(MxNwkChannelDesc t)
		{
			Local = t.Local;
			Remote = t.Remote;
			SizeRecvBuffer = t.SizeRecvBuffer;
			hChannel = t.hChannel;
			hListener = t.hListener;
			IsEncrypt = t.IsEncrypt;
			LocalType = t.LocalType;
			LocalID = t.LocalID;
			RemoteType = t.RemoteType;
			RemoteID = t.RemoteID;
			IsClient = t.IsClient;
			CreateTimeSec = t.CreateTimeSec;
			State = t.State;
			ConnectorID = null;
		}
	} ;

	public class MxNwkChannel : IDisposable
	{
		public MxNwkChannelDesc m_pDesc;
		private MxNwkObsChannel m_pObserver;

		/// <summary>
		/// Carries the buffer and owning channel from a BeginReceive or BeginSend call to its
		/// completion callback.
		/// </summary>
		internal class AsyncState
		{
			public readonly byte[] buffer;
			public readonly int offset, size;
			public readonly MxNwkChannel channel;
			public AsyncState(MxNwkChannel channel)
			{
				this.channel = channel;
			}
			public AsyncState(byte[] buffer, int offset, int size, MxNwkChannel channel)
			{
				this.buffer = buffer;
				this.offset = offset;
				this.size = size;
				this.channel = channel;
			}
		}
		//构造函数
		public MxNwkChannel()
		{
            // The callbacks are bound once here so each receive and send can reuse the same
            // delegates.
            onReceived = this.ReportRecvDataComplete;
            onSend = this.ReportSendDataComplete;
		}
        private readonly AsyncCallback onReceived;
        void PostRecv(MxNwkChannel channel)
        {
            try
            {
                // A new 10 KB buffer for every receive; its bytes are copied into m_cachePacket
                // when the receive completes.
                var buffer = new byte[10*1024];

                channel.m_pDesc.Sock.BeginReceive(buffer, 0, buffer.Length,
                     System.Net.Sockets.SocketFlags.None, onReceived
                    , new AsyncState(
                            buffer /*async 状态一起通讯的buffer*/
                            , 0, buffer.Length, channel /*通信通道*/
                         ));

            }
            catch (SocketException)
            {
                // A socket failure while posting the receive drops the channel from the manager
                // and disposes it if it was registered.
                MxNwkChannel pServerChannel = MxNetworkManager.GetInstance().RemoveChannel(channel.m_pDesc.hChannel);
                if (pServerChannel != null)
                    pServerChannel.Dispose();
            }
        }

        readonly AsyncCallback onSend;
        void PostSend(byte[] buffer, int offset, int size, MxNwkChannel channel)
        {
            try
            {
                channel.m_pDesc.Sock.BeginSend(buffer, offset, size, System.Net.Sockets.SocketFlags.None, onSend,
                                                  new AsyncState(  buffer,  offset,  size,  channel ));
            }
            catch (SocketException)
            {
                MxNwkChannel pServerChannel = MxNetworkManager.GetInstance().RemoveChannel(channel.m_pDesc.hChannel);
                if (pServerChannel != null)
                    pServerChannel.Dispose();
            }
        }
		//创建函数
		public bool Create(MxNwkChannelDesc pDesc/*方便访问的通道内的数据的指针*/, MxNwkObsChannel pObs/*自定义回调指针*/)
		{
            // Only stores the descriptor and observer; receiving starts with FirstRecv.
            m_pDesc = pDesc;
			m_pObserver = pObs;		
            return true;
		}

		//发送消息消息
		public bool	SendMsg(MxNwkPacket pMsg)
		{
			return SendPacket(pMsg);
		}

		//发送请求
		public bool	SendRequest(MxNwkPacket pRequest, MxToken pAct, int overtimeSec)
		{
			//  加入到服务器的请求集合
			
			pRequest.SetPacketToken( MxNetworkManager.GetInstance().GenRequestTokenID() );
			// The request is registered before it is sent, so an ack that arrives quickly still
			// finds it in the pending table.
			MxNetworkManager.GetInstance().AddSendRequest(pRequest, pAct);
			
			return SendPacket(pRequest);
		}

		//发送回复
		public bool	SendAck(MxNwkPacket pAck)
		{
			return SendPacket(pAck);
		}

		//发送数据包
		public bool	SendPacket(MxNwkPacket pPkt)
		{
			// Sets the size the packet reports before it is sent; that size is then used as the
			// byte count to send.
			pPkt.SetPacketRealSize();
            PostSend( pPkt.GetData(), 0, (int)pPkt.GetRealSize(), this );

			// Returns true once the send is posted; send failures surface later in the catch
			// blocks or the completion callback.
			return true;
		}

		//回调数据包指针
		public bool	CallOnRecvPacket(int hChannel, MxNwkPacket pPkt)
		{
			return true;
		}

		//释放本身占用的资源
		//删除要置为0
        public void Dispose()
        {
          
            // The socket reference doubles as the disposed flag: only the call that finds it
            // non-null closes it and notifies the observer, with a reason code of 0.
            if (m_pDesc.Sock != null)
            {
                m_pDesc.Sock.Close();
                m_pDesc.Sock = null;
                //通知接口回调
                if (m_pObserver != null)
                    m_pObserver.OnDisConnected(m_pDesc.hChannel, 0, m_pDesc.LocalType, m_pDesc.LocalID, m_pDesc.RemoteType, m_pDesc.RemoteID, m_pDesc.Remote.GetIP());
            }
        }

		//处理IO完成端口的回调
        private void ReportRecvDataComplete(IAsyncResult asyncResult)
        {
            var state = asyncResult.AsyncState as AsyncState;

            try
            {
                // A null socket means the channel was disposed while this receive was pending, so
                // the completion is ignored and no new receive is posted.
                if (m_pDesc.Sock != null)
                {
                    int bc = m_pDesc.Sock.EndReceive(asyncResult);
                    if (bc > 0)
                    {
                        // Appends only the bytes actually received; a frame can span several
                        // receives or share one with other frames.
                        m_cachePacket.WriteData(state.buffer, bc);
                        // Frames are cut only while more than four unread bytes are cached, enough
                        // to read the 4-byte length at the read offset.
                        while (m_cachePacket.GetWriteOffset() - m_cachePacket.GetReadOffset() > 4)
                        {
                            // The length covers the whole frame including this prefix, which is
                            // why values below 4 are rejected.
                            var size = m_cachePacket.ReadUInt32ByPos(m_cachePacket.GetReadOffset())/*sizeof(4bytes)*/;
                            // An impossible length leaves no way to find the next frame boundary,
                            // so the channel is closed.
                            if (size < 4u || size > MxNwkPacket._MaxSize)
                            {
                                //包长度不合法，断开连接
                                MxNwkChannel pBadChannel = MxNetworkManager.GetInstance().RemoveChannel(state.channel.m_pDesc.hChannel);
                                if (pBadChannel != null)
                                    pBadChannel.Dispose();
                                return;
                            }
                            // Partial frame: leave it cached and wait. For example, with 30 unread
                            // bytes and a length of 20, one frame is cut and 10 bytes remain; if
                            // those 10 announce 50, the loop stops here.
                            if ((size) > (m_cachePacket.GetWriteOffset() - m_cachePacket.GetReadOffset()))
                                break;

                            var packet = new MxNwkPacket();
                            packet.WriteData(m_cachePacket.GetData(), m_cachePacket.GetReadOffset(), (int)size);
                            packet.SetPacketChannelID(m_pDesc.hChannel);

                            // Moves the new packet's read position to its body, so the ReadUInt32
                            // calls below read payload rather than header.
                            packet.SetReadOffset( (int)packet.GetDataPos());

                            // Consumes the frame from the cache before any callback, so a callback
                            // that closes the channel leaves the cache consistent.
                            m_cachePacket.SetReadOffset(m_cachePacket.GetReadOffset() + (int)size);

                            // Handshake phase: only a packet with ID 1 is accepted before the
                            // channel counts as initialized.
                            if (m_pDesc.State == (int)MxNwkChannelDesc.ChannelProcessState.CPS_UNINIT)
                            {
                                uint nPacketID = packet.GetPacketID();
                                if (nPacketID == 1u)
                                {
                                    //如果是客户端
                                    if (m_pDesc.IsClient)
                                    {
                                        // A client receives ID 1 as the server's confirmation and
                                        // has nothing to read from it.
                                        System.Threading.Interlocked.Exchange(ref m_pDesc.State, (int)MxNwkChannelDesc.ChannelProcessState.CPS_HASINIT);
                                    }
                                    else
                                    {
                                        //获取远端的exe类型和ID。为了不同的exe可以通过回调函数拼入硬包
                                        //returns stored value 32 bit unsigned integer
                                        m_pDesc.RemoteType = packet.ReadUInt32();

                                        //returns stored value 32 bit unsigned integer
                                        m_pDesc.RemoteID = packet.ReadUInt32();

                                        //返回确认信息
                                        System.Threading.Interlocked.Exchange(ref m_pDesc.State, (int)MxNwkChannelDesc.ChannelProcessState.CPS_HASINIT);
                                        // The server confirms with its own ID 1 message carrying a
                                        // single 0, which the client side then treats as the
                                        // confirmation above.
                                        MxNwkPacket pkt = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_MESSAGE);
                                        pkt.SetPacketID(1u);
                                        pkt.Write(0u);
                                        SendMsg(pkt);
                                    }

                                    // Promotion: the channel leaves the temporary list, so
                                    // UpdateTmpChannels will no longer expire it, and becomes
                                    // reachable by handle.
                                    MxNetworkManager.GetInstance().RemoveTmpChannel(this);
                                    MxNetworkManager.GetInstance().AddChannel(this);
                                    m_pObserver.OnConnected(m_pDesc.hChannel, m_pDesc.LocalType, m_pDesc.LocalID, m_pDesc.RemoteType, m_pDesc.RemoteID, m_pDesc.Remote.GetIP());
                                    // Frames that arrived with the handshake in the same receive
                                    // are handled in this pass.
                                    continue; // 继续处理缓存中剩余的数据，循环结束后再向服务器拿取数据。
                                }
                                else
                                {
                                    // Any other packet before the handshake ends processing
                                    // without posting another receive, so the channel stops
                                    // reading and stays on the temporary list until it expires.
                                    return;
                                }
                            }
                            else
                            {
                                if (m_pObserver != null)
                                {
                                    // Stamps the peer's identity from the descriptor so handlers
                                    // need not look up the channel.
                                    packet.SetRemoteType(m_pDesc.RemoteType);
                                    packet.SetRemoteID(m_pDesc.RemoteID);
                                    packet.SetRemoteIP(m_pDesc.Remote);
                                    //通知逻辑层的接口回调
                                    m_pObserver.OnRecvPacket(m_pDesc.hChannel, packet);
                                    // The observer may have closed the channel during the
                                    // callback; the cache then must not be touched or another
                                    // receive posted.
                                    if (m_pDesc.Sock == null)
                                        return;
                                }
                            }
                        }
                        // Leftover partial bytes are copied into a fresh packet starting at offset
                        // 0, so the cache cannot keep growing with consumed data.
                        if (m_cachePacket.GetReadOffset() < m_cachePacket.GetWriteOffset())
                        {
                            var newPacket = new MxNwkPacket();
                            newPacket.WriteData(m_cachePacket.GetData(), m_cachePacket.GetReadOffset(), m_cachePacket.GetWriteOffset() - m_cachePacket.GetReadOffset());
                            m_cachePacket = newPacket;
                        }
                        else
                        {
                            m_cachePacket.SetReadOffset(0);
                            m_cachePacket.SetWriteOffset(0);
                        }

                        //继续向服务器请求数据
                        PostRecv(this);
                    }
                    else //连接断开
                    {
                        // Zero bytes means the peer closed the connection.
                        MxNwkChannel pServerChannel = MxNetworkManager.GetInstance().RemoveChannel(state.channel.m_pDesc.hChannel);
                        if (pServerChannel != null)
                            pServerChannel.Dispose();
                    }
                }
            }
            catch (ObjectDisposedException)
            { }
            catch (SocketException)
            {
                // A socket error during the receive is handled like a peer close.
                MxNwkChannel pServerChannel = MxNetworkManager.GetInstance().RemoveChannel(state.channel.m_pDesc.hChannel);
                if (pServerChannel != null)
                    pServerChannel.Dispose();
            }

        }

        private void ReportSendDataComplete(IAsyncResult asyncResult)
        {
            var state = asyncResult.AsyncState as AsyncState;
            try
            {
                if (m_pDesc.Sock != null)
                {
                    // Completes the send; only SocketException is handled here, which removes and
                    // disposes the channel.
                    state.channel.m_pDesc.Sock.EndSend(asyncResult);
                }
            }
            catch (SocketException)
            {
                MxNwkChannel pServerChannel = MxNetworkManager.GetInstance().RemoveChannel(state.channel.m_pDesc.hChannel);
                if (pServerChannel != null)
                    pServerChannel.Dispose();
            }
        }

		//统一调用接收包的过程
		private void ReportDisconnected()
		{
            PostRecv(this);
		}

		public MxNwkChannelDesc GetChannelDesc()
		{
			return m_pDesc;
		}

		public MxNwkObsChannel GetChannelObserver()
		{
			return m_pObserver;
		}

        //枚举值是用来表示数据包解析的类型
        public enum OprateType
        {
            OTIO_POSTED_RECV,
            OTIO_POSTED_SEND
        };

        //枚举值表示操作当前的状态
        public enum ProcessState
        {
            PS_PROCESSING,      //正在操作进行过程中
            PS_COMPLETION,      //操作已经完成
            PS_MAX				//非法的操作
        };

		//接收第一个硬包
		public bool	FirstRecv()
		{
			// Starts the receive loop; the handshake packet is handled in the receive callback.
			PostRecv(this);
			return true;
		}

        /// <summary>
        /// Per-channel reassembly buffer; the receive callback is its only user, and with one
        /// receive outstanding at a time it is not touched concurrently.
        /// </summary>
        MxNwkPacket m_cachePacket = new MxNwkPacket();
    };
}
