// Stand-in for Steamworks.NET: callback and call-result payloads, and the UGC details record.
namespace Steamworks
{
    public struct AvatarImageLoaded_t
    {
        public CSteamID m_steamID;
        public int m_iImage;
        public int m_iWide;
        public int m_iTall;
    }

    public struct PersonaStateChange_t
    {
        public ulong m_ulSteamID;
        public EPersonaChange m_nChangeFlags;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct MicroTxnAuthorizationResponse_t
    {
        public ulong m_ulOrderID;
        public byte m_bAuthorized;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SteamUGCQueryCompleted_t
    {
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
    }

    public struct DownloadItemResult_t
    {
        public AppId_t m_unAppID;
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public ulong m_ulSteamIDOwner;
        // Comma-separated tag list, as Steam returns it.
        public string m_rgchTags;
    }
}
