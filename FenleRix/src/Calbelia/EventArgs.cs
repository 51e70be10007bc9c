/*
 * Generic event-argument carriers: one holds a single typed Value, and the subclass adds Value2.
 * Each ToString prints the held values, with the pair printed as "Value, Value2".
 */
namespace Calbelia
{
    public class EventArgs<TValue> : System.EventArgs
    {
        public EventArgs(TValue value)
        {
            this.Value = value;
        }
        public override string ToString()
        {
            return this.Value.ToString();
        }
        public TValue Value { get; private set; }
    }

    /// <summary>
    /// Value is stored by the base constructor, so Value2 is the only value set at this level.
    /// </summary>
    public class EventArgs<TValue1, TValue2> : EventArgs<TValue1>
    {
        public EventArgs(TValue1 value1, TValue2 value2) :
            base(value1)
        {
            this.Value2 = value2;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", this.Value, this.Value2);
        }

        public TValue2 Value2 { get; private set; }
    }
}
