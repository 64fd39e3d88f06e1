/*
 * Turns any object into JSON text through Json.NET's JsonConvert, passing no serializer settings
 * of its own.
 */
using Newtonsoft.Json;

namespace Vellavia.Crm.CompanyInformation.Helpers
{
    public static class JsonHelpers
    {
        public static string SerializeJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
