/*
 * Drives the playlist setup dialog. It owns one VRAPlaylistManager, and its commands act on that
 * manager's SelectedPlaylist and on SelectedReward within it. Adding, renaming and deleting
 * playlists go through child dialogs or a confirmation box. The video commands add, remove or
 * reorder entries in the selected playlist's RewardVideos directly. Closing with OK saves each
 * playlist whose IsDirty flag is set, through the manager; other buttons skip that step.
 */
using System.Linq;
using System.Windows;
using Common.Icons;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views.Setup;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRAPlaylistSetupViewModel : BaseDialogViewModel
    {
        public VRAPlaylistSetupViewModel()
        {
            // The same manager instance is handed to every child dialog opened here, so playlists
            // they add or rename appear in the Playlists collection this dialog reads.
            VRAPlaylistManager = new VRAPlaylistManager(true);
            // Up and Down share one handler, and the sign of the step is the offset later given to
            // Move.
            UpCommand = new ManualCommand(() => UpDown(-1));
            DownCommand = new ManualCommand(() => UpDown(1));

            AddPlaylistCommand = new ManualCommand(AddPlaylist);
            EditPlaylistCommand = new ManualCommand(EditPlaylist);
            DeletePlaylistCommand = new ManualCommand(DeletePlaylist);

            AddVideoFromListCommand = new Command(AddVideoFromList);
            AddNewVideoCommand = new Command(AddNewVideo);
            DeleteVideoCommand = new GenericManualCommand<RewardVideoDTO>(DeleteVideo);

            Title = VRAResources.VRAPlaylistSetup;
            Icon = new VoVideoIcon();
            Buttons = new System.Collections.Generic.List<DialogButton> { new DialogButton(ButtonType.OK), new DialogButton(ButtonType.Cancel) };
        }

        public VRAPlaylistManager VRAPlaylistManager { get; }

        /// <summary>
        /// Moves the selected reward one place within its playlist. Example: with three videos and
        /// the reward at index 2, Down is ignored because 2 equals Count - 1, while Up moves it
        /// from 2 to 1. An index of -1 is ignored too, so Move only receives positions inside the
        /// list.
        /// </summary>
        void UpDown(int direction)
        {
            var rewardIndex = Index;
            if (rewardIndex == -1)
                return;

            if (rewardIndex == 0 && direction == -1)
                return;

            if (rewardIndex == SelectedPlaylist.RewardVideos.Count() - 1 && direction == 1)
                return;

            SelectedPlaylist.RewardVideos.Move(rewardIndex, rewardIndex + direction);
        }

        private VRAPlaylist SelectedPlaylist => VRAPlaylistManager.SelectedPlaylist;

        /// <summary>
        /// Yields -1 when no playlist is selected, when it has no RewardVideos collection, or when
        /// SelectedReward is not in it; UpDown treats all three cases as nothing to move.
        /// </summary>
        private int Index => VRAPlaylistManager.SelectedPlaylist?.RewardVideos?.IndexOf(SelectedReward) ?? -1;

        #region Playlist handlers
        /// <summary>
        /// The child dialog appends a new playlist to the end of Playlists, which is why the last
        /// entry is selected once the dialog reports OK.
        /// </summary>
        private void AddPlaylist()
        {
            if (SuiteProps.Dialog.ShowDialog(new VRAPlaylistViewModel(VRAPlaylistManager)
            {
                Title = VRAResources.AddNewPlaylist,
                Icon = new LogIcon(),
                Buttons = new System.Collections.Generic.List<DialogButton>
                {
                    new DialogButton(ButtonType.Add),
                    new DialogButton(ButtonType.Close)
                }
            }).IsOK())
            {
                // Select last created playlist
                VRAPlaylistManager.SelectedPlaylist = VRAPlaylistManager.Playlists.LastOrDefault();
            }
        }

        /// <summary>
        /// Passes the current name and the playlist itself. The child uses Playlist both to exclude
        /// it from the duplicate-name check and as the target of RenamePlaylist, so the result is
        /// not checked here.
        /// </summary>
        private void EditPlaylist()
        {
            SuiteProps.Dialog.ShowDialog(new VRAPlaylistViewModel(VRAPlaylistManager)
            {
                Title = VRAResources.EditPlaylist,
                Icon = new LogIcon(),
                Buttons = new System.Collections.Generic.List<DialogButton>
                {
                    new DialogButton(ButtonType.Apply),
                    new DialogButton(ButtonType.Close)
                },
                PlaylistName = SelectedPlaylist.PlaylistName,
                Playlist = SelectedPlaylist
            });
        }

        private void DeletePlaylist()
        {
            if (SuiteProps.QuestionMessageBox(VRAResources.VRARemovePlaylistMessage + "\n\n" + VRAPlaylistManager.SelectedPlaylist.PlaylistName + "\n\n" + Resources.Continue_Question, null, MessageBoxButton.YesNo))
            {
                // A failure from the manager is shown as a warning instead of propagating, so the
                // setup dialog stays open.
                try
                {
                    VRAPlaylistManager.DeletePlaylist(VRAPlaylistManager.SelectedPlaylist);
                }
                catch (System.Exception e)
                {
                    SuiteProps.WarningMessageBox(e.Message);
                }
            }
        }
        #endregion

        #region Video handlers
        private void AddVideoFromList()
        {
            // The selector gets the manager and the target playlist and does any adding itself;
            // its dialog result is not used here.
            SuiteProps.Dialog.ShowDialog(new VRARewardVideoSelectorViewModel(VRAPlaylistManager, SelectedPlaylist));
        }

        private void AddNewVideo()
        {
            var videoEditor = new VRAVideoDetailsViewModel(VRAPlaylistManager);
            if (SuiteProps.Dialog.ShowDialog(videoEditor).IsOK())
            {
                SelectedPlaylist.RewardVideos.Add(videoEditor.VideoReward);
                // Selecting the new entry at once lets Up and Down act on it without another
                // click.
                SelectedReward = videoEditor.VideoReward;
            }
        }

        /// <summary>
        /// The entry comes from the command parameter, not from SelectedReward, so the view decides
        /// which row is removed.
        /// </summary>
        private void DeleteVideo(RewardVideoDTO videoDetails)
        {
            if (SuiteProps.QuestionMessageBox(string.Format(VRAResources.VRARemoveRewardVideoMessage, videoDetails.RewardVideoName) + "\n\n" + Resources.Continue_Question, null, MessageBoxButton.YesNo))
            {
                SelectedPlaylist.RewardVideos.Remove(videoDetails);
            }
        }

        public RewardVideoDTO SelectedReward
        {
            get => m_selectedReward;
            set => SetProperty(value, ref m_selectedReward, "SelectedReward");
        }

        RewardVideoDTO m_selectedReward;

        #endregion

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            if (buttonType == ButtonType.OK)
            {
                // Only playlists flagged dirty are written, before the base close runs.
                foreach (var playlist in VRAPlaylistManager.Playlists)
                {
                    if (playlist.IsDirty)
                    {
                        VRAPlaylistManager.SavePlaylist(playlist);
                    }
                }
            }

            base.Close(buttonType);
        }

        public ManualCommand UpCommand { get; }
        public ManualCommand DownCommand { get; }

        public ManualCommand AddPlaylistCommand { get; }
        public ManualCommand EditPlaylistCommand { get; }
        public ManualCommand DeletePlaylistCommand { get; }
        public Command AddVideoFromListCommand { get; }
        public Command AddNewVideoCommand { get; }
        public GenericManualCommand<RewardVideoDTO> DeleteVideoCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new VRAPlaylistSetupView(this);
        }
    }
}
