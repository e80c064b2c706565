 
/*
 * A plain record describing a connection: the target IP string and port, an encryption flag, and
 * the local and remote type and ID pairs, all set once by the constructor.
 */
namespace MxNetwork
{
public	class	MxNwkConnecterDesc
{
	//m_IP 关于链接者的ip、port、本地类型、本地ID、远程类型、远程ID的描述初始化
	public string m_IP;
	public int m_Port;
	public bool m_IsEncrypt;
	public uint m_LocalType;
	public uint m_LocalID;
	public uint m_RemoteType;
	public uint m_RemoteID;

	public MxNwkConnecterDesc(string IP, int Port, bool IsEncrypt, uint LocalType, uint LocalID, uint RemoteType, uint RemoteID)
    {
        m_IP		= IP;
		m_Port = Port;
		m_IsEncrypt = IsEncrypt;
		m_LocalType = LocalType;
		m_LocalID	= LocalID;
		m_RemoteType= RemoteType;
		m_RemoteID	= RemoteID;
    }
}
}
