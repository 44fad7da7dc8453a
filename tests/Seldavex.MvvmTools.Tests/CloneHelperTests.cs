/*
 * Tests for `CloneHelper`. `Clone` makes a deep copy, or fills a given target, skipping properties
 * marked `CloneIgnore` or `CustomClone` and nulling reference values it cannot create. It keeps
 * shared references inside the copied graph. `Copy<T>` copies only the properties of interface `T`
 * and its base interfaces, sharing reference values but not arrays.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Xunit;

public class CloneHelperTests
{
    public class Inner { public int Value { get; set; } }
    /// <summary>
    /// Has neither a parameterless constructor nor a copy constructor, so `Clone` cannot create an
    /// instance of it.
    /// </summary>
    public class NoDefaultCtor { public NoDefaultCtor(int value) { Value = value; } public int Value { get; set; } }
    /// <summary>
    /// A parent and a child that point to each other form a cycle in the object graph.
    /// </summary>
    public class Node { public string Name { get; set; } public Node Parent { get; set; } public Node Child { get; set; } }

    public interface IBase { string Name { get; set; } }
    public interface IItem : IBase
    {
        Inner Inner { get; set; }
        int[] Values { get; set; }
        /// <summary>
        /// The attributes also sit on the interface, because `Copy&lt;IItem&gt;` reads the
        /// properties through `IItem`.
        /// </summary>
        [CloneIgnore] int Ignored { get; set; }
        [CustomClone] int Custom { get; set; }
        /// <summary>
        /// Get-only, so no copy can set it.
        /// </summary>
        int ReadOnly { get; }
    }

    public class Item : IItem
    {
        public string Name { get; set; }
        public Inner Inner { get; set; }
        public int[] Values { get; set; }
        /// <summary>
        /// `Odd` is not part of `IItem`, so `Copy&lt;IItem&gt;` leaves it alone.
        /// </summary>
        public NoDefaultCtor Odd { get; set; }
        [CloneIgnore] public int Ignored { get; set; }
        [CustomClone] public int Custom { get; set; }
        public int ReadOnly => 7;
    }

    /// <summary>
    /// `Ignored` and `Custom` get nonzero values so that a skipped property shows as 0 in a new
    /// clone.
    /// </summary>
    static Item Source() => new Item { Name = "a", Inner = new Inner { Value = 3 }, Values = new[] { 1, 2 }, Ignored = 5, Custom = 6 };

    [Fact]
    public void CloneCopiesDeepAndSkipsMarkedProperties()
    {
        var source = Source();
        var clone = CloneHelper.Clone(source);

        Assert.NotSame(source, clone);
        Assert.Equal("a", clone.Name);
        Assert.NotSame(source.Inner, clone.Inner);
        Assert.Equal(3, clone.Inner.Value);
        Assert.NotSame(source.Values, clone.Values);
        Assert.Equal(new[] { 1, 2 }, clone.Values);
        // A new clone leaves both marked properties at their default of 0.
        Assert.Equal(0, clone.Ignored);
        Assert.Equal(0, clone.Custom);
    }

    [Fact]
    public void CloneIntoTargetKeepsTargetsMarkedValuesAndNullsUncreatableValues()
    {
        var source = Source();
        source.Odd = new NoDefaultCtor(1);
        var target = new Item { Ignored = 8, Custom = 9 };

        // `Clone` with a target fills that same instance and returns it.
        Assert.Same(target, CloneHelper.Clone(source, target));
        // The target's own values of the marked properties survive the copy.
        Assert.Equal(8, target.Ignored);
        Assert.Equal(9, target.Custom);
        Assert.Equal(3, target.Inner.Value);
        // A reference type with neither a copy constructor nor a parameterless one cannot be made.
        Assert.Null(target.Odd);
        // A null source clones to null.
        Assert.Null(CloneHelper.CloneObject(null));
    }

    // A child pointing back to its parent is cloned once: the clone's child points to the clone.
    [Fact]
    public void CloneOfAGraphWithABackReferenceKeepsItsShape()
    {
        var parent = new Node { Name = "p" };
        parent.Child = new Node { Name = "c", Parent = parent };

        // The parent is reached again through `Child.Parent` during the copy.
        var clone = CloneHelper.Clone(parent);

        Assert.NotSame(parent, clone);
        Assert.NotSame(parent.Child, clone.Child);
        Assert.Equal("c", clone.Child.Name);
        Assert.Same(clone, clone.Child.Parent);
    }

    [Fact]
    public void CopyThroughInterfaceIsShallowAndIncludesBaseInterfaces()
    {
        var source = Source();
        var target = new Item { Ignored = 8, Custom = 9 };

        CloneHelper.Copy<IItem>(source, target);

        Assert.Equal("a", target.Name);
        // A reference-type property is shared with the source, not cloned.
        Assert.Same(source.Inner, target.Inner);
        // The array is still copied into a new array with the same elements.
        Assert.NotSame(source.Values, target.Values);
        Assert.Equal(new[] { 1, 2 }, target.Values);
        // The marked properties are skipped through the interface as well.
        Assert.Equal(8, target.Ignored);
        Assert.Equal(9, target.Custom);
        // A null source returns null instead of touching the target.
        Assert.Null(CloneHelper.Copy<IItem>(null, target));
    }
}
