// Stand-in for DNN's SecurityAccessLevel: who may use a module action or control.
namespace DotNetNuke.Security
{
    public enum SecurityAccessLevel
    {
        Anonymous,
        View,
        Edit,
        Admin,
        Host
    }
}
