/*
 * Declares CallFunction for named resource functions; as shown, it returns null.
 */
namespace MTA_SDK
{
    public class MTA
    {
        public string CallFunction(string resourceName, string functionName, MTA_LuaArgs args)
        {
            return null;
        }
    }
}
