/*
 * LegendCommands bundles four optional commands for a legend entry. BaseLegendViewModel wraps a
 * LegendItemViewModel, exposes those commands and tracks whether the entry's data or comment is
 * being edited. Entering an edit mode takes over the keyboard so that Escape ends the edit, and
 * leaving it restores the saved keyboard state. Both edit flags share one timer that blocks a new
 * edit for 250 ms after the last one ended.
 */
using System;
using System.Windows.Input;
using Common.Interfaces.ModuleInterface;
using Common.SelviTixUiElements.Module.ViewModels.Common;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Modules.BaseModule.ViewModels.Common {
    public class LegendCommands : ILegendCommands {
        public ICommand DeleteLegendItemCommand { get; set; }
        public ICommand CopyLegendItemToOppositeEarCommand { get; set; }
        public ICommand EditLegendItemDataCommand { get; set; }
        public ICommand EditLegendItemCommentsCommand { get; set; }
        /// <summary>
        /// Each command defaults to null, which leaves that action unavailable.
        /// </summary>
        public LegendCommands(ICommand delete=null, ICommand copyToOppositeEar=null, ICommand editData=null, ICommand editComments=null) {
            DeleteLegendItemCommand = delete;
            CopyLegendItemToOppositeEarCommand = copyToOppositeEar;
            EditLegendItemDataCommand = editData;
            EditLegendItemCommentsCommand = editComments;
        }
    }
    public class BaseLegendViewModel : PropertyChangeHelper {
        protected readonly LegendItemViewModel m_legendItemViewModel;
        protected bool m_isEditingData;
        protected bool m_isEditingComment;
        private object m_kbdOverriderState;

        public BaseLegendViewModel(ICurveViewModel curveViewModel, ILegendCommands commands = null)
            : this(new LegendItemViewModel(curveViewModel), commands) { }
        /// <summary>
        /// The timer starts at construction, so no edit can begin in the first 250 ms of the
        /// object's life either.
        /// </summary>
        protected DateTime m_timer = DateTime.Now;
        public BaseLegendViewModel(LegendItemViewModel legendItemViewModel, ILegendCommands commands = null) {
            m_legendItemViewModel = legendItemViewModel;
            DeleteLegendItemCommand = commands?.DeleteLegendItemCommand;
            CopyToOppositeEarCommand = commands?.CopyLegendItemToOppositeEarCommand;
            EditDataCommand = commands?.EditLegendItemDataCommand;
            // With no comment command supplied, the fallback simply switches on comment editing;
            // the other commands have no fallback and stay null.
            EditCommentCommand = commands?.EditLegendItemCommentsCommand ?? new ManualCommand(() => {
                IsEditingComment = true;
            });
        }

        public LegendItemViewModel LegendItemViewModel => m_legendItemViewModel;
        public ICurveViewModel CurveViewModel => m_legendItemViewModel.CurveViewModel;

        public bool IsEditingData {
            get => m_isEditingData;
            set {
                if(m_isEditingData == value) return;
                // Example: an edit that ends at time t resets the timer, and a request to edit at
                // t + 100 ms is dropped here, leaving the flag false and raising no notification.
                if(value) {
                    if((DateTime.Now - m_timer).TotalMilliseconds < 250)
                        return;
                }
                else {
                    m_timer = DateTime.Now;
                }
                m_isEditingData = value;
                // The Escape action sets the flag back to false through this same setter, which
                // restores the keyboard and raises the notification.
                OverrideKeyboard(m_isEditingData, () => IsEditingData = false);
                OnPropertyChanged(nameof(IsEditingData));
            }
        }

        public bool IsEditingComment {
            get => m_isEditingComment;
            set {
                if(m_isEditingComment == value)
                    return;
                if(value) {
                    if((DateTime.Now - m_timer).TotalMilliseconds < 250)
                        return;
                }
                else {
                    m_timer = DateTime.Now;
                }
                m_isEditingComment = value;
                OverrideKeyboard(m_isEditingComment, () => IsEditingComment = false);
                OnPropertyChanged(nameof(IsEditingComment));
            }
        }

        protected void OverrideKeyboard(bool doOverride, Action escAction = null) {
            // The overrider is resolved on every call; when none is registered, editing proceeds
            // without keyboard capture.
            var kbdOverrider = SeldavexServiceProvider.Resolve<IKeyboardOverrider>();

            if(kbdOverrider == null) return;
            if(doOverride) {
                // The state is saved first so leaving the edit can put it back. Key-up handlers
                // return false, and key-down handlers run the escape action only for a
                // non-repeated Escape, also returning false.
                m_kbdOverriderState = kbdOverrider.SaveState();
                kbdOverrider.OverrideKeyUp = key => false;
                kbdOverrider.OverrideKeyDown = (key, repeat) => {
                    if(!repeat && key.Key == System.Windows.Input.Key.Escape) escAction?.Invoke();
                    return false;
                };
                kbdOverrider.PreviewMode = false;
            }
            else if(m_kbdOverriderState != null) {
                kbdOverrider.RestoreState(m_kbdOverriderState);
                m_kbdOverriderState = null;
            }
        }
        public ICommand EditCommentCommand { get; }
        public ICommand EditDataCommand { get; }
        public ICommand DeleteLegendItemCommand { get; }
        public ICommand CopyToOppositeEarCommand { get; }

        /// <summary>
        /// Each read returns a new delegate that highlights the curve while the mouse is over the
        /// entry; the second argument is ignored.
        /// </summary>
        public Action<bool, object> IsMouseOverAction =>
            (isMouseOver, _) => {
                if(m_legendItemViewModel?.CurveViewModel != null)
                    m_legendItemViewModel.CurveViewModel.IsHighlighted = isMouseOver;
            };
    }
}
