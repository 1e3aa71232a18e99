/*
 * Result of checking tasks: whether they are valid, a message, and the nullable group and task
 * index that failed.
 */
namespace NormeTix.Models
{
    public class TaskValidation
    {
        public int? InvalidGroupIndex { get; set; }
        public int? InvalidTaskIndex { get; set; }
        public bool Valid { get; set; }
        public string InvalidMessage { get; set; }
    }
}
