/*
 * Reveals a string one character at a time into the Text on the same object. BeginDisplayMode
 * resets the writer and starts it, Update adds elapsed time and advances the count, and ShowTyped
 * writes the shown prefix and marks the writer Finished once the whole string is visible.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DALVERO.Core.UI
{
    /// <summary>
    /// Types a string out into the Text on its object, one character every timeBetweenCharacters.
    /// </summary>
    public class TypewriterShader : MonoBehaviour
    {
        public enum WriterState
        {
            Idle,
            InProgress,
            Finished
        }

        public float timeBetweenCharacters = 0.05f;

        private string fullText = string.Empty;
        private int shown;
        private float timer;

        public WriterState State { get; private set; }

        public void BeginDisplayMode(string s)
        {
            // A null string becomes empty, so the ShowTyped call below marks the writer Finished
            // within this same call.
            fullText = s ?? string.Empty;
            shown = 0;
            timer = 0;
            State = WriterState.InProgress;
            ShowTyped();
        }

        public void FinishImmediate()
        {
            // Called while Idle with no text, this still sets State to Finished, because zero of
            // zero characters counts as done.
            shown = fullText.Length;
            ShowTyped();
        }

        private void Update()
        {
            if (State != WriterState.InProgress)
            {
                return;
            }

            timer += Time.deltaTime;
            // Leftover time carries over. At 0.05 seconds per character, a 0.12 second frame shows
            // two characters and keeps 0.02 seconds. A delay of zero reveals everything in the
            // first Update.
            while (timer >= timeBetweenCharacters && shown < fullText.Length)
            {
                timer -= timeBetweenCharacters;
                shown++;
            }

            ShowTyped();
        }

        private void ShowTyped()
        {
            // The loop's bound keeps shown no larger than the length, which Substring requires.
            GetComponent<Text>().text = fullText.Substring(0, shown);
            if (shown >= fullText.Length)
            {
                State = WriterState.Finished;
            }
        }
    }
}
