// Stand-in for the host program's plug-in interface (Ralnedex.IGVInterface): bookmarks, their type
// templates and the collection a plug-in adds them to.
using System.Collections.Generic;
using System.Drawing;

namespace Ralnedex.IGVInterface
{
  public class BookmarkTypeTemplate
  {
    public BookmarkTypeTemplate(string name, Color color, bool filled)
    {
      this.Name = name;
      this.Color = color;
      this.Filled = filled;
    }

    public string Name { get; private set; }
    public Color Color { get; private set; }
    public bool Filled { get; private set; }
    public int FillOpacity { get; set; }
  }

  public class Bookmark
  {
    public string Author { get; set; }
    public string SampleID { get; set; }
    public bool Anchored { get; set; }
    public string ChrName { get; set; }
    public int BaseStartPos { get; set; }
    public int BaseEndPos { get; set; }
    public BookmarkTypeTemplate BookmarkType { get; private set; }

    public void SetBookmarkType(BookmarkTypeTemplate template)
    {
      this.BookmarkType = template;
    }
  }

  public class BookmarkCollection : List<Bookmark>
  {
    public BookmarkTypeTemplate[] Templates { get; private set; }

    public void SetBookmarkTemplates(BookmarkTypeTemplate[] templates)
    {
      this.Templates = templates;
    }
  }
}
