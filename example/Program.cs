using System;
using System.IO;

// Converts the text of the file named on the command line to HTML, then stores thread counts of
// 0 and 7 in an archive file and loads them back, which corrects the 0 to 5.
internal static class Program
{
    private static unsafe int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Example <text file>");
            return 2;
        }
        Console.WriteLine(Module1.ConvertTextToHtml(null, File.ReadAllText(args[0])));

        string archivePath = Path.Combine(Path.GetTempPath(), "thread-count.arc");
        ST_MIGRATION_JOB_THREAD_COUNT stored = default;
        *((int*)&stored + 3) = 7;
        using (FileStream file = File.Create(archivePath))
        {
            CArchive ar = new CArchive(file, CArchive.store);
            Module1.Store(&stored, &ar);
            ar.Close();
        }

        ST_MIGRATION_JOB_THREAD_COUNT loaded = default;
        using (FileStream file = File.OpenRead(archivePath))
        {
            CArchive ar = new CArchive(file, CArchive.load);
            Module1.Load(&loaded, &ar);
            ar.Close();
        }
        File.Delete(archivePath);
        int* counts = (int*)&loaded;
        Console.WriteLine($"counts: {counts[0]} {counts[1]} {counts[2]} {counts[3]}");
        return 0;
    }
}
