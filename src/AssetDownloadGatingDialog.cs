/*
 * Singleton dialog that reports a gating state to callers; the methods shown never change that
 * state, so callers get READY back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AssetDownloadGatingDialog : AppSingleton<AssetDownloadGatingDialog>
{
	public enum State {
		READY,
		GATING
	}
	AssetDownloadGatingDialog.State m_state = State.READY;

	public AssetDownloadGatingDialog()
	{
	}

	private void OnMessageBoxConfirmed()
	{
	}

	private void OnMessageBoxCreated(UIMessageBoxController in_messageBox)
	{
	}

	/// <summary>
	/// Returns the current state without reading the keys or calling either callback.
	/// </summary>
	public AssetDownloadGatingDialog.State TryToGateForKeys(string[] in_keys, Action in_onBack, Action in_onReady)
	{
		return this.m_state;
	}

	private void Update()
	{
		return;
	}

	private float GetKeysProgress(HashSet<string> in_keys)
	{
		// Reports full progress for any key set, including an empty one.
		return 1f;
	}
}
