namespace web_trunk.Web.Framework.Models;

// the asset types that can be uploaded (asset/create, asset/types), by their ids
public enum AssetTypeEnum
{
    Image = AssetType.Image,
    TShirt = AssetType.TeeShirt,
    Audio = AssetType.Audio,
    Mesh = AssetType.Mesh,
    Lua = AssetType.Lua,
    Hat = AssetType.Hat,
    Place = AssetType.Place,
    Model = AssetType.Model,
    Shirt = AssetType.Shirt,
    Pants = AssetType.Pants,
    Decal = AssetType.Decal,
    Head = AssetType.Head,
    Face = AssetType.Face,
    Gear = AssetType.Gear,
    Badge = AssetType.Badge,
    Animation = AssetType.Animation,
    Torso = AssetType.Torso,
    RightArm = AssetType.RightArm,
    LeftArm = AssetType.LeftArm,
    LeftLeg = AssetType.LeftLeg,
    RightLeg = AssetType.RightLeg,
    Package = AssetType.Package,
    GamePass = AssetType.GamePass,
    Plugin = AssetType.Plugin,
}
