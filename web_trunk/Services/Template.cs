using web_trunk.Web;

namespace web_trunk.Services;

// the files that some answers are made of, in the folder Settings.TemplatesPath
public static class Template
{
    public static string ReturnTemplate(string name) => File.ReadAllText(Path.Combine(Settings.TemplatesPath, name));
}
