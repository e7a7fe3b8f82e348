/*
 * Opens the Map's store screen through StorefrontUISystem in a scene built from tree descriptions,
 * checks the listed product, and follows an unpaid purchase to the message box and back. The
 * constructor supplies the prefabs, a scene builder for the UIStorefront scene and the systems the
 * screen uses. It then lets two frames run before any test starts.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The map's store screen: StorefrontUISystem loads the UIStorefront scene, the screen sells through IAPSystem and shows what went wrong in the message box.</summary>
public class StorefrontTests : MetaTest, System.IDisposable
{
    /// <summary>
    /// Each entry names a node and then its components. The leading spaces give its depth, so
    /// MessageText and ConfirmButton sit under NotifyUI, which is where the test looks them up.
    /// </summary>
    private static readonly string[] k_messageBox = { "MessageBoxUI Canvas UIMessageBoxController BlurImageController", " Blur RawImage",
        " NotifyUI HideableObject", "  MessageText TextMeshProUGUI", "  ConfirmButton Button", "   ConfirmText TextMeshProUGUI",
        "  CancelButton Button", "   CancelText TextMeshProUGUI", "  LoadingBar", "   Fill Image" };

    private readonly StorefrontUISystem m_store;

    public StorefrontTests()
    {
        InventoryEconomyMetadata.Load();
        IAPEconomyMetadata.Load();
        SceneTree.ProvidePrefabs(new Dictionary<string, string[]>(MapScreens.k_prefabs) { { "MessageBoxUI", k_messageBox },
            { "Audio/AudioSource", new[] { "AudioSource AudioSource AudioSourceData PooledGameObject" } } }, MapScreens.Inspect);
        // Only a request for UIStorefront builds anything; any other scene name loads nothing.
        EngineLoop.SceneBuilder = in_name =>
        {
            if (in_name == "UIStorefront")
            {
                SceneTree.Build(MapScreens.k_storefront, null, MapScreens.Inspect);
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
            // Each system is created on an object named after its type.
            Create(type.Name, type);
        }
        m_store = SceneSingleton<StorefrontUISystem>.GetInstance();
        MapScreens.ListStoreProducts();
        EngineLoop.RunFrames(2, 0.1f);
    }

    void System.IDisposable.Dispose()
    {
        // Every DOTween tween is stopped before the shared teardown, so none is left running
        // against the disposed scene.
        DG.Tweening.DOTween.KillAll();
        Dispose();
    }

    private static GameObject MessageBox()
    {
        // The box is looked up by name on each call; the test calls this only after the purchase
        // has shown it.
        return GameObject.Find("NotifyUI");
    }

    [Fact]
    public void StoreLoadsListsTheIAPDataProductsAndAnUnpaidPurchaseShowsTheFailureBox()
    {
        m_store.ShowStore();
        EngineLoop.RunFrames(10, 0.1f);
        Assert.True(m_store.IsShowing());
        GameObject canvas = GameObject.Find("StorefrontCanvas");
        Assert.NotNull(canvas);
        Transform content = canvas.transform.Find("StorefrontUI/ScrollList/Content");
        // Assert.Single picks the one element priced $0.99. Its quantity of 50 matches the premium
        // pack's payout in the store tests.
        StorefrontElementController element = Assert.Single(content.GetComponentsInChildren<StorefrontElementController>(),
            e => e.transform.Find("ButtonText").GetComponent<TMPro.TMP_Text>().text == "$0.99");
        Assert.Equal("50", element.transform.Find("QuantityText").GetComponent<TMPro.TMP_Text>().text);
        Assert.False(canvas.transform.Find("Loading").gameObject.activeSelf);

        // Payments are not approved here, so the purchase fails. The loading overlay is hidden
        // again and the box shows the failure text.
        element.OnButtonPressed();
        Assert.Equal(IAPSystem.PendingPurchaseState.FAIL, AppSingleton<IAPSystem>.GetInstance().GetPendingPurchaseState());
        Assert.False(canvas.transform.Find("Loading").gameObject.activeSelf);
        GameObject box = MessageBox();
        Assert.True(box.activeSelf);
        Assert.Equal("The purchase did not go through.", box.transform.Find("MessageText").GetComponent<TMPro.TMP_Text>().text);

        // Confirming closes the box and clears the pending purchase back to NONE, with the wallet
        // still at 10.
        box.transform.Find("ConfirmButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(box.activeSelf);
        Assert.Equal(IAPSystem.PendingPurchaseState.NONE, AppSingleton<IAPSystem>.GetInstance().GetPendingPurchaseState());
        Assert.Equal(10, AppSingleton<PlayerInventory>.GetInstance().GetPremiumWallet());
    }
}
