/*
 * Implements IDialogHelper without showing any window: every method either does nothing or hands
 * back a fixed answer at once. The message-box methods pick that answer from the button set: OK
 * and OKCancel give OK, and any other set gives Yes. The callback forms invoke their callback
 * synchronously before returning. The show-dialog methods report Accept, the timed message box
 * reports Cancel, the input box reports false, position queries return default(Rect) and the
 * shown-state flags stay false, so callers always take their confirming branch with no user
 * present.
 */
using Seldavex.MvvmTools.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SelviTix.Studio.Services
{
    class DialogHelperStub : IDialogHelper
    {
        public bool IsWindowed { get; set; }
        /// <summary>
        /// RootViewModel and DialogOwner are get-only with no initializer, so both always read
        /// null.
        /// </summary>
        public IViewModel RootViewModel { get; }
        public IDialogOwner DialogOwner { get; }

        public void PushView(IViewModel view)
        {
        }

        public void PopView(IViewModel view = null)
        {
        }

        /// <summary>
        /// Returns Accept without looking at any argument; an outRect passed in is left as it was.
        /// </summary>
        public ButtonType ShowDialogWindow(IDialogViewModel viewModel, TimeSpan? timespan = null, Rect? rect = null, bool modal = true, bool topmost = true, StructRef<Rect> outRect = null)
        {
            return ButtonType.Accept;
        }

        public ButtonType ShowDialog(FrameworkElement view)
        {
            return ButtonType.Accept;
        }

        public ButtonType ShowDialog(IDialogViewModel viewModel)
        {
            return ButtonType.Accept;
        }

        public void HideWindow(IWindowViewModel viewModel = null)
        {
        }

        /// <summary>
        /// The callback runs on the caller's thread before this method returns, so code after the
        /// call already sees the result. For example, YesNo yields Yes and OKCancel yields OK. A
        /// null resultAction throws NullReferenceException when it is invoked.
        /// </summary>
        public void ShowMessageBox(Action<MessageBoxResult> resultAction, string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK || messageBoxButton == MessageBoxButton.OKCancel)
            {
                resultAction(MessageBoxResult.OK);
            }
            else
            {
                resultAction(MessageBoxResult.Yes);
            }
        }

        public ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null)
        {
            // Answers with the type of the first listed button. A null list and an empty list both
            // fall through to Cancel, because the null-conditional comparison is false for both.
            if (buttons?.Count > 0)
                return buttons[0].ButtonType;
            return ButtonType.Cancel;
        }

        /// <summary>
        /// The values array is not passed back: the callback receives null in its place, so a
        /// callback must not index it.
        /// </summary>
        public void ShowMessageBox(Action<MessageBoxResult, object[]> resultAction, object[] values, string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK || messageBoxButton == MessageBoxButton.OKCancel)
            {
                resultAction(MessageBoxResult.OK, null);
            }
            else
            {
                resultAction(MessageBoxResult.Yes, null);
            }
        }

        public void ShowMessageBoxWindow(Action<MessageBoxResult> resultAction, string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK || messageBoxButton == MessageBoxButton.OKCancel)
            {
                resultAction(MessageBoxResult.OK);
            }
            else
            {
                resultAction(MessageBoxResult.Yes);
            }
        }

        public void ShowMessageBoxWindow(Action<MessageBoxResult, object[]> resultAction, object[] values, string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK || messageBoxButton == MessageBoxButton.OKCancel)
            {
                resultAction(MessageBoxResult.OK, null);
            }
            else
            {
                resultAction(MessageBoxResult.Yes, null);
            }
        }

        public MessageBoxResult ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK,
            UIElement icon = null)
        {
            if (messageBoxButton == MessageBoxButton.OK || messageBoxButton == MessageBoxButton.OKCancel)
            {
                return MessageBoxResult.OK;
            }
            else
            {
                return MessageBoxResult.Yes;
            }
        }
        public Task<MessageBoxResult> ShowAsyncMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK,
            UIElement icon = null)
        {
            // The task is created cold and started with Task.Start, which queues it on the current
            // task scheduler. Awaiting it yields the same answer the synchronous overloads give.
            Task<MessageBoxResult> t = new Task<MessageBoxResult>(() =>
                (messageBoxButton == MessageBoxButton.OK || messageBoxButton == MessageBoxButton.OKCancel) ? MessageBoxResult.OK : MessageBoxResult.Yes);

            t.Start();
            return t;
        }

        public MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK,
            UIElement icon = null)
        {
            // Runs the same choice through a started task and blocks on Result, so the caller
            // waits until the task has run.
            Task<MessageBoxResult> t = new Task<MessageBoxResult>(() =>
                (messageBoxButton == MessageBoxButton.OK || messageBoxButton == MessageBoxButton.OKCancel) ? MessageBoxResult.OK : MessageBoxResult.Yes);

            t.Start();
            return t.Result;

        }

        public MessageBoxResult ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK,
            UIElement icon = null, TimeSpan? timeout = null)
        {
            // Reports Cancel whatever the button set or timeout.
            return MessageBoxResult.Cancel;
        }

        public bool ShowInputBox(ref string text, string title = null, string textTitle = null, Func<string,bool> validator = null,
            UIElement icon = null)
        {
            // Returns false and leaves text unchanged, so callers take their not-confirmed branch.
            return false;
        }

        public void CloseMessageBox()
        {
        }

        public void CloseWindow(IWindowViewModel viewModel)
        {
        }

        public void CloseDialog(IDialogViewModel viewModel, ButtonType buttonType = ButtonType.Accept)
        {
        }

        public void CloseDialog(IDialogViewModel viewModel)
        {
        }

        public event WindowShownDelegate WindowShown;
        public event Action<bool> IsShowingDialogOrMessageBoxChanged;

        public void BringToFront(IWindowViewModel viewModel)
        {
        }

        public Rect GetPosition(FrameworkElement window)
        {
            // default(Rect) is the zero-size rectangle at the origin, which differs from
            // Rect.Empty and its infinite position and negative-infinity size.
            return default(Rect);
        }

        public Rect GetPosition(object viewModel)
        {
            return default(Rect);
        }

        /// <summary>
        /// Both flags are constant false, which matches the class never displaying anything.
        /// </summary>
        public bool IsDialogOrMessageBoxShown => false;
        public bool IsMessageBoxShown => false;

        public void SetPosition(object viewModel, Rect rect, bool setSize = true)
        {
        }

        public void SetPosition(FrameworkElement window, Rect rect, bool setSize = true)
        {
        }

        public MessageBoxResult ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK,
            UIElement icon = null)
        {
            // Uses the same mapping as the other message-box methods. No thread marshalling is
            // done, so the call works the same from any thread.
            if (messageBoxButton == MessageBoxButton.OK || messageBoxButton == MessageBoxButton.OKCancel)
            {
                return MessageBoxResult.OK;
            }
            return MessageBoxResult.Yes;
        }

        public void ShowWindow(IWindowViewModel viewModel = null, Rect? rect = null, bool isModal = false)
        {
        }

        public void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenOrClose, bool isModal = false)
        {
        }

        /// <summary>
        /// Both key handlers return false for every key, leaving all key handling to the caller.
        /// </summary>
        public bool HandleKeyDown(Key key, bool repeat)
        {
            return false;
        }

        public bool HandleKeyUp(Key key)
        {
            return false;
        }
    }
}
