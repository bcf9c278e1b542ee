namespace Services
{
    /// <summary>
    /// Shared services. shareSdk is set by LoginAndShareManager.setShareSdk.
    /// </summary>
    public class ManagerCenter
    {
        public static cn.sharesdk.unity3d.ShareSDK shareSdk;
    }
}
