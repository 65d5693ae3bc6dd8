// STAND-IN (see Program.cs): the objects the profiled program keeps alive, which its snapshots
// describe: a tree of named items.
namespace ProfileeStandIn
{
    public class Item
    {
        public string Name;
        public Item[] Children;
    }

    public class Heap
    {
        public Item Root;

        /// <summary>
        /// A tree of count items, three children a node.
        /// </summary>
        public static Heap Build(int count)
        {
            var items = new Item[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = new Item { Name = "item " + i, Children = new Item[0] };
                if (i > 0)
                {
                    var parent = items[(i - 1) / 3];
                    var children = new Item[parent.Children.Length + 1];
                    parent.Children.CopyTo(children, 0);
                    children[children.Length - 1] = items[i];
                    parent.Children = children;
                }
            }

            return new Heap { Root = count > 0 ? items[0] : null };
        }
    }
}
