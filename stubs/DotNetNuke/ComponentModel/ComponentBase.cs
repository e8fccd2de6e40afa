// Stand-in for DNN's ComponentBase: one instance of a component type, given as its contract.
namespace DotNetNuke.ComponentModel
{
    public abstract class ComponentBase<TContract, TType> where TType : class, TContract, new()
    {
        private static TContract _instance;

        public static TContract Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TType();
                }
                return _instance;
            }
        }
    }
}
