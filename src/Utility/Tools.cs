/*
 * Static helpers for truncating text, looking up this host's IPv4 addresses, fetching a URL as
 * text, bytes or an image, and searching byte buffers for a byte pattern. The DNS result is cached
 * in static fields on first use, and AddressIPv4 reads from that cache. GetImageFromUrl chains
 * GetBytesFromUrl into ByteArrayToImage, while Find and Compare scan buffers within bounds the
 * caller supplies.
 */
#region Usings
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Drawing;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
#endregion


namespace belsaVia.Utility
{
    class Tools
    {
        private static readonly string NL = Environment.NewLine;
        /// <summary>
        /// Empty means not computed yet; the setter can override the computed value.
        /// </summary>
        private static string _ipv4Address = "";
        /// <summary>
        /// Null until AddressListIPv4 first runs; after that the DNS lookup is not repeated.
        /// </summary>
        private static IPAddress[] _ipv4Addresses;

        /// <summary>
        /// Cuts the text to max characters and appends an ellipsis, so "abcdef" with max 3 becomes
        /// "abc...", six characters long; text no longer than max comes back unchanged.
        /// </summary>
        public static string Shorten(string inStr, int max)
        {
            if (inStr.Length > max)
                inStr = inStr.Substring(0, max) + "...";
            return inStr;
        }


        public static string AddressIPv4
        {
            get
            {
                if (_ipv4Address != "")
                    return _ipv4Address;

                string sFirstAddress = "";
                // The result is the first entry of the cached list; when the list is empty the
                // result stays empty and the next read searches again.
                foreach (IPAddress s in AddressListIPv4)
                {
                    if (sFirstAddress == "")
                        sFirstAddress = s.ToString();

                    if (s.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        if (!IPAddress.IsLoopback(s))
                        {
                            if (sFirstAddress == "")
                                sFirstAddress = s.ToString();
                        }
                    }
                }

                if (_ipv4Address == "")
                    _ipv4Address = sFirstAddress;

                return _ipv4Address;
            }
            set { _ipv4Address = value; }
        }

        public static IPAddress[] AddressListIPv4
        {
            get
            {
                if(_ipv4Addresses!=null)
                    return _ipv4Addresses;
                // Resolves this machine's own host name and keeps only InterNetwork (IPv4)
                // entries.
                _ipv4Addresses =
                    Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(
                        p => p.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToArray();
                return _ipv4Addresses;
            }
        }

        /// <summary>
        /// Returns the body decoded as UTF-8 or, on any failure, the exception message plus the
        /// HTTP status when a response object was obtained.
        /// </summary>
        public static string GetFullUrlContent(string url, int timeoutSeconds)
        {
            var encoding = Encoding.GetEncoding("utf-8");
            string strResult = null;
            HttpWebResponse myHttpWebResponse = null;
            try
            {
                // Spaces in the URL become hyphens before the request is made; the timeout is
                // given in seconds and converted to milliseconds, so 5 becomes 5000.
                var myHttpWebRequest = (HttpWebRequest)WebRequest.Create(url.Replace(" ", "-"));
                myHttpWebRequest.Method = "GET";
                myHttpWebRequest.Timeout = timeoutSeconds * 1000;
                myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                Stream sReadData = myHttpWebResponse.GetResponseStream();
                if (sReadData != null)
                {
                    var srcReader = new StreamReader(sReadData, encoding);
                    strResult = srcReader.ReadToEnd();
                    myHttpWebResponse.Close();
                    srcReader.Close();
                    srcReader.Dispose();
                }
                if (sReadData != null)
                {
                    sReadData.Close();
                    sReadData.Dispose();
                }
            }
            catch (Exception exp)
            {
                strResult = exp.Message;
                if (myHttpWebResponse != null)
                {
                    strResult += NL + NL + "Status: " + myHttpWebResponse.StatusCode + ": " + myHttpWebResponse.StatusDescription;
                }  
            }
            finally
            {
                // Closing the response also closes its stream, when reading it failed too.
                if (myHttpWebResponse != null)
                    myHttpWebResponse.Close();
            }

            return strResult;
        }

        /// <summary>
        /// Returns at most 1,000,000 body bytes, cutting longer bodies, or null when there is no
        /// response stream; errors from creating or sending the request are not caught here.
        /// </summary>
        public static byte[] GetBytesFromUrl(string url)
        {
            byte[] b = null;

            var myReq = (HttpWebRequest)WebRequest.Create(url);
            var myResp = myReq.GetResponse();
            try
            {
                var stream = myResp.GetResponseStream();
                if (stream != null)
                {
                    using (BinaryReader br = new BinaryReader(stream))
                    {
                        b = br.ReadBytes(1000000);
                        br.Close();
                    }
                }
            }
            finally
            {
                myResp.Close();
            }
            return b;
        }

        private static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            // The memory stream stays open because Image.FromStream needs its stream for the
            // lifetime of the image.
            var ms = new MemoryStream(byteArrayIn);
            return Image.FromStream(ms);
        }

        public static Image GetImageFromUrl(string url)
        {
            return ByteArrayToImage(GetBytesFromUrl(url));
        }

        /// <summary>
        /// Checks byte by byte whether needle occurs at startIndex; the caller must leave
        /// needle.Length bytes from startIndex, or indexing throws.
        /// </summary>
        public static bool Compare(byte[] array, byte[] needle, int startIndex)
        {
            var needleLen = needle.Length;

            for (int i = 0, pos = startIndex; i < needleLen; i++, pos++)
            {
                if (array[pos] != needle[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Array.IndexOf finds a candidate first byte, the loop checks the rest, and on a mismatch
        /// the window restarts just past the candidate. Example: array {1,2,1,3}, needle {1,3},
        /// start 0, length 4: candidate 0 fails, length becomes 3 and start 1, candidate 2 matches,
        /// so 2 is returned.
        /// </summary>
        public static int Find(byte[] array, byte[] needle, int startIndex, int sourceLength)
        {
            var needleLen = needle.Length;

            while (sourceLength >= needleLen)
            {
                // find needle's starting element
                int i = Array.IndexOf<byte>( array, needle[0], startIndex, sourceLength - needleLen + 1 );

                // if we have not found even first element
                if (i < 0)
                    return -1;// not found

                int j, pos;

                // find full needle
                for ( j = 0, pos = i; j < needleLen; j++, pos++ )
                {
                    if ( array[pos] != needle[j] )
                    {
                        break;
                    }
                }

                if ( j == needleLen )
                {
                    // needle was found
                    return i;
                }

                // move pointers forward
                sourceLength -= i - startIndex + 1;
                startIndex = i + 1;
            }
            return -1;
        }

        /// <summary>
        /// Accepts a server certificate only when TLS validation reported no policy errors; the
        /// signature matches RemoteCertificateValidationCallback.
        /// </summary>
        public static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }
    }
}
