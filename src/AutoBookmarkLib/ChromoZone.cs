/*
 * Adapts a genotype table, read one sample and chromosome at a time, to the region finder
 * ChromoZoneNET.chroma, and turns its output rows into bookmarks. FindBookmarks reads several
 * columns of the "GT Samples" table and encodes two-letter genotype strings as allele bytes. It
 * writes the inputs to a CSV in the temp folder, calls chroma, logs the status code chroma returns
 * and adds one bookmark per region row. ChromoZoneParameters holds window and threshold settings
 * whose setters clamp every value into a fixed range.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Ralnedex.IGVInterface;

namespace Ralnedex.AutoBookmarkLib
{
  public class ChromoZone : Ralnedex.IGVInterface.IAutoBookmarkAlgorithm
  {
    /// <summary>
    /// Starts at the defaults 20 SNPs, 15 calls, 0.02 and 0.05.
    /// </summary>
    private ChromoZone.ChromoZoneParameters _InputParameters = new ChromoZone.ChromoZoneParameters();
    public ChromoZone()
    {
      base.AlgorithmName = "ChromoZone.NET";
      base.AlgorithmAuthor = "Ralnedex,inc.";
      base.AlgorithmDescription = "Detects chromosomal aberrations in single sample mode.";
      base.AlgorithmVersion = "0.8.0";
      base.InputParameters = null;
    }

    /// <summary>
    /// Same table name that FindBookmarks passes to every column read.
    /// </summary>
    public override string GetSampleSourceTable()
    {
      return "GT Samples";
    }

    protected override void FindBookmarks()
    {
      DateTime before;
      int analysedCount = 0;
      // Each sample/chromosome pair is one unit of progress: with 2 samples and 24 chromosomes
      // this is 48, so each analysed pair adds about 2%.
      int pairCount = base.Chromosomes.Count * base.Samples.Count;
      // chroma marks mosaic rows with type 0 and split rows with type 1; the check before each Add
      // maps type 0 to sparseTemplate and any other type to splitTemplate.
      BookmarkTypeTemplate sparseTemplate = new BookmarkTypeTemplate("Het. Sparse", Color.Gold, true);
      BookmarkTypeTemplate splitTemplate = new BookmarkTypeTemplate("Het. Split", Color.Lime, true);
      sparseTemplate.FillOpacity = 50;
      splitTemplate.FillOpacity = 55;
      base.Bookmarks.SetBookmarkTemplates(new BookmarkTypeTemplate[] { sparseTemplate, splitTemplate });
      // These out buffers are overwritten by every column read. subColDataArray keeps the value
      // from the last read and is passed to chroma as base-pair positions.
      string[] firstDimDataArray = null;
      int[] subColDataArray = null;
      int[] secondDimDataArray = null;
      string[] genotypes = null;
      float[] logRRatios = null;
      float[] rValues = null;
      float[] thetas = null;
      float[] bAlleleFreqs = null;
      float[] gcScores = null;
      before = DateTime.Now;
      GC.Collect();
      foreach (string sample in base.Samples)
      {
        base.LogMessage("-----------------------------------------------------------------------");
        base.LogMessage("Analyzing sample \"" + sample + "\" data...");
        foreach (IChromosome chromosome in base.Chromosomes)
        {
          base.LogMessage("     Analyzing chromosome " + chromosome.Name + ": ");
          // All fetched arrays are indexed in parallel with genotypes below, so they must share
          // its length and row order.
          base.TableInterface.GetSampleSubColStringData("GT Samples", sample, "GType", chromosome.Name, out firstDimDataArray, out subColDataArray, out genotypes, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", sample, "Score", chromosome.Name, out firstDimDataArray, out subColDataArray, out gcScores, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", sample, "Theta", chromosome.Name, out firstDimDataArray, out subColDataArray, out thetas, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", sample, "Log R Ratio", chromosome.Name, out firstDimDataArray, out subColDataArray, out logRRatios, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", sample, "R", chromosome.Name, out firstDimDataArray, out subColDataArray, out rValues, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", sample, "B Allele Freq", chromosome.Name, out firstDimDataArray, out subColDataArray, out bAlleleFreqs, out secondDimDataArray);
          
          base.LogMessage("    Analyzing sample...");
          // A chromosome with no genotypes is skipped without calling chroma and does not advance
          // analysedCount.
          if (genotypes.Length == 0)
          {
            base.LogMessage("    No genotypes, skipping...");
          }
          else
          {
            int i;
            byte[] alleleA = new byte[genotypes.Length];
            byte[] alleleB = new byte[genotypes.Length];
            // A frequency of 0.7 is stored here as 0.3. chroma reads this array only to drop SNPs
            // where it is NaN.
            float[] foldedBAlleleFreqs = new float[genotypes.Length];
            for (i = 0; i < genotypes.Length; i++)
            {
              if (bAlleleFreqs[i] > 0.5f)
              {
                foldedBAlleleFreqs[i] = 1f - bAlleleFreqs[i];
              }
              string genotype = genotypes[i];
              // 'A' becomes 1, 'B' becomes 2 and '-' becomes 0; any other character leaves the
              // byte at its default 0. chroma treats 1/1 and 2/2 as homozygous and 1/2 or 2/1 as
              // heterozygous, and anything else as a no-call. So "AB" gives a het call and "A-"
              // gives a no-call.
              if (genotype.Length == 2)
              {
                if (genotype[0] == 'A')
                {
                  alleleA[i] = 1;
                }
                else if (genotype[0] == 'B')
                {
                  alleleA[i] = 2;
                }
                else if (genotype[0] == '-')
                {
                  alleleA[i] = 0;
                }
                if (genotype[1] == 'A')
                {
                  alleleB[i] = 1;
                }
                else if (genotype[1] == 'B')
                {
                  alleleB[i] = 2;
                }
                else if (genotype[1] == '-')
                {
                  alleleB[i] = 0;
                }
              }
              else
              {
                // Strings that are not exactly two characters long become 0/0, a no-call.
                alleleA[i] = 0;
                alleleB[i] = 0;
              }
            }
            float[,] regions = null;
            
            // Must run before chroma, which overwrites rValues in place with (2/π)·atan(R);
            // calling it here keeps the raw R values in the dump.
            dooutput(subColDataArray, alleleA, alleleB, thetas, rValues, gcScores, bAlleleFreqs, foldedBAlleleFreqs);
            
            // Row 0 is a status row with the code in column 1. chroma returns 1 when there are no
            // positions and 2 for fewer than 100; both return only that row, so no bookmarks
            // follow.
            regions = ChromoZoneNET.chroma(subColDataArray, alleleA, alleleB, thetas, rValues, gcScores, bAlleleFreqs, foldedBAlleleFreqs);
            if (regions != null)
            {
              switch ((int) regions[0, 1])
              {
                case 0:
                  base.LogMessage("    Successful analysis of sample/chromosome.");
                  break;

                case 1:
                  base.LogMessage("    Error: No SNPs for sample/chromosome.");
                  break;

                case 2:
                  base.LogMessage("    Error: Too few SNPs for sample/chromosome to identify bookmarks.");
                  break;

                case 3:
                  base.LogMessage("    Error: Insufficient SNP density for sample/chromosome to identify bookmarks.");
                  break;
              }
            }
            // Each row from index 1 is start, stop, type. Mosaic rows come first, then split rows.
            if ((regions != null) && (regions.GetLength(0) > 1))
            {
              for (i = 1; i < regions.GetLength(0); i++)
              {
                Bookmark bookmark = new Bookmark();
                bookmark.Author = base.AlgorithmName;
                bookmark.SampleID = sample;
                bookmark.Anchored = true;
                bookmark.ChrName = chromosome.Name;
                // chroma keeps starts no lower than the first SNP position rounded down to 100 kb.
                // Stops stay no higher than the last position rounded up to 100 kb.
                bookmark.BaseStartPos = (int) regions[i, 0];
                bookmark.BaseEndPos = (int) regions[i, 1];
                if (regions[i, 2] == 0.0)
                {
                  bookmark.SetBookmarkType(sparseTemplate);
                }
                else
                {
                  bookmark.SetBookmarkType(splitTemplate);
                }
                base.Bookmarks.Add(bookmark);
              }
            }
            base.LogMessage(" ");
            
            analysedCount++;
            
            // Integer percent of pairs analysed so far; 10 of 48 gives 20.
            base.ProgressUpdate((int) (100.0 * analysedCount / pairCount));
            
          }
        }
        
      }
      base.LogMessage(" ");
      base.LogMessage("Found " + base.Bookmarks.Count + " bookmarks.\n");
      TimeSpan span = DateTime.Now - before;
      base.LogMessage(string.Format("Elapsed Analysis Time = {0} Hours : {1} Minutes : {2} Seconds", span.Hours, span.Minutes, span.Seconds));

    }

    /// <summary>
    /// Writes one CSV row per SNP to TestChromoZone.csv in the temp folder. The file is replaced on
    /// each call, so after a run it holds only the last analysed chromosome. IO and access errors
    /// are swallowed so the analysis goes on without the file.
    /// </summary>
    private static void dooutput(int[] position, byte[] A, byte[] B, float[] theta, float[] R, float[] GCScore, float[] cA, float[] cR)
    {

      
      try
      {
        using (StreamWriter writer = new StreamWriter(Path.Combine(Path.GetTempPath(), "TestChromoZone.csv")))
        {
          writer.WriteLine("Position,A,B,Theta,R,GCScore,cA,cR");
          for (int i = 0; i < position.Length; i++ )
          {
            // Turns allele bytes back into letters; 0 or any other value prints as "-".
            string sA = "-";
            if (A[i] == 1)
              sA = "A";
            if (A[i] == 2)
              sA = "B";

            string sB = "-";
            if (B[i] == 1)
              sB = "A";
            if (B[i] == 2)
              sB = "B";

            writer.WriteLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
              position[i], sA, sB, theta[i], R[i], GCScore[i], cA[i], cR[i]));
          }
        }
      }
      catch (IOException)
      {
      }
      catch (UnauthorizedAccessException)
      {
      }
      
    }

    /// <summary>
    /// Derives from MarshalByRefObject, so callers in another application domain work with the
    /// instance through a proxy rather than a copy.
    /// </summary>
    public class ChromoZoneParameters : MarshalByRefObject
    {
      protected int _MinSnpsPerWindow = 20;
      protected int _MinCallsPerWindow = 15;
      protected double _HetDensityThresholdLower = 0.02;
      protected double _HetDensityThresholdUpper = 0.05;
      
      [Description("Minimum number of SNPs in moving window (valid range: 5 to 1000)."),
      Browsable(true),
      Category("Algorithm Input Parameters")]
      public int MinSNPsPerWindow
      {
          get
          {
              return this._MinSnpsPerWindow;
          }
          set
          {
              // Clamps into 5..1000: setting 2 stores 5 and setting 5000 stores 1000.
              this._MinSnpsPerWindow = Math.Max(5, Math.Min(1000, value));
          }
      }

      [Description("Minimum number of genotype calls per moving window (valid range: 5 to 1000)."),
      Browsable(true),
      Category("Algorithm Input Parameters")]
      public int MinCallsPerWindow
      {
          get
          {
              return this._MinCallsPerWindow;
          }
          set
          {
              this._MinCallsPerWindow = Math.Max(5, Math.Min(1000, value));
          }
      }

      [Description("The lower heterozygote density threshold."),
      Browsable(true),
      Category("Algorithm Input Parameters")]
      public double LowerHetDensityThreshold
      {
          get
          {
              return this._HetDensityThresholdLower;
          }
          set
          {
              // Lower is clamped to 0.01..0.05 and upper to 0.05..0.7, so lower can never exceed
              // upper. Setting lower to 0.3 stores 0.05.
              this._HetDensityThresholdLower = Math.Max(0.01, Math.Min(0.05, value));
          }
      }
        
      [Description("The upper heterozygote density threshold."),
      Browsable(true),
      Category("Algorithm Input Parameters")]
      public double UpperHetDensityThreshold
      {
          get
          {
              return this._HetDensityThresholdUpper;
          }
          set
          {
              this._HetDensityThresholdUpper = Math.Max(0.05, Math.Min(0.7, value));
          }
      }
    }
  }
}
