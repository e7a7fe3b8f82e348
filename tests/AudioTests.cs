/*
 * Loads the audio banks in the order the game does: global banks before and after download, then
 * each scene's local banks. It plays sounds while the console is captured, so the audio system's
 * log can be checked. The log must stay silent for sounds from loaded banks. It must report a
 * missing clip once that clip's scene bank is cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The audio banks as the game loads them: the global ones at the boot, each scene's own when it loads.</summary>
public class AudioTests : EngineTest
{
    [Fact]
    public void EachScenesBanksPlayTheirSoundsBesideTheGlobalOnesAndLeavingASceneDropsItsOwn()
    {
        SceneTree.ProvidePrefabs(new Dictionary<string, string[]> { { "Audio/AudioSource", new[] { "AudioSource AudioSource AudioSourceData PooledGameObject" } } });
        SceneTree.Build(new[] { "TaggedResourceLoadSystem TaggedResourceLoadSystem", "AudioSystem AudioSystem" }, null);
        // The tags are determined and a frame is run before any bank loads.
        AppSingleton<TaggedResourceLoadSystem>.GetInstance().DetermineTags("English");
        EngineLoop.Tick(0.1f);
        AudioSystem audio = AppSingleton<AudioSystem>.GetInstance();
        string[] level = { "Audio/Banks/LevelAudioBank", "Audio/Banks/MysteryBoxAudioBank" };
        string[] social = { "Audio/Banks/SocialChallengeAudioBank", "Audio/Banks/MysteryBoxAudioBank" };
        // The console is redirected to a StringWriter; the finally block restores it, so later
        // output is not swallowed even when an assertion fails.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            audio.LoadGlobalBanksPreDownload();
            audio.LoadGlobalBanksPostDownload();
            audio.LoadBanks(level, AudioSystem.AudioBankType.LOCAL);
            audio.Play("AimStart");
            audio.PlayMusicTrack("LevelBeachMusic");
            audio.ClearLocalBanks(level);
            // MysteryBoxAudioBank is in both lists; after the level banks are cleared and the
            // social ones loaded, every sound played here must play without the audio system
            // logging anything.
            audio.LoadBanks(social, AudioSystem.AudioBankType.LOCAL);
            audio.Play("SCBarLoop");
            audio.Play("MB_Key");
            audio.Play("Select");
            audio.PlayMusicTrack("SocialMusic");
            Assert.DoesNotContain("AudioSystem", log.ToString());

            audio.Play("AimStart");
            // AimStart played cleanly before the switch; now it logs a missing clip, which shows
            // the level bank's sounds left with ClearLocalBanks.
            Assert.Contains("No audio clips with id in bank: AimStart", log.ToString());
        }
        finally
        {
            Console.SetOut(console);
        }
    }
}
