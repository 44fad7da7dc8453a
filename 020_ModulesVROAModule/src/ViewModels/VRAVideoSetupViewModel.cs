/*
 * Backs the reward-video setup dialog: it lists the reward videos loaded from the playlist manager
 * and offers add, edit and delete commands. Add and edit open a details dialog that receives the
 * same RewardVideos collection, and a confirmed delete removes an entry from both the manager and
 * the list. Closing with OK runs Save before the base close.
 */
using Common.Icons;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views.Setup;
using System.Windows;
using System.Windows.Controls;

namespace Modules.VROAModule.ViewModels
{
    public class VRAVideoSetupViewModel : BaseDialogViewModel
    {
        private readonly VRAPlaylistManager m_playlistManager;

        /// <summary>
        /// VRA Reward Videos Collection
        /// </summary>
        public ObservableCollection<RewardVideoDTO> RewardVideos { get; set; } = new ObservableCollection<RewardVideoDTO>();

        public VRAVideoSetupViewModel(VRAPlaylistManager playlistManager)
        {
            m_playlistManager = playlistManager;
            AddVideoCommand = new Command(AddVideo);
            EditVideoCommand = new GenericManualCommand<RewardVideoDTO>(EditVideo);
            DeleteVideoCommand = new GenericManualCommand<RewardVideoDTO>(DeleteVideo);

            // The list is filled once, at construction, from the manager's stored reward titles.
            foreach (var reward in VRAPlaylistManager.LoadRewardTitles())
            {
                RewardVideos.Add(reward);
            }

            Title = VRAResources.VRARewardVideoSetup;
            Icon = new VoVideoIcon();
        }

        public VRAPlaylistManager VRAPlaylistManager => m_playlistManager;


        private RewardVideoDTO m_selectedReward;
        public RewardVideoDTO SelectedRewardVideo
        {
            get { return m_selectedReward; }
            set { SetProperty(value, ref m_selectedReward); }
        }

        private void AddVideo()
        {
            // The details dialog receives the shared collection; on OK the reward it produced
            // becomes the selection.
            var vm = new VRAVideoDetailsViewModel(m_playlistManager, RewardVideos);
            var result = SuiteProps.Dialog.ShowDialog(vm);
            if (result.IsOK())
            {
                SelectedRewardVideo = vm.VideoReward;
            }
        }

        private void EditVideo(RewardVideoDTO reward)
        {
            // The dialog result is not used; the details view model works on the shared collection
            // and the given reward.
            var vm = new VRAVideoDetailsViewModel(m_playlistManager, RewardVideos, reward);
            var result = SuiteProps.Dialog.ShowDialog(vm);
        }

        private void DeleteVideo(RewardVideoDTO reward)
        {            
            // The prompt shows the reward name; the entry leaves the list only when the manager
            // reports the deletion succeeded, so both stay in step.
            if (SuiteProps.QuestionMessageBox($"{VRAResources.VRARemoveRewardVideoMessage}\n\n{reward.RewardVideoName}\n\n{Resources.Continue_Question}"))
            {
                if (VRAPlaylistManager.DeleteReward(reward))
                {
                    RewardVideos.Remove(reward);
                }
            }
        }

        private void Save()
        {
        }

        public override void Close(ButtonType buttonType = ButtonType.Close)
        {
            if (buttonType == ButtonType.OK)
            {
                Save();
            }

            base.Close(buttonType);
        }

        public Command AddVideoCommand { get; }
        public GenericManualCommand<RewardVideoDTO> EditVideoCommand { get; }
        public GenericManualCommand<RewardVideoDTO> DeleteVideoCommand { get; }

        /// <summary>
        /// Builds the dialog view, bound to this view model.
        /// </summary>
        protected override FrameworkElement GenerateView()
        {
            return new VRAVideoSetupView(this);
        }
    }
}
