// Example host: does the host program's part for ChromoZone on a tab-delimited export of the "GT Samples" table.
using System;
using Ralnedex.AutoBookmarkLib;
using Ralnedex.IGVInterface;

namespace Ralnedex.ChromoZoneHost
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Exactly one argument, the path of the export, is accepted; anything else writes the usage
      // line to standard error and returns exit code 1.
      if (args.Length != 1)
      {
        Console.Error.WriteLine("Usage: ChromoZoneHost <tab-delimited table export>");
        return 1;
      }
      ChromoZone algorithm = new ChromoZone();
      Console.WriteLine(algorithm.AlgorithmName + " " + algorithm.AlgorithmVersion + " by " + algorithm.AlgorithmAuthor);
      Console.WriteLine(algorithm.AlgorithmDescription);

      // The export is loaded under the table name the algorithm asks for, so the sample and
      // chromosome lists, and the algorithm's own lookups, all read the same table.
      string tableName = algorithm.GetSampleSourceTable();
      TableInterface tableInterface = new TableInterface();
      tableInterface.LoadTable(tableName, args[0]);
      // Both handlers are attached before Run, because the log lines and progress values are
      // raised while Run is working.
      algorithm.MessageLogged += Console.WriteLine;
      algorithm.ProgressChanged += percent => Console.WriteLine("Progress: " + percent + "%");
      algorithm.Run(tableInterface, tableInterface.GetSamples(tableName), tableInterface.GetChromosomes(tableName));

      // One tab-separated line per bookmark: sample, chromosome with a "chr" prefix, start, end
      // and type name.
      foreach (Bookmark bookmark in algorithm.Bookmarks)
        Console.WriteLine(string.Format("{0}\tchr{1}\t{2}\t{3}\t{4}", bookmark.SampleID, bookmark.ChrName, bookmark.BaseStartPos, bookmark.BaseEndPos, bookmark.BookmarkType.Name));
      return 0;
    }
  }
}
