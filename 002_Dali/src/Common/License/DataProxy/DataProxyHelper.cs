/*
 * Holds a single static, settable ControllerProxy shared by all callers.
 */
namespace Dali.Common.License.DataProxy
{
    public class DataProxyHelper
    {
        public static ControllerProxy DefaultControllerProxy
        {
            get;
            set;
        }
    }
}
