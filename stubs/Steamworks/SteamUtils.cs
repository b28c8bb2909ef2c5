// Stand-in for Steamworks.NET: SteamUtils (images behind avatar handles, UI language, app id, overlay state).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUtils
    {
        public const int SmallAvatarSize = 8;
        public const int MediumAvatarSize = 12;
        public const int LargeAvatarSize = 16;

        private class Image
        {
            public int width;
            public int height;
            public byte[] rgba;
            public long availableAtRun;
        }

        private static readonly Dictionary<int, Image> s_images = new Dictionary<int, Image>();
        private static readonly Dictionary<KeyValuePair<ulong, int>, int> s_avatarHandles = new Dictionary<KeyValuePair<ulong, int>, int>();
        private static int s_nextImage = 1;

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            SteamAPI.RequireInit();
            Image image;
            if (!s_images.TryGetValue(iImage, out image))
            {
                pnWidth = 0;
                pnHeight = 0;
                return false;
            }
            pnWidth = (uint)image.width;
            pnHeight = (uint)image.height;
            return true;
        }

        // Fills 4*width*height bytes, rows top to bottom; the buffer must be at least that big.
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            SteamAPI.RequireInit();
            Image image;
            if (pubDest == null || !s_images.TryGetValue(iImage, out image))
            {
                return false;
            }
            int size = Math.Min(nDestBufferSize, pubDest.Length);
            if (size < image.rgba.Length)
            {
                return false;
            }
            Buffer.BlockCopy(image.rgba, 0, pubDest, 0, image.rgba.Length);
            return true;
        }

        public static string GetSteamUILanguage()
        {
            SteamAPI.RequireInit();
            return SteamStandIn.uiLanguage;
        }

        public static AppId_t GetAppID()
        {
            SteamAPI.RequireInit();
            return new AppId_t(SteamStandIn.appId);
        }

        // ---- avatars (called by SteamFriends) ----

        // 0 = no avatar, -1 = loading (an AvatarImageLoaded_t follows), otherwise an image handle.
        internal static int GetAvatarHandle(ulong steamId, int size, bool loadsAsync)
        {
            var user = SteamStandIn.FindUser(steamId) ?? SteamStandIn.GetOrAddUser(steamId);
            if (user.avatarKind == SteamStandIn.AvatarKind.None || steamId == 0)
            {
                return 0;
            }

            var key = new KeyValuePair<ulong, int>(steamId, size);
            int handle;
            if (s_avatarHandles.TryGetValue(key, out handle))
            {
                return s_images[handle].availableAtRun <= CallbackDispatcher.runs ? handle : -1;
            }

            handle = s_nextImage++;
            var image = new Image { width = size, height = size, rgba = MakeAvatar(user, size) };
            s_images[handle] = image;
            s_avatarHandles[key] = handle;

            if (!loadsAsync)
            {
                image.availableAtRun = 0;
                return handle;
            }

            image.availableAtRun = CallbackDispatcher.runs + 1;
            CallbackDispatcher.Post(new AvatarImageLoaded_t
            {
                m_steamID = new CSteamID(steamId),
                m_iImage = handle,
                m_iWide = size,
                m_iTall = size
            });
            return -1;
        }

        internal static void ForgetAvatars(ulong steamId)
        {
            var keys = new List<KeyValuePair<ulong, int>>();
            foreach (var key in s_avatarHandles.Keys)
            {
                if (key.Key == steamId)
                {
                    keys.Add(key);
                }
            }
            foreach (var key in keys)
            {
                s_images.Remove(s_avatarHandles[key]);
                s_avatarHandles.Remove(key);
            }
        }

        internal static void ResetImages()
        {
            s_images.Clear();
            s_avatarHandles.Clear();
        }

        private static byte[] MakeAvatar(SteamStandIn.User user, int size)
        {
            if (user.avatarKind == SteamStandIn.AvatarKind.SteamDefault)
            {
                return DefaultAvatarRGBA(size);
            }
            if (user.avatarRGBA != null)
            {
                return Scale(user.avatarRGBA, user.avatarWidth, user.avatarHeight, size);
            }
            return GeneratedAvatarRGBA(user.steamId, size);
        }

        // Steam's picture for accounts that never set one: dark grey with a lighter centre square.
        public static byte[] DefaultAvatarRGBA(int size)
        {
            var rgba = new byte[size * size * 4];
            int lo = size / 3;
            int hi = size - size / 3;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    bool centre = x >= lo && x < hi && y >= lo && y < hi;
                    byte v = centre ? (byte)0xA0 : (byte)0x40;
                    int i = (y * size + x) * 4;
                    rgba[i] = v;
                    rgba[i + 1] = v;
                    rgba[i + 2] = v;
                    rgba[i + 3] = 0xFF;
                }
            }
            return rgba;
        }

        // A picture of the user's own: red from the id, green grows down the rows, blue across the columns.
        public static byte[] GeneratedAvatarRGBA(ulong steamId, int size)
        {
            var rgba = new byte[size * size * 4];
            byte red = (byte)(40 + (steamId * 37ul) % 200ul);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int i = (y * size + x) * 4;
                    rgba[i] = red;
                    rgba[i + 1] = (byte)(size > 1 ? y * 255 / (size - 1) : 0);
                    rgba[i + 2] = (byte)(size > 1 ? x * 255 / (size - 1) : 0);
                    rgba[i + 3] = 0xFF;
                }
            }
            return rgba;
        }

        private static byte[] Scale(byte[] src, int w, int h, int size)
        {
            var rgba = new byte[size * size * 4];
            for (int y = 0; y < size; y++)
            {
                int sy = y * h / size;
                for (int x = 0; x < size; x++)
                {
                    int sx = x * w / size;
                    Buffer.BlockCopy(src, (sy * w + sx) * 4, rgba, (y * size + x) * 4, 4);
                }
            }
            return rgba;
        }
    }
}
