using System;
using System.Collections.Generic;
using System.Linq;
using Common.Print.ViewModels.Standard;
using Common.Print.ViewModels.Structure;
using Common.Print.Views;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.ViewModels
{
    /// <summary>
    /// The template editor: the elements that can be placed (the standard ones, the module's and
    /// those other parts register while they print), the template's pages and cells, and the chosen
    /// cell's place, size and settings.
    /// </summary>
    public class PrintEditorViewModel : PropertyChangeHelper
    {
        private static readonly Type[] s_standardElements =
        {
            typeof(PrintTextElementViewModel), typeof(PrintHeaderTextElementViewModel), typeof(PrintLogoTextElementViewModel),
            typeof(PrintHeaderClientElementViewModel), typeof(PrintJournalElementViewModel)
        };

        private static readonly List<Type> s_externalElements = new List<Type>();

        private PrintCellVM m_selectedCell;

        public PrintEditorViewModel(PrintTemplateVM template, IEnumerable<Type> moduleElements)
        {
            Template = template;
            ElementTypes = s_standardElements.Concat(moduleElements ?? Enumerable.Empty<Type>()).Concat(s_externalElements).Distinct().ToList();
            if (!template.Pages.Any())
            {
                AddPage();
            }

            AddElementCommand = new GenericCommand<PrintElementViewModel>(e => AddElement(e.GetType()));
            SelectCellCommand = new GenericCommand<PrintCellVM>(cell => SelectedCell = cell);
            RemoveCellCommand = new Command(RemoveCell, () => SelectedCell != null);
            AddPageCommand = new Command(AddPage);
            SaveCommand = new Command(() => Template.SaveNew(Template.Name));
        }

        /// <summary>Offers an element type in the editor until it is unregistered</summary>
        public static void RegisterExternalElement(Type elementType)
        {
            if (!s_externalElements.Contains(elementType))
            {
                s_externalElements.Add(elementType);
            }
        }

        public static void UnregisterExternalElement(Type elementType)
        {
            s_externalElements.Remove(elementType);
        }

        public PrintTemplateVM Template { get; }

        /// <summary>The element types that can be placed</summary>
        public IList<Type> ElementTypes { get; }

        /// <summary>One element of each type, for its name</summary>
        public IList<PrintElementViewModel> AvailableElements => m_availableElements ?? (m_availableElements =
            ElementTypes.Select(t => (PrintElementViewModel)Activator.CreateInstance(t)).ToList());

        private IList<PrintElementViewModel> m_availableElements;

        public PrintCellVM SelectedCell
        {
            get => m_selectedCell;
            set => SetProperty(value, ref m_selectedCell);
        }

        public GenericCommand<PrintElementViewModel> AddElementCommand { get; }

        public GenericCommand<PrintCellVM> SelectCellCommand { get; }

        public Command RemoveCellCommand { get; }

        public Command AddPageCommand { get; }

        public Command SaveCommand { get; }

        /// <summary>Places a new element of the type at the top left of the chosen cell's page (else the last page), at its default size</summary>
        public void AddElement(Type elementType)
        {
            var element = (PrintElementViewModel)Activator.CreateInstance(elementType);
            var area = Template.PageData.GetWorkAreaSize();
            var page = Template.Pages.FirstOrDefault(p => p.Cells.Contains(SelectedCell)) ?? Template.Pages.Last();
            var cell = new PrintCellVM
            {
                PrintElementVM = element,
                Width = Math.Min(element.DefaultWidth ?? area.Width, area.Width),
                Height = Math.Min(element.DefaultHeight ?? area.Height, area.Height)
            };
            page.Cells.Add(cell);
            element.OnDropped(cell);
            element.Load(false);
            SelectedCell = cell;
        }

        public void RemoveCell()
        {
            foreach (var page in Template.Pages)
            {
                page.Cells.Remove(SelectedCell);
            }

            SelectedCell?.PrintElementVM?.Dispose();
            SelectedCell = null;
        }

        public void AddPage()
        {
            var size = Template.PageData.PageSize;
            Template.Pages.Add(new PrintPageLayoutVM { Width = size.Width, Height = size.Height });
        }

        /// <summary>Shows the editor until it is closed</summary>
        public void Show()
        {
            foreach (var element in Template.FindAll<PrintElementViewModel>())
            {
                element.Load(false);
            }

            new PrintEditorView(this).ShowDialog();
        }
    }
}
