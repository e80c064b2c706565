// Stand-in for the AnySDK plug-in: no channel, no platform login, payments answer unpaid, analytics record nothing.
using System.Collections.Generic;

namespace anysdk
{
    public static class AnySDK
    {
        // "0" is the id of a build that belongs to no channel (Common.IsChannelVersion).
        public static string getChannelId()
        {
            return "0";
        }
    }

    public static class AnySDKUser
    {
        public delegate void LoginSuccessHandler(string token, string uid);
        public delegate void LoginHandler();
        public delegate void FlagHandler(bool flag);

        public static event LoginSuccessHandler OnAnySDKLoginSuccess;
        public static event LoginHandler OnAnySDKLoginFail;
        public static event LoginHandler OnAnySDKLoginNoNeed;
        public static event FlagHandler OnAnySDKEnterPlatform;
        public static event FlagHandler OnAnySDKSwitchAccount;

        // No platform login is offered: a login attempt fails at once.
        public static void login()
        {
            if (OnAnySDKLoginFail != null)
                OnAnySDKLoginFail();
        }

        public static bool isFunctionSupported(string functionName)
        {
            return false;
        }

        // No platform function is supported; asking for the platform reports that it was not entered.
        public static void callFunction(string functionName)
        {
            if (functionName == "enterPlatform" && OnAnySDKEnterPlatform != null)
                OnAnySDKEnterPlatform(false);
        }
    }

    public static class AnySDKIAP
    {
        public delegate void PayHandler(string msg);

        public static event PayHandler OnAnySDKPaySuccess;
        public static event PayHandler OnAnySDKPayFail;

        // Set only by tests: payments then answer paid. The program never sets it.
        public static bool TestPaysAsPaid;

        public static void payForProduct(Dictionary<string, string> productInfo)
        {
            string id;
            productInfo.TryGetValue("Product_Id", out id);
            if (TestPaysAsPaid)
            {
                if (OnAnySDKPaySuccess != null)
                    OnAnySDKPaySuccess(id);
            }
            else if (OnAnySDKPayFail != null)
                OnAnySDKPayFail(id);
        }
    }

    // Analytics go nowhere: every call records nothing.
    public static class AnySDKAnalytics
    {
        public static void logError(string errorId, string message) { }
        public static void logTimedEventBegin(string eventId) { }
        public static void logTimedEventEnd(string eventId) { }
        public static void startSession() { }
        public static void stopSession() { }
        public static void setCaptureUncaughtException(bool enabled) { }
    }
}
