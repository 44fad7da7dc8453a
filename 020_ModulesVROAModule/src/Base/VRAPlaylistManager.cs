using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Localization.Properties;
using Common.SuiteTools;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// Keeps the reward library (named video files) and the playlists made from it, both as JSON files
    /// in the common application data folder, and tracks the playlist and reward chosen for the test.
    /// The selected path is what the reward windows and the remote display play.
    /// </summary>
    public class VRAPlaylistManager : PropertyChangeHelper, IRewardPathSource
    {
        private static readonly string s_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VRA");
        private static readonly string s_rewardsFile = Path.Combine(s_folder, "Rewards.json");
        private static readonly string s_playlistsFile = Path.Combine(s_folder, "Playlists.json");

        private readonly bool m_editable;
        private VRAPlaylist m_selectedPlaylist;
        private RewardVideoDTO m_selectedReward;
        private RewardVideoDTO m_lastReward;

        /// <summary>
        /// An editable manager (playlist setup) loads at once; the test's manager loads on Load.
        /// </summary>
        public VRAPlaylistManager(bool editable)
        {
            m_editable = editable;
            if (editable)
                Load();
        }

        public ObservableCollection<VRAPlaylist> Playlists { get; } = new ObservableCollection<VRAPlaylist>();

        public VRAPlaylist SelectedPlaylist
        {
            get => m_selectedPlaylist;
            set
            {
                if (SetProperty(value, ref m_selectedPlaylist))
                    SelectedReward = value?.RewardVideos.FirstOrDefault();
            }
        }

        public RewardVideoDTO SelectedReward
        {
            get => m_selectedReward;
            set
            {
                if (SetProperty(value, ref m_selectedReward))
                    OnPropertyChanged(nameof(SelectedPath));
            }
        }

        public RewardVideoDTO LastReward
        {
            get => m_lastReward;
            set => SetProperty(value, ref m_lastReward);
        }

        public Uri SelectedPath => m_selectedReward?.RewardVideoPathUri;

        #region Reward library

        /// <summary>
        /// The rewards in the library; with filesOnly, only those whose video file exists.
        /// </summary>
        public static List<RewardVideoDTO> LoadRewardTitles(bool filesOnly = false)
        {
            var rewards = Read<List<RewardVideoDTO>>(s_rewardsFile) ?? new List<RewardVideoDTO>();
            foreach (var reward in rewards)
                reward.RewardVideoPathUri = ToUri(reward.RewardVideoPath);
            return filesOnly ? rewards.Where(r => File.Exists(r.RewardVideoPath)).ToList() : rewards;
        }

        public static void AddReward(RewardVideoDTO reward)
        {
            var rewards = LoadRewardTitles();
            reward.RewardVideoPathUri = ToUri(reward.RewardVideoPath);
            rewards.Add(reward);
            Write(s_rewardsFile, rewards);
        }

        /// <summary>Stores the new name of the reward kept under the same video path.</summary>
        public static void ChangeReward(RewardVideoDTO reward)
        {
            var rewards = LoadRewardTitles();
            var stored = rewards.FirstOrDefault(r => SamePath(r.RewardVideoPath, reward.RewardVideoPath));
            if (stored == null)
                rewards.Add(reward);
            else
                stored.RewardVideoName = reward.RewardVideoName;
            Write(s_rewardsFile, rewards);
        }

        /// <summary>Removes the reward from the library and from every playlist.</summary>
        public static bool DeleteReward(RewardVideoDTO reward)
        {
            var rewards = LoadRewardTitles();
            if (rewards.RemoveAll(r => SamePath(r.RewardVideoPath, reward.RewardVideoPath)) == 0)
                return false;
            Write(s_rewardsFile, rewards);
            var playlists = ReadPlaylists();
            foreach (var playlist in playlists)
                playlist.RewardVideos.RemoveAll(r => SamePath(r.RewardVideoPath, reward.RewardVideoPath));
            Write(s_playlistsFile, playlists);
            return true;
        }

        /// <summary>Opens the library's video of that file name for reading, null when there is none.</summary>
        public static Stream OpenFile(string fileName)
        {
            var reward = LoadRewardTitles(true).FirstOrDefault(r => string.Equals(Path.GetFileName(r.RewardVideoPath), fileName, StringComparison.OrdinalIgnoreCase));
            return reward == null ? null : File.OpenRead(reward.RewardVideoPath);
        }

        /// <summary>
        /// A reward needs a name and a path, and neither may stand already under another reward.
        /// </summary>
        public bool ValidateReward(RewardVideoDTO reward, IEnumerable<RewardVideoDTO> allRewards)
        {
            // The details dialog's Select file sets the reward's Uri: the file picked is its path.
            if (reward.RewardVideoPathUri != null)
                reward.RewardVideoPath = reward.RewardVideoPathUri.LocalPath;
            if (string.IsNullOrWhiteSpace(reward.RewardVideoName) || string.IsNullOrWhiteSpace(reward.RewardVideoPath))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRAVideoNamePathEmptyError);
                return false;
            }
            var others = allRewards.Where(r => !ReferenceEquals(r, reward)).ToList();
            if (others.Any(r => string.Equals(r.RewardVideoName, reward.RewardVideoName, StringComparison.OrdinalIgnoreCase)))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRADuplicateVideoNameError);
                return false;
            }
            if (others.Any(r => SamePath(r.RewardVideoPath, reward.RewardVideoPath)))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRADuplicateVideoPathError);
                return false;
            }
            return true;
        }

        #endregion

        #region Playlists

        /// <summary>Reads the playlists and selects the first; the previous selection is kept when it still stands.</summary>
        public void Load()
        {
            var selectedName = m_selectedPlaylist?.PlaylistName;
            Playlists.Clear();
            var rewards = LoadRewardTitles();
            foreach (var stored in ReadPlaylists())
            {
                var playlist = new VRAPlaylist { PlaylistName = stored.PlaylistName };
                foreach (var entry in stored.RewardVideos)
                {
                    var reward = rewards.FirstOrDefault(r => SamePath(r.RewardVideoPath, entry.RewardVideoPath));
                    if (reward != null)
                        playlist.RewardVideos.Add(reward);
                }
                playlist.IsDirty = false;
                Playlists.Add(playlist);
            }
            SelectedPlaylist = Playlists.FirstOrDefault(p => p.PlaylistName == selectedName) ?? Playlists.FirstOrDefault();
        }

        public void Reload() => Load();

        /// <summary>Drops the selection; the next play starts from the first reward again.</summary>
        public void Reset()
        {
            SelectedPlaylist = null;
            LastReward = null;
        }

        /// <summary>Selects the reward by its number in the selected playlist, as the VROA controller names it.</summary>
        public void Select(int rewardId)
        {
            var rewards = SelectedPlaylist?.RewardVideos;
            if (rewards != null && rewardId >= 0 && rewardId < rewards.Count)
                SelectedReward = rewards[rewardId];
        }

        public void SavePlaylist(VRAPlaylist playlist)
        {
            var playlists = ReadPlaylists();
            playlists.RemoveAll(p => p.PlaylistName == playlist.PlaylistName);
            playlists.Add(new StoredPlaylist(playlist));
            Write(s_playlistsFile, playlists);
            playlist.IsDirty = false;
        }

        public void RenamePlaylist(VRAPlaylist playlist, string name)
        {
            var playlists = ReadPlaylists();
            foreach (var stored in playlists.Where(p => p.PlaylistName == playlist.PlaylistName))
                stored.PlaylistName = name;
            Write(s_playlistsFile, playlists);
            playlist.PlaylistName = name;
        }

        public void DeletePlaylist(VRAPlaylist playlist)
        {
            if (playlist == null)
                return;
            var playlists = ReadPlaylists();
            playlists.RemoveAll(p => p.PlaylistName == playlist.PlaylistName);
            Write(s_playlistsFile, playlists);
            Playlists.Remove(playlist);
            if (SelectedPlaylist == playlist)
                SelectedPlaylist = Playlists.FirstOrDefault();
        }

        #endregion

        #region Storage

        /// <summary>A playlist as stored: its name and the paths of its rewards in order.</summary>
        private class StoredPlaylist
        {
            public StoredPlaylist()
            {
            }

            public StoredPlaylist(VRAPlaylist playlist)
            {
                PlaylistName = playlist.PlaylistName;
                RewardVideos = playlist.RewardVideos.ToList();
            }

            public string PlaylistName { get; set; }

            public List<RewardVideoDTO> RewardVideos { get; set; } = new List<RewardVideoDTO>();
        }

        private static List<StoredPlaylist> ReadPlaylists() => Read<List<StoredPlaylist>>(s_playlistsFile) ?? new List<StoredPlaylist>();

        private static T Read<T>(string file) where T : class
        {
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : null;
        }

        private static void Write(string file, object value)
        {
            Directory.CreateDirectory(s_folder);
            File.WriteAllText(file, JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        private static Uri ToUri(string path) => string.IsNullOrEmpty(path) ? null : new Uri(Path.GetFullPath(path));

        private static bool SamePath(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        #endregion
    }
}
