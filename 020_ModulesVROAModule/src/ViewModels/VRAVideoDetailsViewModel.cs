/*
 * Backs the dialog for choosing and naming a reward video, working on the setup view model that is
 * passed in. Close decides what happens for each button. Close hands the local path choice back to
 * the setup view model. Save validates, then writes the setup view model's selected name and path
 * into VideoDetail. Ok validates, then adds a new entry, copying the file into SelviTixFolderPath
 * first if it isn't an unused known path. If validation fails, Close returns early and the dialog
 * stays open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;

namespace Modules.VROAModule.ViewModels
{
    public class VRAVideoDetailsViewModel : BaseDialogViewModel
    {
        #region Private Variables
        /// <summary>
        /// The setup view model is shared state: its SelectedVideoName and SelectedVideoPath are
        /// the values validated and stored, and its VideoDetails list is the list being checked and
        /// extended.
        /// </summary>
        private readonly VRAVideoSetupViewModel m_vraSetupViewModel;
        private Uri m_selectedVideoPath;
        #endregion

        #region Constructor
        public VRAVideoDetailsViewModel(VRAVideoSetupViewModel vraSetupVideModel, FrameworkElement view)
        {
            m_vraSetupViewModel = vraSetupVideModel;
            m_view = view;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// This is rebuilt on every read as AllVideoPaths minus any path already used by a
        /// VideoDetails entry, compared by Uri equality. A video already assigned is therefore not
        /// offered again.
        /// </summary>
        public List<Uri> AvailableVideoPaths => m_vraSetupViewModel.AllVideoPaths.Where(x => !m_vraSetupViewModel.VideoDetails.Any(y => y.RewardVideoPathUri == x)).ToList();

        public Uri SelectedVideoPath
        {
            get => m_selectedVideoPath;
            set => SetProperty(value, ref m_selectedVideoPath);
        }

        /// <summary>
        /// This is the entry being edited on Save. When it is null, the null-conditional reads in
        /// VideoValidation yield null, so only entries with a null name or path are left out of the
        /// duplicate checks.
        /// </summary>
        public RewardVideoDTO VideoDetail { get; set; }

        public string SelviTixFolderPath { get; set; }
        #endregion

        #region Public Functions
        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            // Buttons other than Close, Save and Ok fall through to the cleanup and base close
            // with no changes.
            switch (buttonType)
            {
                case ButtonType.Close:
                    m_vraSetupViewModel.SelectedVideoPath = SelectedVideoPath;
                    break;
                case ButtonType.Save:
                    if (!VideoValidation()) return;

                    VideoDetail.RewardVideoName = m_vraSetupViewModel.SelectedVideoName;
                    VideoDetail.RewardVideoPathUri = m_vraSetupViewModel.SelectedVideoPath;
                    break;
                case ButtonType.Ok:
                    if (!VideoValidation()) return;

                    var finalPath = m_vraSetupViewModel.SelectedVideoPath;
                    // A path outside the available list is copied into SelviTixFolderPath under its
                    // file name, overwriting any file of that name, and the stored Uri then points
                    // at the copy.
                    if (!AvailableVideoPaths.Any(x => x == finalPath))
                    {
                        File.Copy(finalPath.LocalPath, Path.Combine(SelviTixFolderPath, Path.GetFileName(finalPath.LocalPath)), true);
                        finalPath = new Uri(Path.Combine(SelviTixFolderPath, Path.GetFileName(finalPath.LocalPath)), UriKind.Absolute);
                    }

                    m_vraSetupViewModel.VideoDetails.Add(new RewardVideoDTO { RewardVideoName = m_vraSetupViewModel.SelectedVideoName, RewardVideoPathUri = finalPath });
                    break;
            }

            // This clears the setup selection after any button that got past validation, so the
            // next open starts blank.
            if (View is VRAVideoDetailsView)
            {
                m_vraSetupViewModel.SelectedVideoPath = null;
                m_vraSetupViewModel.SelectedVideoName = null;
            }

            base.Close(buttonType);
        }
        #endregion

        #region Private Functions
        private bool VideoValidation()
        {
            if (string.IsNullOrEmpty(m_vraSetupViewModel.SelectedVideoName) || (m_vraSetupViewModel.SelectedVideoPath == null))
            {
                SuiteProps.ErrorMessageBox(Resources.VRAVideoNamePathEmptyError);
                return false;
            }

            // Names are compared case-insensitively, skipping the entry being edited. For example,
            // with "Intro" stored and a selection of "intro", the check fails unless VideoDetail
            // is the "Intro" entry.
            if (m_vraSetupViewModel.VideoDetails.Where(x => x.RewardVideoName != VideoDetail?.RewardVideoName).Any(x => x.RewardVideoName.Equals(m_vraSetupViewModel.SelectedVideoName, StringComparison.InvariantCultureIgnoreCase)))
            {
                SuiteProps.ErrorMessageBox(Resources.VRADuplicateVideoNameError);
                return false;
            }

            // Only file names are compared, not folders. C:\a\clip.mp4 and D:\b\clip.mp4 count as
            // the same video, which matches copies landing in one folder under their file name.
            if (m_vraSetupViewModel.VideoDetails.Where(x => x.RewardVideoPathUri != VideoDetail?.RewardVideoPathUri).Any(x => Path.GetFileName(x.RewardVideoPathUri.LocalPath) == Path.GetFileName(m_vraSetupViewModel.SelectedVideoPath.LocalPath)))
            {
                SuiteProps.ErrorMessageBox(Resources.VRADuplicateVideoPathError);
                return false;
            }

            return true;
        }
        #endregion
    }
}
