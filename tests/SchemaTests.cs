/*
 * Builds Schema objects from saved header text against a fresh MetaDataManager and checks how each
 * entry resolves to a field.
 */
using Talrotro.EMSX.ControlPanel.Model;
using Xunit;

namespace Talrotro.EMSX.ControlPanel.Tests
{
    /// <summary>
    /// A blotter layout saved in the workbook, read back.
    /// </summary>
    public class SchemaTests
    {
        public SchemaTests()
        {
            TestSupport.FreshMetaDataManager();
        }

        [Fact]
        public void EntriesResolveByInternalOrDisplayName()
        {
            var schema = new Schema("EMSX_TICKER,Side,Request Status");

            Assert.False(schema.HadInvalid);
            Assert.Equal(0, schema.GetFieldPosByDisplayName("Ticker"));
            Assert.Equal(1, schema.GetFieldPosByName("EMSX_SIDE"));
            Assert.Equal("Request Status", schema.GetFieldAt(2).Name);
        }

        [Fact]
        public void UnknownEntryIsSkippedAndFlagged()
        {
            // Only Ticker and Side resolve, so Length is 2 and Side sits at 1: unknown entries are
            // dropped, not kept as gaps, and Broker Field 3 is unknown before hydration.
            var schema = new Schema("Ticker,No Such Field,Broker Field 3,Side");

            Assert.True(schema.HadInvalid);
            Assert.Equal(2, schema.Length);
            Assert.Equal(1, schema.GetFieldPosByName("EMSX_SIDE"));
        }
    }
}
