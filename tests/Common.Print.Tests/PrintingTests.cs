using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels;
using Common.Print.ViewModels.Standard;
using Common.SuiteTools;
using Tests.Shared;
using Xunit;

namespace Common.Print.Tests
{
    public class HalfPageElement : PrintElementViewModel
    {
        public override double? DefaultWidth => 400;

        public override double? DefaultHeight => 400;
    }

    public class SizelessElement : PrintElementViewModel
    {
    }

    public class LeftEarElement : PrintElementEarsideViewModel
    {
        public LeftEarElement() => m_earside = Earside.Left;
    }

    public class PrintingTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(m_dir))
            {
                Directory.Delete(m_dir, true);
            }
        }

        // A module's Print with no default template: the client's header, then its elements, are placed
        // in rows on Letter pages (816 x 1056) and each gets the sessions to print.
        [Fact]
        public void ModulePrintPlacesItsElementsOnPagesAndFillsThem()
        {
            var module = Fake<IModule>.Create(new Dictionary<string, object>
            {
                ["ModuleId"] = ModuleId.Aud,
                ["PrintElements"] = new[] { typeof(HalfPageElement), typeof(HalfPageElement), typeof(HalfPageElement), typeof(SizelessElement), typeof(HalfPageElement) }
            });
            var printing = new PrintingViewModel(new PrintSettings(), null);

            var template = printing.GetTemplate(module);

            Assert.Equal(2, template.Pages.Count);
            Assert.IsType<PrintHeaderClientElementViewModel>(template.Pages[0].Cells[0].PrintElementVM);
            Assert.Equal(new[] { (0.0, 0.0, 370.0), (370, 0, 400), (0, 400, 400), (400, 400, 400), (0, 800, 816) },
                template.Pages[0].Cells.Select(c => (c.Cell_X, c.Cell_Y, c.Width)));
            Assert.Equal(250, template.Pages[0].Cells[4].Height);
            Assert.Equal((0.0, 0.0), (template.Pages[1].Cells[0].Cell_X, template.Pages[1].Cells[0].Cell_Y));

            // The header's rich text views are WPF's, which don't load here: the module's elements are filled.
            template.Pages[0].Cells.RemoveAt(0);
            var sessions = new List<ISession> { Fake<ISession>.Create(new Dictionary<string, object>()) };
            printing.Fill(template, sessions);
            Assert.All(template.FindAll<PrintElementViewModel>(), e => Assert.True(e.IsPrinting && e.Sessions == sessions));
        }

        // An element showing one ear is placed with its twin for the other ear, so both ears print; a
        // module with no elements gets no template page (nothing to print).
        [Fact]
        public void GeneratedTemplatePlacesEarElementsForBothEars()
        {
            var template = new PrintingViewModel(new PrintSettings(), null).CreateTemplate("M", new[] { typeof(LeftEarElement), typeof(SizelessElement) });

            Assert.Equal("Left Right", string.Join(" ", template.FindAll<PrintElementViewModel>().OfType<LeftEarElement>().Select(e => e.Earside)));
            Assert.Empty(new PrintingViewModel(new PrintSettings(), null).CreateTemplate("M", null).Pages);
        }

        // The user's template of that name comes first; a name no folder holds gives none.
        [Fact]
        public void TemplateIsLoadedByNameFromTheUsersFolderAndSetToItsPaper()
        {
            SuiteProps.Configuration = Fake<IConfiguration>.Create(new Dictionary<string, object> { ["DataPath"] = m_dir });
            Directory.CreateDirectory(Path.Combine(m_dir, "PrintTemplates"));
            File.WriteAllText(Path.Combine(m_dir, "PrintTemplates", "Report.ptpl"),
                "{\"Name\":\"Report\",\"PageData\":{\"PageType\":\"A5\",\"DesignPageSize\":\"A5\"},\"Pages\":[{\"Cells\":[{\"PrintElementVM\":" +
                "{\"$type\":\"Common.Print.Tests.SizelessElement, Common.Print.Tests\"},\"Width\":100,\"Height\":50}]}]}");
            var printing = new PrintingViewModel(new PrintSettings(), null);

            var template = printing.LoadTemplate("Report");

            Assert.IsType<SizelessElement>(template.Pages.Single().Cells.Single().PrintElementVM);
            Assert.Equal(template.PageData.PageSize.Width, template.Pages[0].Width);
            Assert.Equal("Report", printing.LoadTemplate("Report.ptpl").OriginalName);
            Assert.Null(printing.LoadTemplate("Missing"));
        }
    }
}
