/*
 * String helpers for UTF-8 Base64 encoding and decoding, HTML assembly for extra-info lists, a
 * repeating-key XOR decoding of Base64 input, and compact JSON serialized to Base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fendenia.ViewModel;
using Newtonsoft.Json;

namespace Fendenia.Utils
{
    public static class StringUtils
    {
        public static String Base64Encode(String plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static String Base64Decode(String base64EncodedData)
        {
            // FromBase64String throws FormatException on invalid Base64 input.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static String BuildExtraInfosHtml(List<ExtraInfoVM> infos)
        {
            // Null or empty input yields null, not an empty string.
            if(infos == null || infos.Count == 0)
            {
                return null; 
            }

            StringBuilder htmlBuilder = new StringBuilder();

            for(int i = 0; i < infos.Count; i++)
            {
                var info = infos[i];
                htmlBuilder.Append(@"<div>");
                // Content is appended as-is, so it may carry its own markup.
                htmlBuilder.Append(info.Content);
                htmlBuilder.Append(@"</div>");

                // The separator goes between entries only, so three entries give div, hr, div, hr,
                // div.
                if(i != infos.Count - 1)
                {
                    htmlBuilder.Append(@"<hr style=""border-top: solid 1px #dedede;"">");
                }
            }

            return htmlBuilder.ToString();
        }

        public static String Decrypt(String o)
        {
            String txt = Base64Decode(o);
            String key = Resx.AppResources.ConstMapping;

            string k;

            // The key from resources is repeated and cut to the decoded text's length. For
            // example, 5 characters with a 3-character key use the key twice, trimmed to 5.
            if(txt.Length <= key.Length)
            {
                k = key.Substring (0, txt.Length);
            } else {
                k = key;
                while(k.Length < txt.Length) {
                    k += key;
                }

                k = k.Substring(0, txt.Length);
            }

            StringBuilder res = new StringBuilder();

            for (int i = 0; i < txt.Length; i++)
            {
                // Each UTF-16 char is XORed with the key char at the same position.
                res.Append((char)(txt[i] ^ k[i]));
            }

            return res.ToString();
        }

        public static string ObjToJsonB64(object o)
        {
            String json = JsonConvert.SerializeObject(o, Formatting.None);

            var jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);
            return System.Convert.ToBase64String(jsonBytes);
        }
    }
}
