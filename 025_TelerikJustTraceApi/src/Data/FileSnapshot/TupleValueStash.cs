namespace Telerik.JustTrace.Api.Data.FileSnapshot
{
    /// <summary>
    /// The storing half: the tuple's elements arrive with ids 0 and 1, in the order the schema
    /// lists them.
    /// </summary>
    internal partial class TupleValueStash<TTuple, TItem1, TItem2>
    {
        public void StoreValue<T>(int id, T value)
        {
            if (id == 0)
            {
                this.item1 = (TItem1)(object)value;
            }
            else
            {
                this.item2 = (TItem2)(object)value;
            }
        }
    }
}
