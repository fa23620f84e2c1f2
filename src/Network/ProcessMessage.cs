/*
 * One step of a running process (loading, saving, deleting): a message for the player and its
 * progress from 0 to 1, where 1 means the process is done.
 */
using UnityEngine;

namespace Network
{
    public class ProcessMessage
    {
        public string Message { get; private set; }
        public float Progress { get; private set; }

        public ProcessMessage(string message, float progress = 0)
        {
            Message = message;
            Progress = progress;
        }

        public void DebugLog()
        {
            Debug.LogFormat("[ProcessMessage] {0:P0} {1}", Progress, Message);
        }
    }
}
