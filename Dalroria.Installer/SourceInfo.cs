/*
 * Describes an optional update source folder and File-element lists of masks to skip or keep.
 */
using System.Xml.Serialization;

namespace Dalroria.Installer;

public class SourceInfo
{
    public string? Path { get; set; }

    [XmlArrayItem("File")]
    public List<FileMask>? Skip { get; set; }

    [XmlArrayItem("File")]
    public List<FileMask>? Keep { get; set; }
}

public class FileMask
{
    public string? Mask { get; set; }
}
