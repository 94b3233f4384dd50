/*
 * Holds the download configuration name that SendDrs passes when fetching drawings.
 */
namespace Briteza.Pdm.Addin.Creo
{
    public class CreoToolkitDefinitation
    {
        public const string DownloadCfg = "CreoToolkit";
    }
}
