/*
 * Mirrors the SaveData file to a Google Play Games saved game named FILE_NAME. The PlayerPrefs key
 * saveInGooglePlay records whether the player chose cloud saving. Sync signs in silently at
 * startup. Login signs in interactively and, when asked, lets the popup choose between
 * UseCloudData and UseDeviceData if the cloud copy has any bytes. Every cloud step runs through
 * callbacks, from Open to Read or CommitUpdate, and any status other than Success goes to Failed.
 */
using System;
using System.IO;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SceneManagement;

// Google Play のクラウドに保存データを預ける（PlayerPrefs "saveInGooglePlay" が 1 の時）
public static class SaveToCloud
{
    const string FILE_NAME = "parade";
    static SettingController settingController;

    // 起動時: 前に Google Play を選んでいれば黙ってサインインし、端末のデータをクラウドに預け直す
    public static void Sync(LoadingController loadingController)
    {
        if (PlayerPrefs.GetInt("saveInGooglePlay", 0) != 1)
        {
            loadingController.LoadedFromPlayGames();
            return;
        }
        // The second argument true requests a silent sign-in with no UI.
        PlayGamesPlatform.Activate().Authenticate(success => {
            if (success)
            {
                UseDeviceData();
            }
            // This runs whether or not sign-in succeeded, so loading never waits on Google Play.
            loadingController.LoadedFromPlayGames();
        }, true);
    }

    // 設定画面から: サインインして、クラウドにデータがあればどちらを使うか選んでもらう
    public static void Login(bool askWhichData, SettingController controller, ForceLoginPopup forceLoginPopup)
    {
        // The controller is kept statically for the later callbacks in UseCloudData and Failed.
        // Sync never sets it, so it stays null until Login runs.
        settingController = controller;
        PlayGamesPlatform.Activate().Authenticate(success => {
            controller.HideCover();
            if (!success)
            {
                return;
            }
            controller.GPSButtonSignIn(false);
            Open(game => Read(game, data => {
                // An empty cloud save leaves nothing to choose between, so the device data is
                // uploaded straight away.
                if (askWhichData && data.Length > 0)
                {
                    // The popup receives the cloud save's last-modified time as text.
                    forceLoginPopup.ShowPopup(game.LastModifiedTimestamp.ToString());
                }
                else
                {
                    UseDeviceData();
                }
            }));
        }, false);
    }

    // どちらを使うか選んだ時（クラウドにデータがなければすぐ）から Google Play に預ける
    public static void UseCloudData()
    {
        Open(game => Read(game, data => {
            PlayerPrefs.SetInt("saveInGooglePlay", 1);
            TakeCloudData(data);
            if (settingController != null)
            {
                settingController.SuccessRestore();
            }
            else
            {
                // With no settings screen to notify, reloading scene 0 restarts the game on the
                // downloaded data.
                SceneManager.LoadScene(0);
            }
        }));
    }

    public static void UseDeviceData()
    {
        PlayerPrefs.SetInt("saveInGooglePlay", 1);
        // Saving first makes the file hold the current in-memory values before its bytes are read
        // for upload.
        SaveData.Save();
        byte[] data = File.ReadAllBytes(SaveData.FilePath);
        Open(game => PlayGamesPlatform.Instance.SavedGame.CommitUpdate(game,
            new SavedGameMetadataUpdate.Builder().WithUpdatedDescription("PARADE " + DateTime.Now).Build(), data,
            (status, saved) => Debug.Log("cloud save: " + status)));
    }

    public static void SignOut()
    {
        PlayGamesPlatform.Activate().SignOut();
    }

    static void Open(Action<ISavedGameMetadata> opened)
    {
        // Conflicting cloud copies are settled by keeping the one with the longest playtime, and
        // cached data may be returned.
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(FILE_NAME, DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseLongestPlaytime, (status, game) => {
                if (status == SavedGameRequestStatus.Success)
                {
                    opened(game);
                }
                else
                {
                    Failed(status);
                }
            });
    }

    static void Read(ISavedGameMetadata game, Action<byte[]> read)
    {
        PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, (status, data) => {
            if (status == SavedGameRequestStatus.Success)
            {
                read(data);
            }
            else
            {
                Failed(status);
            }
        });
    }

    // 開けない・読めない時: どちらのデータも上書きせず、設定のボタンは今の選択に戻す
    static void Failed(SavedGameRequestStatus status)
    {
        Debug.LogWarning("cloud save: " + status);
        if (settingController != null)
        {
            // The button goes back to offering sign-in only if cloud saving was never chosen: a
            // flag of 0 gives true, and a flag of 1 gives false.
            settingController.GPSButtonSignIn(PlayerPrefs.GetInt("saveInGooglePlay", 0) == 0);
        }
    }

    static void TakeCloudData(byte[] data)
    {
        // The file is overwritten first and then reloaded, so the values in memory match the cloud
        // copy.
        File.WriteAllBytes(SaveData.FilePath, data);
        SaveData.Load();
    }
}
