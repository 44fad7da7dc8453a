using Common.Localization.Properties;
using Xunit;

namespace Common.Localization.Tests
{
    public class ResourceTablesTests
    {
        // Each designer class reads its own embedded table; a misnamed one throws MissingManifestResourceException.
        [Fact]
        public void EveryDesignerClassFindsItsTable()
        {
            Assert.Equal("", ComplianceResources.AudCompliance);
            Assert.Equal("", VRAResources.AddNewPlaylist);
            Assert.Equal("", EnumResources.channel_Common_Interfaces_Enums_Earside_Both);
            Assert.Equal("", HelpResources.Ablb);
            Assert.Equal("", HelpFilesResources.Ablb);
        }
    }
}
