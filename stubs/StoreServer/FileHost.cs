// Stand-in for the update file host: serves the update folders under Data/files (DortaLor, GUI,
// LuaMods, MinionFiles, Navigation), a hash list <folder>.csm for each, worked out from the files
// on every request ("path|md5|size" lines, the format minionmultitool reads), and the update tool
// at DortaLor/minionmultitool.exe from this program's folder.
using System.Security.Cryptography;

namespace StoreServer;

public static class FileHost
{
    public static void Map(WebApplication app)
    {
        string root = Path.Combine(app.Environment.ContentRootPath, "Data", "files");
        string[] getHead = ["GET", "HEAD"];

        app.MapMethods("/{folder}.csm", getHead, (string folder) =>
        {
            var dir = new DirectoryInfo(Path.Combine(root, folder));
            if (!dir.Exists)
                return Results.NotFound();
            var lines = dir.GetFiles("*", SearchOption.AllDirectories).Select(f =>
                $"{Path.GetRelativePath(dir.FullName, f.FullName).Replace('\\', '/')}|{Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(f.FullName)))}|{f.Length}");
            return Results.Text(string.Join("\n", lines));
        });
        app.MapGet("/DortaLor/minionmultitool.exe", () => Results.File(Path.Combine(AppContext.BaseDirectory, "minionmultitool.exe")));
        app.MapGet("/{folder}/{**path}", (string folder, string path) =>
        {
            var file = Path.GetFullPath(Path.Combine(root, folder, path));
            // Only files under Data/files are served: a path that climbs out of it is not found.
            return file.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar) && File.Exists(file) ? Results.File(file) : Results.NotFound();
        });
    }
}
