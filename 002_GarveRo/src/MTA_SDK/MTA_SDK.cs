/*
 * Calls a named function of a named resource over HTTP on the local machine and returns the raw
 * response body. MTA_LuaArgs collects the arguments as a JSON array, which is URL-escaped and sent
 * in the json query parameter of a GET request. The port comes from MainWindow.HTTP_SERVER_PORT.
 */
using System;


using System.Globalization;


using System.IO;

using System.Text;

using System.Net;

using System.Data;

using GarveRo;



namespace MTA_SDK

{
    public class MTA

    {

        public string CallFunction(String resourceName, String functionName, MTA_LuaArgs args)

        {

            string retval = "null";

            HttpWebRequest request;



            string json = Uri.EscapeDataString(args.ConvertToJSONString());

            // Example: resource shop and function buy give the path /shop/buy?json=%5B...%5D.
            request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + MainWindow.HTTP_SERVER_PORT + "/" + resourceName + "/" + functionName + "?json=" + json);

            using HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            Stream resStream = response.GetResponseStream();

            using StreamReader rdr = new StreamReader(resStream);

            retval = rdr.ReadToEnd();

            rdr.Close();

            return retval;

        }

    }

    public class MTA_LuaArgs

    {

        /// <summary>
        /// Holds the array elements without brackets; ConvertToJSONString adds them, so adding no
        /// values yields [].
        /// </summary>
        String jsonString = "";



        public void AddValue(dynamic val)

        {

            if (val == null)

            {

                throw new ArgumentException("Argument is null");

            }

            else if (IsValueSupported(val))

            {

                if (jsonString != "") { jsonString += ","; }



                if (val is string || val is char)

                {

                    // Strings and chars are sent as Base64 of their UTF-8 bytes inside quotes, so
                    // quotes or commas in the text can't break the array: AddValue(5),
                    // AddValue("hi"), AddValue(true) yields [5,"aGk=",true].
                    jsonString += "\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(val.ToString())) + "\"";

                }

                else if (val is bool)

                {

                    jsonString += (val ? "true" : "false");

                }

                else

                {

                    jsonString += Convert.ToString(val, CultureInfo.InvariantCulture);

                }

            }

            else

            {

                throw new ArgumentException("Unsupported type: " + val.GetType());

            }

        }



        protected bool IsValueSupported(dynamic val)

        {

            return val is bool || val is char || val is string ||

                   val is int || val is uint || val is long || val is ulong ||

                   val is short || val is ushort || val is sbyte || val is byte ||

                   val is decimal || val is float || val is double;

        }



        public String ConvertToJSONString()

        {

            return "[" + jsonString + "]";

        }

    }

}
