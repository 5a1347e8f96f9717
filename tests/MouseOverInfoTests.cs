/*
 * MouseOverInfo remembers the kind and ids of the last hover and reports an update only when a
 * call differs from it.
 */
using Autodesk.Revit.DB;
using Xunit;

namespace FabricationPartBrowser.Tests
{
    public class MouseOverInfoTests
    {
        [Fact]
        public void AnotherKindOfHoverWithTheSameIdsCountsAsAChange()
        {
            MouseOverInfo info = new MouseOverInfo();

            Assert.True(info.NeedsUpdatePartType(3));
            Assert.False(info.NeedsUpdatePartType(3));
            Assert.True(info.NeedsUpdate(3));
            Assert.False(info.NeedsUpdate(3));
            Assert.True(info.NeedsUpdatePartType(3));
            Assert.True(info.NeedsUpdate(3, ConnectorProfileType.Round));
            Assert.False(info.NeedsUpdate(3, ConnectorProfileType.Round));
            Assert.True(info.NeedsUpdate(3, ConnectorProfileType.Oval));
            Assert.True(info.NeedsUpdate(3));
        }
    }
}
