/*
 * Document kinds numbered from 1: Document and Layer.
 */
namespace NormeTix.Services
{
  public enum DocumentType
  {
    Document = 1,
    Layer = 2
  }
}
