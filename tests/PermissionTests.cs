using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The microphone (Digimarc) and camera (Zappar) permission flows over the Android stand-in, which grants nothing: each
/// flow takes its refused branch.
/// </summary>
public class PermissionTests : MetaTest
{
    public PermissionTests()
    {
        CreateOnlineSystems();
        Create("AdsSystem", typeof(AdsSystem));
    }

    [Fact]
    public void DigimarcRefusedMicrophoneIsRecordedAsAskedAndNotGranted()
    {
        DigimarcStateSystem digimarc = Create("DigimarcStateSystem", typeof(DigimarcStateSystem)).GetComponent<DigimarcStateSystem>();
        digimarc.InitPostAssetDownload();
        // The system finds the scene's permissions object when a scene loads.
        EngineLoop.SceneBuilder = in_name => Create("AndroidPermissionsDigimarc", typeof(AndroidPermissionsControllerDigimarc));
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("Map");

        digimarc.InitDigimarcAndTryGetMicPermission();
        Assert.True(digimarc.HasMicPermissionBeenAsked());
        Assert.False(digimarc.HasMicPermissionBeenGranted());
        Assert.False(digimarc.IsDigimarcActive());
        // The settings file is named after the account id itself.
        string account = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue();
        Assert.Single(Directory.GetFiles(m_dataDir, "DigimarcSettings_" + account + ".json", SearchOption.AllDirectories));
    }

    [Fact]
    public void ZapparRefusedCameraStartsNothingAndAnswersReachOnlyTheActiveListener()
    {
        foreach (System.Type type in new[] { typeof(GameEventSystem), typeof(BlurSystem), typeof(MiscellaneousStorage), typeof(InputSystem), typeof(PopupManager) })
        {
            Create(type.Name, type);
        }
        AndroidPermissionsControllerZappar permissions = Create("AndroidPermissionsZappar", typeof(AndroidPermissionsControllerZappar))
            .GetComponent<AndroidPermissionsControllerZappar>();
        AndroidPermissionsControllerDigimarc microphone = Create("AndroidPermissionsDigimarc", typeof(AndroidPermissionsControllerDigimarc))
            .GetComponent<AndroidPermissionsControllerDigimarc>();
        ZapparController zappar = Create("ZapparController", typeof(ZapparController)).GetComponent<ZapparController>();
        EngineLoop.Tick(0.1f);

        zappar.StartZappar(ZapparRewardConfirmController.TextContent.ITEMS_AWARDED_AFTER_TUT);
        EngineLoop.Tick(0.1f);
        Assert.False(SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying());

        // Zappar is now the listener: an answer meant for Digimarc is dropped.
        int granted = 0;
        microphone.SetPermissionsGrantedDelegate(() => granted++);
        microphone.StartPermissionsHandling();
        microphone.OnPermissionsResult("android.permission.RECORD_AUDIO:granted");
        Assert.Equal(0, granted);
        // With the plugin subscriptions off, not even the active listener hears an answer.
        int denied = 0;
        permissions.SetAnyPermissionsDeniedDelegate(in_permission => denied++);
        zappar.SetPermissionReceiverListening(false);
        permissions.StartPermissionsHandling();
        Assert.Equal(0, denied);
        zappar.SetPermissionReceiverListening(true);
        permissions.StartPermissionsHandling();
        Assert.Equal(1, denied);
    }
}
