/*
 * Keeps per-page load and refresh flags for three pages and wraps the MonkeyCache file-based
 * Barrel cache behind one lazily created shared instance. Each page follows the same cycle:
 * NeedLoad reports true until the page calls its SetIsLoaded method, and SetNeedRefresh makes it
 * true again. Refresh requests for the Create and Home pages also drop their cached entry, so the
 * next load has to fetch fresh data. The cache helpers all go through Barrel.Current and default
 * to a 30-day expiry.
 */
using MonkeyCache.FileStore;

namespace CallaRen.Services
{
    public class DataRefreshService
    {
        // 单例实现
        private static DataRefreshService _instance;
        private static readonly object _lock = new object();

        public static DataRefreshService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // The second check inside the lock stops two threads that both passed the
                        // outer check from each creating an instance.
                        if (_instance == null)
                        {
                            _instance = new DataRefreshService();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Used by Add whenever the caller passes no expiry.
        /// </summary>
        private readonly TimeSpan _defaultExpiration = TimeSpan.FromDays(30);

        /// <summary>
        /// Sets the Barrel application id only when none is set yet, so an id assigned elsewhere is
        /// kept; this runs before any cache helper here touches Barrel.Current.
        /// </summary>
        private DataRefreshService()
        {
            _createPageIsLoaded = false;
            _createPageNeedRefresh = false;

            _homePageIsLoaded = false;

            // 添加应用程序 ID
            if (string.IsNullOrEmpty(Barrel.ApplicationId))
                Barrel.ApplicationId = "PriraFenCache";
        }

   #region Create页面

        private bool _createPageIsLoaded;
        private bool _createPageNeedRefresh;
        /// <summary>
        /// True on first visit or after a refresh request: a fresh instance gives true,
        /// SetCreatePageIsLoaded makes it false, and SetCreatePageNeedRefresh makes it true again.
        /// </summary>
        public bool CreatePageNeedLoad() => !_createPageIsLoaded || _createPageNeedRefresh;
        public void SetCreatePageIsLoaded()
        {
            _createPageIsLoaded = true;
            _createPageNeedRefresh = false;
        }
        public void SetCreatePageNeedRefresh()
        {
            _createPageNeedRefresh = true;

            // 删除缓存数据
            Remove("creative_groups");
        }

        #endregion


        #region AIGCList页面

        private bool _aigcListPageIsLoaded;
        private bool _aigcListPageNeedRefresh;

        public bool AigcListPageNeedLoad() => !_aigcListPageIsLoaded || _aigcListPageNeedRefresh;
        public void SetAigcListPageIsLoaded()
        {
            _aigcListPageIsLoaded = true;
            _aigcListPageNeedRefresh = false;
        }
        /// <summary>
        /// Unlike the Create and Home pages, no cache entry is removed here.
        /// </summary>
        public void SetAigcListPageNeedRefresh() => _aigcListPageNeedRefresh = true;

        #endregion

        #region 主页页面

        private bool _homePageIsLoaded;
        private bool _homePageNeedRefresh;
        public bool HomePageNeedLoad() => !_homePageIsLoaded || _homePageNeedRefresh;
        public void SetHomePageIsLoaded()
        {
            _homePageIsLoaded = true;
            _homePageNeedRefresh = false;
        }
        public void SetHomePageNeedRefresh()
        {
            _homePageNeedRefresh = true;

            // 删除缓存数据
            Remove("home_categories");
        }

        #endregion



        public void Add<T>(string key, T item, TimeSpan? expireIn = null)
        {
            // 使用 Current 属性而不是 Create 方法
            Barrel.Current.Add(key, item, expireIn ?? _defaultExpiration);
        }

        public T Get<T>(string key)
        {
            // 使用 Current 属性而不是 Create 方法
            return Barrel.Current.Get<T>(key);
        }

        /// <summary>
        /// Returns true whether or not the key was present.
        /// </summary>
        public bool Remove(string key)
        {
            // 使用 Current 属性而不是 Create 方法
            Barrel.Current.Empty(key);
            return true;
        }

        public void EmptyAll()
        {
            // 使用 Current 属性而不是 Create 方法
            Barrel.Current.EmptyAll();
        }

        public bool Exists(string key)
        {
            // 使用 Current 属性而不是 Create 方法
            return Barrel.Current.Exists(key);
        }

        /// <summary>
        /// A missing key counts as expired, so true means there is nothing usable to read.
        /// </summary>
        public bool IsExpired(string key)
        {
            // 使用 Current 属性而不是 Create 方法
            return !Barrel.Current.Exists(key) || Barrel.Current.IsExpired(key);
        }
    }
}
