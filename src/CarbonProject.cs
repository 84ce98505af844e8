using System.Xml.Linq;

namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// The project found by its carbonproject.xml, whose elements name its folders relative to the
    /// project folder:
    /// <code>
    /// &lt;CarbonProject&gt;
    ///     &lt;SourceDir&gt;Assets/Source/&lt;/SourceDir&gt;
    ///     &lt;UnityProjectDir&gt;&lt;/UnityProjectDir&gt;
    /// &lt;/CarbonProject&gt;
    /// </code>
    /// SourceDir stays relative to the project, as asset paths are, so that resource paths map to
    /// asset paths; the Unity folders are made absolute. Files are changed on local disk.
    /// </summary>
    public class CarbonProject : CarbonProjectConfigBase
    {
        private static CarbonProject sInstance;

        /// <summary>
        /// The project that was last initialized.
        /// </summary>
        public static CarbonProject Instance
        {
            get { return sInstance; }
        }

        public override bool Initialize(string searchStartDir = null, string fallbackDir = null)
        {
            if (!base.Initialize(searchStartDir, fallbackDir))
            {
                return false;
            }

            XElement settings = XElement.Load(this.ProjectDir + kCarbonProjectSignatureFile);
            this.SourceDir = Host.SPath((string)settings.Element("SourceDir"));
            this.UnityProjectDir = Host.APath(this.ProjectDir + (string)settings.Element("UnityProjectDir"));
            this.UnityProjectAssetsDir = Host.APath(this.UnityProjectDir + "Assets");
            sInstance = this;
            return true;
        }

        protected override IFileOps CreateFileOps()
        {
            return new LocalFileOps();
        }
    }
}
