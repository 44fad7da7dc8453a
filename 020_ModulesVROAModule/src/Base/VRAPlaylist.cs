using System.Collections.Specialized;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// A named, ordered list of reward videos. Any change of name or order marks it dirty, so the
    /// playlist setup saves only the playlists that changed.
    /// </summary>
    public class VRAPlaylist : PropertyChangeHelper
    {
        private string m_playlistName;
        private bool m_isDirty = true;

        public VRAPlaylist()
        {
            RewardVideos.CollectionChanged += OnRewardVideosChanged;
        }

        public string PlaylistName
        {
            get => m_playlistName;
            set
            {
                if (SetProperty(value, ref m_playlistName))
                    IsDirty = true;
            }
        }

        public AsyncObservableCollection<RewardVideoDTO> RewardVideos { get; } = new AsyncObservableCollection<RewardVideoDTO>();

        [JsonIgnore]
        public bool IsDirty
        {
            get => m_isDirty;
            set => SetProperty(value, ref m_isDirty);
        }

        private void OnRewardVideosChanged(object sender, NotifyCollectionChangedEventArgs e) => IsDirty = true;
    }
}
