/*
 * Document storage folders: documents, uploads and thumbnails, numbered from 1.
 */
namespace NormeTix.Services
{
  public enum DocumentFolder
  {
    Document = 1,
    Upload = 2,
    Thumbnail = 3
  }
}
