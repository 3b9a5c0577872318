/*
 * Shows an RSS feed as HTML in a WebBrowser control. Init first displays the cached feed, or a
 * loading message, and then starts a thread that downloads the feed, saves it as the cache file
 * and transforms it. Both the cached and the fresh XML pass through TransformToHtml, which applies
 * an XSLT stylesheet read from an assembly's embedded resources. Every display goes through
 * ShowText, which moves the call onto the browser's thread when needed. Init must run before
 * ShowText, because Init assigns the browser that ShowText uses.
 */
using System;
using System.Windows.Forms;
using Zalbemex.DbTools.Common;
using System.IO;

namespace Zalbemex.TraceAnalyzer.Common.Rss
{
    public class RssLoader
    {
        #region Constructors
        /// <summary>
        /// The assembly is where TransformToHtml looks up the stylesheet resource by name. rssUri
        /// is parsed only when the download thread runs, so a malformed value fails there and is
        /// handled by that method's catch.
        /// </summary>
        public RssLoader(System.Reflection.Assembly asm, string rssStylesheetResourceName, string rssUri)
        {
            _asm = asm;
            _rssStylesheetResourceName = rssStylesheetResourceName;
            _rssUri = rssUri;
        }

        /// <summary>
        /// GetExecutingAssembly resolves to the assembly that contains RssLoader, so this overload
        /// needs the stylesheet embedded in this library.
        /// </summary>
        public RssLoader(string rssStylesheetResourceName, string rssUri) 
            : this(System.Reflection.Assembly.GetExecutingAssembly(), rssStylesheetResourceName, rssUri)
        {

        }
        #endregion


        #region Methods

        /// <summary>
        /// Shows the given HTML text in the browser control
        /// </summary>
        void SetText(object sender, TextEventArgs e)
        {
            // The message is HTML-decoded before it is wrapped, so entity-encoded markup becomes
            // real tags, while text without entities passes through unchanged.
            _browser.DocumentText = "<html>" + System.Web.HttpUtility.HtmlDecode(e.Message) + "</html>";
        }


        /// <summary>
        /// Inits the RSS feed process by first displaying the cache (last known good)
        /// then by Loading the current RSS feed
        /// </summary>
        public void Init(WebBrowser browserControl)
        {
            _browser = browserControl;
            // A cached feed is transformed on the calling thread so it appears at once. If loading
            // the cache fails, the exception leaves Init before the download thread is started.
            if (CacheExists)
            {
                ShowText(GetHtmlFromCache());
            }
            else
            {
                ShowText("Loading...");
            }

            // The download runs off the UI thread at below-normal priority, and its result reaches
            // the browser only through ShowText.
            System.Threading.Thread t = new System.Threading.Thread(LoadLatestRss);
            t.Priority = System.Threading.ThreadPriority.BelowNormal;
            t.Start();
        }

        private void LoadLatestRss()
        {
            // The results will be the HTML to show
            string result = string.Empty;

            try
            {
                System.Net.WebRequest request;
                Stream responseStream;

                Uri uri = new Uri(_rssUri);
                request = System.Net.WebRequest.Create(uri);
                System.Net.WebResponse response = request.GetResponse();
                responseStream = response.GetResponseStream();

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, Load doesn't fetch external DTDs or entities that the feed
                // references.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(responseStream);
                }
                finally
                {
                    responseStream.Close();
                    response.Close();
                }

                // Writing the cache may fail without effect: the error is swallowed, so the
                // downloaded feed is still transformed and shown.
                try
                {
                    doc.Save(CacheFileName);
                }
                catch { }

                result = TransformToHtml(doc);

            }
            catch (Exception ex)
            {
                // When a cache exists, Init has already shown it, so the error text is shown only
                // when there is no cache.
                if (!CacheExists)
                {
                    ShowText("Could not connect to feeds.example." + Environment.NewLine + Environment.NewLine + ex.Message);
                }
            }

            // An empty result leaves the current display as it is, whether it came from a failure
            // or from a transform that produced no output.
            if (result.Length > 0)
            {
                ShowText(result);
            }
        }

        string TransformToHtml(System.Xml.XmlDocument doc)
        {
            string result = string.Empty;

            // The stylesheet is read and compiled again on every call. GetManifestResourceStream
            // returns null when the name matches no resource.
            System.Xml.XmlReader reader = new System.Xml.XmlTextReader(_asm.GetManifestResourceStream(_rssStylesheetResourceName));

            try
            {
                StreamReader sr = null;
                System.Xml.Xsl.XslCompiledTransform trans = new System.Xml.Xsl.XslCompiledTransform();

                trans.Load(reader);

                System.Xml.Xsl.XsltArgumentList args = new System.Xml.Xsl.XsltArgumentList();

                MemoryStream mem = new MemoryStream();
                trans.Transform(doc, args, mem);

                // The stream is rewound to zero because ReadToEnd would otherwise start at the end
                // and return an empty string.
                mem.Position = 0;
                sr = new StreamReader(mem);
                result = sr.ReadToEnd();
                sr.Close();
            }
            finally
            {
                reader.Close();
            }

            return result;
        }

        string GetHtmlFromCache()
        {
            if (!CacheExists)
            {
                return String.Empty;
            }
            else
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.Load(CacheFileName);
                return TransformToHtml(doc);
            }
        }

        internal void ShowText(string text)
        {
            TextEventArgs e = new TextEventArgs(text);

            // InvokeRequired is true when the call comes from the download thread. Invoke then
            // runs SetText on the browser's owning thread and waits for it to finish.
            if (_browser.InvokeRequired)
            {
                _browser.Invoke(new TextEventHandler(SetText), this, e);
            }
            else
            {
                SetText(null, e);
            }
        } 
        #endregion


        #region Fields
        WebBrowser _browser;
        System.Reflection.Assembly _asm;

        string _cachePath = String.Empty;
        string _rssStylesheetResourceName = String.Empty;
        string _rssUri = String.Empty;
        #endregion


        #region Properties
        public string CacheFileName
        {
            get
            {
                // The file name is fixed within the common app-data folder, so every RssLoader in
                // one application shares one cache file whatever its URI.
                return System.IO.Path.Combine(Application.CommonAppDataPath, "rss.xml");
            }
        }
        public bool CacheExists
        {
            get
            {
                return System.IO.File.Exists(CacheFileName);
            }
        }
        #endregion
    }
}
