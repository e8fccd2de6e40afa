/*
 * Describes one grid filter condition: the property to test, the Op to apply and the value to
 * compare against.
 */
namespace ZalneLix.UDM.GridView
{
    public class Filter
    {
        public string PropertyName
        {
            get;
            set;
        }

        public Op Operation
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }
    }
}
