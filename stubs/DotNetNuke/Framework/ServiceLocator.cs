// Stand-in for DNN's ServiceLocator: one instance of the controller per contract, made on first use.
namespace DotNetNuke.Framework
{
    public abstract class ServiceLocator<TContract, TSelf> where TSelf : ServiceLocator<TContract, TSelf>, new()
    {
        private static TContract _instance;

        public static TContract Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (TContract)(object)new TSelf();
                }
                return _instance;
            }
        }
    }
}
