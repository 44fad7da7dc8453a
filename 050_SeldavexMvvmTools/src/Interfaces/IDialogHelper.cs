using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// Shows dialogs, message boxes, input boxes and windows for view models, and keeps the stack
    /// of view models that own them.
    /// </summary>
    public interface IDialogHelper
    {
        IViewModel RootViewModel { get; }
        IDialogOwner DialogOwner { get; }
        void PushView(IViewModel viewModel);
        void PopView(IViewModel viewModel = null);

        /// <summary>
        /// Modal and not topmost unless told otherwise. The timespan, rect and outRect arguments
        /// are optional.
        /// </summary>
        ButtonType ShowDialogWindow(IDialogViewModel viewModel, TimeSpan? timespan = null, Rect? rect = null, bool modal = true,
            bool topmost = false, StructRef<Rect> outRect = null);
        ButtonType ShowDialog(FrameworkElement view);
        ButtonType ShowDialog(IDialogViewModel viewModel);
        ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null);
        MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null);
        MessageBoxResult ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK,
            UIElement icon = null, TimeSpan? timeout = null);
        MessageBoxResult ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null);
        MessageBoxResult ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK,
            UIElement icon = null);
        /// <summary>
        /// The text is passed by ref, so the entered value comes back through it.
        /// </summary>
        bool ShowInputBox(ref string text, string title = null, string textTitle = null, Func<string, bool> validator = null,
            UIElement icon = null);

        /// <summary>
        /// Both overloads default to a non-modal window.
        /// </summary>
        void ShowWindow(IWindowViewModel viewModel = null, Rect? rect = null, bool isModal = false);
        void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenOrClose, bool isModal = false);
        void HideWindow(IWindowViewModel viewModel = null);
        void CloseWindow(IWindowViewModel viewModel);
        void BringToFront(IWindowViewModel viewModel);
        event WindowShownDelegate WindowShown;

        Rect GetPosition(FrameworkElement frameworkElement);
        Rect GetPosition(object viewModel);
        void SetPosition(FrameworkElement frameworkElement, Rect rect, bool setSize = true);
        void SetPosition(object viewModel, Rect rect, bool setSize = true);

        event Action<bool> IsShowingDialogOrMessageBoxChanged;
        bool IsDialogOrMessageBoxShown { get; }
        bool IsMessageBoxShown { get; }

        bool HandleKeyDown(Key key, bool repeat);
        bool HandleKeyUp(Key key);
    }
}
