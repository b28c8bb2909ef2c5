// Stand-in for Steamworks.NET: SteamScreenshots (adding a saved picture to the user's Steam screenshot library).
using System.IO;

namespace Steamworks
{
    public static class SteamScreenshots
    {
        private static uint s_nextHandle = 1;

        public static ScreenshotHandle AddScreenshotToLibrary(string pchFilename, string pchThumbnailFilename, int nWidth, int nHeight)
        {
            SteamAPI.RequireInit();
            if (string.IsNullOrEmpty(pchFilename) || !File.Exists(pchFilename) || nWidth <= 0 || nHeight <= 0)
            {
                return ScreenshotHandle.Invalid;
            }
            SteamStandIn.screenshots.Add(Path.GetFullPath(pchFilename));
            return new ScreenshotHandle(s_nextHandle++);
        }
    }
}
