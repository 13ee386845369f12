/*
 * Talks to a remote HTTP service to log in, fetch the user's offline file list, cancel pending
 * offline transfers and fetch content from any given URL, and keeps a process-wide record of
 * issued random keys. Every request is a GET with default credentials and a 10-second timeout,
 * with values appended to a fixed address as query parameters. A WebException is caught in every
 * method and turned into that method's default of false or an empty string, after closing any
 * error response. IsValidXMUser yields the key code that XMGetOfflineFilesXmlFromServer sends
 * back, so login comes first.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using NorneRo.Properties;

namespace NorneRo
{
    /// <summary>
    /// This class is about user authentication.
    /// Main functions are:
    /// <para>1. Authentic a user if he is valid.</para>
    /// <para>2. Get offline files's information of the given user from server.</para>
    /// <para>3. Cancel all offline files which are not finished downloading.</para>
    /// <para>4. Send a given request to server.</para>
    /// <para>5. Generate a random number.</para>
    /// </summary>
    class CXMUserAuthentic
    {
        /// <summary>
        /// Holds every key returned by XMGenerateRandomKey and not yet removed by
        /// XMRemoveRandomNum; it is static, so all callers share one record for the life of the
        /// process.
        /// </summary>
        private static ArrayList  m_alRandomKey = new ArrayList();

        /// <summary>
        /// Judge whether a user is valid.
        /// </summary>
        /// <param name="strUser"></param>
        /// <param name="strPwd"></param>
        /// <param name="strKeyCode"></param>
        /// <returns></returns>
        public static bool IsValidXMUser(string strUser, string strPwd, out string strKeyCode)
        {
            bool bRet = false;
            strKeyCode = string.Empty;
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create("http://service.example/vip/LoadUser?username=" + Uri.EscapeDataString(strUser ?? string.Empty) + "&password=" + Uri.EscapeDataString(strPwd ?? string.Empty));
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Timeout = 10000;
            HttpWebResponse webResponse;

            // Only GetResponse is guarded: a WebException closes its error response if one came
            // back, and any other exception also gives false.
            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    webEx.Response.Close();
                }
                return bRet;
            }
            catch
            {
                return bRet;
            }

            // If no response arrived, a message box is shown before false is returned, so this
            // call can wait on the user.
            if (webRequest.HaveResponse)
            {
                Stream stream = webResponse.GetResponseStream();
                XmlDocument xmldoc = new XmlDocument();
                try
                {
                    // A body that is not well-formed XML gives false, and the response is closed
                    // before returning.
                    xmldoc.Load(stream);
                }
                catch (XmlException)
                {
                    webResponse.Close();
                    return bRet;
                }

                XmlNode xmlNode = xmldoc.SelectSingleNode("vipApi/result");
                // The result text must equal "true" exactly, case included, so "True" or " true"
                // gives false.
                if ((null != xmlNode) && (xmlNode.InnerText.CompareTo("true") == 0))
                {
                    bRet = true;
                }

                // The key is read whether or not the result was true, so strKeyCode can be
                // non-empty on a false return.
                xmlNode = xmldoc.SelectSingleNode("vipApi/getKey");
                if(null != xmlNode)
                {
                    strKeyCode = xmlNode.InnerText;
                }

                webResponse.Close();
            }
            else
            {
                MessageBox.Show(Resources.XMNoWebResponse);
            }

            return bRet;
        }

        /// <summary>
        /// Get offline files description from server for a given user.
        /// </summary>
        /// <param name="strUsername"></param>
        /// <param name="strKeyCode"></param>
        /// <returns></returns>
        public static string XMGetOfflineFilesXmlFromServer(string strUsername, string strKeyCode)
        {
            string strRet = string.Empty;

            // Returns the raw body without parsing, and empty on failure; unlike IsValidXMUser
            // there is no general catch, so errors other than WebException reach the caller.
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create("http://service.example/vip/servlet/LoadFiles?username=" + Uri.EscapeDataString(strUsername ?? string.Empty) + "&codekey=" + strKeyCode);
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Timeout = 10000;
            HttpWebResponse webResponse;

            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch(WebException webEx)
            {
                // An HTTP error status arrives as a WebException that carries the error reply; the
                // reply is closed and its body discarded.
                webResponse = (HttpWebResponse)webEx.Response;
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                return strRet;
            }

            if (webRequest.HaveResponse)
            {
                Stream stream = webResponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                strRet = sr.ReadToEnd();
                stream.Close();
                sr.Close();
            }

            return strRet;
        }

        /// <summary>
        /// Cancel the queue of all deviced which offline files are not finished yet.
        /// </summary>
        /// <param name="strUsername"></param>
        /// <returns></returns>
        public static bool XMCancelFilesFromServer(string strUsername)
        {
            bool  bRet = false;

            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create("http://service.example/vip/FileExec?username=" + Uri.EscapeDataString(strUsername ?? string.Empty) + "&exec=1");
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Timeout = 10000;
            HttpWebResponse webResponse;

            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException webEx)
            {
                webResponse = (HttpWebResponse)webEx.Response;
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                return bRet;
            }

            if (webRequest.HaveResponse)
            {
                Stream stream = webResponse.GetResponseStream();
                byte[] b = new byte[10];
                // One Read of at most b.Length-2 = 8 bytes, which may return fewer; only a leading
                // "true" matters. Example: a body of "true" followed by a line break gives true,
                // "false" gives false, and an empty body gives false.
                int nRead = stream.Read(b, 0, b.Length-2);
                stream.Close();

                if (nRead > 0)
                {
                    string strTmp = Encoding.UTF8.GetString(b, 0, nRead);
                    if (strTmp.StartsWith("true"))
                    {
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Get content from url to which redirect from the website which redirect root dir to mobile root dir. 
        /// </summary>
        /// <param name="strUrl"></param>
        /// <returns></returns>
        public static string XMGetContentFromServer(string strUrl)
        {
            string strRet = string.Empty;

            // Same request and read steps as XMGetOfflineFilesXmlFromServer, but for any URL; a
            // malformed URL throws in Create and a non-http scheme fails the cast, both before the
            // try.
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(strUrl);
            webRequest.Credentials = CredentialCache.DefaultCredentials;
            webRequest.Timeout = 10000;
            HttpWebResponse webResponse;

            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException webEx)
            {
                webResponse = (HttpWebResponse)webEx.Response;
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                return strRet;
            }

            if (webRequest.HaveResponse)
            {
                Stream stream = webResponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                strRet = sr.ReadToEnd();
                stream.Close();
                sr.Close();
            }

            return strRet;
        }

        /// <summary>
        /// Generates a random number which doesn't exist according to the record.
        /// </summary>
        /// <returns></returns>
        public static int XMGenerateRandomKey()
        {
            // A new Random is seeded from the clock on each call, so two calls close together can
            // produce the same value; the loop rejects any recorded value, so a repeat only costs
            // extra draws.
            Random rd = new Random();
            int i = 0;

            do
            {
                // Next returns a value from 0 up to but not including int.MaxValue, so keys are
                // never negative.
                i = rd.Next();

            }while(bXMRandomNumExisted(i));

            // The key is recorded before it is returned, so it stays unique among outstanding keys
            // until XMRemoveRandomNum releases it.
            m_alRandomKey.Add(i);
            return i;
        }

        /// <summary>
        /// Check whether a given key has been existed in the record.
        /// </summary>
        /// <param name="iRandomNum"></param>
        /// <returns></returns>
        public static bool bXMRandomNumExisted(int iRandomNum)
        {
            // A linear scan, so the cost grows with the number of outstanding keys.
            for (int i = 0; i < m_alRandomKey.Count; i++)
            {
                if ((int)m_alRandomKey[i] == iRandomNum)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Remove a given key which find in the record list.
        /// </summary>
        /// <param name="iRandomNum"></param>
        /// <returns></returns>
        public static bool XMRemoveRandomNum(int iRandomNum)
        {
            // Removes the first match only; XMGenerateRandomKey never records a value already
            // present, so there is at most one. A key that was never issued or is already removed
            // gives false.
            for (int i = 0; i < m_alRandomKey.Count; i++)
            {
                if ((int)m_alRandomKey[i] == iRandomNum)
                {
                    m_alRandomKey.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
    }
}
