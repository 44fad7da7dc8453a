using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using Common.Config.Suite;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.ViewModels.Structure;
using Common.SuiteTools;
using Seldavex.MvvmTools.Services;

namespace Common.Print.ViewModels
{
    /// <summary>
    /// The print engine: finds a template by name (the user's templates first, then the ones shipped
    /// beside the program), fills its elements with the sessions, client and user to print, lays its
    /// pages out and previews, prints or edits it.
    /// </summary>
    public class PrintingViewModel
    {
        /// <summary>The height of an element that has none of its own (one with no width takes the work area's)</summary>
        private const double DefaultElementHeight = 250;

        private readonly PrintSettings m_printSettings;
        private readonly IModuleController m_moduleController;

        public PrintingViewModel(PrintSettings printSettings, IModuleController moduleController)
        {
            m_printSettings = printSettings;
            m_moduleController = moduleController;
        }

        /// <summary>The templates shipped with the program</summary>
        public static string ProgramTemplatesPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintTemplates");

        /// <summary>
        /// The template of that name or file name (".ptpl" may be left out) from the user's template
        /// folder, else from the program's; null when there is none or it can't be read.
        /// </summary>
        public PrintTemplateVM LoadTemplate(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var probe = new PrintTemplateVM();
            var fileName = Path.GetExtension(name).Equals(probe.TemplateFileExtension, StringComparison.OrdinalIgnoreCase)
                ? name
                : name + probe.TemplateFileExtension;
            var path = new[] { probe.DirectoryPath, ProgramTemplatesPath }.Select(d => Path.Combine(d, fileName)).FirstOrDefault(File.Exists);
            var template = path == null ? null : PrintTemplateVM.Load(path);
            template?.Initialize(m_printSettings);
            return template;
        }

        /// <summary>
        /// The module's default template (the global one when the module has none); without one, a
        /// template holding each of the module's print elements.
        /// </summary>
        public PrintTemplateVM GetTemplate(IModule module)
        {
            string name = null;
            if (module != null)
            {
                m_printSettings?.ModuleDefaultPrintTemplates?.TryGetValue(module.ModuleId, out name);
            }

            return LoadTemplate(string.IsNullOrEmpty(name) ? m_printSettings?.GlobalDefaultPrintTemplate : name)
                   ?? CreateTemplate(module?.Name, module?.PrintElements);
        }

        /// <summary>
        /// A new template on the default paper and margins, with the client's header first and one
        /// element of each type (an element showing one ear beside its twin for the other ear),
        /// placed in rows at their default sizes within the pages' work area; a page is added where
        /// the next one doesn't fit. Each element is told the cell it was placed in, as the editor does.
        /// </summary>
        public PrintTemplateVM CreateTemplate(string name, IEnumerable<Type> elementTypes)
        {
            var template = new PrintTemplateVM { Name = name };
            if (Enum.TryParse(m_printSettings?.DefaultPaperType, out PageSizeTypes paper))
            {
                template.PageData.PageType = template.PageData.DesignPageSize = paper;
            }

            template.Initialize(m_printSettings);
            if (m_printSettings?.EditorPageMargin is Thickness margin)
            {
                template.SetPageMargin(margin);
            }

            var area = template.PageData.GetWorkAreaSize();
            PrintPageLayoutVM page = null;
            double x = 0, y = 0, rowHeight = 0;
            var elements = new List<PrintElementViewModel>();
            foreach (var type in elementTypes ?? Enumerable.Empty<Type>())
            {
                var element = (PrintElementViewModel)Activator.CreateInstance(type);
                elements.Add(element);
                if (element is PrintElementEarsideViewModel { CanSwapEarsides: true } earElement && earElement.Earside.IsSingleSide())
                {
                    var other = (PrintElementEarsideViewModel)Activator.CreateInstance(type);
                    other.Earside = earElement.Earside.Opposite();
                    elements.Add(other);
                }
            }

            if (elements.Any())
            {
                elements.Insert(0, new PrintHeaderClientElementViewModel());
            }

            foreach (var element in elements)
            {
                var width = Math.Min(element.DefaultWidth ?? area.Width, area.Width);
                var height = Math.Min(element.DefaultHeight ?? DefaultElementHeight, area.Height);
                if (x > 0 && x + width > area.Width)
                {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }

                if (page == null || y > 0 && y + height > area.Height)
                {
                    page = new PrintPageLayoutVM { Width = template.PageData.PageSize.Width, Height = template.PageData.PageSize.Height };
                    template.Pages.Add(page);
                    x = y = rowHeight = 0;
                }

                var cell = new PrintCellVM { PrintElementVM = element, Cell_X = x, Cell_Y = y, Width = width, Height = height };
                page.Cells.Add(cell);
                element.OnDropped(cell);
                x += width;
                rowHeight = Math.Max(rowHeight, height);
            }

            template.HasUnsavedData = false;
            return template;
        }

