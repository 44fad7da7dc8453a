/*
 * Edits the details of one reward video, either a new one or an existing entry from the reward
 * list. The constructor chooses the mode: without an entry to edit it starts from an empty reward,
 * and otherwise it binds to the matching item in the list. The browse command fills in the video
 * path from a file picker, and Close validates the reward against the whole list before saving it
 * through the playlist manager.
 */
using Common.Icons;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Interfaces;
using Microsoft.Win32;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views.Setup;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using File = System.IO.File;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRAVideoDetailsViewModel : BaseDialogViewModel
    {
        private readonly VRAPlaylistManager m_playlistManager;

        private RewardVideoDTO m_reward;
        private IList<RewardVideoDTO> m_allVideoRewards;

        /// <summary>
        /// When no list is passed, the rewards are loaded from the stored titles, so validation in
        /// Close compares against the saved set.
        /// </summary>
        public VRAVideoDetailsViewModel(VRAPlaylistManager playlistManager, IList<RewardVideoDTO> allRewards = null, RewardVideoDTO editReward = null)
        {
            m_playlistManager = playlistManager;
            IsNew = editReward == null;
            m_allVideoRewards = allRewards ?? VRAPlaylistManager.LoadRewardTitles();

            if (editReward != null)
            {
                // The bound object is the item from the list that equals editReward, not
                // editReward itself, so field edits land directly on that list entry. First throws
                // if no item matches.
                m_reward = m_allVideoRewards.First(r => r.Equals(editReward));
            }
            else
            {
                m_reward = new RewardVideoDTO();
            }

            BrowseFolderCommand = new ManualCommand(BrowseFolder);

            Title = VRAResources.VRAAddNewVideo;
            Icon = new VoVideoIcon();
            Buttons = new List<DialogButton>()
            {
                IsNew ? new DialogButton(ButtonType.Add) : new DialogButton(ButtonType.Save),
                new DialogButton(ButtonType.Cancel),
            };
        }

        public bool IsNew { get; }

        public RewardVideoDTO VideoReward
        {
            get => m_reward;
            set => SetProperty(value, ref m_reward);
        }

        public override void Close(ButtonType buttonType = ButtonType.None)
        {
            if (buttonType.IsOK())
            {
                // If validation fails the method returns before base.Close, so the dialog stays
                // open for corrections.
                if(!m_playlistManager.ValidateReward(m_reward, m_allVideoRewards))
                    return;
                if (IsNew)
                {
                    VRAPlaylistManager.AddReward(m_reward);
                    // The new reward is also added to the in-memory list so that later validations
                    // against this list include it.
                    m_allVideoRewards.Add(m_reward);
                }
                else
                {
                    VRAPlaylistManager.ChangeReward(m_reward);
                }
            }

            base.Close(buttonType);
        }

        private void BrowseFolder()
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".mp4", //Not needed since we have filter, but just in case.
                Filter = VRAResources.VRAVideoFilesString + " (*.mp4)|*.mp4",
                CheckFileExists = true,
                Title = VRAResources.VRASelectFile,
            };
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                var fileInfo = new FileInfo(openFileDialog.FileName);
                // Files larger than 10,000,000 bytes need confirmation. For example, a
                // 12,000,000-byte file prompts, and answering no leaves the current path
                // unchanged.
                if (fileInfo.Length > 10000000)
                {
                    if(!SuiteProps.QuestionMessageBox($"{VRAResources.VRANewVideoFileSizeError}\n\n{Resources.ContinueAnyway_Question}"))
                        return;
                }
                // The path is stored as an absolute Uri built from the chosen file name.
                VideoReward.RewardVideoPathUri = new Uri(openFileDialog.FileName, UriKind.Absolute);
            }
        }

        public ManualCommand BrowseFolderCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new VRAVideoDetailsView(this);
        }
    }
}
