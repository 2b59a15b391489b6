// Stand-in for the host program's plug-in interface (Ralnedex.IGVInterface): the host's tables, each
// loaded from a tab-delimited text export (header Name, Chr, Position, then <sample>.<sub-column> for each sample).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ralnedex.IGVInterface
{
  public class TableInterface
  {
    private readonly Dictionary<string, string[][]> _Tables = new Dictionary<string, string[][]>();

    public void LoadTable(string tableName, string path)
    {
      _Tables[tableName] = File.ReadLines(path).Where(line => line.Length > 0).Select(line => line.Split('\t')).ToArray();
    }

    public List<string> GetSamples(string tableName)
    {
      return _Tables[tableName][0].Where(col => col.EndsWith(".GType")).Select(col => col.Substring(0, col.Length - ".GType".Length)).ToList();
    }

    public List<IChromosome> GetChromosomes(string tableName)
    {
      return _Tables[tableName].Skip(1).Select(row => row[1]).Distinct().Select(name => (IChromosome) new Chromosome(name)).ToList();
    }

    public void GetSampleSubColStringData(string tableName, string sampleID, string subColName, string chrName, out string[] firstDimDataArray, out int[] subColDataArray, out string[] dataArray, out int[] secondDimDataArray)
    {
      string[][] table = _Tables[tableName];
      int col = Array.IndexOf(table[0], sampleID + "." + subColName);
      if (col < 0)
        throw new ArgumentException("Table \"" + tableName + "\" has no column \"" + sampleID + "." + subColName + "\".");
      int[] lines = Enumerable.Range(1, table.Length - 1).Where(i => table[i][1] == chrName).ToArray();
      firstDimDataArray = lines.Select(i => table[i][0]).ToArray();
      subColDataArray = lines.Select(i => int.Parse(table[i][2], CultureInfo.InvariantCulture)).ToArray();
      dataArray = lines.Select(i => table[i][col]).ToArray();
      secondDimDataArray = lines.Select(i => i - 1).ToArray();
    }

    public void GetSampleSubColData(string tableName, string sampleID, string subColName, string chrName, out string[] firstDimDataArray, out int[] subColDataArray, out float[] dataArray, out int[] secondDimDataArray)
    {
      string[] cells;
      GetSampleSubColStringData(tableName, sampleID, subColName, chrName, out firstDimDataArray, out subColDataArray, out cells, out secondDimDataArray);
      dataArray = cells.Select(cell => float.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : float.NaN).ToArray();
    }
  }
}
