namespace web_trunk.Enums;

// the state of an asset's or avatar's thumbnail, as the thumbnail JSON answers name it
public enum AssetThumbnailState
{
    Completed,
    InReview,
    Pending,
    Blocked,
    Failed
}
