/*
 * Keeps the app's news and purchase links from the cloud content service in memory and reports
 * changes through messenger messages. The constructor registers itself as the static Instance and
 * starts a background task that loads news first, then purchase links. GetLastNews refills
 * newsList with the items that match the app, platform and version, saves each to MemoryStorage
 * and raises the new, important and critical flags. SetNewsRead and SetAllNewsRead mark items read
 * in memory and in storage, then recompute or clear those flags. Flag changes are announced with a
 * "CMSNewsChanged" message, and a finished news load with "NewsLoaded".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using CallaRen;
using CallaRen.Data;
using PriraFen.Resources.Localization;
using CallaRen.CloudConnection;
using CallaRen.Helper;
using CallaRen.Models;
using CallaRen.Services;
using WCloud.Client.CMS.Models;
using WCloud.Client.Models;

namespace PriraFen.Services
{
    public class CMSService
    {
        MemoryStorage mStorage;
        WCloud.Client.WCloudClient cloudClient;
        List<CMSNewV2> newsList;
        public static CMSService Instance { get; private set; }

        /// <summary>
        /// Starts as Connecting. GetLastNews sets it to Connected when it finishes without an
        /// exception, even if the reply was null or empty, and to Failed when it throws.
        /// </summary>
        public ChatServerState ConnectState = ChatServerState.Connecting;
        public bool HasNews { get; set; }
        public bool HasImportantNews { get; set; }
        public ObservableCMSNewsV2 LastImportantNews { get; private set; }
        public bool HasCriticalNews { get; set; }
        public ObservableCMSNewsV2 LastCriticalNews { get; private set; }

        List<CMSPurchaseLinkV1> purchaseLinkV1s;
        public CMSService()
        {
            // Each construction overwrites Instance, so the last CMSService created is the one
            // other code reaches.
            Instance = this;
            mStorage = MemoryStorage.Instance;
            cloudClient = CloudConnectionService.Instance.cloudClient;
            HasNews = false;
            HasImportantNews = false;
            HasCriticalNews = false;
            LastImportantNews = null;
            LastCriticalNews = null;
            newsList = new List<CMSNewV2>();
            purchaseLinkV1s = new List<CMSPurchaseLinkV1>();
            // Not awaited, so the constructor returns before any data arrives and GetNewList can
            // return an empty list at first. GetLastNews catches its own exceptions, so
            // GetPurchaseList still runs after a failed news load.
            _ = Task.Run(async () =>
            {
                try
                {
                    await GetLastNews();
                    await GetPurchaseList();
                }
                catch (Exception ex)
                {
                    LogService.Instance?.SendExceptionLog($"Error in news background task: {ex}");
                }
            });
        }

        /// <summary>
        /// Returns the field itself, so callers see later Clear and Add calls made by GetLastNews.
        /// </summary>
        public List<CMSNewV2> GetNewList() { return newsList; }

        /// <summary>
        /// Only the first item with a matching NewsID is changed. The storage call runs even when
        /// no item in the list matches.
        /// </summary>
        public async Task SetNewsRead(int newsId)
        {
            try
            {
                foreach (var item in newsList)
                {
                    if (item.NewsID == newsId)
                    {
                        item.isNew = false;
                        break;
                    }
                }
                await mStorage.News_SetReadAsync(newsId);
                UpdateNewState();
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }
        }

        public async Task SetAllNewsRead()
        {
            try
            {
                foreach (CMSNewV2 item in newsList)
                {
                    item.isNew = false;
                    await mStorage.News_SetReadAsync(item.NewsID);
                }

                HasNews = false;
                HasImportantNews = false;
                LastImportantNews = null;
                HasCriticalNews = false;
                LastCriticalNews = null;
                SetNotificationChanged();
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }
        }

        /// <summary>
        /// Recomputes HasNews and the important flags from scratch. LastImportantNews ends up as
        /// the last unread important item in list order. The critical flags are not touched here,
        /// so critical news stays flagged until SetAllNewsRead.
        /// </summary>
        void UpdateNewState()
        {
            HasNews = false;
            HasImportantNews = false;
            LastImportantNews = null;
            foreach (var item in newsList)
            {
                if (item.isNew)
                {
                    HasNews = true;

                    // Prefix test: a type such as "ImportantUpdate" also counts as important.
                    if (item.NewsType != null && item.NewsType.StartsWith("Important"))
                    {
                        HasImportantNews = true;
                        LastImportantNews = GetObservableCMSNews(item);
                    }
                }
            }
            SetNotificationChanged();
        }

        public async Task GetLastNews()
        {
            try
            {
                CloudResponse<CMSResponseData> response = await cloudClient.CMS.GetLastNews(LocalizationResourceManager.Instance.GetWebLangName());

                if (response != null && response.SerialObj != null)
                {
                    CMSResponseData responseData = response.SerialObj;

                    if (responseData != null)
                    {
                        // The list is cleared only when the reply has at least one item, so an
                        // empty reply keeps the previous news.
                        if (responseData.data.Count > 0)
                        {
                            newsList.Clear();
                        }
                        foreach (CMSNewItem item in responseData.data)
                        {
                            // Items for another app or device are dropped without being saved or
                            // listed.
                            if(CMSHelper.AppNameMatched(item.attributes.AppName) && CMSHelper.PlatformMatched(item.attributes.Device))
                            {
                                bool isCritical = item.attributes.NewsType != null
                                    && item.attributes.NewsType.StartsWith("Critical");
                                // Critical items skip the minimum-version check. Other items pass
                                // when MiniVersion is empty or CMSHelper.VersionMatched accepts
                                // it.
                                if (isCritical || string.IsNullOrEmpty(item.attributes.MiniVersion) || CMSHelper.VersionMatched(item.attributes.MiniVersion))
                                {
                                    // NewsDate holds only the date part of createdAt, formatted as
                                    // year-month-day.
                                    item.attributes.NewsTime = Convert.ToDateTime(item.attributes.createdAt);
                                    item.attributes.NewsDate = item.attributes.NewsTime.ToString("yyyy-MM-dd");

                                    // A true result from storage raises HasNews and sends a change
                                    // message. A false result marks the item read in memory, so it
                                    // does not count toward HasNews in UpdateNewState.
                                    if (await mStorage.News_SaveAsync(item.attributes))
                                    {
                                        HasNews = true;
                                        SetNotificationChanged();
                                        if (item.attributes.NewsType != null && item.attributes.NewsType.StartsWith("Important"))
                                        {
                                            HasImportantNews = true;
                                            LastImportantNews = GetObservableCMSNews(item.attributes);
                                        }
                                    }
                                    else
                                    {
                                        item.attributes.isNew = false;
                                    }
                                    // The critical flags are set whether or not the item was newly
                                    // saved. With several critical items, the last one in reply
                                    // order is kept.
                                    if (isCritical)
                                    {
                                        HasCriticalNews = true;
                                        LastCriticalNews = GetObservableCMSNews(item.attributes);
                                    }

                                    newsList.Add(item.attributes);
                                }
                            }
                        }
                    }
                }

                ConnectState = ChatServerState.Connected;
                // Sent after every load that does not throw, so listeners can refresh even when
                // nothing changed.
                WeakReferenceMessenger.Default.Send<GlobalMessage, string>(new GlobalMessage("NewsLoaded", "", 0, 0), "NewsLoaded");
            }
            catch (Exception ex)
            {
                ConnectState = ChatServerState.Failed;
                LogService.Instance.SendExceptionLog(ex.ToString());
            }
        }

        /// <summary>
        /// Builds a new object from the current field values, so later changes to news.isNew are
        /// not reflected in it.
        /// </summary>
        public ObservableCMSNewsV2 GetObservableCMSNews(CMSNewV2 news)
        {
            return new ObservableCMSNewsV2()
            {
                NewsID = news.NewsID,
                NewsType = news.NewsType,
                NewsTitle = news.NewsTitle,
                NewsDetail = news.NewsDetail,
                IsNew = news.isNew,
                NewsDate = news.NewsDate,
                Locale = news.locale,
                DType = news.Device,
                MiniVersion = news.MiniVersion,
            };
        }

        /// <summary>
        /// Every change goes out under the "CMSNewsChanged" token, so only recipients registered
        /// with that token receive it.
        /// </summary>
        void SetNotificationChanged()
        {
            WeakReferenceMessenger.Default.Send<GlobalMessage, string>(new GlobalMessage("Changed", "", 0, 0), "CMSNewsChanged");
        }

        public async Task GetPurchaseList()
        {
            try
            {
                CloudResponse<CMSPurchaseResponseData> response = await cloudClient.CMS.GetPurchaseInfos(LocalizationResourceManager.Instance.GetWebLangName());

                if (response != null && response.SerialObj != null && response.SerialObj.data != null)
                {
                    List<CMSPurchaseLinkItem> items = response.SerialObj.data;
                    // The links are replaced only when the reply carries data; on failure or a
                    // null reply the previous links remain.
                    // Replaced under a lock, so GetPurchaseLink never reads the list half filled.
                    lock (purchaseLinkV1s)
                    {
                        purchaseLinkV1s.Clear();
                        foreach (var item in items)
                        {
                            purchaseLinkV1s.Add(item.attributes);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Instance.SendExceptionLog(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the first link whose PageName equals pageName exactly, by case-sensitive string
        /// equality, or null when none matches or the links have not loaded yet. The lock matches
        /// the one in GetPurchaseList.
        /// </summary>
        public CMSPurchaseLinkV1 GetPurchaseLink(string pageName)
        {
            lock (purchaseLinkV1s)
            {
                foreach (var item in purchaseLinkV1s)
                {
                    if (item.PageName == pageName)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
    }
}
