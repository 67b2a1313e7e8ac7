using System.Text;

namespace web_trunk.Web.Framework.Website;

// A block level as 004's uploadplace receives it (one block a line, its values separated by commas,
// semicolons, tabs or spaces), written out as the CSV level file the game server loads.
public class BlockIO
{
    readonly List<string[]> blocks = new();

    public BlockIO(string levelData)
    {
        foreach (var line in (levelData ?? "").Split('\n'))
        {
            var values = line.Split(new[] { ',', ';', '\t', ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length > 0)
                blocks.Add(values);
        }
    }

    public override string ToString() => string.Join("\n", blocks.Select(values => string.Join(",", values)));

    public async Task WriteCSV(Stream stream)
    {
        var bytes = Encoding.UTF8.GetBytes(ToString());
        await stream.WriteAsync(bytes);
        await stream.FlushAsync();
    }
}