        /// <summary>
        /// Loads every element of the template for printing (its settings), then gives it the
        /// sessions (the module controller's when null), the selected client and the logged-in
        /// user, and switches it to printing, which fills in the text elements' placeholders.
        /// </summary>
        public void Fill(PrintTemplateVM template, IList<ISession> sessions)
        {
            sessions = sessions ?? m_moduleController?.Sessions?.ToList() ?? new List<ISession>();
            var client = m_moduleController?.Database?.SelectedClient;
            var user = SeldavexServiceProvider.ResolveOrDefault<IAccessManager>()?.CurrentUser;
            foreach (var element in template.FindAll<PrintElementViewModel>())
            {
                element.Load(true);
                element.Sessions = sessions;
                element.Client = client;
                element.User = user;
                element.IsPrinting = true;
            }
        }

        /// <summary>The host's print: the selected module's template, printed at once when <paramref name="direct"/>, else previewed</summary>
        public void Print(bool direct)
        {
            var template = GetTemplate(m_moduleController?.SelectedModule);
            if (template == null || !template.FindAll<PrintElementViewModel>().Any())
            {
                ErrorLogger.Log("Printing", "Nothing to print.");
                return;
            }

            if (direct)
            {
                Print(template, null);
            }
            else
            {
                PrintPreview(template, null);
            }
        }

        /// <summary>Shows the filled template's pages, from where they can be printed</summary>
        public void PrintPreview(PrintTemplateVM template, IList<ISession> sessions)
        {
            Fill(template, sessions);
            var window = new Window
            {
                Title = Localization.Properties.Resources.Print,
                Width = 900,
                Height = 1000,
                Content = new DocumentViewer { Document = CreateDocument(template) }
            };
            window.ShowDialog();
            template.Dispose();
        }

        /// <summary>Prints the filled template on the default printer (the preview offers the choice of printer)</summary>
        public void Print(PrintTemplateVM template, IList<ISession> sessions)
        {
            Fill(template, sessions);
            new PrintDialog().PrintDocument(CreateDocument(template).DocumentPaginator, template.Name ?? Localization.Properties.Resources.Print);
            template.Dispose();
        }

        /// <summary>Opens the template in the editor, offering the selected module's print elements too</summary>
        public void EditPrintTemplate(PrintTemplateVM template)
        {
            var editor = new PrintEditorViewModel(template, m_moduleController?.SelectedModule?.PrintElements);
            editor.Show();
        }

        /// <summary>
        /// One fixed page per template page: each cell's element view at its place in the work
        /// area, and "n/N" at the foot when the template shows page numbers.
        /// </summary>
        public FixedDocument CreateDocument(PrintTemplateVM template)
        {
            var pageData = template.PageData;
            var size = pageData.PageSize;
            var margin = pageData.PageMargin;
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = size;
            var number = 0;
            foreach (var page in template.Pages)
            {
                var fixedPage = new FixedPage { Width = size.Width, Height = size.Height };
                foreach (var cell in page.Cells.Where(c => c.PrintElementVM != null))
                {
                    var element = cell.PrintElementVM;
                    if (!element.Load(true) || element.Content == null)
                    {
                        continue;
                    }

                    var host = new ContentControl { Content = element.Content, Width = cell.Width, Height = cell.Height };
                    FixedPage.SetLeft(host, margin.Left + cell.Cell_X);
                    FixedPage.SetTop(host, margin.Top + cell.Cell_Y);
                    fixedPage.Children.Add(host);
                }

                number++;
                if (template.ShowPageNumbers == true)
                {
                    var pageNumber = new TextBlock { Text = $"{number}/{template.Pages.Count}" };
                    FixedPage.SetRight(pageNumber, margin.Right);
                    FixedPage.SetBottom(pageNumber, Math.Max(0, margin.Bottom - 20));
                    fixedPage.Children.Add(pageNumber);
                }

                fixedPage.Measure(size);
                fixedPage.Arrange(new Rect(size));
                fixedPage.UpdateLayout();
                var content = new PageContent();
                ((IAddChild)content).AddChild(fixedPage);
                document.Pages.Add(content);
            }

            return document;
        }
    }
}
