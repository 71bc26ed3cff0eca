// Stand-ins for the device and store plugins Parade uses: TapticPlugin (haptics recorded), MoreMountains.NiceVibrations
// (imported only), AndroidVibration (recorded), SocialConnector (share recorded), UniLocalNotification (keeps the
// registered notifications until cancelled) and Google Play Games (signs a local player in when asked; one
// leaderboard per id keeps the scores reported to it; a saved game is one file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Medium }
    public static class TapticManager
    {
        /// <summary>
        /// Only records the feedback kind, where the real plugin plays a haptic on the device.
        /// </summary>
        public static void Impact(ImpactFeedback feedback) => Engine.Record("haptic: " + feedback);
        public static void Selection() => Engine.Record("haptic: Selection");
    }
}

namespace MoreMountains.NiceVibrations
{
    /// CameraController が using するだけ
    public static class MMVibrationManager { }
}

public static class AndroidVibration
{
    public static void Vibrate(long milliseconds) => Engine.Record("vibrate: " + milliseconds + "ms");
}

namespace SocialConnector
{
    public static class SocialConnector
    {
        public static string LastText, LastUrl, LastImagePath;
        static SocialConnector() { Engine.HostReset += () => LastText = LastUrl = LastImagePath = null; }
        public static void Share(string text, string url, string imagePath)
        {
            LastText = text; LastUrl = url; LastImagePath = imagePath;
            Engine.Record("share: \"" + text + "\" " + url + " " + imagePath);
        }
    }
}

public static class UniLocalNotification
{
    public class Notification { public int seconds; public string title, message; }
    public static readonly List<Notification> Registered = new List<Notification>();
    static UniLocalNotification() { Engine.HostReset += () => Registered.Clear(); }
    public static void Initialize() { }
    public static void Register(int seconds, string title, string message)
    {
        Registered.Add(new Notification { seconds = seconds, title = title, message = message });
        Engine.Record("notification booked in " + seconds + "s: " + title + " " + message);
    }
    public static void CancelAll()
    {
        if (Registered.Count > 0) Engine.Record("notifications cancelled");
        Registered.Clear();
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success, AuthenticationError }
    public enum DataSource { ReadCacheOrNetwork }
    public enum ConflictResolutionStrategy { UseLongestPlaytime }
    public interface ISavedGameMetadata
    {
        DateTime LastModifiedTimestamp { get; }
    }
    public struct SavedGameMetadataUpdate
    {
        public string description;
        public class Builder
        {
            string description;
            public Builder WithUpdatedDescription(string d) { description = d; return this; }
            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate { description = description };
        }
    }
    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolution, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi.SavedGame;

    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        public static PlayGamesPlatform Instance { get; private set; }
        /// 板ごとに送られたスコア
        public static readonly Dictionary<string, List<long>> Leaderboards = new Dictionary<string, List<long>>();
        static PlayGamesPlatform() { Engine.HostReset += () => { Instance = null; Leaderboards.Clear(); }; }
        public static PlayGamesPlatform Activate()
        {
            if (Instance == null) Instance = new PlayGamesPlatform();
            Social.Active = Instance;
            return Instance;
        }

        public bool authenticated { get; private set; }
        public ILocalUser localUser => this;
        public ISavedGameClient SavedGame { get; } = new SavedGames();
        public void Authenticate(Action<bool> callback) => Authenticate(callback, false);
        public void Authenticate(Action<bool> callback, bool silent)
        {
            // 黙っての再サインインは、前にサインインした端末だけ
            bool ok = !silent || File.Exists(SignedInMark);
            if (ok) { authenticated = true; File.WriteAllText(SignedInMark, "signed in"); Engine.Record("play games: signed in"); }
            Engine.After(0.1f, () => callback(ok));
        }
        public void SignOut()
        {
            authenticated = false;
            if (File.Exists(SignedInMark)) File.Delete(SignedInMark);
            Engine.Record("play games: signed out");
        }
        static string SignedInMark => Path.Combine(Application.persistentDataPath, "playgames-signedin");
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!authenticated) { callback?.Invoke(false); return; }
            if (!Leaderboards.TryGetValue(board, out var scores)) Leaderboards[board] = scores = new List<long>();
            scores.Add(score);
            Engine.Record("leaderboard " + board + ": " + score);
            callback?.Invoke(true);
        }
        /// <summary>
        /// Only records a line here, where the real Play Games plugin opens the leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI() => Engine.Record("leaderboard: shown");

        class Metadata : ISavedGameMetadata
        {
            internal string file;
            public DateTime LastModifiedTimestamp => File.Exists(Path) ? File.GetLastWriteTime(Path) : DateTime.MinValue;
            internal string Path => System.IO.Path.Combine(Application.persistentDataPath, "cloud-" + file + ".sav");
        }
        class SavedGames : ISavedGameClient
        {
            /// <summary>
            /// Ignores source and resolution, so no conflict between copies is ever resolved here,
            /// while the real client uses the strategy to pick a version; the file name alone
            /// chooses the local file.
            /// </summary>
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolution, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                var status = Instance.authenticated ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError;
                Engine.After(0.1f, () => callback(status, new Metadata { file = filename }));
            }
            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback)
            {
                var m = (Metadata)metadata;
                byte[] data = File.Exists(m.Path) ? File.ReadAllBytes(m.Path) : new byte[0];
                Engine.After(0.1f, () => callback(SavedGameRequestStatus.Success, data));
            }
            /// <summary>
            /// The update is ignored, so a description set through Builder is not stored, unlike
            /// the real client, which keeps it in the saved game's metadata.
            /// </summary>
            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                var m = (Metadata)metadata;
                File.WriteAllBytes(m.Path, data);
                Engine.Record("play games: saved game written (" + data.Length + " bytes)");
                Engine.After(0.1f, () => callback(SavedGameRequestStatus.Success, m));
            }
        }
    }
}
