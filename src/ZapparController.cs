using UnityEngine;

public class ZapparController : SceneSingleton<ZapparController>
{	
	#region OldStyleSDK

	AndroidPermissionsControllerZappar m_androidPermissionsZappar;
	/// <summary>
	/// Replaced wholesale by each ShowZapparRewards call, so only the most recent caller's
	/// completion runs; an empty delegate keeps it callable before any call.
	/// </summary>
	System.Action m_zapparCeremonyOnComplete = delegate{};

	// Override unity function
	private void Start() {
		// Looked up once at scene start; StartZapparWithPermissionsIfNeeded dereferences it
		// without a null check, so the permissions controller must exist in the scene by then.
		m_androidPermissionsZappar = Object.FindObjectOfType<AndroidPermissionsControllerZappar>();
	}

	// Start the zappar system
	public void StartZappar(ZapparRewardConfirmController.TextContent in_rewardContentType)
	{
		StartZapparWithPermissionsIfNeeded(in_rewardContentType);
	}

	/// <summary>
	/// Passes the flag through only when a permissions controller was found in Start; otherwise it
	/// does nothing.
	/// </summary>
	public void SetPermissionReceiverListening(bool in_enablePluginListening)
	{
		//We disable this when leaving Zappar to avoid getting re-triggered permission callbacks from other sdks
		if(m_androidPermissionsZappar != null) 
		{
			m_androidPermissionsZappar.EnablePluginSubscriptions(in_enablePluginListening);
		}
	}

	//Show zappar rewards
	public void ShowZapparRewards(ZapparRewardConfirmController.TextContent in_textType, System.Action in_onComplete)
	{
		m_zapparCeremonyOnComplete = in_onComplete;
		AwardPendingZapparRewards(in_textType);
	}

	//Award given zappar reward package, showing a ceremony if one isn't already ongoing or if rewards were not deferred.
	//If the ceremony can't be shown at this time, call to queue it
	void AwardPendingZapparRewards(ZapparRewardConfirmController.TextContent in_textType)
	{
		// A single list is fetched here and captured by the popup callback below, so the ceremony
		// shows whatever this list holds when OK is dismissed.
		System.Collections.Generic.List<InventoryEconomyMetadata.Resource> rewards = AppSingleton<MapDataSystem>.GetInstance().GetZapparRewards();

		//If our rewards are empty, we can just return out
		if(rewards.Count == 0)
		{
			// With no rewards the completion still runs, so listeners waiting on
			// "Zappar_RewardsComplete" are not left hanging.
			if(m_zapparCeremonyOnComplete != null)
			{
				m_zapparCeremonyOnComplete();
			}
			return;
		}
		//Show dialog box if we need to (this happens the first time or after the tutorial)
		if(ZapparTutorialController.ShouldShowRewardsExplanation() || in_textType == ZapparRewardConfirmController.TextContent.ITEMS_AWARDED_AFTER_TUT)
		{
			// The ceremony and the clearing of pending rewards only happen after the explanation
			// popup is dismissed; for AWARD_DEFERRED the popup only explains and rewards stay
			// pending.
			SceneSingleton<PopupManager>.GetInstance().Push(SceneSingleton<ZapparRewardConfirmController>.GetInstance(), PopupManager.Priority.HIGH, in_textType, delegate
			{
				if(in_textType != ZapparRewardConfirmController.TextContent.AWARD_DEFERRED)
				{
					RectTransform rewardOrigin = SceneSingleton<UIMapHudController>.GetInstance().GetZapparButton().GetComponent<RectTransform>();
					SceneSingleton<MapCeremonyController>.GetInstance().ShowAwardItemsFromUIElement(rewards, rewardOrigin, m_zapparCeremonyOnComplete);
					// Cleared after the ceremony starts from the captured list; clearing first
					// could empty the list being shown if the system hands back its own storage.
					AppSingleton<MapDataSystem>.GetInstance().ClearZapparRewards(); //Clear pending rewards as we've awarded them
				}
			});
			// Marked viewed as soon as the popup is queued, not when it is dismissed, so closing
			// the app mid-popup still counts it as seen.
			PlayerPrefs.SetInt(ZapparTutorialController.k_zapparRewardsExplanationViewedKey, 1);

			PlayerPrefs.Save();
		}
		else if(in_textType != ZapparRewardConfirmController.TextContent.AWARD_DEFERRED)
		{
			RectTransform rewardOrigin = SceneSingleton<UIMapHudController>.GetInstance().GetZapparButton().GetComponent<RectTransform>();

			SceneSingleton<MapCeremonyController>.GetInstance().ShowAwardItemsFromUIElement(rewards, rewardOrigin, m_zapparCeremonyOnComplete);
			AppSingleton<MapDataSystem>.GetInstance().ClearZapparRewards(); //Clear pending rewards as we've awarded them
		}
	}
	// Start zappar with permissions checking if needed
	void StartZapparWithPermissionsIfNeeded(ZapparRewardConfirmController.TextContent in_rewardContentType)
	{
		// Must come before StartPermissionsHandling so permission results are routed to the Zappar
		// listener rather than another SDK's.
		AndroidPermissionsControllerBase.SetActiveAndroidPermissionListener(AndroidPermissionsControllerBase.AndroidPermissionType.ZAPPAR);

		//Block the news ad.
		AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);

