/*
 * Argument list: AddValue stores nothing, IsValueSupported returns false, and ConvertToJSONString
 * returns null.
 */
using System.Text.Json;

namespace MTA_SDK
{
    public class MTA_LuaArgs
    {
        public void AddValue(object val)
        {
            return;
        }

        protected bool IsValueSupported(object val)
        {
            return false;
        }

        public string ConvertToJSONString()
        {
            return null;
        }
    }
}
