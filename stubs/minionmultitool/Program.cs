// Stand-in for the update tool minionmultitool that the launcher drives (Helpers/MinionToolHelper.cs).
// It syncs a local folder with a folder on the update host. The host's hash list (fileb) and the
// tool's saved hash list (filea) hold one "path|md5|size[|ticks]" line per file.
// Interactive (-i): reads commands on stdin (workers, baseurl, fileb, filea, folder, checksizes,
// checkmissing, check, update, updatefiles a|b, deletefiles a|b). A check prints [S], then [C]
// changed, [m] missing and [D] removed files (saved but no longer on the host), then [E], or [N]
// when there is nothing. Empty names in the lists of updatefiles and deletefiles are skipped. Downloads print [%]chunks/ms/bytes-per-second and [F]path per file, and
// [!] at the end. Self-update: -u baseurl -a filea -b fileb -f folder -c upd [-p pid to wait for]
// [-r exe to start afterwards] [-n].
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;

var http = new HttpClient();
string baseUrl = "", fileB = "", fileA = "", folder = "";
bool checkSizes = false, checkMissing = false;
int workers = 10;

if (args.Length > 0 && args[0] == "-i")
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var cmd = line.Split(' ', 2);
        var arg = cmd.Length > 1 ? cmd[1] : "";
        switch (cmd[0])
        {
            case "workers": workers = int.Parse(arg); break;
            case "baseurl": baseUrl = arg; break;
            case "fileb": fileB = arg; break;
            case "filea": fileA = arg; break;
            case "folder": folder = arg; break;
            case "checksizes": checkSizes = true; break;
            case "checkmissing": checkMissing = true; break;
            case "check":
                Console.WriteLine("[S]");
                var list = await Check();
                foreach (var (tag, path) in list)
                    Console.WriteLine(tag + path);
                Console.WriteLine(list.Count > 0 ? "[E]" : "[N]");
                break;
            case "update": await Update(await Check()); break;
            case "updatefiles": await Update(arg.Split('|', StringSplitOptions.RemoveEmptyEntries).Select(p => ("[C]", p)).ToList()); break;
            case "deletefiles": await Update(arg.Split('|', StringSplitOptions.RemoveEmptyEntries).Select(p => ("[D]", p)).ToList()); break;
        }
    }
}
else
{
    var opt = new Dictionary<string, string>();
    for (int i = 0; i < args.Length; i++)
        opt[args[i]] = i + 1 < args.Length && !args[i + 1].StartsWith('-') ? args[++i] : "";
    (baseUrl, fileA, fileB, folder, checkSizes, checkMissing) = (opt["-u"], opt["-a"], opt["-b"], opt["-f"], true, true);
    if (opt.TryGetValue("-p", out var pid))
    {
        try { Process.GetProcessById(int.Parse(pid)).WaitForExit(); }
        catch (ArgumentException) { }
    }
    if (opt["-c"] == "upd")
        await Update(await Check());
    if (opt.TryGetValue("-r", out var exe))
        Process.Start(exe);
}

Dictionary<string, (string Hash, long Size, long Ticks)> Parse(IEnumerable<string> lines) =>
    lines.Where(l => l.Length > 0).Select(l => l.Split('|'))
        .ToDictionary(p => p[0], p => (p[1], long.Parse(p[2]), p.Length > 3 ? long.Parse(p[3]) : 0));

Dictionary<string, (string Hash, long Size, long Ticks)> ReadSaved() => Parse(File.Exists(fileA) ? File.ReadAllLines(fileA) : []);

void Save(IDictionary<string, (string Hash, long Size, long Ticks)> saved) =>
    File.WriteAllLines(fileA, saved.Select(e => $"{e.Key}|{e.Value.Hash}|{e.Value.Size}|{e.Value.Ticks}"));

(string Hash, long Size, long Ticks) Local(string path)
{
    var fi = new FileInfo(Path.Combine(folder, path));
    using var stream = fi.OpenRead();
    return (Convert.ToHexStringLower(MD5.HashData(stream)), fi.Length, fi.LastWriteTimeUtc.Ticks);
}

async Task<List<(string Tag, string Path)>> Check()
{
    var host = Parse((await http.GetStringAsync(fileB)).Split('\n'));
    var saved = ReadSaved();
    var now = new Dictionary<string, (string Hash, long Size, long Ticks)>();
    var result = new List<(string, string)>();
    foreach (var (path, remote) in host)
    {
        var fi = new FileInfo(Path.Combine(folder, path));
        if (!fi.Exists)
        {
            if (checkMissing)
                result.Add(("[m]", path));
            continue;
        }
        if (checkSizes && fi.Length != remote.Size)
        {
            result.Add(("[C]", path));
            continue;
        }
        // the saved hash stands while the file keeps its size and time
        now[path] = saved.TryGetValue(path, out var s) && s.Size == fi.Length && s.Ticks == fi.LastWriteTimeUtc.Ticks ? s : Local(path);
        if (now[path].Hash != remote.Hash)
            result.Add(("[C]", path));
    }
    foreach (var path in saved.Keys.Where(p => !host.ContainsKey(p) && File.Exists(Path.Combine(folder, p))))
    {
        result.Add(("[D]", path));
        now[path] = saved[path];
    }
    Save(now);
    return result;
}

async Task Update(List<(string Tag, string Path)> files)
{
    var saved = new ConcurrentDictionary<string, (string Hash, long Size, long Ticks)>(ReadSaved());
    await Parallel.ForEachAsync(files, new ParallelOptions { MaxDegreeOfParallelism = workers }, async (file, ct) =>
    {
        string local = Path.Combine(folder, file.Path);
        if (file.Tag == "[D]")
        {
            File.Delete(local);
            saved.TryRemove(file.Path, out _);
        }
        else
        {
            var watch = Stopwatch.StartNew();
            var bytes = await http.GetByteArrayAsync(baseUrl + "/" + file.Path, ct);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            await File.WriteAllBytesAsync(local, bytes, ct);
            saved[file.Path] = Local(file.Path);
            Console.WriteLine($"[%]1/{watch.ElapsedMilliseconds}/{bytes.Length * 1000 / Math.Max(1, watch.ElapsedMilliseconds)}");
        }
        Console.WriteLine("[F]" + file.Path);
    });
    Save(saved);
    Console.WriteLine("[!]");
}
