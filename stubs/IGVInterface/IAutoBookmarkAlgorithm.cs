// Stand-in for the host program's plug-in interface (Ralnedex.IGVInterface): the base class of an
// auto-bookmark algorithm, as the plug-ins call it, and the method by which the host runs one.
using System;
using System.Collections.Generic;

namespace Ralnedex.IGVInterface
{
  public abstract class IAutoBookmarkAlgorithm
  {
    public string AlgorithmName { get; set; }
    public string AlgorithmAuthor { get; set; }
    public string AlgorithmDescription { get; set; }
    public string AlgorithmVersion { get; set; }
    public object InputParameters { get; set; }

    public List<string> Samples { get; private set; }
    public List<IChromosome> Chromosomes { get; private set; }
    public BookmarkCollection Bookmarks { get; private set; }
    public TableInterface TableInterface { get; private set; }

    // The host's log and progress bar: each line and percentage reaches the host as it comes.
    public event Action<string> MessageLogged;
    public event Action<int> ProgressChanged;

    public virtual string GetSampleSourceTable()
    {
      return null;
    }

    // The host hands in its table, samples and chromosomes and runs the algorithm; the bookmarks found stay in Bookmarks.
    public void Run(TableInterface tableInterface, IEnumerable<string> samples, IEnumerable<IChromosome> chromosomes)
    {
      this.TableInterface = tableInterface;
      this.Samples = new List<string>(samples);
      this.Chromosomes = new List<IChromosome>(chromosomes);
      this.Bookmarks = new BookmarkCollection();
      FindBookmarks();
    }

    protected abstract void FindBookmarks();

    protected void LogMessage(string message)
    {
      MessageLogged?.Invoke(message);
    }

    protected void ProgressUpdate(int percent)
    {
      ProgressChanged?.Invoke(percent);
    }
  }

  public interface IChromosome
  {
    string Name { get; }
  }

  public class Chromosome : IChromosome
  {
    public Chromosome(string name)
    {
      this.Name = name;
    }

    public string Name { get; private set; }
  }
}
