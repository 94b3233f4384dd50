/*
 * Holds the download configuration name that checkout and SendDrs pass when fetching files.
 */
namespace Briteza.Pdm.Addin.Creo
{
    public class CreoToolkitDefinitation
    {
        public const string DownloadCfg = "CreoToolkit";
    }
}
