/*
 * Keeps WPF windows and dialogs in step with their view models. It holds three pieces of state: a
 * stack whose top is the current root view model, a map from registered views to their data
 * contexts, and a list of open dialog shell view models that receive key input. Dialog requests go
 * from the ShowDialog, ShowMessageBox and ShowInputBox entry points through ShowDialogWindow,
 * which picks an owner window, and then into IntShowDialogWindow, which configures, registers and
 * shows the window. Registered windows report rendering and closing through WindowShown, and a
 * dialog view model whose IsShown turns false has its windows closed. Calls that touch windows are
 * moved onto the dispatcher of the top view model's View, so the stack must not be empty when they
 * run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Controls;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Window service built around a root view model and an IDialogOwner factory that supplies
    /// dialog windows and the view models for dialogs, message boxes and input boxes.
    /// </summary>
    public class DialogHelper : IDialogHelper
    {
        /// <summary>
        /// The root view model becomes the bottom entry of the stack, so RootViewModel is non-null
        /// from construction. Registering its view hooks the containing window now, or once the
        /// view is loaded if it is not yet in a window.
        /// </summary>
        public DialogHelper(IViewModel rootViewModel, IDialogOwner rootOwner)
        {
            m_rootOwner = rootOwner;
            PushView(rootViewModel);
            Register(rootViewModel.View);
        }

        /// <summary>
        /// The top of the stack is what RootViewModel returns. Modal dialogs push their view model
        /// here while they are open.
        /// </summary>
        public void PushView(IViewModel viewModel)
        {
            m_stateStack.Push(new State(viewModel));
        }

        /// <summary>
        /// With no argument the top entry is popped unconditionally. With an argument it is popped
        /// only if that view model is on top; otherwise the stack is unchanged. An empty stack is a
        /// no-op.
        /// </summary>
        public void PopView(IViewModel viewModel = null)
        {
            if (m_stateStack.Count == 0)
            {
                return;
            }
            if (viewModel == null || viewModel == m_stateStack.Peek().m_viewModel)
            {
                m_stateStack.Pop();
            }
        }

        /// <summary>
        /// Maps a view to an explicit data context or, failing that, to its own DataContext. A view
        /// not yet in any window is retried on its first Loaded event, and that retry uses the
        /// element's DataContext. Dictionary.Add throws ArgumentException when the view is already
        /// registered.
        /// </summary>
        void Register(FrameworkElement view, IDialogViewModel dataContext = null)
        {
            void _OnLoaded(object sender, RoutedEventArgs routedEventArgs)
            {
                var fe = sender as FrameworkElement;
                if (fe == null)
                {
                    return;
                }
                // Detaching before re-registering makes the retry run only once, even if the
                // element is loaded again later.
                fe.Loaded -= _OnLoaded;
                Register(fe);
            }
            var window = (view as Window) ?? Window.GetWindow(view);
            if (window == null)
            {
                view.Loaded += _OnLoaded;
                return;
            }
            // For dialogs the explicit context is the caller's IDialogViewModel, while the
            // window's own DataContext holds the shell view model. That is why the explicit value
            // takes precedence.
            if ((dataContext ?? view.DataContext) is IDialogViewModel dialogViewModel)
            {
                dialogViewModel.PropertyChanged += OnDialogViewModelPropertyChanged;
            }
            window.ContentRendered += OnOwnerShown;
            window.Closed += OnOwnerClosed;
            m_views.Add(view, dataContext ?? view.DataContext);
        }

        /// <summary>
        /// Detaches the IsShown listener and drops the mapping. An unregistered view is ignored.
        /// </summary>
        void UnregisterView(FrameworkElement view)
        {
            if (m_views.TryGetValue(view, out var viewModel))
            {
                if (viewModel is IDialogViewModel dialogViewModel)
                {
                    dialogViewModel.PropertyChanged -= OnDialogViewModelPropertyChanged;
                }
                m_views.Remove(view);
            }
        }

        /// <summary>
        /// After the window first renders, raises WindowShown(context, true) once for each
        /// registered view inside that window.
        /// </summary>
        void OnOwnerShown(object sender, EventArgs eventArgs)
        {
            if(!(sender is Window owner))
            {
                return;
            }
            IEnumerable<FrameworkElement> viewModels = m_views.Keys.Where(n => owner == Window.GetWindow(n));
            foreach (FrameworkElement view in viewModels)
            {
                WindowShown?.Invoke(m_views[view], true);
            }
        }

        void OnOwnerClosed(object sender, EventArgs eventArgs)
        {
            if(!(sender is Window owner))
            {
                return;
            }

            // The keys are copied with ToList because UnregisterView removes entries during the
            // loop. Enumerating the dictionary lazily while it changes would throw
            // InvalidOperationException.
            IList<FrameworkElement> viewModels = m_views.Keys.Where(n => owner == Window.GetWindow(n)).ToList();
            foreach (var view in viewModels)
            {
                WindowShown?.Invoke(m_views[view], false);
                UnregisterView(view);
            }
        }

        /// <summary>
        /// Reacts only to IsShown. True marks a message box as shown. False closes every window
        /// registered to that view model and clears the message-box flag.
        /// </summary>
        void OnDialogViewModelPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            if (sender is IDialogViewModel dialogViewModel)
            {
                switch(agrs.PropertyName)
                {
                    case "IsShown":
                        if (dialogViewModel.IsShown)
                        {
                            if(dialogViewModel is IMessageBoxViewModel)
                            {
                                IsMessageBoxShown = true;
                            }
                        }
                        else
                        {
                            CloseWindow(dialogViewModel);
                            if (dialogViewModel is IMessageBoxViewModel)
                            {
                                IsMessageBoxShown = false;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Matches an IViewModel against the stored contexts by reference, or a FrameworkElement
        /// against the keys. It returns the first hit. With no hit, FirstOrDefault yields a default
        /// pair whose Key is null. Any other argument type also gives null.
        /// </summary>
        FrameworkElement FindView(object viewModel)
        {
            FrameworkElement rv = null;
            if (viewModel is IViewModel vm)
            {
                rv = m_views.FirstOrDefault(n => n.Value == vm).Key;
            }
            else if (viewModel is FrameworkElement fe)
            {
                rv = m_views.FirstOrDefault(n => n.Key == fe).Key;
            }
            return rv;
        }

        /// <summary>
        /// An element yields a list of itself when registered, or an empty list. Anything else
        /// lazily yields every view mapped to that context by reference, which can be several
        /// windows.
        /// </summary>
        IEnumerable<FrameworkElement> FindViews(object viewModel)
        {
            if (viewModel is FrameworkElement fe)
            {
                return m_views.Keys.Where(n => n == fe).ToList();
            }
            return m_views.Keys.Where(n => m_views[n] == viewModel);
        }

        /// <summary>
        /// Fallback owner lookup. It takes the first visible application window whose DataContext
        /// is the view model. Otherwise it takes the window whose handle equals the calling
        /// thread's active Win32 window. SingleOrDefault gives null when no handle matches.
        /// </summary>
        Window FindApplicationWindow(object ownerViewModel)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.DataContext == ownerViewModel && window.IsVisible)
                {
                    return window;
                }
            }

            IntPtr active = GetActiveWindow();
            return Application.Current.Windows.OfType<Window>().SingleOrDefault(window => new WindowInteropHelper(window).Handle == active);
        }


        /// <summary>
        /// Resolves a view model, or an element, to a visible window. A registered view is tried
        /// first, then the fallback lookup. With neither it throws ArgumentException. If the view's
        /// containing window is missing or hidden, the fallback is tried again, and
        /// InvalidOperationException follows when that also fails. Example: an element registered
        /// inside a hidden window falls through to the active application window.
        /// </summary>
        Window FindOwner(object ownerViewModel)
        {
            var owner = FindView(ownerViewModel);
            if (owner == null)
            {
                owner = FindApplicationWindow(ownerViewModel);
            }
            if (owner == null)
            {
                throw new ArgumentException("The viewModel does not have a registered view.");
            }
            var window = (owner as Window) ?? Window.GetWindow(owner);
            if (window is null || !window.IsVisible)
                window = FindApplicationWindow(ownerViewModel);

            if (window is null)
                throw new InvalidOperationException("The view does not belong to any window");

            return window;
        }


        public IDialogOwner DialogOwner => m_rootOwner;
        readonly IDialogOwner m_rootOwner;

        /// <summary>
        /// Top of the stack. While a modal dialog is open this is the dialog's view model, so its
        /// View's dispatcher is the one used for thread checks.
        /// </summary>
        public IViewModel RootViewModel => m_stateStack.Count != 0 ? m_stateStack.Peek().m_viewModel : null;

        readonly Stack<State> m_stateStack = new Stack<State>();

        /// <summary>
        /// Keys are windows or elements inside windows. Values are the registered data contexts and
        /// may be null.
        /// </summary>
        readonly Dictionary<FrameworkElement, object> m_views = new Dictionary<FrameworkElement, object>();
        /// <summary>
        /// Shell view models of dialogs that have been shown, in the order they were shown. The
        /// last entry receives key input.
        /// </summary>
        readonly List<object> m_dialogs = new List<object>();

        /// <summary>
        /// Stack entry wrapping one view model.
        /// </summary>
        struct State
        {
            public State(IViewModel viewModel) 
            {
                m_viewModel = viewModel;
            }
            public IViewModel m_viewModel;
        }

        /// <summary>
        /// Configures a dialog window around a shell view model from the owner factory, then
        /// registers the window against the caller's view model. Because of that registration,
        /// IsShown changes and CloseWindow reach this window. A modal dialog brackets ShowDialog
        /// with a push and pop of the stack, so nested dialogs are owned by this one. A non-modal
        /// dialog returns right after Show. rect places the window, ourRect receives its final
        /// bounds on closing, and timeout closes it automatically.
        /// </summary>
        void IntShowDialogWindow(Window dialog, bool windowed, IDialogViewModel viewModel, Rect? rect,bool modal, bool topmost = false, 
            StructRef<Rect> ourRect=null, TimeSpan? timeout=null)
        {
            // Show on UI thread if needed
            if (!RootViewModel.View.Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the call on the UI thread has finished.
                RootViewModel.View.Dispatcher.Invoke(() => IntShowDialogWindow(dialog, windowed, viewModel, rect, modal,topmost));
                return;
            }

            
            // Load the DialogViewModel
            var vm = m_rootOwner?.CreateDialogViewModel();
            // Without a shell view model nothing is shown, and the caller reads the view model's
            // Result unchanged.
            if (vm == null)
            {
                return;
            }
            
            // Configure the window
            dialog.DataContext = vm;
            // The binding that follows replaces this value. TargetNullValue and FallbackValue keep
            // the title an empty string when Title is null or the binding fails.
            dialog.Title = viewModel.Title ?? string.Empty;
            
            // Bind the window title to the view model
            var binding = new Binding("Title") { Source = viewModel, Mode = BindingMode.OneWay, TargetNullValue = string.Empty, FallbackValue = string.Empty};
            dialog.SetBinding(Window.TitleProperty, binding);
            
            if (dialog is BaseStyledWindow bsw)
            {
                if (viewModel.Icon != null)
                {
                    // A new instance of the icon's type is created with its parameterless
                    // constructor, so the window shows a different object from viewModel.Icon. A
                    // type without such a constructor makes Activator throw, and a type that is
                    // not a FrameworkElement fails the cast.
                    bsw.XamlIcon = (FrameworkElement)Activator.CreateInstance(viewModel.Icon.GetType());
                }

                bsw.HelpCommand = viewModel.HelpCommand;
            }

            
            // Configure the window placement
            dialog.WindowStartupLocation = rect.HasValue ? WindowStartupLocation.Manual : WindowStartupLocation.CenterOwner;
            // A rect selects manual startup placement; otherwise the window is centred on its
            // owner. OnLoaded later restores this Topmost value after its raise-to-front toggle.
            dialog.Topmost = topmost;

            // Create dispatch timer
            var m_waitForresponseTimer = new DispatcherTimer();
            // Runs once, because it unsubscribes itself. The timeout timer starts here, so the
            // delay counts from when the window is loaded rather than from when this method was
            // called.
            void OnLoaded(object sender, RoutedEventArgs args)
            {
                if (!(sender is Window window))
                {
                    return;
                }
                window.Loaded -= OnLoaded;
                //Activate the window
                window.Activate();

                // Set Window pos & size
                if (rect != null && rect != default(Rect))
                {
                    // A default Rect (0,0 with zero size) counts as no position. setSize is false,
                    // so only the location is applied. Example: (100,50,400,300) sets Left=100 and
                    // Top=50 and leaves the size alone.
                    SetPosition(window, rect.Value, false);
                }
                
                // Let the window flash
                bool isTopmost = window.Topmost;
                // Setting Topmost to true and then back lifts the window to the top of the z-order
                // without leaving it permanently topmost.
                window.Topmost = true;
                window.Topmost = isTopmost;
                
                // Set timeout behaviour
                if (timeout != null)
                {
                    // On the first tick the timer stops and the dialog closes. The result is
                    // whatever the view model holds at that moment.
                    m_waitForresponseTimer.Tick += (s, e) =>
                    {
                        m_waitForresponseTimer.Stop();
                        dialog.Close();
                    };
                    m_waitForresponseTimer.Interval = timeout.Value;
                    m_waitForresponseTimer.Start();
                }
            }

            dialog.Loaded += OnLoaded;
            
            // Do clean stuff
            void OnClosing(object sender, CancelEventArgs args)
            {
                // Stop the automatic closing timer
                m_waitForresponseTimer.Stop();
                // Stopping a timer that was never started has no effect, so this holds whether or
                // not a timeout was given. The final bounds are copied out before the window is
                // destroyed.
                var window = sender as Window;
                if (window == null)
                {
                    return;
                }
                window.Closing -= OnClosing;
                // Copy position + size to the source component
                if (ourRect != null)
                    ourRect.Value = GetPosition(window);
            }

            dialog.Closing += OnClosing;

            // Register to the main viewmodel
            Register(dialog, viewModel);

            // Bind data context
            if(!vm.Show(viewModel))
            {
                // The shell view model declined to show the dialog, so the window is never opened
                // and the caller gets the current Result.
                return;
            }
            // The open dialog receives HandleKeyDown/HandleKeyUp until its window has closed.
            m_dialogs.Add(vm);
            // The entry is removed when the window closes, so the key handlers only reach dialogs
            // that are still open. For modal dialogs this happens before ShowDialog returns.
            dialog.Closed += (s, e) => m_dialogs.Remove(vm);

            // Show the dialog
            if (modal)
            {
                // Push current model on the stack
                PushView(viewModel);
                // Show the dialog
                dialog.ShowDialog();
                // Set is shown to false
                viewModel.IsShown = false;
                // Runs after the modal window has closed. IsShown is forced false and the
                // message-box flag is cleared. The stack top pushed above is popped.
                // UnregisterView is a no-op if OnOwnerClosed has already removed the window.
                if (viewModel is IMessageBoxViewModel)
                {
                    IsMessageBoxShown = false;
                }
                // Stop the timer
                m_waitForresponseTimer.Stop();
                // Remove model from the stack
                PopView();
                // Unregister this window
                UnregisterView(dialog);
            }
            else
            {
                // Just open the window
                dialog.Show();
            }
        }

        /// <summary>
        /// Requires viewModel.View to be set. The owner is the explicit OwnerViewModel's window or,
        /// failing that, RootViewModel's window. During a nested modal dialog that is the outer
        /// dialog's window. FindOwner throws rather than returning null, so the null check only
        /// matters when both sources are null. A non-modal dialog returns its Result as it stands
        /// right after Show.
        /// </summary>
        public ButtonType ShowDialogWindow(IDialogViewModel viewModel, TimeSpan? timespan = null,
            Rect? rect = null, bool modal = true,bool topmost=false,StructRef<Rect> outRect=null)
        {
            if (viewModel.View == null)
            {
                throw new ArgumentException("View cannot be null");
            }
            // With no owner, or when the factory returns null, a BaseStyledWindow is used.
            var dialog = m_rootOwner?.CreateDialogWindow() ?? new BaseStyledWindow();

            dialog.WindowStyleEx = WindowStyle.SingleBorderWindow;
            Window owner = null;
            if (viewModel.OwnerViewModel != null)
            {
                owner = FindOwner(viewModel.OwnerViewModel);
            }
            else if (RootViewModel != null)
            {
                owner = FindOwner(RootViewModel);
            }
            if (owner != null)
            {
                dialog.Owner = owner;
            }

            IntShowDialogWindow(dialog,true, viewModel, rect,modal,topmost, outRect, timespan);

            return viewModel.Result;
        }

        public ButtonType ShowDialog(FrameworkElement view)
        {
            return ShowDialogWindow(view.DataContext as IDialogViewModel);
        }

        public ButtonType ShowDialog(IDialogViewModel viewModel)
        {
            return ShowDialogWindow(viewModel);
        }

        /// <summary>
        /// A call with only a view model binds to the single-parameter overload above, because C#
        /// prefers a candidate that needs no default arguments.
        /// </summary>
        public ButtonType ShowDialog(IDialogViewModel viewModel, TimeSpan? timespan = null)
        {
            return ShowDialogWindow(viewModel, timespan);
        }

        /// <summary>
        /// Builds a message box view model and shows it modally with an optional auto-close
        /// timeout. The ButtonType from ShowDialogWindow is ignored and MessageBoxResult is read
        /// from the view model instead. Returns Cancel when the factory yields no view model.
        /// </summary>
        MessageBoxResult IntShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, 
            UIElement icon=null, TimeSpan? timeout =null)
        {
            IMessageBoxViewModel vm = m_rootOwner.CreateMessageBoxViewModel();
            if (vm == null)
            {
                return MessageBoxResult.Cancel;
            }
            vm.Title = title;
            vm.Icon = icon;
            vm.Text = text;
            // Maps the standard button sets. For example, YesNoCancel becomes Yes, No and Cancel
            // in that order. Unknown values fall back to OK alone.
            vm.Buttons = MessageBoxToDialogButtons(messageBoxButton);

            ShowDialogWindow(vm, timeout);

            return vm.MessageBoxResult;
        }

        /// <summary>
        /// Same flow as the message box, but with caller-supplied buttons and the raw ButtonType
        /// result. Returns Cancel when no view model is available.
        /// </summary>
        public ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null)
        {
            var vm = m_rootOwner.CreateMessageBoxViewModel();
            if (vm == null)
            {
                return ButtonType.Cancel;
            }
            vm.Title = title;
            vm.Icon = icon;
            vm.Text = text;
            vm.Buttons = buttons;
            return ShowDialogWindow(vm);
        }

        public MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon=null)
        {
            return IntShowMessageBox(title, text, messageBoxButton, icon);
        }

        public MessageBoxResult ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null, TimeSpan? timeout = null)
        {
            return IntShowMessageBox(title, text, messageBoxButton, icon, timeout);
        }

        /// <summary>
        /// Same path as ShowMessageBox.
        /// </summary>
        public MessageBoxResult ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            return IntShowMessageBox(title, text, messageBoxButton, icon);
        }

        /// <summary>
        /// When called from a worker thread, it blocks that thread until the modal message box
        /// closes on the UI thread and then returns its result.
        /// </summary>
        public MessageBoxResult ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            if (!RootViewModel.View.Dispatcher.CheckAccess())
            {
                return RootViewModel.View.Dispatcher.Invoke(() => ShowMessageBox(title, text, messageBoxButton: messageBoxButton, icon: icon));
            }
            return ShowMessageBox(title, text, messageBoxButton:messageBoxButton, icon:icon);
        }

        /// <summary>
        /// text is overwritten only when the result passes IsOK. Otherwise it keeps the caller's
        /// value and false is returned. The validator is handed to the view model unchanged.
        /// </summary>
        public bool ShowInputBox(ref string text, string title = null, string textTitle = null,
                                 Func<string, bool> validator = null, UIElement icon = null)
        {
            var inputBoxViewModel = m_rootOwner?.CreateInputBoxViewModel();
            if (inputBoxViewModel == null)
            {
                return false;
            }
            inputBoxViewModel.Text = text;
            inputBoxViewModel.Title = title;
            inputBoxViewModel.TextTitle = textTitle;
            inputBoxViewModel.Icon = icon;
            inputBoxViewModel.Validator = validator;
            bool rv = ShowDialog(inputBoxViewModel).IsOK();
            if (rv)
            {
                text = inputBoxViewModel.Text;
            }
            return rv;
        }

        /// <summary>
        /// A null view model targets the root view's window. Otherwise it targets the window
        /// registered for the view model, or creates and registers one from WindowsType using a
        /// parameterless constructor. The rect is applied through FindView with size clamping. For
        /// a null view model, FindView(null) returns null, so the rect is ignored.
        /// </summary>
        public void ShowWindow(IWindowViewModel viewModel=null, Rect? rect=null,bool isModal=false)
        {
            // Show on UI thread if needed
            if (!RootViewModel.View.Dispatcher.CheckAccess())
            {
                RootViewModel.View.Dispatcher.Invoke(() => ShowWindow(viewModel, rect, false));
                return;
            }

            // Find if the windows already exists
            Window window = (viewModel == null) ? (RootViewModel.View as Window) ?? Window.GetWindow(RootViewModel.View) : FindView(viewModel) as Window;
            // Create the window if it doesn't exist yet
            if (window == null)
            {
                // A null viewModel reaches this line only when the root view is in no window, and
                // throws NullReferenceException.
                window = Activator.CreateInstance(viewModel.WindowsType) as Window;
                if (window == null)
                {
                    throw new ArgumentException("viewType must be of type Window");
                }
                window.DataContext = viewModel;
                Register(window);
            }

            // Set Windows pos & size
            if (rect!=null && rect != default(Rect))
            {
                SetPosition(viewModel, rect.Value);
            }
            // Show window
            if (isModal)
            {
                // Window.ShowDialog throws InvalidOperationException if the window found is
                // already visible.
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        /// <summary>
        /// Same lookup and creation as above. A non-null callback is called with true on Loaded and
        /// with false on Closing. Before that false call, the window is flagged as closing, so
        /// CloseWindow triggered by the callback does not call Close on a window that is already
        /// closing, which WPF rejects.
        /// </summary>
        public void ShowWindow(IWindowViewModel viewModel,Action<Window,bool> onOpenOrClose,bool isModal=false)
        {
            // Show on UI thread if needed
            if (!RootViewModel.View.Dispatcher.CheckAccess())
            {
                RootViewModel.View.Dispatcher.Invoke(() => ShowWindow(viewModel, onOpenOrClose, false));
                return;
            }

            // Find if the windows already exists
            Window window = (viewModel == null) ? (RootViewModel.View as Window) ?? Window.GetWindow(RootViewModel.View) : FindView(viewModel) as Window;
            // Create the window if it doesn't exist yet
            if (window == null)
            {
                window = Activator.CreateInstance(viewModel.WindowsType) as Window;
                if (window == null)
                {
                    throw new ArgumentException("viewType must be of type Window");
                }
                window.DataContext = viewModel;
                Register(window);
            }

            // Set event if needed
            if (onOpenOrClose != null)
            {
                // On open handler
                window.Loaded += (object s, RoutedEventArgs e) => onOpenOrClose(window, true);
                // On close handler
                window.Closing += (object s, CancelEventArgs e) => { SetIsWindowClosing(window, true); onOpenOrClose(window, false); };
            }

            // Show window
            if (isModal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        /// <summary>
        /// A window that is not found is skipped. Hiding keeps the window and its registration, so
        /// ShowWindow can find it again.
        /// </summary>
        public void HideWindow(IWindowViewModel viewModel=null)
        {
            // Run on UI thread if needed
            if (!RootViewModel.View.Dispatcher.CheckAccess())
            {
                RootViewModel.View.Dispatcher.Invoke(() => HideWindow(viewModel));
                return;
            }
            // Find if the windows already exists
            Window window = (viewModel != null ? FindView(viewModel) : RootViewModel.View) as Window;
            // Hide the window
            window?.Hide();
        }

        /// <summary>
        /// A null view model does nothing.
        /// </summary>
        public void CloseWindow(IWindowViewModel viewModel)
        {
            if (viewModel != null)
            {
                CloseWindow((object)viewModel);
            }

        }

        public event WindowShownDelegate WindowShown;

        /// <summary>
        /// Closes every registered window mapped to the view model, or the element itself when an
        /// element is passed. Windows flagged as closing, and registered views that are not
        /// windows, are skipped.
        /// </summary>
        void CloseWindow(object viewModel)
        {
            // Close on UI thread if needed
            if (!RootViewModel.View.Dispatcher.CheckAccess())
            {
                RootViewModel.View.Dispatcher.Invoke(() => CloseWindow(viewModel));
                return;
            }
            // Find if the windows already exists
            IList<FrameworkElement> views = FindViews(viewModel)?.ToList();
            if (views != null)
            {
                // Close all windows related to this view model
                foreach (FrameworkElement window in views)
                {
                    if (window is Window win && !GetIsWindowClosing(win))
                    {
                        (window as Window)?.Close();
                    }
                }
            }
        }

        /// <summary>
        /// FindOwner throws when no visible window can be resolved for the view model.
        /// </summary>
        public void BringToFront(IWindowViewModel viewModel)
        {
            Application.Current.Dispatcher.Invoke(() => BringToFront(FindOwner(viewModel)));
        }

        /// <summary>
        /// A minimized window is restored first, because activation alone leaves it minimized.
        /// Toggling Topmost lifts it above other windows and then restores its setting.
        /// </summary>
        void BringToFront(Window window)
        {
            // Run on UI thread if needed
            if (!RootViewModel.View.Dispatcher.CheckAccess())
            {
                RootViewModel.View.Dispatcher.Invoke(() => BringToFront(window));
                return;
            }

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
            bool topMost = window.Topmost;
            window.Topmost = true;
            window.Topmost = topMost;
            window.Focus();
        }


        /// <summary>
        /// Win32 call returning the active window attached to the calling thread's message queue,
        /// or zero when there is none.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();
        
        List<DialogButton> MessageBoxToDialogButtons(MessageBoxButton messageBoxButton)
        {
            List<DialogButton> rv = new List<DialogButton>();
            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                default:
                    rv.Add(new DialogButton(ButtonType.OK));
                    break;

                case MessageBoxButton.OKCancel:
                    rv.Add(new DialogButton(ButtonType.OK));
                    rv.Add(new DialogButton(ButtonType.Cancel));
                    break;

                case MessageBoxButton.YesNoCancel:
                    rv.Add(new DialogButton(ButtonType.Yes));
                    rv.Add(new DialogButton(ButtonType.No));
                    rv.Add(new DialogButton(ButtonType.Cancel));
                    break;

                case MessageBoxButton.YesNo:
                    rv.Add(new DialogButton(ButtonType.Yes));
                    rv.Add(new DialogButton(ButtonType.No));
                    break;
            }
            return rv;
        }
        
        /// <summary>
        /// Returns an empty Rect when the element is in no window. Otherwise it returns the
        /// window's Left, Top, Width and Height.
        /// </summary>
        public Rect GetPosition(FrameworkElement frameworkElement)
        {
            var window = (frameworkElement as Window) ?? Window.GetWindow(frameworkElement);
            if (window == null)
                return new Rect();

            return new Rect(window.Left,
                            window.Top,
                            window.Width,
                            window.Height);
        }

        public Rect GetPosition(object viewModel)
        {
            var frameworkElement = FindView(viewModel);
            return GetPosition(frameworkElement);
        }

        /// <summary>
        /// Only windows can be moved; an element in no window is ignored. The size is raised to at
        /// least the Min values. Example: a width of 50 with MinWidth 200 sets Width to 200.
        /// MinWidth defaults to 0.
        /// </summary>
        public void SetPosition(FrameworkElement frameworkElement,Rect rect,bool setSize=true)
        {

            var window = (frameworkElement as Window) ?? Window.GetWindow(frameworkElement);
            if (window == null)
            {
                return;
            }
            window.Left = rect.X;
            window.Top = rect.Y;
            if (setSize)
            {
                window.Width = rect.Width > window.MinWidth ? rect.Width : window.MinWidth;
                window.Height = rect.Height > window.MinHeight ? rect.Height : window.MinHeight;
            }

        }

        /// <summary>
        /// Unregistered view models are ignored.
        /// </summary>
        public void SetPosition(object viewModel, Rect rect, bool setSize = true)
        {
            var frameworkElement = FindView(viewModel);
            if (frameworkElement != null)
            {
                SetPosition(frameworkElement, rect, setSize);
            }
        }

        #region IsShowing
        /// <summary>
        /// Two independent flags. Observers only see their OR.
        /// </summary>
        bool m_isShowingDialogOrMessageBox = false;
        bool m_isShowingMessageBox = false;

        public event Action<bool> IsShowingDialogOrMessageBoxChanged;

        public bool IsDialogOrMessageBoxShown
        {
            get { return m_isShowingDialogOrMessageBox; }
            set
            {
                if(m_isShowingDialogOrMessageBox != value)
                {
                    m_isShowingDialogOrMessageBox = value;
                    // The event fires when either flag changes, even if the OR does not. Example:
                    // with the message-box flag already true, setting this flag to true raises
                    // true again.
                    IsShowingDialogOrMessageBoxChanged?.Invoke(m_isShowingDialogOrMessageBox || m_isShowingMessageBox);
                }
            }
        }

        public bool IsMessageBoxShown
        {
            get { return m_isShowingMessageBox; }
            set
            {
                if (m_isShowingMessageBox != value)
                {
                    m_isShowingMessageBox = value;
                    IsShowingDialogOrMessageBoxChanged?.Invoke(m_isShowingDialogOrMessageBox || m_isShowingMessageBox);
                }
            }
        }
        #endregion

        #region "Window?"
        // Define an attached dependency property
        public static readonly DependencyProperty IsWindowClosingProperty =
            DependencyProperty.RegisterAttached("IsWindowClosing", typeof(bool), typeof(Window));

        // Helper to set the property value
        public static void SetIsWindowClosing(UIElement element, bool value)
        {
            element.SetValue(IsWindowClosingProperty, value);
        }

        // Helper to get the property value
        public static bool GetIsWindowClosing(UIElement element)
        {
            // The attached property has no explicit default, so an unflagged window reads false.
            return (bool)element.GetValue(IsWindowClosingProperty);
        }
        #endregion

        void FlushConsole()
        {
        }

        /// <summary>
        /// Only the most recently shown open dialog receives keys, and only when its shell is a
        /// DialogViewModel. Returns false when no dialog is open.
        /// </summary>
        public bool HandleKeyDown(Key key,bool repeat)
        {
            var model = m_dialogs.LastOrDefault() as DialogViewModel;
            return model != null && model.HandleKeyDown(key, repeat);
        }

        public bool HandleKeyUp(Key key)
        {
            var model = m_dialogs.LastOrDefault() as DialogViewModel;
            return model != null && model.HandleKeyUp(key);
        }
    }
}
