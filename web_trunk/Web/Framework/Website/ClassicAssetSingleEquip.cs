using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

// the classic asset kinds of which an avatar wears at most a few (one face, one of asset type 19),
// and how the worn asset ids (avatars.wearingassetids) are kept within those limits
public static class ClassicAssetSingleEquip
{
    // the kind's asset type and how many of it an avatar wears at most; hats have no such limit
    public static ClassicAssetLimit Limits(string kind) => kind switch
    {
        "face" or "head" => new ClassicAssetLimit((int)AssetType.Face, 1),
        "classichead" or "gear" => new ClassicAssetLimit((int)AssetType.Gear, 1),
        _ => new ClassicAssetLimit((int)AssetType.Hat, int.MaxValue)
    };

    // the worn assets without those of that asset type
    public static long[] Replace(long[] worn, int assetTypeId) => worn.Where(id => AssetTypeOf(id) != assetTypeId).ToArray();

    // the worn assets less the oldest of the limited type, so that one more of it stays within the limit
    public static long[] Limit(ClassicAssetLimit limit, long[] worn)
    {
        var ofType = worn.Where(id => AssetTypeOf(id) == limit.AssetTypeId).ToList();
        var dropped = ofType.Take(Math.Max(0, ofType.Count - (limit.Max - 1))).ToHashSet();
        return worn.Where(id => !dropped.Contains(id)).ToArray();
    }

    // the worn assets in the order of their asset types (the limited kinds after the others), each type in wearing order
    public static async Task<long[]> Sort(ClassicAssetsToMap map)
    {
        var types = await Task.Run(() => map.Worn.Distinct().ToDictionary(id => id, AssetTypeOf));
        return map.Worn.OrderBy(id => types[id] == map.Limit.AssetTypeId).ThenBy(id => types[id]).ToArray();
    }

    private static int AssetTypeOf(long assetId) => Assets.Asset.GetAssetById(assetId)?.AssetTypeId ?? 0;
}

public record ClassicAssetLimit(int AssetTypeId, int Max);

// the worn assets with the limit of the kind just put on
public class ClassicAssetsToMap
{
    public ClassicAssetLimit Limit { get; }
    public long[] Worn { get; }

    public ClassicAssetsToMap(ClassicAssetLimit limit, long[] worn)
    {
        Limit = limit;
        Worn = worn;
    }
}
