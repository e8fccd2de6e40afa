// Stand-in for DNN's event queue: the host queues no events, so processing finds none.
namespace DotNetNuke.Services.EventQueue
{
    public class EventQueueController
    {
        public static bool ProcessMessages(string eventName)
        {
            return true;
        }
    }
}
