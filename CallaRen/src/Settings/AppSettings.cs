using System;

namespace CallaRen.Settings
{
    /// <summary>
    /// Shared settings read by the app's service clients. Members other than ImageCacheValidity and
    /// the lookup addresses are const, so their values are compiled into every assembly that
    /// references them and a change needs those assemblies rebuilt.
    /// </summary>
    public class AppSettings
    {
        public const string HttpAuthTokenKey = "Authorization";
        /// <summary>
        /// Key under which the door sign-in token is passed, kept apart from the standard
        /// Authorization header key above.
        /// </summary>
        public const string doorParaAuthTokenKey = "doorToken";
        /// <summary>
        /// The socket and HTTPS addresses point at the same host; changing one without the other
        /// sends socket and request traffic to different servers.
        /// </summary>
        public const string IotWsBaseUrl = "wss://devicecloud.example";
        public const string IotBaseUrl = "https://devicecloud.example";
        public const string GalleryBaseUrl = "https://modelhub.example/gallery";
        public const string ModelingBaseUrl = "https://modelhub.example/modeling";
        public const string ModelingBaseUrlV1 = "https://modelhub.example/modeling-service";
        public const string DoorBaseUrl = "https://auth.printcloud.example";
        public const string SlicingBaseUrl = "https://modelhub.example/slicing-service";
        public const string AIBaseUrl = "https://aigc.printcloud.example";
        public const string ChatBaseUrl = "https://msg.printcloud.example";
        public const string ChatWsBaseUrl = "wss://msg.printcloud.example";
        public const string AppleNativeClientId = "com.example.printcloud";
        /// <summary>
        /// Unlike the const entries around it, this is a mutable static field, so it
        /// can be reassigned at run time and the new lifetime applies to every later reader.
        /// </summary>
        public static TimeSpan ImageCacheValidity = TimeSpan.FromDays(7);
        /// <summary>
        /// Public-address lookups: the first, the fallback tried when the first fails, and the
        /// location service the address is appended to.
        /// </summary>
        public static string IPLookupUrl = "https://download.sample-vendor.example/ip.php";
        public static string IPLookupFallbackUrl = "http://203.0.113.10/ip.php";
        public static string IPLocationBaseUrl = "https://ipapi.co/";
        public const string AppName = "BRINELOR";
        public const string CMSBaseUrl = "https://cms.printcloud.example";
        public const string CMSToken = "YOUR_CMS_TOKEN";
        public const string ApplicationName = "brinelor";
        public const string Organization = "organization_brinelor";
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string ClientSecret = "YOUR_CLIENT_SECRET";
        public const string LoginRedirectUri = "http://203.0.113.10:8000/brinelor";

        /// <summary>
        /// Chat API identifier for SDK direct chat channel
        /// </summary>
        public const string ChatApiInboxIdentifier = "YOUR_CHAT_INBOX_IDENTIFIER";
        /// <summary>
        /// The website token for campaigns.
        /// </summary>
        public const string ChatCampaignsToken = "YOUR_CHAT_CAMPAIGNS_TOKEN";

        // 三方登录
        public const string ThirdPartyAuthRedirectUrl = "https://auth.printcloud.example/mobile-auth/callback";

        /// <summary>
        /// Domain and storefront token are used as a pair and should be changed together.
        /// </summary>
        public const string ShopifyDomain = "printstore-test.myshopify.example";
        public const string ShopifyStorefrontToken = "YOUR_SHOPIFY_STOREFRONT_TOKEN";

        /// <summary>
        /// 应用回调 scheme（用于授权回跳）
        /// </summary>
        public const string AppCallbackScheme = "com.example.printcloud";

        /// <summary>
        /// Google Sign-In Client ID for Web application OAuth 2.0
        /// </summary>
        public const string GoogleWebClientId = "YOUR_GOOGLE_WEB_CLIENT_ID.apps.googleusercontent.com";

        /// <summary>
        /// Google Sign-In Client ID for Android application
        /// </summary>
        public const string GoogleAndroidClientId = "YOUR_GOOGLE_ANDROID_CLIENT_ID.apps.googleusercontent.com";

        /// <summary>
        /// Apple Sign in with Apple - Services ID for web/JS flow
        /// </summary>
        public const string AppleWebClientId = "com.example.printcloud.auth";
    }
}
