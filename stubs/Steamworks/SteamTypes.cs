// Stand-in for Steamworks.NET: handle and id value types (CSteamID, AppId_t, PublishedFileId_t, UGC/API-call handles).
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>, IComparable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
        public static bool operator ==(CSteamID x, CSteamID y) { return x.m_SteamID == y.m_SteamID; }
        public static bool operator !=(CSteamID x, CSteamID y) { return !(x == y); }

        public override bool Equals(object other) { return other is CSteamID && this == (CSteamID)other; }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public int CompareTo(CSteamID other) { return m_SteamID.CompareTo(other.m_SteamID); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct AppId_t : IEquatable<AppId_t>, IComparable<AppId_t>
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public static bool operator ==(AppId_t x, AppId_t y) { return x.m_AppId == y.m_AppId; }
        public static bool operator !=(AppId_t x, AppId_t y) { return !(x == y); }

        public override bool Equals(object other) { return other is AppId_t && this == (AppId_t)other; }
        public override int GetHashCode() { return m_AppId.GetHashCode(); }
        public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
        public int CompareTo(AppId_t other) { return m_AppId.CompareTo(other.m_AppId); }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct PublishedFileId_t : IEquatable<PublishedFileId_t>, IComparable<PublishedFileId_t>
    {
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value)
        {
            m_PublishedFileId = value;
        }

        public static bool operator ==(PublishedFileId_t x, PublishedFileId_t y) { return x.m_PublishedFileId == y.m_PublishedFileId; }
        public static bool operator !=(PublishedFileId_t x, PublishedFileId_t y) { return !(x == y); }

        public override bool Equals(object other) { return other is PublishedFileId_t && this == (PublishedFileId_t)other; }
        public override int GetHashCode() { return m_PublishedFileId.GetHashCode(); }
        public bool Equals(PublishedFileId_t other) { return m_PublishedFileId == other.m_PublishedFileId; }
        public int CompareTo(PublishedFileId_t other) { return m_PublishedFileId.CompareTo(other.m_PublishedFileId); }
        public override string ToString() { return m_PublishedFileId.ToString(); }
    }

    public struct UGCUpdateHandle_t : IEquatable<UGCUpdateHandle_t>
    {
        public ulong m_UGCUpdateHandle;

        public UGCUpdateHandle_t(ulong value)
        {
            m_UGCUpdateHandle = value;
        }

        public static bool operator ==(UGCUpdateHandle_t x, UGCUpdateHandle_t y) { return x.m_UGCUpdateHandle == y.m_UGCUpdateHandle; }
        public static bool operator !=(UGCUpdateHandle_t x, UGCUpdateHandle_t y) { return !(x == y); }

        public override bool Equals(object other) { return other is UGCUpdateHandle_t && this == (UGCUpdateHandle_t)other; }
        public override int GetHashCode() { return m_UGCUpdateHandle.GetHashCode(); }
        public bool Equals(UGCUpdateHandle_t other) { return m_UGCUpdateHandle == other.m_UGCUpdateHandle; }
        public override string ToString() { return m_UGCUpdateHandle.ToString(); }
    }

    public struct UGCQueryHandle_t : IEquatable<UGCQueryHandle_t>
    {
        public static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(0xffffffffffffffff);

        public ulong m_UGCQueryHandle;

        public UGCQueryHandle_t(ulong value)
        {
            m_UGCQueryHandle = value;
        }

        public static bool operator ==(UGCQueryHandle_t x, UGCQueryHandle_t y) { return x.m_UGCQueryHandle == y.m_UGCQueryHandle; }
        public static bool operator !=(UGCQueryHandle_t x, UGCQueryHandle_t y) { return !(x == y); }

        public override bool Equals(object other) { return other is UGCQueryHandle_t && this == (UGCQueryHandle_t)other; }
        public override int GetHashCode() { return m_UGCQueryHandle.GetHashCode(); }
        public bool Equals(UGCQueryHandle_t other) { return m_UGCQueryHandle == other.m_UGCQueryHandle; }
        public override string ToString() { return m_UGCQueryHandle.ToString(); }
    }

    public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0x0);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }

        public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y) { return x.m_SteamAPICall == y.m_SteamAPICall; }
        public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y) { return !(x == y); }

        public override bool Equals(object other) { return other is SteamAPICall_t && this == (SteamAPICall_t)other; }
        public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
        public bool Equals(SteamAPICall_t other) { return m_SteamAPICall == other.m_SteamAPICall; }
        public override string ToString() { return m_SteamAPICall.ToString(); }
    }

    public struct ScreenshotHandle : IEquatable<ScreenshotHandle>
    {
        public static readonly ScreenshotHandle Invalid = new ScreenshotHandle(0);

        public uint m_ScreenshotHandle;

        public ScreenshotHandle(uint value)
        {
            m_ScreenshotHandle = value;
        }

        public static bool operator ==(ScreenshotHandle x, ScreenshotHandle y) { return x.m_ScreenshotHandle == y.m_ScreenshotHandle; }
        public static bool operator !=(ScreenshotHandle x, ScreenshotHandle y) { return !(x == y); }

        public override bool Equals(object other) { return other is ScreenshotHandle && this == (ScreenshotHandle)other; }
        public override int GetHashCode() { return m_ScreenshotHandle.GetHashCode(); }
        public bool Equals(ScreenshotHandle other) { return m_ScreenshotHandle == other.m_ScreenshotHandle; }
        public override string ToString() { return m_ScreenshotHandle.ToString(); }
    }
}
