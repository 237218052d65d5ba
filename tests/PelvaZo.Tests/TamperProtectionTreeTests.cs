/*
 * Builds a parent model over two leaves, all from one protected-areas mask. It checks that a leaf
 * is checked only when every bit of its own mask is protected, that the parent is null while its
 * children differ, and that setting the parent sets both children.
 */
using System.Collections.ObjectModel;
using PelvaZo.Models;
using Xunit;

namespace PelvaZo.Tests
{
    public class TamperProtectionTreeTests
    {
        /// <summary>
        /// Leaves take masks 1 and 2, and the parent takes their union, 3; all three share the
        /// protected-areas value.
        /// </summary>
        private static TamperProtectionModel Tree(uint protectedAreas, out TamperProtectionModel first, out TamperProtectionModel second)
        {
            first = new TamperProtectionModel(1u, protectedAreas);
            second = new TamperProtectionModel(2u, protectedAreas);
            return new TamperProtectionModel(3u, protectedAreas, new ObservableCollection<TamperProtectionModel> { first, second });
        }

        [Fact]
        public void ParentFollowsItsChildrenAndPushesItsStateDown()
        {
            var root = Tree(0b01u, out var first, out var second);
            Assert.True(first.IsChecked);
            Assert.False(second.IsChecked);
            Assert.Null(root.IsChecked);

            var rootChanges = 0;
            root.RootChanged += () => rootChanges++;

            root.IsChecked = true;
            Assert.True(first.IsChecked);
            Assert.True(second.IsChecked);

            second.IsChecked = false;
            Assert.Null(root.IsChecked);
            first.IsChecked = false;
            Assert.False(root.IsChecked);
            Assert.Equal(3, rootChanges);
        }

        [Fact]
        public void LeafIsCheckedOnlyWhenEveryBitOfItsMaskIsProtected()
        {
            // Mask 0b0110 needs bits 1 and 2: 0b0100 has only bit 2, while 0b1110 has both.
            Assert.False(new TamperProtectionModel(0b0110u, 0b0100u).IsChecked);
            Assert.True(new TamperProtectionModel(0b0110u, 0b1110u).IsChecked);
        }
    }
}
