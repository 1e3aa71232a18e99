/*
 * Speech recording contract; completion comes through a callback that takes a bool and two
 * strings, and maxSecondsToRun defaults to 10.
 */
using System;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface ISpeechToTextService
    {
        bool CanDoSpeechToText();
        void StartRecording(Func<bool, string, string, Task> recordingComplete, int maxSecondsToRun = 10);
        void StopRecording();
        void CancelRecording();
        bool IsRecording { get; }
    }
}
