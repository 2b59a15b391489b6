using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Ralnedex.IGVInterface;

namespace Ralnedex.AutoBookmarkLib
{
  public class ChromoZone : Ralnedex.IGVInterface.IAutoBookmarkAlgorithm
  {
    private ChromoZone.ChromoZoneParameters _InputParameters = new ChromoZone.ChromoZoneParameters();
    public ChromoZone()
    {
      base.AlgorithmName = "ChromoZone.NET";
      base.AlgorithmAuthor = "Ralnedex,inc.";
      base.AlgorithmDescription = "Detects chromosomal aberrations in single sample mode.";
      base.AlgorithmVersion = "0.8.0";
      base.InputParameters = null;
    }

    public override string GetSampleSourceTable()
    {
      return "GT Samples";
    }

    protected override void FindBookmarks()
    {
      DateTime before;
      int num = 0;
      int num2 = 0;
      int num3 = base.Chromosomes.Count * base.Samples.Count;
      BookmarkTypeTemplate template0 = new BookmarkTypeTemplate("Het. Sparse", Color.Gold, true);
      BookmarkTypeTemplate template1 = new BookmarkTypeTemplate("Het. Split", Color.Lime, true);
      template0.FillOpacity = 50;
      template1.FillOpacity = 55;
      BookmarkTypeTemplate[] templateArray = new BookmarkTypeTemplate[] { template0, template1 };
      base.Bookmarks.SetBookmarkTemplates(templateArray);
      string[] firstDimDataArray = null;
      int[] subColDataArray = null;
      int[] secondDimDataArray = null;
      string[] strArray2 = null;
      float[] numArray = null;
      float[] numArray2 = null;
      float[] numArray3 = null;
      float[] numArray4 = null;
      float[] numArray5 = null;
      before = DateTime.Now;
      GC.Collect();
      foreach (string text in base.Samples)
      {
        base.LogMessage("-----------------------------------------------------------------------");
        base.LogMessage("Analyzing sample \"" + text + "\" data...");
        foreach (IChromosome chromosome in base.Chromosomes)
        {
          base.LogMessage("     Analyzing chromosome " + chromosome.Name + ": ");
          base.TableInterface.GetSampleSubColStringData("GT Samples", text, "GType", chromosome.Name, out firstDimDataArray, out subColDataArray, out strArray2, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", text, "Score", chromosome.Name, out firstDimDataArray, out subColDataArray, out numArray5, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", text, "Theta", chromosome.Name, out firstDimDataArray, out subColDataArray, out numArray3, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", text, "Log R Ratio", chromosome.Name, out firstDimDataArray, out subColDataArray, out numArray, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", text, "R", chromosome.Name, out firstDimDataArray, out subColDataArray, out numArray2, out secondDimDataArray);
          base.TableInterface.GetSampleSubColData("GT Samples", text, "B Allele Freq", chromosome.Name, out firstDimDataArray, out subColDataArray, out numArray4, out secondDimDataArray);
          
          base.LogMessage("    Analyzing sample...");
          if (strArray2.Length == 0)
          {
            base.LogMessage("    No genotypes, skipping...");
          }
          else
          {
            int num4;
            byte[] buffer = new byte[strArray2.Length];
            byte[] buffer2 = new byte[strArray2.Length];
            float[] numArray6 = new float[strArray2.Length];
            for (num4 = 0; num4 < strArray2.Length; num4++)
            {
              if (numArray4[num4] > 0.5f)
              {
                numArray6[num4] = 1f - numArray4[num4];
              }
              string str = strArray2[num4];
              if (str.Length == 2)
              {
                if (str[0] == 'A')
                {
                  buffer[num4] = 1;
                }
                else if (str[0] == 'B')
                {
                  buffer[num4] = 2;
                }
                else if (str[0] == '-')
                {
                  buffer[num4] = 0;
                }
                if (str[1] == 'A')
                {
                  buffer2[num4] = 1;
                }
                else if (str[1] == 'B')
                {
                  buffer2[num4] = 2;
                }
                else if (str[1] == '-')
                {
                  buffer2[num4] = 0;
                }
              }
              else
              {
                buffer[num4] = 0;
                buffer2[num4] = 0;
              }
            }
            float[,] numArray7 = null;
            try
            {
              
              dooutput(subColDataArray, buffer, buffer2, numArray3, numArray2, numArray5, numArray4, numArray6);
              
              numArray7 = ChromoZoneNET.chroma(subColDataArray, buffer, buffer2, numArray3, numArray2, numArray5, numArray4, numArray6);
              if (numArray7 != null)
              {
                switch (((int) numArray7[0, 1]))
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
              if ((numArray7 != null) && (numArray7.GetLength(0) > 1))
              {
                for (num4 = 1; num4 < numArray7.GetLength(0); num4++)
                {
                  Bookmark bookmark = new Bookmark();
                  bookmark.Author = base.AlgorithmName;
                  bookmark.SampleID = text;
                  bookmark.Anchored = true;
                  bookmark.ChrName = chromosome.Name;
                  bookmark.BaseStartPos = (int) numArray7[num4, 0];
                  bookmark.BaseEndPos = (int) numArray7[num4, 1];
                  if (numArray7[num4, 2] == 0.0)
                  {
                    bookmark.SetBookmarkType(template0);
                  }
                  else
                  {
                    bookmark.SetBookmarkType(template1);
                  }
                  base.Bookmarks.Add(bookmark);
                }
              }
            }
            finally
            {
            }
            base.LogMessage(" ");
            
            num2++;
            
            base.ProgressUpdate((int) ((double) ((100.0 * num2) / ((double) num3))));
            
          }
        }
        
      }
      base.LogMessage(" ");
      base.LogMessage("Found " + base.Bookmarks.Count + " bookmarks.\n");
      TimeSpan span = (TimeSpan) (DateTime.Now - before);
      base.LogMessage(string.Format("Elapsed Analysis Time = {0} Hours : {1} Minutes : {2} Seconds", span.Hours, span.Minutes, span.Seconds));

    }

    private static void dooutput(int[] position, byte[] A, byte[] B, float[] theta, float[] R, float[] GCScore, float[] cA, float[] cR)
    {

      
      try
      {
        using (StreamWriter ss1 = new StreamWriter(Path.Combine(Path.GetTempPath(), "TestChromoZone.csv")))
      {
        ss1.WriteLine("Position,A,B,Theta,R,GCScore,cA,cR");
        for (int i = 0; i < position.Length; i++ )
        {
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

          ss1.WriteLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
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
              this._HetDensityThresholdLower = Math.Max(0.01, Math.Min(0.05, (double) value));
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
              this._HetDensityThresholdUpper = Math.Max(0.05, Math.Min(0.7, (double) value));
          }
      }
    }
  }
}
