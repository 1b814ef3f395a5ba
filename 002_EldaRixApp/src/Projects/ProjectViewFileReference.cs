using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace EldaRix.App.Projects
{
  /// <summary>
  /// A reference to a view file, held in the project and resolved against the project's own
  /// location.
  /// </summary>
  [XmlRoot("ProjectViewFileReference")]
  public class ProjectViewFileReference
  {
    #region PROPERTIES

    /// <summary>
    /// The <see cref="Project"/> to which this reference belongs.
    /// </summary>
    [XmlIgnore]
    public Project Parent { get; protected set; }

    /// <summary>
    /// The relative or absolute path to the file or URI.
    /// </summary>
    [XmlAttribute("path")]
    public string Path { get; set; }

    /// <summary>
    /// The location type of the <see cref="ProjectViewFileReference">file reference</see>.
    /// </summary>
    [XmlAttribute("location")]
    public ProjectViewLocation Location { get; set; }

    /// <summary>
    /// How this file reference is to be used. For example, as a dashboard view, or as another, 
    /// undefined type.
    /// </summary>
    [XmlAttribute("type")]
    public ProjectViewType ViewType { get; set; }

    #endregion



    #region CONSTRUCTORS

    /// <summary>
    /// For XmlSerializer only; Parent stays null until PostRead.
    /// </summary>
    protected ProjectViewFileReference() { }
    
    #endregion



    #region METHODS
    /// <summary>
    /// Requests a comparison between this ProjectViewFileReference and another.
    /// </summary>
    /// <param name="other">The other candidate.</param>
    /// <returns>True if they represent the same view,</returns>
    public bool IsSameView(ProjectViewFileReference other)
    {
      if (other == null) { return false; }
      if (other.ViewType != ViewType) { return false; }
      // Paths are compared after resolving and ignoring case, so a relative and an absolute
      // reference to one file count as the same view.
      if (String.Compare(FullPathname, other.FullPathname, true) != 0) { return false; }

      return true;
    }


    /// <summary>
    /// Calculates the absolute path for this view reference.
    /// </summary>
    public string FullPathname
    {
      get 
      {
        // Relative paths are taken from the project file's folder, so Parent and its LastPath must
        // be set; for example a project at C:\p\a.prj with path v.xml gives C:\p\v.xml.
        if (Location == ProjectViewLocation.RelativeFile)
        {
          string location = System.IO.Path.GetDirectoryName(Parent.LastPath);
          return System.IO.Path.Combine(location, Path);
        }
        // Absolute files, URLs and internal views return the stored path unchanged.
        return Path;
      }
    }

    
    /// <summary>
    /// Handles any read-related post-processing for the Project.
    /// </summary>
    /// <param name="parent">The project into which this view file reference has been deserialized.</param>
    public void PostRead(Project parent)
    {
      Parent = parent;
    }
    #endregion
  }
}