		//This is a generic message we are listening to
		m_androidPermissionsZappar.SetPermissionsGrantedDelegate(() =>
		{
			//Allow news to show normally again.
			AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);

			StartZapparWithTutIfNeeded(in_rewardContentType);
		});
		// On denial nothing else starts; only the HUD button stun is cleared so the player can try
		// again.
		m_androidPermissionsZappar.SetAnyPermissionsDeniedDelegate((string in_perm) =>
		{
			//Allow news to show normally again.
			AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);

			// The HUD may be gone if the scene changed while the permission dialog was open.
			if(SceneSingleton<UIMapHudController>.GetInstance() != null)
			{
				SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
			}
		});
		// The delegates are registered before this call so a result that arrives immediately is
		// not missed.
		m_androidPermissionsZappar.StartPermissionsHandling();
	}

	//Show Tutorial if needed
	void StartZapparWithTutIfNeeded(ZapparRewardConfirmController.TextContent in_rewardContentType)
	{
		AppSingleton<AudioSystem>.GetInstance().Play("Select");

		//Popup tutorial if needed
		if(ZapparTutorialController.ShouldStartTutorial())
		{
			// First delegate is the tutorial's OK path and proceeds to scanning; the second is the
			// early exit and only clears the button stun.
			SceneSingleton<PopupManager>.GetInstance().Push(SceneSingleton<ZapparTutorialController>.GetInstance(), PopupManager.Priority.HIGH, delegate
			{
				if(SceneSingleton<UIMapHudController>.GetInstance() != null)
				{
					SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
				}
				StartZapparShowingAnyRewards(in_rewardContentType);
			}, delegate
			{
				if(SceneSingleton<UIMapHudController>.GetInstance() != null)
				{
					SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
				}
			});
		}
		else 
		{
			if(SceneSingleton<UIMapHudController>.GetInstance() != null)
			{
				SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
			}
			StartZapparShowingAnyRewards(in_rewardContentType);
		}
	}

	/// <summary>
	/// News ads are blocked and music/ambient fade to silence over 0.25s for the whole scanning
	/// session; both are restored in the SDK-start callback.
	/// </summary>
	void StartZapparShowingAnyRewards(ZapparRewardConfirmController.TextContent in_textType)
	{
		//Block the news ad.
		AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);

		//Fade out audio
		AppSingleton<AudioSystem>.GetInstance().FadeChannelVolume(AudioChannel.MUSIC, 0.0f, 0.25f);
		AppSingleton<AudioSystem>.GetInstance().FadeChannelVolume(AudioChannel.AMBIENT, 0.0f, 0.25f);
		AppSingleton<PluginHandler>.GetInstance().StartZapparSDK
		(
			//On Zappar SDK start
			delegate
			{ 
				// Rewards are shown once the SDK callback fires, then ads and audio (back to full
				// over 1s) are restored.
				ShowZapparRewards(in_textType, delegate
				{
					AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("Zappar_RewardsComplete");
				});
					
				//Allow news to show normally again.
				AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);

				//Fade in audio
				AppSingleton<AudioSystem>.GetInstance().FadeChannelVolume(AudioChannel.MUSIC, 1.0f, 1.0f);
				AppSingleton<AudioSystem>.GetInstance().FadeChannelVolume(AudioChannel.AMBIENT, 1.0f, 1.0f);

				//Restart Digimarc
				AppSingleton<DigimarcStateSystem>.GetInstance().RestartDigimarceAfterZappar();
			},
			//On Zappar scan
			delegate(string id)
			{ 
				ZapparEvent.SendDetectionMetric(id);
			},
			//On Zappar reward
			delegate(string id, float score)
			{ 
				// The reward callback only sends the metric; granting happens later through the
				// pending rewards that ShowZapparRewards reads.
				ZapparEvent.SendMetric(id, score, false, PluginHandler.k_zapparRewardPackageID);

				//Allow news to show normally again.
				AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
			}
		);
	}
	#endregion
}
