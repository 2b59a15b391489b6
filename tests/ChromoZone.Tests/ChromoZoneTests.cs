/*
 * Runs the ChromoZone plug-in on the example table gt_samples.txt, which sits beside the test
 * assembly and is loaded through TableInterface, and records the log lines and progress values it
 * raises. xUnit creates a new instance of the class for each fact, so the algorithm, table, log
 * and progress lists start empty every time. The facts check the bookmarks found over the planted
 * stretches on chromosome 1, a run whose input dump cannot be written, the log for chromosomes
 * that cannot be analysed, and how the parameter setters clamp their values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralnedex.IGVInterface;
using Xunit;

namespace Ralnedex.AutoBookmarkLib.Tests
{
  // All in one class, so that no two runs write the plug-in's input dump at once.
  public class ChromoZoneTests
  {
    private readonly ChromoZone _Algorithm = new ChromoZone();
    private readonly TableInterface _Table = new TableInterface();
    private readonly List<string> _Log = new List<string>();
    private readonly List<int> _Progress = new List<int>();

    /// <summary>
    /// A null chromosome list means every distinct value in the table's Chr column is analysed. The
    /// table is loaded under the name the algorithm asks for.
    /// </summary>
    private void Run(IEnumerable<IChromosome> chromosomes = null)
    {
      string tableName = _Algorithm.GetSampleSourceTable();
      _Table.LoadTable(tableName, Path.Combine(AppContext.BaseDirectory, "gt_samples.txt"));
      // The handlers are attached before Run, so every message and percentage raised during the
      // run is recorded in order.
      _Algorithm.MessageLogged += _Log.Add;
      _Algorithm.ProgressChanged += _Progress.Add;
      _Algorithm.Run(_Table, _Table.GetSamples(tableName), chromosomes ?? _Table.GetChromosomes(tableName));
    }

    [Fact]
    public void FindsSparseAndSplitBookmarksOverPlantedStretches()
    {
      Run();

      Assert.Equal("0.8.0", _Algorithm.AlgorithmVersion);
      Assert.Null(_Algorithm.InputParameters);
      Bookmark sparse = Assert.Single(_Algorithm.Bookmarks, b => b.BookmarkType.Name == "Het. Sparse");
      Bookmark split = Assert.Single(_Algorithm.Bookmarks, b => b.BookmarkType.Name == "Het. Split");
      // Planted in the example table: no heterozygous call over 1.5-3.3 Mb, split B allele frequency over 3.9-5.7 Mb.
      Assert.True(sparse.BaseStartPos < 3285000 && sparse.BaseEndPos > 1500000);
      // Each bookmark only has to overlap its planted range, not match it. For example, a sparse
      // bookmark from 1,400,000 to 3,300,000 passes, because 1,400,000 < 3,285,000 and 3,300,000 >
      // 1,500,000.
      Assert.True(split.BaseStartPos < 5685000 && split.BaseEndPos > 3900000);
      Assert.All(_Algorithm.Bookmarks, b =>
      {
        Assert.Equal("ChromoZone.NET", b.Author);
        Assert.Equal("S1", b.SampleID);
        Assert.Equal("1", b.ChrName);
        Assert.True(b.Anchored);
      });
      Assert.Contains(_Log, line => line.Contains("Successful analysis"));
      // This log line must match exactly, trailing newline included, and its count must equal the
      // number of bookmarks kept.
      Assert.Contains("Found " + _Algorithm.Bookmarks.Count + " bookmarks.\n", _Log);
      // The last progress value reported must be 100.
      Assert.Equal(100, _Progress.Last());
    }

    [Fact]
    public void FindsBookmarksWhenTheInputDumpCannotBeWritten()
    {
      // A folder stands where the dump would go: in the temp folder, and at C:\TestChromoZone.csv, a name in the working directory on Linux.
      string folder = Directory.CreateTempSubdirectory().FullName;
      // TMPDIR and the working directory are saved so the finally block can restore them even if
      // Run throws. On Unix, Path.GetTempPath reads TMPDIR, and if TMPDIR was unset, setting it
      // back to null removes it again.
      string tempPath = Environment.GetEnvironmentVariable("TMPDIR"), workingDirectory = Environment.CurrentDirectory;
      // A directory that has the dump's file name makes opening that path as a file fail.
      Directory.CreateDirectory(Path.Combine(folder, "TestChromoZone.csv"));
      Directory.CreateDirectory(Path.Combine(folder, "C:\\TestChromoZone.csv"));
      Environment.SetEnvironmentVariable("TMPDIR", folder);
      Environment.CurrentDirectory = folder;
      try
      {
        Run();
      }
      finally
      {
        Environment.SetEnvironmentVariable("TMPDIR", tempPath);
        Environment.CurrentDirectory = workingDirectory;
        // The folder is deleted recursively, which also removes both directories made inside it.
        Directory.Delete(folder, true);
      }

      // Two bookmarks are still found, so a failed dump does not stop the analysis.
      Assert.Equal(2, _Algorithm.Bookmarks.Count);
    }

    [Fact]
    public void LogsWhatCouldNotBeAnalysedAndAddsNoBookmark()
    {
      // Only chromosomes 2 and X are passed in; between them the log must show one with too few
      // SNPs and one with no genotypes, and neither may yield a bookmark.
      Run(new IChromosome[] { new Chromosome("2"), new Chromosome("X") });

      // These log lines are compared exactly, including their four leading spaces.
      Assert.Contains("    Error: Too few SNPs for sample/chromosome to identify bookmarks.", _Log);
      Assert.Contains("    No genotypes, skipping...", _Log);
      Assert.Empty(_Algorithm.Bookmarks);
    }

    [Fact]
    public void ParametersAreClampedToTheirRanges()
    {
      ChromoZone.ChromoZoneParameters parameters = new ChromoZone.ChromoZoneParameters();
      // A value below, inside and above each range.
      int[] counts = { 4, 20, 1001 }, expectedCounts = { 5, 20, 1000 };
      // The lower threshold is clamped to 0.01..0.05 and the upper to 0.05..0.7. So 0.5 as a lower
      // threshold becomes 0.05, and 0.01 as an upper threshold also becomes 0.05.
      double[] lower = { 0.001, 0.03, 0.5 }, expectedLower = { 0.01, 0.03, 0.05 };
      double[] upper = { 0.01, 0.3, 0.9 }, expectedUpper = { 0.05, 0.3, 0.7 };
      for (int i = 0; i < counts.Length; i++)
      {
        parameters.MinSNPsPerWindow = counts[i];
        parameters.MinCallsPerWindow = counts[i];
        parameters.LowerHetDensityThreshold = lower[i];
        parameters.UpperHetDensityThreshold = upper[i];
        // A value inside its range comes back unchanged, and one outside is replaced by the nearer
        // bound, so the doubles can be compared exactly.
        Assert.Equal(expectedCounts[i], parameters.MinSNPsPerWindow);
        Assert.Equal(expectedCounts[i], parameters.MinCallsPerWindow);
        Assert.Equal(expectedLower[i], parameters.LowerHetDensityThreshold);
        Assert.Equal(expectedUpper[i], parameters.UpperHetDensityThreshold);
      }
    }
  }
}
