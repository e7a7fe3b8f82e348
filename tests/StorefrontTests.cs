using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The map's store screen: StorefrontUISystem loads the UIStorefront scene, the screen sells through IAPSystem and shows what went wrong in the message box.</summary>
public class StorefrontTests : MetaTest, System.IDisposable
{
    private static readonly string[] k_element = { "StorefrontElement StorefrontElementController", " ButtonText TextMeshProUGUI",
        " QuantityText TextMeshProUGUI", " Icon Image UISpriteSetter", " Divider", " RibbonBG", "  CustomText TextMeshProUGUI" };

    private static readonly string[] k_storefront =
    {
        "StorefrontCanvas Canvas StorefrontUIController BlurImageController GleamAnimator", " Blur RawImage", " Gleam",
        " StorefrontUI HideableObject", "  Background", "   StoreIcon Image", "   RibbonBGLeft", "    CustomText TextMeshProUGUI",
        "   RibbonBGRight", "    CustomText TextMeshProUGUI", "  ScrollList UIRectScrollController UIScrollPopulator", "   Content",
        "  Priority", "   StorefrontPriorityElementLeft StorefrontElementController", "    ButtonText TextMeshProUGUI", "    QuantityText TextMeshProUGUI",
        "    Icon Image UISpriteSetter", "    RibbonBG", "     CustomText TextMeshProUGUI",
        "   StorefrontPriorityElementRight StorefrontElementController", "    ButtonText TextMeshProUGUI", "    QuantityText TextMeshProUGUI",
        "    Icon Image UISpriteSetter", "    RibbonBG", "     CustomText TextMeshProUGUI",
        " Loading", "  LoadingText TextMeshProUGUI", "  LoadingAnim LoadingAnimController", "   LoadingAnim",
    };

    private static readonly string[] k_messageBox = { "MessageBoxUI Canvas UIMessageBoxController BlurImageController", " Blur RawImage",
        " NotifyUI HideableObject", "  MessageText TextMeshProUGUI", "  ConfirmButton Button", "   ConfirmText TextMeshProUGUI",
        "  CancelButton Button", "   CancelText TextMeshProUGUI", "  LoadingBar", "   Fill Image" };

    private readonly StorefrontUISystem m_store;

    public StorefrontTests()
    {
        InventoryEconomyMetadata.Load();
        IAPEconomyMetadata.Load();
        SceneTree.ProvidePrefabs(new Dictionary<string, string[]> { { "MessageBoxUI", k_messageBox }, { "Storefront/StorefrontElement", k_element },
            { "Audio/AudioSource", new[] { "AudioSource AudioSource AudioSourceData PooledGameObject" } } });
        EngineLoop.SceneBuilder = in_name =>
        {
            if (in_name == "UIStorefront")
            {
                GameObject canvas = SceneTree.Build(k_storefront, null);
                canvas.transform.Find("StorefrontUI/ScrollList").GetComponent<RectTransform>().sizeDelta = new Vector2(600, 800);
                SetAtlas(canvas);
            }
        };
        Create("MainCamera", typeof(Camera)).tag = "MainCamera";
        Create("SceneLoadSystem", typeof(SceneLoadSystem));
        Create("TaggedResourceLoadSystem", typeof(TaggedResourceLoadSystem));
        CreateOnlineSystems();
        Create("PlayerInventory", typeof(PlayerInventory));
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        foreach (System.Type type in new[] { typeof(GameEventSystem), typeof(BlurSystem), typeof(MiscellaneousStorage), typeof(LocalisationSystem),
                                             typeof(MessageBoxSystem), typeof(InputSystem), typeof(PopupManager), typeof(StorefrontUISystem) })
        {
            Create(type.Name, type);
        }
        m_store = SceneSingleton<StorefrontUISystem>.GetInstance();
        SetAtlas(Resources.Load<GameObject>("Storefront/StorefrontElement"));
        Rcs.ServicePayment.Catalog.Add(new Rcs.Payment.Product("premium_pack", "Pack", "0.99"));
        EngineLoop.RunFrames(2, 0.1f);
    }

    void System.IDisposable.Dispose()
    {
        DG.Tweening.DOTween.KillAll();
        Dispose();
    }

    /// <summary>The icons' atlas, as the scene and the prefab set it.</summary>
    private static void SetAtlas(GameObject in_root)
    {
        foreach (UISpriteSetter sprite in in_root.GetComponentsInChildren<UISpriteSetter>(true))
        {
            sprite.m_atlasFilePath = "SharedUI/SharedUI";
        }
    }

    private static GameObject MessageBox()
    {
        return GameObject.Find("NotifyUI");
    }

    [Fact]
    public void StoreLoadsListsTheCatalogueAndAnUnpaidPurchaseShowsTheFailureBox()
    {
        m_store.ShowStore();
        EngineLoop.RunFrames(10, 0.1f);
        Assert.True(m_store.IsShowing());
        GameObject canvas = GameObject.Find("StorefrontCanvas");
        Assert.NotNull(canvas);
        Transform content = canvas.transform.Find("StorefrontUI/ScrollList/Content");
        StorefrontElementController element = Assert.Single(content.GetComponentsInChildren<StorefrontElementController>(),
            e => e.transform.Find("ButtonText").GetComponent<TMPro.TMP_Text>().text == "0.99");
        Assert.Equal("50", element.transform.Find("QuantityText").GetComponent<TMPro.TMP_Text>().text);
        Assert.False(canvas.transform.Find("Loading").gameObject.activeSelf);

        element.OnButtonPressed();
        Assert.Equal(IAPSystem.PendingPurchaseState.FAIL, AppSingleton<IAPSystem>.GetInstance().GetPendingPurchaseState());
        Assert.False(canvas.transform.Find("Loading").gameObject.activeSelf);
        GameObject box = MessageBox();
        Assert.True(box.activeSelf);
        Assert.Equal("The purchase did not go through.", box.transform.Find("MessageText").GetComponent<TMPro.TMP_Text>().text);

        box.transform.Find("ConfirmButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(box.activeSelf);
        Assert.Equal(IAPSystem.PendingPurchaseState.NONE, AppSingleton<IAPSystem>.GetInstance().GetPendingPurchaseState());
        Assert.Equal(10, AppSingleton<PlayerInventory>.GetInstance().GetPremiumWallet());
    }
}
