/*
 * Holds an IPv4 address as four bytes in Sections. An address is built as the loopback default,
 * from four bytes, as a copy of another address, or by parsing a dotted string. GetIP renders it
 * back as dotted text, and the == and != operators compare the four bytes.
 */
using System;

namespace MxNetwork
{

public	class	MxNwkAddressIP
{
	public	byte[] Sections	= new byte[4];

	//构造一个本机回环IP地址
	public MxNwkAddressIP()
	{
		Sections[0] = 127;
		Sections[1] = 0;
		Sections[2] = 0;
		Sections[3] = 1;

	}
	//构造一个指定的IP地址
	public MxNwkAddressIP(byte b1, byte b2, byte b3, byte b4)
	{
		Sections[0] = b1;
		Sections[1] = b2;
		Sections[2] = b3;
		Sections[3] = b4;
	}

	//构造一个与指定IP地址相同
	public	MxNwkAddressIP(MxNwkAddressIP v)
	{
		Sections[0] = v.Sections[0];
		Sections[1] = v.Sections[1];
		Sections[2] = v.Sections[2];
		Sections[3] = v.Sections[3];
	}

	//构造一个从标准ip地址串中解析出的IP地址
	//此函数不检查，调用者负责保证传入的是绝对合法的ip串
	//不然该函数调用会导致进程出错
	public	MxNwkAddressIP(string v)
	{
		// Convert.ToByte throws on a non-number or on a value above 255, and fewer than four
		// pieces throws when indexing. Pieces after the fourth are ignored, so "10.0.0.1.5" gives
		// 10.0.0.1.
		string[] splits = v.Split('.');
		Sections[0] = Convert.ToByte(splits[0]);
		Sections[1] = Convert.ToByte(splits[1]);
		Sections[2] = Convert.ToByte(splits[2]);
		Sections[3] = Convert.ToByte(splits[3]);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public override bool Equals(System.Object obj)
	{
		return base.Equals(obj);
	}

	//取该地址的字符串。如127.0.0.1
	public	string GetIP()
	{
		return Sections[0].ToString()+"."+Sections[1].ToString()+"."+Sections[2].ToString()+"."+Sections[3].ToString();
	}

	//如果句法无效就返回FALSE
	//严格按照XXX.XXX.XXX.XXX的格式
	public	static bool StrTo(string src, MxNwkAddressIP dest)
	{
		// Exactly four pieces are required, so "192.168.1" returns false. dest is written only
		// after all four pieces parse, so it is unchanged on failure.
		string[] splits = src.Split('.');
		if (splits.Length != 4)
			return false;
		byte b0, b1, b2, b3;
		if (!byte.TryParse(splits[0], out b0) || !byte.TryParse(splits[1], out b1)
			|| !byte.TryParse(splits[2], out b2) || !byte.TryParse(splits[3], out b3))
			return false;
		dest.Sections[0] = b0;
		dest.Sections[1] = b1;
		dest.Sections[2] = b2;
		dest.Sections[3] = b3;
		return	true;
	}

	public	static	bool operator ==(MxNwkAddressIP lhs, MxNwkAddressIP rhs)
	{
		// The same reference, including both null, counts as equal; otherwise a null on one side
		// means unequal.
		if (ReferenceEquals(lhs, rhs))
			return true;
		if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
			return false;
		return (lhs.Sections[0] == rhs.Sections[0] )
				&& (lhs.Sections[1] == rhs.Sections[1] )
				&& (lhs.Sections[2] == rhs.Sections[2] )
				&& (lhs.Sections[3] == rhs.Sections[3] );
	}

	public	static	bool operator	!=(MxNwkAddressIP lhs, MxNwkAddressIP rhs)
	{
		// Both null gives false and one null gives true, the inverse of ==.
		if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
			return !ReferenceEquals(lhs, rhs);
		return (lhs.Sections[0] != rhs.Sections[0] )
				|| (lhs.Sections[1] != rhs.Sections[1] )
				|| (lhs.Sections[2] != rhs.Sections[2] )
				|| (lhs.Sections[3] != rhs.Sections[3] );
	}
}
}
