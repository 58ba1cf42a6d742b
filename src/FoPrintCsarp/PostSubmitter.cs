/*
 * Sends one HTTP request built from PostItems and returns the response body decoded as UTF-8. For
 * Get, each key and value is URL-encoded into a query string appended to Url. For Post, only the
 * values are joined with no separator and sent as a text/plain UTF-8 body. When a client
 * certificate is set it is attached. When salvare_filestream is set, the raw response bytes are
 * also written to that path before decoding.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace FoPrintCsarp
{
    // Cerere HTTP catre serviciul eFactura, cu certificatul digital ca certificat client
    public class PostSubmitter
    {
        public enum PostTypeEnum { Get, Post }

        public string Url = "";
        public NameValueCollection PostItems = new NameValueCollection();
        public PostTypeEnum Type = PostTypeEnum.Get;
        public X509Certificate2 cert = null;
        public string salvare_filestream = "";

        public string Post()
        {
            string url = Url;
            StringBuilder continut = new StringBuilder();
            for (int i = 0; i < PostItems.Count; i++)
            {
                // Example: items a=1 and b="x y" give "?a=1&b=x+y", because UrlEncode writes a
                // space as a plus sign.
                if (Type == PostTypeEnum.Get)
                    continut.Append((i == 0 ? "?" : "&") + HttpUtility.UrlEncode(PostItems.GetKey(i)) + "=" + HttpUtility.UrlEncode(PostItems[i]));
                else
                    continut.Append(PostItems[i]);
            }
            if (Type == PostTypeEnum.Get)
                url = url + continut.ToString();

            HttpWebRequest cerere = (HttpWebRequest)WebRequest.Create(url);
            cerere.Method = Type == PostTypeEnum.Get ? "GET" : "POST";
            if (cert != null)
                cerere.ClientCertificates.Add(cert);
            if (Type == PostTypeEnum.Post)
            {
                byte[] corp = Encoding.UTF8.GetBytes(continut.ToString());
                cerere.ContentType = "text/plain; charset=utf-8";
                cerere.ContentLength = corp.Length;
                using (Stream s = cerere.GetRequestStream())
                    s.Write(corp, 0, corp.Length);
            }
            byte[] raspuns;
            // GetResponse throws a WebException for error status codes, so an error reply is
            // neither saved to the file nor returned.
            using (HttpWebResponse r = (HttpWebResponse)cerere.GetResponse())
            using (MemoryStream ms = new MemoryStream())
            {
                r.GetResponseStream().CopyTo(ms);
                raspuns = ms.ToArray();
            }
            if (salvare_filestream.Length > 0)
                File.WriteAllBytes(salvare_filestream, raspuns);
            return Encoding.UTF8.GetString(raspuns);
        }
    }
}
