/*
 * Builds the sample project with its view open and checks the grid rows after nodes are hidden,
 * shown again or removed inside a transaction, and after a stored layout names only some columns.
 */
using PWID.Enumerations;
using Xunit;

namespace PWPROJECT3.Tests
{
    // The faults of the add-in's own code that were mended; each failed before its mend.
    public class FaultTests
    {
        [Fact]
        public void HidingANodeLiftsItsWholeSubtree() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                h.Node("N1").Visible = false;
                // COM1 leaves and its whole subtree moves up one level, so TT1 stays one below
                // GW1.
                Assert.Equal("HOST PC:-1 FX1:0 GW1:0 TT1:1 PT1:0 PT2:0", h.Tree());
            }
        });

        [Fact]
        public void ANodeShownAgainIsSortedAmongItsSiblings() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                h.Node("N4").Visible = false;
                h.Node("N4").Visible = true;
                // PT1 comes back between GW1's subtree and PT2, not at the end.
                Assert.Equal("HOST PC:-1 COM1:0 FX1:1 GW1:1 TT1:2 PT1:1 PT2:1", h.Tree());
            }
        });

        [Fact]
        public void AStoredLayoutChangesOnlyTheColumnsItNames() => Ui.Run(() =>
        {
            using (Harness h = new Harness("ColWidth=TAG|120|1|NOSUCH|55|1|\n"))
            {
                Assert.Equal(120, h.Grid.Cols["TAG"].Width);
                // The unknown NOSUCH entry is skipped and column 1 keeps its width of 20.
                Assert.Equal(20, h.Grid.Cols[1].Width);
            }
        });

        [Fact]
        public void NodesRemovedInATransactionStopCallingBack() => Ui.Run(() =>
        {
            using (Harness h = new Harness())
            {
                PWHost.clsProjectNode pt2 = h.Node("N5");
                h.Kernel.StartTransaction();
                h.Kernel.Project.BeginRemoveProjectNode("", "N5", null, null);
                // Renaming a node after its removal inside the transaction must not bring back a
                // row under the new tag.
                pt2.Tagname = "GONE";
                Assert.Equal(-1, h.Row("GONE"));
                h.Kernel.EndTransaction();
                Ui.Pump();
                // The removal takes effect once the transaction ends and queued work runs.
                Assert.Equal(-1, h.Row("PT2"));
            }
        });
    }
}
