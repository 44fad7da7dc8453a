/*
 * A view model for a print template: a list of page layouts that hold cells, plus shared page
 * settings, written to JSON only through the members marked JsonProperty. Templates are saved,
 * loaded and deleted as files in DirectoryPath. Handlers attached in the constructor point each
 * added page back to this template and, once Initialize has run, rescale every cell when the page
 * type, orientation or margin changes. Unsaved state combines the template's own flag with each
 * page's flag, and successful saves raise TemplateSaved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data;
using Common.Print.Data.Enums;
using Common.Print.Model;
using Common.Print.ViewModels.Standard;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Structure
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintTemplateVM : BasePrintTemplateVM
    {
        #region Members

        private ObservableCollection<PrintPageLayoutVM> m_pages = new ObservableCollection<PrintPageLayoutVM>();
        private PageData m_pageData = new PageData();
        /// <summary>
        /// The work-area size that ResizeCells last fitted the cells to; it stays null until the
        /// first ResizeCells call after Initialize, so no scaling happens before then.
        /// </summary>
        private Size? m_prevPageSize = null;
        private bool? m_showPageNumbers = null;
        /// <summary>
        /// ResizeCells returns early while this is false, so page-data changes made before
        /// Initialize, or after Dispose, move no cells.
        /// </summary>
        private bool m_initialized;
        private PrintSettings m_printSettings;

        #endregion

        #region Constructor

        public PrintTemplateVM()
        {
            // Both handlers are attached here because the field initializers create the objects;
            // the Pages setter moves the collection handler if the collection is replaced.
            m_pageData.PropertyChanged += OnPageDataPropertyChanged;
            m_pages.CollectionChanged += OnPagesCollectionChanged;
        }

        #endregion

        #region Properties

        public PrintSettings PrintSettings => m_printSettings;

        #endregion

        #region Event Callbacks

        private void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move is not handled, since reordering changes neither parents nor page count. Reset
            // carries no NewItems, so only the notification is needed.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        foreach (PrintPageLayoutVM item in e.NewItems)
                        {
                            // New and replacing pages get this template as their parent; removed
                            // pages keep whatever parent they had.
                            item.ParentTemplate = this;
                        }
                    }

                    // Any add, replace, remove or reset raises a change notification for
                    // ShowPageNumbers.
                    OnPropertyChanged(nameof(ShowPageNumbers));
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    OnPropertyChanged(nameof(ShowPageNumbers));
                    break;
            }
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> TemplateSaved;

        public event EventHandler<EventArgs> TemplateDeleted;

        #endregion

        #region Methods

        /// <summary>
        /// A call with no arguments binds to this overload rather than the optional-parameter one
        /// below, so a stored FullPath wins over a path built from Name.
        /// </summary>
        public string GetFullPath()
        {
            return FullPath ?? Path.Combine(DirectoryPath, FileHelper.GetSafeFileName(Name) + TemplateFileExtension);
        }

        public string GetFileName(string name = null)
        {
            return FileHelper.GetSafeFileName(name ?? Name) + TemplateFileExtension;
        }

        public string GetOriginalFileName(string name = null)
        {
            return FileHelper.GetSafeFileName(name ?? OriginalName) + TemplateFileExtension;
        }

        /// <summary>
        /// Unlike the parameterless overload, this ignores FullPath and always builds the path from
        /// DirectoryPath and the safe file name, then normalizes it.
        /// </summary>
        public string GetFullPath(string name = null)
        {
            return Path.GetFullPath(Path.Combine(DirectoryPath, GetFileName(name)));
        }

        private bool IsNewNameAllowed(string name = null)
        {
            // An empty argument falls back to Name; the result is false when both are empty or
            // when a file already exists at the built path.
            if (string.IsNullOrEmpty(name))
            {
                name = Name;
            }

            //check if we don't have name set
            //check file with this name exists
            return !string.IsNullOrEmpty(name) && !File.Exists(GetFullPath(name));
        }

        #endregion
        #region PageData Property

        [JsonProperty]
        public PageData PageData
        {
            get => m_pageData;
            private set => ReplaceProperty(value, ref m_pageData, OnPageDataPropertyChanged, nameof(PageData));
        }

        #endregion

        #region Pages Property

        [JsonProperty]
        public ObservableCollection<PrintPageLayoutVM> Pages
        {
            get => m_pages;
            private set
            {
                // Assigning the same instance returns early, so the handler is not attached twice.
                if (m_pages == value)
                {
                    return;
                }

                if (m_pages != null)
                {
                    m_pages.CollectionChanged -= OnPagesCollectionChanged;
                }

                m_pages = value;

                if (m_pages != null)
                {
                    m_pages.CollectionChanged += OnPagesCollectionChanged;
                }

                OnPropertyChanged(nameof(Pages));
            }
        }

        #endregion

        #region ShowPageNumbers Property

        [JsonProperty]
        public bool? ShowPageNumbers
        {
            get => m_showPageNumbers;
            set => SetProperty(value, ref m_showPageNumbers, nameof(ShowPageNumbers));
        }

        #endregion

        #region IsHidden Property

        [JsonProperty]
        public bool IsHidden { get; set; }

        #endregion

        #region Methods

        public IEnumerable<T> FindAll<T>() where T : PrintElementViewModel
        {
            // Returns null when Pages is null; otherwise it yields the element of each cell whose
            // element is a T, across all pages in order.
            return Pages?.SelectMany(p => p.Cells?.Where(c => c.PrintElementVM is T))
                       .Select(c => c.PrintElementVM as T);
        }

        #endregion

        #region HasUnsavedData Property

        public override bool HasUnsavedData
        {
            // A page that reports unsaved data makes the whole template unsaved, even when the
            // base flag is false.
            get => base.HasUnsavedData || Pages?.Any(p => p.HasUnsavedData) == true;
            set
            {
                base.HasUnsavedData = value;

                // Only clearing is passed down to the pages; setting true needs only the base
                // flag, because the getter already ORs it with the pages.
                if (value == false && m_pages != null)
                {
                    foreach (PrintPageLayoutVM item in m_pages)
                    {
                        item.HasUnsavedData = value;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Make sure that we have new name for the template
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string MakeNewName(string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = Name;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = PrintModuleResources.PrintEditorDefaultFileName;
            }

            //no changes in name - just return
            if (IsNewNameAllowed(name))
            {
                return name;
            }

            // For example, if "Report" is taken, the loop tries "Report_1", "Report_2" and so on.
            // If "Report_3" is taken, the suffix is stripped and numbering starts at "Report_4".
            // For "My_Report" the text after the underscore is not a number, so the loop tries
            // "My_Report_1".
            int i = 1;
            int idx = name.LastIndexOf('_');

            if (idx != -1 && int.TryParse(name.Substring(idx + 1), out int num))
            {
                name = name.Substring(0, idx);
                i = num + 1; //we will continue previous numbering
            }

            //need to find new name
            string newName;

            do
            {
                newName = $"{name}_{i++}";
            } while (!IsNewNameAllowed(newName));

            return newName;
        }

        public bool Save(bool force = false)
        {
            // The method returns false both when there was nothing to save and when the save
            // failed. It does not reset HasUnsavedData itself.
            if (force || HasUnsavedData)
            {
                bool result = PrintSerializer.Save(this);

                if (result)
                {
                    TemplateSaved?.Invoke(this, EventArgs.Empty);
                }

                return result;
            }

            return false;
        }

        public bool SaveNew(string name = null)
        {
            bool overwritten = false;
            FileHelper.CreateDirectory(DirectoryPath);
            string oldName = null;

            // The parameterless GetFullPath is used here, so oldName records the current Name only
            // when the current template file already exists.
            if (File.Exists(GetFullPath()))
            {
                oldName = Name;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = MakeNewName();
            }

            if (PrintSerializer.SaveUi(name, this, DirectoryPath))
            {
                // Name is read after SaveUi returns. If it still equals the name of a file that
                // existed before, the save counts as an overwrite and TemplateSaved is not raised.
                if (oldName != null && oldName == Name)
                {
                    overwritten = true;
                }

                if (!overwritten)
                {
                    TemplateSaved?.Invoke(this, EventArgs.Empty);
                }

                HasUnsavedData = false;
                return true;
            }

            return false;
        }

        public static PrintTemplateVM Load(string filePath)
        {
            return PrintSerializer.Load(filePath);
        }

        /// <summary>
        /// Delete current template
        /// </summary>
        public void Delete()
        {
            // OriginalName is used rather than Name, so a template renamed but not yet saved
            // deletes its file under the earlier name. TemplateDeleted is raised only when that
            // file existed.
            if (!string.IsNullOrWhiteSpace(OriginalName))
            {
                string fileName = FileHelper.GetSafeFileName(OriginalName) + TemplateFileExtension;
                string templatePath = Path.Combine(DirectoryPath, fileName);

                if (File.Exists(templatePath))
                {
                    File.Delete(templatePath);
                    TemplateDeleted?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void ChangePageOrientation()
        {
            // Any orientation other than Vertical becomes Vertical. The resize follows from
            // OnPageDataPropertyChanged, if PageData raises PropertyChanged for PageOrientation.
            m_pageData.PageOrientation = m_pageData.PageOrientation == Orientation.Vertical ? Orientation.Horizontal : Orientation.Vertical;
        }

        public void SetPageMargin(Thickness margin)
        {
            if (PageData.PageMargin != margin)
            {
                // The change notification and the unsaved flag are raised only when the margin
                // actually differs.
                PageData.PageMargin = margin;
                OnPropertyChanged(nameof(PageData));
                HasUnsavedData = true;
            }
        }

        private void UpdatePageSize(Size? previousSize = null)
        {
            // Pages take the full PageSize, while ResizeCells scales cells against the work area.
            // A null previousSize makes ResizeCells fall back to the last size it saw.
            foreach (PrintPageLayoutVM eachPage in Pages)
            {
                // Update the page size.
                eachPage.Width = m_pageData.PageSize.Width;
                eachPage.Height = m_pageData.PageSize.Height;
            }

            // Resize the cells.
            ResizeCells(previousSize);
        }

        public void Initialize(PrintSettings printSettings)
        {
            if (m_initialized)
            {
                return;
            }

            // The flag is set before UpdatePageSize, because ResizeCells would otherwise return
            // without scaling.
            m_initialized = true;
            m_printSettings = printSettings;

            // Make sure the pages have the right size.
            UpdatePageSize(PageData.GetWorkAreaSize(PaperSizeManager.Size(PageData.DesignPageSize, PageData.PageOrientation)));
        }

        public override void Dispose()
        {
            m_initialized = false;

            // Pages are disposed before Clear. Clear raises a Reset, which triggers a
            // ShowPageNumbers notification.
            foreach (PrintPageLayoutVM eachPage in Pages)
            {
                eachPage.Dispose();
            }

            Pages.Clear();
            base.Dispose();
        }

        #region PageData Property Callbacks

        internal void OnPageDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A margin change leaves the page dimensions unchanged but alters the work area, so
            // only the cells are refitted. Properties not listed here are ignored.
            switch (e.PropertyName)
            {
                case nameof(PageData.PageType):
                case nameof(PageData.PageOrientation):
                    UpdatePageSize();
                    break;
                case nameof(PageData.PageMargin):
                    ResizeCells();
                    break;
            }
        }

        #endregion

        private bool SizeEquals(Size s1, Size s2)
        {
            // Comparing after casting to float treats sizes that differ only below float precision
            // as equal. For example, 100.0000001 and 100.0 both become 100f, so no rescale
            // happens.
            return (float)s1.Width - (float)s2.Width == 0
                   && (float)s1.Height - (float)s2.Height == 0;
        }

        /// <summary>
        /// Fits the Cells within the new Page size by scaling the positions and sizes.
        /// </summary>
        private void ResizeCells(Size? previousSize = null)
        {
            if (!m_initialized)
            {
                return;
            }

            // The comparison uses the current work area, not the full page size assigned to the
            // pages.
            Size pageSize = m_pageData.GetWorkAreaSize();

            if (previousSize == null)
            {
                previousSize = m_prevPageSize;
            }

            //Only scale if there is a previous page size to compare against
            if (previousSize != null
                && !SizeEquals(pageSize, previousSize.Value)
                && !KeyboardHelper.IsCtrlDown)
            {
                // Calculate the amount of scaling required for each new page dimension
                // Note : This has nothing to do with the PageSize enum, but simply reflects the new page dimensions
                double scaleW = pageSize.Width / previousSize.Value.Width;
                // For example, going from a 600x800 work area to 800x600 gives scaleW 1.333 and
                // scaleH 0.75, so a cell at X 150 with width 300 moves to X 200 with width 400.
                // Nothing is scaled while KeyboardHelper.IsCtrlDown reports true.
                double scaleH = pageSize.Height / previousSize.Value.Height;

                foreach (PrintPageLayoutVM eachPage in Pages)
                {
                    foreach (PrintCellVM eachCell in eachPage.Cells)
                    {
                        eachCell.Cell_X *= scaleW;
                        eachCell.Cell_Y *= scaleH;
                        eachCell.Width *= scaleW;
                        eachCell.Height *= scaleH;
                    }
                }
            }

            // Save the page size so we can check against it for scaling.
            m_prevPageSize = pageSize;
        }

        public IList<string> GetGroupIds()
        {
            if (m_pages == null)
            {
                return null;
            }

            var result = new List<string>();

            // Group IDs are collected in first-seen order without duplicates, using a linear
            // Contains check for each cell.
            foreach (var eachPage in m_pages)
            {
                foreach (var eachCell in eachPage.Cells)
                {
                    string groupId = eachCell.PrintElementVM.GroupId;

                    if (!result.Contains(groupId))
                    {
                        result.Add(groupId);
                    }
                }
            }

            return result;
        }

        public Earside GetGroupSide()
        {
            if (m_pages == null)
            {
                return Earside.None;
            }

            // Each cell's GroupSide is folded into the accumulator through Intersect, starting
            // from None. With no cells, the result stays None.
            Earside side = Earside.None;

            foreach (var eachPage in m_pages)
            {
                foreach (var eachCell in eachPage.Cells)
                {
                    side = side.Intersect(eachCell.PrintElementVM.GroupSide);
                }
            }

            return side;
        }

        /// <summary>
        /// Check if template contains module specific print elements
        /// If so we can not use template in Print In List for not module specific data.
        /// </summary>
        /// <returns></returns>
        public bool IsModuleSpecific()
        {
            var groupIds = GetGroupIds();

            // A null list of group IDs, meaning Pages is null, counts as not module specific.
            return groupIds != null && groupIds.Any(id => id.IsModuleId());
        }
    }
}
