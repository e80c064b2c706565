/*
 * Keeps one shared registry of live network channels by handle and routes incoming packets to
 * observers registered per packet ID, falling back to a default observer. A channel's SendRequest
 * records each outgoing request under a fresh token through AddSendRequest, and SubmitAck later
 * claims it by that token. The ack is then either handed to a thread blocked in SendSynRequest
 * through m_RecvAcks and the request's event, or passed to an ack observer. Channels still in
 * their opening handshake sit on a separate temporary list until they are promoted with AddChannel
 * or expired by UpdateTmpChannels. The channel map, pending requests, received acks and temporary
 * list each have their own lock.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
 
namespace MxNetwork
{

/// <summary>
/// Single process-wide instance reached through GetInstance; the constructor is private, so the
/// static field below is the only instance.
/// </summary>
public class MxNetworkManager
{

	//通道增量ID
	private int m_ChannelID;
	//通道列表容器
	private Dictionary <int, MxNwkChannel>m_channels = new Dictionary<int, MxNwkChannel>();
	//锁_
	System.Threading.ReaderWriterLockSlim m_ChannelsLock = new System.Threading.ReaderWriterLockSlim();
	//连接者列表
    private System.Collections.ArrayList m_Connecters;
	//侦听者列表
     private System.Collections.ArrayList m_Listeners;

     /// <summary>
     /// Channels accepted but not yet through the handshake; they are not in m_channels, so
     /// handle-based sends cannot reach them.
     /// </summary>
     private List<MxNwkChannel> m_lstForTmpChannels = new List<MxNwkChannel>();

     private object m_LockForTmpChannels = new object();

	//请求增量ID
	private int	m_RequestTokenID;
	//消息通告者缺省接口
	private MxMsgObserver			m_defaultMsgObserver;
	//请求通告者缺省接口
	private MxRequestObserver		m_defaultRequestObserver;
	//回复通告者缺省接口
	private MxAckObserver			m_defaultAckObserver;
    //发送请求列表_
    private class RequestAndToken
    {
        public MxNwkPacket		m_Request;
        public MxToken			m_Token;
    }

    /// <summary>
    /// Pending requests keyed by packet token; an entry lives from AddSendRequest until SubmitAck
    /// or a sync timeout removes it.
    /// </summary>
    private Dictionary<int, RequestAndToken> m_SendRequests = new Dictionary<int, RequestAndToken>();
    
    //发送请求列表锁_
	private object m_LockForSendRequests;
	//缓冲接收的回复列表_
    private Dictionary<int, MxNwkPacket> m_RecvAcks = new Dictionary<int, MxNwkPacket>();
	//缓冲接收的回复列表锁_
	private object	m_LockForRecvAcks;
	//消息接收者列表
	private Dictionary<uint, MxMsgObserver>		m_MsgObservers		= new Dictionary<uint,MxMsgObserver>();
	//请求接收者列表
	private Dictionary<uint, MxRequestObserver>	m_RequestObservers	= new Dictionary<uint,MxRequestObserver>();
	//回复接收者列表
	private Dictionary<uint, MxAckObserver>		m_AckObservers		= new Dictionary<uint,MxAckObserver>();

	//默认回复超时秒数
	private int m_defaultOverTimeSec;

	private MxNetworkManager()
	{
		m_Connecters = new ArrayList();
		m_Listeners = new ArrayList();
		m_LockForSendRequests = new object();
		
		m_LockForRecvAcks = new object();

		// ThreadPool limits are process-wide, so this caps worker threads at 5 and completion-port
		// threads at 2 for everything in the process, including DispatchJob work and socket
		// callbacks.
		System.Threading.ThreadPool.SetMaxThreads(5, 2);
	}

	/// <summary>
	/// A ThreadStatic field initializer runs only on the thread that initializes the class, so
	/// other threads first see null; SendSynRequest creates the event lazily for them.
	/// </summary>
	[ThreadStatic]
	private	static	AutoResetEvent LocalEvent = new AutoResetEvent(false);


	private static readonly MxNetworkManager m_instance = new MxNetworkManager();
	//////////////////////////////////////////////////////////////////////////////////////////
	// 功能：网络管理器的单件方法
	//////////////////////////////////////////////////////////////////////////////////////////
	public static MxNetworkManager GetInstance()
	{
		return m_instance;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：创建侦听
	//	输入：侦听描述、侦听者观察者接口、通道观察者接口
	//	返回：侦听者
	//////////////////////////////////////////////////////////////////////////////////////////
	public MxNwkListener		CreateListener(	MxNwkListenerDesc Desc, MxNwkObsListener ObsListener, MxNwkObsChannel ObsChannel)
	{
		if (Desc == null || ObsListener == null || ObsChannel == null)
		{
			return null;
		}

		MxNwkListener pListener = new MxNwkListener();
		if ( pListener.Create(Desc, ObsListener, ObsChannel) )
		{
			// Gives the listener observer a back-reference to the listener that now serves it.
			ObsListener.Handle = pListener;

			lock (m_Listeners.SyncRoot)
			{
				m_Listeners.Add(pListener);
			}
			return pListener;
		}

		return null;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：创建链接
	//	输入：链接描述、链接者观察者接口、通道观察者接口、是否重连
	//	返回：链接者
	//////////////////////////////////////////////////////////////////////////////////////////
	public MxNwkConnecter	CreateConnecter(	MxNwkConnecterDesc Desc, MxNwkObsConnecter ObsConnecter, MxNwkObsChannel ObsChannel, bool IsReconnect)
	{
		if ( Desc == null || ObsConnecter == null || ObsChannel == null )
		{
			return null;
		}

		MxNwkConnecter pConnecter = new MxNwkConnecter();
		if ( pConnecter.Create(Desc, ObsConnecter, ObsChannel,IsReconnect) )
		{
			ObsConnecter.Handle = pConnecter;
			lock (m_Connecters.SyncRoot)
			{
				m_Connecters.Add(pConnecter);
			}			
			return pConnecter;
		}
		return null;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：关闭通道
	//	输入：通道句柄
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	CloseChannel(int hChannel)
	{
		MxNwkChannel channel = null;
		// The entry is removed under the write lock, but Dispose runs after the lock is released,
		// so the observer's OnDisConnected callback does not run while the write lock is held.
		m_ChannelsLock.EnterWriteLock();
        try
		{

		if (m_channels.TryGetValue(hChannel, out channel) )
		{
			m_channels.Remove(hChannel);
		}
        } finally
        {
            m_ChannelsLock.ExitWriteLock();
	    }

		if (channel != null)
		{			
			channel.Dispose();
			return true;
		}

		return false;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：获得通道描述
	//	输入：通道句柄
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	private bool	GetChannelDesc(int hChannel, ref MxNwkChannelDesc desc)
	{
        // Returns the channel's own descriptor object, so changes the caller makes are seen by the
        // channel.
        m_ChannelsLock.EnterReadLock();
        try
        {
		    MxNwkChannel channel = null;
		    if (m_channels.TryGetValue(hChannel, out channel))
		    {
			    desc = channel.GetChannelDesc();
			    return true;
		    }
		    return false;
        }
        finally
        {
            m_ChannelsLock.ExitReadLock();
    	}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：发送消息
	//	输入：通道句柄、消息指针
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	SendMsg(int hChannel, MxNwkPacket pMsg)
	{
        m_ChannelsLock.EnterReadLock();
        try
        {
		    MxNwkChannel channel = null;
		    if (m_channels.TryGetValue(hChannel, out channel))
		    {
			    return channel.SendMsg(pMsg);
		    }

		    return false;
        }
        finally
        {
            m_ChannelsLock.ExitReadLock();
    	}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：发送请求
	//	输入：通道句柄、请求指针、带有请求的动作（异步发送时有效）、超时时间（秒）
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool SendRequest(int hChannel, MxNwkPacket pRequest, MxToken pAct, int overtimeSec)
	{
        m_ChannelsLock.EnterReadLock();
        try
        {
            MxNwkChannel channel = null;
            if (m_channels.TryGetValue(hChannel, out channel))
            {
                // The channel assigns the token and registers the request before sending, so a
                // quick ack can already be matched.
                return channel.SendRequest(pRequest, pAct, overtimeSec);
            }

            return false;
		}
        finally
        {
            m_ChannelsLock.ExitReadLock();
    	}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：发送请求
	//	输入：通道句柄、请求指针
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	SendRequest(int hChannel, MxNwkPacket pRequest)
	{
		// Passes -1 for the timeout and a null token; the token reaches an ack observer's OnSubmit
		// unchanged.
		return SendRequest(hChannel, pRequest, null, -1);
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：发送请求
	//	输入：通道句柄、请求指针、带有请求的动作（异步发送时有效）
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	SendRequest(int hChannel, MxNwkPacket pRequest, MxToken pAct)
	{
		return SendRequest(hChannel, pRequest, pAct, -1);
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：发送同步请求
	//	输入：通道句柄、请求指针
	//	输出：回复指针
	//	返回：是否成功
	//	说明：在未得到回复或超时之前，回馈调用该函数的线程。导致该函数阻塞
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool SendSynRequest(int hChannel, MxNwkPacket pRequest, ref MxNwkPacket pAck)
	{
		// Needed on any thread other than the one that ran the static initializer, because the
		// ThreadStatic field starts as null there.
		if (LocalEvent == null)
		{
			LocalEvent = new AutoResetEvent(false);
		}
		// Clears a signal left over from an earlier request on this thread, which would otherwise
		// release the wait at once.
		LocalEvent.Reset();
		
		// Set before sending so that SubmitAck sees the event and stores the ack for this thread
		// instead of calling an ack observer.
		pRequest.ReqEvent	= LocalEvent;

		if (!SendRequest(hChannel, pRequest))
		{
			return false;
		}

		// A timeout of -1 makes WaitOne wait without limit, so this overload returns only after
		// the event is set.
		if (LocalEvent.WaitOne(-1, false))
		{
			//接到回复
			RemoveRecvAck(pRequest.GetPacketToken(), ref pAck);
			return true;
		}
		
		//超时
		RemoveSendRequest(  pRequest.GetPacketToken() );
		// On timeout the pending entry is dropped so a late ack is discarded, and a local ack with
		// result 1 and the request's ID, token and channel is returned instead.
		pAck = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_ACK);
		pAck.SetPacketResult( 1u );
		pAck.SetPacketID( pRequest.GetPacketID() );
		pAck.SetPacketToken(pRequest.GetPacketToken());
		pAck.SetPacketChannelID(hChannel);
		return false;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：发送同步请求
	//	输入：通道句柄、请求指针、超时时间（秒）
	//	输出：回复指针
	//	返回：是否成功
	//	说明：在未得到回复或超时之前，回馈调用该函数的线程。导致该函数阻塞
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool SendSynRequest(int hChannel, MxNwkPacket pRequest, ref MxNwkPacket pAck, int SecondTimeOut)
	{
		if (LocalEvent == null)
		{
			LocalEvent = new AutoResetEvent(false);
		}

		LocalEvent.Reset();
		
		pRequest.ReqEvent	= LocalEvent;

		if (!SendRequest(hChannel, pRequest) )
		{
			return false;
		}

		// Seconds become milliseconds, so 5 waits up to 5000 ms before the synthesized ack with
		// result 1 is returned.
		if (LocalEvent.WaitOne((int)SecondTimeOut*1000,false))
		{
			//接到回复
			RemoveRecvAck(pRequest.GetPacketToken(), ref pAck);
			return true;
		}
		
		//超时
		RemoveSendRequest(  pRequest.GetPacketToken() );
		pAck = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_ACK);
		pAck.SetPacketResult(1u);
		pAck.SetPacketID( pRequest.GetPacketID() );
		pAck.SetPacketToken(pRequest.GetPacketToken());
		pAck.SetPacketChannelID(hChannel);
		return false;

	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：发送回复
	//	输入：通道句柄、回复指针
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	SendAck(int hChannel, MxNwkPacket pAck)
	{
        m_ChannelsLock.EnterReadLock();
        try
        {
            MxNwkChannel channel = null;
            if (m_channels.TryGetValue(hChannel, out channel))
            {
                return channel.SendAck(pAck);
            }

        	return false;
        }
        finally
        {
            m_ChannelsLock.ExitReadLock();
    	}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：发送回复
	//	输入：请求指针、回复指针
	//	返回：是否成功
	//	说明：在请求指针中具有发送回复必须的信息
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	SendAck(MxNwkPacket pRequest, MxNwkPacket pAck)
	{
		// Copies the request's ID, token, user ID and character ID so that the peer's SubmitAck
		// can match the ack to its pending request by token.
		pAck.SetPacketID(pRequest.GetPacketID());
		pAck.SetPacketToken(pRequest.GetPacketToken());
		pAck.SetPacketUserID(pRequest.GetPacketUserID());
		pAck.SetPacketCharacterID(pRequest.GetPacketCharacterID());

        m_ChannelsLock.EnterReadLock();
        try
        {
            MxNwkChannel channel = null;
            // The channel comes from the request's channel ID, which the receive path stamps on
            // every packet it frames.
            if (m_channels.TryGetValue(pRequest.GetPacketChannelID(), out channel))
            {
                return channel.SendAck(pAck);
            }

            return false;
        }
        finally
        {
            m_ChannelsLock.ExitReadLock();
    	}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：注册特定消息观察者
	//	输入：消息ID、消息观察者
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	RegMsg(uint id, MxMsgObserver obs)
	{
		// A second registration for the same ID replaces the first; the method always returns
		// true.
		m_MsgObservers[id] = obs;
		return true;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：注册默认消息观察者
	//	输入：消息观察者
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	RegDefaultMsg(MxMsgObserver obs)
	{
		m_defaultMsgObserver = obs;
		return true;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：是否存在消息注册
	//	输入：消息ID
	//	返回：是否存在
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	ExistRegMsg(uint id)
	{
		MxMsgObserver obs = null;
		if ( m_MsgObservers.TryGetValue(id, out obs) )
		{
			return true;
		}

		return false;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：注册特定请求观察者
	//	输入：消息ID、请求观察者
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	RegRequest(uint id, MxRequestObserver	obs)
	{
		m_RequestObservers[id] = obs;
		return true;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：注册默认请求观察者
	//	输入：请求观察者
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	RegDefaultRequest(MxRequestObserver obs)
	{
		m_defaultRequestObserver = obs;
		return true;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：是否存在特定请求观察者
	//	输入：消息ID
	//	返回：是否存在
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	ExistRegRequest(uint id)
	{
		MxRequestObserver obs = null;
		if ( m_RequestObservers.TryGetValue(id, out obs) )
		{
			return true;
		}

		return false;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：注册特定回复观察者
	//	输入：消息ID、回复观察者
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	RegAck(uint id, MxAckObserver obs)
	{
		m_AckObservers[id] = obs;
		return true;
	}
	
	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：注册默认回复观察者
	//	输入：回复观察者
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	RegDefaultAck(MxAckObserver obs)
	{
		m_defaultAckObserver = obs;
		return true;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：是否存在特定回复观察者
	//	输入：消息ID
	//	返回：是否存在
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	ExistRegAck(uint id)
	{
		MxAckObserver obs = null;
		if ( m_AckObservers.TryGetValue(id, out obs) )
		{
			return true;
		}

		return false;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：设置默认回复超时时间
	//	输入：秒数
	//////////////////////////////////////////////////////////////////////////////////////////
	public void	SetDefaultOvertimeSec(int sec)
	{
		// Negative values are clamped, so -5 is stored as 0.
		if (sec < 0)
		{
			m_defaultOverTimeSec = 0;
		}
		else
		{
			m_defaultOverTimeSec = sec;
		}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：获得默认回复超时时间
	//	返回：秒数
	//////////////////////////////////////////////////////////////////////////////////////////
	public int	GetDefaultOvertimeSec()
	{
		return m_defaultOverTimeSec;
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：增加通道
	//	输入：通道指针
	//	返回：是否成功
	//////////////////////////////////////////////////////////////////////////////////////////
	public bool	AddChannel(MxNwkChannel channel)
	{
		m_ChannelsLock.EnterWriteLock();
        try
		{			
            // Keyed by the descriptor's handle; adding a channel with an existing handle replaces
            // the earlier one without disposing it.
            m_channels[channel.GetChannelDesc().hChannel] = channel;
			return true;

        }
        finally
        {
            m_ChannelsLock.ExitWriteLock();
    	}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：移去通道
	//	输入：通道句柄
	//	返回：通道指针
	//////////////////////////////////////////////////////////////////////////////////////////
	public MxNwkChannel	RemoveChannel(int hChannel)
	{
		MxNwkChannel channel = null;
		m_ChannelsLock.EnterWriteLock();
        try
		{
		// Returns null when the handle is unknown, so callers dispose only what they actually
		// removed.
		if (m_channels.TryGetValue(hChannel, out channel))
		{
			m_channels.Remove(hChannel);
		}

		return channel;
        }
        finally
        {
            m_ChannelsLock.ExitWriteLock();
    	}
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：分配增量ID
	//	返回：通道句柄
	//////////////////////////////////////////////////////////////////////////////////////////
	public int	 AssignChannelHandle()
	{
		// Atomic increment from 0, so the first handle issued is 1 and concurrent callers never
		// receive the same value until the int wraps.
		return Interlocked.Increment(ref m_ChannelID);
	}

	//////////////////////////////////////////////////////////////////////////////////////////
	//	功能：生成请求增量ID
	//	返回：请求ID
	//////////////////////////////////////////////////////////////////////////////////////////
	public int	 GenRequestTokenID()
	{
		// Same scheme as channel handles: tokens start at 1 and are unique across threads until
		// wraparound.
		return Interlocked.Increment(ref m_RequestTokenID);
	}
	
	public void AddTmpChannel(MxNwkChannel pChannel)
	{
		lock (m_LockForTmpChannels)
		{
			m_lstForTmpChannels.Add(pChannel);
		}
	}

	public void RemoveTmpChannel(MxNwkChannel pChannel)
	{
		lock (m_LockForTmpChannels)
		{
			for (int i = 0; i < m_lstForTmpChannels.Count; ++i)
			{
				// Matches by channel handle rather than by reference and removes only the first
				// match.
				if (m_lstForTmpChannels[i].m_pDesc.hChannel == pChannel.m_pDesc.hChannel)
				{
					m_lstForTmpChannels.RemoveAt(i);
					break;
				}
			}
		}
	}
	
	public void UpdateTmpChannels()
	{
		// Seconds elapsed since DateTime's zero point in local time; CreateTimeSec must be stored
		// in the same units for the subtraction to give an age.
		TimeSpan TsCurrent = new TimeSpan(System.DateTime.Now.Ticks);
		lock (m_LockForTmpChannels)
		{
			int i = 0;
			while (i < m_lstForTmpChannels.Count)
			{
				// Worked case: created at 1000, checked at 1121, the age is 121, which exceeds
				// 120, so the channel is disposed and dropped.
				if ((long)TsCurrent.TotalSeconds - m_lstForTmpChannels[i].GetChannelDesc().CreateTimeSec > 120) // 120秒
				{
					m_lstForTmpChannels[i].Dispose();
					// The index is not advanced after a removal, because the next item has shifted
					// into slot i.
					m_lstForTmpChannels.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
		}
	}
	public void SubmitMsg(MxNwkPacket pMsg)
	{
		MxMsgObserver obs = null;
		
		// A specific observer for the packet ID takes precedence; with neither a specific nor a
		// default observer the message is dropped.
		if (m_MsgObservers.TryGetValue(pMsg.GetPacketID(), out obs))
		{
			obs.OnSubmit(pMsg);
		}
		else if (m_defaultMsgObserver != null)
		{
			m_defaultMsgObserver.OnSubmit(pMsg);
		}
	}

	public void SubmitRequest(MxNwkPacket pRequest)
	{
		MxRequestObserver obs = null;
		// Same lookup order as SubmitMsg: the ID-specific observer first, then the default, else
		// the request is dropped.
		if(m_RequestObservers.TryGetValue(pRequest.GetPacketID(), out obs))
		{
			obs.OnSubmit(pRequest);
		}
		else if(m_defaultRequestObserver != null)
		{
			m_defaultRequestObserver.OnSubmit(pRequest);
		}
	}

	public void SubmitAck(MxNwkPacket pAck)
	{
		MxNwkPacket		pRequest = null;
		MxToken	pAct = null;
		// Claims and removes the pending request by token; an ack whose request has already timed
		// out or been answered finds nothing and is ignored.
		RemoveSendRequest(pAck.GetPacketToken(), ref pRequest, ref pAct);
		if (pRequest != null)
		{
			if (pRequest.ReqEvent != null)
			{
				// The ack is stored before the event is set, so the woken SendSynRequest thread
				// always finds it in m_RecvAcks.
				AddRecvAck(pAck);
				pRequest.ReqEvent.Set();
			}
			else
			{
				MxAckObserver obs = null;
				// Asynchronous requests: the ack observer is chosen by the ack's packet ID and
				// receives the original request and its token as well.
				if (m_AckObservers.TryGetValue(pAck.GetPacketID(), out obs))
				{
					obs.OnSubmit(pRequest, pAck, pAct);
				}
				else if(m_defaultAckObserver!=null)
				{
					m_defaultAckObserver.OnSubmit(pRequest, pAck, pAct);
				}
			}
		}
	}

	public void AddSendRequest(MxNwkPacket request, MxToken token)
	{
		lock (m_LockForSendRequests)
		{
			RequestAndToken Local = new RequestAndToken();
			Local.m_Request = request;
			Local.m_Token = token;
            // Keyed by the token already set on the request; reusing a token replaces the older
            // entry.
            m_SendRequests[request.GetPacketToken()] = Local;
	    }
	}

	public void RemoveSendRequest(int tokenID, ref MxNwkPacket request, ref MxToken token)
	{
		lock (m_LockForSendRequests)
		{		
			RequestAndToken Local = null;
            if (m_SendRequests.TryGetValue(tokenID, out Local) )
			{
				if (Local != null)
				{
					request = Local.m_Request;
					token = Local.m_Token;
					m_SendRequests.Remove(tokenID);
				}
			}
		}
	}
	public void RemoveSendRequest(int tokenID)
	{
		lock (m_LockForSendRequests)
		{
            // Removing a token that is absent does nothing.
            m_SendRequests.Remove(tokenID);
		}
	}

	public void AddRecvAck(MxNwkPacket Ack)
	{
		lock (m_LockForRecvAcks)
		{
           // The waiter collects it with RemoveRecvAck using the same token.
           m_RecvAcks[Ack.GetPacketToken()] = Ack;
	    }
	}

	public void RemoveRecvAck(int tokenID, ref MxNwkPacket Ack)
	{
		lock (m_LockForRecvAcks)
		{
            // TryGetValue sets Ack to null when the token is absent, so the caller receives null
            // rather than its previous value.
            if ( m_RecvAcks.TryGetValue(tokenID, out Ack) )
			{
                m_RecvAcks.Remove(tokenID);
            }
		}
	}
	public bool ExistSendRequest(int tokenID)
	{
		lock (m_LockForSendRequests)
		{
			RequestAndToken Local = null;
			// An entry counts only if it holds a non-null request record.
			if (m_SendRequests.TryGetValue(tokenID, out Local) )
			{
				if (Local != null)
				{
					return true;
				}
			}
			return false;
		}
	}
	public bool CallOnRecvPacket(int hChannel, MxNwkPacket pPkt)
	{
        m_ChannelsLock.EnterReadLock();
        try
        {
            MxNwkChannel channel = null;
            if (m_channels.TryGetValue(hChannel, out channel))
            {
                // Delegates to the channel found under the read lock.
                return channel.CallOnRecvPacket(hChannel, pPkt);
            }
            return false;
        }
        finally
        {
            m_ChannelsLock.ExitReadLock();
    	}
	}

	public void DispatchJob(WaitCallback callBack, object state)
	{
        // Runs on the process thread pool, whose size is capped by the constructor.
        ThreadPool.QueueUserWorkItem(callBack, state);
	}
}
}
