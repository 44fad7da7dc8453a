/*
 * Lets the user pick which reward videos belong to one playlist, working on copies so nothing
 * changes until the dialog is confirmed. The constructor loads every known reward title, copies
 * each into an editable item and pre-selects the items whose name already appears in the playlist.
 * The user toggles items, or flips all of them through the select/deselect-all command. Closing
 * with OK makes the playlist's reward list match the selection by adding and removing videos,
 * matched by name.
 */
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views.Setup;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using File = System.IO.File;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRARewardVideoSelectorViewModel : BaseDialogViewModel
    {
        private readonly VRAPlaylist m_playlist;
        private readonly ObservableCollection<RewardVideoDTOViewModel> m_rewardVideos;

        /// <summary>
        /// When no playlist is passed, the manager's currently selected playlist is edited instead.
        /// </summary>
        public VRARewardVideoSelectorViewModel(VRAPlaylistManager playlistManager, VRAPlaylist playlist = null)
        {
            m_rewardVideos = new ObservableCollection<RewardVideoDTOViewModel>();

            m_playlist = playlist ?? playlistManager.SelectedPlaylist;
            foreach (var reward in VRAPlaylistManager.LoadRewardTitles())
            {
                var editiableReward = new RewardVideoDTOViewModel();
                // Each title is copied into a new item, so toggling IsSelected here never touches
                // the loaded titles or the playlist.
                CloneHelper.Copy(reward, editiableReward);
                RewardVideos.Add(editiableReward);
                // Matching is by RewardVideoName rather than by reference, because the playlist
                // holds different object instances than the freshly loaded titles.
                editiableReward.IsSelected = m_playlist.RewardVideos.Any(r => r.RewardVideoName == reward.RewardVideoName);
            }

            // The command can run only while at least one video is listed.
            SelectDeselectAllCommand = new Command(SelectDeselectAllVideos, () => RewardVideos.Count > 0);

            Title = VRAResources.VRASelviTixVideoFolder;
            Icon = new VoVideoIcon();
            Buttons = new List<DialogButton>()
            {
                new DialogButton(ButtonType.OK),
                new DialogButton(ButtonType.Cancel),
            };
        }

        public ObservableCollection<RewardVideoDTOViewModel> RewardVideos
        {
            get { return m_rewardVideos; }
        }

        private void SelectDeselectAllVideos()
        {
            // If anything is selected, everything is cleared; otherwise everything is selected.
            // For example, with 2 of 5 selected one click clears all 5, and a second click selects
            // all 5.
            bool anySelected = RewardVideos.Any(x => x.IsSelected);
            foreach (var rewardVideoDTO in RewardVideos)
            {
                rewardVideoDTO.IsSelected = !anySelected;
            }
        }

        public override void Close(ButtonType buttonType = ButtonType.None)
        {
            // Any other button leaves the playlist exactly as it was.
            if (buttonType.IsOK())
            {
                // Notifications are held back while the list is rebuilt item by item and turned on
                // again afterwards.
                m_playlist.RewardVideos.SuppressNotifications(true);
                foreach (var reward in RewardVideos)
                {
                    if (reward.IsSelected)
                    {
                        // The name check stops a video that is already in the playlist from being
                        // added twice.
                        if (!m_playlist.RewardVideos.Any(r => r.RewardVideoName == reward.RewardVideoName))
                            m_playlist.RewardVideos.Add(reward);
                    }
                    else
                    {
                        var rew = m_playlist.RewardVideos.FirstOrDefault(r => r.RewardVideoName == reward.RewardVideoName);
                        if (rew != null)
                            m_playlist.RewardVideos.Remove(rew);
                    }
                }
                m_playlist.RewardVideos.SuppressNotifications(false);
            }

            base.Close(buttonType);
        }

        public Command SelectDeselectAllCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new VRARewardVideoSelectorView(this);
        }
    }
}
