/*
 * The empty body ignores the task, so calling it simply discards it.
 */
using System.Threading.Tasks;

public static class TaskExtensions {
    public static void DoNotAwait(this Task task) { }
}
