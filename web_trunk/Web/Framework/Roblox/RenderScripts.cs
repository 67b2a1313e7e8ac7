namespace web_trunk.Web.Framework.Roblox;

// the Lua scripts of the render jobs: templates in Settings.RenderScriptsPath whose {{NAME}} marks are filled in
public static class RenderScripts
{
    public static string GenerateThumbnailScript(string scriptName, Dictionary<string, dynamic> values)
    {
        string script = File.ReadAllText(Path.Combine(Settings.RenderScriptsPath, scriptName));
        foreach (var (mark, value) in values)
            script = script.Replace(mark, value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value));
        return script;
    }
}
