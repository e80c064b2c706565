/*
 * Maps numeric error codes to display strings. Init must run once before lookups. It adds eight
 * fixed messages, then adds the name of each DBRetType value whose code is not yet present. A
 * second call throws on the first duplicate Add. GetErrorString returns a fixed not-found text for
 * any id missing from the table, including every id before Init runs.
 */
using System.Collections.Generic;
using System;

public class NetworkDefine
{
	public enum ErrorCode : int
	{
		UserNameExists = 1694498823,
		UserNameNotExists = 1694498817,
		PasswordNotRight = 1694498818,
		PhoneIdentifierNotExists = 1694498819
	}
	
	public enum Node : int
	{
		LoginServer = 101,
		GameServer = 100,
		GameClient = 73
	}
	
	public static Dictionary<int, string> ErrorStrings = new Dictionary<int, string>();

	public static string GetErrorString(int id) {
		if (ErrorStrings.ContainsKey(id)) {
			return ErrorStrings [id];
		} else {
			return "ErrorCode Not Found!";
		}
	}

	public static void Init() {
		ErrorStrings.Add ((int)1694498817, "账号不存在");
		ErrorStrings.Add ((int)1694498818, "密码不正确");
		ErrorStrings.Add ((int)1694498819, "游戏版本不正确");
		ErrorStrings.Add ((int)1694498820, "账号不能为空");
		ErrorStrings.Add ((int)1694498821, "密码不能为空");
		ErrorStrings.Add ((int)1694498822, "不存在该token");
		ErrorStrings.Add ((int)1694498823, "账号已存在");
		ErrorStrings.Add ((int)1694498824, "账号格式不正确");
		
		foreach (ErrorCode et in Enum.GetValues(typeof(DBRetType))) {
			int code = (int)et;
			
			if (!ErrorStrings.ContainsKey (code)) {
				ErrorStrings.Add(code, et.ToString());
			}
		}
	}
}
