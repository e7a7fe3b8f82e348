/*
 * Shows a scrolling list of friend entries in a panel that scales in and out. Start subscribes to
 * the scroll controller's element events and calls Init. Init reads the friend IDs, sizes the list
 * and starts a one-time asynchronous load of the element prefab through InitAsync. ShowPanel waits
 * for that load by queuing its work as a completion callback. Update rebuilds the list when the
 * friend count changes, and HandleOnElementChanged fills each element the scroll controller hands
 * over from m_friendIDs.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class RequestEnergyPanelController : MonoBehaviour
{
	private const string k_prefabPath = "OutOfEnergy/EnergyRequestElement";
	private const string k_scrollGOName = "ScrollList";
	private const string k_titleTextGOName = "TitleText";
	private const float k_scaleTime = 0.4f;

	private string m_localID;
    private UIRectScrollController m_scrollController;
	private TMP_Text m_titleText;
	private string[] m_friendIDs;
	private System.Action m_dismissAction = null;
	private System.Action m_pendingOnComplete = null;

	private enum InitState
	{
		UNINITIALISED = 0x00,
		INITIALISING = 0x01,
		INITIALISED = 0x02,
		TOTAL = 0x03
	}

	private InitState m_currentInitState;

	private void Awake()
	{
		var scrollControllerMaybe = GameObjectUtils.FindComponentFromChildObject<UIRectScrollController>(gameObject, k_scrollGOName);
		m_scrollController = scrollControllerMaybe.GetValue();

		var textMaybe = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_titleTextGOName);
		m_titleText = textMaybe.GetValue();
	}

    void Start ()
	{
		m_scrollController.OnElementChanged += HandleOnElementChanged;
		Init();
	}

	private void HandleOnElementChanged(RectTransform in_element, int in_index)
	{
		if(m_friendIDs == null)
		{
			return;
		}

		// The second argument is true for every element except the last. With three friends,
		// indices 0 and 1 get true and index 2 gets false.
		in_element.GetComponent<EnergyRequestElementController>().Init(m_friendIDs[in_index], in_index < (m_friendIDs.Length - 1));
	}

	void Update ()
	{
		if(m_friendIDs == null)
		{
			return;
		}

		var friends = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager();
		if(friends == null)
		{
			return;
		}

		// Only a change in count triggers a rebuild, so a list with the same number of different
		// IDs is left as it is.
		if(m_friendIDs.Length != friends.GetFriendIDs().Length)
		{
			m_scrollController.Depopulate();
			Init();
			m_scrollController.Activate();
		}
	}

	private void Init()
	{
		m_localID = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValueOrDefault(string.Empty);

		var friends = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager();
		if(friends == null)
		{
			LogUtils.WarningLog("No Friend Manager found");
			return;
		}

		m_friendIDs = friends.GetFriendIDs();

		// A null or empty friend list sets the scroll list to zero elements and deactivates it,
		// but InitAsync still runs so the prefab gets loaded.
		if(m_friendIDs == null || m_friendIDs.Length <= 0)
		{
            LogUtils.WarningLog("ReqEnergyPanelController::Init friends null or 0, setting scroll controller elements 0");
            m_scrollController.SetNumberElements(0);
            m_scrollController.Deactivate();
        }
		else
		{
			m_scrollController.SetNumberElements(m_friendIDs.Length);
		}

		// After the first completed load, InitAsync returns at once, so repeated Init calls from
		// Update do not load the prefab again.
		InitAsync();
	}

	private void OnEnable()
	{
		// Deactivating a GameObject stops its coroutines. A load cut off that way is reset to
		// UNINITIALISED so the next InitAsync starts it again, and callbacks already in
		// m_pendingOnComplete stay queued.
		if (m_currentInitState == InitState.INITIALISING)
		{
			m_currentInitState = InitState.UNINITIALISED;
		}
	}

	private void OnDestroy()
	{
		if(m_scrollController != null)
		{
			m_scrollController.OnElementChanged -= HandleOnElementChanged;
		}
	}

	void InitAsync(System.Action in_onComplete = null)
	{
		// Calls made while a load is in progress queue in_onComplete to run when it finishes;
		// calls made once done return without running it.
		if (m_currentInitState == InitState.INITIALISING)
		{
			m_pendingOnComplete += in_onComplete;
			return;
		}

		if (m_currentInitState != InitState.UNINITIALISED)
			return;

		m_pendingOnComplete += in_onComplete;

		m_currentInitState = InitState.INITIALISING;

		StartCoroutine(AssetBundleLoaderSystem.LoadResourceAsync<GameObject>(k_prefabPath, ".prefab", (in_loadedAsset) => 
		{
			var element = GameObject.Instantiate(in_loadedAsset);
			m_scrollController.Init(element);

			m_currentInitState = InitState.INITIALISED;

			// The queue is taken and cleared before invoking, so a callback that calls InitAsync
			// again sees INITIALISED and an empty queue.
			var onComplete = m_pendingOnComplete;
			m_pendingOnComplete = null;
			if (onComplete != null)
			{
				onComplete.Invoke();
			}
		}));
	}

	private void ShowInternal(bool in_show, System.Action in_dismissAction = null)
	{
		// Killing tweens on the transform first stops a running show or hide from competing with
		// the new one.
		transform.DOKill();

		float scale;
		Ease easeType;
		if(in_show)
		{
			m_scrollController.FocusOnIndex(0);

			scale = 1f;
			easeType = Ease.OutBack;
			// The dismiss action is stored only on show, and it runs once, after a hide tween
			// completes.
			m_dismissAction = in_dismissAction;
		}
		else
		{
			scale = 0f;
			easeType = Ease.InBack;
		}

		transform.DOScale(scale, k_scaleTime)
			.SetEase(easeType)
			.OnUpdate(() =>
		{
			// The title text is marked dirty on each tween step so it is rebuilt while the scale
			// changes.
			m_titleText.SetAllDirty();
		}).OnComplete(() =>
		{
			if(!in_show && m_dismissAction != null)
			{
				m_dismissAction();
				m_dismissAction = null;
			}
		});
	}

	public void ShowPanel(bool in_show, System.Action in_dismissAction = null)
	{
		// Before the prefab has loaded, the show or hide is queued to run when the load finishes.
		if (m_currentInitState != InitState.INITIALISED)
		{
			InitAsync(() =>
				{
					ShowInternal(in_show, in_dismissAction);
				});
		}
		else
		{
			ShowInternal(in_show, in_dismissAction);
		}
	}

	public void OnClickCloseButton()
	{
		ShowPanel(false);
	}
}
