using System;
using System.Collections;
using Fendenia.Api;
using Fendenia.Api.Input;
using Fendenia.Api.Output;

namespace Fendenia.Services
{
    /// <summary>
    /// Downloads an info page (getinfopage). The keys PAGE_TEMPLATE_TYPE, AREA_ID, BIN_ID and
    /// POI_ID hold an ApiInfoPageType or an int; a missing key sends 0.
    /// </summary>
    public static class InfosDownload
    {
        private static ApiInfoPageInput current;

        public static void Download(Hashtable parms, IApiCallback apiCallback)
        {
            ApiInfoPageInput input = new ApiInfoPageInput();
            input.templateType = GetInt(parms, "PAGE_TEMPLATE_TYPE");
            input.areaId = GetInt(parms, "AREA_ID");
            input.virtualBinId = GetInt(parms, "BIN_ID");
            input.poiId = GetInt(parms, "POI_ID");
            current = input;
            input.Execute<ApiInfoPageOutput>(apiCallback);
        }

        public static void Cancel()
        {
            current?.Cancel();
        }

        private static int GetInt(Hashtable parms, string key)
        {
            object value = parms?[key];
            return value == null ? 0 : Convert.ToInt32(value);
        }
    }
}
