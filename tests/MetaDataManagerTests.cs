/*
 * Checks how GetFieldInfoExtract chunks fields, each entry written as display name, name, type and
 * Id, after padding a fresh manager with made-up double fields up to Id 119.
 */
using System.Collections.Generic;
using Talrotro.EMSX.ControlPanel.Model;
using Xunit;

namespace Talrotro.EMSX.ControlPanel.Tests
{
    public class MetaDataManagerTests
    {
        [Fact]
        public void FieldInfoExtractClosesAChunkAtEveryMultipleOfTheThreshold()
        {
            MetaDataManager mdm = TestSupport.FreshMetaDataManager();
            for (int i = mdm.Fields.Count; i < 120; i++)
            {
                mdm.Fields.Add(new FieldInfo("F" + i, "Field " + i, EmsxFieldType.Double, Category.Order) { Id = i });
            }

            List<string> extract = mdm.GetFieldInfoExtract();

            // Chunks close at Ids 0, 50 and 100, so Action Trigger stands alone, Ids 1 to 50 and
            // 51 to 100 fill two chunks of 50, and 101 to 119 form the last.
            Assert.Equal(4, extract.Count);
            Assert.Equal("Action Trigger,Action Trigger,Bool,0", extract[0]);
            Assert.Equal(50, extract[1].Split(';').Length);
            Assert.EndsWith("Field 50,F50,Double,50", extract[1]);
            Assert.Equal(50, extract[2].Split(';').Length);
            Assert.StartsWith("Field 101,F101,Double,101;", extract[3]);
            Assert.EndsWith("Field 119,F119,Double,119", extract[3]);
        }
    }
}
