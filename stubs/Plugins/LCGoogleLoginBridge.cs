// Stand-in for the Google sign-in phone plug-in (LCGoogleLoginBridge). There is no Google account on
// this machine: the account to sign in is given by the settings GOOGLE_ACCOUNT_ID,
// GOOGLE_ACCOUNT_TOKEN, GOOGLE_ACCOUNT_EMAIL and GOOGLE_ACCOUNT_NAME (no photo). Without
// GOOGLE_ACCOUNT_ID, signing in fails. Callbacks are called at once.
using System;

public static class LCGoogleLoginBridge
{
    private static bool loggedIn;

    private static bool HasAccount
    {
        get { return !string.IsNullOrEmpty(Setting("GOOGLE_ACCOUNT_ID")); }
    }

    private static string Setting(string name)
    {
        return Environment.GetEnvironmentVariable(name) ?? string.Empty;
    }

    // The signed-in account's value, else "".
    private static string AccountValue(string name)
    {
        return loggedIn && HasAccount ? Setting(name) : string.Empty;
    }

    public static void InitWithClientID(string clientId)
    {
    }

    public static bool IsLoggedIn()
    {
        return loggedIn && HasAccount;
    }

    public static void LoginUserBasic(Action<bool> callback)
    {
        loggedIn = HasAccount;
        callback?.Invoke(loggedIn);
    }

    public static void LoginUserSilent(Action<bool> callback)
    {
        LoginUserBasic(callback);
    }

    public static void LogoutUser()
    {
        loggedIn = false;
    }

    public static string GSIUserID()
    {
        return AccountValue("GOOGLE_ACCOUNT_ID");
    }

    public static string GSIIDUserToken()
    {
        return AccountValue("GOOGLE_ACCOUNT_TOKEN");
    }

    public static string GSIEmail()
    {
        return AccountValue("GOOGLE_ACCOUNT_EMAIL");
    }

    public static string GSIUserName()
    {
        return AccountValue("GOOGLE_ACCOUNT_NAME");
    }

    public static string GSIPhotoUrl()
    {
        return string.Empty;
    }
}
