/*
 * Keeps a page's cells and passes context down to them. An added cell gets this page as
 * ParentPage, and its element gets the page's current template. Setting ParentTemplate later
 * updates the elements already present. Any change to Cells marks the page unsaved. HasUnsavedData
 * also reads the elements' flags, and clearing it clears theirs. Only Cells is serialized; Width
 * and Height are not.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Structure
{
    /// <summary>
    /// One page of a template: its size and the cells on it. Each cell's element learns the
    /// template it belongs to.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintPageLayoutVM : PropertyChangeHelper, IDisposable
    {
        private double m_width;
        private double m_height;
        private bool m_hasUnsavedData;
        private PrintTemplateVM m_parentTemplate;

        public PrintPageLayoutVM()
        {
            // Subscribed in the constructor, so every cell added afterwards, however it is added,
            // gets its parent links.
            Cells.CollectionChanged += OnCellsCollectionChanged;
        }

        [JsonProperty]
        public ObservableCollection<PrintCellVM> Cells { get; } = new ObservableCollection<PrintCellVM>();

        public double Width
        {
            get => m_width;
            set => SetProperty(value, ref m_width);
        }

        public double Height
        {
            get => m_height;
            set => SetProperty(value, ref m_height);
        }

        public PrintTemplateVM ParentTemplate
        {
            get => m_parentTemplate;
            set
            {
                m_parentTemplate = value;
                foreach (var cell in Cells.Where(c => c.PrintElementVM != null))
                {
                    cell.PrintElementVM.ParentTemplate = value;
                }
            }
        }

        /// <summary>Changed itself or in one of its elements; false clears the elements too</summary>
        public bool HasUnsavedData
        {
            // True when the page's own flag is set or any element reports unsaved data; the
            // null-conditional skips cells with no element.
            get => m_hasUnsavedData || Cells.Any(c => c.PrintElementVM?.HasUnsavedData == true);
            set
            {
                SetProperty(value, ref m_hasUnsavedData);
                // Only false is pushed down to the elements; setting true leaves their flags as
                // they are.
                if (!value)
                {
                    foreach (var cell in Cells.Where(c => c.PrintElementVM != null))
                    {
                        cell.PrintElementVM.HasUnsavedData = false;
                    }
                }
            }
        }

        private void OnCellsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (PrintCellVM cell in e.NewItems)
                {
                    cell.ParentPage = this;
                    if (cell.PrintElementVM != null)
                    {
                        cell.PrintElementVM.ParentTemplate = m_parentTemplate;
                    }
                }
            }
            // Set on the field directly, so no change notification is raised. A removal, reset or
            // move marks the page too, not just an addition.
            m_hasUnsavedData = true;
        }

        public void Dispose()
        {
            foreach (var cell in Cells.Where(c => c.PrintElementVM != null))
            {
                cell.PrintElementVM.Dispose();
            }
            // Clear raises a Reset change, which runs the handler and sets the unsaved flag again.
            Cells.Clear();
        }
    }
}
