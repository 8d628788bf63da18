// Stand-in for the AppsFlyer attribution SDK (legacy static API): its calls are accepted and kept.
public static class AppsFlyer
{
    public static string appsFlyerKey;
    public static string appID;

    public static void setAppsFlyerKey(string key) { appsFlyerKey = key; }
    public static void setAppID(string id) { appID = id; }
    public static void init(string key, string callbackObject) { appsFlyerKey = key; }
}
