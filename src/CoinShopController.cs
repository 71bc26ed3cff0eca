/*
 * Runs the coin shop popup, which uses the same fade and scale show and hide tweens as the
 * character picker and logs a soft-currency store opening. When in-app purchase is unavailable,
 * the item list is cleared and a disabled panel is shown. Otherwise the coin doubler button shows
 * its price, or shows that it was bought, which is tracked in the "purchasedShopItem" saved list.
 * A purchase raises a blocking cover until SuccessPurchased or FailedPurchased clears it and
 * closes the shop. A rewarded ad path adds coins and runs a countdown on its item's button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TapticPlugin;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class CoinShopController : MonoBehaviour
{
    public GameObject popup;
    public GameObject contents;
    public GameObject coinShopItem;
    public Button closeButton;
    public GameObject disable;
    public GameObject cover;
    public Button buyDoublerButton;
    public Text doublerCost;
    private GameObject adItem;
    private GameManager gameManager;
    /// <summary>
    /// These are the coins granted per rewarded ad and the one-time bonus paid on a doubler
    /// purchase.
    /// </summary>
    private int adCoin = 1000;
    private string oneceAnHour;

    private int doublerBonusCoin = 5000;
  
    // Use this for initialization
    void Start()
    {
        closeButton.onClick.AddListener(() =>
            {
                HideCoinShop();
                TapticManager.Impact(ImpactFeedback.Light);
                Camera.main.GetComponent<AudioManager>().PlayButtonOff();
            });
      
        buyDoublerButton.onClick.AddListener(() =>
            {
                TapBuyDoublerButton();
                TapticManager.Impact(ImpactFeedback.Light);
                Camera.main.GetComponent<AudioManager>().PlayButtonOff();
            });
      
        gameManager = Camera.main.GetComponent<GameManager>();
    }
  
    public void ShowCoinShop()
    {
        // This kills any hide tweens tagged with this object, so a pending hide cannot disable the
        // canvas after it has been reopened.
        DOTween.Kill(this);
        GetComponent<Canvas>().enabled = true;
        popup.GetComponent<RectTransform>().localScale = Vector3.one * 0.9f;
        GetComponent<CanvasGroup>().alpha = 0f;
        DOTween.To(() => GetComponent<CanvasGroup>().alpha,
            size => GetComponent<CanvasGroup>().alpha = size,
            1.0f, 0.3f);
        DOTween.To(() => popup.GetComponent<RectTransform>().localScale,
            size => popup.GetComponent<RectTransform>().localScale = size,
            Vector3.one, 0.5f).SetEase(Ease.OutCubic);
        AnalyticsEvent.StoreOpened(StoreType.Soft);
        DrawItemList();
    }

    private void DrawItemList()
    {
        // The early return skips the doubler setup, so the doubler button keeps whatever state it
        // had before.
        if (!gameManager.iap.IAPAvailable())
        {
            // IAP Disabled
            for (int i = 0; i < contents.transform.childCount; i++)
            {
                Destroy(contents.transform.GetChild(i).gameObject);
            }

            disable.SetActive(true);
            return;
        }
    
        // Coin Doubler
        if (SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler"))
        {
            // Doubler is Already Purchased
            doublerCost.text = LocalizationManager.instance.GetLocalizedValue("PURCHASED");
            buyDoublerButton.interactable = false;
        }
        else
        {
            // Coin Doubler Haven't Purchased
            doublerCost.text = gameManager.iap.GetShopItemCost("coindoubler");
            Debug.Log("cost: " + gameManager.iap.GetShopItemCost("coindoubler"));
            buyDoublerButton.interactable = true;
        }

    }

    private IEnumerator AdTimer(GameObject item)
    {
        // The loop runs once a second while the remaining time is above zero. Minutes and Seconds
        // are TimeSpan components, so 75 seconds shows as 01:15 and whole hours are not shown.
        while (TimeSpan.FromSeconds(00) <
               Camera.main.GetComponent<TimeManager>().GetTimeToGetCoinAd())
        {
            TimeSpan addDiff = Camera.main.GetComponent<TimeManager>().GetTimeToGetCoinAd();
            string adButtonText =
                string.Format("{0:D2}:{1:D2}", addDiff.Minutes, addDiff.Seconds);
            item.GetComponent<CoinShopItem>().adButtonText.text = adButtonText;
            yield return new WaitForSeconds(1f);
        }

        // When the wait is over, the button is enabled again and its countdown text is replaced.
        item.GetComponent<CoinShopItem>().adButton.interactable = true;
        item.GetComponent<CoinShopItem>().adButtonText.text = oneceAnHour;
    }

    void TapBuyDoublerButton()
    {
        // The cover blocks input until the purchase calls back into SuccessPurchased or
        // FailedPurchased.
        cover.GetComponent<Canvas>().enabled = true;
        gameManager.iap.PurchaseShopItem("coindoubler", this);
    }

    public void HideCoinShop()
    {
        DOTween.To(() => GetComponent<CanvasGroup>().alpha,
            size => GetComponent<CanvasGroup>().alpha = size,
            0f, 0.3f).SetId(this);
        DOTween.To(() => popup.GetComponent<RectTransform>().localScale,
            size => popup.GetComponent<RectTransform>().localScale = size,
            Vector3.one * 0.9f, 0.5f).SetEase(Ease.OutCubic).SetId(this).OnComplete(() =>
            {
                GetComponent<Canvas>().enabled = false;
            });
    }

    

    private void SuccessWatchAd()
    {
        var pointManager = Camera.main.GetComponent<PointManager>();
        pointManager.CoinOwned.Value += adCoin;
        Camera.main.GetComponent<TimeManager>().SaveGetCoinAdTime();

        // The button is disabled right after the countdown starts, and AdTimer turns it back on
        // when the saved ad time has passed.
        StartCoroutine(AdTimer(adItem));
        adItem.GetComponent<CoinShopItem>().adButton.interactable = false;
    }
    public void FailedWatchAd()
    {
        HideCoinShop();
    }

    public void SuccessPurchased(string id)
    {
        cover.GetComponent<Canvas>().enabled = false;
    
        if (id == "coindoubler")
        {
            List<string> list = SaveData.GetList<string>("purchasedShopItem", new List<string>());
            // The id is stored only once, but the 5000 bonus coins are added on every successful
            // doubler callback.
            if (!list.Contains(id))
            {
                list.Add(id);
            }

            var pointManager = Camera.main.GetComponent<PointManager>();
            pointManager.CoinOwned.Value += doublerBonusCoin;
        
            SaveData.SetList<string>("purchasedShopItem", list);
            Debug.Log("Success Coin Doubler");
        }


        // Purchases of any other id only clear the cover before the shop closes.
        HideCoinShop();
    }
    public void FailedPurchased()
    {
        cover.GetComponent<Canvas>().enabled = false;
        HideCoinShop();
    }
}
