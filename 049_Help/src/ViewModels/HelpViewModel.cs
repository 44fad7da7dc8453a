/*
 * Drives the help window: a WPF WebBrowser showing HTML help pages, next to a tree of index
 * entries that is kept in step with it. Selecting a tree node sets SelectedKeyIndex, and its
 * change handler resolves a page from the node's ID or short source key and navigates there. In
 * the other direction, Browser_Navigating takes the loaded page's file name as TargetWindow, and
 * that change handler collapses the tree and expands the path to the matching node. m_isCollapsing
 * keeps the collapse step from navigating, and m_isNavigating marks navigations started here so
 * that they record the target without re-running the tree search.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Commands;

using mshtml;

using Help.Data;
using System.Linq;
using System.Windows.Navigation;

namespace Help.ViewModels
{
    public partial class HelpViewModel : SimpleBaseViewModel
    {
        #region Fields

        private string m_title;
        private string m_target;
        /// <summary>
        /// Set just before a navigation started by this view model and cleared in
        /// Browser_Navigating; while it is set, the new target is stored without the tree update.
        /// </summary>
        private bool m_isNavigating;
        /// <summary>
        /// True while CollapseAll clears selections, so the SelectedItemChanged events this causes
        /// do not navigate.
        /// </summary>
        private bool m_isCollapsing;
        private HelpTreeViewItem m_selectedKeyIndex = new HelpTreeViewItem();
        /// <summary>
        /// Built once in the constructor with Back, Forward and Print items;
        /// ContextMenuItemsEnabled refreshes their enabled state before it opens.
        /// </summary>
        private ContextMenu m_contextMenu = new ContextMenu();

        #endregion Fields

        #region Constructors

        public HelpViewModel()
        {
            Browser = new WebBrowser();
            HomeButton = new Command(GoHomeButtonClick);
            BackButton = new Command(BackButtonClick);
            ForwardButton = new Command(ForwardButtonClick);
            PrintButton = new Command(PrintButtonClick);
            Browser.LoadCompleted += Browser_LoadCompleted;
            Browser.Navigating += Browser_Navigating;
            BuildHelpContextMenu();
            // The node objects come from IndexBuilder's shared collection, so only the first view
            // model reads the XML and later ones reuse the same nodes.
            BuildHelpIndex();
        }

        #endregion Constructors

        #region Properties

        public Command HomeButton { get; private set; }
        public Command BackButton { get; private set; }
        public Command ForwardButton { get; private set; }
        public Command PrintButton { get; private set; }
        public Command SettingsButton { get; private set; }

        public WebBrowser Browser { get; set; }

        public ObservableCollection<HelpTreeViewItem> KeyIndex { get; set; }

        public HelpTreeViewItem SelectedKeyIndex
        {
            get { return m_selectedKeyIndex; }
            set
            {
                // Setting the same node again raises no change, so the page is not reloaded.
                if (m_selectedKeyIndex != value)
                {
                    m_selectedKeyIndex = value;
                    OnPropertyChanged();
                }
            }
        }

        public string TargetWindow
        {
            get { return m_target; }
            set
            {
                // A changed value triggers the tree collapse and re-expansion in
                // OnPropertyChanged; writing m_target directly skips that step.
                if (m_target != value)
                {
                    m_target = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Title
        {
            get { return m_title; }
            set
            {
                if (m_title != value)
                {
                    m_title = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool BackIsEnabled { get; set; }

        public bool ForwardIsEnabled { get; set; }

        /// <summary>
        /// Set by the window's Loaded handler. Until then, tree selection events are ignored and
        /// ItemExpander selects the matched node itself.
        /// </summary>
        public bool IsWindowLoaded { get; set; } 

        #endregion Properties

        #region Event Handlers

        public void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Ignores the selection changes that CollapseAll causes, and any that arrive before
            // the window has loaded.
            if (!m_isCollapsing && IsWindowLoaded)
            {
                SelectedKeyIndex = (HelpTreeViewItem)e.NewValue;
            }
        }

        #endregion Event Handlers
        
        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"> <see langword="true"/> to release both managed and unmanaged resources;
        /// <see langword="false"/>  to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Browser handlers are detached before the browser is disposed and dropped.
                Browser.LoadCompleted -= Browser_LoadCompleted;
                Browser.Navigating -= Browser_Navigating;

                // Clears only this view model's list; the shared IndexBuilder collection keeps its
                // nodes for the next window.
                KeyIndex.Clear();

                Browser.Dispose();
                Browser = null;

                HomeButton = null;
                BackButton = null;
                ForwardButton = null;
                PrintButton = null;
                SettingsButton = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The side effects run before the base raises PropertyChanged, so bindings see the final
        /// state; for example, an empty Title has already been replaced by the resource title.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            switch (propertyName)
            {
                case "Title":

                    if (string.IsNullOrWhiteSpace(m_title))
                    {
                        // An empty or whitespace title falls back to the "HelpWindow.Title"
                        // resource; the field is written directly so the change is not raised a
                        // second time.
                        m_title = Application.Current.Resources["HelpWindow.Title"] as string;
                    }
                    break;

                case "TargetWindow":

                    // Each new target first collapses and deselects every node; then the first
                    // root subtree holding a match is expanded, and the search stops there.
                    CollapseAll();

                    foreach (var keyIndex in KeyIndex)
                    {
                        if (ItemExpander(keyIndex)) break;
                    }
                    break;

                case "SelectedKeyIndex":

                    // A null selection does not navigate.
                    if (SelectedKeyIndex != null)
                    {
                        Navigate();
                    }
                    break;
                default:
                    break;
            }
            base.OnPropertyChanged(propertyName);
        }

        private void Navigate(string page)
        {
            // Marks the next Navigating event as one started here; Browser_Navigating clears the
            // flag.
            m_isNavigating = true;

            // A null or empty page loads PageNotFound instead.
            if (string.IsNullOrEmpty(page))
            {
                Browser.Navigate(HelpManager.PageNotFound);
                return;
            }

            Browser.Navigate(page);
        }

        /// <summary>
        /// Resolution order: first a loose .html named by the node's ID through GetPage, then the
        /// application resource named by ShortTypeIDSource used as an address, then PageNotFound.
        /// Example: ID "about" with about.html present loads that file.
        /// </summary>
        private void Navigate()
        {
            // Check the Id of the selected item.
            string resolvedKey;

            // Requires HelpManager.Current to exist; GetPage returns null for an empty ID or when
            // no help file was found.
            if ((resolvedKey = HelpManager.Current.GetPage(SelectedKeyIndex?.ID)) != null)
            {
                Navigate(resolvedKey);
                return;
            }

            // Check the source id of the selected item 
            if (SelectedKeyIndex?.ShortTypeIDSource != null)
            {
                // A string resource value is used directly as the address to navigate to.
                if ((resolvedKey = Application.Current.Resources[SelectedKeyIndex.ShortTypeIDSource] as string) != null)
                {
                    Navigate(resolvedKey);
                    return;
                }
            }

            //If the selected item can not locate a help page then go to the default page.
            Navigate(HelpManager.PageNotFound);
        }

        /// <summary>
        /// The target is the page's file name up to its first dot, so ...\en-US\about.html gives
        /// "about"; ItemExpander compares this against node IDs and resource values.
        /// </summary>
        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri.Scheme == "file" || e.Uri.Scheme == "mk")
            {
                // A link followed inside the page sets TargetWindow so that the tree follows it; a
                // navigation started by Navigate only records the name in m_target, because its
                // node is already selected.
                if (!m_isNavigating)
                {
                    if (TargetWindow != e.Uri.LocalPath.Split('\\').Last().Split('.')[0])
                    {
                        TargetWindow = e.Uri.LocalPath.Split('\\').Last().Split('.')[0];
                    }
                }
                else
                {
                    if (TargetWindow != e.Uri.LocalPath.Split('\\').Last().Split('.')[0])
                    {
                        m_target = e.Uri.LocalPath.Split('\\').Last().Split('.')[0];
                    }
                }
                // Only file and mk addresses clear the flag, so after loading PageNotFound (scheme
                // about) it stays set until the next file or mk navigation.
                m_isNavigating = false;
            }
            else if (e.Uri.Scheme == "http")
            {
                // Web links open through the shell in the default browser, and the embedded
                // navigation is cancelled.
                Process.Start(e.Uri.AbsoluteUri);
                e.Cancel = true;
                Browser.Refresh();
            }

        }

        private void BrowserEvents_onmousemove(IHTMLEventObj eventObject)
        {
            eventObject.cancelBubble = true;
        }

        private bool OpenContextMenu(IHTMLEventObj eventObject)
        {
            ContextMenuItemsEnabled();
            m_contextMenu.IsOpen = true;
            return false;
        }

        /// <summary>
        /// Deserializes the index only while the shared collection is empty, then copies references
        /// to the same node objects into KeyIndex.
        /// </summary>
        private void BuildHelpIndex()
        {
            KeyIndex = new ObservableCollection<HelpTreeViewItem>();

            if (IndexBuilder.IndexCollection.Count == 0)
                IndexBuilder.DeserializeHelpIndex();

            foreach (var item in IndexBuilder.IndexCollection)
            {
                KeyIndex.Add(item);
            }
        } 

        #region ContextMenu

        private void BuildHelpContextMenu()
        {
            m_contextMenu.PlacementTarget = Browser;    // Place the context menu directly on the cursor.
              
            Style s = new Style();                               // Create a style for All of the context menu items.
            s.TargetType = typeof(MenuItem);
            s.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            s.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));

            MenuItem bMenuItem = new MenuItem
            {
                Style = s,
                Name = "CNTXMenu_Back",
                Header = "Back",
                Command = new Command(BackButtonClick)
            };         
            // Add the back button to the context menu.
            m_contextMenu.Items.Add(bMenuItem);

            MenuItem fwdMenuItem = new MenuItem
            {
                Style = s,
                Name = "CNTXMenu_Forward",
                Header = "Forward",
                Command = new Command(ForwardButtonClick)
            };
            // Add the forward button to the context menu.
            m_contextMenu.Items.Add(fwdMenuItem);

            MenuItem pMenuItem = new MenuItem
            {
                Style = s,
                Name = "CNTXMenu_Print",
                Header = "Print",
                Command = new Command(PrintButtonClick)
            };
            // Add the print button to the context menu.
            m_contextMenu.Items.Add(pMenuItem);
        }

        /// <summary>
        /// Matches items by the Name set in BuildHelpContextMenu; Back and Forward follow the flags
        /// kept by UpdateNavigationButtons, and Print is left as it is.
        /// </summary>
        private void ContextMenuItemsEnabled()
        {
           foreach (MenuItem menuitem in m_contextMenu.Items)
            {
                switch (menuitem.Name)
                {
                    case "CNTXMenu_Back":
                        menuitem.IsEnabled = BackIsEnabled;
                        break;

                    case "CNTXMenu_Forward":
                        menuitem.IsEnabled = ForwardIsEnabled;
                        break;

                    case "CNTXMenu_Print":
                        break;

                }
            }
        } 

        #endregion

        #region TreeView

        /// <summary>
        /// Walks every node depth first, collapsing and deselecting each one; the flag stays raised
        /// for the whole walk because deselecting fires SelectedItemChanged.
        /// </summary>
        private void CollapseAll()
        {
            m_isCollapsing = true;

            foreach (var root in KeyIndex)
            { 
                root.IsExpanded = false;
                root.IsSelected = false;
                if (!root.Items.IsEmpty)
                {
                    CollapseAll(root);
                }
            }

            m_isCollapsing = false;
        }

        /// <summary>
        /// Recursive helper for the walk above; setting and clearing m_isCollapsing is left to the
        /// caller.
        /// </summary>
        private void CollapseAll(HelpTreeViewItem root)
        {
            foreach (HelpTreeViewItem item in root.Items)
            {
                item.IsExpanded = false;
                item.IsSelected = false;
                if (!item.Items.IsEmpty)
                {
                    CollapseAll(item);
                }
            }
        }

        /// <summary>
        /// Depth-first search for the first node whose ID, or the resource string named by its
        /// ShortTypeIDSource, equals TargetWindow ignoring case. The match is expanded and
        /// selected, and each ancestor is expanded on the way back. Example: TargetWindow "About"
        /// matches a node with ID "about".
        /// </summary>
        private bool ItemExpander(HelpTreeViewItem root)
        {
            // Check if the items Id matches the navigated help Id.
            if (root.ID.ToLower() == TargetWindow.ToLower() ||
                !string.IsNullOrWhiteSpace(root.ShortTypeIDSource) &&
                ((string)Application.Current.Resources[root.ShortTypeIDSource]).ToLower() == TargetWindow.ToLower())
            {
                root.IsExpanded = true;
                root.IsSelected = true;

                // Select this item if the window is not loaded.
                if (!IsWindowLoaded)
                {
                    // Before load, the tree's selection event is ignored, so the selection is set
                    // here to trigger navigation.
                    SelectedKeyIndex = root;
                }

                return true;
            }

            if (root.HasItems)
            {
                foreach (HelpTreeViewItem rootItem in root.Items)
                {
                    if (ItemExpander(rootItem))
                    {
                        // A parent is expanded only when a match was found below it, and the
                        // search stops at the first hit.
                        root.IsExpanded = true;
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion TreeView


        /// <summary>
        /// BackIsEnabled and ForwardIsEnabled are plain auto-properties, so their change
        /// notifications are raised by hand here; these flags also drive the context menu items.
        /// </summary>
        private void UpdateNavigationButtons()
        {
            // Only update the back button if it has changed
            if (Browser.CanGoBack != BackIsEnabled)
            {
                BackIsEnabled = Browser.CanGoBack;
                OnPropertyChanged(nameof(BackIsEnabled));
            }
            // Only update the forward button if it has changed
            if (Browser.CanGoForward != ForwardIsEnabled)
            {
                ForwardIsEnabled = Browser.CanGoForward;
                OnPropertyChanged(nameof(ForwardIsEnabled));
            }
        }

        #region Handlers

        /// <summary>
        /// Loads about.html from the help folder, or PageNotFound when GetPage finds none.
        /// </summary>
        private void GoHomeButtonClick(object value)
        {
            Navigate(HelpManager.Current.GetPage("about"));
        }

        private void BackButtonClick(object value)
        {
            if (Browser.CanGoBack)
            {
                Browser.GoBack();
                // The "HelpWindow.Title" resource is used as a format string with the document's
                // nameProp as its argument; an empty result makes the Title setter fall back to
                // the plain resource title.
                Title = string.Format(Application.Current.Resources["HelpWindow.Title"] as string,
                    (Browser.Document as IHTMLDocument2)?.nameProp);
                UpdateNavigationButtons();
            }
        }

        private void ForwardButtonClick(object value)
        {
            if (Browser.CanGoForward)
            {
                // Mirrors BackButtonClick in the forward direction.
                Browser.GoForward();
                Title = string.Format(Application.Current.Resources["HelpWindow.Title"] as string,
                    (Browser.Document as IHTMLDocument2)?.nameProp);
                UpdateNavigationButtons();
            }            
        }

        private void PrintButtonClick(object value)
        {
        }

        #endregion Handlers


    }
}
