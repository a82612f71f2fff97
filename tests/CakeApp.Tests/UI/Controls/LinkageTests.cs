/*
 * Checks that a two-way Linkage between two compartment displays follows whichever metabolite
 * relation exists. It turns itself around when the relation runs against its drawn direction, and
 * it goes inactive when the relation is removed.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.UI.Controls
{
    using System.Drawing;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.UI.Controls;
    using Xunit;

    public class LinkageTests
    {
        /// <summary>
        /// Places an SFO compartment display at the given point, with its sink on the right.
        /// </summary>
        private static CompartmentDisplay Display(string name, int x, int y) =>
            new CompartmentDisplay(new Compartment(name, new CompModel(ModelType.SFO, false)), SinkLocation.Right) { Location = new Point(x, y) };

        [Fact]
        public void ATwoWayLinkFollowsTheMetaboliteRelationInEitherDirection()
        {
            var a1 = Display("A1", 0, 0);
            var b1 = Display("B1", 0, 150);
            // The link is drawn from A1 to B1, but it is marked as two-way.
            var link = new Linkage { Source = a1, Destination = b1, IsBidirectional = true, Location = new Point(70, 150), Size = new Size(20, 30) };

            // The relation runs from B1 to A1, the opposite of the link's drawn direction.
            b1.Compartment.AddMetabolite(a1.Compartment);
            link.UpdateActive();
            Assert.True(link.Active);
            // UpdateActive reverses the link, so B1 becomes its source.
            Assert.True(link.IsReversed);
            Assert.Same(b1, link.Source);
            // A Graphics for the desktop handle is needed only to test whether the link's region
            // is empty.
            Assert.False(link.Region.IsEmpty(Graphics.FromHwnd(System.IntPtr.Zero)));

            b1.Compartment.RemoveMetabolite(a1.Compartment);
            link.UpdateActive();
            // With no relation left in either direction, the link is no longer active.
            Assert.False(link.Active);
        }
    }
}
