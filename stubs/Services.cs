// Stand-ins for Unity's services: Analytics (events are recorded), Advertisements (no ad network: ready after
// Initialize, an ad runs a few seconds of game time, then reports Finished), Post Processing Stack v1 profiles
// (values kept), the SocialPlatforms interfaces, UnityEngine.Networking (imported only) and Unity IAP
// (UnityEngine.Purchasing) over a store that answers every purchase unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }
    public enum AdvertisingNetwork { UnityAds }
    public enum ShareType { Image }
    public enum SocialNetwork { None }
    public enum StoreType { Soft }

    public static class AnalyticsEvent
    {
        /// <summary>
        /// Only records the event as a line, where the real AnalyticsEvent sends it to Unity
        /// Analytics; each overload below passes one detail at most, so arguments such as rewarded,
        /// network or senderId are dropped, while the real events carry them as parameters.
        /// </summary>
        static AnalyticsResult Send(string name, object detail = null, IDictionary<string, object> data = null)
        {
            string extra = detail == null ? "" : " " + detail;
            if (data != null) extra += " {" + string.Join(", ", data.Select(kv => kv.Key + ": " + kv.Value)) + "}";
            Engine.Record("analytics: " + name + extra);
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult Custom(string name, IDictionary<string, object> data = null) => Send(name, null, data);
        public static AnalyticsResult AchievementUnlocked(string id, IDictionary<string, object> data = null) => Send("AchievementUnlocked", id, data);
        public static AnalyticsResult AdOffer(bool rewarded, AdvertisingNetwork network, string placementId = null, IDictionary<string, object> data = null) => Send("AdOffer", placementId, data);
        public static AnalyticsResult AdStart(bool rewarded, AdvertisingNetwork network, string placementId = null, IDictionary<string, object> data = null) => Send("AdStart", placementId, data);
        public static AnalyticsResult AdComplete(bool rewarded, AdvertisingNetwork network, string placementId = null, IDictionary<string, object> data = null) => Send("AdComplete", placementId, data);
        public static AnalyticsResult AdSkip(bool rewarded, AdvertisingNetwork network, string placementId = null, IDictionary<string, object> data = null) => Send("AdSkip", placementId, data);
        public static AnalyticsResult FirstInteraction(string actionId = null, IDictionary<string, object> data = null) => Send("FirstInteraction", actionId, data);
        public static AnalyticsResult GameStart(IDictionary<string, object> data = null) => Send("GameStart", null, data);
        public static AnalyticsResult GameOver(string name = null, IDictionary<string, object> data = null) => Send("GameOver", name, data);
        public static AnalyticsResult LevelComplete(int index, IDictionary<string, object> data = null) => Send("LevelComplete", index, data);
        public static AnalyticsResult SocialShare(ShareType type, SocialNetwork network, string senderId = null, string recipientId = null, IDictionary<string, object> data = null) => Send("SocialShare", type, data);
        public static AnalyticsResult StoreOpened(StoreType type, IDictionary<string, object> data = null) => Send("StoreOpened", type, data);
        public static AnalyticsResult TutorialStart(string id = null, IDictionary<string, object> data = null) => Send("TutorialStart", id, data);
        public static AnalyticsResult TutorialStep(int index, string id = null, IDictionary<string, object> data = null) => Send("TutorialStep", index, data);
        public static AnalyticsResult TutorialSkip(string id = null, IDictionary<string, object> data = null) => Send("TutorialSkip", id, data);
        public static AnalyticsResult TutorialComplete(string id = null, IDictionary<string, object> data = null) => Send("TutorialComplete", id, data);
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }
    public class ShowOptions { public Action<ShowResult> resultCallback; }

    public static class Advertisement
    {
        /// 広告の長さ（ゲーム時間）
        public const float AdSeconds = 3f;
        static bool initialized;
        static Advertisement() { Engine.HostReset += () => initialized = false; }
        /// <summary>
        /// Both arguments are ignored and readiness never lapses, so IsReady is true for any
        /// placement after this call; the real service loads ads per placement and can report not
        /// ready.
        /// </summary>
        public static void Initialize(string gameId, bool testMode) { initialized = true; }
        public static bool IsReady(string placementId) => initialized;
        /// <summary>
        /// Plays even before Initialize and always ends with Finished after AdSeconds of game time;
        /// the real service can also report Skipped or Failed.
        /// </summary>
        public static void Show(string placementId, ShowOptions options)
        {
            Engine.Record("ad: playing " + placementId);
            Engine.After(AdSeconds, () =>
            {
                Engine.Record("ad: finished " + placementId);
                options?.resultCallback?.Invoke(ShowResult.Finished);
            });
        }
    }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour { public PostProcessingProfile profile; }
    public class PostProcessingProfile : Object
    {
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
    }
    public class DepthOfFieldModel
    {
        /// <summary>
        /// Empty here, while the real v1 settings hold the focus and lens values.
        /// </summary>
        public struct Settings { }
        public bool enabled;
        public Settings settings;
    }
    public class AmbientOcclusionModel { public bool enabled; }
}

namespace UnityEngine.Networking
{
    /// RecordManager が using するだけ
    public class UnityWebRequest { }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// ForceLoginPopup が using するだけ
    public class GameCenterPlatform { }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }
        /// <summary>
        /// Active starts null here, so these calls throw until something such as
        /// PlayGamesPlatform.Activate sets it; Unity picks a default platform instead.
        /// </summary>
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { }

    public class ProductMetadata
    {
        public string localizedPriceString, localizedTitle;
    }
    public class ProductDefinition { public string id; }
    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
    }
    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }
    public class PurchaseEventArgs { public Product purchasedProduct; }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }
    public interface IExtensionProvider { }
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }
    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition { id = id }); return this; }
    }

    /// ストアの代用品: 商品を値段つきで並べ、購入にはいつも「未払い」と答える。
    /// テストだけが ApproveNextPurchaseForTest で一度だけ承認させられる。
    public static class UnityPurchasing
    {
        public const string Price = "$0.99";
        static bool approveNext;
        static UnityPurchasing() { Engine.HostReset += () => approveNext = false; }
        public static void ApproveNextPurchaseForTest() { approveNext = true; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store { listener = listener };
            foreach (var d in builder.products)
                store.products.all.Add(new Product { definition = d, metadata = new ProductMetadata { localizedPriceString = Price, localizedTitle = d.id } });
            // Never calls OnInitializeFailed and lists every product at the fixed Price with its
            // id as title, where the real store supplies localized values.
            Engine.After(0.1f, () => listener.OnInitialized(store, store));
        }

        class Store : IStoreController, IExtensionProvider
        {
            internal IStoreListener listener;
            public ProductCollection products { get; } = new ProductCollection();
            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                Engine.Record("store: purchase " + productId);
                bool approved = approveNext;
                approveNext = false;
                Engine.After(0.5f, () =>
                {
                    if (product != null && approved) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                    else
                    {
                        Engine.Record("store: unpaid " + productId);
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    }
                });
            }
        }
    }
}
